/*
 * Shows one activity content item to admins, opened from either the activityview or the
 * silentdiscoview route with the item's id. OnInitializedAsync checks authentication, loads the
 * preferred language and the content set, looks the id up and stores the DeepCopy result in
 * Content. Until Content is set, the authorized branch renders only a Loader. The card reports
 * failures through HttpErrorOccurred, which fills the HttpError popup rendered after the
 * AuthorizeView, and OnCloseHttpError hides it again and runs the callback the caller supplied.
 * Language changes from the card are stored here so the card rerenders in the new language.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Both routes bind the trailing segment to ContentId, so a silent disco link from the content
    /// list opens this same view and must resolve to an ActivityTypeContent like any other
    /// activity.
    /// </summary>
    [Authorize]
    [Route("/content/activityview/{ContentId}")]
    [Route("/content/silentdiscoview/{ContentId}")]
    public class ActivityContentView : ComponentBase
    {
        [Parameter]
        public string ContentId { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; } = null;

        [Inject]
        private DataBaseHandler DataHandler { get; set; } = null;
        /// <summary>
        /// Null until OnInitializedAsync finds the item; it stays null when the user is
        /// unauthenticated or the id is unknown, which keeps the Loader on screen.
        /// </summary>
        private ActivityTypeContent Content { get; set; } = null;
        /// <summary>
        /// True keeps the HttpError popup closed; HttpErrorOccurred clears it and OnCloseHttpError
        /// sets it back.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;
        private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; }
        private Language Language { get; set; }

        /// <summary>
        /// Sequence numbers are fixed per call site so Blazor's diff can match frames between
        /// renders; 44 and 46 are used inside the helper methods, so any new call needs a number
        /// unused anywhere in this component.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.ActivityTypeView)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "Admin");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddAttribute(45, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => BuildNotAuthorizedContent));
            builder.CloseComponent();
            builder.AddMarkupContent(47, "\n\n");
            // Rendered outside the AuthorizeView, so an error raised during loading still appears
            // while the authorized branch shows the Loader.
            builder.OpenComponent<HttpError>(48);
            builder.AddAttribute(49, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(50, "HttpResponseMessage", HttpErrorResult);
            // Created with this component as receiver, so Blazor rerenders the page after
            // OnCloseHttpError runs, which is why that handler does not call StateHasChanged
            // itself.
            builder.AddAttribute(51, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            // Example: an unknown ContentId leaves Content null, so the Loader keeps showing
            // behind the NotFound popup, and closing the popup leaves only the Loader.
            if (Content == null)
            {
                builder.OpenComponent<Loader>(44);
                builder.CloseComponent();
                return;
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mainView");
            builder.OpenComponent<MobileViewTopBar>(9);
            builder.AddAttribute(10, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\n                ");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "list-spacer viewVertical viewPage");
            builder.OpenComponent<DesktopViewTopBar>(14);
            builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n                    ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "cardView");
            builder.OpenComponent<ActivityContentCard>(19);
            builder.AddAttribute(20, "Content", Content);
            // The card's callback takes a UrlRequestResponse; binding it to HttpErrorOccurred
            // compiles because that method's SyncRequestResponse parameter accepts it, and the
            // optional onClose becomes the Action the card supplies.
            builder.AddAttribute(21, "HttpErrorOccurred", new Action<SharedConstants.UrlRequestResponse, Action>(HttpErrorOccurred));
            builder.AddAttribute(22, "Language", Language);
            // Passed as a plain Action rather than an EventCallback, so OnLanguageChanged must
            // call StateHasChanged itself.
            builder.AddAttribute(23, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
            builder.AddAttribute(24, "Page", SharedConstants.PageType.ContentView);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n                    ");
            builder.OpenComponent<EnumSelectionCard<ActivityContentType>>(26);
            builder.AddAttribute(27, "Header", GeneralLocalization.LinkedContentType);
            // Offers only Place and Event. Editable is false, so this only displays Content.LinkedType.
            builder.AddAttribute(28, "ValidModes", new ActivityContentType[] { ActivityContentType.Place, ActivityContentType.Event });
            builder.AddAttribute(29, "Selected", Content.LinkedType);
            builder.AddAttribute(30, "Editable", false);
            builder.CloseComponent();
            builder.AddMarkupContent(31, "\n                    ");
            builder.OpenComponent<AuthorizeView>(32);
            builder.AddAttribute(33, "Policy", "Admin");
            builder.AddAttribute(34, "Authorized", (RenderFragment<AuthenticationState>)(developer => BuildDeveloperContent));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildDeveloperContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "verticalGroup tinyGap");
            builder.OpenElement(37, "h1");
            builder.AddContent(38, GeneralLocalization.Developer);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                                ");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "viewHorizontal");
            builder.OpenComponent<IsActiveSettings>(42);
            // Content is the object returned by DeepCopy, not the one the handler returned, so
            // settings changed here act on that copy.
            builder.AddAttribute(43, "Activatable", Content);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNotAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NotAuthorizedView>(46);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Content);
            // The as-cast gives null both for a missing id and for an item that is not an
            // ActivityTypeContent, so both cases end in the same NotFound error.
            ActivityTypeContent content = await DataHandler.GetAdditionalContentById(ContentId) as ActivityTypeContent;
            if (content != null)
            {
                Content = content.DeepCopy();
            }
            else
            {
                // No onClose is given here, so closing this error only hides the popup.
                HttpErrorOccurred(new SharedConstants.SyncRequestResponse(
               false,
               System.Net.HttpStatusCode.NotFound,
               GeneralLocalization.IdNotFoundError));
            }
        }
        private void Back()
        {
            // Resolved against the app's base URI, this opens the /content list page.
            Navigation.NavigateTo("content");
        }

        private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action OnCloseHttp { get; set; } = null;
        /// <summary>
        /// Clears the callback after running it, so closing the same popup again does not run it a
        /// second time.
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
    }
}
