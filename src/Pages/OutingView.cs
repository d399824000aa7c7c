/*
 * Shows one outing as a page: its card, a QR code with a deep link, a map and card lists of the
 * experiences and sounds it contains, and an admin-only developer section with its cities,
 * categories and team. The outing either comes in as a parameter or, when that is null, is looked
 * up by the OutingId route value in OnInitializedAsync, after the handler has loaded the
 * collections the lookups need. Initialization fills the Experiences and Sounds lists from the
 * outing's content items. For admins it also fills the cities and additional content that the
 * developer section reads. BuildRenderTree shows a loader until Outing is set, and it renders the
 * HttpError component in every case; HttpErrorOccurred and OnCloseHttpError decide whether that
 * component is visible.
 */
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// With the bare route OutingId stays null. The page then shows content only when a parent
    /// passes Outing directly; otherwise initialization reports not found.
    /// </summary>
    [Authorize]
    [Route("/outingview")]
    [Route("/outingview/{OutingId}")]
    public class OutingView : ComponentBase
    {
        [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        
        /// <summary>
        /// Used only when Outing was not supplied, and looked up a single time during
        /// initialization.
        /// </summary>
        [Parameter] public string OutingId { get; set; }
        /// <summary>
        /// When a parent sets this, initialization skips the lookup and uses the object as it is.
        /// </summary>
        [Parameter] public Outing Outing { get; set; }
        [Parameter] public RenderFragment HeaderContent { get; set; }
        [Parameter] public RenderFragment TailContent { get; set; }
        /// <summary>
        /// A non-empty value switches the page into moderation mode: the card's edit button is
        /// hidden and Back returns to the moderated list instead of outings.
        /// </summary>
        [Parameter] public string ModeratedId { get; set; }

        /// <summary>
        /// Filled during initialization in the order of the outing's content items. Ids whose
        /// lookup returns null are skipped, so this list can be shorter than the content list.
        /// </summary>
        private List<Experience> Experiences { get; set; } = new List<Experience>();
        private List<Sound> Sounds { get; set; } = new List<Sound>();
        /// <summary>
        /// Admin-only: the subset of AllCities whose outing references include this outing's id.
        /// </summary>
        private List<City> CurrentCities { get; set; } = new List<City>();
        private List<City> AllCities { get; set; } = new List<City>();
        /// <summary>
        /// Admin-only source for GetHeadingName. For other users it stays empty, so category
        /// headings show their raw ids.
        /// </summary>
        private List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();
        
        private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; } 
        /// <summary>
        /// True keeps the error component hidden; HttpErrorOccurred sets it false and
        /// OnCloseHttpError sets it back.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;

        /// <summary>
        /// The numeric arguments are Blazor sequence numbers used to match frames between renders.
        /// They are fixed per call site, so a loop reuses the same numbers on every iteration and
        /// they must not be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent",
                (RenderFragment)((RenderTreeBuilder title) => { title.AddContent(2, GeneralLocalization.OutingView); }));
            builder.CloseComponent();
            // Until Outing is set, only the loader and the error component render. After a failed
            // lookup Outing stays null, so the loader remains beneath the error.
            if (Outing != null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mainView");
                builder.OpenComponent<MobileViewTopBar>(5);
                builder.AddAttribute(6, "OnClose", EventCallback.Factory.Create(this, Back));
                builder.CloseComponent();
                builder.AddMarkupContent(7, "\n        ");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "list-spacer viewVertical viewPage");
                builder.OpenComponent<DesktopViewTopBar>(10);
                builder.AddAttribute(11, "OnClose", EventCallback.Factory.Create(this, Back));
                builder.CloseComponent();
                builder.AddMarkupContent(12, "\n            ");
                builder.AddContent(13, HeaderContent);
                builder.AddMarkupContent(14, "\n            ");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "cardView");
                builder.OpenComponent<OutingCard>(17);
                builder.AddAttribute(18, "Outing", Outing);
                builder.AddAttribute(19, "Page", SharedConstants.PageType.OutingView);
                builder.AddAttribute(20, "Language", Language);
                // The edit button appears only when ModeratedId is null or empty.
                builder.AddAttribute(21, "ShowEditButton", String.IsNullOrEmpty(ModeratedId));
                // The card reports a language switch back here, which rerenders this page and
                // passes the new language to every child card.
                builder.AddAttribute(22, "OnLanguageChanged", (Action<Language>)OnLanguageChanged);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(23, "\n            ");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "viewHorizontalReverseWrap");
                builder.OpenComponent<QrCode>(26);
                builder.AddAttribute(27, "QrCodeUrl", Outing);
                // The QR code's base name is the outing name localized into the current Language.
                builder.AddAttribute(28, "BaseName", Outing.NameLoc.Get(Language));
                builder.AddAttribute(29, "ChildContent",
                    (RenderFragment)((RenderTreeBuilder qr) =>
                    {
                        qr.OpenComponent<Deeplink>(30);
                        qr.AddAttribute(31, "DeepLink", Outing);
                        qr.CloseComponent();
                    }));
                builder.CloseComponent();
                // The map appears only if at least one experience or sound resolved. The same
                // condition guards the "in this outing" lists further down.
                if (Sounds.Count > 0 || Experiences.Count > 0)
                {
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "id", "locationsMapContainer");
                    builder.AddAttribute(34, "class", "map-edit");
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "pageHeading");
                    builder.AddContent(37, GeneralLocalization.Locations);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\n                        ");
                    builder.OpenComponent<LocationsMap>(39);
                    builder.AddAttribute(40, "Sounds", Sounds);
                    builder.AddAttribute(41, "Experiences", Experiences);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                // Closes the horizontal wrap that holds the QR code and, when present, the map.
                builder.CloseElement();
                if (Sounds.Count > 0 || Experiences.Count > 0)
                {
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "viewVertical");
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "pageHeading");
                    builder.AddContent(46, GeneralLocalization.InThisOuting);
                    builder.CloseElement();
                    if (Experiences.Count > 0)
                    {
                        builder.OpenElement(47, "div");
                        builder.AddAttribute(48, "class", "grouping");
                        builder.OpenElement(49, "div");
                        builder.AddAttribute(50, "class", "subheading");
                        builder.AddContent(51, GeneralLocalization.Experiences);
                        builder.CloseElement();
                        builder.AddMarkupContent(52, "\n                            ");
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "subList");
                        builder.OpenElement(55, "div");
                        builder.AddAttribute(56, "class", "content-list list");
                        // Each card gets only the id and the page type; it fetches its own data
                        // from that id.
                        foreach (Experience experience in Experiences)
                        {
                            builder.OpenComponent<ExperienceCard>(57);
                            builder.AddAttribute(58, "ExperienceId", experience.Id);
                            builder.AddAttribute(59, "Page", SharedConstants.PageType.OutingView);
                            builder.AddAttribute(60, "Language", Language);
                            builder.CloseComponent();
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    if (Sounds.Count > 0)
                    {
                        builder.OpenElement(61, "div");
                        builder.AddAttribute(62, "class", "grouping");
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "subheading");
                        builder.AddContent(65, GeneralLocalization.Sounds);
                        builder.CloseElement();
                        builder.AddMarkupContent(66, "\n                            ");
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "class", "subList");
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "content-list list");
                        foreach (Sound sound in Sounds)
                        {
                            builder.OpenComponent<SoundCard>(71);
                            builder.AddAttribute(72, "SoundId", sound.Id);
                            builder.AddAttribute(73, "Page", SharedConstants.PageType.OutingView);
                            builder.AddAttribute(74, "Language", Language);
                            builder.CloseComponent();
                        }

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                // Only users who satisfy the "Admin" authorization policy see this section. Its
                // cities and category names are filled only when DataHandler.IsAdmin is true, so
                // both checks must agree for the lists to have content.
                builder.OpenComponent<AuthorizeView>(75);
                builder.AddAttribute(76, "Policy", "Admin");
                builder.AddAttribute(77, "Authorized",
                    (RenderFragment<AuthenticationState>)(developer => (RenderTreeBuilder developerSection) =>
                    {
                        developerSection.OpenElement(78, "div");
                        developerSection.AddAttribute(79, "class", "verticalGroup tinyGap");
                        developerSection.OpenElement(80, "div");
                        developerSection.AddAttribute(81, "class", "pageHeading");
                        developerSection.AddContent(82, GeneralLocalization.Developer);
                        developerSection.CloseElement();
                        developerSection.AddMarkupContent(83, "\n                        ");
                        developerSection.OpenElement(84, "div");
                        developerSection.AddAttribute(85, "class", "viewHorizontal");
                        developerSection.OpenComponent<ActiveSettings>(86);
                        developerSection.AddAttribute(87, "Activatable", Outing);
                        developerSection.AddAttribute(88, "Editable", false);
                        developerSection.CloseComponent();
                        developerSection.AddMarkupContent(89, "\n                            ");
                        developerSection.OpenComponent<ListCard<City>>(90);
                        developerSection.AddAttribute(91, "Header", GeneralLocalization.Cities);
                        // A new list is built on each render, so ListCard receives a fresh
                        // instance instead of CurrentCities itself.
                        developerSection.AddAttribute(92, "Items", CurrentCities.ToList());
                        developerSection.AddAttribute(93, "ShowFavorites", true);
                        developerSection.AddAttribute(94, "GetIsFavorited", (Func<City, bool>)GetIsFavorite);
                        developerSection.AddAttribute(95, "GetItemName", (Func<City, string>)GetCityName);
                        developerSection.CloseComponent();
                        developerSection.AddMarkupContent(96, "\n                            ");
                        developerSection.OpenComponent<ListCard<string>>(97);
                        developerSection.AddAttribute(98, "Header", GeneralLocalization.Categories);
                        // Heading ids are shown through GetHeadingName, which falls back to the id
                        // itself.
                        developerSection.AddAttribute(99, "Items", Outing.Headings);
                        developerSection.AddAttribute(100, "GetItemName", (Func<string, string>)GetHeadingName);
                        developerSection.CloseComponent();
                        developerSection.AddMarkupContent(101, "\n                            ");
                        developerSection.OpenComponent<TeamSelectionCard>(102);
                        developerSection.AddAttribute(103, "TeamId", Outing.Team);
                        developerSection.AddAttribute(104, "Editable", false);
                        developerSection.CloseComponent();
                        developerSection.CloseElement();
                        developerSection.CloseElement();
                    }));
                builder.CloseComponent();
                builder.AddMarkupContent(105, "\n            ");
                builder.AddContent(106, TailContent);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(107);
                builder.CloseComponent();
            }

            // Placed outside the Outing check so an error can show whether or not the outing
            // loaded.
            builder.OpenComponent<HttpError>(108);
            builder.AddAttribute(109, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(110, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(111, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users return before anything loads, so Outing stays null and the
            // loader keeps showing.
            if (!await DataHandler.IsUserAuthenticated()) return;
            // The preferred language is read before loading so the first full render already uses
            // it.
            Language = await DataHandler.GetPrefferedLanguage();
            // Every collection that the lookups below and the child cards read is loaded before
            // the first Get...ById call.
            await DataHandler.Load(CosmosEntityType.AdditionalContent, CosmosEntityType.City, CosmosEntityType.Outings,
                    CosmosEntityType.Experiences, CosmosEntityType.Materials, CosmosEntityType.Sounds);

            if (Outing == null)
            {
                // The pattern binds the awaited result and null-checks it in one condition. An
                // empty id short-circuits before any lookup and falls through to the not-found
                // branch.
                if (!String.IsNullOrEmpty(OutingId) && await DataHandler.GetOutingById(OutingId) is var outing && outing != null)
                {
                    Outing = outing;
                }
                else
                {
                    // Returns early with Outing still null and the content lists still empty.
                    HttpErrorOccurred(new SharedConstants.SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                    return;
                }
            }

            // Items are resolved one at a time, each with its own awaited lookup, so an outing
            // with n content items makes n calls in sequence.
            foreach (ContentItem content in Outing.OutingContent)
            {
                switch (content.Type)
                {
                    case ContentItem.ContentType.Experience:
                        
                        if(await DataHandler.GetExperienceById(content.Id) is var experience &&  experience != null)
                            Experiences.Add(experience);
                        break;
                    case ContentItem.ContentType.Sound:
                        
                        if(await DataHandler.GetSoundById(content.Id) is var sound &&  sound != null)
                            Sounds.Add(sound);
                        break;
                    // Induction and outing items, and any other type, are not resolved and do not
                    // appear on this page.
                    case ContentItem.ContentType.Induction:
                    case ContentItem.ContentType.Outing:
                    default:
                        // Not supported
                        break;
                }
            }

            // For non-admins AdditionalContent, AllCities and CurrentCities stay the empty lists
            // they start as.
            if (DataHandler.IsAdmin)
            {
                AdditionalContent = DataHandler.AllAdditionalContent;
                AllCities = DataHandler.AllCities;
                // A city with a null Outings list gives null here, and the == true comparison
                // turns that into false. Example: a city whose Outings hold ids A and B is kept
                // for outing B; a city with null Outings is dropped.
                CurrentCities = DataHandler.AllCities.Where(c => c.Outings?.Any(e => e.Id == Outing.Id) == true).ToList();
            }
        }

        /// <summary>
        /// The return target depends on the mode set by ModeratedId.
        /// </summary>
        private void Back()
        {
            if (!String.IsNullOrEmpty(ModeratedId))
                Navigation.NavigateTo("moderated");
            else
                Navigation.NavigateTo("outings");
        }

        /// <summary>
        /// Passed to OutingCard. StateHasChanged is needed because the callback is a plain Action,
        /// not an EventCallback that would trigger a rerender by itself.
        /// </summary>
        private void OnLanguageChanged(Language language)
        {
            Language = language;
            StateHasChanged();
        }

        /// <summary>
        /// Set from the user's preferred language at initialization and changed by OutingCard; it
        /// is public but not marked as a parameter.
        /// </summary>
        public Language Language { get; set; }

        /// <summary>
        /// Example: for a non-admin AdditionalContent is empty, so every heading id is displayed
        /// unchanged.
        /// </summary>
        private string GetHeadingName(string headingId) =>
            AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;

        private string GetCityName(City city) => city.Name;

        /// <summary>
        /// A city counts as a favorite only when its entry for this outing has IsFeatured set. A
        /// missing entry, a null Outings list or a null Outing all yield false.
        /// </summary>
        private bool GetIsFavorite(City city)
        {
            if (Outing == null) return false;
            return city.Outings?.FirstOrDefault(c => c.Id == Outing.Id)?.IsFeatured ?? false;
        }

        /// <summary>
        /// Stores an optional callback to run when the user closes the error, shows the error, and
        /// forces a rerender because it may be called outside an event handler.
        /// </summary>
        private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action onClose = null)
        {
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
        }

        private Action OnCloseHttp { get; set; }

        /// <summary>
        /// The callback is invoked and then cleared, so it runs at most once per error. The page
        /// rerenders afterwards because this method is wired through an EventCallback.
        /// </summary>
        private void OnCloseHttpError()
        {
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            HttpErrorHidden = true;
        }
    }
}
