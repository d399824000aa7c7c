namespace Culture_Models.Models;

/// <summary>
/// A calendar entry as the event calendar script passes it back; the names follow the script.
/// id is the GatheringEvent's Id.
/// </summary>
public class EventItem
{
    public string id { get; set; } = "";

    public DateTime start { get; set; }

    public DateTime end { get; set; }
}
