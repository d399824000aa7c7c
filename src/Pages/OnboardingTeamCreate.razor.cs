/*
 * Runs an authorized onboarding page that, once the user is authenticated, loads outings, cities
 * and onboarding progress, keeping template outings, active cities and the user's resident
 * progress. City choice takes two steps: CitySelected holds a pending pick, and only
 * CitySelectionConfirmed moves it into CurrentCity. OnNext saves the progress at step 3 and then
 * navigates, while a failed save shows an error panel through HttpErrorOccurred.
 */
using System.Collections.Generic;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/onboarding/team/{NextDestination}")]
    [Route("/onboarding/team")]
    public partial class OnboardingTeamCreate
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private DataBaseHandler DataHandler { get; set; } = null!;

        [Parameter]
        public string NextDestination { get; set; } = string.Empty;

        private List<Outing> OutingTemplates { get; set; } = null!;


        private Language Language { get; set; } = default!;


        private Locations Current { get; set; }
        private City? CurrentCity { get; set; }

        private ResidentOnboardingProgress? CurrentResidentProgress { get; set; }
        public List<City> Cities { get; set; } = null!;

        private bool Processing { get; set; }

        private SyncRequestResponse HttpErrorResult { get; set; }
        public bool HttpErrorHidden { get; set; } = true;

        protected override async Task OnInitializedAsync()
        {
            // An unauthenticated user leaves every list and the progress null, so OnNext does
            // nothing.
            if (! await DataHandler.IsUserAuthenticated()) return;

            await DataHandler.Load(new[] { CosmosEntityType.Outing, CosmosEntityType.City, CosmosEntityType.OnboardingProgress });

            OutingTemplates = DataHandler.AllOutings.Where(o => o.IsTemplate).ToList();
            Cities = DataHandler.AllCities.Where(c => c.IsActive).ToList();
            // The resident progress that Next saves, as the other onboarding steps take it.
            CurrentResidentProgress = DataHandler.AllUserData.OfType<ResidentOnboardingProgress>().FirstOrDefault()?.DeepCopy();
        }

        private void OnClose()
        {
            Navigation.NavigateTo("/", false);
        }

        private void OnBack()
        {
            Navigation.NavigateTo("onboarding/residents/selection", false);
        }

        private async void OnNext()
        {
            // Without a progress record there is nothing to save, so the button has no effect.
            if (CurrentResidentProgress is null) return;

            Processing = true;

            // The step is set on this object before saving, so after a failed save it still reads
            // 3 when the user retries.
            CurrentResidentProgress.Progress = 3;
            var response = await DataHandler.SyncCosmosEntity(CurrentResidentProgress);
            if (!response.IsSuccess())
            {
                // Processing is cleared before the error panel shows, so the user is not left in a
                // busy state.
                Processing = false;
                HttpErrorOccurred(response);
                return;
            }

            Processing = false;
            // An empty route parameter falls back to the general onboarding page.
            if (!string.IsNullOrEmpty(NextDestination)) Navigation.NavigateTo(NextDestination, false);
            else Navigation.NavigateTo("onboarding", false);
        }

        private void SelectionChanged(Locations locations)
        {
            Current = locations;
            StateHasChanged();
        }
        /// <summary>
        /// The pending pick, kept apart from CurrentCity until the user confirms it.
        /// </summary>
        private City? _selectedCity = null;
        private void CitySelected(City city)
        {
            _selectedCity = city;
            StateHasChanged();
        }

        private void CitySelectionConfirmed()
        {
            CurrentCity = _selectedCity;
            StateHasChanged();
        }
        
        /// <summary>
        /// OnNext passes no callback, so closing its error panel only hides it.
        /// </summary>
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action? OnCloseHttp { get; set; }
        private void OnCloseHttpError()
        {
            // The callback runs at most once, because it is cleared right after it runs.
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }
    }
}
