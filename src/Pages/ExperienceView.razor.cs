/*
 * Shows one experience, either passed in as a parameter or fetched by the id in the route, but
 * only for an authenticated user. Initialization reads the preferred language and loads several
 * entity sets through the data handler. For admins it then keeps the full anchor and
 * additional-content lists, plus the cities that link this experience, and the name and featured
 * lookups search these. If no experience can be found, an error panel is shown through
 * HttpErrorOccurred, and closing it runs an optional callback once.
 */
#nullable enable
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Pages
{
    [Authorize]
    [Route("/experienceview")]
    [Route("/experienceview/{ExperienceId}")]
    public partial class ExperienceView
    {
        [Parameter]
        public string? ExperienceId { get; set; }
        [Parameter]
        public Experience? Experience { get; set; }
        [Parameter]
        public string? ModeratedId { get; set; }
        [Parameter]
        public RenderFragment? HeaderContent { get; set; }
        [Parameter]
        public RenderFragment? TailContent { get; set; }
        private List<Anchor> Anchors { get; set; } = new List<Anchor>();
        public List<City> Cities { get; set; } = new List<City>();
        public List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();
        [Inject]
        private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private DataBaseHandler DataHandler { get; set; } = default!;
        private Language Language { get; set; }
        private bool HttpErrorHidden { get; set; } = true;
        private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; } = null!;
        protected override async Task OnInitializedAsync()
        {
            // An unauthenticated user gets nothing loaded, so the lists stay empty and Experience
            // stays as it was passed.
            if (await DataHandler.IsUserAuthenticated() == false)
            {
                return;
            }

            Language = await DataHandler.GetPrefferedLanguage();

            await DataHandler.Load(
                CosmosEntityType.Anchor,
                CosmosEntityType.Location,
                CosmosEntityType.AdditionalContent,
                CosmosEntityType.Bounty,
                CosmosEntityType.Questionnaire);

            // A passed Experience wins over ExperienceId, so a fetch happens only when none was
            // given.
            if (Experience is null)
            {
                if (string.IsNullOrEmpty(ExperienceId) == false
                    && await DataHandler.GetExperienceById(ExperienceId) is Experience experience)
                {
                    Experience = experience;
                }
                else
                {
                    // An empty id and a lookup that returns no Experience both end here, and the
                    // return skips filling the admin lists.
                    HttpErrorOccurred(
                        new SharedConstants.SyncRequestResponse(
                            false,
                            System.Net.HttpStatusCode.NotFound,
                            GeneralLocalization.IdNotFoundError));

                    return;
                }
            }

            // Non-admins keep empty lists, so the name lookups below fall back to the raw ids.
            if (DataHandler.IsAdmin)
            {
                AdditionalContent = DataHandler.AllAdditionalContent;
                Anchors = DataHandler.AllAnchors;
                // A city whose Experiences list is null counts as not linked and is left out.
                Cities = DataHandler.AllCities
                    .Where(c => c.Experiences?.Any(e => e.Id == Experience.Id) ?? false)
                    .ToList();
            }
        }

        private string AnchorCount()
        {
            // The plural label is used only for two or more anchors; zero anchors, a null Anchors
            // list or a null Experience all give the singular.
            return Experience?.Anchors?.Count > 1
                ? GeneralLocalization.Locations
                : GeneralLocalization.Location;
        }

        private void Back()
        {
            if (string.IsNullOrEmpty(ModeratedId) == false)
            {
                Navigation.NavigateTo("moderated");
            }
            else
            {
                Navigation.NavigateTo("experiences");
            }
        }

        private string GetAnchorName(AnchorData anchor)
        {
            // If the anchor id is "a1" and no loaded anchor has that id, the text shown is "a1".
            return Anchors.FirstOrDefault(a => a.Id == anchor.AnchorId)?.Name ?? anchor.AnchorId;
        }

        private string GetHeadingName(string headingId)
        {
            return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
        }

        private string GetCityName(City city)
        {
            return city.Name;
        }

        private bool GetIsFavorited(City city)
        {
            if (Experience is null)
            {
                return false;
            }

            // Returns true only when the city lists this experience and that entry is marked
            // featured.
            return city.Experiences?.FirstOrDefault(c => c.Id == Experience.Id)?.IsFeatured ?? false;
        }

        private Action? OnCloseHttp { get; set; }

        private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action? onClose = null)
        {
            // The callback is stored so that OnCloseHttpError can run it later.
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            // Cleared after invoking, so one callback runs at most once per error.
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }

        private void LanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }
    }
}
