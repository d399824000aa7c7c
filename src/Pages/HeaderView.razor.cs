/*
 * Shows one additional-content item chosen by the route's ContentId to authorized users.
 * Initialization stops silently for unauthenticated users; otherwise it loads additional content
 * and looks up the item, opening a not-found error dialog when the id is empty or unmatched. The
 * dialog uses HttpErrorHidden, HttpErrorResult and an optional close callback.
 */
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using System;
using System.Net;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/content/headerview/{ContentId}")]
    public partial class HeaderView
    {
        [Parameter] public string ContentId { get; set; }
        private AdditionalContent Content { get; set; }
        private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; }
        private Language Language { get; set; }

        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }

        protected override async Task OnInitializedAsync()
        {
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            await DataHandler.Load(CosmosEntityType.AdditionalContent);
            // An empty ContentId skips the lookup, and a null lookup result fails the non-null
            // pattern, so both show the not-found error.
            if (!string.IsNullOrEmpty(ContentId) && await DataHandler.GetAdditionalContentById(ContentId) is { } header)
            {
                Content = header;
            }
            else
            { 
                HttpErrorOccurred(new(false, HttpStatusCode.NotFound, SolbeVan.Client.Localization.GeneralLocalization.IdNotFoundError)); 
            }
        }

        public void Back()
        {
            // Passing false for forceLoad navigates within the client app instead of reloading the
            // page.
            Navigation.NavigateTo("content", false);
        }

        public bool HttpErrorHidden { get; set; } = true;

        private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action OnCloseHttp { get; set; }
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            // Cleared after running so a later dismissal cannot repeat the previous callback.
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }
    }
}
