/*
 * Code-behind for a popup that edits the bound User: Save sends it through
 * DataHandler.SyncCosmosEntity, then closes through CloseCallback on success or opens an error
 * panel holding the failed response.
 */
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared
{
    public partial class EditUserPopup
    {
        [Inject] DataBaseHandler DataHandler { get; set; }
        [Inject] HttpClient Http { get; set; }

        [Parameter] public UserClaims? User { get; set; }

        [Parameter] public bool Hidden { get; set; } = true;
        [Parameter] public EventCallback CloseCallback { get; set; }

        private bool HttpErrorHidden { get; set; } = true;
        private SyncRequestResponse HttpErrorResult { get; set; }

        public bool IsProcessing { get; set; }

        private async Task Save()
        {
            if (User == null)
                return;

            // Set before the await and cleared after either outcome, so it covers the whole sync
            // call.
            IsProcessing = true;
            var result = await DataHandler.SyncCosmosEntity(User, false);

            if (result.Result)
                await CloseCallback.InvokeAsync();
            else
                HttpErrorOccurred(result);

            IsProcessing = false;
        }
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action onClose = null)
        {
            // The action stored here runs once when the error panel closes, then is cleared, so a
            // later error cannot reuse it.
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        private Action OnCloseHttp {  get; set; }
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

        private void RemoveStripeId()
        {
            if (User == null)
                return;

            // This change is not synced here; it goes out with the rest of User on the next Save.
            User.StripeId = string.Empty;

            StateHasChanged();
        }
    }
}
