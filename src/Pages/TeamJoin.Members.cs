namespace SolbeVan.Client.Pages
{
    public partial class TeamJoin
    {
        public bool DeletePopupHidden { get; set; } = true;

        private void ShowDeletePopup()
        {
            DeletePopupHidden = false;
        }

        /// <summary>
        /// As TeamEdit: deletes the team for good and goes to the team list; a failure only closes the popup.
        /// </summary>
        private async void DeleteTeam()
        {
            var result = await DataHandler.DeleteCosmosEntity(TeamData);
            if (!result.IsSuccess())
            {
                DeletePopupHidden = true;
                StateHasChanged();
                return;
            }

            Navigation.NavigateTo("admin/teams", false, false);
        }

        /// <summary>
        /// As TeamEdit: a new or missing team goes back to a list (admins to the team list, others to their account),
        /// a saved one to its view page.
        /// </summary>
        private void Back()
        {
            if (_newTeam || TeamData == null)
            {
                if (DataHandler.IsAdmin)
                    Navigation.NavigateTo("admin/teams", false, false);
                else
                    Navigation.NavigateTo("account", false, false);
            }
            else
                Navigation.NavigateTo("teams/view/" + TeamData.Id, false, false);
        }
    }
}
