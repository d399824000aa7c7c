/*
 * Backs a page that creates or edits a walking tour: a list of map stops, each a plain GPS stop or
 * one linked to an experience, sound or outing, drawn as a route on a JavaScript map. The tour,
 * the stop in the dialog and the dialog flags are static, so the map's JavaScript can reach them
 * through the static JSInvokable methods. Those methods reach the page again through the
 * _stateChanged and _setAddress delegates set during initialization. Every edit to the stops ends
 * in CheckForChanges, which compares the tour's JSON with a baseline, redraws the route and
 * re-renders. Save sends a deep copy and, on success, makes the current tour the new baseline.
 */
using System.Text.Json;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using static SolbeVan.Client.Handlers.SharedConstants;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SolbeVan.Client.Pages;

[Authorize]
[Route("/WalkingTourAdd")]
[Route("/WalkingTourEdit")]
[Route("/WalkingTourEdit/{TourId}")]
public partial class WalkingTourEdit : ComponentBase, IEditPage
{
    [Parameter] public string TourId { get; set; } = null!;

    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Inject] private DataBaseHandler DataHandler { get; set; } = null!;

    private bool IsProcessing { get; set; }
    public bool HttpErrorHidden { get; set; } = true;
    public bool ImageErrorHidden { get; set; } = true;
    private bool IsNew { get; set; } = true;
    public bool DeletePopupHidden { get; set; } = true;

    /// <summary>
    /// JSON of the tour at load or at the last successful save. CheckForChanges compares against it
    /// to set HasEdited.
    /// </summary>
    private string _initialTour = string.Empty;
    /// <summary>
    /// Static, like CurPoint, AddStopHidden and IsNewPoint, so the static map callbacks can reach
    /// it; every instance of the page shares it.
    /// </summary>
    private static WalkingTour? Tour { get; set; } = null!;
    private bool EditingOrder { get; set; }
    private SyncRequestResponse HttpErrorResult { get; set; } = null!;
    private ImageError ImageError { get; set; } = null!;

    private static bool ShowMapEditPopup { get; set; }

    private bool HasEdited { get; set; }
    /// <summary>
    /// The stop shown in the add/edit dialog. A new stop stays outside the tour until AddPoint adds
    /// it. For a stop being edited it is the list's own object, so dialog edits change the tour
    /// directly.
    /// </summary>
    private static MapPoint CurPoint { get; set; } = new();
    private static bool AddStopHidden { get; set; } = true;
    private Language CurrentLanguage { get; set; }

    /// <summary>
    /// Tells whether CurPoint is a fresh stop or one already in the tour. Paths that build a stop
    /// set it true, and both edit paths set it false.
    /// </summary>
    private static bool IsNewPoint { get; set; } = true;

    protected override async Task OnInitializedAsync()
    {
        // The tour of an earlier visit is dropped, so the page (and its map, drawn once) waits for
        // this one. When the user is not authenticated, nothing loads.
        Tour = null;
        if (!await DataHandler.IsUserAuthenticated())
            return;
        
        await DataHandler.Load(CosmosEntityType.Experience, CosmosEntityType.Outing, CosmosEntityType.Sound);
        if (!string.IsNullOrEmpty(TourId) && await DataHandler.GetWalkingTourById(TourId) is { } tour)
        {
            Tour = tour.DeepCopy();
            _initialTour = Tour.ToJson();
            IsNew = false;
        }
        else
        {
            Tour = new WalkingTour { Name = GeneralLocalization.Unnamed };
            IsNew = true;
            _initialTour = Tour.ToJson();
        }

        _stateChanged = StateHasChanged;
        _setAddress = SetAddressData;

        // Renumbers the stops 0, 1, 2 in their current OrderNumber order, closing gaps: numbers 2,
        // 5 and 9 become 0, 1 and 2. The list keeps its order; only the numbers change.
        foreach (var (point, index) in Tour.MapPoints
                     .OrderBy(p => p.OrderNumber)
                     .Select((point, index) => (point, index)))
        {
            point.OrderNumber = index;
        }
    }

    /// <summary>
    /// Called from the map to move the current stop to new coordinates without opening the dialog.
    /// With a null address it keeps the old address and does not re-render.
    /// </summary>
    [JSInvokable("SetNewPoint")]
    public static void SetNewPoint(float latitude, float longitude, string? address)
    {
        CurPoint.GpsData.Latitude = latitude;
        CurPoint.GpsData.Longitude = longitude;
        if (address is null)
            return;

        CurPoint.Address = address;
        _setAddress?.Invoke(CurPoint.Address);
    }

    /// <summary>
    /// A map click starts a fresh GPS stop and opens the dialog; with a null address it re-renders
    /// the page itself, as filling the address does otherwise.
    /// </summary>
    [JSInvokable("SetNewPointClick")]
    public static void SetNewPointClick(float latitude, float longitude, string? address)
    {
        IsNewPoint = true;
        CurPoint = new MapPoint();
        AddStopHidden = false;
        CurPoint.GpsData.Latitude = latitude;
        CurPoint.GpsData.Longitude = longitude;
        if (address is null)
        {
            _stateChanged?.Invoke();
            return;
        }

        CurPoint.Address = address;
        _setAddress?.Invoke(CurPoint.Address);
    }

    /// <summary>
    /// Opens the dialog for the stop with this id. An unknown id gives a fresh stop that is not in
    /// the tour, while IsNewPoint stays false.
    /// </summary>
    [JSInvokable("SetEditPoint")]
    public static void SetEditPoint(string id)
    {
        if (Tour is null)
            return;

        IsNewPoint = false;
        CurPoint = Tour.MapPoints.FirstOrDefault(x => x.Id == id) ?? new MapPoint();
        AddStopHidden = false;
        _stateChanged?.Invoke();
    }

    /// <summary>
    /// Opens the dialog on the list's own stop object, so changes made in the dialog apply to the
    /// tour at once.
    /// </summary>
    private void EditPoint(MapPoint point)
    {
        IsNewPoint = false;
        CurPoint = point;
        AddStopHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// Runs as the _setAddress callback. Task.Yield lets the calling static method return before
    /// the address is written into the location input through JS interop and the page re-renders.
    /// </summary>
    private async void SetAddressData(string address)
    {
        await Task.Yield();
        await JsRuntime.InvokeVoidAsync("Maps.SetInputAddress", address, _locationInput);
        StateHasChanged();
    }

    private async void GetUserPosition()
    {
        await JsRuntime.InvokeVoidAsync("Maps.GetUsersPosition");
    }

    /// <summary>
    /// IsProcessing is set and rendered before the sync is awaited, so the busy state shows. On
    /// failure the error popup opens and false stops SaveAndReturn and SaveAndPreview from going
    /// on.
    /// </summary>
    private async Task<bool> Save()
    {
        if (Tour is null)
            return false;
        IsProcessing = true;
        StateHasChanged();

        // The sync receives a copy; only its LastModifiedDate is taken back below.
        var savedTour = Tour.DeepCopy();
        var syncResult = await DataHandler.SyncCosmosEntity(savedTour, IsNew);

        if (!syncResult.IsSuccess())
        {
            IsProcessing = false;
            HttpErrorOccurred(syncResult);
            return false;
        }

        // After the first successful save the tour is no longer new, so later saves pass false to
        // SyncCosmosEntity.
        IsNew = false;
        IsProcessing = false;
        // The sync stamped the sent copy; the page's tour takes its date, so a later save is no conflict.
        Tour.LastModifiedDate = savedTour.LastModifiedDate;
        // The saved tour is the new baseline, so the page no longer reports edits.
        _initialTour = Tour.ToJson();
        HasEdited = false;
        StateHasChanged();
        return true;
    }

    /// <summary>
    /// If the tour is new, or has changed, it saves it in the database.
    /// And returns to the previous page once the save has succeeded.
    /// </summary>
    public async void SaveAndReturn()
    {
        if (Tour is null)
            return;
        if (await Save())
            Back();
    }

    /// <summary>
    /// Toggles the order in which the list items are displayed.
    /// If the order is being edited, the user can drag the items to change their order.
    /// </summary>
    private void ToggleSorting()
    {
        EditingOrder = !EditingOrder;
        StateHasChanged();
    }

    /// <summary>
    /// Connects an Outing to the tour by adding its experience and sound items.
    /// </summary>
    /// <param name="id">The id of the Outing</param>
    private async void AddOutingToTour(string id)
    {
        if (Tour is null)
            return;

        // An unknown outing id adds nothing.
        var outing = await DataHandler.GetOutingById(id);
        if (outing is null)
            return;

        // Each experience or sound item becomes a stop at once, without the dialog. Each stop is
        // added before the next LastIndex call, so they get consecutive order numbers, e.g. 3, 4
        // and 5 after a stop numbered 2.
        foreach (var outingItem in outing.OutingContent)
        {
            switch (outingItem.Type)
            {
                case ContentItem.ContentType.Experience:
                    AddConnectedPoint(MapPointType.Experience, outingItem.Id, false);
                    break;
                case ContentItem.ContentType.Sound:
                    AddConnectedPoint(MapPointType.Sound, outingItem.Id, false);
                    break;
                // Items with no stop of their own (GPS, image and other types) are skipped.
                case ContentItem.ContentType.Gps:
                case ContentItem.ContentType.Image:
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Adds a stop to the route. (Either a connected stop or a GPS stop)
    /// If the stop is connected, it checks if the connected item exists, then adds a bind point to it.
    /// </summary>
    /// <param name="type">Anything that extends the base experience</param>
    /// <param name="id">The connected ID</param>
    /// <param name="showPopup">If a popup should be shown</param>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private void AddConnectedPoint(MapPointType type, string id, bool showPopup = true)
    {
        if (Tour is null)
            return;

        GPSData? gps = null;

        // Experience stops take the GPS data of the experience's first anchor, and sound stops
        // take the sound's own GPS data. An Outing stop, or an item that is not found, keeps the
        // new stop's default GPS data.
        switch (type)
        {
            case MapPointType.Gps:
                AddGpsStop();
                return;
            case MapPointType.Experience:
                gps = DataHandler.AllExperiences.FirstOrDefault(e => e.Id == id)?.Anchors.FirstOrDefault()?.GpsData;
                break;
            case MapPointType.Sound:
                gps = DataHandler.AllSounds.FirstOrDefault(s => s.Id == id)?.GpsData;
                break;
            case MapPointType.Outing:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        // The stop's Id is the linked item's id, which UpdatePoint and SetEditPoint later match
        // on.
        CurPoint = new MapPoint
            { OrderNumber = LastIndex(), Id = id, MapPointType = type};
        if (gps is not null)
            CurPoint.GpsData = gps;
        // With the popup, the stop is only staged in CurPoint and joins the tour when AddPoint
        // runs; without it, the stop is added right away.
        if (showPopup)
        {
            IsNewPoint = true;
            AddStopHidden = false;
        }
        else
            Tour.MapPoints.Add(CurPoint);

        CheckForChanges();
    }

    private void ShowPointTypeSelection()
    {
        // Without authorization, or with no sounds, experiences or outings loaded, there is
        // nothing to link. The type choice is skipped and a GPS stop dialog opens.
        if (!DataHandler.Authorized ||
            DataHandler.AllSounds.Count + DataHandler.AllExperiences.Count + DataHandler.AllOutings.Count == 0)
        {
            AddGpsStop();
            return;
        }

        ShowTypeDialog = true;
    }

    private bool ShowTypeDialog { get; set; }

    private void AddGpsStop()
    {
        if (Tour is null)
            return;
        CurPoint = new MapPoint { OrderNumber = LastIndex() };
        IsNewPoint = true;
        AddStopHidden = false;
        CheckForChanges();
    }

    /// <summary>
    /// Next order number: 0 for an empty or null tour, otherwise one above the highest, so stops
    /// numbered 0, 1 and 4 give 5. Gaps are not reused.
    /// </summary>
    private static int LastIndex()
    {
        return Tour?.MapPoints.Count == 0
            ? 0
            : Tour?.MapPoints.Max(p => p.OrderNumber) + 1 ?? 0;
    }

    /// <summary>
    /// Confirms a staged stop: appends it to the tour, passes it to the map to be drawn, then
    /// clears the dialog with an empty stop.
    /// </summary>
    private async void AddPoint()
    {
        if (Tour is null)
            return;

        Tour.MapPoints.Add(CurPoint);

        await JsRuntime.InvokeVoidAsync("Maps.AddPointToMap", CurPoint);

        CurPoint = new MapPoint();
        AddStopHidden = true;

        CheckForChanges();
    }

    public void CheckForChanges()
    {
        // Comparing serialized JSON means that undoing an edit by hand, such as moving a stop down
        // and back up, clears HasEdited again.
        if (Tour?.ToJson() != _initialTour)
            HasEdited = true;
        else
            HasEdited = false;
        UpdateMapRoute();
        StateHasChanged();
    }

    private void UpdatePoint()
    {
        if (Tour is null)
            return;

        // Matches by Id. When no stop has that id, the tour is left unchanged and the dialog still
        // closes.
        var index = Tour.MapPoints.FindIndex(x => x.Id == CurPoint.Id);
        if (index != -1)
            Tour.MapPoints[index] = CurPoint;

        CurPoint = new MapPoint();
        AddStopHidden = true;
        CheckForChanges();
    }

    /// <summary>
    /// Removes the given stop object; the other stops keep their order numbers.
    /// </summary>
    private void DeletePoint(MapPoint point)
    {
        if (Tour is null)
            return;

        Tour.MapPoints.Remove(point);
        CheckForChanges();
    }

    private void DeleteCurPoint()
    {
        if (Tour is null)
            return;

        Tour.MapPoints.Remove(CurPoint);
        CurPoint = new MapPoint();
        AddStopHidden = true;
        CheckForChanges();
    }

    /// <summary>
    /// Uploads the image for the stop in the dialog, CurPoint. Failures go to the image or HTTP
    /// error popups through the two callbacks, and CheckForChanges runs either way.
    /// </summary>
    private async Task UploadImg(InputFileChangeEventArgs e)
    {
        if (Tour is null)
            return;

        IsProcessingImg = true;
        await DataHandler.UploadImageGeneric(
            CurPoint,
            e.File,
            ImageUrls.ImageType.Image480Upload,
            ImageErrorOccurred,
            HttpErrorOccurred
        );
        IsProcessingImg = false;
        CheckForChanges();
    }

    public bool IsProcessingImg { get; set; }


    public void Back()
    {
        Navigation.NavigateTo("WalkingTours");
    }


    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// The optional onClose action is kept until the user closes the popup; OnCloseHttpError runs
    /// it once and then clears it.
    /// </summary>
    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action? onClose = null)
    {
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

    /// <summary>
    /// On success the page leaves for the tour list. On failure the delete popup closes and the
    /// error popup shows instead.
    /// </summary>
    public async void SendToGarbage()
    {
        if (Tour is null)
            return;
        
        var syncResult = await DataHandler.GarbageCosmosEntity(Tour);
        if (!syncResult.IsSuccess())
        {
            HideDeletePopup();
            HttpErrorResult = syncResult;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }

        Navigation.NavigateTo("WalkingTours");
    }

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }
    
    /// <summary>
    /// Tour settings are edited on a deep copy. CloseTourSettings only hides the popup and leaves
    /// the tour as it was, while ApplyTourSettings makes the copy the tour.
    /// </summary>
    private void EditMapPopup()
    {
        EditingTourTemp = Tour.DeepCopy();
        ShowMapEditPopup = true;
        StateHasChanged();
    }

    /// <summary>
    /// DeepCopy of Tour, when the user is editing the tour,
    /// if the user cancels. The changes will not be applied.
    /// </summary>
    private WalkingTour? EditingTourTemp { get; set; }

    private void CloseTourSettings()
    {
        ShowMapEditPopup = false;
        StateHasChanged();
    }

    /// <summary>
    /// The copy becomes the tour object itself, and CheckForChanges then compares it with the
    /// baseline.
    /// </summary>
    private void ApplyTourSettings()
    {
        Tour = EditingTourTemp;
        EditingTourTemp = null;
        ShowMapEditPopup = false;
        CheckForChanges();
    }

    /// <summary>
    /// Moves the stop one place earlier by removing and reinserting it: a stop at index 2 goes to
    /// index 1, and the stop there shifts to 2. Only list positions change, not OrderNumber values.
    /// </summary>
    private void MoveItemUp(MapPoint point)
    {
        if (Tour is null)
            return;

        var index = GetIndex(point);
        if (index == -1)
            return;
        Tour.MapPoints.RemoveAt(index);
        var newInd = index - 1;
        Tour.MapPoints.Insert(newInd, point);
        UpdateMapRoute();
        CheckForChanges();
    }

    /// <summary>
    /// Same as MoveItemUp, but one place later in the list.
    /// </summary>
    private void MoveItemDown(MapPoint point)
    {
        if (Tour is null)
            return;

        var index = GetIndex(point);
        if (index == -1)
            return;
        Tour.MapPoints.RemoveAt(index);
        var newInd = index + 1;
        Tour.MapPoints.Insert(newInd, point);
        UpdateMapRoute();
        CheckForChanges();
    }

    /// <summary>
    /// Matches the stop itself, so two stops linked to the same item each keep their own position.
    /// </summary>
    private int GetIndex(MapPoint point) => Tour?.MapPoints.IndexOf(point) ?? -1;
    /// <summary>
    /// Sends the stops in list order to the map to redraw the route. Being async void, it is not
    /// awaited by its callers.
    /// </summary>
    private async void UpdateMapRoute()
    {
        if (Tour is null)
            return;
        await JsRuntime.InvokeVoidAsync("Maps.CalculateRoute", Tour.MapPoints);
    }

    private void ShowSelection(MapPointType pointType)
    {
        SelectionType = pointType;
        ShowSelectionDialog = true;
        StateHasChanged();
    }

    private bool ShowSelectionDialog { get; set; }

    private MapPointType SelectionType { get; set; }

    /// <summary>
    /// Changes which language PointName and PointDesc read and write.
    /// </summary>
    private void LanguageChanged(Language language)
    {
        CurrentLanguage = language;
        StateHasChanged();
    }

    /// <summary>
    /// Opens the public tour page in a new tab, but only once Save has succeeded.
    /// </summary>
    private async void SaveAndPreview()
    {
        if (Tour is null)
            return;

        if (!await Save())
            return;

        var url = "https://maps.example/WalkingTour/" + Tour.Id;
        await JsRuntime.InvokeVoidAsync("open", url, "_blank");
    }

    /// <summary>
    /// Stop types offered: Gps always, and each other type only when at least one item of it is
    /// loaded.
    /// </summary>
    private MapPointType[] MapPointTypes()
    {
        var validTypes = new List<MapPointType>();
        validTypes.Add(MapPointType.Gps);
        if (DataHandler.AllSounds.Count > 0)
            validTypes.Add(MapPointType.Sound);
        if (DataHandler.AllExperiences.Count > 0)
            validTypes.Add(MapPointType.Experience);
        if (DataHandler.AllOutings.Count > 0)
            validTypes.Add(MapPointType.Outing);

        return validTypes.ToArray();
    }

    /// <summary>
    /// Binds the dialog's name field to the current language's entry in the stop's localized name.
    /// The setter creates the localized string if the stop has none.
    /// </summary>
    public string PointName
    {
        get => CurPoint.NameLoc.Get(CurrentLanguage);
        set
        {
            CurPoint.NameLoc ??= new LocalizedString();
            CurPoint.NameLoc.Set(CurrentLanguage, value);
        }
    }


    /// <summary>
    /// Same as PointName, for the stop's localized description.
    /// </summary>
    public string PointDesc
    {
        get => CurPoint.DescLoc.Get(CurrentLanguage);
        set
        {
            CurPoint.DescLoc ??= new LocalizedString();
            CurPoint.DescLoc.Set(CurrentLanguage, value);
        }
    }
}
