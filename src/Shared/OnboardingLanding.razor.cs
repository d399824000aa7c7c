/*
 * Shows a landing page with the resident and visitor onboarding tracks side by side, each with a
 * step tracker, an intro and a button. OnInitializedAsync loads the user's saved progress records,
 * or creates fresh ones, and each column shows a spinner until its record exists. A button click
 * moves a record at step 0 to step 1, syncs the record through DataBaseHandler, and then navigates
 * to the page that matches the current step.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared
{
    public class OnboardingLanding : ComponentBase
    {
        private const string SpinnerMarkup = "<div class=\"horizontalCenter spinnerDivMedium spinner\"></div>";
        private const string ResidentIntroMarkup = "<div class=\"verticalGroup smallGap horizontalCenter\" style=\"max-width: 40ch\"><h2 class=\"headline4 text-center\">Automate Programming For Residents</h2>\n                <p class=\"text-center\">Create social gatherings for your community to enjoy at public locations that free and accessible during all hours.</p></div>\n            ";
        private const string VisitorIntroMarkup = "<div class=\"verticalGroup smallGap horizontalCenter\" style=\"max-width: 40ch\"><h2 class=\"headline4 text-center\">Create Experiences For Visitors</h2>\n                <p class=\"text-center\">Build outdoor tours that span blocks and get people moving around and learning more about the area.</p></div>\n            ";

        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private DataBaseHandler DataHandler { get; set; }
        bool Processing { get; set; }
        private VisitorOnboardingProgress VisitorOnboard { get; set; }
        private ResidentOnboardingProgress ResidentOnboard { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "horizontalGroup largeGap wrap fullWidth");
            // Each column uses sequence numbers from its start value up to 19 above it, so the
            // resident column takes 2 to 21, the separator takes 22 and the visitor column takes
            // 23 to 42. The ranges must not overlap for render diffing to line up.
            BuildOnboardingColumn(builder, 2, ResidentOnboard, ResidentIntroMarkup, GoToResidents);
            builder.AddMarkupContent(22, "\n    ");
            BuildOnboardingColumn(builder, 23, VisitorOnboard, VisitorIntroMarkup, GoToVisitors);
            builder.CloseElement();
        }

        private void BuildOnboardingColumn(RenderTreeBuilder builder, int sequence, OnboardingProgress progress, string introMarkup, Action clicked)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "verticalGroup grow flexEqual smallGap");
            // A null progress means no record has been set yet, so only the spinner is drawn. This
            // stays the case when the user isn't authenticated or no user was loaded.
            if (progress != null)
            {
                builder.OpenElement(sequence + 2, "div");
                builder.AddAttribute(sequence + 3, "class", "horizontalCenter");
                builder.AddAttribute(sequence + 4, "style", "max-width: 60ch; height: 44px");
                builder.OpenComponent<ProgressionTracker>(sequence + 5);
                builder.AddAttribute(sequence + 6, "Complete", progress.Progress);
                builder.AddAttribute(sequence + 7, "Total", progress.TotalCount);
                builder.AddAttribute(sequence + 8, "Size", ProgressionTrackerSize.Small);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(sequence + 9, "\n            ");
                builder.AddMarkupContent(sequence + 10, introMarkup);
                builder.OpenElement(sequence + 11, "div");
                builder.AddAttribute(sequence + 12, "class", "horizontalGroup justify-content-center align-items-center");
                builder.OpenComponent<ProcessingButton>(sequence + 13);
                builder.AddAttribute(sequence + 14, "IsProcessing", Processing);
                builder.AddAttribute(sequence + 15, "ButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, clicked));
                builder.AddAttribute(sequence + 16, "ButtonType", ButtonType.Primary);
                builder.AddAttribute(sequence + 17, "ButtonSize", ButtonSize.Large);
                // A record at step 0 hasn't been started, so the button reads Start, and any later
                // step reads as continuing.
                builder.AddAttribute(sequence + 18, "ButtonText", progress.Progress == 0 ? GeneralLocalization.Start : GeneralLocalization.OnboardingContinue);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(sequence + 19, SpinnerMarkup);
            }
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Returning here leaves both records null, so both columns keep their spinners.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            await DataHandler.Load(CosmosEntityType.OnboardingProgress);
            if (DataHandler.User == null)
            {
                return;
            }
            // Uses the first stored record of each type. When there is none, a new record tied to
            // the user's Id is created, and it is only synced when a button is clicked.
            ResidentOnboard = DataHandler.AllUserData.OfType<ResidentOnboardingProgress>().FirstOrDefault() ?? new() { UserId = DataHandler.User.Id };
            VisitorOnboard = DataHandler.AllUserData.OfType<VisitorOnboardingProgress>().FirstOrDefault() ?? new() { UserId = DataHandler.User.Id };
            
        }
        /// <summary>
        /// Declared async void so it fits the Action that BuildOnboardingColumn wraps as the click
        /// callback. The sync is awaited before navigating.
        /// </summary>
        private async void GoToResidents()
        {
            if (ResidentOnboard == null)
            {
                ResidentOnboard = new();
            }
            // A first click moves a record from step 0 to step 1, so a new user goes to
            // onboarding/residents/selection/ followed by the record's Id.
            if (ResidentOnboard.Progress == 0)
            {
                ResidentOnboard.Progress++;
            }
            // The second argument tells the sync whether AllUserData already holds an entity with
            // this record's Id.
            await DataHandler.SyncCosmosEntity(ResidentOnboard, DataHandler.AllUserData.Any(u => u.Id == ResidentOnboard.Id));
            // Step 3 opens the waitlist page built from Data's city, Id and team when Data is set,
            // and otherwise returns to the content page without an Id. Any step outside 1 to 3
            // yields an empty path.
            var nav = ResidentOnboard.Progress switch
            {
                1 => "onboarding/residents/selection/" + ResidentOnboard.Id,
                2 => "onboarding/residents/content/" + ResidentOnboard.Id,
                3 => ResidentOnboard.Data != null
                ? $"waitlist/{ResidentOnboard.Data.CityId}/{ResidentOnboard.Data.Id}/{ResidentOnboard.Data.Team}"
                : "onboarding/residents/content",
                _ => string.Empty,
            };
            Navigation.NavigateTo(nav);
        }
        /// <summary>
        /// Follows the same steps as GoToResidents, for the visitor record.
        /// </summary>
        private async void GoToVisitors()
        {
            if (VisitorOnboard == null)
            {
                VisitorOnboard = new();
            }
            if (VisitorOnboard.Progress == 0)
            {
                VisitorOnboard.Progress++;
            }
            await DataHandler.SyncCosmosEntity(VisitorOnboard, DataHandler.AllUserData.Any(u => u.Id == VisitorOnboard.Id));
            // Steps 1 to 3 carry the record's Id to the selection, content and details pages. Step
            // 4 opens the share page for Data's Id, or returns to selection when Data is null, and
            // any other step yields an empty path.
            var nav = VisitorOnboard.Progress switch
            {
                1 => "onboarding/visitors/selection/" + VisitorOnboard.Id,
                2 => "onboarding/visitors/content/" + VisitorOnboard.Id,
                3 => "onboarding/visitors/details/" + VisitorOnboard.Id,
                4 => VisitorOnboard.Data == null ? "onboarding/visitors/selection": "share-tour/" + VisitorOnboard.Data.Id,
                _ => string.Empty,
            };
            Navigation.NavigateTo(nav);
        }
    }
}
