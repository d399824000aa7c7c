/*
 * Code-behind for a Blazor card that shows one gathering, edits its name and description in the
 * chosen language, uploads its portrait or square primary image and opens its edit page. Both
 * image uploads follow the same sequence: raise IsProcessingImg, await
 * DataHandler.UploadPrimaryImageGeneric with the parent's error callbacks, clear the flag,
 * re-render, then await ChangeCallback so the parent can react. Language switches update the local
 * Language and are pushed to the parent through LanguageChanged.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public partial class GatheringCard
{
    [Parameter] public Gathering Gathering { get; set; } = null!;
    [Parameter] public Action<Language> LanguageChanged { get; set; } = null!;

    /// <summary>
    /// True only while an image upload is awaited.
    /// </summary>
    private bool IsProcessingImg { get; set; }

    [Parameter] public Language Language { get; set; }

    [Parameter] public Action<ImageError> ImageErrorOccurred { get; set; } = null!;
    [Parameter] public Action<UrlRequestResponse, Action> HttpErrorOccurred { get; set; } = null!;
    [Parameter] public PageType Page { get; set; } = PageType.Gatherings;
    [Parameter] public EventCallback ChangeCallback { get; set; } = new();
    [Parameter] public bool ShowEditButton { get; set; }
    
    [Inject] IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;
    [Inject] private DataBaseHandler DataHandler { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    void EditGathering()
    {
        if (Gathering == null) return;

        // forceLoad false and replace false give a client-side navigation that adds a history
        // entry, to the relative path gatheringedit/{Id}.
        Navigation.NavigateTo("gatheringedit/" + Gathering.Id, false, false);
    }

    private string Name
    {
        // Setting does nothing when Gathering is null, and reading falls back to an empty string
        // when there is no gathering or no text for Language.
        set => Gathering?.NameLoc.Set(Language, value);
        get => Gathering?.NameLoc.Get(Language) ?? "";
    }

    private string Description
    {
        set => Gathering?.DescLoc.Set(Language, value);
        get => Gathering?.DescLoc.Get(Language) ?? "";
    }

    private async Task UploadPortraitImg(InputFileChangeEventArgs e)
    {
        if (Gathering == null) return;

        IsProcessingImg = true;

        // The parent's error callbacks are passed through, so upload and HTTP failures are
        // reported by the parent.
        await DataHandler.UploadPrimaryImageGeneric(Gathering, 
            e.File, ImageUrls.ImageType.Portrait, ImageErrorOccurred, HttpErrorOccurred);

        IsProcessingImg = false;
        // The re-render runs before the parent callback is awaited, so the cleared flag shows even
        // if the parent's handler takes time.
        StateHasChanged();

        await ChangeCallback.InvokeAsync();
    }

    private async Task UploadSquareImg(InputFileChangeEventArgs e)
    {
        if (Gathering == null) return;

        IsProcessingImg = true;

        await DataHandler.UploadPrimaryImageGeneric(Gathering, 
            e.File, ImageUrls.ImageType.Square, ImageErrorOccurred, HttpErrorOccurred);

        IsProcessingImg = false;
        StateHasChanged();

        await ChangeCallback.InvokeAsync();
    }
    
    void ChangeLanguage(Language language)
    {
        // Language is set before the callback, so the parent receives the new value.
        Language = language;
        LanguageChanged?.Invoke(Language);

        StateHasChanged();
    }
}
