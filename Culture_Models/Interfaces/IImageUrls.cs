using Culture_Models.Models;

namespace Culture_Models.Interfaces;

/// <summary>
/// An entity with one uploaded image per shape.
/// </summary>
public interface IImageUrls
{
    ImageUrls ImageUrls { get; set; }
}
