/*
 * Renders the authorized cities list page at /cities, with a title and an AuthorizeView that shows
 * a not-authorized view to signed-out users. Signed-in users see a loader until CacheStatus
 * reports cities cached; then they see a header with a new-city button, a search area and a card
 * list. Cities are loaded and sorted once on initialization, and each search update re-sorts them
 * and applies the search through DataHandler. Both card renderers read DataHandler.SelectedCities,
 * so whatever sorting and searching last left there is what gets shown.
 */
using System.Threading.Tasks;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Shared;
using SolbeVan.Client.Models;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/cities")]
    public class CitiesPage : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        /// <summary>
        /// Starts as Recent for the first sort in OnInitializedAsync and is replaced by the mode
        /// from every search update.
        /// </summary>
        SortMode SortBy { get; set; } = SortMode.Recent;
        string SearchTerm { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.Cities)));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenComponent<AuthorizeView>(4);
            // The authentication state is ignored here; authorized users get the content from
            // RenderContent.
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderContent));
            builder.AddAttribute(30, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.OpenComponent<NotAuthorizedView>(31);
                notAuthorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            // Until the city cache reports ready, only the Loader is emitted, so nothing reads
            // SelectedCities early.
            if (CacheStatus.Get<City>())
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "list-spacer viewPage");

                builder.OpenComponent<PageHeader>(8);
                builder.AddAttribute(9, "Header", GeneralLocalization.Cities);
                builder.AddAttribute(10, "ButtonText", GeneralLocalization.NewCity);
                builder.AddAttribute(11, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewCity));
                builder.CloseComponent();
                builder.AddMarkupContent(12, "\n                ");

                builder.OpenComponent<SearchArea>(13);
                // A plain Action callback, so Blazor does not re-render this page when it fires;
                // OnSearchUpdated calls StateHasChanged itself. Only the two sort modes listed
                // here are offered to the search area.
                builder.AddAttribute(14, "OnSearchUpdated", new System.Action<string, SortMode>(OnSearchUpdated));
                builder.AddAttribute(15, "ValidSortModes", new[] { SortMode.Recent, SortMode.Alphabetical });
                builder.CloseComponent();
                builder.AddMarkupContent(16, "\n                <div class=\"divider\"></div>\n                ");

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "landscapeCardListView");
                builder.OpenComponent<AuthorizeView>(19);
                builder.AddAttribute(20, "Policy", "Admin");
                // Users who meet the Admin policy get cards wrapped in links; all other signed-in
                // users get plain cards.
                builder.AddAttribute(21, "Authorized", (RenderFragment<AuthenticationState>)(admin => RenderLinkedCards));
                builder.AddAttribute(26, "NotAuthorized", (RenderFragment<AuthenticationState>)(admin => RenderCards));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                return;
            }

            builder.OpenComponent<Loader>(29);
            builder.CloseComponent();
        }

        private void RenderLinkedCards(RenderTreeBuilder builder)
        {
            foreach (City city in DataHandler.SelectedCities)
            {
                // Sequence numbers are fixed per source position, so reusing 22 to 25 on every
                // loop pass gives each city the same frame shape for diffing.
                builder.OpenElement(22, "a");
                // Each card links to that city's view, for example Id 5 gives "/cityview/5".
                builder.AddAttribute(23, "href", "/cityview/" + city.Id);
                builder.OpenComponent<CityCard>(24);
                builder.AddAttribute(25, "City", city);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private void RenderCards(RenderTreeBuilder builder)
        {
            foreach (City city in DataHandler.SelectedCities)
            {
                builder.OpenComponent<CityCard>(27);
                builder.AddAttribute(28, "City", city);
                builder.CloseComponent();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // When the user is not authenticated, loading and sorting are both skipped.
            if(await DataHandler.IsUserAuthenticated())
            {
                await DataHandler.Load(CosmosEntityType.City);
                DataHandler.SortCities(SortBy);
            }
        }
        

        void NewCity (MouseEventArgs e)
        {
            // The relative "cityadd" is resolved against the app's base URI.
            Navigation.NavigateTo("cityadd");
        }

        void OnSearchUpdated (string text, SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            // Sorting runs on every update, but the search runs only for a non-empty term; for
            // example, clearing the text and choosing Alphabetical only re-sorts.
            DataHandler.SortCities(SortBy);
            if (!string.IsNullOrEmpty(SearchTerm))
            {
                DataHandler.SearchCities(SearchTerm);
            }
            // Needed because the Action callback does not trigger a re-render by itself.
            StateHasChanged();
        }


    }
}
