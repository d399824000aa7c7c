/*
 * Lists business locations for admins and lets them search, sort and start adding a new one.
 * OnInitializedAsync loads businesses through DataBaseHandler and sorts them with the default
 * Recent mode. BuildRenderTree then draws one linked BusinessCard for each entry of
 * DataHandler.SelectedBusinesses. SearchArea reports text and sort mode to OnSearchUpdated, which
 * re-sorts and searches through the handler and then re-renders. Users who do not meet the Admin
 * policy see a ServiceDescription instead.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Culture_Models.Models;
using static SolbeVan.Client.Handlers.SharedConstants;
using static Culture_Models.Models.BusinessLocation;



namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/businesses")]
    public class BusinessLocationPage : ComponentBase
    {
        [Inject] private NavigationManager? Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        /// <summary>
        /// Recent by default; OnSearchUpdated replaces it with whatever mode SearchArea reports.
        /// </summary>
        private SortMode SortBy { get; set; } = SortMode.Recent;
        private Language Language { get; set; }
        /// <summary>
        /// An empty term means no search is applied after sorting.
        /// </summary>
        private string SearchTerm { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.Businesses)));
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Policy", "Admin");
            // Only users who meet the Admin policy reach the list; everyone else gets
            // ServiceDescription through NotAuthorized.
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // This is checked on every render, so the Loader shows until CacheStatus reports
                // businesses as ready; the render that follows the completion of
                // OnInitializedAsync picks up the loaded state.
                if (!CacheStatus.Get<BusinessLocation>())
                {
                    content.OpenComponent<Loader>(32);
                    content.CloseComponent();
                    return;
                }

                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "list-spacer viewPage");
                content.OpenComponent<PageHeader>(9);
                content.AddAttribute(10, "Header", GeneralLocalization.Businesses);
                content.AddAttribute(11, "ButtonText", GeneralLocalization.NewPOI);
                content.AddAttribute(12, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewBusiness));
                // The header button stays hidden; the AddCard below is the visible way to reach
                // NewBusiness.
                content.AddAttribute(13, "ShowButton", false);
                content.CloseComponent();
                content.OpenComponent<SearchArea>(15);
                content.AddAttribute(16, "OnSearchUpdated", new Action<string, SortMode>(OnSearchUpdated));
                content.AddAttribute(17, "DisplayMode", DisplayType.DropdownDesktopTabsMobile);
                // Restricts SearchArea to offering only these two sort modes.
                content.AddAttribute(18, "ValidSortModes", new[] { SortMode.Recent, SortMode.Alphabetical });
                content.CloseComponent();
                content.AddMarkupContent(19, "\n                <div class=\"divider\"></div>\n                ");
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "portraitCardListView");
                content.OpenComponent<AddCard>(22);
                content.AddAttribute(23, "Text", GeneralLocalization.NewPOI);
                content.AddAttribute(24, "style", "height: 308px; width: 173px");
                content.AddAttribute(25, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewBusiness));
                content.CloseComponent();
                // A null or empty selection leaves only the AddCard in the list.
                if (DataHandler.SelectedBusinesses is { Count: > 0 })
                {
                    foreach (var business in DataHandler.SelectedBusinesses)
                    {
                        content.OpenElement(26, "a");
                        content.AddAttribute(27, "class", "addCard");
                        // Each card links to the detail route with the business id, where
                        // BusinessLocationView loads that business by id.
                        content.AddAttribute(28, "href", "/businessview/" + business.Id);
                        content.OpenComponent<BusinessCard>(29);
                        content.AddAttribute(30, "Business", business);
                        content.AddAttribute(31, "Language", Language);
                        content.CloseComponent();
                        content.CloseElement();
                    }
                }
                content.CloseElement();
                content.CloseElement();
            }));
            builder.AddAttribute(33, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<ServiceDescription>(34);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /*
         * Initalization
         */

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users skip loading; the page still renders, and AuthorizeView
            // decides what they see.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Business);
            // Applies the default sort once after loading, before any search has been entered.
            DataHandler.SortBusinessLocations(SortBy, Language);

        }

        private void NewBusiness(MouseEventArgs e)
        {
            Navigation.NavigateTo("businessadd");
        }

        /*
         * SearchArea 
         */
        private void OnSearchUpdated(string text, SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            // Sorting always runs first and the search runs only for a non-empty term; for
            // example, switching from Recent to Alphabetical with an empty search box just
            // reorders the list.
            DataHandler.SortBusinessLocations(SortBy, Language);
            if (!string.IsNullOrEmpty(SearchTerm))
            {
                DataHandler.SearchBusinessLocations(SearchTerm);
            }

            // Needed because SearchArea calls this as a plain Action, which does not trigger a
            // re-render on its own.
            StateHasChanged();
        }
    }
}
