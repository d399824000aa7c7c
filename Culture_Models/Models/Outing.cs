using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// A set of experiences, sounds and other content to be visited together.
/// </summary>
public class Outing : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ITemplate, ICreatedBy, IQrCode, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    public List<ContentItem> OutingContent { get; set; } = new();

    /// <summary>
    /// The content is meant to be visited in the listed order.
    /// </summary>
    public bool IsOrdered { get; set; }

    /// <summary>
    /// Ids of the heading content shown with the outing.
    /// </summary>
    public List<string> Headings { get; set; } = new();

    public string? DeepLink { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsActive { get; set; }

    public bool IsDevelopment { get; set; }

    public bool IsGarbage { get; set; }

    public bool IsTemplate { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
