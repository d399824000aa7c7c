/*
 * Shows one sound in detail to signed-in users, reached through /soundview/{SoundId} or embedded
 * by a parent that passes Sound, HeaderContent, TailContent and ModeratedId. OnParametersSetAsync
 * loads the data stores, picks the sound either from the parent or by looking up SoundId, and
 * fills the admin-only city and heading lists. BuildRenderTree draws the card, audio player, QR
 * code and map once Sound is set, and a Loader while it is null. The selected Language is shared
 * state: the card reports changes through LanguageChanged, and the player and QR name follow them.
 * Lookup failures go through HttpErrorOccurred, which shows the HttpError dialog until
 * OnCloseHttpError hides it again.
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
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/soundview")]
[Route("/soundview/{SoundId}")]
public class SoundView : LayoutComponentBase
{
    [Parameter]
    public string SoundId { get; set; }

    [Parameter]
    public Sound Sound { get; set; } = default!;

    [Parameter]
    public RenderFragment HeaderContent { get; set; }

    [Parameter]
    public RenderFragment TailContent { get; set; }

    [Parameter]
    public string ModeratedId { get; set; } = default!;

    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

    private List<City> CurrentCities { get; set; } = new List<City>();
    private List<City> AllCities { get; set; } = new List<City>();
    private List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();
    private bool HttpErrorHidden { get; set; } = true;
    /// <summary>
    /// True once Sound was fetched by SoundId on this page, so later parameter updates fetch it
    /// again instead of treating it as parent-supplied.
    /// </summary>
    private bool SoundFromRoute { get; set; }

    private SyncRequestResponse HttpErrorResult { get; set; } = default!;
    private Language Language { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer's diff can match each node across
        // renders; the fragments nested below continue the same numbering.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, GeneralLocalization.SoundView);
        }));
        builder.CloseComponent();

        // Sound stays null until a lookup succeeds, so a failed lookup shows the Loader with the
        // HttpError dialog rendered over it.
        if (Sound != null)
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
            builder.OpenComponent<SoundCard>(17);
            builder.AddAttribute(18, "Sound", Sound);
            builder.AddAttribute(19, "Page", SharedConstants.PageType.SoundView);
            // The edit button shows only outside moderation, matching Back, which returns to the
            // moderated list whenever ModeratedId is set.
            builder.AddAttribute(20, "ShowEditButton", string.IsNullOrEmpty(ModeratedId));
            builder.AddAttribute(21, "Language", Language);
            // A plain Action is passed instead of an EventCallback, so LanguageChanged must call
            // StateHasChanged itself for the player and QR name to follow the new language.
            builder.AddAttribute(22, "OnLanguageChanged", new Action<Language>(LanguageChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\n                ");
            builder.OpenComponent<AudioPlayer>(24);
            builder.AddAttribute(25, "Sound", Sound);
            builder.AddAttribute(26, "LangSelection", Language);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n            ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "viewHorizontalReverseWrap");
            builder.OpenComponent<QrCode>(30);
            builder.AddAttribute(31, "QrCodeUrl", Sound);
            // The QR code's base name is the sound's name in the currently selected Language.
            builder.AddAttribute(32, "BaseName", Sound.NameLoc.Get(Language));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(qrContent =>
            {
                qrContent.OpenComponent<Deeplink>(34);
                qrContent.AddAttribute(35, "DeepLink", Sound);
                qrContent.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\n                ");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "id", "locationsMapContainer");
            builder.AddAttribute(39, "class", "map-edit");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "pageHeading");
            builder.AddContent(42, LocationHeading());
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n                    ");
            builder.OpenComponent<LocationsMap>(44);
            builder.AddAttribute(45, "Sound", Sound);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n            ");

            builder.OpenComponent<AuthorizeView>(47);
            builder.AddAttribute(48, "Policy", "Admin");
            // Rendered only for users meeting the Admin policy; its lists are filled only when the
            // sound was looked up by SoundId, so with a parent-supplied Sound the city list is
            // empty and headings show as raw ids.
            builder.AddAttribute(49, "Authorized", (RenderFragment<AuthenticationState>)(developer => adminContent =>
            {
                adminContent.OpenElement(50, "div");
                adminContent.AddAttribute(51, "class", "verticalGroup tinyGap");
                adminContent.OpenElement(52, "div");
                adminContent.AddAttribute(53, "class", "pageHeading");
                adminContent.AddContent(54, GeneralLocalization.Developer);
                adminContent.CloseElement();
                adminContent.AddMarkupContent(55, "\n                        ");

                adminContent.OpenElement(56, "div");
                adminContent.AddAttribute(57, "class", "viewHorizontal");

                adminContent.OpenComponent<ActiveSettings>(58);
                adminContent.AddAttribute(59, "Activatable", Sound);
                adminContent.AddAttribute(60, "Editable", false);
                adminContent.CloseComponent();
                adminContent.AddMarkupContent(61, "\n                            ");

                adminContent.OpenComponent<ListCard<City>>(62);
                adminContent.AddAttribute(63, "Header", GeneralLocalization.Cities);
                // ToList hands the card a new list on each render rather than the page's own
                // CurrentCities instance.
                adminContent.AddAttribute(64, "Items", CurrentCities.ToList());
                adminContent.AddAttribute(65, "ShowFavorites", true);
                adminContent.AddAttribute(66, "GetIsFavorited", new Func<City, bool>(GetIsFavorited));
                adminContent.AddAttribute(67, "GetItemName", new Func<City, string>(GetCityName));
                adminContent.CloseComponent();
                adminContent.AddMarkupContent(68, "\n                            ");

                adminContent.OpenComponent<ListCard<string>>(69);
                adminContent.AddAttribute(70, "Header", GeneralLocalization.Categories);
                // Heading ids are shown through GetHeadingName, which maps them to
                // AdditionalContent names.
                adminContent.AddAttribute(71, "Items", Sound.Headings);
                adminContent.AddAttribute(72, "GetItemName", new Func<string, string>(GetHeadingName));
                adminContent.CloseComponent();
                adminContent.AddMarkupContent(73, "\n                            ");

                adminContent.OpenComponent<TeamSelectionCard>(74);
                adminContent.AddAttribute(75, "TeamId", Sound.Team);
                adminContent.CloseComponent();

                adminContent.CloseElement();
                adminContent.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(76, "\n            ");
            builder.AddContent(77, TailContent);

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<Loader>(78);
            builder.CloseComponent();
        }

        // The dialog is always in the tree; HttpErrorHidden alone decides whether it shows.
        builder.OpenComponent<HttpError>(79);
        builder.AddAttribute(80, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(81, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(82, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter change, including a new route SoundId. An unauthenticated user gets
    /// no loading, so Sound keeps whatever value it had.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
        {
            return;
        }

        Language = await DataHandler.GetPrefferedLanguage();

        // All five stores are loaded before the lookup, because GetSoundById and the admin city
        // and content lists below read from DataHandler.
        await DataHandler.Load(new CosmosEntityType[] { CosmosEntityType.AdditionalContent, CosmosEntityType.City, CosmosEntityType.Team, CosmosEntityType.Sound, CosmosEntityType.General });

        Sound sound = default;

        // A parent-supplied Sound wins over the route value, and SoundId is overwritten with its Id.
        // A sound this page looked up itself is looked up again, so a new route SoundId shows its
        // own sound.
        if (Sound != null && !SoundFromRoute)
        {
            SoundId = Sound.Id;
        }
        else if (!string.IsNullOrEmpty(SoundId) && (sound = await DataHandler.GetSoundById(SoundId)) != null)
        {
            Sound = sound;
            SoundFromRoute = true;

            if (DataHandler.IsAdmin && Sound is not null)
            {
                AdditionalContent = DataHandler.AllAdditionalContent;
                AllCities = DataHandler.AllCities;

                // Keeps only the cities whose Sounds contain an entry with this sound's Id; a city
                // with null Sounds never matches. For example, with sound "s1", a city listing s1
                // and s2 is kept and a city listing only s3 is dropped.
                CurrentCities = DataHandler.AllCities.Where(c => c.Sounds?.Any(e => e.Id == Sound.Id) ?? false).ToList();
            }
        }
        else
        {
            // Reached when SoundId is empty or GetSoundById returns null, which reports a NotFound
            // response to the dialog.
            HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
        }
    }

    private void Back()
    {
        if (!string.IsNullOrEmpty(ModeratedId))
        {
            // The second argument false is forceLoad, so navigation stays client-side without a
            // full page reload.
            Navigation.NavigateTo("moderated", false);
            return;
        }

        Navigation.NavigateTo("sounds", false);
    }

    private void OnCopyCode(IQrCode.Type codeType)
    {
    }

    private void OnDownloadCode(IQrCode.Type codeType)
    {
    }

    private String LocationHeading()
    {
        return GeneralLocalization.Location;
    }

    private void LanguageChanged(Language language)
    {
        Language = language;

        StateHasChanged();
    }

    private String GetHeadingName(string headingId)
    {
        // Returns the matching AdditionalContent name, or the id itself when no entry matches or
        // its Name is null; for example "h7" with no entry shows as "h7".
        return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
    }

    private string GetCityName(City city)
    {
        return city.Name;
    }

    private bool GetIsFavorited(City city)
    {
        if (Sound is null) return false;

        // A city counts as favorited only if its entry for this sound has IsFeatured set; null
        // Sounds or no entry gives false.
        return city.Sounds?.FirstOrDefault(c => c.Id == Sound.Id)?.IsFeatured ?? false;
    }

    /// <summary>
    /// One-shot callback for the currently shown error dialog; cleared each time the dialog closes.
    /// </summary>
    System.Action? OnCloseHttp { get; set; }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        // Called from OnParametersSetAsync, so StateHasChanged is needed to show the dialog before
        // the method returns.
        StateHasChanged();
    }

    private void OnCloseHttpError()
    {
        // Invoked and then cleared, so a callback runs at most once. No StateHasChanged is needed
        // because the handler arrives through an EventCallback bound to this component, which
        // re-renders after it completes.
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;

        HttpErrorHidden = true;
    }
}
