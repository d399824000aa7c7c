using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// Something a business offers, such as a dish or a ticket.
/// </summary>
public class LocationItem : ICosmosEntity, IImageUrl
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> SubNameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public string? ImageUrl { get; set; }

    public string? Price { get; set; }
}
