using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// A place in the real world that experiences attach to, with its spatial anchor placements.
/// </summary>
public class Anchor : ICosmosEntity, ICosmosDate, ICreatedBy
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = "";

    public AnchorType Type { get; set; }

    public GPSData GpsData { get; set; } = new();

    /// <summary>
    /// Null until the first placement is added.
    /// </summary>
    public List<SpatialAnchor>? SpatialAnchors { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
