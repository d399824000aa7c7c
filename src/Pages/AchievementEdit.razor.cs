/*
 * Lets an admin create a new achievement or edit an existing one, with its stages, active settings
 * and reference id, and then save or delete it. OnInitializedAsync either makes a blank
 * Achievement or loads one by id, keeping a JSON snapshot of the loaded one and editing a deep
 * copy. Child components edit that copy and report back through CheckForChanges, which compares it
 * with the snapshot to turn the save buttons on or off. The render tree is built by hand, and
 * three popups for HTTP errors, image errors and delete confirmation are shown by their Hidden
 * flags. Saving and deleting go through DataHandler and then navigate away.
 */
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/achievementadd")]
    [Route("/achievementedit")]
    [Route("/achievementedit/{AchievementId}")]
    public class AchievementEdit : ComponentBase, IEditPage
    {
        /// <summary>
        /// Route value; when it is null or empty, OnInitializedAsync treats the page as creating a
        /// new achievement.
        /// </summary>
        [Parameter]
        public string AchievementId { get; set; }

        /// <summary>
        /// Working copy that all child components edit; stays null until loading succeeds, and
        /// while it is null the authorized area shows only a Loader.
        /// </summary>
        private Achievement Achievement { get; set; }
        private SyncRequestResponse HttpErrorResult { get; set; }
        public bool HttpErrorHidden { get; set; } = true;

        public Language Language { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        private ImageError ImageError { get; set; }
        public bool ImageErrorHidden { get; set; } = true;

        private string TargetLocation { get; set; } = string.Empty;

        /// <summary>
        /// Passed to both edit bars as SaveButtonEnabled; set only by CheckForChanges.
        /// </summary>
        private bool HasEdited { get; set; }
        /// <summary>
        /// JSON of the achievement as loaded. For a new achievement it stays empty, so after the
        /// first change callback any JSON differs and saving is enabled.
        /// </summary>
        private string _initialAchievement = string.Empty;

        public bool DeletePopupHidden { get; set; } = true;
        private IDisposable? _navRegistration;

        /// <summary>
        /// Chooses the page title, hides the delete buttons, selects the create or update path in
        /// SyncCosmosEntity, and decides where Back navigates.
        /// </summary>
        private bool _newAchievement = false;

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor's diff can match frames between
        /// renders. The two title branches use separate numbers (0 to 2 and 3 to 5) because they
        /// are different positions.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_newAchievement)
            {
                builder.OpenComponent<PageTitle>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.AchievementAdd)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<PageTitle>(3);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, GeneralLocalization.AchievementEdit)));
                builder.CloseComponent();
            }

            builder.OpenComponent<AuthorizeView>(6);
            builder.AddAttribute(7, "Policy", "Admin");
            // The authentication state is ignored and the method group is returned as the fragment
            // itself; users who do not meet the Admin policy get NotAuthorizedView instead.
            builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddAttribute(89, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.OpenComponent<NotAuthorizedView>(90);
                notAuthorized.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(91, "\n\n\n");

            // Popups are built outside the AuthorizeView, so they render even while Achievement is
            // null, for example to report a not-found id.
            BuildPopups(builder);
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            // Besides the loading phase, this branch also stays in place when the id was not found
            // or the user is not authenticated, because Achievement is then never assigned.
            if (Achievement == null)
            {
                builder.OpenComponent<Loader>(88);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "mainView");

            // The mobile bar and the desktop bar get the same state and callbacks, so either
            // layout saves, goes back or opens the delete popup the same way.
            builder.OpenComponent<MobileEditTopBar>(11);
            builder.AddAttribute(12, "IsProcessing", IsProcessing);
            builder.AddAttribute(13, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(14, "HideDeleteButton", _newAchievement);
            builder.AddAttribute(15, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(16, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(17, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(18, "ForceDelete", true);
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n                ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "list-spacer viewVertical viewPage");

            builder.OpenComponent<DesktopEditBar>(22);
            builder.AddAttribute(23, "IsProcessing", IsProcessing);
            builder.AddAttribute(24, "SaveButtonEnabled", HasEdited);
            builder.AddAttribute(25, "HideDeleteButton", _newAchievement);
            builder.AddAttribute(26, "Back", EventCallback.Factory.Create(this, Back));
            builder.AddAttribute(27, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            builder.AddAttribute(28, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            builder.AddAttribute(29, "ForceDelete", true);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n                    ");

            BuildAchievementCard(builder);
            builder.AddMarkupContent(41, "\n                    <div class=\"horizontalGroupSpaceEvenly\"></div>\n                    ");

            BuildStages(builder);
            builder.AddMarkupContent(65, "\n                    ");

            builder.OpenComponent<AuthorizeView>(66);
            builder.AddAttribute(67, "Policy", "Admin");
            builder.AddAttribute(68, "Authorized", (RenderFragment<AuthenticationState>)(developer => BuildDeveloperSettings));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildAchievementCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "cardView");
            builder.OpenComponent<AchievementCard>(33);
            builder.AddAttribute(34, "Achievement", Achievement);
            builder.AddAttribute(35, "Language", Language);
            builder.AddAttribute(36, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
            builder.AddAttribute(37, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
            // The optional Action lets the card pass a follow-up that runs when the user closes
            // the HTTP error popup, through OnCloseHttp.
            builder.AddAttribute(38, "HttpErrorOccurred", new Action<UrlRequestResponse, Action?>(HttpErrorOccurred));
            builder.AddAttribute(39, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
            builder.AddAttribute(40, "Page", PageType.AchievementEdit);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildStages(RenderTreeBuilder builder)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "verticalGroup");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "horizontalGroupSpaceBetween");
            builder.OpenElement(46, "h2");
            builder.AddAttribute(47, "class", "pageHeading");
            builder.AddContent(48, GeneralLocalization.Stages);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                            ");
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "button regular primary");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewStage));
            builder.AddContent(53, GeneralLocalization.NewStage);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n                        ");

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "subList-vertical largePadding");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "cardList");
            // Stages are rendered in list order with no key, so after RemoveStageFromStages or
            // NewStage the cards are matched to stages by position.
            foreach (AchievementStage stage in Achievement.AchievementStages)
            {
                builder.OpenComponent<AchievementStageCard>(59);
                builder.AddAttribute(60, "Stage", stage);
                builder.AddAttribute(61, "HttpErrorOccurred", new Action<SyncRequestResponse, Action?>(HttpErrorOccurred));
                builder.AddAttribute(62, "RemoveItem", new Action<string>(RemoveStageFromStages));
                builder.AddAttribute(63, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                builder.AddAttribute(64, "Editable", true);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildDeveloperSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "verticalGroup tinyGap");
            builder.OpenElement(71, "h2");
            builder.AddAttribute(72, "class", "pageHeading");
            builder.AddContent(73, GeneralLocalization.Developer);
            builder.CloseElement();
            builder.AddMarkupContent(74, "\n                                ");

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "viewHorizontal");
            builder.OpenComponent<ActiveSettings>(77);
            // ActiveSettings edits the working Achievement directly and reports through
            // CheckForChanges.
            builder.AddAttribute(78, "Activatable", Achievement);
            builder.AddAttribute(79, "Editable", true);
            builder.AddAttribute(80, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
            builder.CloseComponent();
            builder.AddMarkupContent(81, "\n                                    ");
            builder.OpenComponent<StringInputCard>(82);
            builder.AddAttribute(83, "Editable", true);
            builder.AddAttribute(84, "Header", GeneralLocalization.Misc);
            builder.AddAttribute(85, "DisplayName", GeneralLocalization.ReferenceId);
            builder.AddAttribute(86, "EditableValue", Achievement.ReferenceId);
            builder.AddAttribute(87, "ValueUpdated", new Action<string>(ReferenceIdUpdated));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildPopups(RenderTreeBuilder builder)
        {
            builder.OpenComponent<HttpError>(92);
            builder.AddAttribute(93, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(94, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(95, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
            builder.AddMarkupContent(96, "\n\n");

            builder.OpenComponent<ImageUploadError>(97);
            builder.AddAttribute(98, "ErrorHidden", ImageErrorHidden);
            builder.AddAttribute(99, "ImageError", ImageError);
            // Only hides the popup; unlike the HTTP popup, closing it runs no follow-up action.
            builder.AddAttribute(100, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
            builder.CloseComponent();
            builder.AddMarkupContent(101, "\n\n");

            builder.OpenComponent<DeletePopup>(102);
            builder.AddAttribute(103, "Hidden", DeletePopupHidden);
            builder.AddAttribute(104, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
            builder.AddAttribute(105, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
            // Null-conditional because the popups render before Achievement exists.
            builder.AddAttribute(106, "Name", Achievement?.NameLoc.Get(Language));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Returning early leaves Achievement null, so the page keeps showing the Loader or the
            // NotAuthorized view.
            if (!await DataHandler.IsUserAuthenticated()) return;

            Language = await DataHandler.GetPrefferedLanguage();

            await DataHandler.Load(CosmosEntityType.Item);

            if (string.IsNullOrEmpty(AchievementId))
            {
                Achievement = new Achievement();
                // Only a new achievement is registered with its creator; existing ones keep what
                // they already have.
                DataHandler.RegisterCreator(Achievement);
                _newAchievement = true;
            }
            else
            {
                var achievement = await DataHandler.GetAchievementById(AchievementId);
                if (achievement != null)
                {
                    // Snapshot and copy are taken from the same fetched object, so directly after
                    // loading CheckForChanges finds no difference and HasEdited stays false.
                    _initialAchievement = achievement.ToJson();
                    Achievement = achievement.DeepCopy();
                }
                else
                    HttpErrorOccurred(new SyncRequestResponse(false, System.Net.HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
            }
        }

        /// <summary>
        /// async void fits the Action overload of EventCallback. The callback returns at the first
        /// await, and the re-render that follows shows IsProcessing as true while the sync runs.
        /// </summary>
        public async void SaveAndReturn()
        {
            if (Achievement == null) return;

            IsProcessing = true;

            // A deep copy is synced rather than the working object, so the object being edited on
            // the page is not the one passed to DataHandler.
            var entry = Achievement.DeepCopy();

            var syncResult = await DataHandler.SyncCosmosEntity(entry, _newAchievement);

            if (!syncResult.IsSuccess())
            {
                // On failure the page stays put with the user's edits intact, and the error popup
                // shows the response.
                IsProcessing = false;
                HttpErrorOccurred(syncResult);
                return;
            }

            // Cleared before Back, so a freshly created achievement navigates to its own view page
            // instead of the list.
            _newAchievement = false;

            IsProcessing = false;
            StateHasChanged();
            Back();
        }

        public bool IsProcessing { get; set; }
        public void Back()
        {
            // New, unsaved achievements have no view page, so cancelling returns to the list;
            // otherwise Back opens achievementview for the current Id.
            if (_newAchievement)
                Navigation.NavigateTo( "achievements" );
            else
                Navigation.NavigateTo($"achievementview/{Achievement.Id}");
        }

        private void ImageErrorOccurred(ImageError imageError)
        {
            ImageError = imageError;
            ImageErrorHidden = false;

            StateHasChanged();
        }

        /// <summary>
        /// Displays an error popup if something goes wrong in an API call
        /// </summary>
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            // Any earlier close action is replaced, so only the most recent error's follow-up
            // runs.
            OnCloseHttp = onClose;

            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action? OnCloseHttp { get; set; }
        private void OnCloseHttpError()
        {
            // Cleared and hidden before invoking, so an action that raises a new error keeps its
            // own close action and its popup.
            var onClose = OnCloseHttp;
            OnCloseHttp = null;
            HttpErrorHidden = true;
            onClose?.Invoke();
        }

        /// <summary>
        /// Requires Achievement to be non-null; it is called only from children that render after
        /// loading. Comparing whole JSON strings means that undoing an edit also turns HasEdited
        /// back to false.
        /// </summary>
        public void CheckForChanges()
        {
            var json = Achievement!.ToJson();

            HasEdited = _initialAchievement != json;

            StateHasChanged();
        }

        //DELETE POPUP
        private void ShowDeletePopup() => DeletePopupHidden = false;
        private void HideDeletePopup() => DeletePopupHidden = true;

        public async void SendToGarbage()
        {
            // Deletes the working copy, so any unsaved edits are sent along with the delete
            // request.
            if (Achievement == null) return;

            var garbageResult = await DataHandler.GarbageCosmosEntity(Achievement);

            if (!garbageResult.IsSuccess())
            {
                // The confirmation popup is closed first so the error popup is not hidden behind
                // it. OnCloseHttp is not reset here, so an earlier close action can still run when
                // this error is dismissed.
                HideDeletePopup();

                HttpErrorResult = garbageResult;
                HttpErrorHidden = false;
                StateHasChanged();
                return;
            }

            // After a delete there is nothing left to view, so the page always returns to the
            // list.
            Navigation.NavigateTo("achievements");
        }

        /// <summary>
        /// Only changes the display language for this page; the achievement data is not modified,
        /// so no change check runs.
        /// </summary>
        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }

        private void RemoveStageFromStages(string id)
        {
            // FindIndex returns the first stage whose Id matches. If stages have the ids a, b and
            // c, removing b gives index 1 and leaves a and c; an unknown id or a null Achievement
            // gives -1.
            int removeIndex = Achievement?.AchievementStages.FindIndex(s => s.Id == id) ?? -1;

            // The upper bound check cannot fail for an index from FindIndex, but it keeps RemoveAt
            // from throwing if the list changes.
            if (Achievement == null || removeIndex < 0 || removeIndex >= Achievement.AchievementStages.Count)
                return;

            Achievement.AchievementStages.RemoveAt(removeIndex);
            CheckForChanges();
        }

        private void NewStage()
        {
            // Appends a blank stage at the end; its card appears last, and the change check
            // normally enables saving.
            Achievement?.AchievementStages.Add(new AchievementStage());
            CheckForChanges();
        }

        /// <summary>
        /// Called by the StringInputCard in the developer settings for each new value; the id is
        /// stored as given, with no validation.
        /// </summary>
        private void ReferenceIdUpdated(string id)
        {
            if (Achievement == null) return;
            Achievement.ReferenceId = id;
            CheckForChanges();
        }
    }
}
