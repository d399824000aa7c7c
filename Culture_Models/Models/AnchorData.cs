namespace Culture_Models.Models;

/// <summary>
/// An experience's link to an anchor, with the anchor's position copied when it was linked.
/// </summary>
public class AnchorData
{
    public string AnchorId { get; set; } = "";

    public GPSData? GpsData { get; set; }
}
