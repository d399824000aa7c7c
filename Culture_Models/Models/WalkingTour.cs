using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// A tour of stops on a map.
/// </summary>
public class WalkingTour : ICosmosEntity, ICosmosDate, IGarbage, ITemplate
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = "";

    public string? Desc { get; set; }

    /// <summary>
    /// The stops are meant to be visited in list order.
    /// </summary>
    public bool PointsOrdered { get; set; }

    public List<MapPoint> MapPoints { get; set; } = new();

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsGarbage { get; set; }

    public bool IsTemplate { get; set; }
}
