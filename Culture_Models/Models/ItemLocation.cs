namespace Culture_Models.Models;

/// <summary>
/// A place found by the map search.
/// </summary>
public class ItemLocation
{
    public string? LocationDisplayName { get; set; }

    public string? Address { get; set; }

    public GPSData GpsData { get; set; } = new();
}
