using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// A recurring meet-up around an activity. LinkedId is a location or an outing, as the activity's
/// LinkedType says.
/// </summary>
public class Gathering : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ICreatedBy, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    /// <summary>
    /// Id of the ActivityTypeContent; empty when none is chosen.
    /// </summary>
    public string ActivityId { get; set; } = "";

    public string LinkedId { get; set; } = "";

    /// <summary>
    /// City of the linked location; empty for outings.
    /// </summary>
    public string CityId { get; set; } = "";

    public List<GatheringEvent> GatheringEvents { get; set; } = new();

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsActive { get; set; }

    public bool IsDevelopment { get; set; }

    public bool IsGarbage { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
