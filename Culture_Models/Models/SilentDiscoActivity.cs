/*
 * An activity content item whose constructor fixes its Type to SilentDisco.
 */
namespace Culture_Models.Models;

public class SilentDiscoActivity : ActivityTypeContent
{
    public SilentDiscoActivity()
    {
        Type = AdditionalContentType.SilentDisco;
    }
}
