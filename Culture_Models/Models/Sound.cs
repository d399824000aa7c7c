using Culture_Models.Interfaces;

namespace Culture_Models.Models;

public class Sound : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ITemplate, ICreatedBy, IQrCode, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    /// <summary>
    /// The uploaded audio file per language.
    /// </summary>
    public Dictionary<Language, string> UrlLoc { get; set; } = new();

    /// <summary>
    /// The original file name of each uploaded audio file.
    /// </summary>
    public Dictionary<Language, string> FileNameLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    public GPSData GpsData { get; set; } = new();

    public string? Address { get; set; }

    /// <summary>
    /// Ids of the heading content shown with the sound.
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
