/*
 * Shows a detail page, for admins only, of the anchor whose id comes from the route.
 * OnInitializedAsync checks authentication, loads the preferred language and the anchor collection
 * through the injected data handler, then looks the anchor up by id; a miss raises a not-found
 * error that the HttpError overlay shows. BuildRenderTree wraps the page in an AuthorizeView with
 * the "Admin" policy. Its authorized branch shows a loader until Anchor is set, then read-only
 * cards for the anchor, its spatial anchors and its type. Language and error state live in
 * properties that handlers change before calling StateHasChanged.
 */
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Models;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Pages;

[Route("/anchorview")]
[Route("/anchorview/{AnchorId}")]
[Authorize]
public class AnchorView : ComponentBase
{
    [Parameter] public string? AnchorId { get; set; }
    /// <summary>
    /// Starts null despite the annotation; BuildAnchorContent treats null as still loading.
    /// </summary>
    private Anchor Anchor { get; set; } = null!;
    /// <summary>
    /// True keeps the error overlay hidden until HttpErrorOccurred sets it to false.
    /// </summary>
    private bool HttpErrorHidden { get; set; } = true;

    /// <summary>
    /// Null until an error occurs, and handed to HttpError as it stands.
    /// </summary>
    private SyncRequestResponse HttpErrorResult { get; set; } = null!;
    
    private Language Language { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.AnchorView)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(4);
        builder.AddAttribute(5, "Policy", "Admin");
        // The authentication state is ignored and the method group BuildAnchorContent serves as
        // the fragment, so the anchor content renders only for users who pass the policy.
        builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildAnchorContent));
        builder.AddAttribute(59, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<NotAuthorizedView>(60);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<HttpError>(62);
        builder.AddAttribute(63, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(64, "HttpResponseMessage", HttpErrorResult);
        // Closing only flips HttpErrorHidden; an EventCallback created with this as receiver
        // re-renders the component after it runs, so the overlay disappears.
        builder.AddAttribute(65, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HttpErrorHidden = true; }));
        builder.CloseComponent();
    }

    private void BuildAnchorContent(RenderTreeBuilder builder)
    {
        // Anchor is still null while OnInitializedAsync runs, and stays null when the route has no
        // id or the lookup found nothing.
        if (Anchor == null)
        {
            builder.OpenComponent<Loader>(58);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mainView");

        builder.OpenComponent<MobileViewTopBar>(9);
        // Both top bars close through Back, which returns to the anchor list.
        builder.AddAttribute(10, "OnClose", EventCallback.Factory.Create(this, Back));
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "list-spacer viewVertical viewPage");

        builder.OpenComponent<DesktopViewTopBar>(14);
        builder.AddAttribute(15, "OnClose", EventCallback.Factory.Create(this, Back));
        builder.CloseComponent();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "cardView");
        builder.OpenComponent<AnchorCard>(19);
        builder.AddAttribute(20, "Anchor", Anchor);
        builder.AddAttribute(21, "Page", PageType.AnchorView);
        builder.AddAttribute(22, "Language", Language);
        // AnchorCard reports a chosen language here; OnLanguageChanged stores it so the next
        // render passes it back to the card.
        builder.AddAttribute(23, "OnLanguageChanged", (Action<Language>)OnLanguageChanged);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "grouping fullWidth");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "horizontalGroup smallGap fullWidth justify-content-start");
        builder.OpenElement(29, "h3");
        builder.AddContent(30, GeneralLocalization.SpatialAnchors);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "viewHorizontal wrap");
        // With no spatial anchors the heading and an empty container are still rendered.
        if (Anchor.SpatialAnchors != null)
        {
            foreach (var spatialAnchor in Anchor.SpatialAnchors)
            {
                // These sequence numbers repeat on every iteration and no key is set, so Blazor
                // matches the cards by position when the list changes.
                builder.OpenComponent<SpatialAnchorCard>(34);
                builder.AddAttribute(35, "Header", spatialAnchor.CreatedBy);
                builder.AddAttribute(36, "SpatialAnchor", spatialAnchor);
                builder.AddAttribute(37, "Editable", false);
                builder.AddAttribute(38, "Type", Anchor.Type);
                builder.CloseComponent();

                // Only EasyAR anchors get the origin and rotation offset cards; other types show
                // just the spatial anchor card.
                if (Anchor.Type == Culture_Models.Models.AnchorType.EasyAR)
                {
                    builder.OpenComponent<SimplifiedVector3Card>(39);
                    builder.AddAttribute(40, "Editable", false);
                    builder.AddAttribute(41, "Vector3", spatialAnchor.OriginOffset);
                    builder.CloseComponent();

                    builder.OpenComponent<SimplifiedQuaternionCard>(43);
                    builder.AddAttribute(44, "Editable", false);
                    builder.AddAttribute(45, "Quaternion", spatialAnchor.RotationOffset);
                    builder.CloseComponent();
                }
            }
        }
        // Closes the wrapping card container, then the full-width grouping around the spatial
        // anchors.
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "grouping");
        builder.OpenElement(49, "h3");
        builder.AddContent(50, GeneralLocalization.AdditionalDetails);
        builder.CloseElement();
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "viewHorizontal wrap");
        builder.OpenComponent<EnumSelectionCard<Culture_Models.Models.AnchorType>>(54);
        builder.AddAttribute(55, "Editable", false);
        builder.AddAttribute(56, "Header", GeneralLocalization.AnchorType);
        builder.AddAttribute(57, "Selected", Anchor.Type);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Closes the viewPage container, then the outer mainView div.
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // For an unauthenticated user nothing is loaded and Anchor stays null.
        if (!await DataHandler.IsUserAuthenticated())
        {
            return;
        }
        
        Language = await DataHandler.GetPrefferedLanguage();
        // The anchor collection is loaded first, and the lookup by id follows it.
        await DataHandler.Load(CosmosEntityType.Anchor);
        
        if (!string.IsNullOrEmpty(AnchorId))
        {
            // A found anchor ends the loader; otherwise a NotFound response with the localized
            // message is shown through HttpErrorOccurred.
            var item = await DataHandler.GetAnchorById(AnchorId);
            if (item != null)
                Anchor = item;
            else
                HttpErrorOccurred(new SyncRequestResponse(false, System.Net.HttpStatusCode.NotFound,
                    GeneralLocalization.IdNotFoundError));
        }
    }

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private DataBaseHandler DataHandler { get; set; } = default!;


    private void Back()
    {
        // The relative URI resolves against the app's base URI; with a root base it is the
        // /anchors list page.
        Navigation.NavigateTo("anchors");
    }

    /// <summary>
    /// The optional onClose is kept for OnCloseHttpError. StateHasChanged makes the overlay appear
    /// at once, even while initialization is still running.
    /// </summary>
    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }

    /// <summary>
    /// Runs the stored action at most once, then clears it so that a later error cannot trigger it
    /// again.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }


    /// <summary>
    /// Stores the language and re-renders so that the anchor card gets the new value.
    /// </summary>
    private void OnLanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }
}
