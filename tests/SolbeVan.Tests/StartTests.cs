/*
 * Tests the home page, signed out and signed in, and the team section of the account page. Each
 * test seeds the stub server, chooses who is signed in and checks the markup, the URI or the
 * handler returned by SignIn.
 */
using Bunit;
using Culture_Models.Models;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;

namespace SolbeVan.Tests;

/// <summary>
/// Start, sign-in and home (job 1) and the account page (job 2).
/// </summary>
public class StartTests : PageTest
{
    /// <summary>
    /// SignInUser takes a display name, an email and a role; Sam.Oid also serves as the UserId of
    /// the seeded onboarding progress.
    /// </summary>
    private static readonly SignInUser Sam = new("Sam Super", "sam@example.org", "SuperUser");

    [Fact]
    public void Home_SignedOut_ShowsTheServiceDescription()
    {
        // Passing null leaves nobody signed in.
        SignIn(null);

        var home = Render<Client.Pages.Index>();

        // Buttons appearing shows the page has rendered, after which the description heading must
        // be in the markup.
        home.WaitForAssertion(() => Assert.NotEmpty(home.FindAll("button")));
        Assert.Contains(Client.Localization.ServiceDescriptionResource.ExperienceHeading, home.Markup);
    }

    [Fact]
    public async Task Home_SignedIn_LoadsTheOnboardingProgressAndThePopularExperiences()
    {
        var popular = new Experience { SceneName = "OldTownSquare", IsActive = true };
        popular.NameLoc[Language.en] = "Old town square";
        // Progress = 1 records one visitor onboarding step as done for Sam.
        await Seed(popular, new VisitorOnboardingProgress { UserId = Sam.Oid, Progress = 1 });
        SignIn(Sam);

        var home = Render<Client.Pages.Index>();

        // The visitor flow has a step done, so its button reads "continue"; the resident flow starts.
        home.WaitForAssertion(() =>
        {
            Assert.Contains("Old town square", home.Markup);
            Assert.Contains(Client.Localization.GeneralLocalization.OnboardingContinue, home.Markup);
            Assert.Contains(Client.Localization.GeneralLocalization.Start, home.Markup);
        }, Wait);
    }

    [Fact]
    public async Task Account_CreateTeam_SavesItMakesItActiveAndOpensIt()
    {
        // SignIn returns the handler the page uses, so its ActiveTeam and User can be checked
        // after the click.
        var handler = SignIn(Sam);
        var account = Render<Account>(p => p.Add(a => a.Section, Account.Sections.Team));

        await Button(account, Client.Localization.GeneralLocalization.TeamCreate).ClickAsync(new());

        Eventually(() => Assert.Contains("teams/add/", CurrentUri));
        var teamId = CurrentUri.Split('/').Last();
        // The new team takes the display name plus " Team", becomes the handler's active team and
        // is stored as the user's team on the server.
        Assert.Equal(teamId, handler.ActiveTeam!.Id);
        Assert.Equal("Sam Super Team", handler.ActiveTeam.Name);
        Assert.Equal(teamId, Server.HandlerFor(Sam).GetCurrentUserFromServer().Result!.Team);
    }

    [Fact]
    public async Task Account_JoinAWrongTeamId_LeavesTheUserWithoutTeam()
    {
        var handler = SignIn(Sam);
        var account = Render<Account>(p => p.Add(a => a.Section, Account.Sections.Team));
        WaitUntilLoaded();
        // The field is set to an id that no seeded team has.
        await account.WaitForElement("input.singleLineInput").ChangeAsync(new() { Value = "no-such-team" });

        await Button(account, Client.Localization.GeneralLocalization.TeamJoin).ClickAsync(new());

        // A failed join clears the team and empties the field for another try.
        account.WaitForAssertion(() => Assert.Equal("", account.Find("input.singleLineInput").GetAttribute("value")));
        Assert.True(string.IsNullOrEmpty(handler.User!.Team));
        Assert.Null(handler.ActiveTeam);
    }
}
