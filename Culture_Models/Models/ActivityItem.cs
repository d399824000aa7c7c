namespace Culture_Models.Models;

/// <summary>
/// An activity listed for a city. It is a city item with a name of its own, so the city's item
/// helpers (such as the featured check) also take activities.
/// </summary>
public class ActivityItem : CityItem
{
    public string Name { get; set; } = "";
}
