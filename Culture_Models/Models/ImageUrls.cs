namespace Culture_Models.Models;

/// <summary>
/// The uploaded images of an entity, one URL per image shape.
/// </summary>
public class ImageUrls
{
    public string? Portrait { get; set; }

    public string? Landscape { get; set; }

    public string? Background { get; set; }

    public string? ThreeByTwo { get; set; }

    public string? Square { get; set; }

    /// <summary>
    /// Image kinds for upload and display. The first seven names are the distinct kinds; the
    /// names after them are aliases by shape: the 480 px, sound, location, thumbnail and primary
    /// images are portraits, wide and headline images are landscapes, and icons, logos, crops and
    /// full images are squares. Wallpaper is the Background image.
    /// </summary>
    public enum ImageType
    {
        Portrait,
        Landscape,
        Wallpaper,
        ThreeByTwo,
        Square,
        PortraitSecondary,
        IconBw,

        PortraitPrimary = Portrait,
        Primary = Portrait,
        Small480 = Portrait,
        _480 = Portrait,
        image480 = Portrait,
        Image480Upload = Portrait,
        Sound = Portrait,
        Location = Portrait,
        Thumbnail = Portrait,
        THUMB = Portrait,

        Wide = Landscape,
        Headline = Landscape,

        IconColor = Square,
        Logo = Square,
        Crop = Square,
        FULL = Square
    }
}
