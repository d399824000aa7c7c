/*
 * Account page for signed-in users, with a Section parameter choosing among General, Team,
 * Security and PaymentMethods. It loads the user's claims data on initialisation, then offers team
 * actions (create, edit, leave, join) that call DataBaseHandler. Processing flags and the error
 * fields HttpErrorResult/HttpErrorHidden are shared by these handlers and read when the page
 * re-renders.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Pages
{
    [Route($"/account")]
    [Authorize]
    public partial class Account : ComponentBase
    {
        [Inject]
        IStringLocalizer<EnumLocalization> Loc { get; set; } = null!;
        [Inject]
        NavigationManager Navigation { get; set; } = null!;
        [Inject]
        DataBaseHandler DataHandler { get; set; } = null!;
        /// <summary>
        /// Starts hidden; a failed team step sets it false together with HttpErrorResult.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;
        [Parameter]
        public Sections Section { get; set; } = Sections.General;
        public enum Sections
        {
            General,
            Team,
            Security,
            PaymentMethods
        }
        public SharedConstants.SyncRequestResponse HttpErrorResult { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            await DataHandler.GetClaimsPrincipalData();
        }

        private bool IsCreatingTeam { get; set; } = false;
        /// <summary>
        /// As an async void handler, Blazor re-renders only once after its synchronous part, so
        /// StateHasChanged is called explicitly after the awaited steps.
        /// </summary>
        private async void CreateTeam()
        {
            if (DataHandler.User == null)
                return;
            IsCreatingTeam = true;
            // Renders the creating state before the first await so it is visible during the
            // requests.
            StateHasChanged();
            // For example, display name "Ana" produces a team named "Ana" followed by the
            // localized word for team.
            var newTeamData = new TeamData()
            {
                Name = DataHandler.User.DisplayName + " " + GeneralLocalization.Team
            };
            // Three steps run in order (create team, make it active, sync user); the first failing
            // step's response is the one shown.
            var teamPostRequestResult = await DataHandler.SyncCosmosEntity(newTeamData, true);
            if (teamPostRequestResult.Result)
            {
                if (await DataHandler.SetActiveTeam(newTeamData.Id))
                {
                    var result = await DataHandler.SyncUsersData();
                    if (result.Result)
                    {
                        // Returns without re-rendering because navigation leaves this page.
                        IsCreatingTeam = false;
                        Navigation.NavigateTo($"teams/add/{newTeamData.Id}", false);
                        return;
                    }
                    else
                    {
                        HttpErrorResult = result;
                        HttpErrorHidden = false;
                    }
                }
                else
                {
                    // SetActiveTeam reports only a bool, so a generic 500 response is built for
                    // display.
                    HttpErrorResult = new SharedConstants.SyncRequestResponse(false, System.Net.HttpStatusCode.InternalServerError, null);
                    HttpErrorHidden = false;
                }
            }
            else
            {
                HttpErrorResult = teamPostRequestResult;
                HttpErrorHidden = false;
            }
            IsCreatingTeam = false;
            StateHasChanged();
        }
        public bool TeamProcessing { get; set; } = false;
        private void EditTeam()
        {
            if (DataHandler.ActiveTeam == null)
                return;
            Navigation.NavigateTo($"teams/view/{DataHandler.ActiveTeam.Id}", false);
        }
        private async void LeaveTeam()
        {
            if (DataHandler.ActiveTeam == null)
                return;
            TeamProcessing = true;
            // User data is synced only if clearing the active team succeeded; the sync result is
            // ignored.
            if (await DataHandler.SetActiveTeam(null))
            {
                await DataHandler.SyncUsersData();
            }
            TeamProcessing = false;
            StateHasChanged();
        }
        public string TeamId { get; set; } = string.Empty;
        private async void JoinTeam()
        {
            // Joining needs a non-empty id and no current team.
            if (string.IsNullOrEmpty(TeamId))
                return;
            if (DataHandler.ActiveTeam != null)
                return;
            TeamProcessing = true;
            if (await DataHandler.SetActiveTeam(TeamId))
            {
                await DataHandler.SyncUsersData();
            }
            else
            {
                // On failure the active team is cleared again and the input is emptied.
                await DataHandler.SetActiveTeam(null);
                TeamId = string.Empty;
            }
            TeamProcessing = false;
            StateHasChanged();
        }
    }
}
