namespace Culture_Models.Models;

/// <summary>
/// How far a user has come through one onboarding flow. The flow is finished when Progress
/// reaches TotalCount.
/// </summary>
public abstract class OnboardingProgress : UserData
{
    public int Progress { get; set; }

    public int TotalCount { get; set; }

    public string CityId { get; set; } = string.Empty;
}
