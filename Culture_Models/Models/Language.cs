namespace Culture_Models.Models;

/// <summary>
/// Content language. The lower-case codes are the stored names; the English names are aliases
/// of the same values. None and its aliases mean "no particular language": a lookup with them
/// takes whichever text is there.
/// </summary>
public enum Language
{
    en,
    sv,
    fi,

    English = en,
    Swedish = sv,
    Finnish = fi,

    None = -1,
    Any = None,
    Null = None,
    Neutral = None,
    Default = None
}
