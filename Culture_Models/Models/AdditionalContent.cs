using System.Text.Json.Serialization;
using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// Content shown alongside other entities. A plain instance is heading content; the subtypes are
/// activities. The "$type" discriminator keeps the concrete type through the API, so lists read
/// back as AdditionalContent can be filtered with OfType.
/// </summary>
[JsonDerivedType(typeof(AdditionalContent), nameof(AdditionalContent))]
[JsonDerivedType(typeof(ActivityTypeContent), nameof(ActivityTypeContent))]
[JsonDerivedType(typeof(RouteActivityContent), nameof(RouteActivityContent))]
[JsonDerivedType(typeof(SilentDiscoActivity), nameof(SilentDiscoActivity))]
public class AdditionalContent : ICosmosEntity, ICosmosDate, IActive, ICreatedBy, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public AdditionalContentType Type { get; set; } = AdditionalContentType.Heading;

    /// <summary>
    /// Plain name, refreshed from NameLoc on every save.
    /// </summary>
    public string Name { get; set; } = "";

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsActive { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
