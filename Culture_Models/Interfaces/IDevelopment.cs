namespace Culture_Models.Interfaces;

public interface IDevelopment
{
    /// <summary>
    /// Shown in the development build of the app.
    /// </summary>
    bool IsDevelopment { get; set; }
}
