/*
 * Blazor page that lets a user under the "Admin" policy create or edit one AdditionalContent item.
 * The user edits a deep copy of the stored item. On load, the original is kept as a JSON snapshot
 * so the page can tell whether anything has changed. Edits come from the card and the active-state
 * controls, which call CheckForChanges. That call enables Save, which sends the item through
 * DataHandler and then navigates away. Delete goes through a confirmation popup. Failed requests
 * from save, delete or loading show in a shared HTTP error popup.
 */
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Culture_Models.Models;
using System.Net;
using System.Text.Json;
using SolbeVan.Client.Localization;

namespace SolbeVan.Client.Pages;

/// <summary>
/// Both routes without an id leave ContentId empty, so /content/headeradd and /content/headeredit
/// open a blank new item; only the route with an id loads an existing one.
/// </summary>
[Authorize]
[Route("/content/headeradd")]
[Route("/content/headeredit")]
[Route("/content/headeredit/{ContentId}")]
public class HeaderEdit: ComponentBase, IEditPage
{
    /// <summary>
    /// Set only when no ContentId is given. It hides the delete buttons, picks the target in Back
    /// and tells SyncCosmosEntity to create rather than update.
    /// </summary>
    private bool _newContent;
    [Parameter] 
    public string? ContentId { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private DataBaseHandler DataHandler { get; set; } = null!;
    private AdditionalContent? Content { get; set; }
    //Handlers
    public bool HttpErrorHidden { get; set; } = true;
    private SyncRequestResponse HttpErrorResult { get; set; } = null!;
    public bool ImageErrorHidden { get; set; } = true;
    private Language Language { get; set; }
    /// <summary>
    /// Stays empty for new content, so the first CheckForChanges always finds a difference and
    /// enables Save.
    /// </summary>
    private string _originalContent = string.Empty;

    /// <summary>
    /// Sequence numbers are literals so the Blazor diff can match each frame across renders;
    /// renumbering or computing them would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GeneralLocalization.HeaderEdit)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<AuthorizeView>(4);
        builder.AddAttribute(5, "Policy", "Admin");
        builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => editor =>
        {
            // Content is null until OnInitializedAsync finishes. It stays null if the user is not
            // authenticated or the id is not found, so the loader keeps showing in those cases.
            if (Content is null)
            {
                editor.OpenComponent<Loader>(52);
                editor.CloseComponent();
                return;
            }

            editor.OpenElement(7, "div");
            editor.AddAttribute(8, "class", "mainView");

            // The mobile and desktop bars get identical state and callbacks, so any change to one
            // must be mirrored in the other.
            editor.OpenComponent<MobileEditTopBar>(9);
            editor.AddAttribute(10, "IsProcessing", IsProcessing);
            // Save is enabled only after CheckForChanges has found the JSON to differ from the
            // snapshot.
            editor.AddAttribute(11, "SaveButtonEnabled", HasEdited);
            editor.AddAttribute(12, "HideDeleteButton", _newContent);
            editor.AddAttribute(13, "Back", EventCallback.Factory.Create(this, Back));
            editor.AddAttribute(14, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            editor.AddAttribute(15, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            editor.AddAttribute(16, "ForceDelete", true);
            editor.CloseComponent();
            editor.AddMarkupContent(17, "\n                ");

            editor.OpenElement(18, "div");
            editor.AddAttribute(19, "class", "list-spacer viewVertical");

            editor.OpenComponent<DesktopEditBar>(20);
            editor.AddAttribute(21, "IsProcessing", IsProcessing);
            editor.AddAttribute(22, "SaveButtonEnabled", HasEdited);
            editor.AddAttribute(23, "HideDeleteButton", _newContent);
            editor.AddAttribute(24, "Back", EventCallback.Factory.Create(this, Back));
            editor.AddAttribute(25, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
            editor.AddAttribute(26, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
            editor.AddAttribute(27, "ForceDelete", true);
            editor.CloseComponent();
            editor.AddMarkupContent(28, "\n                    ");

            editor.OpenElement(29, "div");
            editor.AddAttribute(30, "class", "cardView");
            editor.OpenComponent<ContentCard>(31);
            // The card edits this Content instance in place and reports each change through
            // ChangeCallback.
            editor.AddAttribute(32, "Content", Content);
            editor.AddAttribute(33, "Language", Language);
            editor.AddAttribute(34, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
            editor.AddAttribute(35, "LanguageChanged", (Action<Language>)OnLanguageChanged);
            editor.AddAttribute(36, "Page", PageType.ContentEdit);
            editor.CloseComponent();
            editor.CloseElement();
            editor.AddMarkupContent(37, "\n                    ");

            editor.OpenComponent<AuthorizeView>(38);
            editor.AddAttribute(39, "Policy", "Admin");
            editor.AddAttribute(40, "Authorized", (RenderFragment<AuthenticationState>)(developer => developerSection =>
            {
                developerSection.OpenElement(41, "div");
                developerSection.AddAttribute(42, "class", "verticalGroup tinyGap");
                developerSection.OpenElement(43, "h1");
                developerSection.AddContent(44, GeneralLocalization.Developer);
                developerSection.CloseElement();
                developerSection.AddMarkupContent(45, "\n                                ");
                developerSection.OpenElement(46, "div");
                developerSection.AddAttribute(47, "class", "viewHorizontal");
                developerSection.OpenComponent<IsActiveSettings>(48);
                // The active-state control also mutates Content directly, so it shares the same
                // change check.
                developerSection.AddAttribute(49, "Activatable", Content);
                developerSection.AddAttribute(50, "Editable", true);
                developerSection.AddAttribute(51, "CheckForChanges", EventCallback.Factory.Create(this, CheckForChanges));
                developerSection.CloseComponent();
                developerSection.CloseElement();
                developerSection.CloseElement();
            }));
            editor.CloseComponent();

            editor.CloseElement();
            editor.CloseElement();
        }));
        builder.AddAttribute(53, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
        {
            notAuthorized.OpenComponent<NotAuthorizedView>(54);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(55, "\n\n");

        // The error and delete popups sit outside the AuthorizeView and are rendered for every
        // user; their Hidden flags keep them out of sight.
        builder.OpenComponent<HttpError>(56);
        builder.AddAttribute(57, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(58, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(59, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
        builder.AddMarkupContent(60, "\n\n");

        builder.OpenComponent<DeletePopup>(61);
        builder.AddAttribute(62, "Hidden", DeletePopupHidden);
        builder.AddAttribute(63, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
        builder.AddAttribute(64, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
        // This is null while Content has not loaded.
        builder.AddAttribute(65, "Name", Content?.NameLoc.Get(Language));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without authentication nothing loads and Content stays null.
        if (!await DataHandler.IsUserAuthenticated()) return;
        // Experiences, sounds and outings too: deleting a header takes it out of the ones that list it.
        await DataHandler.Load(CosmosEntityType.AdditionalContent, CosmosEntityType.Experience, CosmosEntityType.Sound,
            CosmosEntityType.Outing);
        if (string.IsNullOrEmpty(ContentId))
        {
            Content = new AdditionalContent();
            DataHandler.RegisterCreator(Content);
            _newContent = true;
        }
        else
        {
            var content = await DataHandler.GetAdditionalContentById(ContentId);
            if (content is not null)
            {
                // The snapshot is taken from the loaded object and editing happens on a DeepCopy,
                // so the object returned by GetAdditionalContentById is not the instance the page
                // edits.
                _originalContent = content.ToJson();
                Content = content.DeepCopy();
            }
            else
            {
                // No onClose action is passed, so closing this error only hides the popup and
                // leaves the page on the loader.
                HttpErrorOccurred(
                    new SyncRequestResponse(false, HttpStatusCode.NotFound , GeneralLocalization.IdNotFoundError));
            }
        }
    }

    public void Back()
    {
        // A new item has no view page yet, so Back returns to the content list.
        if (_newContent || Content is null)
        {
            Navigation.NavigateTo("content", false, false);
        }
        else
        {
            Navigation.NavigateTo("content/headerview/" + Content.Id, false, false);
        }
    }

    public async void SaveAndReturn()
    {
        if(Content is null) return;
        IsProcessing = true;
        // The plain Name is taken from whichever language key NameLoc enumerates first, so it
        // follows that collection's order, not the language currently shown.
        Content.Name = Content.NameLoc.Get(Content.NameLoc.Keys.FirstOrDefault());
        // Re-rendering before the await lets the bars show the processing state while the request
        // runs.
        StateHasChanged();
        
        // The request gets a DeepCopy rather than Content itself.
        var result = await DataHandler.SyncCosmosEntity(Content.DeepCopy(), _newContent);
        
        // On failure the page stays open with the edits intact and IsProcessing cleared, so the
        // user can retry.
        if(!result.IsSuccess())
        {
            HttpErrorResult = result;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        // Clearing the flag before Back makes navigation take the view-page branch with Content.Id
        // instead of the list.
        _newContent = false;
        IsProcessing = false;
        StateHasChanged();
        Back();
    }

    private bool IsProcessing { get; set; }


    /// <summary>
    /// The optional onClose action is stored and run once when the user dismisses the error.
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
    /// Runs the stored action and then clears it, so it cannot fire again for a later error. No
    /// StateHasChanged is needed because the EventCallback re-renders the component.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    /// <summary>
    /// This arrives as a plain Action rather than an EventCallback, so the re-render has to be
    /// requested here.
    /// </summary>
    private void OnLanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }
    public bool HasEdited { get; set; }
    //Delete Popup
    public bool DeletePopupHidden { get; set; } = true;
    
    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }
    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }
    /// <summary>
    /// Compares full JSON text with the snapshot. If an edit is undone so the JSON matches again,
    /// HasEdited becomes false and Save is disabled.
    /// </summary>
    public void CheckForChanges()
    {
        if(Content is null) return;
        var newContent = Content.ToJson();
        HasEdited = _originalContent != newContent;
        StateHasChanged();
    }
    /// <summary>
    /// Deletion uses the edited Content instance, not the snapshot.
    /// </summary>
    public async void SendToGarbage()
    {
        if(Content is null) return;
        
        var response = await DataHandler.GarbageCosmosEntity(Content);
        
        // On failure the delete popup is closed first so the error popup is visible. The page
        // stays open, and navigation to the list happens only on success.
        if (!response.IsSuccess())
        {
            HideDeletePopup();
            HttpErrorResult = response;
            HttpErrorHidden = false;
            StateHasChanged();    
        
            return;
        }
        
        Navigation.NavigateTo("content", false, false);
    }
}
