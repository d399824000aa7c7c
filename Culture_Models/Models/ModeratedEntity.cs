using Culture_Models.Interfaces;
using Culture_Models.Models.CosmosDBModels;

namespace Culture_Models.Models;

/// <summary>
/// A copy of an experience, sound, outing, gathering or business that goes through moderation
/// before it is published. Entity keeps its concrete type through JSON via the polymorphism
/// declared on ICosmosEntity.
/// </summary>
public class ModeratedEntity : CosmosDocument, ICosmosDate, IGarbage
{
    public ICosmosEntity? Entity { get; set; }

    /// <summary>
    /// A new copy starts as a draft that its creator edits.
    /// </summary>
    public ModeratedStatus Status { get; set; } = ModeratedStatus.Draft;

    /// <summary>
    /// The day the creator asks for the entity to go live.
    /// </summary>
    public DateTime RequestedStartDate { get; set; } = DateTime.UtcNow.Date;

    /// <summary>
    /// How long the entity stays live once approved.
    /// </summary>
    public ActiveDuration Duration { get; set; }

    public List<ModerationThread>? Messages { get; set; }

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public DateTime? LastModifiedDate { get; set; }

    public bool IsGarbage { get; set; }

    /// <summary>
    /// The editor shows every status up to Draft: Draft is edited, the others are shown read-only.
    /// The moderated bar names the same four stages from the creator's side: a rejected copy offers
    /// a new draft, an approved one is live, a pending one can be taken back (editing), and a draft
    /// is ready for moderation.
    /// </summary>
    public enum ModeratedStatus
    {
        Approved,
        Rejected,
        Pending,
        Draft,
        Live = Approved,
        Drafting = Rejected,
        Editing = Pending,
        Moderation = Draft
    }

    public enum ActiveDuration
    {
        WEEK,
        MONTH,
        YEAR,
        FOREVER
    }

    public enum MessageSource
    {
        Admin,
        Creator
    }

    /// <summary>
    /// A titled conversation between the creator and the moderators.
    /// </summary>
    public class ModerationThread
    {
        public string Title { get; set; } = string.Empty;

        public List<ModerationMessage>? Messages { get; set; }
    }

    public class ModerationMessage
    {
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// UTC time of posting.
        /// </summary>
        public DateTime Timestamp { get; set; }

        public MessageSource Source { get; set; }
    }
}
