namespace Culture_Models.Models;

/// <summary>
/// A partner logo shown with a team.
/// </summary>
public class SupportedLogoUrls
{
    public string? LogoUrl { get; set; }

    public string? CompanyName { get; set; }
}
