namespace Culture_Models.Models;

/// <summary>
/// One entry of an outing: a link to another entity, with the place it is shown at.
/// </summary>
public class ContentItem
{
    public enum ContentType
    {
        Experience,
        Sound,
        Outing,
        Induction,
        Business,
        Gps,
        Image,
        AdditionalContent,
        City,

        BusinessLocation = Business
    }

    /// <summary>
    /// Id of the linked entity.
    /// </summary>
    public string Id { get; set; } = "";

    public ContentType Type { get; set; }

    public ItemLocation? ItemLocation { get; set; }
}
