namespace Culture_Models.Interfaces;

/// <summary>
/// An entity with a single uploaded image.
/// </summary>
public interface IImageUrl
{
    string? ImageUrl { get; set; }
}
