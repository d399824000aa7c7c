namespace Culture_Models.Models;

/// <summary>
/// An activity that gatherings are built around.
/// </summary>
public class ActivityTypeContent : AdditionalContent
{
    public ActivityTypeContent()
    {
        Type = AdditionalContentType.ActivityType;
    }

    public ActivityContentType LinkedType { get; set; }
}
