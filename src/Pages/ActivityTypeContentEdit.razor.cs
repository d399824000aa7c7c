/*
 * Blazor page component, with a hand-built render tree, that lets an admin create a new
 * activity-type content or edit an existing one. On init it loads the additional contents. It then
 * either creates a fresh content or looks up the one whose id comes from the route, keeping a JSON
 * snapshot and editing a deep copy. Child cards report edits through CheckForChanges, which
 * compares the current JSON with the snapshot to enable the save button. Save and delete go
 * through the data handler: on failure they show the HTTP error popup, on success they navigate
 * away. The HTTP, image and delete popups are shown or hidden by boolean flags read on every
 * render.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text.Json;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Pages;

//Erweiterungsinhalt
[Route("/content/activityadd")]
[Route("/content/activityedit")]
[Route("/content/activityedit/{ContentId}")]
[Authorize]
public class ActivityContentEdit : ComponentBase, IEditPage
{
    /// error popup for failed grpc, http... saves
    public bool HttpErrorHidden { get; set; } = true;

    /// error popup for failed image upload ,...
    public bool ImageErrorHidden { get; set; } = true;

    /// triggers, when a new Content had to be created
    private bool _newActivityContent;
    /// <summary>
    /// JSON snapshot of the loaded content, used by CheckForChanges as the unedited baseline; for
    /// new content it is never set, so the comparison runs against the empty string.
    /// </summary>
    private string _originalContent = string.Empty;

    /// <summary>
    /// Set by ShowDeletePopup and HideDeletePopup and read on each render to show or hide the
    /// DeletePopup.
    /// </summary>
    public bool DeletePopupHidden { get; set; } = true;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

    [Parameter]
    public string? ContentId { get; set; }

    private ActivityTypeContent? Content { get; set; }

    /// <summary>
    /// Filled by HttpErrorOccurred, SaveAndReturn and SendToGarbage just before the HttpError popup
    /// is unhidden.
    /// </summary>
    private SyncRequestResponse HttpErrorResult { get; set; }

    private ImageError? ImageError { get; set; }

    /// <summary>
    /// Starts as the user's preferred language and is replaced when the content card reports a
    /// language change; it selects the localized name shown in the delete popup.
    /// </summary>
    private Language Language { get; set; }

    /// <summary>
    /// Sequence numbers are fixed constants so Blazor's diffing can match frames across renders;
    /// RenderEditor uses 9 to 63, which is why the NotAuthorized branch continues at 64.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until OnInitializedAsync sets this flag for new content, the edit title is the one
        // shown.
        if (_newActivityContent)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.ActivityTypeAdd)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PageTitle>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, GeneralLocalization.ActivityTypeEdit)));
            builder.CloseComponent();
        }

        // Users passing the Admin policy get the editor from RenderEditor, all others get
        // NotAuthorizedView.
        builder.OpenComponent<AuthorizeView>(6);
        builder.AddAttribute(7, "Policy", "Admin");
        builder.AddAttribute(8, "Authorized", (RenderFragment<AuthenticationState>)RenderEditor);
        builder.AddAttribute(64, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<NotAuthorizedView>(65);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(66, "\n\n");

        // The popups sit outside the AuthorizeView, so an error set during init still appears.
        builder.OpenComponent<HttpError>(67);
        builder.AddAttribute(68, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(69, "HttpResponseMessage", HttpErrorResult);
        // Closing goes through OnCloseHttpError, which also runs any pending close action.
        builder.AddAttribute(70, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
        builder.AddMarkupContent(71, "\n\n");

        builder.OpenComponent<ImageUploadError>(72);
        builder.AddAttribute(73, "ErrorHidden", ImageErrorHidden);
        builder.AddAttribute(74, "ImageError", ImageError);
        // Closing only hides the popup; the last ImageError value stays assigned.
        builder.AddAttribute(75, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImageErrorHidden = true; }));
        builder.CloseComponent();
        builder.AddMarkupContent(76, "\n\n");

        builder.OpenComponent<DeletePopup>(77);
        builder.AddAttribute(78, "Hidden", DeletePopupHidden);
        builder.AddAttribute(79, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
        builder.AddAttribute(80, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
        // Yields null while Content is not loaded.
        builder.AddAttribute(81, "Name", Content?.NameLoc.Get(Language));
        builder.CloseComponent();
    }

    ///renders the editor for authorized users, or a loader while the content is missing
    private RenderFragment RenderEditor(AuthenticationState context) => builder =>
    {
        // Content is null while init is still running, when the user is not authenticated, or when
        // the id was not found, so the loader also stays in those cases.
        if (Content is null)
        {
            builder.OpenComponent<Loader>(63);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mainView");
        // Each AddEditBar call uses eight sequence numbers, here 11 to 18 and below 22 to 29,
        // hence the next values 19 and 30.
        AddEditBar<MobileEditTopBar>(builder, 11);
        builder.AddMarkupContent(19, "\n                ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "list-spacer viewVertical viewPage");
        AddEditBar<DesktopEditBar>(builder, 22);
        builder.AddMarkupContent(30, "\n                    ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "cardView");
        builder.OpenComponent<ActivityContentCard>(33);
        builder.AddAttribute(34, "Content", Content);
        builder.AddAttribute(35, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
        builder.AddAttribute(36, "HttpErrorOccurred", new Action<UrlRequestResponse, Action?>(HttpErrorOccurred));
        builder.AddAttribute(37, "Language", Language);
        builder.AddAttribute(38, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
        builder.AddAttribute(39, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
        builder.AddAttribute(40, "Page", PageType.ContentEdit);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n                    ");

        builder.OpenComponent<EnumSelectionCard<ActivityContentType>>(42);
        builder.AddAttribute(43, "Header", GeneralLocalization.LinkedContentType);
        // Only Place and Event can be picked as the linked content type.
        builder.AddAttribute(44, "ValidModes", new[] { ActivityContentType.Place, ActivityContentType.Event });
        builder.AddAttribute(45, "Selected", Content.LinkedType);
        builder.AddAttribute(46, "SelectionChanged", new Action<ActivityContentType>(SelectionChanged));
        builder.AddAttribute(47, "Editable", true);
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\n                    ");

        // The developer section edits Content directly through IsActiveSettings and reports edits
        // back via CheckForChanges.
        builder.OpenComponent<AuthorizeView>(49);
        builder.AddAttribute(50, "Policy", "Admin");
        builder.AddAttribute(51, "Authorized", (RenderFragment<AuthenticationState>)(developer => developerBuilder =>
        {
            developerBuilder.OpenElement(52, "div");
            developerBuilder.AddAttribute(53, "class", "verticalGroup tinyGap");
            developerBuilder.OpenElement(54, "h1");
            developerBuilder.AddContent(55, GeneralLocalization.Developer);
            developerBuilder.CloseElement();
            developerBuilder.AddMarkupContent(56, "\n                                ");
            developerBuilder.OpenElement(57, "div");
            developerBuilder.AddAttribute(58, "class", "viewHorizontal");
            developerBuilder.OpenComponent<IsActiveSettings>(59);
            developerBuilder.AddAttribute(60, "Activatable", Content);
            developerBuilder.AddAttribute(61, "Editable", true);
            developerBuilder.AddAttribute(62, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
            developerBuilder.CloseComponent();
            developerBuilder.CloseElement();
            developerBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    };

    ///renders an edit bar with back, save and delete actions
    private void AddEditBar<TBar>(RenderTreeBuilder builder, int sequence) where TBar : IComponent
    {
        // Uses sequence through sequence + 7; callers must leave that range free.
        builder.OpenComponent<TBar>(sequence);
        builder.AddAttribute(sequence + 1, "IsProcessing", IsProcessing);
        // Save stays disabled until CheckForChanges finds the JSON differs from the snapshot.
        builder.AddAttribute(sequence + 2, "SaveButtonEnabled", HasEdited);
        // Delete is hidden for new content, which has nothing stored yet to remove.
        builder.AddAttribute(sequence + 3, "HideDeleteButton", _newActivityContent);
        builder.AddAttribute(sequence + 4, "Back", EventCallback.Factory.Create(this, Back));
        builder.AddAttribute(sequence + 5, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
        builder.AddAttribute(sequence + 6, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
        builder.AddAttribute(sequence + 7, "ForceDelete", true);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without authentication nothing is loaded and Content stays null.
        if (!await DataHandler.IsUserAuthenticated())
            return;

        Language = await DataHandler.GetPrefferedLanguage();
        // Additional contents are loaded before the lookup by id below.
        await DataHandler.Load(CosmosEntityType.AdditionalContents);

        if (string.IsNullOrEmpty(ContentId))
        {
            Content = new ActivityTypeContent();
            DataHandler.RegisterCreator(Content);
            _newActivityContent = true;
            return;
        }

        var content = await DataHandler.GetAdditionalContentById(ContentId) as ActivityTypeContent;
        if (content == null)
        {
            // A missing or non-activity id shows the error popup with a NotFound status and leaves
            // Content null.
            HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound,
                GeneralLocalization.IdNotFoundError), null);
            return;
        }

        // The snapshot comes from the fetched object while edits go to the copy returned by
        // DeepCopy.
        _originalContent = content.ToJson();
        Content = content.DeepCopy();
    }

    ///manages navigation back to the previous page
    public void Back()
    {
        // New content has no view page yet, so navigation falls back to the content list.
        if (_newActivityContent || Content is null)
        {
            Navigation.NavigateTo("content", false);
            return;
        }

        Navigation.NavigateTo("content/activityview/" + Content.Id, false);
    }

    ///if changes have been made: make these changes on the server and navigate back
    public async void SaveAndReturn()
    {
        if (Content == null)
            return;

        IsProcessing = true;
        // Before syncing, the plain Name is filled from the localized name under the first key
        // that NameLoc enumerates.
        Content.Name = Content.NameLoc.Get(Content.NameLoc.Keys.FirstOrDefault());
        // Renders now so both edit bars show the processing state during the await below.
        StateHasChanged();

        // The second argument tells the handler whether this content is being created rather than
        // updated.
        var result = await DataHandler.SyncCosmosEntity(Content.DeepCopy(), _newActivityContent);

        if (!result.IsSuccess())
        {
            HttpErrorResult = result;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        // After a successful first save the content counts as existing, so Back goes to
        // content/activityview/ followed by its Id instead of the list.
        _newActivityContent = false;
        IsProcessing = false;

        StateHasChanged();

        Back();
    }

    private bool IsProcessing { get; set; }
    /// <summary>
    /// Callback from the content card when an image upload fails.
    /// </summary>
    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        // Stores the close action to run when the popup is dismissed; a later error replaces it.
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }

    private void OnCloseHttpError()
    {
        // Invoked and then cleared so each action runs at most once.
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    private void OnLanguageChanged(Language language)
    {
        Language = language;

        StateHasChanged();
    }

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }

    ///enables/disables the save and discard buttons, if anything has changed
    public void CheckForChanges()
    {
        if (Content == null)
            return;

        // Example: edit a field and then undo it, and the JSON matches the snapshot again, so
        // HasEdited turns false and Save disables.
        var current = Content.ToJson();
        HasEdited = _originalContent != current;

        StateHasChanged();
    }

    ///Moves the content to the garbage, triggered by the popup's delete button
    public async void SendToGarbage()
    {
        if (Content == null)
            return;

        // Nothing happens locally until the handler answers; the delete popup stays open
        // meanwhile.
        var result = await DataHandler.GarbageCosmosEntity(Content);

        if (!result.IsSuccess())
        {
            // The delete popup is hidden first so it does not stay open beside the error popup.
            HideDeletePopup();
            HttpErrorResult = result;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }

        Navigation.NavigateTo("content", false);
    }

    public bool HasEdited { get; set; }

    #region EnumSection

    private void SelectionChanged(ActivityContentType linkedType)
    {
        if (Content is null)
            return;

        Content.LinkedType = linkedType;
        // Rechecks so the save button reflects the new linked type.
        CheckForChanges();
    }

    #endregion EnumSection
}
