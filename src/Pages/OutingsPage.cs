/*
 * Lists all outings as cards that link to their view pages, with a search box, a sort selector and
 * a card for creating a new outing. Sorting and searching are done by DataHandler on its own
 * outing collection. The page only renders DataHandler.SelectedOutings, so each search update
 * sorts first and then narrows the result by the search term. A loader is shown until the cache
 * reports outings as loaded.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/outings")]
    public class OutingsPage : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        
        /// <summary>
        /// The initial sort mode, applied once after loading and replaced by whatever the search
        /// area reports later.
        /// </summary>
        private SharedConstants.SortMode SortBy { get; set; } = SharedConstants.SortMode.Recent;
        private Language Language { get; set; }
        
        private string SearchTerm { get; set; } = "";

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users return before loading, so the page keeps showing the loader
            // unless outings were already cached.
            if (!await DataHandler.IsUserAuthenticated()) return;
            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Outings);
            // The outings are sorted before the first full render, so the list shows up already in
            // the default order.
            DataHandler.SortOutings(SortBy, Language);
        }
        
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent",
                (RenderFragment)((RenderTreeBuilder title) => { title.AddContent(2, GeneralLocalization.Outings); }));
            builder.CloseComponent();
            // Whether outings are cached is read from CacheStatus on each render; this component
            // keeps no flag of its own.
            if (CacheStatus.Get<Outing>())
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "list-spacer viewPage");
                builder.OpenComponent<PageHeader>(5);
                builder.AddAttribute(6, "Header", GeneralLocalization.Outings);
                builder.AddAttribute(7, "ButtonText", GeneralLocalization.NewOuting);
                builder.AddAttribute(8, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewOuting));
                // The header button is hidden. New outings are started through the AddCard below,
                // which calls the same NewOuting handler.
                builder.AddAttribute(9, "ShowButton", false);
                builder.CloseComponent();
                builder.AddMarkupContent(10, "\n        ");
                builder.OpenComponent<SearchArea>(11);
                builder.AddAttribute(12, "OnSearchUpdated", (Action<string, SharedConstants.SortMode>)OnSearchUpdated);
                // Only these three modes are offered in the search area.
                builder.AddAttribute(13, "ValidSortModes", new SharedConstants.SortMode[3]
                {
                    SharedConstants.SortMode.Recent,
                    SharedConstants.SortMode.Alphabetical,
                    SharedConstants.SortMode.Garbage
                });
                builder.CloseComponent();
                builder.AddMarkupContent(14, "\n        <div class=\"divider\"></div>\n        ");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "landscapeCardListView");
                builder.OpenComponent<AddCard>(17);
                builder.AddAttribute(18, "Text", GeneralLocalization.NewOuting);
                builder.AddAttribute(19, "style", "height: 180px; width: 364px");
                builder.AddAttribute(20, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewOuting));
                builder.CloseComponent();
                // Each card is wrapped in a link to /outingview/{Id}, and OutingView resolves that
                // id through its OutingId route parameter.
                foreach (Outing outing in DataHandler.SelectedOutings)
                {
                    builder.OpenElement(21, "a");
                    builder.AddAttribute(22, "class", "addCard");
                    builder.AddAttribute(23, "href", "/outingview/" + outing.Id);
                    builder.OpenComponent<OutingCard>(24);
                    builder.AddAttribute(25, "Outing", outing);
                    builder.AddAttribute(26, "Language", Language);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(27);
                builder.CloseComponent();
            }
        }

        private void NewOuting(MouseEventArgs e)
        {
            Navigation.NavigateTo("outingadd");
        }

        /// <summary>
        /// The sort is applied before the search, so the search narrows the freshly sorted set. An
        /// empty term skips the search, so clearing the box shows the whole sorted list.
        /// StateHasChanged is needed because this is a plain Action callback.
        /// </summary>
        private void OnSearchUpdated(string text, SharedConstants.SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;
            
            DataHandler.SortOutings(SortBy, Language);
            if(!String.IsNullOrEmpty(SearchTerm))
                DataHandler.SearchOutings(SearchTerm);
            StateHasChanged();
        }
    }
}
