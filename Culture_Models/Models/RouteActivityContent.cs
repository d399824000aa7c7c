namespace Culture_Models.Models;

/// <summary>
/// An activity that follows a route. Its content type stays ActivityType.
/// </summary>
public class RouteActivityContent : ActivityTypeContent
{
    public List<GPSData> RoutePoints { get; set; } = new();
}
