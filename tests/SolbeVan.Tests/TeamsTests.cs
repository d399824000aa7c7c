/*
 * Tests the team pages (Teams, TeamView, TeamEdit and TeamJoin) and the Users page against the
 * stub server. Tests seed a team built by Harbour or seeded users, sign in, act on the page and
 * then read the server back through the admin handler. Each of these reads comes after
 * StubServer.ResetCache. Deleting a team or a user is allowed only once its full name is typed
 * into the overlay.
 */
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;

namespace SolbeVan.Tests;

/// <summary>
/// Teams and users (job 14): the team list, view, edit and join pages and the user list.
/// </summary>
public class TeamsTests : PageTest
{
    /// <summary>
    /// Builds a team with every field the view shows: a link, a full address and one partner logo.
    /// The full address also matters for saving, since the add test shows a team without one is
    /// refused.
    /// </summary>
    private static TeamData Harbour() => new()
    {
        Name = "Harbour Guides",
        LinkUrl = "https://harbour.example.org",
        Address = new Address { AddressLine1 = "1 Quay", PostalZipCode = "1000", City = "Lyon", Country = "France" },
        SupportedLogoUrls = [new SupportedLogoUrls { CompanyName = "Partner Co", LogoUrl = "/files/p.png" }]
    };

    [Fact]
    public async Task TeamList_ShowsEveryTeam_AndOpensOne()
    {
        var harbour = Harbour();
        await Seed(new TeamData { Name = "Old Town" }, harbour);
        SignIn(StubServer.Admin);

        var list = Render<Teams>();

        // Two rows are expected, one for each seeded team.
        list.WaitForAssertion(() => Assert.Equal(2, list.FindAll("tbody tr").Count), Wait);
        WaitUntilLoaded();
        // The first button in the Harbour Guides row opens that team's view.
        await list.FindAll("tbody tr").Single(r => r.TextContent.Contains("Harbour Guides")).QuerySelector("button")!.ClickAsync(new());
        Assert.EndsWith("teams/view/" + harbour.Id, CurrentUri);
    }

    [Fact]
    public async Task TeamView_ShowsTheTeamWithItsLinkAddressAndLogos()
    {
        var harbour = Harbour();
        await Seed(harbour);
        SignIn(StubServer.Admin);

        var view = Render<TeamView>(p => p.Add(v => v.TeamId, harbour.Id));

        view.WaitForAssertion(() => Assert.Contains("Harbour Guides", view.Markup), Wait);
        Assert.Contains("https://harbour.example.org", view.Markup);
        Assert.Contains("Lyon", view.Markup);
        Assert.Contains("Partner Co", view.Markup);
        await Press(view, GeneralLocalization.TeamEdit);
        Assert.EndsWith("teams/edit/" + harbour.Id, CurrentUri);
    }

    [Fact]
    public async Task TeamEdit_RenamesAndAddsAnUploadedLogo_SavesAndOpensTheView()
    {
        var harbour = Harbour();
        await Seed(harbour);
        SignIn(StubServer.Admin);
        var edit = Render<TeamEdit>(p => p.Add(e => e.TeamId, harbour.Id));
        await Type(edit, $"input[placeholder='{GeneralLocalization.Name}']", "Harbour Walks");
        // The plus button adds a second logo row, so two InputFile components must then exist.
        await edit.Find("button.ti-plus").ClickAsync(new());
        edit.WaitForAssertion(() => Assert.Equal(2, edit.FindComponents<InputFile>().Count));
        // Each row's upload label opens the file input of its own row.
        Assert.Equal(["portraitUpload0", "portraitUpload1"], edit.FindAll(".subList input[type=file]").Select(i => i.Id));
        Assert.Equal(["portraitUpload0", "portraitUpload1"], edit.FindAll(".subList label").Select(l => l.GetAttribute("for")));
        // The upload goes to the new row's input; the check after it counts two images served from
        // /files/, the seeded logo and the uploaded one.
        edit.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromBinary([137, 80, 78, 71], "logo.png", contentType: "image/png"));
        edit.WaitForAssertion(() => Assert.Equal(2, edit.FindAll(".subList img[src*='/files/']").Count), Wait);
        // The company name is set by a change event, then the field is blurred, as when a user
        // leaves it.
        await edit.FindAll(".subList input.lineInput")[1].ChangeAsync(new ChangeEventArgs { Value = "Museum" });
        await edit.FindAll(".subList input.lineInput")[1].BlurAsync(new());
        await Press(edit, GeneralLocalization.Save);

        Eventually(() => Assert.EndsWith("teams/view/" + harbour.Id, CurrentUri));
        StubServer.ResetCache();
        var saved = await Server.HandlerFor(StubServer.Admin).GetTeamById(harbour.Id);
        Assert.Equal("Harbour Walks", saved!.Name);
        Assert.Equal("Museum", saved.SupportedLogoUrls[1].CompanyName);
        // The uploaded logo is stored under a path that includes the team's id.
        Assert.Contains("/files/" + harbour.Id + "/", saved.SupportedLogoUrls[1].LogoUrl);
    }

    [Fact]
    public async Task TeamEdit_AddingOrRemovingALogoAlone_EnablesSave_AndTheRemovalIsSaved()
    {
        var harbour = Harbour();
        await Seed(harbour);
        SignIn(StubServer.Admin);
        var edit = Render<TeamEdit>(p => p.Add(e => e.TeamId, harbour.Id));
        // The seeded logo gives one trash icon, and with nothing changed Save starts disabled.
        edit.WaitForAssertion(() => Assert.Single(edit.FindAll(".subList .ti-trash")), Wait);
        Assert.True(Button(edit, GeneralLocalization.Save).HasAttribute("disabled"));

        await edit.Find("button.ti-plus").ClickAsync(new());
        Assert.False(Button(edit, GeneralLocalization.Save).HasAttribute("disabled"));
        // Removing the added logo leaves the team as loaded.
        await edit.FindAll(".subList .ti-trash")[1].ClickAsync(new());
        Assert.True(Button(edit, GeneralLocalization.Save).HasAttribute("disabled"));
        // Removing the seeded logo is a real change, and saving it must leave an empty
        // SupportedLogoUrls.
        await edit.Find(".subList .ti-trash").ClickAsync(new());
        await Press(edit, GeneralLocalization.Save);

        Eventually(() => Assert.EndsWith("teams/view/" + harbour.Id, CurrentUri));
        StubServer.ResetCache();
        Assert.Empty((await Server.HandlerFor(StubServer.Admin).GetTeamById(harbour.Id))!.SupportedLogoUrls);
    }

    [Fact]
    public async Task TeamAdd_WithoutAFullAddress_ShowsTheCodesErrorAndSavesNothing()
    {
        SignIn(StubServer.Admin);
        var edit = Render<TeamEdit>();
        await Type(edit, $"input[placeholder='{GeneralLocalization.Name}']", "Lonely Team");
        // The new team has only a name and no address, and the server's 412 status text is shown
        // in the markup.
        await Press(edit, GeneralLocalization.Save);

        edit.WaitForAssertion(() => Assert.Contains("412 PreconditionFailed", edit.Markup));
        StubServer.ResetCache();
        var admin = Server.HandlerFor(StubServer.Admin);
        // Loading every team after the cache reset shows that nothing was stored.
        await admin.Load(CosmosEntityType.Team);
        Assert.Empty(admin.AllTeams);
    }

    [Fact]
    public async Task TeamJoin_SavesTheEditedTeam_OnlyWithANameAndFullAddress()
    {
        var harbour = Harbour();
        await Seed(harbour);
        // A plain User, not an admin, edits the team through the join page.
        SignIn(new SignInUser("Uma User", "uma@example.org", "User"));
        var join = Render<TeamJoin>(p => p.Add(j => j.TeamId, harbour.Id));
        var name = $"input[placeholder='{GeneralLocalization.Name}']";

        // A blank name enables the save button (the team changed) but saves nothing.
        await Type(join, name, "");
        await Press(join, GeneralLocalization.Save);
        StubServer.ResetCache();
        Assert.Equal("Harbour Guides", (await Server.HandlerFor(StubServer.Admin).GetTeamById(harbour.Id))!.Name);
        // The page also stays put instead of opening the team view.
        Assert.DoesNotContain("teams/view", CurrentUri);

        await Type(join, name, "Harbour Friends");
        await Press(join, GeneralLocalization.Save);

        Eventually(() => Assert.EndsWith("teams/view/" + harbour.Id, CurrentUri));
        StubServer.ResetCache();
        Assert.Equal("Harbour Friends", (await Server.HandlerFor(StubServer.Admin).GetTeamById(harbour.Id))!.Name);
    }

    [Fact]
    public async Task TeamJoin_WithoutATeamId_OpensANewTeam_WithoutDelete_AndBackLeavesForTheAccount()
    {
        SignIn(new SignInUser("Uma User", "uma@example.org", "User"));
        // Without a TeamId the join page starts a new team, so it offers no Delete button.
        var join = Render<TeamJoin>();
        join.WaitForElement($"input[placeholder='{GeneralLocalization.Name}']", Wait);
        WaitUntilLoaded();

        Assert.DoesNotContain(join.FindAll("button"), b => b.TextContent.Trim() == GeneralLocalization.Delete);
        await Press(join, GeneralLocalization.Back);
        // Back leads to the account page.
        Assert.EndsWith("/account", CurrentUri);
    }

    [Fact]
    public async Task Users_EditRoleTeamAndAccess_SavesTheUser()
    {
        var harbour = Harbour();
        var uma = new UserClaims { Id = "uma", DisplayName = "Uma User", Email = "uma@example.org", Role = "User" };
        await Seed(harbour, uma);
        SignIn(StubServer.Admin);
        var users = Render<Users>();
        users.WaitForAssertion(() => Assert.Contains("Uma User", users.Markup), Wait);
        WaitUntilLoaded();

        // The secondary button opens the edit overlay: its first select sets the role, its second
        // the team, and its second checkbox is saved as SoundAccess.
        await users.FindAll("tbody tr").Single(r => r.TextContent.Contains("Uma User")).QuerySelector("button.secondary")!.ClickAsync(new());
        await users.FindAll(".overlay select")[0].ChangeAsync(new ChangeEventArgs { Value = "Admin" });
        await users.FindAll(".overlay select")[1].ChangeAsync(new ChangeEventArgs { Value = harbour.Id });
        await users.FindAll(".overlay input[type=checkbox]")[1].ChangeAsync(new ChangeEventArgs { Value = true });
        await Press(users, GeneralLocalization.Save);

        // The popup heading disappearing shows that the overlay closed after the save.
        users.WaitForAssertion(() => Assert.Empty(users.FindAll(".overlay .cardPopup h5")));
        var row = users.FindAll("tbody tr").Single(r => r.TextContent.Contains("Uma User"));
        Assert.Contains("Harbour Guides", row.TextContent);
        Assert.Contains("Admin", row.TextContent);
        StubServer.ResetCache();
        var admin = Server.HandlerFor(StubServer.Admin);
        await admin.Load(CosmosEntityType.UserClaims);
        var saved = admin.AllUsers.Single(u => u.Id == "uma");
        Assert.Equal(("Admin", harbour.Id, true), (saved.Role, saved.Team, saved.SoundAccess));
    }

    [Fact]
    public async Task Users_Remove_DeletesTheUserOnceTheNameIsTyped()
    {
        await Seed(new UserClaims { Id = "uma", DisplayName = "Uma User", Email = "uma@example.org", Role = "User" },
            new UserClaims { Id = "bo", DisplayName = "Bo Builder", Email = "bo@example.org", Role = "User" });
        SignIn(StubServer.Admin);
        var users = Render<Users>();
        users.WaitForAssertion(() => Assert.Contains("Uma User", users.Markup), Wait);
        WaitUntilLoaded();

        // The danger button in Uma's row opens the removal overlay, and the overlay's own danger
        // button deletes once the typed name matches.
        await users.FindAll("tbody tr").Single(r => r.TextContent.Contains("Uma User")).QuerySelector("button.danger")!.ClickAsync(new());
        await Type(users, ".overlay input.lineInput", "Uma User");
        await users.Find(".overlay button.danger").ClickAsync(new());

        users.WaitForAssertion(() => Assert.DoesNotContain("Uma User", users.Markup));
        StubServer.ResetCache();
        var admin = Server.HandlerFor(StubServer.Admin);
        await admin.Load(CosmosEntityType.UserClaims);
        Assert.DoesNotContain(admin.AllUsers, u => u.Id == "uma");

        // The next user's name has to be typed in turn.
        await users.FindAll("tbody tr").Single(r => r.TextContent.Contains("Bo Builder")).QuerySelector("button.danger")!.ClickAsync(new());
        // Remove starts disabled for Bo, so the name typed for Uma is not carried over.
        Assert.True(users.FindAll(".overlay button").Single(b => b.TextContent == GeneralLocalization.Remove).HasAttribute("disabled"));
    }

    [Fact]
    public async Task TeamEdit_Delete_RemovesTheTeamOnceItsNameIsTyped_AndOpensTheTeamList()
    {
        var harbour = Harbour();
        await Seed(harbour);
        // A SuperUser, not the stub admin, deletes the team here.
        SignIn(new SignInUser("Sam Super", "sam@example.org", "SuperUser"));
        var edit = Render<TeamEdit>(p => p.Add(e => e.TeamId, harbour.Id));
        edit.WaitForAssertion(() => Assert.Equal("Harbour Guides", edit.Find($"input[placeholder='{GeneralLocalization.Name}']").GetAttribute("value")), Wait);

        await Press(edit, GeneralLocalization.Delete);
        // A prefix of the name is not enough, and Remove stays disabled until the whole name is
        // typed.
        await Type(edit, ".overlay input.lineInput", "Harbour");
        edit.WaitForAssertion(() => Assert.True(edit.FindAll(".overlay button").Single(b => b.TextContent == GeneralLocalization.Remove).HasAttribute("disabled")));
        await Type(edit, ".overlay input.lineInput", "Harbour Guides");
        await Press(edit, GeneralLocalization.Remove);

        Eventually(() => Assert.EndsWith("admin/teams", CurrentUri));
        StubServer.ResetCache();
        // Unlike a deleted sound, the team is gone from the server rather than flagged.
        Assert.Null(await Server.HandlerFor(StubServer.Admin).GetTeamById(harbour.Id));
    }
}
