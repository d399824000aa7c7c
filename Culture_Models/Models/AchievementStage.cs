namespace Culture_Models.Models;

/// <summary>
/// One stage of an achievement: reaching StageAmount gives the reward bundle.
/// </summary>
public class AchievementStage
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public int StageAmount { get; set; }

    public string? RewardBundleId { get; set; }
}
