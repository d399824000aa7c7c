using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// What a walking tour stop is: a free GPS point, or a link to an experience, sound or outing.
/// Custom is the same as Gps.
/// </summary>
public enum MapPointType
{
    Gps,
    Experience,
    Sound,
    Outing,

    Custom = Gps
}

/// <summary>
/// A stop on a walking tour. For linked stops, Id is the id of the linked entity.
/// </summary>
public class MapPoint : ICosmosEntity, IImageUrl
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public MapPointType MapPointType { get; set; }

    /// <summary>
    /// Position of the stop in the tour.
    /// </summary>
    public int OrderNumber { get; set; }

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public string? ImageUrl { get; set; }

    public GPSData GpsData { get; set; } = new();

    public string? Address { get; set; }
}
