/*
 * Data model for a city: a name, images, separate CityItem lists for experiences, sounds and
 * outings, and ActivityItem entries. The business tests link a business to a city by putting a
 * CityItem carrying the business id into Experiences, and mark that entry featured through
 * IsFeatured.
 */
using Culture_Models.Interfaces;

namespace Culture_Models.Models;

public class City : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ICreatedBy, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = "";

    public ImageUrls ImageUrls { get; set; } = new();

    public List<CityItem> Experiences { get; set; } = new();

    public List<CityItem> Sounds { get; set; } = new();

    public List<CityItem> Outings { get; set; } = new();

    public List<ActivityItem> Activities { get; set; } = new();

    /// <summary>
    /// Centre of the city, where its maps open.
    /// </summary>
    public GPSData? GpsData { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsActive { get; set; }

    public bool IsDevelopment { get; set; }

    public bool IsGarbage { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
