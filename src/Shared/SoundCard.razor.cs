/*
 * Shows and edits one Sound as a card and reports changes to the parent page through callback
 * parameters. On first load it fetches the Sound by SoundId from DataHandler, except on the add
 * page. Name and Description read and write the localized text for the current Language. Image
 * upload and the active toggle change the Sound and then raise ChangeCallback. Removing from an
 * outing and switching language are passed to the parent through Action parameters. Edit and save
 * navigate to routes built from Sound.Id.
 */
using System;
using System.Threading.Tasks;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public partial class SoundCard : ComponentBase
{

    #region Parameters set client side 

    [Parameter] public string SoundId { get; set; }
    [Parameter]public Sound? Sound { get; set; }

    [Parameter]public PageType Page { get; set; } = PageType.Sounds;
    
    [Parameter] public string NavigationOnClicked { get; set; } = string.Empty;

    [Parameter] public Action<Language>? OnLanguageChanged { get; set; }

    private bool IsProcessingImg { get; set; }

    #endregion

    #region parameters from homescreen

    [Parameter]
    public Action<Sound>? RemoveSound { get; set; }

    [Parameter]
    public EventCallback ChangeCallback { get; set; }

    [Parameter]
    public Action<string>? RemoveFromOuting { get; set; }
    
    [Parameter]
    public Action<ImageError>? ImageErrorOccurred { get; set; }

    [Parameter]
    public bool ShowEditButton { get; set; } = false;
    
    [Parameter]
    public Action<SharedConstants.UrlRequestResponse, Action>? HttpErrorOccurred { get; set; }

    [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; }

    [Inject] private DataBaseHandler DataHandler { get; set; }

    [Inject] private NavigationManager Navigation { get; set; }

    [Parameter] public string Style { get; set; } = string.Empty;

    [Parameter]
    public Language Language { get; set; }

    /// <summary>
    /// The setter does nothing when Sound is null, and the getter then returns an empty string, so
    /// bindings never receive null.
    /// </summary>
    private string Name
    {
        set => Sound?.NameLoc.Set(Language, value);
        get => Sound?.NameLoc.Get(Language) ?? "";
    }

    private string Description
    {
        set => Sound?.DescLoc.Set(Language, value);
        get => Sound?.DescLoc.Get(Language) ?? "";
    }

    private void EditSound()
    {
        if (Sound is null)
        {
            return;
        }
        Navigation.NavigateTo($"soundedit/"+Sound.Id);
    }

    private void SaveSound()
    {
        if (Sound is null)
        {
            return;
        }
        Navigation.NavigateTo($"soundview/"+Sound.Id);
    }
    
    #endregion
    
    protected override async Task OnInitializedAsync()
    {
        // The lookup is skipped on the add page or when there is no id. If the lookup returns
        // null, any Sound passed in as a parameter is kept.
        if (Page != PageType.SoundAdd && !string.IsNullOrEmpty(SoundId))
        {
            var sound = await DataHandler.GetSoundById(SoundId);
            if (sound is not null)
            {
                Sound = sound;
            }
        }
    }

    private async Task UploadImg(InputFileChangeEventArgs e)
    {
        if (Sound is null)
        {
            return;
        }

        // The flag stays true while the upload is awaited, so the markup can show the pending
        // state. The error callbacks are handed to the handler instead of being handled here.
        IsProcessingImg = true;
        await DataHandler.UploadPrimaryImageGeneric(Sound, e.File, ImageUrls.ImageType._480, ImageErrorOccurred, HttpErrorOccurred);
        IsProcessingImg = false;
        // The card re-renders with the uploaded image before the parent is told about the change.
        StateHasChanged();
        await ChangeCallback.InvokeAsync();
    }



    /// <summary>
    /// Flips IsActive on the Sound instance the card holds, so a parent holding the same instance
    /// sees the change. The parent is notified even when Sound is null.
    /// </summary>
    private async void ToggleActive()
    {
        if (Sound != null)
        {
            Sound.IsActive = !Sound.IsActive;
        }

        await ChangeCallback.InvokeAsync();
        StateHasChanged();
    }
    
    private void ChangeLanguage(Language language)
    {
        // Changing Language makes the Name and Description getters read the other language on the
        // next render. The parent is informed after that.
        Language = language;
        OnLanguageChanged?.Invoke(Language);
        StateHasChanged();
    }

    #region Outings

    private void RemoveSoundFromOuting(MouseEventArgs e)
    {
        if (Sound != null)
        {
            // Only the id is passed, so the parent decides how the outing is updated.
            RemoveFromOuting?.Invoke(Sound.Id);
        }
    }

    #endregion
    
}
