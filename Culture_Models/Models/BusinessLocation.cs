/*
 * Data model for a business location stored as a Cosmos entity: a name and description localised
 * per Language, images, a GPS position, priced LocationItem entries and the ids of its headings.
 * Each new instance gets a fresh GUID string id and a UTC creation time, and separate flags mark
 * it active, development-only, binned or a template.
 */
using Culture_Models.Interfaces;

namespace Culture_Models.Models;

public class BusinessLocation : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ITemplate, ICreatedBy, IQrCode, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    /// <summary>
    /// Starts as a GPSData at 0, 0 rather than null, unlike City.GpsData, so a business without a
    /// set position still has one.
    /// </summary>
    public GPSData GpsData { get; set; } = new();

    public List<LocationItem> Items { get; set; } = new();

    /// <summary>
    /// Ids of the heading content shown with the business.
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
