namespace Culture_Models;

/// <summary>
/// Which anchor list of an experience is being edited: the live one or the development one.
/// </summary>
public enum EditingFor
{
    Live,
    Dev
}
