/*
 * Renders the home page. Authenticated users see an onboarding landing, a block of fixed weekly
 * figures and, when the data handler holds experiences or sounds, a Popular section listing top
 * experiences; other users see the service description. AuthorizeView picks between these two
 * fragments. OnInitializedAsync first checks authentication and loads onboarding progress records
 * into fields, then starts the experience and sound loads without awaiting them. Each load calls
 * StateHasChanged when its data arrives. Until then _experiences is null and a spinner shows in
 * place of the list.
 */
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages {
    /// <summary>
    /// There is no Authorize attribute, so the route is open and the AuthorizeView below decides
    /// what renders.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase {
        /// <summary>
        /// CSS isolation scope attribute. It must match the text written literally into this page's
        /// markup strings.
        /// </summary>
        private const string ScopeAttribute = "b-9tft00kuab";

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private Handlers.DataBaseHandler DataHandler { get; set; } = default!;

        /// <summary>
        /// Null until LoadExperiences finishes; BuildRenderTree shows a spinner while it is null.
        /// </summary>
        private List<Experience>? _experiences;
        private List<Sound>? _sounds;
        private List<OnboardingProgress>? _onboardingProgresses;
        /// <summary>
        /// The most complete unfinished onboarding. It is null when every record is finished or no
        /// records exist.
        /// </summary>
        private OnboardingProgress? _currentOnboarding;
        /// <summary>
        /// Set only when no onboarding progress records exist.
        /// </summary>
        private bool _newOnboarding;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => {
                titleBuilder.AddContent(2, Localization.GeneralLocalization.Home);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "list-spacer");
            builder.AddAttribute(6, ScopeAttribute);
            builder.OpenComponent<AuthorizeView>(7);
            // Used only for an authenticated state; the context parameter is not read.
            builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder => {
                authorizedBuilder.OpenElement(9, "div");
                authorizedBuilder.AddAttribute(10, "class", "list-sides viewPage");
                authorizedBuilder.AddAttribute(11, ScopeAttribute);
                authorizedBuilder.AddMarkupContent(12, "<div class=\"grouping\" style=\"gap: 15px; padding-bottom: 50px\" b-9tft00kuab></div>\n                    ");
                authorizedBuilder.OpenComponent<Shared.OnboardingLanding>(13);
                authorizedBuilder.CloseComponent();
                authorizedBuilder.AddMarkupContent(14, "\n\n\n                <div class=\"divider\" b-9tft00kuab></div>\n                <div class=\"divider\" b-9tft00kuab></div>\n\n                ");
                authorizedBuilder.OpenElement(15, "div");
                authorizedBuilder.AddAttribute(16, "class", "grouping");
                authorizedBuilder.AddAttribute(17, ScopeAttribute);
                authorizedBuilder.OpenElement(18, "div");
                authorizedBuilder.AddAttribute(19, "class", "header-content");
                authorizedBuilder.AddAttribute(20, ScopeAttribute);
                authorizedBuilder.OpenElement(21, "h1");
                authorizedBuilder.AddAttribute(22, ScopeAttribute);
                authorizedBuilder.AddContent(23, Localization.GeneralLocalization.WeeklyStatsHeading);
                authorizedBuilder.CloseElement();
                authorizedBuilder.CloseElement();
                authorizedBuilder.AddMarkupContent(24, "\n                    ");
                authorizedBuilder.AddMarkupContent(25, "<div class=\"horizontalGroup mediumGap grow wrap\" b-9tft00kuab><div class=\"horizontalCardViewLayout flexEqual mediumPadding three-by-two\" style=\"align-content: center; max-height: 424px; min-height: 200px; min-width: 300px\" b-9tft00kuab><div class=\"verticalGroup verticalCenter grow align-content-center smallGap\" b-9tft00kuab><span class=\"headline1 text-center fullWidth\" b-9tft00kuab>258</span>\n                                <span class=\"text-center fullWidth body2 allCaps\" b-9tft00kuab>Gathering Attendees</span></div></div>\n                        <div class=\"horizontalCardViewLayout flexEqual mediumPadding three-by-two\" style=\"align-content: center; max-height: 424px; min-height: 200px; min-width: 300px\" b-9tft00kuab><div class=\"verticalGroup verticalCenter grow align-content-center smallGap\" b-9tft00kuab><span class=\"headline1 text-center fullWidth\" b-9tft00kuab>825</span>\n                                <span class=\"text-center fullWidth body2 allCaps\" b-9tft00kuab>Content Views</span></div></div></div>");
                authorizedBuilder.CloseElement();
                authorizedBuilder.AddMarkupContent(26, "\n\n\n\n                <div class=\"divider\" b-9tft00kuab></div>\n                <div class=\"divider\" b-9tft00kuab></div>");

                // The null-conditional makes a null list count as empty, because null > 0 is
                // false. Either non-empty list opens the Popular section.
                if (DataHandler.AllExperiences?.Count > 0 || DataHandler.AllSounds?.Count > 0) {
                    authorizedBuilder.OpenElement(27, "div");
                    authorizedBuilder.AddAttribute(28, "class", "grouping");
                    authorizedBuilder.AddAttribute(29, "style", "gap: 15px; padding-bottom: 50px");
                    authorizedBuilder.AddAttribute(30, ScopeAttribute);
                    authorizedBuilder.OpenElement(31, "div");
                    authorizedBuilder.AddAttribute(32, "class", "header-content");
                    authorizedBuilder.AddAttribute(33, ScopeAttribute);
                    authorizedBuilder.OpenElement(34, "h1");
                    authorizedBuilder.AddAttribute(35, ScopeAttribute);
                    authorizedBuilder.AddContent(36, Localization.GeneralLocalization.Popular);
                    authorizedBuilder.CloseElement();
                    authorizedBuilder.CloseElement();

                    // Only experiences get a sub-section here. With sounds but no experiences, the
                    // Popular heading renders with nothing under it.
                    if (DataHandler.AllExperiences.Count > 0) {
                        authorizedBuilder.OpenElement(37, "div");
                        authorizedBuilder.AddAttribute(38, "class", "header-content");
                        authorizedBuilder.AddAttribute(39, ScopeAttribute);
                        authorizedBuilder.OpenElement(40, "h2");
                        authorizedBuilder.AddAttribute(41, ScopeAttribute);
                        authorizedBuilder.AddContent(42, Localization.GeneralLocalization.Experiences);
                        authorizedBuilder.CloseElement();
                        authorizedBuilder.AddMarkupContent(43, "\n                                ");
                        authorizedBuilder.OpenElement(44, "a");
                        authorizedBuilder.AddAttribute(45, "href", "/experiences");
                        authorizedBuilder.AddAttribute(46, "class", "btn-link link-override");
                        authorizedBuilder.AddAttribute(47, ScopeAttribute);
                        authorizedBuilder.OpenElement(48, "div");
                        authorizedBuilder.AddAttribute(49, "style", "display: flex; flex-direction: row; align-items: baseline; white-space: nowrap");
                        authorizedBuilder.AddAttribute(50, ScopeAttribute);
                        authorizedBuilder.AddContent(51, Localization.GeneralLocalization.SeeMore);
                        authorizedBuilder.AddMarkupContent(52, " <span class=\"ti ti-chevrons-right\" b-9tft00kuab></span>");
                        authorizedBuilder.CloseElement();
                        authorizedBuilder.CloseElement();
                        authorizedBuilder.CloseElement();

                        // The spinner shows until the load finishes. After loading, an empty list
                        // renders an empty container.
                        if (_experiences == null) {
                            authorizedBuilder.AddMarkupContent(53, "<div class=\"horizontalGroup smallGap justify-content-center fullWidth\" b-9tft00kuab><div class=\"spinnerDivMedium spinner\" b-9tft00kuab></div></div>");
                        } else {
                            authorizedBuilder.OpenElement(54, "div");
                            authorizedBuilder.AddAttribute(55, "class", "portraitCardListView");
                            authorizedBuilder.AddAttribute(56, ScopeAttribute);
                            foreach (var experience in _experiences) {
                                authorizedBuilder.OpenElement(57, "a");
                                // Each card links to /experienceview/{Id} and receives only the
                                // id, e.g. an Id of 42 gives /experienceview/42.
                                authorizedBuilder.AddAttribute(58, "href", "/experienceview/" + experience.Id);
                                authorizedBuilder.AddAttribute(59, ScopeAttribute);
                                authorizedBuilder.OpenComponent<Shared.ExperienceCard>(60);
                                authorizedBuilder.AddAttribute(61, "ExperienceId", experience.Id);
                                authorizedBuilder.CloseComponent();
                                authorizedBuilder.CloseElement();
                            }
                            authorizedBuilder.CloseElement();
                        }
                    }

                    authorizedBuilder.CloseElement();
                }

                authorizedBuilder.CloseElement();
            }));
            builder.AddAttribute(62, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder => {
                notAuthorizedBuilder.OpenComponent<Shared.ServiceDescription>(63);
                notAuthorizedBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync() {
            // Nothing is loaded for unauthenticated users. _experiences stays null, but the
            // NotAuthorized fragment never reads it.
            if (!await DataHandler.IsUserAuthenticated()) {
                return;
            }

            {
                // Awaited before AllUserData is read, so the type filter below sees the loaded
                // records.
                await DataHandler.Load(CosmosEntityType.OnboardingProgress);

                var progresses = DataHandler.AllUserData.OfType<OnboardingProgress>().ToList();

                if (progresses.Count == 0) {
                    _newOnboarding = true;
                } else {
                    // Keeps unfinished records and orders them by completion fraction, highest
                    // first: Progress 8 of 10 (0.8) comes before 3 of 10 (0.3). The float cast
                    // keeps the ratio fractional when both counts are integers. A record with
                    // Progress 0 and TotalCount 0 is dropped by the filter before any division.
                    _onboardingProgresses = progresses.Where(o => o.Progress < o.TotalCount)
                        .OrderByDescending(o => (float)o.Progress / o.TotalCount).ToList();

                    // FirstOrDefault gives null when every record is finished.
                    _currentOnboarding = _onboardingProgresses?.FirstOrDefault();
                }
            }

            // Both methods are async void and not awaited, so they run concurrently and
            // OnInitializedAsync returns before either finishes. Each calls StateHasChanged itself
            // when done.
            LoadExperiences();
            LoadSounds();
        }

        private async void LoadExperiences() {
            // Admins get top experiences with no team argument. Other users get them for the
            // active team, whose id is null when no team is active.
            if (DataHandler.IsAdmin == true) {
                _experiences = await DataHandler.GetTopExperiences();
            } else {
                _experiences = await DataHandler.GetTopExperiences(DataHandler.ActiveTeam?.Id);
            }
            StateHasChanged();
        }

        private async void LoadSounds() {
            // StateHasChanged re-renders once the sounds arrive.
            _sounds = await DataHandler.GetTopSounds();
            StateHasChanged();
        }

        /// <summary>
        /// Relative path, resolved against the app's base URI.
        /// </summary>
        private void GoToOnboarding( )
        {
            Navigation.NavigateTo("onboarding");
        }

    }
}
