namespace SolbeVan.Client.Pages;

public partial class ModeratedEdit
{
    /// <summary>
    /// Opens the submit-for-approval dialog. Its cost and credits check run when a duration is picked
    /// (UpdateDuration).
    /// </summary>
    private void ShowSendForApprovalDialog()
    {
        ShowApprovalDialog = true;
    }
}
