namespace Culture_Models.Interfaces;

public interface IActive
{
    /// <summary>
    /// Shown in the live app.
    /// </summary>
    bool IsActive { get; set; }
}
