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
    /// <summary>
    /// Outing list page. Each card links to /outingview/{id}, and that page loads the outing again
    /// from the id in the route.
    /// </summary>
    [Authorize]
    [Route("/outings")]
    public class OutingsPage : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        
        private SharedConstants.SortMode SortBy { get; set; } = SharedConstants.SortMode.Recent;
        private Language Language { get; set; }
        
        private string SearchTerm { get; set; } = "";

        protected override async Task OnInitializedAsync()
        {
            // When the handler reports no authenticated user, nothing is loaded and Language stays
            // null.
            if (!await DataHandler.IsUserAuthenticated()) return;
            Language = await DataHandler.GetPrefferedLanguage();
            // Outings have to be loaded before they can be sorted.
            await DataHandler.Load(CosmosEntityType.Outings);
            DataHandler.SortOutings(SortBy, Language);
        }
        
        /// <summary>
        /// The integer passed to each builder call is a sequence number for a fixed position in
        /// this tree. Keep each one constant for its call so Blazor's diff matches frames across
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent",
                (RenderFragment)((RenderTreeBuilder title) => { title.AddContent(2, GeneralLocalization.Outings); }));
            __builder.CloseComponent();
            // The loader shows until the outing cache is marked as loaded.
            if (CacheStatus.Get<Outing>())
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "list-spacer viewPage");
                __builder.OpenComponent<PageHeader>(5);
                __builder.AddAttribute(6, "Header", GeneralLocalization.Outings);
                __builder.AddAttribute(7, "ButtonText", GeneralLocalization.NewOuting);
                __builder.AddAttribute(8, "OnButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewOuting));
                // The header button is hidden. New outings are started from the AddCard below,
                // which uses the same handler.
                __builder.AddAttribute(9, "ShowButton", false);
                __builder.CloseComponent();
                __builder.AddMarkupContent(10, "\n        ");
                __builder.OpenComponent<SearchArea>(11);
                __builder.AddAttribute(12, "OnSearchUpdated", (Action<string, SharedConstants.SortMode>)OnSearchUpdated);
                __builder.AddAttribute(13, "ValidSortModes", new SharedConstants.SortMode[3]
                {
                    SharedConstants.SortMode.Recent,
                    SharedConstants.SortMode.Alphabetical,
                    SharedConstants.SortMode.Garbage
                });
                __builder.CloseComponent();
                __builder.AddMarkupContent(14, "\n        <div class=\"divider\"></div>\n        ");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "landscapeCardListView");
                __builder.OpenComponent<AddCard>(17);
                __builder.AddAttribute(18, "Text", GeneralLocalization.NewOuting);
                __builder.AddAttribute(19, "style", "height: 180px; width: 364px");
                __builder.AddAttribute(20, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, NewOuting));
                __builder.CloseComponent();
                foreach (Outing outing in DataHandler.SelectedOutings)
                {
                    __builder.OpenElement(21, "a");
                    __builder.AddAttribute(22, "class", "addCard");
                    __builder.AddAttribute(23, "href", "/outingview/" + outing.Id);
                    __builder.OpenComponent<OutingCard>(24);
                    __builder.AddAttribute(25, "Outing", outing);
                    __builder.AddAttribute(26, "Language", Language);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                __builder.CloseElement();

                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<Loader>(27);
                __builder.CloseComponent();
            }
        }

        private void NewOuting(MouseEventArgs e)
        {
            Navigation.NavigateTo("outingadd");
        }

        /// <summary>
        /// Sorting runs on every update. The search filter is applied after it only when the term
        /// is non-empty, so an empty term leaves just the sorted list.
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
