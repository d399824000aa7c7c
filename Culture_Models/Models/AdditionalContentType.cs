namespace Culture_Models.Models;

/// <summary>
/// Kind of additional content. Header and ActivityType are other names for Heading and Activity:
/// the content list filters by the one name and the delete clean-up switches on the other.
/// </summary>
public enum AdditionalContentType
{
    /// <summary>
    /// A heading (category) that experiences, sounds and outings list by id.
    /// </summary>
    Heading,
    Activity,
    SilentDisco,

    /// <summary>
    /// A heading for business locations.
    /// </summary>
    LocationHeadings,

    Header = Heading,
    ActivityType = Activity
}
