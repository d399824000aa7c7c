using Culture_Models.Interfaces;
using Culture_Models.Models.Simplified;

namespace Culture_Models.Models;

/// <summary>
/// One placement of an anchor. Manually added GPS placements are dummies with a "GPS-" id.
/// </summary>
public class SpatialAnchor : IActive
{
    public string SpatialAnchorId { get; set; } = "";

    /// <summary>
    /// Shown for Scene anchors.
    /// </summary>
    public string? Name { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Display name of whoever placed it.
    /// </summary>
    public string CreatedBy { get; set; } = "";

    public bool IsActive { get; set; }

    /// <summary>
    /// Added by hand rather than placed in the app; only these can be deleted in the dashboard.
    /// </summary>
    public bool IsDummy { get; set; }

    public GPSData GpsData { get; set; } = new();

    public Vector3 OriginOffset { get; set; } = new();

    public Quaternion RotationOffset { get; set; } = new();
}
