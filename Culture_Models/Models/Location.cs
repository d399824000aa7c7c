/*
 * Data model for a named, localised place that may belong to a city through an optional CityId;
 * unlike BusinessLocation it has a garbage flag but no active or template flag.
 */
using Culture_Models.Interfaces;

namespace Culture_Models.Models;

public class Location : ICosmosEntity, ICosmosDate, IGarbage, ICreatedBy, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    public string? CityId { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsGarbage { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
