namespace Culture_Models.Models;

/// <summary>
/// One scheduled time of a gathering. Its Id is also the id of its calendar entry.
/// </summary>
public class GatheringEvent
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public string? DeepLink { get; set; }

    public bool IsFeatured { get; set; }
}
