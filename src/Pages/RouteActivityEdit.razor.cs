/*
 * Blazor page for creating or editing a route activity content item. On initialization it either
 * makes a fresh item and registers it with the data handler, or looks one up by id, keeping a JSON
 * snapshot of the stored item and editing a deep copy. Child components change that copy and
 * report back through callbacks, which all end in CheckForChanges; it compares the copy's JSON to
 * the snapshot to enable or disable Save. Saving syncs a deep copy and navigates back, deleting
 * goes through a confirmation popup first, and failures are shown in error overlays controlled by
 * the *Hidden flags.
 */
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using SolbeVan.Client.View_Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Requires an authenticated user. The add route and the id-less edit route both leave
    /// ContentId empty, so both open the page in new-content mode.
    /// </summary>
    [Authorize]
    [Route("/content/routeactivityadd")]
    [Route("/content/routeactivityedit")]
    [Route("/content/routeactivityedit/{ContentId}")]
    public class RouteActivityEdit : ComponentBase, IEditPage
    {
        /// <summary>
        /// Filled from the last route template. A null or empty value makes OnInitializedAsync
        /// create new content instead of looking one up.
        /// </summary>
        [Parameter]
        public string? ContentId { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }
        /// <summary>
        /// Working copy that every child editor changes in place. It stays null until loading
        /// succeeds, and while it is null the page shows the Loader.
        /// </summary>
        private RouteActivityContent? Content { get; set; }
        public bool HttpErrorHidden { get; set; } = true;
        private SyncRequestResponse HttpErrorResult { get; set; }
        private ImageError ImageError { get; set; }
        public bool ImageErrorHidden { get; set; } = true;
        private Language Language { get; set; }

        /// <summary>
        /// Hand-written render tree. Each sequence number identifies one fixed position in the
        /// markup, so when editing, keep the numbers unique and do not renumber existing ones, or
        /// Blazor's diffing will mismatch elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Uses the same flag as the delete button and Back. It becomes false after a
            // successful first save, so the title then switches to the edit wording.
            if (_newActivityContent)
            {
                builder.OpenComponent<PageTitle>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddContent(2, GeneralLocalization.RouteActivityTypeAdd);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<PageTitle>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddContent(5, GeneralLocalization.RouteActivityTypeEdit);
                }));
                builder.CloseComponent();
            }

            // Only users meeting the Admin policy get the editor. Everyone else sees
            // NotAuthorizedView in its place.
            builder.OpenComponent<AuthorizeView>(6);
            builder.AddAttribute(7, "Policy", "Admin");
            builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                // Content stays null if the user was not authenticated or the id was not found. In
                // those cases the Loader keeps showing behind any error overlay.
                if (Content != null)
                {
                    authorized.OpenElement(9, "div");
                    authorized.AddAttribute(10, "class", "mainView");

                    // The mobile and desktop bars get the same state and callbacks. A change to
                    // one usually has to be made to the other too. Save is enabled only while
                    // HasEdited is true, and Delete is hidden for content that has never been
                    // saved.
                    authorized.OpenComponent<MobileEditTopBar>(11);
                    authorized.AddAttribute(12, "IsProcessing", IsProcessing);
                    authorized.AddAttribute(13, "SaveButtonEnabled", HasEdited);
                    authorized.AddAttribute(14, "HideDeleteButton", _newActivityContent);
                    authorized.AddAttribute(15, "Back", EventCallback.Factory.Create(this, Back));
                    authorized.AddAttribute(16, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                    authorized.AddAttribute(17, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                    authorized.AddAttribute(18, "ForceDelete", true);
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(19, "\n                ");

                    authorized.OpenElement(20, "div");
                    authorized.AddAttribute(21, "class", "list-spacer viewPage");
                    authorized.OpenElement(22, "div");
                    authorized.AddAttribute(23, "class", "viewVertical");

                    authorized.OpenComponent<DesktopEditBar>(24);
                    authorized.AddAttribute(25, "IsProcessing", IsProcessing);
                    authorized.AddAttribute(26, "SaveButtonEnabled", HasEdited);
                    authorized.AddAttribute(27, "HideDeleteButton", _newActivityContent);
                    authorized.AddAttribute(28, "Back", EventCallback.Factory.Create(this, Back));
                    authorized.AddAttribute(29, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                    authorized.AddAttribute(30, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                    authorized.AddAttribute(31, "ForceDelete", true);
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(32, "\n                        ");

                    authorized.OpenElement(33, "div");
                    authorized.AddAttribute(34, "class", "cardView");
                    // The card edits Content directly and calls ChangeCallback so HasEdited is
                    // recomputed. Its language change is also passed back, so the delete popup
                    // shows the name in the same language.
                    authorized.OpenComponent<ActivityContentCard>(35);
                    authorized.AddAttribute(36, "Content", Content);
                    authorized.AddAttribute(37, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
                    authorized.AddAttribute(38, "HttpErrorOccurred", new Action<UrlRequestResponse, Action>(HttpErrorOccurred));
                    authorized.AddAttribute(39, "Language", Language);
                    authorized.AddAttribute(40, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
                    authorized.AddAttribute(41, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                    authorized.AddAttribute(42, "Page", PageType.ContentEdit);
                    authorized.CloseComponent();
                    authorized.CloseElement();
                    authorized.AddMarkupContent(43, "\n                        ");

                    authorized.OpenComponent<EnumSelectionCard<ActivityContentType>>(44);
                    authorized.AddAttribute(45, "Header", GeneralLocalization.LinkedContentType);
                    // Only Content and Collection are offered as linked types, even though the
                    // enum may have more values.
                    authorized.AddAttribute(46, "ValidModes", new ActivityContentType[] { ActivityContentType.Content, ActivityContentType.Collection });
                    authorized.AddAttribute(47, "Selected", Content.LinkedType);
                    authorized.AddAttribute(48, "SelectionChanged", new Action<ActivityContentType>(SelectionChanged));
                    authorized.AddAttribute(49, "Editable", true);
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(50, "\n                        ");

                    authorized.OpenElement(51, "div");
                    authorized.AddAttribute(52, "class", "verticalGroup");
                    authorized.OpenElement(53, "div");
                    authorized.AddAttribute(54, "class", "horizontalGroupSpaceBetween");
                    authorized.OpenElement(55, "div");
                    authorized.AddAttribute(56, "class", "headline4");
                    authorized.AddContent(57, GeneralLocalization.Points);
                    authorized.CloseElement();
                    authorized.AddMarkupContent(58, "\n                                ");
                    authorized.OpenElement(59, "button");
                    authorized.AddAttribute(60, "class", " ti ti-button-medium ti-plus");
                    authorized.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPointRequested));
                    authorized.CloseElement();
                    authorized.CloseElement();
                    authorized.AddMarkupContent(62, "\n                            ");

                    authorized.OpenElement(63, "div");
                    authorized.AddAttribute(64, "class", "horizontalGroup reverse-wrap");
                    authorized.OpenElement(65, "div");
                    authorized.AddAttribute(66, "class", "subList-vertical h50v");
                    authorized.OpenElement(67, "div");
                    authorized.AddAttribute(68, "class", "content-list-vertical");
                    // Every point reuses sequence numbers 69–74, and no key is set, so Blazor
                    // matches the blocks by their position in the list. Points are only ever
                    // appended here, which keeps that matching stable.
                    foreach (var point in Content.RoutePoints)
                    {
                        authorized.OpenElement(69, "div");
                        authorized.AddAttribute(70, "class", "horizontalCardViewLayout mediumPadding");
                        authorized.OpenComponent<GpsDataBlock>(71);
                        authorized.AddAttribute(72, "GpsData", point);
                        authorized.AddAttribute(73, "Editable", true);
                        authorized.AddAttribute(74, "GpsEdited", EventCallback.Factory.Create(this, PointEdited));
                        authorized.CloseComponent();
                        authorized.CloseElement();
                    }
                    authorized.CloseElement();
                    authorized.CloseElement();
                    // Static placeholder element with no bindings from this component.
                    authorized.AddMarkupContent(75, "\n                                <div class=\"map-edit\"></div>");
                    authorized.CloseElement();
                    authorized.CloseElement();
                    authorized.AddMarkupContent(76, "\n                        ");

                    // A second Admin-policy check nested inside the first one. IsActiveSettings
                    // gets the whole Content as the activatable object and reports edits through
                    // CheckForChanges, the same as the other editors.
                    authorized.OpenComponent<AuthorizeView>(77);
                    authorized.AddAttribute(78, "Policy", "Admin");
                    authorized.AddAttribute(79, "Authorized", (RenderFragment<AuthenticationState>)(developer => developerView =>
                    {
                        developerView.OpenElement(80, "div");
                        developerView.AddAttribute(81, "class", "verticalGroup tinyGap");
                        developerView.OpenElement(82, "h1");
                        developerView.AddContent(83, GeneralLocalization.Developer);
                        developerView.CloseElement();
                        developerView.AddMarkupContent(84, "\n                                    ");
                        developerView.OpenElement(85, "div");
                        developerView.AddAttribute(86, "class", "viewHorizontal");
                        developerView.OpenComponent<IsActiveSettings>(87);
                        developerView.AddAttribute(88, "Activatable", Content);
                        developerView.AddAttribute(89, "Editable", true);
                        developerView.AddAttribute(90, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
                        developerView.CloseComponent();
                        developerView.CloseElement();
                        developerView.CloseElement();
                    }));
                    authorized.CloseComponent();

                    authorized.CloseElement();
                    authorized.CloseElement();
                    authorized.CloseElement();
                    return;
                }

                // Shown whenever Content is null. See the cases listed above.
                authorized.OpenComponent<Loader>(91);
                authorized.CloseComponent();
            }));
            builder.AddAttribute(92, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.OpenComponent<NotAuthorizedView>(93);
                notAuthorized.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(94, "\n\n");

            // The overlays sit outside AuthorizeView, so an error such as the not-found result
            // from initialization is visible even while the Loader is showing.
            builder.OpenComponent<HttpError>(95);
            builder.AddAttribute(96, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(97, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(98, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\n\n");

            builder.OpenComponent<ImageUploadError>(100);
            builder.AddAttribute(101, "ErrorHidden", ImageErrorHidden);
            builder.AddAttribute(102, "ImageError", ImageError);
            // Closing only hides the overlay. The last ImageError stays stored until the next one
            // replaces it.
            builder.AddAttribute(103, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
            builder.CloseComponent();
            builder.AddMarkupContent(104, "\n\n");

            builder.OpenComponent<DeletePopup>(105);
            builder.AddAttribute(106, "Hidden", DeletePopupHidden);
            builder.AddAttribute(107, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
            builder.AddAttribute(108, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
            // Null-conditional, because this popup is built even when no content has loaded.
            builder.AddAttribute(109, "Name", Content?.NameLoc.Get(Language));
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters here: language first, then the content cache, then the lookup by id. Each
        /// step relies on the one before it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // An early return leaves Content null, so an unauthenticated user only ever sees the
            // loader or the not-authorized view.
            if(!await DataHandler.IsUserAuthenticated())
                return;

            Language = await DataHandler.GetPrefferedLanguage();

            // Loads the content entities before GetAdditionalContentById is called, so the lookup
            // below can find the item.
            await DataHandler.Load(CosmosEntityType.Content);
            if (string.IsNullOrEmpty(ContentId))
            {
                Content = new();
                // _originalContent stays an empty string for new content. The first
                // CheckForChanges therefore finds the serialized item different and enables Save.
                DataHandler.RegisterCreator(Content);

                _newActivityContent = true;
            }
            else
            {
                var additional = await DataHandler.GetAdditionalContentById(ContentId);

                if(additional is RouteActivityContent target)
                {
                    // The snapshot is taken from the stored item before copying. CheckForChanges
                    // compares against it, and because only the copy is edited, the stored item is
                    // left unchanged until a save.
                    _originalContent = target.ToJson();
                    Content = target.DeepCopy();
                }
                else
                {
                    // Reports a 404 with no close action. Content stays null, so only the error
                    // and the loader are visible.
                    HttpErrorOccurred(new (false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                }
            }
        }
        private bool _newActivityContent;

        /// <summary>
        /// New or unloaded content has no view page, so Back goes to the content list. Otherwise it
        /// opens the view page for the item's Id.
        /// </summary>
        public void Back()
        {
            if(_newActivityContent || Content == null)
            {
                Navigation.NavigateTo("content", false, false);
            }
            else
            {
                Navigation.NavigateTo($"content/routeactivityview/{Content.Id}", false, false);
            }
        }
        /// <summary>
        /// async void: callers cannot await it. The bars' Save callback returns as soon as the
        /// first await starts.
        /// </summary>
        public async void SaveAndReturn()
        {
            if (Content == null)
                return;
            IsProcessing = true;

            // Sets the plain Name from the localized name stored under the first key of NameLoc,
            // so it follows whichever language was entered first.
            Content.Name = Content.NameLoc.Get(Content.NameLoc.Keys.FirstOrDefault());
            // Re-renders before the await so the bars show IsProcessing while the sync is running.
            StateHasChanged();

            // Passes a DeepCopy result rather than Content itself. The flag chooses between
            // creating and updating the entity.
            var result = await DataHandler.SyncCosmosEntity(Content.DeepCopy(), _newActivityContent);

            // On failure the page stays open with all edits kept and IsProcessing cleared, so the
            // user can retry after closing the error.
            if (!result.IsSuccess())
            {
                HttpErrorResult = result;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }
            // Clearing the flag first makes Back go to the item's view page instead of the list.
            _newActivityContent = false;
            IsProcessing = false;
            StateHasChanged();
            Back();
        }
        private bool IsProcessing { get; set; }
        private void ImageErrorOccurred(ImageError imageError)
        {
            ImageError = imageError;
            ImageErrorHidden = false;
            StateHasChanged();
        }
        /// <summary>
        /// The optional onClose action is kept until the overlay is closed. A later error replaces
        /// an action that has not run yet.
        /// </summary>
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        private Action? OnCloseHttp { get; set; }
        /// <summary>
        /// Runs the stored action at most once, then forgets it. The re-render comes from the
        /// EventCallback that calls this method.
        /// </summary>
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }
        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }
        public bool DeletePopupHidden { get; set; } = true;
        private void ShowDeletePopup()
        {
            DeletePopupHidden = false;
        }
        private void HideDeletePopup()
        {
            DeletePopupHidden = true;
        }
        /// <summary>
        /// Any difference in the serialized JSON enables Save. For example, editing a point and
        /// then typing its old value back gives identical JSON again, so HasEdited returns to false
        /// and Save is disabled.
        /// </summary>
        public void CheckForChanges()
        {
            if (Content == null)
                return;

            var tempItem = Content.ToJson();

            HasEdited = (_originalContent != tempItem);

            StateHasChanged();
        }
        private string _originalContent = string.Empty;
        /// <summary>
        /// async void, started from the popup's Delete callback.
        /// </summary>
        public async void SendToGarbage()
        {
            if (Content == null)
                return;

            var result = await DataHandler.GarbageCosmosEntity(Content);

            // On failure the popup is hidden first so the error overlay is not covered, and the
            // content stays loaded.
            if (!result.IsSuccess())
            {
                HideDeletePopup();
                HttpErrorResult = result;
                HttpErrorHidden = false;
                StateHasChanged();
                return;
            }

            // After a successful delete there is no view page left, so this goes straight to the
            // list.
            Navigation.NavigateTo("content", false, false);
        }
        public bool HasEdited { get; set; }
        /// <summary>
        /// The selection card only reports the value. It is written onto Content here before the
        /// change check, so the JSON reflects it.
        /// </summary>
        private void SelectionChanged(ActivityContentType linkedType)
        {
            if(Content == null)
                return;

            Content.LinkedType = linkedType;
            CheckForChanges();
        }
        private void PointEdited()
        {
            CheckForChanges();
        }
        /// <summary>
        /// Appends a default GPSData, which adds one more GpsDataBlock at the end of the list and
        /// usually makes the JSON differ, enabling Save.
        /// </summary>
        private void AddPointRequested()
        {
            Content?.RoutePoints.Add(new GPSData());
            CheckForChanges();
        }
    }
}
