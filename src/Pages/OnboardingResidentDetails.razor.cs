/*
 * Renders the second of three onboarding steps, where a signed-in resident edits the name,
 * description and thumbnail image of a gathering stored in their onboarding progress record, then
 * saves it. On initialization the component loads resident progress records through DataHandler.
 * It picks the record whose Id matches GatheringId, or the first record when no id is given, and
 * copies it into CurrentResidentProgress. The render tree, the localized name and description
 * properties, and the save and upload handlers all read and write that copy. Only a spinner is
 * rendered until the copy has Data. Saving sets Progress to 3, syncs the record and moves on to
 * the waitlist; failures go through HttpErrorOccurred, which shows the HttpError overlay and can
 * queue an action to run when it closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages;

/// <summary>
/// The page opens with or without a gathering id; without one, OnInitializedAsync falls back to the
/// first resident progress record it finds.
/// </summary>
[Authorize]
[Route("/onboarding/residents/details")]
[Route("/onboarding/residents/details/{GatheringId}")]
public class OnboardingResidentDetails : ComponentBase
{
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;
    /// <summary>
    /// Empty on the id-less route, which selects the fallback branch in OnInitializedAsync;
    /// otherwise it is compared with each record's Id.
    /// </summary>
    [Parameter]
    public string GatheringId { get; set; } = string.Empty;

    /// <summary>
    /// Selects which localized entry GatheringName and GatheringDescription read and write, so
    /// switching it shows and edits another language's text without touching the others.
    /// </summary>
    Language Language { get; set; }
    bool Processing { get; set; }

    /// <summary>
    /// Both overlays start hidden; only HttpErrorOccurred, ImageErrorOccurred and their close
    /// callbacks flip these flags.
    /// </summary>
    public bool ImageErrorHidden { get; set; } = true;
    ImageError ImageError { get; set; }
    public bool HttpErrorHidden { get; set; } = true;
    SyncRequestResponse HttpErrorResult { get; set; }

    /// <summary>
    /// The render tree is written by hand, so each sequence number is a fixed constant per call
    /// site; Blazor's diffing relies on this, so new elements need new unique literals in source
    /// order, never computed values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mainView fullHeight grow");
        builder.AddAttribute(2, "style", "z-index: 100; max-height: 100dvh");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "list-spacer viewPage fullHeight grow");
        builder.AddAttribute(5, "style", "padding-top: 16px");

        builder.OpenComponent<OnboardingHeader>(6);
        builder.AddAttribute(7, "Title", "Find Locations To Automatically Deliver Activity-Based Gatherings");
        builder.AddAttribute(8, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "verticalGroup justify-content-start smallGap");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "style", "max-width: 400px");
        builder.OpenComponent<ProgressionTracker>(14);
        // Marks this page as step two of three, which matches OnNext writing Progress = 3 on save.
        builder.AddAttribute(15, "Complete", 2);
        builder.AddAttribute(16, "Total", 3);
        builder.AddAttribute(17, "Size", ProgressionTrackerSize.Small);
        builder.CloseComponent();
        builder.CloseElement();
        // AddMarkupContent inserts this text as raw HTML, so the <b> tag renders as bold rather
        // than as literal text.
        builder.AddMarkupContent(19, "<p class=\"fullWidth\">\n                Add locations where your community can gather.\n                We’ll automatically generate gathering times for people to sign up to.\n                <b>Make sure the locations are publicly accessible at all hours.</b></p>");
        builder.CloseElement();
        builder.AddMarkupContent(20, "<div class=\"divider\"></div>");

        // The first render happens before OnInitializedAsync finishes, so the spinner shows until
        // a record is copied and its Data defaulted; it also stays up for an unauthenticated user,
        // because initialization returns early.
        if (CurrentResidentProgress?.Data == null)
        {
            builder.AddMarkupContent(21, "<div class=\"horizontalCenter spinnerDivMedium spinner\"></div>");
        }
        else
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "verticalGroup fullWidth smallGap shrink");
            builder.AddAttribute(24, "style", "height: 60dvh; overflow-y: auto");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "horizontalGroup mediumGap mediumPadding wrap grow fullWidth justify-content-around");

            builder.OpenComponent<ImageDisplayDiv>(27);
            builder.AddAttribute(28, "ImageUrls", CurrentResidentProgress.Data.ImageUrls);
            builder.AddAttribute(29, "Type", ImageUrls.ImageType.Thumbnail);
            builder.AddAttribute(30, "Class", "cardSmall");
            builder.AddAttribute(31, "Style", "height: 100%; border-radius: 12px;box-shadow: 13px 13px 25px var(--box-shadow);");
            // The file input is hidden and opened through the styled label below, whose for
            // attribute must match the input's id "image480Upload".
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(imageBuilder =>
            {
                imageBuilder.OpenElement(33, "div");
                imageBuilder.AddAttribute(34, "class", "placeCenter");
                imageBuilder.OpenComponent<InputFile>(35);
                imageBuilder.AddAttribute(36, "class", "");
                imageBuilder.AddAttribute(37, "accept", "image/png,image/jpeg");
                imageBuilder.AddAttribute(38, "name", "image480Upload");
                imageBuilder.AddAttribute(39, "id", "image480Upload");
                imageBuilder.AddAttribute(40, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadImage));
                imageBuilder.AddAttribute(41, "hidden", true);
                imageBuilder.CloseComponent();

                imageBuilder.OpenComponent<Shared.Processing>(43);
                // IsProcessingImg is true while UploadImage awaits the upload, letting the
                // Processing wrapper show its busy state in place of the label.
                imageBuilder.AddAttribute(44, "IsProcessing", IsProcessingImg);
                imageBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.OpenElement(46, "label");
                    labelBuilder.AddAttribute(47, "class", "button regular primary");
                    labelBuilder.AddAttribute(48, "for", "image480Upload");
                    labelBuilder.AddContent(49, GeneralLocalization.UploadImage);
                    labelBuilder.CloseElement();
                }));
                imageBuilder.CloseComponent();
                imageBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", " verticalGroup mediumPadding smallGap grow fullHeight");
            builder.AddAttribute(53, "style", "max-width: 60ch;");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "fullWidth smallGap horizontalGroup");
            builder.OpenElement(56, "input");
            builder.AddAttribute(57, "class", "inputTitleName");
            builder.AddAttribute(58, "placeholder", GeneralLocalization.Name);
            builder.AddAttribute(59, "value", BindConverter.FormatValue(GatheringName));
            // CreateBinder together with SetUpdatesAttributeName reproduces @bind: the change
            // event writes through the GatheringName setter into NameLoc for the current Language.
            builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, value => GatheringName = value, GatheringName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenComponent<LangSelection>(62);
            builder.AddAttribute(63, "Selected", Language);
            // A plain Action, unlike an EventCallback, does not rerender this component, so
            // ChangeEditingLanguage calls StateHasChanged itself.
            builder.AddAttribute(64, "SelectionChanged", (Action<Language>)ChangeEditingLanguage);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(66, "textarea");
            builder.AddAttribute(67, "class", "descInput");
            builder.AddAttribute(68, "placeholder", GeneralLocalization.Description);
            builder.AddAttribute(69, "value", BindConverter.FormatValue(GatheringDescription));
            builder.AddAttribute(70, "onchange", EventCallback.Factory.CreateBinder(this, value => GatheringDescription = value, GatheringDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "horizontalGroup fullWidth smallGap justify-content-end");
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "button regular secondary");
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            builder.AddContent(77, GeneralLocalization.Cancel);
            builder.CloseElement();

            builder.OpenComponent<ProcessingButton>(79);
            builder.AddAttribute(80, "ButtonSize", ButtonSize.Normal);
            builder.AddAttribute(81, "ButtonType", ButtonType.Primary);
            // Evaluated on every render, so Save becomes enabled after the name input's change
            // event stores a non-blank name.
            builder.AddAttribute(82, "IsEnabled", ContinueEnabled());
            builder.AddAttribute(83, "ButtonText", GeneralLocalization.Save);
            builder.AddAttribute(84, "ButtonClicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnNext));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ImageUploadError>(86);
        builder.AddAttribute(87, "ErrorHidden", ImageErrorHidden);
        builder.AddAttribute(88, "ImageError", ImageError);
        builder.AddAttribute(89, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImageErrorHidden = true));
        builder.CloseComponent();

        builder.OpenComponent<HttpError>(91);
        builder.AddAttribute(92, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(93, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(94, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        Language = await DataHandler.GetPrefferedLanguage();

        if (await DataHandler.IsUserAuthenticated() == false) return;
        await DataHandler.Load(CosmosEntityType.ResidentProgress);

        if (!string.IsNullOrEmpty(GatheringId))
        {
            // Work on a deep copy so edits stay out of the cached AllUserData until a sync
            // succeeds. Data is defaulted so the form renders instead of the spinner.
            var resProgress = DataHandler.AllUserData.OfType<ResidentOnboardingProgress>().FirstOrDefault(g => g.Id == GatheringId);
            if (resProgress != null)
            {
                CurrentResidentProgress = resProgress.DeepCopy();
                CurrentResidentProgress.Data ??= new Gathering();
            }
            else
            {
                // The error's close action sends the user back to onboarding; returning here skips
                // the redirect below, so the user sees the not-found message before leaving.
                HttpErrorOccurred(new SyncRequestResponse(false, System.Net.HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError), () => Navigation.NavigateTo("onboarding"));
                return;
            }
        }
        else
        {
            // With no id, the first resident progress record in AllUserData's order is edited.
            var resProgress = DataHandler.AllUserData.OfType<ResidentOnboardingProgress>().FirstOrDefault();
            if (resProgress != null)
            {
                CurrentResidentProgress = resProgress.DeepCopy();
                CurrentResidentProgress.Data ??= new Gathering();
            }
        }

        // Reached only when no id was given and no resident progress record exists.
        if (CurrentResidentProgress == null)
        {
            Navigation.NavigateTo("onboarding");
            return;
        }
    }

    ResidentOnboardingProgress CurrentResidentProgress { get; set; }

    string GatheringName
    {
        // Returns "" when there is no record or no Data; in that case the setter does nothing.
        get => CurrentResidentProgress?.Data?.NameLoc.Get(Language) ?? "";
        set => CurrentResidentProgress?.Data?.NameLoc.Set(Language, value);
    }

    string GatheringDescription
    {
        get => CurrentResidentProgress?.Data?.DescLoc.Get(Language) ?? "";
        set => CurrentResidentProgress?.Data?.DescLoc.Set(Language, value);
    }

    private void OnClose()
    {
        Navigation.NavigateTo("/");
    }

    private void OnBack()
    {
        Navigation.NavigateTo("onboarding/residents/selection");
    }

    /// <summary>
    /// On failure the copy keeps Progress = 3 and the form stays open, so pressing Save again
    /// resends it. StateHasChanged is called explicitly because the event callback's automatic
    /// rerender happens at the first await, before the sync result is known.
    /// </summary>
    private async void OnNext()
    {
        if (CurrentResidentProgress?.Data == null) return;
        Processing = true;

        CurrentResidentProgress.Progress = 3;
        var result = await DataHandler.SyncCosmosEntity(CurrentResidentProgress);

        if (!result.IsSuccess())
        {
            HttpErrorOccurred(result);
            Processing = false;
            StateHasChanged();
            return;
        }

        Processing = false;
        // The waitlist route is built from the saved copy's CityId, Id and Team, in that order.
        Navigation.NavigateTo($"waitlist/{CurrentResidentProgress.Data.CityId}/{CurrentResidentProgress.Data.Id}/{CurrentResidentProgress.Data.Team}");
    }

    private async void AutoSave()
    {
        if (Saving || CurrentResidentProgress == null) return;
        Saving = true;
        await DataHandler.SyncCosmosEntity(CurrentResidentProgress.DeepCopy());
        Saving = false;
    }

    bool Saving { get; set; }

    /// <summary>
    /// The optional onClose replaces any pending action, so only the most recent error's action
    /// runs. StateHasChanged is needed because this is also called from DataHandler callbacks and
    /// after awaits, outside an automatic rerender.
    /// </summary>
    void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    Action? OnCloseHttp { get; set; } = null;
    public bool IsProcessingImg { get; set; }

    /// <summary>
    /// The pending action runs at most once and is then cleared, so closing a later error without
    /// its own action does not repeat the earlier navigation.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    private void ChangeEditingLanguage(Language language)
    {
        Language = language;
        StateHasChanged();
    }

    /// <summary>
    /// The upload works on CurrentResidentProgress.Data with the selected file and the Thumbnail
    /// type, and sends image and HTTP failures to their overlays. The final StateHasChanged is
    /// needed because the handler returns at its first await, so the automatic rerender comes
    /// before the upload ends.
    /// </summary>
    async void UploadImage(InputFileChangeEventArgs e)
    {
        if (CurrentResidentProgress?.Data == null) return;
        IsProcessingImg = true;

        await DataHandler.UploadPrimaryImageGeneric(CurrentResidentProgress?.Data, e.File, ImageUrls.ImageType.Thumbnail, ImageErrorOccurred, HttpErrorOccurred);

        IsProcessingImg = false;
        StateHasChanged();
    }

    /// <summary>
    /// Requires Data and at least one NameLoc entry with a non-blank value. With entries "Park" and
    /// "", Save is enabled; with "" and " ", or with no entries at all (All is true on an empty
    /// set), it is disabled.
    /// </summary>
    public bool ContinueEnabled()
    {
        if (CurrentResidentProgress?.Data == null) return false;
        if (CurrentResidentProgress.Data.NameLoc.All(n => string.IsNullOrWhiteSpace(n.Value))) return false;
        return true;
    }
}
