/*
 * Shows a read-only admin view of one route activity, looked up by the ContentId route segment.
 * OnInitializedAsync checks authentication, loads the additional content collection, and keeps a
 * deep copy of the item only when it is a RouteActivityContent; any other outcome raises a
 * not-found error. BuildRenderTree always emits the page title, an Admin-policy AuthorizeView and
 * the HttpError overlay. The overlay's visibility comes from HttpErrorHidden and HttpErrorResult,
 * which HttpErrorOccurred, OnCloseHttpError and SendToGarbage set. The authorized branch shows a
 * loader until Content is set, then the content card, linked type, route points and developer
 * settings.
 */
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Messages;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Only authenticated users reach the page, and the route's ContentId segment is bound to the
    /// ContentId parameter.
    /// </summary>
    [Authorize]
    [Route("/content/routeactivityview/{ContentId}")]
    public class RouteActivityView : ComponentBase
    {

        #region Properties

        /// <summary>
        /// Comes from the route, and a null or empty value makes initialization report a not-found
        /// error instead of looking anything up.
        /// </summary>
        [Parameter]
        public string ContentId { get; set; }

        /// <summary>
        /// Stays null until initialization finds a matching route activity, and while it is null
        /// the authorized branch renders only the loader.
        /// </summary>
        private RouteActivityContent? Content { get; set; }

        /// <summary>
        /// Holds the response the HttpError overlay shows, set by HttpErrorOccurred or by a failed
        /// SendToGarbage.
        /// </summary>
        private SyncRequestResponse? HttpErrorResult { get; set; }

        /// <summary>
        /// Starts null and is set only through OnLanguageChanged, then passed back to the content
        /// card on the next render.
        /// </summary>
        private Language? Language { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        #endregion

        #region Rendering

        /// <summary>
        /// The overlay is a sibling of the AuthorizeView rather than inside it, so a not-found
        /// error set during initialization shows no matter which authorization branch is active.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, GeneralLocalization.RouteActivityTypeView)));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(2);
            builder.AddAttribute(3, "Policy", "Admin");
            // Both fragments ignore the authentication state and return a method group, which
            // converts to a RenderFragment.
            builder.AddAttribute(4, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
            builder.AddAttribute(5, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => BuildNotAuthorizedContent));
            builder.CloseComponent();

            builder.OpenComponent<HttpError>(6);
            builder.AddAttribute(7, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(8, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(9, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        /// <summary>
        /// The early return keeps every later dereference of Content from running on null, for
        /// example while initialization is still awaiting or after the id was not found, when the
        /// loader stays under the error overlay.
        /// </summary>
        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            if (Content is null)
            {
                // Uses sequence 100 so it never collides with the 0 to 41 range of the full layout
                // built below.
                builder.OpenComponent<Loader>(100);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView");

            builder.OpenComponent<MobileViewTopBar>(2);
            // Both the mobile and the desktop top bar call Back, so either close control returns
            // to the content list.
            builder.AddAttribute(3, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "list-spacer viewPage");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "viewVertical");

            builder.OpenComponent<DesktopViewTopBar>(8);
            builder.AddAttribute(9, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "cardView");
            builder.OpenComponent<ActivityContentCard>(12);
            builder.AddAttribute(13, "Content", Content);
            builder.AddAttribute(14, "Language", Language);
            // The cast gives the card a plain delegate, and a language chosen there goes through
            // OnLanguageChanged into Language, which the previous attribute hands back to the
            // card.
            builder.AddAttribute(15, "OnLanguageChanged", (Action<Language>)OnLanguageChanged);
            builder.AddAttribute(16, "Page", PageType.ContentView);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<EnumSelectionCard<ActivityContentType>>(17);
            builder.AddAttribute(18, "Header", GeneralLocalization.LinkedContentType);
            // Offers only Gathering and Route, and because Editable is false the card only
            // displays the stored LinkedType.
            builder.AddAttribute(19, "ValidModes", new ActivityContentType[] { ActivityContentType.Gathering, ActivityContentType.Route });
            builder.AddAttribute(20, "Selected", Content.LinkedType);
            builder.AddAttribute(21, "Editable", false);
            builder.CloseComponent();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "verticalGroup");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "headline4");
            builder.AddContent(26, GeneralLocalization.Points);
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "horizontalGroup reverse-wrap");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "subList-vertical h50v");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "content-list-vertical");
            // Emits one read-only GpsDataBlock per route point, in list order, and an empty list
            // leaves the container empty. The same sequence numbers repeat on each pass and no key
            // is set, so items are matched by position between renders.
            foreach (GPSData point in Content.RoutePoints)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "horizontalCardViewLayout mediumPadding");
                builder.OpenComponent<GpsDataBlock>(35);
                builder.AddAttribute(36, "GpsData", point);
                builder.AddAttribute(37, "Editable", false);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "<div class=\"map-edit\"></div>");
            builder.CloseElement();
            builder.CloseElement();

            // The nested AuthorizeView uses the same Admin policy and supplies only an Authorized
            // fragment, so nothing renders for other users.
            builder.OpenComponent<AuthorizeView>(39);
            builder.AddAttribute(40, "Policy", "Admin");
            builder.AddAttribute(41, "Authorized", (RenderFragment<AuthenticationState>)(developer => BuildDeveloperSettings));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Passes the loaded Content to IsActiveSettings with Editable true, which makes the
        /// active-state control the only editable part of the page.
        /// </summary>
        private void BuildDeveloperSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "verticalGroup tinyGap");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "headline4");
            builder.AddContent(4, GeneralLocalization.Developer);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "viewHorizontal");
            builder.OpenComponent<IsActiveSettings>(7);
            builder.AddAttribute(8, "Activatable", Content);
            builder.AddAttribute(9, "Editable", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNotAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<NotAuthorizedView>(0);
            builder.CloseComponent();
        }

        #endregion

        #region Initializers

        /// <summary>
        /// An unauthenticated user returns early with Content still null. Otherwise the collection
        /// is loaded before the lookup, and the pattern match both rejects null and requires the
        /// RouteActivityContent type, so an unknown id or an item of another kind goes to the error
        /// branch.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            var authenticated = await DataHandler.IsUserAuthenticated();
            if (!authenticated)
                return;

            await this.DataHandler.Load(CosmosEntityType.AdditionalContent);
            if (!string.IsNullOrEmpty(ContentId) && await this.DataHandler.GetAdditionalContentById(ContentId) is RouteActivityContent cont)
            {
                Content = cont.DeepCopy();
            }
            else
            {
                // No close action is passed, so dismissing this error only hides the overlay and
                // the loader remains.
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
            }
        }

        /// <summary>
        /// Navigates to the relative "content" path within the app without forcing a reload.
        /// </summary>
        public void Back()
        {
            Navigation.NavigateTo("content", false);
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// Starts true so the overlay is hidden until an error is recorded.
        /// </summary>
        public bool HttpErrorHidden { get; set; } = true;
        /// <summary>
        /// The optional onClose is kept until the overlay is dismissed. StateHasChanged is called
        /// because this can run during initialization or outside an event handler, where no
        /// re-render would otherwise follow.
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
        /// The stored callback is invoked and then cleared, so each one runs at most once. The
        /// EventCallback created with this as receiver re-renders the component afterwards, which
        /// applies the hidden flag.
        /// </summary>
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;

            HttpErrorHidden = true;
        }

        /// <summary>
        /// Set back to true by HideDeletePopup when a deletion fails.
        /// </summary>
        public bool DeletePopupHidden { get; set; } = true;
        private void HideDeletePopup()
        {
            DeletePopupHidden = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Does nothing while Content is null. On failure it closes the delete popup and shows the
        /// response directly, leaving any stored close action unchanged. On success it leaves for
        /// the content list.
        /// </summary>
        public async void SendToGarbage()
        {
            if (Content is null)
                return;

            var response = await DataHandler.GarbageCosmosEntity(Content);
            if (!response.IsSuccess())
            {
                HideDeletePopup();
                HttpErrorResult = response;
                HttpErrorHidden = false;
                StateHasChanged();
            }
            else
            {
                Navigation.NavigateTo("content", false);
            }
        }

        /// <summary>
        /// Stores the language picked in the content card and re-renders so the card receives it.
        /// </summary>
        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }
        #endregion
    }
}
