using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Net;
using static SolbeVan.Client.Handlers.SharedConstants;
using SharedConstants = SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Pages;

/// <summary>
/// Code-behind for the GatheringView Razor page.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/gatheringview/{GatheringId}")]
public partial class GatheringView
{
    /// <summary>
    /// Gets or sets the gathering id. If <see cref="Gathering"/> is null, a gathering with this id will be retrieved instead.
    /// </summary>
    [Parameter]
    public string GatheringId { get; set; }

    /// <summary>
    /// Gets or sets the gathering this view displays. If this is null, a gathering with the <see cref="GatheringId"/> will be retrieved instead.
    /// </summary>
    [Parameter]
    public Gathering Gathering { get; set; }

    /// <summary>
    /// Gets or sets the moderated id. The edit button of the gathering card is only shown when this is empty.
    /// </summary>
    [Parameter]
    public string ModeratedId { get; set; }

    /// <summary>
    /// Gets or sets a render segment displayed in the header of the gathering view.
    /// </summary>
    [Parameter]
    public RenderFragment HeaderContent { get; set; }

    /// <summary>
    /// Gets or sets a render segment displayed at the bottom of the gathering view.
    /// </summary>
    [Parameter]
    public RenderFragment TailContent { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IStringLocalizer<GeneralLocalization> Loc { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private DataBaseHandler DataHandler { get; set; }
    private SyncRequestResponse HttpErrorResult { get; set; }
    private bool HttpErrorHidden { get; set; } = true;

    private Language Language { get; set; }
        
    public ActivityTypeContent SelectedActivity { get; set; }
    private ICosmosEntity SelectedLinkedEntity { get; set; }
    public City SelectedCity { get; set; }
    public Outing SelectedOuting { get; set; }

    private bool ImageErrorHidden { get; set; } = true;
    private ImageError ImageError { get; set; }

    private List<Location> Locations { get; set; } = new();
    private List<ActivityTypeContent> Activities { get; set; } = new();

    private bool _newGathering;

    protected override async Task OnInitializedAsync()
    {
        // Gathering is never fetched here, so the page shows only the loader or the not-authorized
        // view.
        if(!await DataHandler.IsUserAuthenticated()) return;

        // Must run before AllLocations and AllAdditionalContent are read below, or those lists
        // would be empty or stale.
        await DataHandler.Load(CosmosEntityType.Country, CosmosEntityType.Location, CosmosEntityType.Activity, CosmosEntityType.City, CosmosEntityType.Team);

        if (Gathering == null)
        {
            var gatheringQuery = await DataHandler.GetGatheringById(GatheringId);
            if (gatheringQuery != null)
                Gathering = gatheringQuery;
            else
            {
                // Gathering stays null, so the markup keeps showing the loader behind the error
                // dialog.
                HttpErrorOccurred(new SyncRequestResponse(false, HttpStatusCode.NotFound, GeneralLocalization.IdNotFoundError));
                return;
            }
        }

        Locations = DataHandler.AllLocations;
        Activities = DataHandler.AllAdditionalContent.OfType<ActivityTypeContent>().ToList();

        if (!string.IsNullOrWhiteSpace(Gathering.ActivityId))
        {
            SelectedActivity = await DataHandler.GetActivityById(Gathering.ActivityId);
        }

        // A missing activity or LinkedType falls to the location branch. This switch must match
        // the one in the markup, which also throws on any other type.
        switch (SelectedActivity?.LinkedType)
        {
            case ActivityContentType.Location:
            case null:
                SelectedLinkedEntity = await DataHandler.GetLocationById(Gathering.LinkedId);
                // The city is fetched only when a location was found, so SelectedCity stays null
                // otherwise.
                if (SelectedLinkedEntity is Location location)
                {
                    SelectedCity = await DataHandler.GetCityById(location.CityId);
                }
                break;
            case ActivityContentType.Outings:
                SelectedLinkedEntity = await DataHandler.GetOutingById(Gathering.LinkedId);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    private void Back()
    {
        Navigation.NavigateTo($"gatherings");
    }

    private void HttpErrorOccurred(SyncRequestResponse httpResponse, Action onClose = null)
    {
        // The callback runs once, when the dialog closes, and OnCloseHttpError then clears it.
        OnCloseHttp = onClose;
        HttpErrorResult = httpResponse;
        HttpErrorHidden = false;
        StateHasChanged();
    }

    private Action OnCloseHttp { get; set; }

    private void OnCloseHttpError()
    {
        OnCloseHttp?.Invoke();
        OnCloseHttp = null;
        HttpErrorHidden = true;
    }
    
    private void OnLanguageChanged(Language language)
    {
        // Cards read Language for NameLoc.Get, so a re-render is needed to update the item names.
        Language = language;
        StateHasChanged();
    }

    private string LocationHeader
    {
        get
        {
            // With a city, the header is the Location label followed by the city name in square
            // brackets.
            if (SelectedCity != null)
            {
                return $"{GeneralLocalization.Location} [{SelectedCity.Name}]";
            }

            return GeneralLocalization.Location;
        }
    }

}
