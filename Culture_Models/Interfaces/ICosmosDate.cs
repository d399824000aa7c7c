namespace Culture_Models.Interfaces;

/// <summary>
/// Dates used for sorting by recency and for the save-conflict check.
/// </summary>
public interface ICosmosDate
{
    DateTime CreateDate { get; set; }

    /// <summary>
    /// Null until the first update is saved.
    /// </summary>
    DateTime? LastModifiedDate { get; set; }
}
