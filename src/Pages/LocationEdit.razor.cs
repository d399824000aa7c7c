/*
 * Provides an admin-only Blazor page that creates a new Location or edits an existing one.
 * OnInitializedAsync loads cities and locations through DataBaseHandler. It then either starts a
 * blank Location or fetches the stored one, keeping a JSON snapshot and editing a deep copy. Child
 * components report edits through CheckForChanges, which compares the current JSON with the
 * snapshot to enable saving. Saving syncs a copy and navigates back, and deleting sends the entity
 * to garbage and opens the list. Load, save, delete and image errors all surface through popups
 * rendered after the authorization view.
 */
using System.Net;
using System.Text.Json;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Interfaces;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedConstants = SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages;

/// <summary>
/// The add route and the edit route without an id both leave LocationId empty, so both open the
/// page in create mode.
/// </summary>
[Route("/locationadd")]
[Route("/locationedit")]
[Route("/locationedit/{LocationId}")]
[Authorize]
public class LocationEdit : ComponentBase, IEditPage
{
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private DataBaseHandler DataHandler { get; set; }
    [Parameter] public string LocationId { get; set; }

    /// <summary>
    /// Working copy bound to the cards; it stays null when the user is not authenticated or the id
    /// is not found, and the Loader is shown instead.
    /// </summary>
    private Location Location { get; set; }

    private Language Language { get; set; }
    public bool HttpErrorHidden { get; set; } = true;
    public bool ImageErrorHidden { get; set; } = true;
    /// <summary>
    /// Baseline for change detection; in create mode it stays empty, so any serialized Location
    /// differs from it.
    /// </summary>
    private string _initialLocation = string.Empty;
    private IDisposable _navRegistration;
    private SharedConstants.SyncRequestResponse HttpErrorResult { get; set; }
    private ImageError ImageError { get; set; }
    private bool HasEdited { get; set; }
    /// <summary>
    /// True in create mode; it selects the page title, hides the delete buttons, is passed as the
    /// create flag when syncing and sends Back to the list.
    /// </summary>
    private bool _newLocation;

    /// <summary>
    /// Sequence numbers are fixed per source position, so the two title branches use separate
    /// numbers (0 to 2 and 3 to 5) for the diff to tell them apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_newLocation)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", new RenderFragment(title =>
            {
                title.AddContent(2, GeneralLocalization.LocationAdd);
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<PageTitle>(3);
            builder.AddAttribute(4, "ChildContent", new RenderFragment(title =>
            {
                title.AddContent(5, GeneralLocalization.LocationEdit);
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<AuthorizeView>(6);
        builder.AddAttribute(7, "Policy", "Admin");
        // The mobile and desktop bars receive identical processing state, save-enabled flag and
        // callbacks, so both trigger the same save, back and delete logic.
        builder.AddAttribute(8, "Authorized", new RenderFragment<AuthenticationState>(context => content =>
        {
            if (Location != null)
            {
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "mainView");
                content.OpenComponent<MobileEditTopBar>(11);
                content.AddAttribute(12, "IsProcessing", IsProcessing);
                content.AddAttribute(13, "SaveButtonEnabled", HasEdited);
                content.AddAttribute(14, "HideDeleteButton", _newLocation);
                content.AddAttribute(15, "Back", EventCallback.Factory.Create(this, Back));
                content.AddAttribute(16, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                content.AddAttribute(17, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                // Passes the garbage flag of the current Location through to the bar.
                content.AddAttribute(18, "ForceDelete", Location.IsGarbage);
                content.CloseComponent();
                content.AddMarkupContent(19, "\n                ");
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "list-spacer viewVertical");
                content.OpenComponent<DesktopEditBar>(22);
                content.AddAttribute(23, "IsProcessing", IsProcessing);
                content.AddAttribute(24, "SaveButtonEnabled", HasEdited);
                content.AddAttribute(25, "HideDeleteButton", _newLocation);
                content.AddAttribute(26, "Back", EventCallback.Factory.Create(this, Back));
                content.AddAttribute(27, "Save", EventCallback.Factory.Create(this, SaveAndReturn));
                content.AddAttribute(28, "Remove", EventCallback.Factory.Create(this, ShowDeletePopup));
                content.AddAttribute(29, "ForceDelete", Location.IsGarbage);
                content.CloseComponent();
                content.AddMarkupContent(30, "\n                    ");
                content.OpenElement(31, "div");
                content.AddAttribute(32, "class", "cardView");
                content.OpenComponent<LocationCard>(33);
                content.AddAttribute(34, "Location", Location);
                content.AddAttribute(35, "Language", Language);
                content.AddAttribute(36, "OnLanguageChanged", new Action<Language>(OnLanguageChanged));
                content.AddAttribute(37, "ImageErrorOccurred", new Action<ImageError>(ImageErrorOccurred));
                content.AddAttribute(38, "HttpErrorOccurred", new Action<SharedConstants.UrlRequestResponse, Action?>(HttpErrorOccurred));
                content.AddAttribute(39, "ChangeCallback", EventCallback.Factory.Create(this, CheckForChanges));
                content.AddAttribute(40, "Page", SharedConstants.PageType.LocationEdit);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(41, "\n                    ");
                content.OpenElement(42, "div");
                content.AddAttribute(43, "class", "verticalGroup tinyGap");
                content.OpenElement(44, "div");
                content.AddAttribute(45, "class", "viewHorizontal");
                content.OpenComponent<ItemCard<City>>(46);
                content.AddAttribute(47, "Editable", true);
                content.AddAttribute(48, "Header", GeneralLocalization.City);
                content.AddAttribute(49, "Item", SelectedCity);
                content.AddAttribute(50, "GetItemName", new Func<City, string>(GetCityName));
                content.AddAttribute(51, "ChangeItemRequested", new Action(ChangeCityRequested));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                // The city picker is drawn only after ChangeCityRequested sets the flag, and is
                // removed again by ChangeCity or CancelChangeCity.
                if (ShowCitySelection)
                {
                    content.OpenComponent<CosmosEntitySelection<City>>(52);
                    content.AddAttribute(53, "Filter", new Func<List<City>, string, List<City>>(FilterCities));
                    content.AddAttribute(54, "Header", GeneralLocalization.CitySelect);
                    content.AddAttribute(55, "GetName", new Func<City, string>(GetSelectableCityName));
                    // AllCities is available here because OnInitializedAsync loads the City
                    // entities before Location is assigned.
                    content.AddAttribute(56, "SelectableObjects", DataHandler.AllCities);
                    content.AddAttribute(57, "Selected", new Action<City>(ChangeCity));
                    content.AddAttribute(58, "Canceled", new Action(CancelChangeCity));
                    content.CloseComponent();
                }
            }
            else
            {
                content.OpenComponent<Loader>(59);
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(60, "NotAuthorized", new RenderFragment<AuthenticationState>(context => content =>
        {
            content.OpenComponent<NotAuthorizedView>(61);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        // The popups sit outside AuthorizeView, so a not-found error raised during initialization
        // shows while the Loader is still displayed.
        builder.AddMarkupContent(62, "\n\n\n");
        builder.OpenComponent<HttpError>(63);
        builder.AddAttribute(64, "ErrorHidden", HttpErrorHidden);
        builder.AddAttribute(65, "HttpResponseMessage", HttpErrorResult);
        builder.AddAttribute(66, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseHttpError));
        builder.CloseComponent();
        builder.AddMarkupContent(67, "\n\n");
        builder.OpenComponent<ImageUploadError>(68);
        builder.AddAttribute(69, "ErrorHidden", ImageErrorHidden);
        builder.AddAttribute(70, "ImageError", ImageError);
        builder.AddAttribute(71, "CloseCallback", EventCallback.Factory.Create<MouseEventArgs>(this, HideImageError));
        builder.CloseComponent();
        builder.AddMarkupContent(72, "\n\n");
        builder.OpenComponent<DeletePopup>(73);
        builder.AddAttribute(74, "Hidden", DeletePopupHidden);
        builder.AddAttribute(75, "CloseCallback", EventCallback.Factory.Create(this, HideDeletePopup));
        builder.AddAttribute(76, "Delete", EventCallback.Factory.Create(this, SendToGarbage));
        // The null-conditional lets the delete popup render before Location exists.
        builder.AddAttribute(77, "Name", Location?.NameLoc.Get(Language));
        builder.CloseComponent();
    }

    private static string GetCityName(City city)
    {
        return city.Name;
    }

    private static string GetSelectableCityName(City city)
    {
        return city.Name;
    }

    /// <summary>
    /// string.Contains is ordinal and case-sensitive, so the term "don" matches "London" but "lon"
    /// does not.
    /// </summary>
    private static List<City> FilterCities(List<City> list, string searchTerm)
    {
        return list.Where(l => l.Name.Contains(searchTerm)).ToList();
    }

    private void HideImageError()
    {
        ImageErrorHidden = true;
    }

    protected override async Task OnInitializedAsync()
    {
        if (!await DataHandler.IsUserAuthenticated())
            return;

        // Both entity types are loaded before any lookup below, which reads from the handler.
        await DataHandler.Load(CosmosEntityType.City, CosmosEntityType.Location);

        if (string.IsNullOrEmpty(LocationId))
        {
            Location = new();
            DataHandler.RegisterCreator(Location);
            _newLocation = true;
            return;
        }

        // For an unknown id the Location stays null, and a NotFound error popup is raised instead.
        var loc = await DataHandler.GetLocationById(LocationId);
        if (loc == null)
        {
            HttpErrorOccurred(new(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
            return;
        }
        // The snapshot is taken from the fetched object before copying, so edits made to the copy
        // never move the baseline.
        _initialLocation = loc.ToJson();
        Location = loc.DeepCopy();
        // Resolves the city shown in the city card from the stored CityId.
        SelectedCity = await DataHandler.GetCityById(Location.CityId);
    }

    public City SelectedCity { get; set; }

    /// <summary>
    /// Declared async void, so callers cannot await it; IsProcessing is raised for the bars while
    /// the sync runs.
    /// </summary>
    public async void SaveAndReturn()
    {
        if (Location is null)
            return;
        IsProcessing = true;
        var result = await DataHandler.SyncCosmosEntity(Location.DeepCopy(), _newLocation);

        // On failure the page stays open with the edits intact and the error popup shown.
        if (!result.IsSuccess())
        {
            IsProcessing = false;
            HttpErrorOccurred(result);
            return;
        }

        // Cleared before Back so that a freshly created Location navigates to its view page
        // instead of the list.
        _newLocation = false;

        IsProcessing = false;
        StateHasChanged();
        Back();
    }

    /// <summary>
    /// Falls back to the list when there is no saved entity to view, for example in create mode or
    /// after a failed load.
    /// </summary>
    public void Back()
    {
        if(_newLocation || Location == null)
            Navigation.NavigateTo("locations");
        else
            Navigation.NavigateTo("locationview/" + Location.Id);
    }

    public bool IsProcessing { get; set; }

    private void ImageErrorOccurred(ImageError imageError)
    {
        ImageError = imageError;
        ImageErrorHidden = false;
        StateHasChanged();
    }

    /// <summary>
    /// The optional onClose action is kept until the popup is dismissed.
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
    /// The stored action is cleared right after running, so it fires at most once per error.
    /// </summary>
    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }

    /// <summary>
    /// A full JSON comparison means that reverting an edit by hand disables saving again; in create
    /// mode the result is always true.
    /// </summary>
    public void CheckForChanges()
    {
        var json = Location.ToJson();
        HasEdited = _initialLocation != json;
        StateHasChanged();
    }

    private void ChangeCityRequested()
    {
        ShowCitySelection = true;
        StateHasChanged();
    }

    public bool ShowCitySelection { get; set; }

    /// <summary>
    /// A null selection stores an empty CityId; CheckForChanges then also triggers the re-render.
    /// </summary>
    private void ChangeCity(City? city)
    {
        if (Location is null)
            return;
        Location.CityId = city?.Id ?? "";
        SelectedCity = city;
        ShowCitySelection = false;
        CheckForChanges();
    }

    private void CancelChangeCity()
    {
        ShowCitySelection = false;
        StateHasChanged();
    }

    private void ShowDeletePopup()
    {
        DeletePopupHidden = false;
    }

    private void HideDeletePopup()
    {
        DeletePopupHidden = true;
    }

    public bool DeletePopupHidden { get; set; } = true;

    /// <summary>
    /// On success it goes to the list; on failure it closes the delete popup first so the error
    /// popup is not hidden behind it.
    /// </summary>
    public async void SendToGarbage()
    {
        if (Location is null)
            return;

        var result = await DataHandler.GarbageCosmosEntity(Location);
        if (!result.IsSuccess())
        {
            HideDeletePopup();
            HttpErrorResult = result;
            HttpErrorHidden = false;
            StateHasChanged();
            return;
        }

        Navigation.NavigateTo("locations");
    }

    /// <summary>
    /// The language choice drives both the LocationCard content and the name shown in the delete
    /// popup.
    /// </summary>
    private void OnLanguageChanged(Language language)
    {
        Language = language;
        StateHasChanged();
    }
}
