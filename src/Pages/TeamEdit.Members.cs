using Microsoft.AspNetCore.Components.Forms;
using static Culture_Models.Models.ImageUrls;

namespace SolbeVan.Client.Pages;

public partial class TeamEdit
{
    public bool DeletePopupHidden { get; set; } = true;

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    /// <summary>
    /// Deletes the team for good and goes to the team list; a failure closes the popup and shows the error.
    /// </summary>
    private async void DeleteTeam()
    {
        var result = await DataHandler.DeleteCosmosEntity(TeamData!);
        if (!result.IsSuccess())
        {
            DeletePopupHidden = true;
            HttpErrorResult = result;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }

        Navigation.NavigateTo("admin/teams", false, false);
    }

    /// <summary>
    /// Uploads a supporting logo and puts its URL on that entry; the team is saved with the rest of the form.
    /// </summary>
    private async Task UploadSupportedImage(InputFileChangeEventArgs e, int index)
    {
        if (TeamData == null)
            return;

        IsProcessingImg = true;
        var result = await DataHandler.UploadImage(e.File, TeamData.Id, ImageType.Logo);
        IsProcessingImg = false;

        if (result is { Result: true, Url: not null })
        {
            TeamData.SupportedLogoUrls[index].LogoUrl = result.Url;
            CheckForChanges();
        }
        else
        {
            HttpErrorResult = result;
            HttpErrorHidden = false;
        }
    }
}
