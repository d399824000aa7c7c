using Culture_Models.Interfaces;

namespace Culture_Models.Models;

/// <summary>
/// The visitor flow: four steps that build a tour and end with the tour to share.
/// </summary>
public class VisitorOnboardingProgress : OnboardingProgress
{
    public VisitorOnboardingProgress()
    {
        TotalCount = 4;
    }

    /// <summary>
    /// The tour being built.
    /// </summary>
    public Outing? Data { get; set; }

    /// <summary>
    /// Sounds and points of interest made during the flow, kept here until the tour is published.
    /// </summary>
    public List<ICosmosEntity>? CreatedEntities { get; set; }
}
