namespace Culture_Models.Models.Simplified;

/// <summary>
/// A plain position, editable in place.
/// </summary>
public class Vector3
{
    public float X { get; set; }

    public float Y { get; set; }

    public float Z { get; set; }
}
