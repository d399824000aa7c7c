/*
 * Tests the experience pages and the Popular ranking with bUnit against StubServer, seeding
 * anchors, headings, teams and cities alongside the experiences. Each test renders ExperiencePage,
 * ExperienceView or ExperienceEdit and acts through the PageTest helpers. It then checks the
 * markup, the URI and what an admin handler reads back through Stored. New ids are taken from the
 * last segment of the URI the page navigates to after saving. Admins save directly, while a user
 * without the admin role saves a moderated copy and is offered a booking instead of a new
 * experience.
 */
using AngleSharp.Dom;
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Experiences (job 5): the list, the view, the editor and the Popular ranking of the home page.
/// </summary>
public class ExperiencesTests : PageTest
{
    /// <summary>
    /// Names go into NameLoc in English, the language every check reads; the scene is what the
    /// Popular ranking counts users by.
    /// </summary>
    private static Experience NewExperience(string name, string? scene = null) =>
        new() { NameLoc = { [Language.en] = name }, SceneName = scene };

    /// <summary>
    /// Reads the stored experience by id through an admin handler and blocks on the task; it gives
    /// null once the experience has been deleted for good.
    /// </summary>
    private Experience? Stored(string id) => Server.HandlerFor(StubServer.Admin).GetExperienceFromServerById(id).Result;

    [Fact]
    public async Task List_SortsAndSearches_AndItsAddCardOpensANewOne()
    {
        // Only the harbour walk is backdated two days, so the castle tour created now lists first,
        // and the binned tour is left out of the default list.
        var older = NewExperience("Harbour walk");
        older.CreateDate = DateTime.UtcNow.AddDays(-2);
        var binned = NewExperience("Binned tour");
        binned.IsGarbage = true;
        await Seed(older, NewExperience("Castle tour"), binned);
        SignIn(StubServer.Admin);

        var list = Render<ExperiencePage>();

        list.WaitForAssertion(() => Assert.Equal(["Castle tour", "Harbour walk"], list.FindAll(".cardTitle").Select(t => t.TextContent)), Wait);
        WaitUntilLoaded();
        // HARB finds Harbour walk whatever the case.
        await list.Find("input.lineInput").InputAsync(new() { Value = "HARB" });
        Assert.Equal(["Harbour walk"], list.FindAll(".cardTitle").Select(t => t.TextContent));
        // The search is emptied before switching to Garbage, so the binned list is seen without a
        // filter.
        await list.Find("input.lineInput").InputAsync(new() { Value = "" });
        await list.Find("select").ChangeAsync(new() { Value = "Garbage" });
        Assert.Equal(["Binned tour"], list.FindAll(".cardTitle").Select(t => t.TextContent));
        // In the Garbage view the card links to the binned experience's view page.
        Assert.Equal("/experienceview/" + binned.Id, list.Find("a.addCard").GetAttribute("href"));

        // The add card that also carries newCard is the one that opens the add page.
        await list.Find(".addCard.newCard").ClickAsync(new());
        Assert.EndsWith("/experienceadd", CurrentUri);
    }

    [Fact]
    public async Task List_ForAUserWithoutTheAdminRole_OffersABookingInsteadOfANewExperience()
    {
        await Seed(NewExperience("Castle tour"));
        // No role is given, so this user is not an admin.
        SignIn(new SignInUser("Ulla User", "ulla@example.org"));

        var list = Render<ExperiencePage>();

        // The new card offers a booking, and the NewExperience label appears nowhere on the page.
        list.WaitForAssertion(() => Assert.Contains("Book a meeting", list.Find(".addCard.newCard").TextContent), Wait);
        Assert.DoesNotContain(L.NewExperience, list.Markup);
    }

    [Fact]
    public async Task View_ShowsAnchorsCitiesHeadingsUnitySettingsTeamAndQrCode()
    {
        var anchor = new Anchor { Name = "Fountain" };
        var heading = new AdditionalContent { Name = "History" };
        var team = new TeamData { Name = "Harbour Guides" };
        var experience = NewExperience("Castle tour", "CastleScene");
        // The live anchor refers to a seeded Anchor and is shown by its name; the dev anchor id
        // matches no anchor and is shown as the raw id.
        experience.Anchors.Add(new AnchorData { AnchorId = anchor.Id });
        experience.DevAnchors.Add(new AnchorData { AnchorId = "unknown-anchor" });
        experience.Headings.Add(heading.Id);
        experience.Key = "castle-key";
        experience.EnterArRange = 25;
        experience.Team = team.Id;
        // Lund features the experience and Malmö does not list it, so only Lund appears, with a
        // filled star.
        var city = new City { Name = "Lund", Experiences = { new CityItem { Id = experience.Id, IsFeatured = true } } };
        await Seed(anchor, heading, team, experience, city, new City { Name = "Malmö" });
        SignIn(StubServer.Admin);

        var view = Render<ExperienceView>(p => p.Add(v => v.ExperienceId, experience.Id));

        view.WaitForAssertion(() => Assert.Equal(["Fountain"], Items(view, L.LiveAnchors)), Wait);
        Assert.Equal(["unknown-anchor"], Items(view, L.DevAnchors));
        Assert.Equal(["Lund"], Items(view, L.Cities));
        Assert.NotNull(CardOf(view, L.Cities).QuerySelector(".ti-star-filled"));
        Assert.Equal(["History"], Items(view, L.Categories));
        Assert.Contains("castle-key", CardOf(view, L.UnitySettings).TextContent);
        Assert.Contains("CastleScene", CardOf(view, L.UnitySettings).TextContent);
        // The team name is waited for on its own before it is checked.
        view.WaitForAssertion(() => Assert.Contains("Harbour Guides", CardOf(view, L.Team).TextContent));
        // The stand-in's deep-link service gave the saved experience its link.
        var link = Stored(experience.Id)!.DeepLink;
        // The link ends in /experience/{id}; it is rendered as a QR code and also used as the href
        // of the in-app link.
        Assert.EndsWith("/experience/" + experience.Id, link);
        Assert.NotNull(view.Find("img.qrCode"));
        Assert.Equal(link, view.FindAll("a").First(a => a.TextContent == L.InAppDeeplink).GetAttribute("href"));

        await Press(view, L.ExperienceEdit);
        Assert.EndsWith("/experienceedit/" + experience.Id, CurrentUri);
    }

    [Fact]
    public void ViewAndEdit_UnknownId_ShowTheNotFoundMessage()
    {
        SignIn(StubServer.Admin);

        var view = Render<ExperienceView>(p => p.Add(v => v.ExperienceId, "no-such-experience"));
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, "no-such-experience"));

        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
        edit.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, edit.Markup), Wait);
    }

    [Fact]
    public async Task Add_SavesEveryFieldAndList_AndLinksTheCity()
    {
        // The anchor's GPS position is copied into the experience's anchor entry on save, as the
        // latitude check shows.
        var anchor = new Anchor { Name = "Fountain", GpsData = new GPSData { Latitude = 55.6, Longitude = 13.0 } };
        var heading = new AdditionalContent { Name = "History", NameLoc = { [Language.en] = "History" } };
        var team = new TeamData { Name = "Harbour Guides" };
        var city = new City { Name = "Lund" };
        await Seed(anchor, heading, team, city);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>();
        await Type(edit, "input.inputTitleName", "Harbour walk");
        // A four-byte upload is enough to give the experience a portrait URL.
        edit.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([137, 80, 78, 71], "cover.png", null, "image/png"));

        // The same anchor is picked for both the live and the dev list, and each list keeps its
        // own entry.
        await Pick(edit, "Fountain", L.LiveAnchors);
        await Pick(edit, "Fountain", L.DevAnchors);
        await Pick(edit, "Lund", L.Cities);
        // Starring Lund in the Cities card saves the link as featured.
        await CardOf(edit, L.Cities).QuerySelector(".ti-star")!.ClickAsync(new());
        await Pick(edit, "History", L.Categories);
        // The Unity settings inputs are key, scene name and AR range, in that order; "30" is
        // stored as 30f.
        await CardOf(edit, L.UnitySettings).QuerySelectorAll("input")[0].ChangeAsync(new() { Value = "harbour-key" });
        await CardOf(edit, L.UnitySettings).QuerySelectorAll("input")[1].ChangeAsync(new() { Value = "HarbourScene" });
        await CardOf(edit, L.UnitySettings).QuerySelectorAll("input")[2].ChangeAsync(new() { Value = "30" });
        await CardOf(edit, L.Team).QuerySelector("select")!.ChangeAsync(new() { Value = team.Id });
        await Press(edit, L.Save);

        // A new experience ends on its view page, and its id is read from the URI's last segment.
        Eventually(() => Assert.Contains("/experienceview/", CurrentUri));
        var stored = Stored(CurrentUri.Split('/').Last())!;
        Assert.Equal("Harbour walk", stored.NameLoc[Language.en]);
        Assert.NotNull(stored.ImageUrls.Portrait);
        Assert.Equal(55.6, stored.Anchors.Single(a => a.AnchorId == anchor.Id).GpsData!.Latitude);
        Assert.Equal(anchor.Id, stored.DevAnchors.Single().AnchorId);
        Assert.Equal([heading.Id], stored.Headings);
        Assert.Equal(("harbour-key", "HarbourScene", 30f), (stored.Key, stored.SceneName, stored.EnterArRange));
        Assert.Equal(team.Id, stored.Team);
        Assert.Equal(StubServer.Admin.Oid, stored.CreatedBy);
        // Saving also writes the link into the city, with the id and the featured flag.
        var link = Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Experiences.Single();
        Assert.Equal((stored.Id, true), (link.Id, link.IsFeatured));
    }

    [Fact]
    public async Task Edit_QuickPlayDropsTheAnchorsCitiesAndMap()
    {
        var experience = NewExperience("Castle tour");
        experience.Anchors.Add(new AnchorData { AnchorId = "a1" });
        experience.DevAnchors.Add(new AnchorData { AnchorId = "a2" });
        var city = new City { Name = "Lund", Experiences = { new CityItem { Id = experience.Id } } };
        await Seed(experience, city);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));
        edit.WaitForAssertion(() => Assert.Equal(["Lund"], Items(edit, L.Cities)), Wait);

        WaitUntilLoaded();
        // Ticking QuickPlay at once hides the map and the live anchor list.
        await CardOf(edit, L.QuickPlay).QuerySelector("input[type=checkbox]")!.ChangeAsync(new() { Value = true });

        Assert.Empty(edit.FindAll("#locationsMapContainer"));
        Assert.DoesNotContain(edit.FindAll(".cardListBase h3"), h => h.TextContent == L.LiveAnchors);
        // The save clears both anchor lists and also unlinks the city.
        await Press(edit, L.Save);
        Eventually(() => Assert.EndsWith("/experienceview/" + experience.Id, CurrentUri));
        var stored = Stored(experience.Id)!;
        Assert.True(stored.QuickPlay);
        Assert.Empty(stored.Anchors);
        Assert.Empty(stored.DevAnchors);
        Assert.Empty(Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Experiences);
    }

    [Fact]
    public async Task Edit_SaveAsCopy_SavesAnInactiveDuplicateAndKeepsTheOriginal()
    {
        var experience = NewExperience("Castle tour");
        experience.IsActive = true;
        await Seed(experience);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));

        // SaveAs stores a separate, inactive copy under a new id and opens its view.
        await Press(edit, L.SaveAs);

        Eventually(() => Assert.Contains("/experienceview/", CurrentUri));
        Assert.DoesNotContain(experience.Id, CurrentUri);
        var copy = Stored(CurrentUri.Split('/').Last())!;
        // The copy's name is the original followed, with no space, by a bracket holding the
        // Duplicated label and today's short date.
        Assert.Equal($"Castle tour[{L.Duplicated} {DateTime.Today:d}]", copy.NameLoc[Language.en]);
        Assert.False(copy.IsActive);
        Assert.Equal("Castle tour", Stored(experience.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Edit_DeleteBinsTheExperience_AndFromTheBinDeletesItForGood()
    {
        var experience = NewExperience("Castle tour");
        await Seed(experience);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));

        // The first delete bins the experience and returns to the list; from the bin, the second
        // delete removes it, so Stored returns null.
        await Delete(edit, L.Delete, "Castle tour");

        Eventually(() => Assert.EndsWith("/experiences", CurrentUri));
        Assert.True(Stored(experience.Id)!.IsGarbage);
        var again = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));
        await Delete(again, L.DeletePermanently, "Castle tour");
        Eventually(() => Assert.Null(Stored(experience.Id)));
    }

    [Fact]
    public async Task Edit_ByAUserWithoutTheAdminRole_SavesAModeratedCopyAndLeavesTheExperience()
    {
        var experience = NewExperience("Castle tour");
        await Seed(experience);
        SignIn(new SignInUser("Ulla User", "ulla@example.org"));
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));

        // Without the admin role the save leaves the stored experience untouched and stores the
        // change as a moderated copy, whose id ends the /moderatededit/ URI.
        await Type(edit, "input.inputTitleName", "Castle by night");
        await Press(edit, L.Save);

        Eventually(() => Assert.Contains("/moderatededit/", CurrentUri));
        // The copy's Entity is an Experience that carries the new name.
        var copy = Server.HandlerFor(StubServer.Admin).GetModeratedEntityFromServerById(CurrentUri.Split('/').Last()).Result!;
        Assert.Equal("Castle by night", Assert.IsType<Experience>(copy.Entity).NameLoc[Language.en]);
        Assert.Equal("Castle tour", Stored(experience.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task TopExperiences_RankedByUsersPerScene_WithoutUnvisited_AndForOneTeam()
    {
        // The stand-in's visits: OldTownSquare 4 users, HarbourLights 3, CathedralTower 2.
        var harbour = NewExperience("Harbour lights", "HarbourLights");
        var oldTown = NewExperience("Old town", "OldTownSquare");
        var cathedral = NewExperience("Cathedral", "CathedralTower");
        cathedral.Team = "team-1";
        // The Nowhere scene has no visits and one experience has no scene, so neither is ranked.
        await Seed(harbour, oldTown, cathedral, NewExperience("Unvisited", "Nowhere"), NewExperience("No scene"));
        var handler = Server.HandlerFor(StubServer.Admin);

        Assert.Equal(["Old town", "Harbour lights", "Cathedral"], (await handler.GetTopExperiences())!.Select(e => e.NameLoc[Language.en]));
        // Given a team id, the ranking keeps only that team's experiences.
        Assert.Equal(["Cathedral"], (await handler.GetTopExperiences("team-1"))!.Select(e => e.NameLoc[Language.en]));
    }

    [Fact]
    public async Task Edit_SaveAsCopy_GivesTheCopyItsOwnDeepLink()
    {
        var experience = NewExperience("Castle tour");
        await Seed(experience);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));
        // SaveAs is pressed only after the form shows the loaded name.
        edit.WaitForAssertion(() => Assert.Equal("Castle tour", edit.Find("input.inputTitleName").GetAttribute("value")), Wait);

        await Press(edit, L.SaveAs);

        Eventually(() => Assert.Contains("/experienceview/", CurrentUri));
        var id = CurrentUri.Split('/').Last();
        // The copy's link carries its own id, not the original's.
        Assert.EndsWith("/experience/" + id, Stored(id)!.DeepLink);
    }

    [Fact]
    public async Task Edit_CitiesRemovedAndPickedAgain_AreLinkedOnSave()
    {
        var experience = NewExperience("Castle tour");
        var lund = new City { Name = "Lund", Experiences = { new CityItem { Id = experience.Id } } };
        var malmo = new City { Name = "Malmö" };
        await Seed(experience, lund, malmo);
        SignIn(StubServer.Admin);
        var edit = Render<ExperienceEdit>(p => p.Add(e => e.ExperienceId, experience.Id));
        edit.WaitForAssertion(() => Assert.Equal(["Lund"], Items(edit, L.Cities)), Wait);

        // Lund was linked at load and Malmö is linked here; both are removed and picked again.
        await Pick(edit, "Malmö", L.Cities);
        // Removing and picking again must not add a second entry, so each city ends up with
        // exactly one CityItem for the experience.
        await RemoveAndPickAgain(edit, L.Cities, "Lund", "Malmö");
        Assert.Equal(["Lund", "Malmö"], Items(edit, L.Cities));
        await Press(edit, L.Save);

        Eventually(() => Assert.EndsWith("/experienceview/" + experience.Id, CurrentUri));
        Assert.All([lund, malmo], c => Assert.Equal(experience.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(c.Id).Result!.Experiences.Single().Id));
    }
}
