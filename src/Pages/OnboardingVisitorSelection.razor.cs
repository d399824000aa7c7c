/*
 * Renders an onboarding page where a signed-in user picks how a visitor tour starts: from a blank
 * outing or from one of the stored outing templates. On initialization it checks authentication,
 * loads visitor and outing data through the data handler, and finds a saved onboarding progress
 * record, matched by the route id when one is given and otherwise the first record found. All
 * edits go to the result of DeepCopy, held in CurrentVisitorProgress. Choosing a card stores the
 * chosen outing on that record, sets its progress to 2 and syncs it. A successful sync moves to
 * the content step, and a failed one shows the HTTP error overlay.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/onboarding/visitors/selection")]
    [Route("/onboarding/visitors/selection/{TourId}")]
    public class OnboardingVisitorSelection : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private DataBaseHandler DataHandler { get; set; } = default!;

        /// <summary>
        /// Stays null until initialization finishes. The render shows a spinner while it is null,
        /// so any early return in OnInitializedAsync leaves the spinner in place.
        /// </summary>
        private List<Outing>? OutingTemplates { get; set; } = default!;

        /// <summary>
        /// Empty when the shorter route without an id segment matched.
        /// </summary>
        [Parameter]
        public string TourId { get; set; } = string.Empty;

        private Language Language { get; set; }
        /// <summary>
        /// This is the record that a selection changes and syncs. Each action returns without doing
        /// anything while it is null.
        /// </summary>
        private VisitorOnboardingProgress? CurrentVisitorProgress { get; set; }
        public bool Processing { get; set; } = false;

        /// <summary>
        /// Starts true so the error overlay is hidden until HttpErrorOccurred sets it to false.
        /// </summary>
        public bool HttpErrorHidden { get; set; } = true;
        private SyncRequestResponse HttpErrorResult { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mainView fullHeight grow");
            builder.AddAttribute(2, "style", "z-index: 100; max-height: 100dvh");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "list-spacer viewPage fullHeight grow");
            builder.AddAttribute(5, "style", "padding-top: 16px");

            builder.OpenComponent<OnboardingHeader>(6);
            builder.AddAttribute(7, "Title", GeneralLocalization.OnboardingHeader);
            builder.AddAttribute(8, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n        ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "verticalGroup justify-content-start smallGap");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "max-width: 400px");
            builder.OpenComponent<ProgressionTracker>(14);
            builder.AddAttribute(15, "Complete", 1);
            builder.AddAttribute(16, "Total", 3);
            builder.AddAttribute(17, "Size", ProgressionTrackerSize.Small);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(18, "\n            ");
            builder.AddMarkupContent(19, "<p class=\"fullWidth\">\n                Select a template or start from scratch. We’ll help you build a tour that gets people excited about\n                everything your community has to offer.\n            </p>");
            builder.CloseElement();

            builder.AddMarkupContent(20, "\n        <div class=\"divider\"></div>\n        ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "fullWidth mediumGap wrap");
            builder.AddAttribute(23, "style", "display: grid; justify-content: space-evenly; grid-template-columns: repeat(auto-fill, minmax(364px, 1fr));");

            // The start-from-scratch card is added before the template check, so it appears even
            // while the templates are still loading.
            builder.OpenComponent<OutingTemplateCard>(24);
            builder.AddAttribute(25, "Name", GeneralLocalization.StartFromScratch);
            builder.AddAttribute(26, "OnSelect", EventCallback.Factory.Create(this, SelectedEmpty));
            builder.CloseComponent();

            if (OutingTemplates is not null)
            {
                foreach (Outing template in OutingTemplates)
                {
                    // Every card in the loop reuses sequence numbers 27 to 30. Sequence numbers
                    // mark a position in the source, not an item.
                    builder.OpenComponent<OutingTemplateCard>(27);
                    builder.AddAttribute(28, "Name", template.NameLoc.Get(Language));
                    // A template with no landscape image gets an empty URL.
                    builder.AddAttribute(29, "ImageUrl", template.ImageUrls?.Landscape ?? string.Empty);
                    // Each foreach iteration has its own template variable, so each card's
                    // callback selects its own template.
                    builder.AddAttribute(30, "OnSelect", EventCallback.Factory.Create(this, () => Selected(template)));
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.AddMarkupContent(31, "<div class=\"spinnerDivMedium horizontalCenter spinner\"></div>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(32, "\n\n");

            builder.OpenComponent<HttpError>(33);
            builder.AddAttribute(34, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(35, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(36, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            bool isAuthed = await DataHandler.IsUserAuthenticated();
            // An unauthenticated user gets no data and no redirect, and the spinner keeps showing.
            if (!isAuthed)
            {
                return;
            }

            await DataHandler.Load(
                CosmosEntityType.Visitor,
                CosmosEntityType.Outings);

            // When an id is given, the saved progress must match it exactly. If no record matches,
            // the page shows an error instead of falling back to another record.
            if (!string.IsNullOrEmpty(TourId))
            {
                VisitorOnboardingProgress? savedProgress = DataHandler
                    .AllUserData
                    .OfType<VisitorOnboardingProgress>()
                    .FirstOrDefault(t => t.Id == TourId);

                if (savedProgress is not null)
                {
                    CurrentVisitorProgress = savedProgress.DeepCopy();
                }
                else
                {
                    // Closing this error runs the navigation back to the onboarding start.
                    HttpErrorOccurred(
                        new(false, System.Net.HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError),
                        () => Navigation.NavigateTo("onboarding"));
                    return;
                }
            }
            else
            {
                // With no id, the first saved progress record is taken, whatever its id.
                VisitorOnboardingProgress? savedProgress = DataHandler
                    .AllUserData
                    .OfType<VisitorOnboardingProgress>()
                    .FirstOrDefault();

                if (savedProgress is not null)
                {
                    CurrentVisitorProgress = savedProgress.DeepCopy();
                }
            }

            // This is only reached with null when no id was given and no saved progress exists.
            if (CurrentVisitorProgress is null)
            {
                Navigation.NavigateTo("onboarding");
                return;
            }
            // Only outings flagged as templates are listed. An empty list leaves only the scratch
            // card.
            OutingTemplates = DataHandler
                .AllOutings
                .Where(o => o.IsTemplate)
                .ToList();
        }

        void OnClose()
        {
            Navigation.NavigateTo("/");
        }

        void OnBack()
        {
            Navigation.NavigateTo("onboarding");
        }

        /// <summary>
        /// Sets the stage to 2 before syncing, so the stored record advances. If the sync fails,
        /// the local copy still holds 2, the error is shown, and the page does not move.
        /// </summary>
        async void OnNext()
        {
            if (CurrentVisitorProgress is null)
            {
                return;
            }
            Processing = true;
            CurrentVisitorProgress.Progress = 2;

            SyncRequestResponse response = await DataHandler.SyncCosmosEntity(CurrentVisitorProgress, false);

            if (!response.IsSuccess())
            {
                Processing = false;
                HttpErrorOccurred(response);
                return;
            }
            Processing = false;

            Navigation.NavigateTo("onboarding/visitors/content");
        }

        void SelectedEmpty()
        {
            // A new Outing stands in for the blank starting point.
            Selected(new Outing());
        }

        void Selected(Outing template)
        {
            if (CurrentVisitorProgress is null)
            {
                return;
            }
            // Each selection clears CityId before the outing is attached and synced.
            CurrentVisitorProgress.CityId = string.Empty;
            CurrentVisitorProgress.Data = template;
            OnNext();
        }

        #region HttpError

        /// <summary>
        /// Remembers the optional close action and shows the overlay. StateHasChanged forces a
        /// re-render so the overlay appears when this is called outside an event handler.
        /// </summary>
        void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        Action? OnCloseHttp { get; set; } = null;
        /// <summary>
        /// Runs the close action at most once and then clears it, so a later error without an
        /// action does not repeat an old redirect. The callback is created with this component as
        /// receiver, so the component re-renders afterwards and hides the overlay.
        /// </summary>
        void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }
        #endregion
    }
}
