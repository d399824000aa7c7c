namespace Culture_Models.Models;

/// <summary>
/// Helpers for the per-language text dictionaries (NameLoc, DescLoc, UrlLoc, ...).
/// </summary>
public static class LanguageExtensions
{
    /// <summary>
    /// The text for the language. When that language has no entry, the first stored text is
    /// returned instead, and "" when there is none.
    /// </summary>
    public static string Get(this Dictionary<Language, string>? loc, Language language)
    {
        if (loc == null)
        {
            return "";
        }

        if (loc.TryGetValue(language, out var text))
        {
            return text;
        }

        return loc.Values.FirstOrDefault() ?? "";
    }

    public static void Set(this Dictionary<Language, string> loc, Language language, string value)
    {
        loc[language] = value;
    }

    /// <summary>
    /// True when the text of any language contains the term, ignoring case.
    /// </summary>
    public static bool AnyContains(this Dictionary<Language, string>? loc, string term)
    {
        return loc != null && loc.Values.Any(text => text != null && text.Contains(term, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Maps a culture code such as "sv-SE" to its language. Unknown or missing codes give English.
    /// </summary>
    public static Language CultureToLanguage(this string? cultureCode)
    {
        var code = (cultureCode ?? "").Split('-')[0].Trim().ToLowerInvariant();

        return code switch
        {
            "sv" => Language.sv,
            "fi" => Language.fi,
            _ => Language.en
        };
    }
}
