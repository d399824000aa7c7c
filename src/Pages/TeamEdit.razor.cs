/*
 * Renders and runs the team add/edit page: it loads or creates a TeamData, edits it through
 * hand-built form markup, and saves it through DataBaseHandler. OnInitializedAsync picks the
 * record: a blank one when no TeamId is given, or a copy of the stored team with a JSON snapshot
 * of its original state. Every edit handler ends in CheckForChanges, which compares the current
 * JSON with that snapshot and sets HasEdited, and HasEdited enables the save buttons.
 * SaveAndReturn checks the required fields, syncs a copy of the team and then calls Back to
 * navigate away. Errors are shown through HttpErrorResult and HttpErrorHidden, which feed the
 * HttpError component.
 */
using SolbeVan.Client.Handlers;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Authentication.WebAssembly.Msal.Models;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Culture_Models.Models;
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;
using Culture_Models.Interfaces;
using static Culture_Models.Models.ImageUrls;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/teams/add")]
[Route("/teams/add/{TeamId}")]
[Route("/teams/edit")]
[Route("/teams/edit/{TeamId}")]
public partial class TeamEdit : ComponentBase
{
    /// <summary>
    /// Route value; when null or empty (and TeamData was not supplied), OnInitializedAsync creates
    /// a new team.
    /// </summary>
    [Parameter]
    public string? TeamId { get; set; }
    /// <summary>
    /// When a caller supplies this parameter, OnInitializedAsync skips the lookup by id and takes
    /// no JSON snapshot, so _initialTeamData keeps its empty default.
    /// </summary>
    [Parameter]
    public TeamData? TeamData { get; set; }

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff one render against the next.
    /// Each loop pass over the logos reuses the same numbers 70 to 106, and the renderer tells the
    /// repeated entries apart by their position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mainView");

        // The mobile bar and the desktop bar get the same state and the same callbacks, so either
        // one can save, go back or delete.
        builder.OpenComponent<MobileEditTopBar>(2);
        builder.AddAttribute(3, "IsProcessing", IsProcessing);
        builder.AddAttribute(4, "SaveButtonEnabled", HasEdited);
        builder.AddAttribute(5, "HideDeleteButton", _newTeam);
        builder.AddAttribute(6, "Back", EventCallback.Factory.Create(this, Back));
        builder.AddAttribute(7, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
        builder.AddAttribute(8, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "list-spacer viewVertical viewPage");

        builder.OpenComponent<DesktopEditBar>(12);
        builder.AddAttribute(13, "IsProcessing", IsProcessing);
        builder.AddAttribute(14, "SaveButtonEnabled", HasEdited);
        builder.AddAttribute(15, "HideDeleteButton", _newTeam);
        builder.AddAttribute(16, "Back", EventCallback.Factory.Create(this, Back));
        builder.AddAttribute(17, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
        builder.AddAttribute(18, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
        builder.CloseComponent();

        // TeamData stays null when the user is not signed in or when the id lookup found nothing.
        // In that case only the bars, the error panel and the delete popup are rendered.
        if (TeamData != null)
        {
            // Team details
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "cardView");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "horizontalCardViewLayout mediumPadding");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "verticalGroup smallGap grow");

            builder.OpenElement(25, "h3");
            builder.AddAttribute(26, "class", "fullWidth");
            builder.AddContent(27, GeneralLocalization.Team);
            builder.CloseElement();

            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "class", "lineInput");
            builder.AddAttribute(31, "type", "text");
            builder.AddAttribute(32, "placeholder", GeneralLocalization.Name);
            builder.AddAttribute(33, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
            // Together, value, the onchange binder and SetUpdatesAttributeName do the work of
            // @bind. The binder writes the edit into TeamData, and the onblur handler then
            // recomputes HasEdited.
            builder.AddAttribute(34, "value", BindConverter.FormatValue(TeamData.Name));
            builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => TeamData!.Name = value, TeamData.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "class", "lineInput");
            builder.AddAttribute(39, "type", "text");
            builder.AddAttribute(40, "placeholder", GeneralLocalization.LinkUrl);
            builder.AddAttribute(41, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(42, "value", BindConverter.FormatValue(LinkUrl));
            // A null from the binder is turned into an empty string before it reaches the LinkUrl
            // wrapper.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, value => LinkUrl = value ?? string.Empty, LinkUrl));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "class", "lineInput");
            builder.AddAttribute(47, "type", "text");
            builder.AddAttribute(48, "placeholder", GeneralLocalization.LogoUrl);
            builder.AddAttribute(49, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
            builder.AddAttribute(50, "value", BindConverter.FormatValue(LogoUrl));
            builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, value => LogoUrl = value ?? string.Empty, LogoUrl));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Supporting logos
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "cardView");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "horizontalCardViewLayout  verticalGroup");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "horizontalGroup smallGap grow fullWidth mediumPadding");
            builder.OpenElement(59, "h4");
            builder.AddContent(60, GeneralLocalization.SupportingLogos);
            builder.CloseElement();
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "button primary icon ti ti-plus");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSupportedUrl));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "subList");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "horizontalGroup smallGap mediumPadding");

            // Each entry in SupportedLogoUrls becomes one image tile with a name input. The plus
            // button adds an entry and the trash icon removes one, and both changes re-render this
            // loop.
            for (var i = 0; i < TeamData.SupportedLogoUrls.Count; i++)
            {
                // The lambdas below run later, after the loop has finished. Copying i into index
                // gives each one its own slot; capturing i itself would leave every handler seeing
                // the final count.
                var index = i;
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "verticalGroup smallGap grow");

                builder.OpenComponent<ImageDisplayDiv>(72);
                builder.AddAttribute(73, "Type", ImageType.Logo);
                builder.AddAttribute(74, "ImageUrl", TeamData.SupportedLogoUrls[index].LogoUrl);
                builder.AddAttribute(75, "Class", "soundCardSmallAuto imageBorder");
                builder.AddAttribute(76, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(77, "div");
                    content.AddAttribute(78, "class", "placeCenter");

                    content.OpenComponent<InputFile>(79);
                    content.AddAttribute(80, "class", "");
                    content.AddAttribute(81, "accept", "image/png,image/jpeg");
                    content.AddAttribute(82, "name", "portraitUpload");
                    // The id is numbered per slot so that the label rendered below, whose for
                    // attribute uses the same index, opens the right hidden file input.
                    content.AddAttribute(83, "id", "portraitUpload" + index);
                    content.AddAttribute(84, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, file => UploadSupportedImage(file, index)));
                    content.AddAttribute(85, "hidden", true);
                    content.CloseComponent();

                    content.OpenComponent<Processing>(87);
                    // IsProcessingImg is one flag for the whole page, so while it is set every
                    // logo slot shows the processing state, not just the slot being uploaded.
                    content.AddAttribute(88, "IsProcessing", IsProcessingImg);
                    content.AddAttribute(89, "ChildContent", (RenderFragment)(inner =>
                        inner.AddMarkupContent(90, $"<label class=\"button primary icon ti ti-upload\" for=\"portraitUpload{index}\"></label>")));
                    content.CloseComponent();

                    content.CloseElement();

                    content.OpenElement(92, "div");
                    content.AddAttribute(93, "class", "placeTopLeft");
                    // The overlay ignores pointer events so clicks pass through to the image, and
                    // only the trash icon turns them back on.
                    content.AddAttribute(94, "style", "pointer-events: none");
                    content.OpenElement(95, "div");
                    content.AddAttribute(96, "class", "ti ti-button-small ti-trash");
                    content.AddAttribute(97, "style", "pointer-events: auto");
                    // Removing an entry shifts all later entries down by one. The next render
                    // rebuilds every handler with the new indices, so for three logos, removing
                    // index 1 makes the old index 2 become index 1.
                    content.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSupportedUrlAt(index)));
                    content.CloseElement();
                    content.CloseElement();
                }));
                builder.CloseComponent();

                builder.OpenElement(100, "input");
                builder.AddAttribute(101, "class", "lineInput shrink soundCardSmallAuto");
                builder.AddAttribute(102, "type", "text");
                builder.AddAttribute(103, "placeholder", GeneralLocalization.AssociatedName);
                builder.AddAttribute(104, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CheckForChanges));
                builder.AddAttribute(105, "value", BindConverter.FormatValue(TeamData.SupportedLogoUrls[index].CompanyName));
                builder.AddAttribute(106, "onchange", EventCallback.Factory.CreateBinder(this, value => TeamData!.SupportedLogoUrls[index].CompanyName = value, TeamData.SupportedLogoUrls[index].CompanyName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Address
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "cardView");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "horizontalCardViewLayout");
            builder.OpenComponent<AddressDiv>(112);
            builder.AddAttribute(113, "Address", TeamData.Address);
            builder.AddAttribute(114, "Editable", true);
            // A plain Action delegate is passed rather than an EventCallback, so AddressUpdated
            // has to request its own re-render, which it does through CheckForChanges.
            builder.AddAttribute(115, "AddressUpdated", new Action<Address>(AddressUpdated));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<HttpError>(120);
        builder.AddAttribute(121, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(122, "HttpResponseMessage", HttpErrorResult);
        // Because the callback is bound to this component, the page re-renders after the panel is
        // hidden.
        builder.AddAttribute(123, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HttpErrorHidden = true; }));
        builder.CloseComponent();

        builder.OpenComponent<DeletePopup>(124);
        builder.AddAttribute(125, "Hidden", DeletePopupHidden);
        builder.AddAttribute(126, "CloseCallback", EventCallback.Factory.Create(this, () => { DeletePopupHidden = true; }));
        builder.AddAttribute(127, "Delete", EventCallback.Factory.Create(this, DeleteTeam));
        // The null-conditional is needed because the popup is rendered even when TeamData is null.
        builder.AddAttribute(128, "Name", TeamData?.Name);
        builder.CloseComponent();
    }
    #endregion Layout

    #region Setup
    /// <summary>
    /// The order matters: an unauthenticated user returns before any loading, and the team
    /// collection is loaded before GetTeamById is called.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
            return;
        await DataHandler.Load(CosmosEntityType.Team);

        if (TeamData == null)
        {
            if(string.IsNullOrEmpty(TeamId))
            {
                TeamData = new TeamData();
                _newTeam = true;
            }
            else
            {
                // If no team matches the id, TeamData stays null and the form is not rendered.
                var result = await DataHandler.GetTeamById(TeamId);
                if (result != null)
                {
                    // This JSON snapshot is the baseline that CheckForChanges compares against.
                    // The editor works on the DeepCopy result and leaves the returned object
                    // itself untouched.
                    _initialTeamData = result!.ToJson()!;
                    TeamData = result.DeepCopy()!;
                }
            }
        }
    }
    #endregion Setup

    #region Private Vars
    /// <summary>
    /// The LogoUrl and LinkUrl wrappers give the form a string that is never null. The getter
    /// returns an empty string while TeamData is null, and the setter does nothing in that case.
    /// </summary>
    private string LogoUrl
    {
        get => TeamData?.LogoUrl ?? string.Empty;
        set
        {
            if (TeamData != null)
                TeamData.LogoUrl = value;
        }
    }
    public string LinkUrl
    {
        get => TeamData?.LinkUrl ?? string.Empty;
        set
        {
            if (TeamData != null)
                TeamData.LinkUrl = value;
        }
    }

    /// <summary>
    /// Set when a blank team is created, and cleared after a successful save. It hides the delete
    /// buttons, is passed to SyncCosmosEntity, and decides where Back navigates.
    /// </summary>
    private bool _newTeam;
    private string _initialTeamData = string.Empty;
    #endregion Private Vars
    #region Edit Functionality
    /// <summary>
    /// The check compares serialized JSON strings, so an edit that is later reverted to the
    /// original text clears HasEdited again.
    /// </summary>
    private void CheckForChanges()
    {
        var current = TeamData!.ToJson();
        HasEdited = _initialTeamData != current!;
        this.StateHasChanged();
    }
    public bool IsProcessing { get; set; } = false;
    public bool HasEdited { get; set; }
    private void Back()
    {
        // A new or missing team has no view page, so navigation goes to the admin team list for
        // admins and to the account page for everyone else.
        if(_newTeam || TeamData == null)
        {
            if(DataHandler.IsAdmin)
                Navigation.NavigateTo("admin/teams", false, false);
            else
                Navigation.NavigateTo("account", false, false);
        }
        else
            Navigation.NavigateTo("teams/view/" + TeamData.Id, false, false);
    }

    /// <summary>
    /// The method is wired up as a plain Action, so the EventCallback does not await it. It sets
    /// its own state and calls StateHasChanged at each exit.
    /// </summary>
    private async void SaveAndReturn()
    {
        if (TeamData == null)
            return;
        // An address is created if there is none, so the required-field checks below can read its
        // properties without a null check.
        TeamData.Address ??= new Address();

        if (string.IsNullOrWhiteSpace(TeamData.Name) ||
            string.IsNullOrWhiteSpace(TeamData.Address.AddressLine1) ||
            string.IsNullOrWhiteSpace(TeamData.Address.PostalZipCode) ||
            string.IsNullOrWhiteSpace(TeamData.Address.City) ||
            string.IsNullOrWhiteSpace(TeamData.Address.Country))
        {
            HttpErrorResult = new SyncRequestResponse(false, HttpStatusCode.PreconditionFailed, null);
            HttpErrorHidden = false;
            IsProcessing = false;
            this.StateHasChanged();
            return;
        }

        IsProcessing = true;

        // A copy is synced, so the object being edited is not the one handed to the data handler.
        var result = await DataHandler.SyncCosmosEntity(TeamData.DeepCopy()!, _newTeam);
        if (!result.IsSuccess())
        {
            HttpErrorResult = result;
            HttpErrorHidden = false;
            IsProcessing = false;
            this.StateHasChanged();
        }
        else
        {
            // _newTeam is cleared before Back is called, so after a successful first save Back
            // takes the "teams/view/" branch instead of going to the list or account page.
            _newTeam = false;
            IsProcessing = false;
            this.StateHasChanged();
            Back();
        }
    }
    #endregion Edit Functionality
    #region Processing
    public bool HttpErrorHidden { get; set; } = true;
    public SyncRequestResponse? HttpErrorResult { get; set; }
    #endregion Processing
    #region Supported Logo Urls
    /// <summary>
    /// The index comes from the loop copy captured at render time. After removal, CheckForChanges
    /// refreshes the page so the indices are rebuilt.
    /// </summary>
    private void RemoveSupportedUrlAt(int index)
    {
        TeamData?.SupportedLogoUrls.RemoveAt(index);
        CheckForChanges();
    }
    private void AddSupportedUrl()
    {
        // Appends an empty entry; the new tile renders with an empty image URL and an empty
        // associated name.
        TeamData?.SupportedLogoUrls.Add(new SupportedLogoUrls());
        CheckForChanges();
    }

    public bool IsProcessingImg { get; set; }
    #endregion Supported Logo Urls
    /// <summary>
    /// The AddressDiv's object replaces the whole address, and the change check then runs at once,
    /// since this path has no blur event.
    /// </summary>
    private void AddressUpdated(Address address)
    {
        if (TeamData == null)
            return;
        TeamData.Address = address;
        CheckForChanges();
    }

    #region Injects
    /// <summary>
    /// These are injected before OnInitializedAsync runs; the null! initializers only keep the
    /// nullable checks quiet until then.
    /// </summary>
    [Inject]
    NavigationManager Navigation { get; set; } = null!;
    [Inject]
    DataBaseHandler DataHandler { get; set; } = null!;
    #endregion Injects
}
