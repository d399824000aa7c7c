using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static SolbeVan.Client.Handlers.SharedConstants;
using static SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Page for displaying a list of walking tours.
    /// </summary>
    [Authorize]
    [Route("/WalkingTours")]
    [Route("/WalkingTours/{EmailBase46}")]
    public class WalkingToursPage : ComponentBase
    {
        /// <summary>
        /// Builds the page markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, GeneralLocalization.WalkingTours)));
            builder.CloseComponent();

            // The tour list and search render only once CacheStatus.Get<WalkingTour>() returns
            // true. Until then the Loader shows.
            if (CacheStatus.Get<WalkingTour>())
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "list-spacer viewPage");
                builder.OpenComponent<PageHeader>(5);
                builder.AddAttribute(6, "Header", GeneralLocalization.WalkingTours);
                builder.AddAttribute(7, "ButtonText", GeneralLocalization.NewWalkingTour);
                builder.AddAttribute(8, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewMap));
                // ShowButton is false, so ButtonText and OnButtonClicked have no visible effect
                // while it stays so.
                builder.AddAttribute(9, "ShowButton", false);
                builder.CloseComponent();
                builder.AddMarkupContent(10, "\n        ");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "horizontalGroup align-content-start mediumGap fullWidth wrap");
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "button large primary addCard");
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewMap));
                builder.AddMarkupContent(15, "<span class=\"ti ti-plus\"></span> ");
                builder.AddContent(16, GeneralLocalization.NewWalkingTour);
                builder.CloseElement();
                builder.AddMarkupContent(17, "\n            ");
                builder.AddMarkupContent(18, "<button class=\"button large secondary addCard\"><span class=\"ti ti-file-broken\"></span> Template 1\n            </button>\n            ");
                builder.AddMarkupContent(19, "<button class=\"button large secondary addCard\"><span class=\"ti ti-file-broken\"></span> Template 2\n            </button>\n            ");
                builder.AddMarkupContent(20, "<button class=\"button large secondary addCard\"><span class=\"ti ti-file-broken\"></span> Template 3\n            </button>");
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n        <div class=\"divider\"></div>\n        ");
                builder.OpenComponent<SearchArea>(22);
                // This is passed as a plain Action rather than an EventCallback, so no render
                // follows on its own. OnSearchUpdated calls StateHasChanged itself.
                builder.AddAttribute(23, "OnSearchUpdated", new Action<string, SortMode>(OnSearchUpdated));
                // Only these two sort modes are offered.
                builder.AddAttribute(24, "ValidSortModes", new SortMode[] { SortMode.Recent, SortMode.Alphabetical });
                builder.CloseComponent();
                builder.AddMarkupContent(25, "\n        <div class=\"divider\"></div>\n        ");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "landscapeCardListView");

                // The page keeps no list of its own. Whatever SortMaps and SearchMaps leave in
                // SelectedWalkingTours is what shows, only the route email's tours when one is given.
                foreach (WalkingTour tour in DataHandler.SelectedWalkingTours.Where(t => EmailTourIds == null || EmailTourIds.Contains(t.Id)))
                {
                    builder.OpenElement(28, "a");
                    // Each card is a plain link to that tour's edit page, keyed by the tour id.
                    builder.AddAttribute(29, "href", "/WalkingTourEdit/" + tour.Id);
                    builder.OpenComponent<WalkingTourCard>(30);
                    builder.AddAttribute(31, "Tour", tour);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(32);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Gets or sets the navigation manager.
        /// </summary>
        [Inject]
        NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Gets or sets the email to use for loading the walking tours.
        /// </summary>
        [Parameter]
        public string EmailBase46 { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the database handler.
        /// </summary>
        [Inject]
        DataBaseHandler DataHandler { get; set; } = default!;

        /// <summary>
        /// Gets or sets the sorting mode.
        /// </summary>
        SortMode SortBy { get; set; } = SortMode.Recent;

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        string SearchTerm { get; set; } = string.Empty;

        /// <summary>
        /// The ids of the tours of the email in the route; null shows every tour.
        /// </summary>
        HashSet<string>? EmailTourIds { get; set; }

        /// <summary>
        /// Initializes the component and loads walking tours data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            await DataHandler.Load(CosmosEntityType.WalkingTour);
            if (!string.IsNullOrEmpty(EmailBase46))
            {
                var email = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(EmailBase46));
                EmailTourIds = (await DataHandler.GetWalkingToursByEmail(email) ?? new()).Select(t => t.Id).ToHashSet();
            }
            // The first sort uses the default, Recent, before any search input arrives.
            DataHandler.SortMaps(SortBy);
        }

        /// <summary>
        /// Handles the MouseEventArgs to navigate to the new walking tour page.
        /// </summary>
        /// <param name="e">The MouseEventArgs object.</param>
        private void NewMap(MouseEventArgs e)
        {
            // This route carries no id, unlike the card links, which carry the tour id.
            Navigation.NavigateTo("WalkingTourEdit");
        }

        /// <summary>
        /// Handles the SearchUpdated event to sort and search the walking tours.
        /// </summary>
        /// <param name="text">The search text.</param>
        /// <param name="mode">The sorting mode.</param>
        void OnSearchUpdated(string text, SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            // Sorting runs on every update, and always before searching. An empty term runs the
            // sort alone.
            DataHandler.SortMaps(SortBy);

            if (!string.IsNullOrEmpty(SearchTerm))
            {
                DataHandler.SearchMaps(SearchTerm);
            }

            StateHasChanged();
        }
    }
}
