namespace Culture_Models.Interfaces;

public interface ITemplate
{
    /// <summary>
    /// A template is copied, not edited, when a user starts from it.
    /// </summary>
    bool IsTemplate { get; set; }
}
