/*
 * Backs an authorized page that either creates a city or edits an existing one, depending on
 * whether the route carries a city id. Initialization loads the related entity lists, then either
 * registers a new City or works on a deep copy of a stored one, keeping a JSON snapshot of the
 * loaded state. Each edit compares the current JSON with that snapshot to set HasEdited. Saving
 * and deleting go through the data handler, show an error panel on failure and return to the city
 * list on success.
 */
using System.Net;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/cityadd")]
[Route("/cityedit")]
[Route("/cityedit/{CityId}")]
public partial class CityEdit : IEditPage
{
    /// <summary>
    /// A null or empty value, as on the add routes, puts the page in create mode.
    /// </summary>
    [Parameter] public string? CityId { get; set; }

    private City? City { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private DataBaseHandler DataHandler { get; set; } = default!;

    private List<Experience> Experiences { get; set; } = new ();
    private List<Outing> Outings { get; set; } = new ();
    private List<Sound> Sounds { get; set; } = new ();

    public bool HttpErrorHidden { get; set; } = true;
    public bool ImageErrorHidden { get; set; } = true;

    private SyncRequestResponse HttpErrorResult { get; set; } = default!;
    private ImageError ImageError { get; set; } = default!;
    /// <summary>
    /// Stays empty for a new city, so the first change check always differs from it and sets
    /// HasEdited to true.
    /// </summary>
    private string _originalCity = string.Empty;
    /// <summary>
    /// Passed to SyncCosmosEntity with each save and cleared once a save succeeds.
    /// </summary>
    private bool _newCity;

    /// <summary>
    /// Selects which localized name the name lookups below return.
    /// </summary>
    private Language Language { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Returning here leaves City null, so save, delete and change checks all exit early.
        if (!await DataHandler.IsUserAuthenticated()) { return;}

        await DataHandler.Load(CosmosEntityType.City, CosmosEntityType.Experience, CosmosEntityType.Outing, CosmosEntityType.Language, CosmosEntityType.Sound);
        
        if (string.IsNullOrEmpty(CityId))
        {
            City = new City();
            DataHandler.RegisterCreator(City);
            _newCity = true;
        }
        else
        {
            var city = await DataHandler.GetCityById(CityId);

            if (city is not null)
            {
                // The snapshot is taken from the fetched instance, and the page edits a deep copy,
                // so later edits cannot alter the baseline used by CheckForChanges.
                _originalCity = city.ToJson()!;
                City = city.DeepCopy()!;
            }
            else
            {
                // Leaves City null and shows a not-found error instead of the form.
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                return;
            }
        }
        
        // Only admins receive the full lists; for other users they stay empty, and the name
        // lookups fall back to item ids.
        if (DataHandler.IsAdmin)
        {
            Experiences = DataHandler.AllExperiences;
            Sounds = DataHandler.AllSounds;
            Outings = DataHandler.AllOutings;
        }
    }

    public void Back()
    {
        Navigation.NavigateTo("cities", false, false);
    }

    private string GetExperienceName(CityItem cityItem)
    {
        var item = Experiences.FirstOrDefault(e => e.Id == cityItem.Id);
        // Falls back to the raw item id when no experience matches or the localized name is null.
        return item?.NameLoc.Get(Language) ?? cityItem.Id;
    }

    private string GetSoundName(CityItem cityItem)
    {
        var item = Sounds.FirstOrDefault(e => e.Id == cityItem.Id);
        return item?.NameLoc.Get(Language) ?? cityItem.Id;
    }

    private string GetOutingName(CityItem cityItem)
    {
        var item = Outings.FirstOrDefault(e => e.Id == cityItem.Id);
        return item?.NameLoc.Get(Language) ?? cityItem.Id;
    }

    private bool GetIsFavorited(CityItem cityItem)
    {
        return cityItem.IsFeatured;
    }

    private void FavoriteItemRequested(CityItem item)
    {
        // Mutates the item inside the city's own list, so the change shows up in the JSON
        // comparison.
        item.IsFeatured = !item.IsFeatured;
        CheckForChanges();
    }

    private void RemoveExperienceRequested(CityItem item)
    {
        City?.Experiences?.Remove(item);
        CheckForChanges();
    }

    private void RemoveSoundRequested(CityItem item)
    {
        City?.Sounds?.Remove(item);
        CheckForChanges();
    }

    private void RemoveOutingRequested(CityItem item)
    {
        City?.Outings?.Remove(item);
        CheckForChanges();
    }

    /// <summary>
    /// IsProcessing is rendered before the await so the page reflects the pending request; a deep
    /// copy is sent so later edits do not touch the object handed to the handler.
    /// </summary>
    public async void SaveAndReturn()
    {
        if (City is null)
            return;

        IsProcessing = true;
        StateHasChanged();

        var httpResponse = await DataHandler.SyncCosmosEntity(City.DeepCopy()!, _newCity);

        if (!httpResponse.IsSuccess())
        {
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        _newCity = false;
        IsProcessing = false;
        StateHasChanged();

        Back();
    }

    private bool IsProcessing { get; set; }

    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        // OnCloseHttpError runs this callback once and then clears it.
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }

    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    public bool DeletePopupHidden { get; set; } = true;

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }

    public bool HasEdited { get; set; }

    public void CheckForChanges()
    {
        if (City is null)
            return;

        var current = City.ToJson()!;
        // Example: removing an item changes the JSON, so HasEdited becomes true; toggling the same
        // item's featured flag twice restores the original JSON and resets HasEdited to false.
        HasEdited = _originalCity != current;
        StateHasChanged();
    }

    public async void SendToGarbage()
    {
        if (City is null)
            return;

        // Sends the page's City itself rather than a copy; on failure the delete popup closes
        // first so the error panel is visible.
        var httpResponse = await DataHandler.GarbageCosmosEntity(City);
        
        if (!httpResponse.IsSuccess())
        {
            HideDeletePopup();
            HttpErrorResult = httpResponse;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }
        
        Navigation.NavigateTo("cities", false, false);
    }
}
