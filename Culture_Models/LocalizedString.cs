using Culture_Models.Models;

/// <summary>
/// A text per language. In the global namespace so that it wins over
/// Microsoft.Extensions.Localization.LocalizedString in files that import both.
/// </summary>
public class LocalizedString : Dictionary<Language, string>
{
}
