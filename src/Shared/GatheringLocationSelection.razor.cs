/*
 * Blazor picker in which the user first chooses a city and then narrows its locations by search
 * text. Whenever the city or the search text changes, UpdateFiltered rebuilds FilteredLocations
 * and preselects the first match. Select hands the chosen location to the parent through Selected
 * and then clears it, and Cancel raises Canceled.
 */
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SolbeVan.Client.Shared;

public partial class GatheringLocationSelection : ComponentBase
{
    [Inject] IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;

    [Parameter] public List<City>? SelectableCities { get; init; }
    [Parameter] public List<Location>? SelectableLocations { get; init; }

    [Parameter] public EventCallback<Location> Selected { get; init; }
    [Parameter] public EventCallback Canceled { get; init; }

    [Parameter] public string Header { get; set; } = string.Empty;
    [Parameter] public Func<City, string> GetCityName { get; set; } = null!;
    [Parameter] public Func<Location, string> GetLocationName { get; set; } = null!;

    [Parameter] public bool Filterable { get; set; } = true;

    private List<Location> FilteredLocations { get; set; } = new();

    private Location? _selectedLocation;

    private City? _selectedCity;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // At startup every location is listed, but once a filter update runs with no city chosen,
        // the list becomes empty.
        FilteredLocations = SelectableLocations ?? new();
    }

    private void Select()
    {
        if (_selectedLocation == null) return;

        // The callback is not awaited, so the selection is cleared before the parent's handler
        // finishes.
        Selected.InvokeAsync(_selectedLocation);
        _selectedLocation = null;
        StateHasChanged();
    }

    private void Cancel()
    {
        Canceled.InvokeAsync();
        StateHasChanged();
    }

    private string _searchText = "";

    private void TextUpdated(ChangeEventArgs e)
    {
        if (SelectableLocations == null) return;

        // Input is lowercased and trimmed, so "  Park " is stored as "park".
        _searchText = e.Value?.ToString()?.ToLower().Trim() ?? "";
        UpdateFiltered();
    }

    private void UpdateFiltered()
    {
        if (_selectedCity == null)
        {
            FilteredLocations = new();
        }
        else
        {
            // A location is kept only if it belongs to the chosen city and its NameLoc passes
            // AnyContains with the search text.
            FilteredLocations = SelectableLocations?
                                    .Where(l => l.CityId == _selectedCity.Id)
                                    .Where(l => l.NameLoc.AnyContains(_searchText))
                                    .ToList()
                                ?? new();
        }

        // Preselecting the first match lets Select work without a click, but when nothing matches
        // the selection is null and Select does nothing.
        _selectedLocation = FilteredLocations.FirstOrDefault();

        StateHasChanged();
    }

    private void CitySelectionChanged(City city)
    {
        _selectedCity = city;
        UpdateFiltered();
    }

    private void LocationSelectionChanged(Location location)
    {
        // Unlike a city change, this only records the choice and does not refilter or re-render.
        _selectedLocation = location;
    }
}
