namespace Culture_Models.Models;

/// <summary>
/// A city's link to an experience, sound or outing.
/// </summary>
public class CityItem
{
    public string Id { get; set; } = "";

    public bool IsFeatured { get; set; }
}
