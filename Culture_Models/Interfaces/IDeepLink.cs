namespace Culture_Models.Interfaces;

/// <summary>
/// An entity that can be opened directly in the app through a link.
/// </summary>
public interface IDeepLink
{
    string? DeepLink { get; set; }
}
