/*
 * Code-behind for a page that loads the user's saved resident progress record, lets them choose an
 * active city, search map points and pick locations, then saves the progress and moves to a
 * waitlist page. OnInitializedAsync finds the record, by GatheringId when one is given and
 * otherwise the first one, and works on a DeepCopy of it. City selection takes two steps:
 * CitySelected holds a pending choice and CitySelectionConfirmed applies it. AutoSave and OnNext
 * both write the record through SyncCosmosEntity. Failures open an error panel whose optional
 * close callback runs once.
 */
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Culture_Models.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    public partial class OnboardingResidentContent
    {
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private DataBaseHandler DataHandler { get; set; } = null!;
        /// <summary>
        /// When non-empty, this must match the Id of a loaded ResidentOnboardingProgress, or an
        /// error is shown and the user is sent to "onboarding" when it closes.
        /// </summary>
        [Parameter] public string GatheringId { get; set; } = string.Empty;
        
        private Language Language { get; set; }

        private List<ItemLocation> Suggested { get; set; } = [];
        private List<ItemLocation> Selected { get; set; } = [];

        private Locations Current { get; set; }
        private City? CurrentCity { get; set; } = null;
        private City? _selectedCity;
        private bool Processing { get; set; } = false;
        public bool HttpErrorHidden { get; set; } = true;

        private SyncRequestResponse HttpErrorResult { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Read before the authentication check, so Language is set even when the method
            // returns early.
            Language = await DataHandler.GetPrefferedLanguage();

            if(!await DataHandler.IsUserAuthenticated())
            {
                return;
            }

            // These entity types are loaded before the AllUserData queries below read the progress
            // records.
            await DataHandler.Load(
            [
                CosmosEntityType.ActivityType,
                CosmosEntityType.CityRequest,
                CosmosEntityType.OnboardingProgress
            ]);

            if (!string.IsNullOrEmpty(this.GatheringId))
            {
                ResidentOnboardingProgress? loadedProgress = DataHandler.AllUserData
                    .OfType<ResidentOnboardingProgress>()
                    .FirstOrDefault(g => g.Id == this.GatheringId);

                if (loadedProgress != null)
                {
                    // The page edits a DeepCopy, not the entry held in AllUserData.
                    CurrentResidentProgress = loadedProgress.DeepCopy();
                }
                else
                {
                    //Invalid ID, redirect once the error is closed
                    HttpErrorOccurred(new SyncRequestResponse(isSuccess: false, httpStatus: System.Net.HttpStatusCode.NotFound, displayString: GeneralLocalization.IdNotFoundError), onClose: () => Navigation.NavigateTo("onboarding", false));

                    return;
                }
            }
            else
            {
                ResidentOnboardingProgress? loadedProgress = DataHandler.AllUserData
                    .OfType<ResidentOnboardingProgress>()
                    .FirstOrDefault();

                if (loadedProgress != null)
                {
                    CurrentResidentProgress = loadedProgress.DeepCopy();
                    // Only this branch fills in a missing Data, and OnNext returns without saving
                    // while Data is null.
                    CurrentResidentProgress.Data ??= new Gathering();
                }
            }

            // This is reached only when no GatheringId was given and the user has no progress
            // record.
            if (CurrentResidentProgress == null)
            {
                Navigation.NavigateTo("onboarding", false);
                return;
            }

            // Only active cities are offered for selection.
            Cities = DataHandler.AllCities.Where(c=>c.IsActive).ToList();

            Activity = await DataHandler.GetActivityById(CurrentResidentProgress.ActivityId);
        }
        
        private ActivityTypeContent? Activity { get; set; }
        private ResidentOnboardingProgress? CurrentResidentProgress { get; set; }
        public List<City> Cities { get; set; } = null!;
        
        private void OnClose()
        {
            Navigation.NavigateTo("/");
        }

        private void OnBack()
        {
            Navigation.NavigateTo("onboarding/residents/selection");
        }
        
        private async void OnNext()
        {
            if (CurrentResidentProgress?.Data == null)
            {
                return;
            }
            
            Processing = true;
            // Set before the sync so that the stored record carries step 3.
            CurrentResidentProgress.Progress = 3;
            
            SyncRequestResponse response = await DataHandler.SyncCosmosEntity(CurrentResidentProgress, false);

            if (!response.IsSuccess())
            {
                // On failure the page stays put and the error panel shows the response.
                this.HttpErrorOccurred(response);
                Processing = false;
                StateHasChanged();
                return;
            }
            
            Processing = false;
            Gathering gathering = CurrentResidentProgress.Data;
            
            // For CityId "c1", Id "g7" and Team 2 the target is "waitlist/c1/g7/2".
            Navigation.NavigateTo($"waitlist/{gathering.CityId}/{gathering.Id}/{gathering.Team}", false);
        }

        private void SelectionChanged(Locations locations)
        {
            Current = locations;
            AutoSave();
            StateHasChanged();
        }

        private void CitySelected(City city)
        {
            _selectedCity = city;
            StateHasChanged();
        }

        private void CitySelectionConfirmed()
        {
            // Confirming with no pending choice sets CurrentCity to null and leaves the record's
            // city ids unchanged.
            CurrentCity = _selectedCity;

            if (CurrentResidentProgress != null && CurrentCity != null)
            {
                // The id is written to both the progress record and its Gathering, so the OnNext
                // route gets the city from Data.
                CurrentResidentProgress.Data ??= new Gathering();
                CurrentResidentProgress.CityId = CurrentCity.Id;
                CurrentResidentProgress.Data.CityId = CurrentCity.Id;
            }

            // Prefills the map search with the activity's name in the chosen language, or an empty
            // query when no activity was loaded.
            SearchQuery = Activity?.NameLoc.Get(Language) ?? string.Empty;
            StateHasChanged();
        }

        private void SearchMap()
        {
            AutoSave();
            PointSelectionMap.SearchPoints?.Invoke(SearchQuery);
        }

        private async void AutoSave()
        {
            // While a sync is pending, further calls are dropped rather than queued, so edits made
            // during a save wait for the next AutoSave.
            if (Saving || CurrentResidentProgress == null)
            {
                return;
            }
            
            Saving = true;
            // A copy is sent, so edits made while awaiting don't change the object being synced.
            // The response is not checked.
            await DataHandler.SyncCosmosEntity(CurrentResidentProgress.DeepCopy(), false);
            Saving = false;
        }

        private bool Saving { get; set; } = false;

        private void Results(ItemLocation[] results)
        {
            Suggested.Clear();
            Suggested.AddRange(results);
            StateHasChanged();
        }

        private bool IsSelected(ItemLocation result)
        {
            // Matching uses Equals, so AddToSelected skips any result that compares equal to one
            // already chosen.
            return Selected.Any(r => r.Equals(result));
        }
        
        private void AddToSelected(ItemLocation result)
        {
            if (IsSelected(result))
            {
                return;
            }
            
            Selected.Add(result);
            StateHasChanged();
        }

        private void RemoveFromSelected(ItemLocation result)
        {
            // Removes the first entry equal to the result; nothing happens if none matches.
            Selected.Remove(result);
            StateHasChanged();
        }

        private void ShowCitySearch()
        {
            
        }

        private void SearchRequested(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                SearchMap();
            }
        }

        private Action? OnCloseHttp { get; set; }

        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose=null)
        {
            // A later call replaces any callback still pending from an earlier error.
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            // Cleared after running, so the NotFound redirect set during initialization fires at
            // most once.
            OnCloseHttp = null;
            this.HttpErrorHidden = true;
        }
        
        private string SearchQuery { get; set; } = string.Empty;
    }
}
