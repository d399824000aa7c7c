/*
 * Shows one business location in detail: either the BusinessLocation passed in by a parent or,
 * when none is given, the one looked up through DataBaseHandler by the BusinessId route value.
 * OnInitializedAsync fills Business and Language and, for admins, the additional content and
 * linked cities. BuildRenderTree draws a Loader until Business is set, then the business card, QR
 * code, item list and an admin-only panel. Closing the view navigates back to the moderated list
 * or the business list, and an HttpError overlay appears when the lookup fails.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Culture_Models.Models;
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;
using static Culture_Models.Models.AdditionalContent;
using SolbeVan.Client.Localization;

namespace SolbeVan.Client.Pages
{
    /// <summary>
    /// Without an id the page has content only when a parent supplies Business; with an id it can
    /// load that business itself.
    /// </summary>
    [Authorize]
    [Route("/businessview")]
    [Route("/businessview/{BusinessId}")]
    public class BusinessLocationView : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Parameter] public string BusinessId { get; set; }
        /// <summary>
        /// When a parent sets this, BusinessId is ignored and no lookup is made; while it is null,
        /// the render shows the Loader.
        /// </summary>
        [Parameter] public BusinessLocation Business { get; set; }
        /// <summary>
        /// A non-empty value hides the edit button and makes Back go to the moderated list instead
        /// of the business list.
        /// </summary>
        [Parameter] public string ModeratedId { get; set; }
        /// <summary>
        /// Optional slot placed above the business card; TailContent is placed after the admin
        /// panel.
        /// </summary>
        [Parameter] public RenderFragment HeaderContent { get; set; }
        [Parameter] public RenderFragment TailContent { get; set; }
        [Inject] private DataBaseHandler DataHandler { get; set; }
        /// <summary>
        /// Filled only for admins, with the cities whose Experiences contain an entry carrying this
        /// business's Id; stays empty otherwise.
        /// </summary>
        public List<City> Cities { get; set; } = new();
        /// <summary>
        /// Also filled only for admins; GetHeadingName looks heading ids up here, so for other
        /// users the raw ids are shown.
        /// </summary>
        public List<AdditionalContent> AdditionalContent { get; set; } = new();
        public Culture_Models.Models.Language Language { get; set; }
        private SyncRequestResponse HttpErrorResult { get; set; }
        /// <summary>
        /// Starts hidden; HttpErrorOccurred clears it and OnCloseHttpError sets it again.
        /// </summary>
        private bool HttpErrorHidden { get; set; } = true;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames by source
        /// position; the item loop reuses 42 to 44 on every pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.BusinessView)));
            builder.CloseComponent();
            // Business stays null while loading, when the user is not authenticated and when the
            // lookup fails, so in all these cases the Loader stays on screen.
            if (Business is not null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mainView");
                // The mobile and desktop top bars are both rendered, each wired to the same Back
                // callback.
                builder.OpenComponent<MobileViewTopBar>(5);
                builder.AddAttribute(6, "OnClose", EventCallback.Factory.Create(this, Back));
                builder.CloseComponent();
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "list-spacer viewVertical viewPage");
                builder.OpenComponent<DesktopViewTopBar>(10);
                builder.AddAttribute(11, "OnClose", EventCallback.Factory.Create(this, Back));
                builder.CloseComponent();
                builder.AddContent(13, HeaderContent);
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "cardView");
                builder.OpenComponent<BusinessCard>(17);
                builder.AddAttribute(18, "Business", Business);
                // Editing is offered only outside moderation, that is, when ModeratedId is null or
                // empty.
                builder.AddAttribute(19, "ShowEditButton", string.IsNullOrEmpty(ModeratedId));
                builder.AddAttribute(20, "Language", Language);
                // This is a plain Action rather than an EventCallback, so LanguageChanged has to
                // call StateHasChanged itself for the new language to reach the item cards.
                builder.AddAttribute(21, "LanguageChanged", new Action<Culture_Models.Models.Language>(LanguageChanged));
                builder.AddAttribute(22, "Page", PageType.BusinessView);
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "viewHorizontalReverseWrap");
                builder.OpenComponent<QrCode>(26);
                builder.AddAttribute(27, "QrCodeUrl", Business);
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(qr =>
                {
                    qr.OpenComponent<Deeplink>(29);
                    qr.AddAttribute(30, "DeepLink", Business);
                    qr.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "verticalGroup");
                builder.OpenElement(34, "h2");
                builder.AddAttribute(35, "class", "pageHeading");
                builder.AddContent(36, GeneralLocalization.Items);
                builder.CloseElement();
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "subList-vertical largePadding");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "cardList");
                foreach (var item in Business.Items)
                {
                    builder.OpenComponent<BusinessItemCard>(42);
                    builder.AddAttribute(43, "Item", item);
                    builder.AddAttribute(44, "Language", Language);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // Only users who meet the Admin policy see this developer panel; the activation
                // and GPS cards are passed Editable false.
                builder.OpenComponent<AuthorizeView>(46);
                builder.AddAttribute(47, "Policy", "Admin");
                builder.AddAttribute(48, "Authorized", (RenderFragment<AuthenticationState>)(developer => admin =>
                {
                    admin.OpenElement(49, "div");
                    admin.AddAttribute(50, "class", "verticalGroup tinyGap");
                    admin.OpenElement(51, "div");
                    admin.AddAttribute(52, "class", "pageHeading");
                    admin.AddContent(53, GeneralLocalization.Developer);
                    admin.CloseElement();
                    admin.OpenElement(55, "div");
                    admin.AddAttribute(56, "class", "viewHorizontal");
                    admin.OpenComponent<ActiveSettings>(57);
                    admin.AddAttribute(58, "Activatable", Business);
                    admin.AddAttribute(59, "Editable", false);
                    admin.CloseComponent();
                    admin.OpenComponent<GpsPositionCard>(61);
                    admin.AddAttribute(62, "GpsData", Business.GpsData);
                    admin.AddAttribute(63, "Editable", false);
                    admin.CloseComponent();
                    // Cities is the admin-filtered list; a city is starred when its experience
                    // entry for this business has IsFeatured set.
                    admin.OpenComponent<ListCard<City>>(65);
                    admin.AddAttribute(66, "Header", GeneralLocalization.Cities);
                    admin.AddAttribute(67, "Items", Cities);
                    admin.AddAttribute(68, "ShowFavorites", true);
                    admin.AddAttribute(69, "GetIsFavorited", new Func<City, bool>(GetIsFavorited));
                    admin.AddAttribute(70, "GetItemName", new Func<City, string>(GetCityName));
                    admin.CloseComponent();
                    // Headings holds ids, and GetHeadingName turns each one into a display name.
                    admin.OpenComponent<ListCard<string>>(72);
                    admin.AddAttribute(73, "Header", GeneralLocalization.Categories);
                    admin.AddAttribute(74, "Items", Business.Headings);
                    admin.AddAttribute(75, "GetItemName", new Func<string, string>(GetHeadingName));
                    admin.CloseComponent();
                    admin.OpenComponent<TeamSelectionCard>(77);
                    admin.AddAttribute(78, "TeamId", Business.Team);
                    admin.CloseComponent();
                    admin.CloseElement();
                    admin.CloseElement();
                }));
                builder.CloseComponent();
                builder.AddContent(80, TailContent);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<Loader>(81);
                builder.CloseComponent();
            }
            // Rendered in both branches so that a not-found error can appear over the Loader.
            builder.OpenComponent<HttpError>(82);
            builder.AddAttribute(83, "ErrorHidden", HttpErrorHidden);
            builder.AddAttribute(84, "HttpResponseMessage", HttpErrorResult);
            builder.AddAttribute(85, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
            builder.CloseComponent();
        }

        /*
         * Initalization
         */

        protected override async Task OnInitializedAsync()
        {
            // Unauthenticated users leave here with Business still null, so only the Loader and
            // the hidden error render.
            if (!await DataHandler.IsUserAuthenticated())
            {
                return;
            }
            Language = await DataHandler.GetPrefferedLanguage();
            // Loads the data up front so that the lookup and the admin lists below have something
            // to read.
            await DataHandler.Load(CosmosEntityType.Heading, CosmosEntityType.Experience, CosmosEntityType.City, CosmosEntityType.Business);
            if (Business is null)
            {
                // The assignment inside the condition runs only when BusinessId is non-empty; an
                // empty id and a failed lookup both end in the same NotFound error, with Business
                // left null.
                if (string.IsNullOrEmpty(BusinessId) || (Business = await DataHandler.GetBusinessById(BusinessId)) is null)
                {
                    // No onClose action is passed, so closing this error only hides it and the
                    // page keeps showing the Loader.
                    HttpErrorOccurred(new(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                    return;
                }
            }

            if (DataHandler.IsAdmin)
            {
                AdditionalContent = DataHandler.AllAdditionalContent;
                // When Experiences is null, the expression ?.Any(...) == true evaluates to false,
                // so that city is skipped. For example, a city whose Experiences hold ids A and B
                // is kept for business B and dropped for business C.
                Cities = DataHandler.AllCities.Where(c => c.Experiences?.Any(e => e.Id == Business.Id) == true).ToList();
            }


        }

        /// <summary>
        /// These are relative paths, so NavigationManager resolves them against the app's base URI.
        /// </summary>
        private void Back()
        {
            if(!string.IsNullOrEmpty(ModeratedId))
            {
                Navigation.NavigateTo("moderated");
                return;
            }
            Navigation.NavigateTo("businesses");
        }
        /*
         * Status/Setting checks and setters 
         */

        private string GetHeadingName(string headingId)
        {
            // Falls back to the id itself when no content entry matches, for example for
            // non-admins, whose AdditionalContent stays empty.
            return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
        }

        private string GetCityName(City city)
        {
            return city.Name;
        }

        private bool GetIsFavorited(City city)
        {
            if (Business is null)
            {
                return false;
            }
            // Returns the IsFeatured flag of this city's experience for the business; a null
            // Experiences list or no matching entry gives false.
            return city.Experiences?.FirstOrDefault(c => c.Id == Business.Id)?.IsFeatured ?? false;
        }


        /*
         * Http error handling
         */
        private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action onClose = null)
        {
            // Stores the optional action for OnCloseHttpError; calling without one clears any
            // action left over from an earlier error.
            OnCloseHttp = onClose;
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            // Forces a render so the overlay appears right away.
            StateHasChanged();
        }

        private Action OnCloseHttp { get; set; }
        private void OnCloseHttpError()
        {
            // The stored action runs at most once; clearing it right after stops a later close
            // from repeating it.
            OnCloseHttp?.Invoke();
            OnCloseHttp = null;
            // This handler is invoked through an EventCallback, so the component re-renders
            // afterwards and the overlay disappears.
            HttpErrorHidden = true;
        }

        /// <summary>
        /// Called by BusinessCard; only this component's Language changes.
        /// </summary>
        private void LanguageChanged(Culture_Models.Models.Language language)
        {
            Language = language;
            StateHasChanged();
        }
    }
}
