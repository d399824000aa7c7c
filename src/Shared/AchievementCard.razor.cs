/*
 * Backs a Blazor card that edits one achievement's localized name and description, its reset
 * interval and its primary image. Name and Desc read and write the text for the current Language.
 * ChangeLanguage updates Language and hands it to the parent through OnLanguageChanged. After an
 * image upload or an interval change, the parent is told through ChangeCallback. Each method that
 * edits the achievement does nothing when Achievement is null.
 */
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public partial class AchievementCard
{
    [Parameter]
    public Achievement? Achievement { get; set; }
    [Parameter]
    public PageType Page { get; set; } = PageType.Anchors;
    [Parameter]
    public Action<Language>? OnLanguageChanged { get; set; }
    private bool IsProcessingImg { get; set; }
    [Parameter]
    public Action<ImageError>? ImageErrorOccurred { get; set; }
    [Parameter]
    public Action<UrlRequestResponse, Action>? HttpErrorOccurred { get; set; }
    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;
    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    private void EditAchievement()
    {
        if (Achievement == null)
            return;

        Navigation.NavigateTo($"achievementedit/{Achievement.Id}");
    }

    private string Name
    {
        set
        {
            if (Achievement == null)
                return;
            // The localized container is created on the first write, so setting a name on an
            // achievement that has none doesn't fail, while reads just fall back to an empty
            // string.
            Achievement.NameLoc ??= new LocalizedString();
            Achievement.NameLoc.Set(Language, value);
        }
        get => Achievement?.NameLoc?.Get(Language) ?? "";
    }
    private string Desc
    {
        set
        {
            if (Achievement == null)
                return;
            Achievement.DescLoc ??= new LocalizedString();
            Achievement.DescLoc.Set(Language, value);
        }
        get => Achievement?.DescLoc?.Get(Language) ?? "";
    }
    [Parameter]
    public Language Language { get; set; }
    private async Task UploadImg(InputFileChangeEventArgs e)
    {
        if (Achievement == null)
            return;

        // IsProcessingImg is true only while the upload is awaited; upload and HTTP failures are
        // passed on through the two error callbacks rather than thrown here.
        IsProcessingImg = true;
        await DataHandler.UploadPrimaryImageGeneric(Achievement, e.File, ImageUrls.ImageType.Primary, ImageErrorOccurred, HttpErrorOccurred);
        IsProcessingImg = false;
        // Re-render with the flag cleared before notifying the parent, which may take its own time
        // to react.
        StateHasChanged();
        await ChangeCallback.InvokeAsync();
    }
    private void ChangeLanguage(Language language)
    {
        // The parent keeps the choice through OnLanguageChanged, so its next render passes it back.
        Language = language;
        OnLanguageChanged?.Invoke(Language);
        StateHasChanged();
    }
    [Parameter]
    public EventCallback ChangeCallback { get; set; }
    private async void SelectionChanged(ResetInterval resetInterval)
    {
        if (Achievement == null)
            return;

        // The interval is written directly into the shared Achievement object; ChangeCallback only
        // signals that something changed.
        Achievement.ResetInterval = resetInterval;
        await ChangeCallback.InvokeAsync();
    }
}
