/*
 * Lets an administrator create a new anchor or edit an existing one, including its spatial
 * anchors, type and per-anchor offsets, and then save or delete it. OnInitializedAsync loads the
 * data and either starts a blank anchor or deep-copies the stored one, keeping that stored
 * anchor's JSON as a baseline. Every edit callback changes the page's Anchor copy and then calls
 * CheckForChanges, which compares its JSON with the baseline to enable saving. SaveAndReturn and
 * SendToGarbage hand the anchor to DataBaseHandler, then navigate away on success or show the HTTP
 * error popup on failure.
 */
using System.Threading.Tasks;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System;
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;
using AnchorType = Culture_Models.Models.AnchorType;
using Culture_Models.Models.Simplified;

namespace SolbeVan.Client.Pages;

/// <summary>
/// Both "/anchoradd" and "/anchoredit" without an id leave AnchorId empty, so OnInitializedAsync
/// starts a new anchor for either route.
/// </summary>
[Route("/anchoradd")]
[Authorize]
[Route("/anchoredit")]
[Route("/anchoredit/{AnchorId}")]
public class AnchorEdit : ComponentBase, IEditPage
{

    #region Injects
    [Inject] NavigationManager Navigation { get; set; }
    [Inject] private DataBaseHandler DataHandler { get; set; }
    #endregion

    #region Fields
    private IDisposable _navRegistration;
    /// <summary>
    /// Chooses the title, hides the delete button and picks where Back navigates; SaveAndReturn
    /// clears it after a successful first save.
    /// </summary>
    private bool _newAnchor;
    public bool HttpErrorHidden { get; set; } = true;
    public bool ImageErrorHidden { get; set; } = true;
    private bool AnchorCreationHidden { get; set; } = true;
    private string TargetLocation { get; set; } = string.Empty;
    /// <summary>
    /// JSON of the anchor as loaded, which CheckForChanges compares against; it is only set when an
    /// existing anchor is found and is not refreshed after saving.
    /// </summary>
    private string _initialAnchor = string.Empty;
    #endregion

    #region Parameters
    [Parameter]
    public string AnchorId { get; set; }
    #endregion

    #region States
    /// <summary>
    /// A deep copy of the loaded anchor, so edits never touch the instance returned by
    /// GetAnchorById; it stays null until loading succeeds.
    /// </summary>
    private Anchor Anchor { get; set; }
    public bool DeletePopupHidden { get; set; } = true;
    #endregion

    #region Build
    /// <summary>
    /// The sequence numbers are fixed literals so the renderer can match elements between renders;
    /// loop bodies reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, _newAnchor ? GeneralLocalization.AnchorAdd : GeneralLocalization.AnchorEdit)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(3);
        builder.AddAttribute(4, "Policy", "Admin");
        // Page content is rendered only for users who meet the "Admin" policy; everyone else gets
        // NotAuthorizedView.
        builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => view =>
        {
            // Anchor stays null when the user is not authenticated or the id was not found, so the
            // loader keeps showing in those cases.
            if (Anchor is null)
            {
                view.OpenComponent<Loader>(6);
                view.CloseComponent();
                return;
            }

            view.OpenElement(7, "div");
            view.AddAttribute(8, "class", "mainView");

            view.OpenComponent<MobileEditTopBar>(9);
            view.AddAttribute(10, "IsProcessing", IsProcessing);
            view.AddAttribute(11, "SaveButtonEnabled", HasEdited);
            view.AddAttribute(12, "HideDeleteButton", _newAnchor);
            view.AddAttribute(13, "Back", EventCallback.Factory.Create(this, Back));
            view.AddAttribute(14, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            view.AddAttribute(15, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            view.CloseComponent();

            view.OpenElement(16, "div");
            view.AddAttribute(17, "class", "list-spacer viewVertical viewPage");

            view.OpenComponent<DesktopEditBar>(18);
            view.AddAttribute(19, "IsProcessing", IsProcessing);
            view.AddAttribute(20, "SaveButtonEnabled", HasEdited);
            view.AddAttribute(21, "HideDeleteButton", _newAnchor);
            view.AddAttribute(22, "Back", EventCallback.Factory.Create(this, Back));
            view.AddAttribute(23, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            view.AddAttribute(24, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            view.CloseComponent();

            view.OpenElement(25, "div");
            view.AddAttribute(26, "class", "cardView");
            view.OpenComponent<AnchorCard>(27);
            view.AddAttribute(28, "Anchor", Anchor);
            // These are plain delegates rather than EventCallbacks, so the handlers they point to
            // call StateHasChanged themselves to re-render.
            view.AddAttribute(29, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
            view.AddAttribute(30, "HttpErrorOccurred", new Action<UrlRequestResponse, Action>(HttpErrorOccurred));
            view.AddAttribute(31, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
            view.AddAttribute(32, "Language", Language);
            view.AddAttribute(33, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
            view.AddAttribute(34, "Page", PageType.AnchorEdit);
            view.CloseComponent();
            view.CloseElement();

            view.OpenElement(35, "div");
            view.AddAttribute(36, "class", "grouping fullWidth");
            view.OpenElement(37, "div");
            view.AddAttribute(38, "class", "horizontalGroup smallGap fullWidth justify-content-start");
            view.OpenElement(39, "h3");
            view.AddContent(40, GeneralLocalization.SpatialAnchors);
            view.CloseElement();
            view.OpenElement(41, "button");
            view.AddAttribute(42, "class", "button primary icon ti ti-plus");
            view.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddManualAnchorRequested));
            view.CloseElement();
            view.CloseElement();

            view.OpenElement(44, "div");
            view.AddAttribute(45, "class", "viewHorizontal wrap");
            if (Anchor.SpatialAnchors is not null)
            {
                foreach (var spatialAnchor in Anchor.SpatialAnchors)
                {
                    // Each spatial anchor reuses sequence numbers 46 to 60 and has no key, so
                    // cards are matched to anchors by their position in the list.
                    view.OpenComponent<SpatialAnchorCard>(46);
                    view.AddAttribute(47, "Header", spatialAnchor.CreatedBy);
                    view.AddAttribute(48, "SpatialAnchor", spatialAnchor);
                    view.AddAttribute(49, "Editable", true);
                    view.AddAttribute(50, "Type", Anchor.Type);
                    view.AddAttribute(51, "RequestDeletion", EventCallback.Factory.Create<string>(this, DeleteAnchor));
                    view.AddAttribute(52, "PossibleChangeOccured", EventCallback.Factory.Create(this, CheckForChanges));
                    view.CloseComponent();

                    // Offset editors appear only for GPS anchors; changing the type with
                    // AnchorTypeChanged shows or hides them on the next render.
                    if (Anchor.Type == AnchorType.Gps)
                    {
                        view.OpenComponent<SimplifiedVector3Card>(53);
                        view.AddAttribute(54, "Editable", true);
                        view.AddAttribute(55, "Vector3", spatialAnchor.OriginOffset);
                        // The lambda captures this iteration's spatialAnchor, so the new offset is
                        // written straight into the object held in Anchor.SpatialAnchors before
                        // the change check.
                        view.AddAttribute(56, "OnModified", new Action<Vector3>(originOffset =>
                        {
                            spatialAnchor.OriginOffset = originOffset;
                            CheckForChanges();
                        }));
                        view.CloseComponent();

                        view.OpenComponent<SimplifiedQuaternionCard>(57);
                        view.AddAttribute(58, "Editable", true);
                        view.AddAttribute(59, "Quaternion", spatialAnchor.RotationOffset);
                        view.AddAttribute(60, "OnModified", new Action<Quaternion>(rotationOffset =>
                        {
                            spatialAnchor.RotationOffset = rotationOffset;
                            CheckForChanges();
                        }));
                        view.CloseComponent();
                    }
                }
            }
            view.CloseElement();
            view.CloseElement();

            view.OpenElement(61, "div");
            view.AddAttribute(62, "class", "grouping");
            view.OpenElement(63, "h3");
            view.AddContent(64, GeneralLocalization.AdditionalDetails);
            view.CloseElement();
            view.OpenElement(65, "div");
            view.AddAttribute(66, "class", "viewHorizontal wrap");
            view.OpenComponent<EnumSelectionCard<AnchorType>>(67);
            view.AddAttribute(68, "ValidModes", Enum.GetValues<AnchorType>());
            view.AddAttribute(69, "Editable", true);
            view.AddAttribute(70, "Header", GeneralLocalization.AnchorType);
            view.AddAttribute(71, "Selected", Anchor.Type);
            view.AddAttribute(72, "SelectionChanged", new Action<AnchorType>(AnchorTypeChanged));
            view.CloseComponent();
            view.CloseElement();
            view.CloseElement();

            view.CloseElement();
            view.CloseElement();
        }));
        builder.AddAttribute(73, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => view =>
        {
            view.OpenComponent<NotAuthorizedView>(74);
            view.CloseComponent();
        }));
        builder.CloseComponent();

        // The popups sit outside AuthorizeView, so an error raised during loading is still shown
        // to a user who sees only the loader.
        builder.OpenComponent<HttpError>(75);
        builder.AddAttribute(76, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(77, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(78, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();

        builder.OpenComponent<ImageUploadError>(79);
        builder.AddAttribute(80, "ErrorHidden", ImageErrorHidden);
        builder.AddAttribute(81, "ImageError", ImageError);
        builder.AddAttribute(82, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
        builder.CloseComponent();

        builder.OpenComponent<SpatialAnchorCreation>(83);
        builder.AddAttribute(84, "Visible", !AnchorCreationHidden);
        builder.AddAttribute(85, "SpatialAnchor", ManualSpatialAnchor);
        builder.AddAttribute(86, "Canceled", EventCallback.Factory.Create(this, CancelAddManualAnchor));
        builder.AddAttribute(87, "Confirmed", EventCallback.Factory.Create(this, AddManualAnchor));
        builder.CloseComponent();

        builder.OpenComponent<DeletePopup>(88);
        builder.AddAttribute(89, "Hidden", DeletePopupHidden);
        builder.AddAttribute(90, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
        builder.AddAttribute(91, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
        // Null-conditional because this popup is rendered even while Anchor is still null.
        builder.AddAttribute(92, "Name", Anchor?.Name);
        builder.CloseComponent();
    }
    #endregion
    #region Initialize
    /// <summary>
    /// Loading stops early for unauthenticated users, which leaves Anchor null and the page on its
    /// loader.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
            return;
        Language = await DataHandler.GetPrefferedLanguage();
        // Experiences too: deleting the anchor takes it out of the experiences that use it.
        await DataHandler.Load(CosmosEntityType.Anchors, CosmosEntityType.Experience);

        if (string.IsNullOrEmpty(AnchorId))
        {
            Anchor = new Anchor();
            DataHandler.RegisterCreator(Anchor);
            _newAnchor = true;
        }
        else
        {
            //Existing anchor
            var anchor = await DataHandler.GetAnchorById(AnchorId);
            if (anchor is not null)
            {
                //Anchor found
                _initialAnchor = anchor.ToJson();
                // The copy is what the page edits, while _initialAnchor keeps the JSON of the
                // untouched original.
                Anchor = anchor.DeepCopy();
            }
            else //Anchor not found
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
        }
    }
    #endregion
    #region Save & Navigation

    /// <summary>
    /// Sends a deep copy of the page's anchor, so the object passed to SyncCosmosEntity is separate
    /// from the one the cards keep editing.
    /// </summary>
    public async void SaveAndReturn()
    {
        if (Anchor is null)
            return;

        IsProcessing = true;

        var anchor = Anchor.DeepCopy();

        var syncResult = await DataHandler.SyncCosmosEntity(anchor, _newAnchor);
        // On failure the page stays open with its edits intact and IsProcessing reset, so the user
        // can retry.
        if (!syncResult.IsSuccess())
        {
            HttpErrorOccurred(syncResult);
            IsProcessing = false;
            return;
        }
        // Clearing the flag before Back sends a newly created anchor to its own view page instead
        // of the anchor list.
        _newAnchor = false;
        IsProcessing = false;
        StateHasChanged();
        Back();
    }
    public void Back()
    {
        // New anchors that were never saved return to the list; existing ones return to
        // "anchorview/" followed by the anchor's Id.
        if (_newAnchor)
            Navigation.NavigateTo("anchors");
        else
            Navigation.NavigateTo("anchorview/" + Anchor.Id);
    }


    #endregion

    #region Error Displays
    public bool IsProcessing { get; set; }

    /// <summary>
    /// Called by AnchorCard through a plain Action, so it re-renders explicitly to show the image
    /// error popup.
    /// </summary>
    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// onClose is kept until the popup is dismissed, so the caller can react to the close; a later
    /// call replaces any earlier callback.
    /// </summary>
    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }
    Action OnCloseHttp { get; set; }
    /// <summary>
    /// The stored callback runs at most once and is then cleared, so a later error without a
    /// callback cannot run an old one again.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }
    /// <summary>
    /// HasEdited is true whenever the serialized anchor differs from the baseline; undoing an edit
    /// so that the JSON matches again switches saving back off.
    /// </summary>
    public void CheckForChanges()
    {
        var current = Anchor.ToJson();
        HasEdited = _initialAnchor != current;
        StateHasChanged();
    }

    /// <summary>
    /// Builds a placeholder spatial anchor with a "GPS-" plus new GUID id that is added to Anchor
    /// only on confirmation. If there is no user, concatenating null gives just " Manually". No
    /// StateHasChanged is needed because the button's EventCallback re-renders the component after
    /// it runs.
    /// </summary>
    private void AddManualAnchorRequested()
    {
        ManualSpatialAnchor = new SpatialAnchor()
        {
            SpatialAnchorId = ($"GPS-{Guid.NewGuid()}"),
            CreateDate = DateTime.Now,
            CreatedBy = DataHandler.User?.DisplayName + " Manually",
            IsActive = false,
            IsDummy = true
        };
        AnchorCreationHidden = false;
    }
    /// <summary>
    /// Creates the list on first use so that an anchor without spatial anchors can still receive a
    /// manual one.
    /// </summary>
    private void AddManualAnchor()
    {
        if (Anchor is null || ManualSpatialAnchor is null)
            return;
        Anchor.SpatialAnchors ??= new();
        Anchor.SpatialAnchors.Add(ManualSpatialAnchor);
        AnchorCreationHidden = true;
        CheckForChanges();
    }
    /// <summary>
    /// The placeholder is simply left unused; the next request replaces it with a fresh one.
    /// </summary>
    private void CancelAddManualAnchor()
    {
        AnchorCreationHidden = true;
        CheckForChanges();
    }
    /// <summary>
    /// Works on a List copy so FindIndex and RemoveAt are available, then assigns the new list
    /// back. Only the first matching id is removed, and an unknown id changes nothing.
    /// </summary>
    private void DeleteAnchor(string id)
    {
        if (Anchor?.SpatialAnchors is null)
            return;
        var list = Anchor.SpatialAnchors.ToList();
        var index = list.FindIndex((s) => s.SpatialAnchorId == id);
        if (index < 0)
            return;
        list.RemoveAt(index);
        Anchor.SpatialAnchors = list;
        CheckForChanges();
    }
    SyncRequestResponse HttpErrorResult { get; set; }
    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;

    }

    /// <summary>
    /// On failure the delete popup is closed first, so the HTTP error shows on its own; on success
    /// the page leaves for the anchor list.
    /// </summary>
    public async void SendToGarbage()
    {
        if (Anchor is null)
            return;
        var result = await DataHandler.GarbageCosmosEntity(Anchor);

        if (!result.IsSuccess())
        {
            HideDeletePopup();
            HttpErrorResult = result;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        else
            Navigation.NavigateTo("anchors");
    }

    ImageError ImageError { get; set; }
    private SpatialAnchor ManualSpatialAnchor { get; set; }

    #endregion

    #region Language
    private Language Language { get; set; }
    #endregion
    #region Overrides

    /// <summary>
    /// Re-renders through CheckForChanges, which also updates HasEdited for the new type.
    /// </summary>
    private void AnchorTypeChanged(AnchorType type)
    {
        if (Anchor is null)
            return;
        Anchor.Type = type;
        CheckForChanges();

    }

    /// <summary>
    /// The chosen language is passed back down to AnchorCard as its Language parameter on the next
    /// render.
    /// </summary>
    private void OnLanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }
    #endregion
    /// <summary>
    /// Drives SaveButtonEnabled on both edit bars and is recomputed only by CheckForChanges.
    /// </summary>
    private bool HasEdited { get; set; }

}
