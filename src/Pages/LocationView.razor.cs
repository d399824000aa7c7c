/*
 * Shows one location, picked by the id in the route, to admins. On initialization it loads cities
 * and locations through the data handler, looks up the location and its city, and stores them.
 * Until a location is set, the authorized branch renders a loader. A missing or unknown id, like
 * any error reported by the child location card, goes through HttpErrorOccurred, which fills the
 * shared error state and unhides the HttpError popup. Closing the popup runs the callback supplied
 * with the error once and hides the popup again.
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
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;
using static SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Authorize guards the route for any signed-in user; the AuthorizeView in the render tree
    /// narrows the details to the Admin policy.
    /// </summary>
    [Authorize]
    [Route("/locationview/{LocationId}")]
    public class LocationView : ComponentBase
    {
        [Inject] NavigationManager? Navigation { get; set; }
        [Inject] DataBaseHandler? DataHandler { get; set; }

        /// <summary>
        /// Starts hidden; only HttpErrorOccurred shows the popup and only OnCloseHttpError hides it
        /// again.
        /// </summary>
        bool HttpErrorHidden { get; set; } = true;
        [Parameter] public string? LocationId { get; set; }

        Location? Location { get; set; }
        City? SelectedCity{ get; set; }
        /// <summary>
        /// Stays null until the first error is reported, yet it is passed to HttpError even while
        /// the popup is hidden.
        /// </summary>
        SyncRequestResponse HttpErrorResult { get; set; }

        /// <summary>
        /// The HttpError popup sits outside the AuthorizeView, so errors show whether or not the
        /// user meets the Admin policy. Sequence numbers are fixed per call site so that Blazor can
        /// diff one render against the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.LocationView)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "Admin");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderLocation));
            builder.AddAttribute(34, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<NotAuthorizedView>(35);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\n\n\n");
            builder.OpenComponent<HttpError>(37);
            builder.AddAttribute(38, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(39, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(40, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        void RenderLocation(RenderTreeBuilder builder)
        {
            // Location is null until OnInitializedAsync finds it, and it stays null for
            // unauthenticated users and unknown ids, so those cases keep showing the loader.
            if (Location is null)
            {
                builder.OpenComponent<Loader>(33);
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
            builder.AddAttribute(13, "class", "list-spacer viewVertical");
            builder.OpenComponent<DesktopViewTopBar>(14);
            builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create(this, Back));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n                    ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "cardView");
            builder.OpenComponent<LocationCard>(19);
            builder.AddAttribute(20, "Location", Location);
            // The card reports its own request failures through the same popup, optionally with an
            // action to run when the user closes it.
            builder.AddAttribute(21, "HttpErrorOccurred", (Action<UrlRequestResponse, Action>)HttpErrorOccurred);
            builder.AddAttribute(22, "Page", PageType.LocationView);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n                    ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "verticalGroup tinyGap");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "viewHorizontal");
            builder.OpenComponent<ItemCard<City>>(28);
            builder.AddAttribute(29, "Editable", false);
            builder.AddAttribute(30, "Header", GeneralLocalization.City);
            builder.AddAttribute(31, "Item", SelectedCity);
            builder.AddAttribute(32, "GetItemName", (Func<City, string>)(city => city.Name));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users leave early, with nothing loaded and no error raised.
            if (!await DataHandler!.IsUserAuthenticated())
                return;
            await DataHandler!.Load(CosmosEntityType.Cities, CosmosEntityType.Locations);
            // An empty or missing id is treated the same as an id with no matching location: both
            // raise a not-found error instead of showing details.
            if (!string.IsNullOrEmpty(LocationId) && await DataHandler!.GetLocationById(LocationId) is Location location)
            {
                Location = location;
                SelectedCity = await DataHandler.GetCityById(location.CityId);
            }
            else
            {
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, IdNotFoundError));
            }
        }

        void Back()
        {
            // A relative path, resolved against the app base address, that leads back to the
            // location list route.
            Navigation!.NavigateTo("locations");
        }
        void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            // Needed because the card calls this through a plain Action delegate, which, unlike an
            // EventCallback, does not make Blazor re-render this component.
            StateHasChanged();
        }
         Action? OnCloseHttp { get; set; }
        void OnCloseHttpError()
        {
            // Runs the callback from the last reported error, then clears it so a later close
            // cannot run it again. No StateHasChanged is needed here, since HttpError calls this
            // through an EventCallback bound to this component.
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;

        }

    }
}
