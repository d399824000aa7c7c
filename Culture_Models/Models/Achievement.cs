using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// An achievement the app awards in stages.
/// </summary>
public class Achievement : ICosmosEntity, ICosmosDate, ICosmosActivate, ICreatedBy, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Null until a name is first entered.
    /// </summary>
    public Dictionary<Language, string>? NameLoc { get; set; }

    public Dictionary<Language, string>? DescLoc { get; set; }

    public ImageUrls ImageUrls { get; set; } = new();

    public string? SeasonalId { get; set; }

    /// <summary>
    /// How often progress towards the achievement starts over.
    /// </summary>
    public ResetInterval ResetInterval { get; set; }

    public List<AchievementStage> AchievementStages { get; set; } = new();

    public string? ReferenceId { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsActive { get; set; }

    public bool IsDevelopment { get; set; }

    public string? CreatedBy { get; set; }

    public string? Team { get; set; }
}
