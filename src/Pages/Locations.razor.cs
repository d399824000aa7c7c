/*
 * Lists locations one page at a time, with search, sort order and a city filter. Every change from
 * the search area or the city picker goes through OnSearchUpdated. That method asks the data
 * handler to sort, then optionally to search, then to filter by the chosen city, and it resets to
 * the first page. The visible cards are a slice of DataHandler.SelectedLocations, computed from
 * PageNumber and ItemsPerPage on each render. Admins get each card wrapped in a link to its detail
 * view; other signed-in users see the cards alone.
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
using static SolbeVan.Client.Handlers.SharedConstants;
using static SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/locations")]
    public class LocationsPage : ComponentBase
    {

        [Inject] NavigationManager? Navigation { get; set; }
        [Inject] DataBaseHandler? DataHandler { get; set; }

        /// <summary>
        /// The initial order used by OnInitializedAsync; it is replaced by whatever mode the search
        /// area reports.
        /// </summary>
        SortMode SortBy { get; set; } = SortMode.Recent;
        string SearchTerm { get; set; } = "";
        /// <summary>
        /// Static, so the page size is shared by every instance of this page.
        /// </summary>
        static int ItemsPerPage { get; set; } = 36;
        /// <summary>
        /// A zero-based page index. The page selector works with one-based numbers, hence the +1
        /// when rendering and the -1 in PageNumberChanged.
        /// </summary>
        int PageNumber { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.Locations)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenComponent<AuthorizeView>(4);
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderLocationList));
            builder.AddAttribute(45, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<NotAuthorizedView>(46);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void RenderLocationList(RenderTreeBuilder builder)
        {
            // Shows a loader until the cache status reports locations as available.
            if (!Models.CacheStatus.Get<Location>())
            {
                builder.OpenComponent<Loader>(44);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "list-spacer viewPage");
            builder.OpenComponent<PageHeader>(8);
            builder.AddAttribute(9, "Header", GeneralLocalization.Locations);
            builder.AddAttribute(10, "ButtonText", GeneralLocalization.NewLocation);
            builder.AddAttribute(11, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewLocation));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\n                ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "verticalGroup tinyGap");
            builder.OpenComponent<SearchArea>(15);
            builder.AddAttribute(16, "OnSearchUpdated", (Action<string, SortMode>)OnSearchUpdated);
            // Only recent and alphabetical sorting are offered here.
            builder.AddAttribute(17, "ValidSortModes", new SortMode[] { SortMode.Recent, SortMode.Alphabetical });
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\n                    ");
            builder.OpenComponent<CosmosSelection<City>>(19);
            builder.AddAttribute(20, "Objects", DataHandler!.AllCities);
            builder.AddAttribute(21, "GetName", (Func<City, string>)(city => city.Name));
            builder.AddAttribute(22, "SelectionChanged", EventCallback.Factory.Create<City>(this, CityChanged));
            builder.AddAttribute(23, "PlaceholderDisplay", GeneralLocalization.FilterByCity);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(24, "<div class=\"divider\"></div>\n                ");
            builder.OpenComponent<PageSelection>(25);
            builder.AddAttribute(26, "CurrentPage", PageNumber + 1);
            builder.AddAttribute(27, "ItemsPerPage", ItemsPerPage);
            builder.AddAttribute(28, "PageNumberChanged", (Action<int>)PageNumberChanged);
            // The total comes from the full selected list, not from the current slice, so the
            // selector can work out how many pages exist.
            builder.AddAttribute(29, "TotalElements", DataHandler.SelectedLocations.Count);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n                ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "landscapeCardListView");
            builder.OpenComponent<AuthorizeView>(33);
            builder.AddAttribute(34, "Policy", "Admin");
            // The admin branch and the fallback branch differ only in the link. Admins can open
            // /locationview/{id}, which is the detail page's route.
            builder.AddAttribute(35, "Authorized", (RenderFragment<AuthenticationState>)(admin => cards =>
            {
                foreach (Location location in Locations)
                {
                    cards.OpenElement(36, "a");
                    cards.AddAttribute(37, "class", "addCard");
                    cards.AddAttribute(38, "href", "/locationview/" + location.Id);
                    cards.OpenComponent<LocationCard>(39);
                    cards.AddAttribute(40, "Location", location);
                    cards.CloseComponent();
                    cards.CloseElement();
                }
            }));
            builder.AddAttribute(41, "NotAuthorized", (RenderFragment<AuthenticationState>)(admin => cards =>
            {
                foreach (Location location in Locations)
                {
                    cards.OpenComponent<LocationCard>(42);
                    cards.AddAttribute(43, "Location", location);
                    cards.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            if (await DataHandler!.IsUserAuthenticated())
            {
                await DataHandler.Load(CosmosEntityType.Locations, CosmosEntityType.Cities);
                // Sorted once after loading, so the first render already uses SortBy; Language.Any
                // is passed on every sort call on this page.
                DataHandler.SortLocations(SortBy, Culture_Models.Models.Language.Any);
            }
        }

        /// <summary>
        /// The slice for the current page starts at PageNumber * ItemsPerPage and takes at most
        /// ItemsPerPage items. With 80 locations, page index 2 starts at 72 and takes int.Min(36,
        /// 80 - 72) = 8. The start must not pass the list count; resetting PageNumber to 0 on every
        /// search or filter change keeps that true on those paths.
        /// </summary>
        List<Location> Locations => DataHandler!.SelectedLocations.GetRange(PageNumber * ItemsPerPage, int.Min(ItemsPerPage, DataHandler.SelectedLocations.Count - PageNumber * ItemsPerPage));

        void NewLocation(MouseEventArgs e)
        {
            Navigation!.NavigateTo("locationadd");
        }

        void OnSearchUpdated(string text, SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            // The sort is rerun on every update, before the optional search and the city filter,
            // so each change reapplies all three steps in this order.
            DataHandler!.SortLocations(SortBy, Culture_Models.Models.Language.Any);
            // An empty term skips the search call entirely.
            if (!String.IsNullOrEmpty(SearchTerm))
            {
                DataHandler.SearchLocations(SearchTerm);
            }
            // When no city is chosen, the null id is passed on as is.
            DataHandler.FilterLocationsByCity(_selectedCity?.Id);
            // The result count can shrink, so the view goes back to the first page.
            PageNumber = 0;
            StateHasChanged();
        }

        City? _selectedCity;
        /// <summary>
        /// Stores the picked city, then reruns the full update with the current term and sort mode,
        /// so the city filter is applied together with them.
        /// </summary>
        void CityChanged(City? city)
        {
            PageNumber = 0;
            _selectedCity = city;
            OnSearchUpdated(SearchTerm, SortBy);
        }

        void PageNumberChanged(int pageNumber)
        {
            // Converts the selector's one-based number to a zero-based index, clamping at zero: 1
            // becomes 0, and 0 or below also becomes 0.
            PageNumber = int.Max(pageNumber - 1, 0);
            StateHasChanged();
        }
    }
}
