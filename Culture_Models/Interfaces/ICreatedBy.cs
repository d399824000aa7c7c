namespace Culture_Models.Interfaces;

public interface ICreatedBy
{
    /// <summary>
    /// Id of the user who created the entity.
    /// </summary>
    string? CreatedBy { get; set; }

    /// <summary>
    /// Id of the team that was active when the entity was created.
    /// </summary>
    string? Team { get; set; }
}
