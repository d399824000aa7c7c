/*
 * Routed page component that lets an authorized user edit one moderated entity, submit it for
 * approval, return it to draft or discard it. OnInitializedAsync loads the record by route Id,
 * keeps a JSON snapshot and works on a DeepCopy in Moderated. BuildRenderTree then picks an edit
 * or view component for the wrapped entity's runtime type and wraps it with a status bar and a
 * message list. The approval dialog collects a start date and duration, prices the duration per
 * entity type and gates Submit on team membership and credits. Save, GarbageEntity and the dialog
 * all report failures through one shared HttpError component.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Pages;

[Route("/moderatededit/{Id}")]
[Authorize]
public partial class ModeratedEdit : ComponentBase
{

    /// <summary>
    /// Route value from /moderatededit/{Id}; an empty value skips the lookup and leads straight to
    /// the not-found error.
    /// </summary>
    [Parameter]
    public string Id { get; set; } = null!;

    private bool ShowApprovalDialog { get; set; } = false;
    /// <summary>
    /// When true, the date input is disabled and duration labels and keys use their "ADDITIONAL"
    /// localization variants.
    /// </summary>
    private bool ValidToBeUpdatedInPlace { get; set; } = false;
    public ModeratedEntity Moderated { get; set; } = null!;
    /// <summary>
    /// Set in OnInitializedAsync to whether the handler has an active team after loading teams;
    /// Submit also requires HasEnoughCredits.
    /// </summary>
    private bool IsAllowedToPublish { get; set; }
    /// <summary>
    /// Starts false and is only recomputed in UpdateDuration, so the dialog offers the disabled
    /// insufficient-credits button until a duration is picked.
    /// </summary>
    public bool HasEnoughCredits { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Moderated is not null)
        {
            var entity = Moderated.Entity;
            // Type checks are tried in order; a wrapped entity matching none of these five types
            // renders no content, only the error component below.
            if (entity is Experience experience)
            {
                AddEntityContent<ExperienceEdit, ExperienceView>(builder, "Experience", experience);
            }
            else if (entity is BusinessLocation business)
            {
                AddEntityContent<BusinessLocationEdit, BusinessLocationView>(builder, "Business", business);
            }
            else if (entity is Sound sound)
            {
                AddEntityContent<SoundEdit, SoundView>(builder, "Sound", sound);
            }
            else if (entity is Outing outing)
            {
                AddEntityContent<OutingEdit, OutingView>(builder, "Outing", outing);
            }
            else if (entity is Gathering gathering)
            {
                AddEntityContent<GatheringEdit, GatheringView>(builder, "Gathering", gathering);
            }

            if (ShowApprovalDialog)
            {
                AddApprovalDialog(builder);
            }
        }

        // Rendered on every pass, even while Moderated is null, so load errors can show;
        // visibility is driven by HttpErrorHidden rather than by omitting the component.
        builder.OpenComponent<HttpError>(100);
        builder.AddAttribute(101, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(102, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(103, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens TEdit for drafts and TView otherwise, and passes the entity under the parameter name
    /// given by the caller, such as "Sound".
    /// </summary>
    private void AddEntityContent<TEdit, TView>(RenderTreeBuilder builder, string entityParameter, ICosmosEntity entity)
        where TEdit : IComponent
        where TView : IComponent
    {
        var status = Moderated.Status;
        // Statuses ordered after Draft render nothing at all; only Draft and any status ordered
        // before it get a component.
        if (status > ModeratedEntity.ModeratedStatus.Draft)
        {
            return;
        }

        var isDraft = status == ModeratedEntity.ModeratedStatus.Draft;
        if (isDraft)
        {
            // Edit and view use different sequence numbers, so the renderer's diff treats a status
            // change as replacing the component rather than updating it.
            builder.OpenComponent<TEdit>(0);
        }
        else
        {
            builder.OpenComponent<TView>(1);
        }
        builder.AddAttribute(2, entityParameter, entity);
        builder.AddAttribute(3, "ModeratedId", Moderated.Id);
        // Save and discard callbacks are only wired for drafts, since the view component is opened
        // without them.
        if (isDraft)
        {
            builder.AddAttribute(4, "SaveEntity", EventCallback.Factory.Create(this, Save));
            builder.AddAttribute(5, "GarbageEntity", EventCallback.Factory.Create(this, GarbageEntity));
        }

        // The bar's single button opens the approval dialog for a draft and otherwise returns the
        // entity to draft.
        Action buttonAction = isDraft ? ShowSendForApprovalDialog : ReturnToDraft;
        builder.AddAttribute(6, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<ModeratedBar>(0);
            header.AddAttribute(1, "Status", status);
            header.AddAttribute(2, "ButtonClicked", EventCallback.Factory.Create(this, buttonAction));
            header.CloseComponent();
        }));
        builder.AddAttribute(7, "TailContent", (RenderFragment)(tail =>
        {
            tail.OpenComponent<ModeratedMessages>(0);
            tail.AddAttribute(1, "Entity", Moderated);
            // Message changes in the tail component are persisted through the same Save path,
            // which also navigates away on success.
            tail.AddAttribute(2, "CheckForChanges", EventCallback.Factory.Create(this, Save));
            tail.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the modal overlay; sequence numbers 10 to 46 stay clear of the entity content (0 to
    /// 7) and the error component (100 to 103).
    /// </summary>
    private void AddApprovalDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "overlay");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "cardPopup mediumPadding verticalGroup smallGap");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "horizontalGroup smallGap fullWidth");
        builder.OpenElement(16, "span");
        // TypeOfEntity is the full runtime type name and serves as the localization key, so each
        // entity type needs a matching resource entry.
        builder.AddContent(17, string.Format(GeneralLocalization.EntityStartDate, ObjectLocalization[TypeOfEntity]));
        builder.CloseElement();
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "date");
        builder.AddAttribute(20, "disabled", ValidToBeUpdatedInPlace);
        builder.AddAttribute(21, "value", BindConverter.FormatValue(Moderated.RequestedStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The binder parses the input's yyyy-MM-dd text with the invariant culture back into
        // RequestedStartDate; SetUpdatesAttributeName tells the renderer this handler updates
        // "value".
        builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => Moderated.RequestedStartDate = value, Moderated.RequestedStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "horizontalGroup smallGap");
        builder.OpenElement(25, "span");
        builder.AddContent(26, GeneralLocalization.MakeActiveFor);
        builder.CloseElement();
        builder.OpenComponent<EnumSelection<ModeratedEntity.ActiveDuration>>(27);
        builder.AddAttribute(28, "ValidModes", ValidDurations);
        // Every selection goes through UpdateDuration, which also recomputes Cost and
        // HasEnoughCredits.
        builder.AddAttribute(29, "SelectionChanged", new Action<ModeratedEntity.ActiveDuration>(UpdateDuration));
        if (ValidToBeUpdatedInPlace)
        {
            builder.AddAttribute(30, "LocalizationModifier", "ADDITIONAL");
        }
        builder.CloseComponent();
        builder.CloseElement();

        // Builds the enum localization key from the current duration, for example MONTH gives
        // "MONTH", or "MONTHADDITIONAL" when ValidToBeUpdatedInPlace is true.
        var durationKey = Moderated.Duration.ToString().ToUpper() + (ValidToBeUpdatedInPlace ? "ADDITIONAL" : string.Empty);
        builder.OpenElement(31, "span");
        builder.AddContent(32, string.Format(GeneralLocalization.CostBreakdown, Cost, ObjectLocalization[TypeOfEntity], EnumLocalization[durationKey]));
        builder.CloseElement();

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "horizontalGroupSpaceEvenly smallGap");
        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "button regular secondary");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ShowApprovalDialog = false; }));
        builder.AddContent(38, GeneralLocalization.Cancel);
        builder.CloseElement();
        // Both conditions are required; otherwise a disabled button labelled with the
        // insufficient-credits text takes the Submit button's place.
        if (IsAllowedToPublish && HasEnoughCredits)
        {
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "button regular primary");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendForApproval));
            builder.AddContent(42, GeneralLocalization.Submit);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "button regular");
            builder.AddAttribute(45, "disabled");
            builder.AddContent(46, GeneralLocalization.InsufficientCredits);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// When the user is not authenticated it returns early, leaving Moderated null, so only the
    /// hidden error component is rendered.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
        {
            return;
        }
        await DataHandler.Load(CosmosEntityType.Team);
        // Teams are loaded first because ActiveTeam is read here for IsAllowedToPublish and later
        // in UpdateDuration for the credit check.
        IsAllowedToPublish = DataHandler.ActiveTeam != null;

        ModeratedEntity? moderated = null;
        
        if (!string.IsNullOrEmpty(Id))
        {
            moderated = await DataHandler.GetModeratedEntityById(Id);
        }
        if (moderated is not null)
        {
            // The snapshot is taken before copying, so it reflects the record as loaded while all
            // edits go to the copy in Moderated.
            _initialModeratedEntity = moderated.ToJson();
            Moderated = moderated.DeepCopy();
            return;
        }

        // Reached for an empty Id or when the lookup returns null; the message is the localized
        // not-found text.
        HttpErrorOccurred(new SharedConstants.SyncRequestResponse(false, HttpStatusCode.NotFound,
            GeneralLocalization.IdNotFoundError));
    }

    private SharedConstants.SyncRequestResponse? HttpErrorResult { get; set; }

    /// <summary>
    /// Stores an optional action that runs once when the user closes the error, then shows the
    /// error and forces a render.
    /// </summary>
    private void HttpErrorOccurred(SharedConstants.SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }

    /// <summary>
    /// Runs the stored close action at most once by clearing it right after invoking it, then hides
    /// the error.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    /// <summary>
    /// Marks the entity Pending and stamps CreateDate in UTC before saving, so a successful save
    /// sends the new status and navigates back to the list.
    /// </summary>
    public async void SendForApproval()
    {
        if (Moderated is null)
        {
            return;
        }
        Moderated.Status = ModeratedEntity.ModeratedStatus.Pending;
        Moderated.CreateDate = DateTime.UtcNow;
        await Save();
    }

    public async void ReturnToDraft()
    {
        if (Moderated is null)
        {
            return;
        }
        Moderated.Status = ModeratedEntity.ModeratedStatus.Draft;
        await Save();
        StateHasChanged();
    }

    /// <summary>
    /// Syncs a DeepCopy of Moderated rather than the bound instance; on failure it shows the
    /// response in the error component and stays, on success it leaves for the moderated list.
    /// </summary>
    public async Task Save()
    {
        if (Moderated is null)
        {
            return;
        }
        var response = await DataHandler.SyncCosmosEntity(Moderated.DeepCopy(), false);
        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }
        Back();
    }

    private void Back()
    {
        Navigation.NavigateTo("moderated", forceLoad: false);
    }

    /// <summary>
    /// Sends a copy to the garbage endpoint; on failure the page stays with the error shown, on
    /// success it goes to the moderated list.
    /// </summary>
    private async Task GarbageEntity()
    {
        if (Moderated is null)
        {
            return;
        }

        var response = await DataHandler.GarbageCosmosEntity(Moderated.DeepCopy());
        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            StateHasChanged();
        }
        else
        {
            Navigation.NavigateTo("moderated", forceLoad: false);
        }
    }

    private void UpdateDuration(ModeratedEntity.ActiveDuration duration)
    {
        if (Moderated is null)
        {
            return;
        }
        Moderated.Duration = duration;
        Cost = CalculateCost(duration);
        // Worked example: a Sound for a MONTH costs 25, so a team with 30 credits qualifies while
        // one with exactly 25 does not; a zero cost always qualifies, even with no active team.
        if (Cost == 0 || DataHandler.ActiveTeam != null && DataHandler.ActiveTeam.Credits > Cost)
        {
            HasEnoughCredits = true;
        }
        else
        {
            HasEnoughCredits = false;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Prices a duration by entity type; FOREVER, Outing, BusinessLocation, any unlisted duration
    /// and a null Moderated all cost 0. For example, an Experience for a YEAR costs 3000.
    /// </summary>
    private int CalculateCost(ModeratedEntity.ActiveDuration duration)
    {
        if (Moderated is null)
        {
            return 0;
        }

        if (duration == ModeratedEntity.ActiveDuration.FOREVER)
        {
            return 0;
        }

        if (Moderated.Entity is Outing)
        {
            return 0;
        }

        if (Moderated.Entity is Gathering)
        {
            return duration switch
            {
                ModeratedEntity.ActiveDuration.WEEK => 15,
                ModeratedEntity.ActiveDuration.MONTH => 50,
                ModeratedEntity.ActiveDuration.YEAR => 150,
                _ => 0
            };
        }

        if (Moderated.Entity is Experience)
        {
            return duration switch
            {
                ModeratedEntity.ActiveDuration.WEEK => 300,
                ModeratedEntity.ActiveDuration.MONTH => 1000,
                ModeratedEntity.ActiveDuration.YEAR => 3000,
                _ => 0
            };
        }

        if (Moderated.Entity is Sound)
        {
            return duration switch
            {
                ModeratedEntity.ActiveDuration.WEEK => 8,
                ModeratedEntity.ActiveDuration.MONTH => 25,
                ModeratedEntity.ActiveDuration.YEAR => 75,
                _ => 0
            };
        }

        return 0;
    }

    private int Cost { get; set; }
    /// <summary>
    /// Falls back to "Unknown" when there is no entity; otherwise it yields the full type name,
    /// namespace included, used as the localization key.
    /// </summary>
    private string TypeOfEntity => Moderated?.Entity?.GetType().ToString() ?? "Unknown";

    [Inject]
    private IStringLocalizer<ObjectLocalization> ObjectLocalization { get; set; } = null!;

    [Inject]
    private IStringLocalizer<EnumLocalization> EnumLocalization { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;

    private bool HttpErrorHidden { get; set; } = true;

    private string _initialModeratedEntity = string.Empty;
    /// <summary>
    /// Every ActiveDuration value is offered to the dialog's selector.
    /// </summary>
    public ModeratedEntity.ActiveDuration[] ValidDurations { get; set; } = Enum.GetValues<ModeratedEntity.ActiveDuration>();
}
