/*
 * Lists gatherings: on start it checks sign-in, reads the preferred language, loads gathering data
 * through the injected handler and sorts it, and each search update re-sorts and, given a term,
 * filters it. The list state lives in DataHandler, so this component only records the chosen mode
 * and term.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages
{
    public partial class GatheringsPage
    {
        #region Properties

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private DataBaseHandler DataHandler { get; set; }

        private Language Language { get; set; }
        private SortMode SortBy { get; set; } = SortMode.Recent;
        private string SearchTerm { get; set; } = "";

        #endregion

        #region Methods
        protected override async Task OnInitializedAsync()
        {
            // An unauthenticated user returns early, leaving Language unset and nothing loaded.
            if (!await DataHandler.IsUserAuthenticated())
                return;

            Language = await DataHandler.GetPrefferedLanguage();
            await DataHandler.Load(CosmosEntityType.Gathering);

            DataHandler.SortGatherings(SortBy, Language.Null);
        }

        private void NewGathering(MouseEventArgs e) => Navigation.NavigateTo("gatheringadd");

        private void OnSearchUpdated(string text, SortMode mode)
        {
            SortBy = mode;
            SearchTerm = text;

            // Sorting runs on every update; an empty term skips searching below.
            DataHandler.SortGatherings(SortBy, Language.Null);

            if (!string.IsNullOrEmpty(SearchTerm))
                DataHandler.SearchGatherings(SearchTerm);

            // Forces a re-render because the changed results sit in DataHandler.
            StateHasChanged();
        }
        #endregion
    }
}
