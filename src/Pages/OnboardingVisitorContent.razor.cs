/*
 * Runs the authorized onboarding step where a visitor builds an outing's content list: choosing
 * experiences, sounds and business locations, or creating sounds and points of interest, then
 * placing each item on a map. OnInitializedAsync loads the user's data and works on a DeepCopy of
 * one VisitorOnboardingProgress, picked by TourId or as the first one found. The Current property
 * is the page's state machine. Each change of state clears the search, rebuilds CurrentPoints and
 * starts a background AutoSave of a copy. OnNext records step 3, syncs, and moves on to the
 * details page.
 */
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using System.Net;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/onboarding/visitors/content")]
[Route("/onboarding/visitors/content/{TourId}")]
public partial class OnboardingVisitorContent
{
	[Inject] private IStringLocalizer<EnumLocalization> Loc { get; set; } = null!;
	[Inject] private NavigationManager Navigation { get; set; } = null!;
	[Inject] private DataBaseHandler DataHandler { get; set; } = null!;
	[Parameter] public string TourId { get; set; } = string.Empty;
	/// <summary>
	/// Filled only by Results, which replaces the whole list with the latest search results from
	/// the map.
	/// </summary>
	private List<ItemLocation> Suggested { get; set; } = new();
	/// <summary>
	/// Set to false by HttpErrorOccurred and back to true by OnCloseHttpError.
	/// </summary>
	public bool HttpErrorHidden { get; set; } = true;
	public bool ImageErrorHidden { get; set; } = true;

	private Language Language { get; set; }
	/// <summary>
	/// The language that SoundName, SoundDescription, PoiName and PoiDescription read and write;
	/// changed only by ChangeEditingLanguage.
	/// </summary>
	private Language EditingLanguage { get; set; }
	private SoundCreationState CurrentSoundState { get; set; }
	/// <summary>
	/// The city picked in CitySelected; CurrentCity and the progress CityId take it only when
	/// CitySelectionConfirmed runs.
	/// </summary>
	private City _selectedCity;
	private City CurrentCity { get; set; }
	private bool Processing { get; set; }
	private SyncRequestResponse HttpErrorResult { get; set; }
	private ImageError ImageError { get; set; }
	private string SearchQuery { get; set; } = string.Empty;
	/// <summary>
	/// Stays null except in LocationSelect, where it becomes "crosshair" while the user clicks a
	/// point on the map.
	/// </summary>
	private string CursorType { get; set; }
	private SortMode SortBy { get; set; } = SortMode.Recent;
	private ActivityTypeContent Activity { get; set; }
	private VisitorOnboardingProgress CurrentVisitorOnboardingProgress { get; set; }
	private OutingSelectionState _current = OutingSelectionState.CurrentContentPreview;
	private ContentItem _currentContent;

	public const int ItemsPerPage = 12;
	/// <summary>
	/// Map points keyed by the ContentType name, such as "Sound", with the locations of items of
	/// that type; rebuilt by SetMapPoints.
	/// </summary>
	public Dictionary<string, List<ItemLocation>> CurrentPoints { get; set; } = new();
	/// <summary>
	/// Each time a non-null item becomes current, its location is saved in TempLocation, so
	/// CancelContent can put it back; assigning null leaves TempLocation unchanged.
	/// </summary>
	private ContentItem CurrentContent
	{
		get => _currentContent;
		set
		{
			_currentContent = value;
			if(_currentContent != null)
				TempLocation = _currentContent.ItemLocation;
		}
	}
	public List<City> Cities { get; set; }
	/// <summary>
	/// The three page numbers are zero-based; the PageNumberChanged handlers convert the 1-based
	/// page they receive.
	/// </summary>
	private int ExperiencePageNumber { get; set; }
	private int SoundPageNumber { get; set; }
	private int BusinessPageNumber { get; set; }
	private ItemLocation TempLocation { get; set; }
    public bool AudioIsProcessing { get; set; }
    /// <summary>
    /// When CurrentSound or UrlLoc is null, the lifted comparison gives false, so continuing needs
    /// at least one uploaded audio URL.
    /// </summary>
    private bool SoundAbleToContinue => CurrentSound?.UrlLoc?.Keys.Count > 0;
    private string SoundName
	{
		// With no CurrentSound the getter returns empty text and the setter does nothing; the POI
		// properties below behave the same way.
		get => CurrentSound?.NameLoc.Get(EditingLanguage) ?? string.Empty;
		set => CurrentSound?.NameLoc.Set(EditingLanguage, value);
	}
	private string SoundDescription
	{
		get => CurrentSound?.DescLoc.Get(EditingLanguage) ?? string.Empty;
		set => CurrentSound?.DescLoc.Set(EditingLanguage, value);
	}
	private string PoiName
	{
		get => CurrentPoi?.NameLoc.Get(EditingLanguage) ?? string.Empty;
		set => CurrentPoi?.NameLoc.Set(EditingLanguage, value);
	}
	private string PoiDescription
	{
		get => CurrentPoi?.DescLoc.Get(EditingLanguage) ?? string.Empty;
		set => CurrentPoi?.DescLoc.Set(EditingLanguage, value);
	}
	public bool IsProcessingImg { get; set; }

	/// <summary>
	/// The per-state switch runs on every assignment, even to the same state, so page numbers reset
	/// each time. SoundCreate has no case, so CursorType keeps its previous value.
	/// </summary>
	private OutingSelectionState Current
	{
		get => _current;
		set
		{
			var previous = _current;
			_current = value;
			switch (_current)
			{
				case OutingSelectionState.CurrentContentPreview:
					CursorType = null;
					break;

				case OutingSelectionState.TypeSelect:
					CursorType = null;
					break;

				case OutingSelectionState.ExperienceSelect:
					CursorType = null;
					ExperiencePageNumber = 0;
					break;

				case OutingSelectionState.SoundSelect:
					CursorType = null;
					SoundPageNumber = 0;
					break;

				case OutingSelectionState.PoiSelect:
					CursorType = null;
					BusinessPageNumber = 0;
					break;

				case OutingSelectionState.PoiCreate:
					CursorType = null;
					break;
				case OutingSelectionState.LocationSelect:
					CursorType = "crosshair";
					break;
			}

			// Runs only on a real transition, so setting the same state again triggers no search,
			// map refresh or save.
			if (previous != _current)
			{
				SearchQuery = string.Empty;
				SearchMap();
				SetMapPoints();
				AutoSave();
			}
		}
	}

	/// <summary>
	/// Items without a location are skipped. For example, two sounds with locations and one
	/// business without a location give {"Sound": [loc1, loc2]}.
	/// </summary>
	private void SetMapPoints()
	{
        if(CurrentVisitorOnboardingProgress?.Data?.OutingContent != null)
	        CurrentPoints = CurrentVisitorOnboardingProgress.Data.OutingContent.Where(c=>c.ItemLocation != null)
		        .GroupBy(c=>c.Type).ToDictionary(k=>k.Key.ToString(), c=>c.Select(x=>x.ItemLocation).ToList());
        else
	        CurrentPoints = new Dictionary<string, List<ItemLocation>>();
	}

	protected override async Task OnInitializedAsync()
	{
		Language = await DataHandler.GetPrefferedLanguage();
		// An unauthenticated user leaves the page with no progress loaded, and every handler that
		// checks CurrentVisitorOnboardingProgress for null does nothing.
		if (!await DataHandler.IsUserAuthenticated())
		{
			return;
		}
		await DataHandler.Load(CosmosEntityType.Activity, CosmosEntityType.VisitorProgress, CosmosEntityType.City, CosmosEntityType.Experience, CosmosEntityType.Business, CosmosEntityType.Sound);
		if (!string.IsNullOrEmpty(TourId))
		{
			var tour = DataHandler.AllUserData.OfType<VisitorOnboardingProgress>().FirstOrDefault(t=>t.Id == TourId);
			if (tour != null)
			{
				// Edits go to a DeepCopy, not to the object held in AllUserData; a missing Data is
				// replaced by an empty Outing, so later code can use OutingContent.
				CurrentVisitorOnboardingProgress = tour.DeepCopy();
				CurrentVisitorOnboardingProgress.Data ??= new Outing();
			}
			else
			{
				// The id is unknown: an error popup shows, and closing it runs the callback that
				// goes back to onboarding.
				HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError), ()=> Navigation.NavigateTo("onboarding"));
				return;
			}
			
		}
		else
		{
			// Without a TourId, the first stored progress entry is used.
			var tour = DataHandler.AllUserData.OfType<VisitorOnboardingProgress>().FirstOrDefault();
            if(tour != null)
            {
	            CurrentVisitorOnboardingProgress = tour.DeepCopy();
	            CurrentVisitorOnboardingProgress.Data ??= new Outing();
			}
        }
		if (CurrentVisitorOnboardingProgress == null)
		{
			Navigation.NavigateTo("onboarding");
			return;
		}
		// Marks this page as step 2 of 4 for as long as the user stays on it; OnNext changes it to
		// 3.
		CurrentVisitorOnboardingProgress.Progress = 2;
		CurrentVisitorOnboardingProgress.TotalCount = 4;
		SetMapPoints();
		// Only active cities are offered, but CurrentCity is looked up among all cities, so a
		// saved inactive city still resolves.
		Cities = DataHandler.AllCities.Where(c=>c.IsActive).ToList();
		if (!string.IsNullOrEmpty(CurrentVisitorOnboardingProgress.CityId))
		{
			CurrentCity = DataHandler.AllCities.FirstOrDefault(c=>c.Id == CurrentVisitorOnboardingProgress.CityId);
		}
		// The lists start sorted by Recent to match the default of SortBy.
		DataHandler.SortBusinessLocations(SortMode.Recent);
        DataHandler.SortExperiences(SortMode.Recent);
        DataHandler.SortSounds(SortMode.Recent);
    }
    private void OnClose() => Navigation.NavigateTo("/");
    private void OnBack() => Navigation.NavigateTo("onboarding/visitors/selection");
    private void CreateExperienceRedirect() => Navigation.NavigateTo("experienceadd");
    /// <summary>
    /// Sets Progress to 3 before syncing. On failure, the error popup shows and the page stays,
    /// with Progress still 3 in memory; on success it goes to the details page for this progress
    /// Id.
    /// </summary>
    private async void OnNext()
	{
		if (CurrentVisitorOnboardingProgress?.Data == null)
			return;
		Processing = true;
        CurrentVisitorOnboardingProgress.Progress = 3;
		var response = await DataHandler.SyncCosmosEntity(CurrentVisitorOnboardingProgress);
		if (!response.IsSuccess())
		{
			HttpErrorResult = response;
			HttpErrorHidden = false;
			Processing = false;
			StateHasChanged();
			return;
		}
        Processing = false;
        StateHasChanged();
		Navigation.NavigateTo("onboarding/visitors/details/" + CurrentVisitorOnboardingProgress.Id);
    }
	private void CitySelected(City city)
    {
		_selectedCity = city;
		StateHasChanged();
    }
    /// <summary>
    /// SearchQuery is filled from Activity's name in Language, or made empty when Activity is null;
    /// the map itself is not searched here.
    /// </summary>
    private void CitySelectionConfirmed()
    {
		CurrentCity = _selectedCity;
		if (CurrentVisitorOnboardingProgress != null && CurrentCity != null)
			CurrentVisitorOnboardingProgress.CityId = CurrentCity.Id;
		SearchQuery = Activity?.NameLoc.Get(Language) ?? string.Empty;
		StateHasChanged();
    }
    private void SearchMap()
    {
	    // Calls the static SearchPoints delegate on PointSelectionMap only when it has been set.
	    PointSelectionMap.SearchPoints?.Invoke(SearchQuery);
    }

    private bool Saving { get; set; }
    /// <summary>
    /// An async void save. While one sync is still waiting, later calls return at once and are
    /// dropped, not queued. A DeepCopy is sent, so edits made during the await do not change the
    /// payload, and the response is ignored.
    /// </summary>
    private async void AutoSave()
    {
	    if(Saving || CurrentVisitorOnboardingProgress == null)
		    return;
	    Saving = true;
        await DataHandler.SyncCosmosEntity(CurrentVisitorOnboardingProgress.DeepCopy());
        Saving = false;
    }

    /// <summary>
    /// True only when the outing has at least one item and every item has a location; a null
    /// progress or Data gives false.
    /// </summary>
    public bool ContinueEnabled() => CurrentVisitorOnboardingProgress?.Data?.OutingContent.Count > 0 && CurrentVisitorOnboardingProgress.Data.OutingContent.All(c=>c.ItemLocation != null);

	private void Results(ItemLocation[] results)
    {
        Suggested.Clear();
        Suggested.AddRange(results);
		StateHasChanged();
    }
    private bool IsSelected(ItemLocation result)
    {
		if (CurrentContent?.ItemLocation == null)
			return false;
		// Compares with ==, so the result follows ItemLocation's equality or, without an override,
		// reference identity.
		return CurrentContent.ItemLocation == result;
    }
    private void AddToSelected(ItemLocation result)
    {
		CurrentPointUpdated(result);
    }
	/// <summary>
	/// Does nothing unless an item is being placed; otherwise it sets the item's location and
	/// redraws the map points.
	/// </summary>
	private void CurrentPointUpdated(ItemLocation result)
	{
		if (CurrentContent == null)
			return;
		CurrentContent.ItemLocation = result;
		SetMapPoints();
		StateHasChanged();
	}

	private void ShowCitySearch()
    {
    }
    private void SearchRequested(KeyboardEventArgs e)
    {
	    // Only the Enter key starts a map search; other keys are ignored.
	    if (e.Key == "Enter")
	    {
		    SearchMap();
        }
    }

    /// <summary>
    /// Adds a ContentItem that refers to the entity by Id and type, with no location yet. It makes
    /// that item current and switches to LocationSelect, which also autosaves. With no progress
    /// loaded, the item becomes current but is not added to any list.
    /// </summary>
    private void AddContent<T>(T content, ContentItem.ContentType contentType) where T : class, ICosmosEntity
    {
	    var newContent = new ContentItem
	    {
		    Id = content.Id,
            Type = contentType
        };
	    CurrentVisitorOnboardingProgress?.Data?.OutingContent.Add(newContent);
		CurrentContent = newContent;
		Current = OutingSelectionState.LocationSelect;
        StateHasChanged();
    }
    private void AddExperience(Experience experience) => AddContent(experience, ContentItem.ContentType.Experience);
    private void AddSound(Sound sound) => AddContent(sound, ContentItem.ContentType.Sound);
    private void AddBusiness(BusinessLocation business) => AddContent(business, ContentItem.ContentType.Business);

    private void CreateNewPoi()
    {
	    // The state changes before CurrentPoi is set, and the POI joins the progress only in
	    // SaveCurrentPoi.
	    Current = OutingSelectionState.PoiCreate;
	    CurrentPoi = new BusinessLocation();
	    StateHasChanged();
    }

    private void CreateNewSound()
    {
	    Current = OutingSelectionState.SoundCreate;
	    CurrentSoundState = SoundCreationState.UploadAudio;
	    CurrentSound = new Sound();
        StateHasChanged();
    }

    public Sound CurrentSound { get; set; }
    public BusinessLocation CurrentPoi { get; set; }

    private void MapPointSelected(ItemLocation pointOnMap)
    {
	    CurrentPointUpdated(pointOnMap);
    }

    private void OnExperienceSearchUpdated(string text, SortMode mode)
    {
	    // SortBy is shared by all three lists. Sorting runs before the text filter, and with an
	    // empty text no filter is applied.
	    SortBy = mode;
	    DataHandler.SortExperiences(SortBy);
        if (!string.IsNullOrEmpty(text))
			DataHandler.SearchExperiences(text);
        // Example: 25 results with 12 per page give ceil(2.08) = 3 pages, indices 0 to 2; a page
        // index past the end moves to the last page, or the first when nothing matches.
        var maxPages = (int) Math.Ceiling(DataHandler.SelectedExperiences.Count / (float) ItemsPerPage);
        if (ExperiencePageNumber >= maxPages)
		    ExperiencePageNumber = int.Max(maxPages - 1, 0);
        StateHasChanged();
    }
    private void ExperiencePageNumberChanged(int page)
    {
		// The page comes in 1-based and is stored 0-based; page 1 gives 0, and values of 1 or less
		// give 0.
		ExperiencePageNumber = int.Max(page-1, 0);
		StateHasChanged();
	}
    private void OnSoundSearchUpdated(string text, SortMode mode)
    {
        SortBy = mode;
        DataHandler.SortSounds(SortBy);
        if (!string.IsNullOrEmpty(text))
            DataHandler.SearchSounds(text);
        // Clamps the page in the same way as the experience search.
        var maxPages = (int)Math.Ceiling(DataHandler.SelectedSounds.Count / (float)ItemsPerPage);
        if (SoundPageNumber >= maxPages)
            SoundPageNumber = int.Max(maxPages - 1, 0);
        StateHasChanged();
    }
    private void SoundPageNumberChanged(int page)
    {
        SoundPageNumber = int.Max(page - 1, 0);
        StateHasChanged();
    }
    private void OnBusinessLocationSearchUpdated(string text, SortMode mode)
    {
        SortBy = mode;
        DataHandler.SortBusinessLocations(SortBy);
        if (!string.IsNullOrEmpty(text))
            DataHandler.SearchBusinessLocations(text);
        // Clamps the page in the same way as the experience search.
        var maxPages = (int)Math.Ceiling(DataHandler.SelectedBusinesses.Count / (float)ItemsPerPage);
        if (BusinessPageNumber >= maxPages)
            BusinessPageNumber = int.Max(maxPages - 1, 0);
        StateHasChanged();
    }
    private void BusinessLocationPageNumberChanged(int page)
    {
        BusinessPageNumber = int.Max(page - 1, 0);
        StateHasChanged();
    }

    private void RemoveContentFromOuting()
	{
		// Takes the current item out of the outing; the state change then autosaves and redraws
		// the map without it.
		if(CurrentContent != null)
			CurrentVisitorOnboardingProgress?.Data?.OutingContent.Remove(CurrentContent);
        CurrentContent = null;
		Current = OutingSelectionState.CurrentContentPreview;
	}

	private void ConfirmContent()
	{
		// Keeps whatever location was chosen and returns to the preview.
		CurrentContent = null;
		Current = OutingSelectionState.CurrentContentPreview;
	}

	private void CancelContent()
    {
		if (CurrentContent != null)
		{
			// Restores the location saved when the item became current. For a newly added item
			// that is null, so the item stays in the outing without a location and ContinueEnabled
			// returns false.
			CurrentContent.ItemLocation = TempLocation;
			CurrentContent = null;
		}
		
		Current = OutingSelectionState.CurrentContentPreview;
	}

    private async void UploadAudio(InputFileChangeEventArgs e)
    {
	    if (CurrentSound == null)
		    return;
	    AudioIsProcessing = true;
		StateHasChanged();
        // Uploads with the page Language, not EditingLanguage; upload failures are reported
        // through HttpErrorOccurred.
        await DataHandler.UploadSoundGeneric(CurrentSound, e.File, Language, HttpErrorOccurred);
        AudioIsProcessing = false;
        StateHasChanged();
    }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
	    // Stores an optional action that runs when the popup is closed, such as navigating away
	    // after a not-found error.
	    OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action? OnCloseHttp { get; set; }
    private void OnCloseHttpError()
    {
	    // The action runs at most once, because it is cleared right after it is invoked.
	    OnCloseHttp?.Invoke();
		OnCloseHttp = null;
	    HttpErrorHidden = true;
    }

    private void ImageErrorOccurred(ImageError imageError)
    {
	    ImageError = imageError;
	    ImageErrorHidden = false;
	    StateHasChanged();
    }

    private void ChangeEditingLanguage(Language language)
    {
		EditingLanguage = language;
		StateHasChanged();
    }

    private async void UploadSoundImg(InputFileChangeEventArgs e)
    {
	    if (CurrentSound == null)
		    return;
        IsProcessingImg = true;
        // Sound images are uploaded with ImageType.Sound, while POI images below use image480.
        await DataHandler.UploadPrimaryImageGeneric(CurrentSound, e.File, ImageUrls.ImageType.Sound, ImageErrorOccurred, HttpErrorOccurred);
        IsProcessingImg = false;
        StateHasChanged();
    }

	private async void UploadPoiImg(InputFileChangeEventArgs e)
	{
		if (CurrentPoi == null)
			return;
        IsProcessingImg = true;
        await DataHandler.UploadPrimaryImageGeneric(CurrentPoi, e.File, ImageUrls.ImageType.image480, ImageErrorOccurred, HttpErrorOccurred);
        IsProcessingImg = false;
        StateHasChanged();
    }

    private void SaveCurrentSound()
	{
		if (CurrentVisitorOnboardingProgress?.Data == null)
            return;
		if (CurrentSound == null)
			return;
		CurrentVisitorOnboardingProgress.CreatedEntities ??= new List<ICosmosEntity>();
		// An upsert by Id. A sound opened again through EditCurrentContent replaces its stored
		// entity, and only the first save appends a ContentItem, so items are not duplicated. The
		// new item has no location until it is placed.
		var index = CurrentVisitorOnboardingProgress.CreatedEntities.FindIndex(c => c.Id == CurrentSound.Id);
		if (index >= 0)
		{
			CurrentVisitorOnboardingProgress.CreatedEntities[index] = CurrentSound;
		}
		else
		{
			CurrentVisitorOnboardingProgress.CreatedEntities.Add(CurrentSound);
			CurrentVisitorOnboardingProgress.Data.OutingContent.Add(new ContentItem
			{
				Id = CurrentSound.Id,
                Type = ContentItem.ContentType.Sound
            });
		}
		CurrentSound = null;
        // Returning to the preview changes state, which starts an AutoSave that includes the
        // created sound.
        Current = OutingSelectionState.CurrentContentPreview;
        StateHasChanged();
    }
    private void SaveCurrentPoi()
    {
	    if (CurrentVisitorOnboardingProgress?.Data == null)
		    return;
	    if (CurrentPoi == null)
		    return;
	    CurrentVisitorOnboardingProgress.CreatedEntities ??= new List<ICosmosEntity>();
	    // The same upsert by Id as SaveCurrentSound, for business locations.
	    var index = CurrentVisitorOnboardingProgress.CreatedEntities.FindIndex(c => c.Id == CurrentPoi.Id);
	    if (index >= 0)
	    {
		    CurrentVisitorOnboardingProgress.CreatedEntities[index] = CurrentPoi;
	    }
	    else
	    {
		    CurrentVisitorOnboardingProgress.CreatedEntities.Add(CurrentPoi);
		    CurrentVisitorOnboardingProgress.Data.OutingContent.Add(new ContentItem
		    {
			    Id = CurrentPoi.Id,
                Type = ContentItem.ContentType.Business
		    });
	    }
	    CurrentPoi = null;
        Current = OutingSelectionState.CurrentContentPreview;
        StateHasChanged();
    }

    /// <summary>
    /// Opens for editing only items that were created during this onboarding. Experiences, and Ids
    /// not in CreatedEntities, are left alone. The editor works on a DeepCopy, so leaving without
    /// saving keeps the stored entity unchanged.
    /// </summary>
    private void EditCurrentContent()
    {
		if (CurrentContent == null || CurrentVisitorOnboardingProgress?.CreatedEntities == null)
			return;
	    var createdEntity = CurrentVisitorOnboardingProgress.CreatedEntities.FirstOrDefault(c => c.Id == CurrentContent.Id);
	    switch (createdEntity)
	    {
		    case null:
		        return;
		    case Experience:
				return;
		    case BusinessLocation business:
			    CurrentPoi = business.DeepCopy();
			    Current = OutingSelectionState.PoiCreate;
				break;
            case Sound sound:
                CurrentSound = sound.DeepCopy();
                Current = OutingSelectionState.SoundCreate;
                CurrentSoundState = SoundCreationState.UploadAudio;
                break;
            default:
                // Reached for any other ICosmosEntity type found in CreatedEntities.
                throw new ArgumentOutOfRangeException("content");
        }
        StateHasChanged();
    }
}
