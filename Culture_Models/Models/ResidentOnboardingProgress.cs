namespace Culture_Models.Models;

/// <summary>
/// The resident flow: three steps that set up a gathering and end with its waitlist to share.
/// </summary>
public class ResidentOnboardingProgress : OnboardingProgress
{
    public ResidentOnboardingProgress()
    {
        TotalCount = 3;
    }

    /// <summary>
    /// The gathering being built.
    /// </summary>
    public Gathering? Data { get; set; }

    public string ActivityId { get; set; } = string.Empty;
}
