namespace Culture_Models.Models;

/// <summary>
/// What an activity links to. A gathering of a Place activity is linked to a location, one of an
/// Event activity to an outing; Location, Outing and Outings are the names the gathering pages
/// use for these two. Content and Collection are offered for route activities.
/// </summary>
public enum ActivityContentType
{
    Place,
    Event,
    Content,
    Collection,
    Gathering,
    Route,

    Location = Place,
    Outing = Event,
    Outings = Event
}
