namespace Culture_Models.Interfaces;

/// <summary>
/// An entity that is moved to the trash before it is deleted for good.
/// </summary>
public interface IGarbage
{
    bool IsGarbage { get; set; }
}
