using Culture_Models.Interfaces;

namespace Culture_Models.Models;

public class Experience : ICosmosEntity, ICosmosDate, ICosmosActivate, IGarbage, ITemplate, ICreatedBy, IQrCode, IImageUrls
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public Dictionary<Language, string> NameLoc { get; set; } = new();

    public Dictionary<Language, string> DescLoc { get; set; } = new();

    public ImageUrls ImageUrls { get; set; } = new();

    /// <summary>
    /// Anchors used by the live app.
    /// </summary>
    public List<AnchorData> Anchors { get; set; } = new();

    /// <summary>
    /// Anchors used by the development app.
    /// </summary>
    public List<AnchorData> DevAnchors { get; set; } = new();

    /// <summary>
    /// Ids of the heading content shown with the experience.
    /// </summary>
    public List<string> Headings { get; set; } = new();

    /// <summary>
    /// Key of the Unity scene.
    /// </summary>
    public string? Key { get; set; }

    /// <summary>
    /// Name of the Unity scene; also the key of the usage counts.
    /// </summary>
    public string? SceneName { get; set; }

    /// <summary>
    /// Distance in metres at which the AR view can be entered.
    /// </summary>
    public float EnterArRange { get; set; }

    /// <summary>
    /// Playable at once, without anchors.
    /// </summary>
    public bool QuickPlay { get; set; }

    /// <summary>
    /// Featured among the quick-play experiences.
    /// </summary>
    public bool QuickPlayIsFeatured { get; set; }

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
