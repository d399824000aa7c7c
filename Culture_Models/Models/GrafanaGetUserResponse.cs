namespace Culture_Models.Models;

/// <summary>
/// The signed-in user as known to the analytics service.
/// </summary>
public class GrafanaGetUserResponse
{
}
