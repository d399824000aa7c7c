namespace Culture_Models.Models.Simplified;

/// <summary>
/// A plain rotation, editable in place. A new one is the identity (no rotation).
/// </summary>
public class Quaternion
{
    public float X { get; set; }

    public float Y { get; set; }

    public float Z { get; set; }

    public float W { get; set; } = 1;
}
