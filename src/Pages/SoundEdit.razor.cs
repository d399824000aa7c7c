/*
 * Lets a signed-in user create, edit, duplicate or discard a sound and, for admins, link it to
 * cities and mark those links as featured. Initialisation loads the data sets, then adopts a Sound
 * passed in by a host, starts a new one, or fetches one by id and keeps its JSON as a snapshot.
 * Each edit calls CheckForChanges, and the resulting HasEdited flag lets a navigation handler,
 * registered after the first render, block leaving the page. Saving goes to the host's SaveEntity
 * callback when ModeratedId is set, to a moderation copy for non-admins, or straight to storage
 * followed by the pending city updates for admins.
 */
using System.Net;
using System.Text.Json;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/soundadd")]
[Route("/soundedit")]
[Route("/soundedit/{SoundId}")]
[Route("/outingedit/{OutingId}/soundedit/{SoundId}")]
public partial class SoundEdit : LayoutComponentBase, IEditPage, IDisposable
{
    /// <summary>
    /// Filled from the route, or overwritten with the passed-in Sound's id during initialisation.
    /// </summary>
    [Parameter] public string? SoundId { get; set; }
    /// <summary>
    /// When set, Back returns to this outing's edit page instead of the sound's view page.
    /// </summary>
    [Parameter] public string? OutingId { get; set; }

    [Parameter] public RenderFragment? HeaderContent { get; set; }
    [Parameter] public RenderFragment? TailContent { get; set; }
    /// <summary>
    /// A host may pass the sound in directly. No JSON snapshot is taken then, so CheckForChanges
    /// compares against an empty string.
    /// </summary>
    [Parameter] public Sound? Sound { get; set; }
    /// <summary>
    /// A non-empty value makes saving and discarding defer to the host callbacks, and makes Back go
    /// to the moderated list.
    /// </summary>
    [Parameter] public string? ModeratedId { get; set; }
    [Parameter] public EventCallback SaveEntity { get; set; }
    [Parameter] public EventCallback GarbageEntity { get; set; }

    private bool ShowCitySelection { get; set; }
    private bool ShowContentSelection { get; set; }
    private SyncRequestResponse HttpErrorResult { get; set; } = null!;
    private ImageError ImageError { get; set; } = null!;
    public bool HttpErrorHidden { get; set; } = true;
    public bool ImageErrorHidden { get; set; } = true;
    /// <summary>
    /// While true, LocationChangingHandler cancels every attempt to leave the page.
    /// </summary>
    private bool HasEdited { get; set; }
    private bool IsProcessing { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // For unauthenticated users nothing is loaded and Sound stays as passed in, so most
        // handlers below return early on a null Sound.
        if (!await DataHandler.IsUserAuthenticated())
        {
            return;
        }

        Language = await DataHandler.GetPrefferedLanguage();

        await DataHandler.Load(CosmosEntityType.User,
            CosmosEntityType.Sound,
            CosmosEntityType.Outing,
            CosmosEntityType.AdditionalContent,
            CosmosEntityType.City);

        // There are three cases: a host-supplied sound, a new sound when no id is given, or a
        // lookup by id.
        if (Sound is not null)
        {
            SoundId = Sound.Id;
        }
        else if (string.IsNullOrEmpty(SoundId))
        {
            Sound = new Sound();
            DataHandler.RegisterCreator(Sound);
            // A new sound makes the first sync a create, and Back goes to the sounds list.
            _newSound = true;
        }
        else
        {
            var sound = await DataHandler.GetSoundById(SoundId);
            if (sound is not null)
            {
                // The snapshot is taken before copying. Edits go to the copy from DeepCopy, and
                // CheckForChanges compares them against this text.
                _initialSound = sound.ToJson();
                Sound = sound.DeepCopy();
                _newSound = false;
            }
            else
            {
                // On an unknown id the error dialog is shown and initialisation stops, so the
                // location callback and the city lists stay unset.
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                return;
            }
        }


        // The static field now points at this instance, so JavaScript location results reach the
        // page that was initialised most recently.
        _setAddress = SetAddressData;
        if (DataHandler.IsAdmin && Sound != null)
        {
            AdditionalContent = DataHandler.AllAdditionalContent;
            AllCities = DataHandler.AllCities;
            // The page works on copies of the cities whose Sounds list contains this sound's id,
            // so unlinking or featuring a city changes only page state until it is saved.
            CurrentCities = DataHandler.AllCities.Where(c => c.Sounds?.Any(e => e.Id == Sound.Id) == true).Select(c => c.DeepCopy()).ToList();
            RemovedCities = new Dictionary<string, City>();
            AddedCities = new Dictionary<string, City>();
        }
    }


    /// <summary>
    /// Pending city changes are keyed by city id. An admin save sends both sets in one UpdateCities
    /// call and then clears them.
    /// </summary>
    private Dictionary<string, City> AddedCities { get; set; } = new();
    private Dictionary<string, City> RemovedCities { get; set; } = new();
    private List<City> AllCities { get; set; } = new List<City>();
    private List<City> CurrentCities { get; set; } = new();
    private List<AdditionalContent> AdditionalContent { get; set; } = new List<AdditionalContent>();

    /// <summary>
    /// Holds the most recently attempted destination, so Leave can continue there after a blocked
    /// navigation.
    /// </summary>
    private string TargetLocation { get; set; } = string.Empty;

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // The handler is registered only once. Leave and Dispose both release it.
            _navRegistration = Navigation.RegisterLocationChangingHandler(LocationChangingHandler);
        }
    }

    private ValueTask LocationChangingHandler(LocationChangingContext context)
    {
        // The target is stored even when navigation is allowed, so Leave always uses the latest
        // attempt.
        TargetLocation = context.TargetLocation;
        if (HasEdited)
        {
            context.PreventNavigation();
            StateHasChanged();
        }

        return ValueTask.CompletedTask;
    }

    private string _initialSound = string.Empty;
    private bool _newSound;
    private IDisposable? _navRegistration;
    private ElementReference _locationInput;

    private static Action<float, float, string>? _setAddress;

    [JSInvokable]
    public static void SetLocation(float latitude, float longitude, string address)
    {
        _setAddress?.Invoke(latitude, longitude, address);
    }

    private async void SetAddressData(float latitude, float longitude, string address)
    {
        if (Sound is null)
        {
            return;
        }

        Sound.GpsData.Latitude = latitude;
        Sound.GpsData.Longitude = longitude;

        // The coordinates are always stored. A blank or whitespace-only address is saved as an
        // empty string.
        if (!string.IsNullOrWhiteSpace(address))
        {
            Sound.Address = address;
        }
        else
        {
            Sound.Address = string.Empty;
        }

        await Task.Yield();

        // The raw address is written back into the location input element through the Maps script.
        await JsRuntime.InvokeVoidAsync("Maps.SetInputAddress", address, _locationInput);
        StateHasChanged();
    }

    [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;

    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    private async void GetUserPosition()
    {
        // No position is returned here. This only asks the Maps script to start locating the user.
        await JsRuntime.InvokeVoidAsync("Maps.GetUsersPosition");
    }

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private DataBaseHandler DataHandler { get; set; } = null!;

    public async void SaveAndReturn()
    {
        if (Sound is null)
        {
            return;
        }

        // IsProcessing is reset on each path: here, in the host path, in the error branches, or
        // inside CreateCopyInModQueue.
        IsProcessing = true;

        if (!string.IsNullOrEmpty(ModeratedId))
        {
            // The host leaves the page once it has saved; no unsaved edit may hold that back.
            HasEdited = false;
            await SaveEntity.InvokeAsync();
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        // Non-admins never write the sound directly. Their edit becomes a moderation copy, and
        // that method handles the navigation.
        if (!DataHandler.IsAdmin)
        {
            CreateCopyInModQueue();
            return;
        }

        // A copy is sent, and _newSound chooses between creating and updating the sound.
        var response = await DataHandler.SyncCosmosEntity(Sound.DeepCopy(), _newSound);

        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        if (DataHandler.IsAdmin)
        {
            // The pending cities are sent only after the sound saved successfully, so a failed
            // sound save leaves every city unchanged.
            var cityResponse =
                await DataHandler.UpdateCities(AddedCities.Values.Concat(RemovedCities.Values).Select(c => c.DeepCopy()));

            if (!cityResponse.IsSuccess())
            {
                HttpErrorResult = cityResponse;
                HttpErrorHidden = false;
                IsProcessing = false;
                StateHasChanged();
                return;
            }

            // The pending sets are cleared only on success. After a failed city update they stay
            // in place, and another save sends them again.
            AddedCities.Clear();
            RemovedCities.Clear();
        }

        // After a successful first save, later saves of the same page are updates, and nothing
        // is left unsaved to hold the navigation back.
        _newSound = false;
        HasEdited = false;
        IsProcessing = false;
        StateHasChanged();
        Back();
    }

    /// <summary>
    /// The checks run in order: moderated, then new or missing sound, then sound view, then outing
    /// edit. After a successful first save _newSound is false, so a freshly created sound opens its
    /// view page.
    /// </summary>
    public void Back()
    {
        if (!string.IsNullOrEmpty(ModeratedId))
        {
            Navigation.NavigateTo("moderated");
            return;
        }

        if (_newSound || Sound is null)
        {
            Navigation.NavigateTo("sounds");
        }
        else if (string.IsNullOrEmpty(OutingId))
        {
            Navigation.NavigateTo($"soundview/{Sound.Id}");
        }
        else
        {
            Navigation.NavigateTo($"outingedit/{OutingId}");
        }
    }

    private bool DeletePopupHidden { get; set; } = true;

    /// <summary>
    /// HasEdited is cleared and the handler disposed first, so the handler cannot block this
    /// navigation again.
    /// </summary>
    private void Leave()
    {
        HasEdited = false;
        _navRegistration?.Dispose();
        Navigation.NavigateTo(TargetLocation);
    }

    public void Dispose()
    {
        _navRegistration?.Dispose();

        HasEdited = false;
    }

    private string GetHeadingName(string headingId)
    {
        // Unknown ids fall back to themselves: a heading id "x" with no matching content is shown
        // as "x".
        return AdditionalContent.FirstOrDefault(h => h.Id == headingId)?.Name ?? headingId;
    }

    private string GetCityName(City city)
    {
        return city.Name;
    }

    private void AddCityComplete(City city)
    {
        // Cities already linked on this page are ignored. The shared city still lists the sound
        // after it was unlinked here, so the page's list decides.
        if (Sound == null || CurrentCities.Any(c => c.Id == city.Id))
        {
            return;
        }

        // A city unlinked earlier in this session is reused from RemovedCities, so the link is
        // added back to that edited copy and not to a fresh one.
        if (!RemovedCities.Remove(city.Id, out var newCity))
        {
            newCity = city.DeepCopy();
        }

        newCity.Sounds ??= new List<CityItem>();

        // A new link always starts out unfeatured.
        newCity.Sounds.Add(new CityItem { Id = Sound.Id, IsFeatured = false });

        CurrentCities.Add(newCity);

        // The indexer is used because a city added or featured earlier in this session and then
        // unlinked is still pending here.
        AddedCities[newCity.Id] = newCity;

        ShowCitySelection = false;
        CheckForChanges();
    }

    private void AddCityClose()
    {
        ShowCitySelection = false;
        StateHasChanged();
    }

    private void AddCityRequested()
    {
        ShowCitySelection = true;
        StateHasChanged();
    }

    private void AddAdditionalContentRequested()
    {
        ShowContentSelection = true;
        StateHasChanged();
    }

    private void RemoveAdditionalContentRequested(string headingId)
    {
        Sound?.Headings.Remove(headingId);
        CheckForChanges();
    }

    /// <summary>
    /// The passed city, an element of CurrentCities, is changed in place. A city with no link to
    /// this sound is left alone.
    /// </summary>
    private void RemoveCity(City city)
    {
        if (Sound is null || city.Sounds is null)
        {
            return;
        }

        var cityitem = city.Sounds.FirstOrDefault(e => e.Id == Sound.Id);
        if (cityitem is null)
        {
            return;
        }

        city.Sounds.Remove(cityitem);
        CurrentCities.Remove(city);

        // The indexer replaces an earlier pending removal of the same city.
        RemovedCities[city.Id] = city;

        CheckForChanges();
    }

    private void AddAdditionalContent(AdditionalContent content)
    {
        if (Sound is null)
        {
            return;
        }

        // A heading that is already attached is not added a second time.
        if (Sound.Headings.Any(h => h == content.Id))
        {
            return;
        }

        Sound.Headings.Add(content.Id);

        CheckForChanges();
    }

    private void AddContentClose()
    {
        ShowContentSelection = false;
        StateHasChanged();
    }

    private bool GetIsFavorite(City city)
    {
        if (city.Sounds == null || Sound == null)
        {
            return false;
        }

        // A city with no link to this sound counts as not featured.
        return city.Sounds.FirstOrDefault(c => c.Id == Sound.Id)?.IsFeatured == true;
    }

    /// <summary>
    /// The first toggle on a city moves a copy into AddedCities, and later toggles reuse that copy.
    /// Toggling twice restores IsFeatured, but the city stays pending, so HasEdited remains true.
    /// </summary>
    private void FavoriteItemRequested(City city)
    {
        if (Sound == null)
        {
            return;
        }

        if (!AddedCities.TryGetValue(city.Id, out var newCity))
        {
            newCity = city.DeepCopy();
            AddedCities.Add(newCity.Id, newCity);

            // IndexOf matches by reference. When the city is not in the list, the index is -1 and
            // CurrentCities is left as it is.
            var index = CurrentCities.IndexOf(city);
            if (index >= 0)
            {
                CurrentCities[index] = newCity;
            }
        }

        var found = newCity.Sounds?.FirstOrDefault(c => c.Id == Sound.Id);
        // A city without this sound's link stays in AddedCities even though nothing was toggled.
        if (found == null)
        {
            return;
        }

        found.IsFeatured = !found.IsFeatured;
        CheckForChanges();
    }

    private Language Language { get; set; }

    private void OnLanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }

    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
        // The close action runs once, when the dialog is dismissed, and OnCloseHttpError then
        // clears it.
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

    public void CheckForChanges()
    {
        // The whole sound is serialised and compared with the text stored at load time.
        var newText = Sound.ToJson();
        // City links live outside the sound, so the pending city changes count too.
        HasEdited = _initialSound != newText || AddedCities.Count != 0 || RemovedCities.Count != 0;
        StateHasChanged();
    }

    public async void SendToGarbage()
    {
        if (Sound == null)
        {
            return;
        }

        // Only direct edits discard through storage. A moderated copy is discarded by the host.
        if (string.IsNullOrEmpty(ModeratedId))
        {
            var response = await DataHandler.GarbageCosmosEntity(Sound);
            if (!response.IsSuccess())
            {
                // On failure the delete popup is closed first, so the error dialog is visible.
                HideDeletePopup();
                HttpErrorResult = response;
                HttpErrorHidden = false;
                StateHasChanged();
                return;
            }

            // HasEdited is cleared before navigating, or the handler would cancel the move to the
            // sounds list.
            HasEdited = false;
            Navigation.NavigateTo("sounds");
        }
        else
        {
            HasEdited = false;
            await GarbageEntity.InvokeAsync();
        }
    }

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }

    private void TeamChanged(string? teamId)
    {
        if (Sound == null)
        {
            return;
        }

        Sound.Team = teamId ?? "";

        CheckForChanges();
    }

    /// <summary>
    /// Turns the edited sound into a new, inactive sound and saves it through the normal save path.
    /// </summary>
    private void SaveAs()
    {
        if (Sound is null)
        {
            return;
        }

        Sound.Id = Guid.NewGuid().ToString();

        foreach (var language in Sound.NameLoc.Keys)
        {
            // Each localized name gets a suffix with no space before it, for example "Name"
            // becomes "Name[<Duplicated text> <short date>]", where the date uses the current
            // culture's short date format.
            Sound.NameLoc[language] += $"[{GeneralLocalization.Duplicated} {DateTime.Today:d}]";
        }

        Sound.IsActive = false;
        SaveAndReturn();
    }

    private async void UploadAudio(IBrowserFile file)
    {
        if (Sound == null)
        {
            return;
        }

        IsProcessing = true;
        StateHasChanged();
        // Upload errors are reported through the error dialog callback and are not returned here.
        await DataHandler.UploadSoundGeneric(Sound, file, Language, HttpErrorOccurred);
        IsProcessing = false;

        // Changes made to Sound by the upload are then counted as edits.
        CheckForChanges();
    }

    private async void CreateCopyInModQueue()
    {
        if (Sound == null)
        {
            return;
        }

        IsProcessing = true;

        // A copy of the sound is queued for moderation, and the original is not written.
        var response = await DataHandler.MakeModeratedCopy(Sound.DeepCopy());

        if (!response.IsSuccess())
        {
            HttpErrorResult = response;
            HttpErrorHidden = false;
            IsProcessing = false;
            StateHasChanged();
            return;
        }

        ModeratedId = response.ModeratedEntity.Id;

        IsProcessing = false;

        // The edit now lives in the copy, so it does not hold the navigation back.
        HasEdited = false;
        StateHasChanged();

        // The moderated edit page for the new copy is opened by the id returned in the response.
        Navigation.NavigateTo($"moderatededit/{ModeratedId}");
    }
}
