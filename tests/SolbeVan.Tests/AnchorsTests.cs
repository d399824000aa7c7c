/*
 * Component tests for the anchor list, view and editor pages, and for how deleting an anchor
 * updates the experiences that use it. Each test seeds anchors, and experiences where needed,
 * signs in as the stub admin, drives a page with bUnit and then checks the markup, the URL or what
 * the stub server stored. Placements are SpatialAnchor entries inside an anchor; the editor adds
 * manual ones through an overlay, and only those manual ones can be removed there. Placement
 * details such as the creator and GPS position are shown on the anchor's view.
 */
using Bunit;
using Culture_Models.Models;
using SolbeVan.Client.Pages;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Anchors (job 9): list, view, add, edit and delete, and the experiences an anchor leaves.
/// </summary>
public class AnchorsTests : PageTest
{
    /// <summary>
    /// No placements gives a null SpatialAnchors rather than an empty list, so the list, view and
    /// delete tests also cover an anchor whose SpatialAnchors is null.
    /// </summary>
    private static Anchor NewAnchor(string name, AnchorType type, params SpatialAnchor[] placements) =>
        new() { Name = name, Type = type, SpatialAnchors = placements.Length == 0 ? null : placements.ToList() };

    [Fact]
    public async Task List_FiltersByTypeAndSearches()
    {
        // One anchor of each type, so each type filter value matches exactly one card.
        await Seed(NewAnchor("Harbour", AnchorType.EasyAR), NewAnchor("Square", AnchorType.GPSOnly),
            NewAnchor("Hall", AnchorType.AzureSpatial));
        SignIn(StubServer.Admin);

        var list = Render<AnchorsPage>();
        list.WaitForAssertion(() => Assert.Equal(3, list.FindAll("a.addCard").Count), Wait);
        WaitUntilLoaded();

        // The type filter is the second picker; the first is the sort order.
        await list.FindAll("select")[1].ChangeAsync(new() { Value = "EasyAR" });
        Assert.Contains("Harbour", Assert.Single(list.FindAll("a.addCard")).TextContent);

        await list.FindAll("select")[1].ChangeAsync(new() { Value = "All" });
        // With the filter back on All, "ha" matches "Harbour" and "Hall" but not "Square", giving
        // two cards; the capital H also shows the search ignores case.
        await list.Find("input.lineInput").InputAsync(new() { Value = "ha" });
        Assert.Equal(2, list.FindAll("a.addCard").Count);
    }

    [Fact]
    public async Task List_SearchOnALaterPage_ShowsTheMatchesFromTheFirstPage()
    {
        // Twenty-five anchors in all: the first page holds 24 cards, so page 2 shows the single
        // remaining one.
        await Seed([NewAnchor("Harbour", AnchorType.EasyAR), .. Enumerable.Range(1, 24).Select(i => NewAnchor("Stone " + i, AnchorType.GPSOnly))]);
        SignIn(StubServer.Admin);

        var list = Render<AnchorsPage>();
        list.WaitForAssertion(() => Assert.Equal(24, list.FindAll("a.addCard").Count), Wait);
        WaitUntilLoaded();
        await list.FindAll(".pageLink").First(p => p.TextContent == "2").ClickAsync(new());
        Assert.Single(list.FindAll("a.addCard"));

        // Searching while on page 2 must still show the one match instead of an empty second page.
        await list.Find("input.lineInput").InputAsync(new() { Value = "harb" });
        Assert.Contains("Harbour", Assert.Single(list.FindAll("a.addCard")).TextContent);
    }

    [Fact]
    public async Task View_ShowsTypeSpatialAnchorsAndTheOffsetsOfEasyARAnchors()
    {
        // The placement carries its own id, creator and GPS latitude, which the view has to show.
        var placement = new SpatialAnchor { SpatialAnchorId = "asa-1", CreatedBy = "Bo", GpsData = new GPSData { Latitude = 57.7 } };
        var anchor = NewAnchor("Harbour", AnchorType.EasyAR, placement);
        await Seed(anchor);
        SignIn(StubServer.Admin);

        var view = Render<AnchorView>(p => p.Add(a => a.AnchorId, anchor.Id));

        view.WaitForAssertion(() => Assert.Contains("asa-1", view.Markup), Wait);
        Assert.Contains("57.7", view.Markup);
        Assert.Contains(L.AnchorType, view.Markup);
        Assert.Contains("EasyAR", view.Markup);
        // The placement's creator appears in its card header.
        Assert.Contains("Bo", view.Find(".cardListHeader h1").TextContent);

        await Button(view, L.AnchorEdit).ClickAsync(new());
        Eventually(() => Assert.EndsWith("anchoredit/" + anchor.Id, CurrentUri));
    }

    [Fact]
    public void View_UnknownId_ShowsNotFound()
    {
        SignIn(StubServer.Admin);

        var view = Render<AnchorView>(p => p.Add(a => a.AnchorId, "no-such-anchor"));

        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
    }

    [Fact]
    public async Task Add_NameTypeAndAManualSpatialAnchor_SavesAndOpensItsView()
    {
        // SignIn returns the handler the pages use, which the last assertion reads from.
        var handler = SignIn(StubServer.Admin);
        var edit = Render<AnchorEdit>();

        edit.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await edit.Find("input.inputTitleName").ChangeAsync(new() { Value = "Old pier" });
        await edit.Find("input.inputTitleName").BlurAsync(new());
        await edit.FindAll("select").Last().ChangeAsync(new() { Value = "GPSOnly" });
        // The plus button opens an overlay where a manual placement gets its name.
        await edit.Find("button.ti-plus").ClickAsync(new());
        await edit.Find(".overlay input.lineInput[type=text]").ChangeAsync(new() { Value = "Pier end" });
        await Button(edit, L.Add).ClickAsync(new());
        // Adding closes the overlay, so its text inputs are gone.
        Assert.Empty(edit.FindAll(".overlay input[type=text]"));
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("anchorview/", CurrentUri));
        var id = CurrentUri.Split('/').Last();
        var saved = Server.HandlerFor(StubServer.Admin).GetAnchorFromServerById(id).Result!;
        Assert.Equal("Old pier", saved.Name);
        Assert.Equal(AnchorType.GPSOnly, saved.Type);
        var placement = Assert.Single(saved.SpatialAnchors!);
        // A manual placement gets an id starting with "GPS-", the IsDummy flag and the user's
        // display name followed by " Manually" as its creator.
        Assert.StartsWith("GPS-", placement.SpatialAnchorId);
        Assert.Equal("Pier end", placement.Name);
        Assert.True(placement.IsDummy);
        Assert.Equal(StubServer.Admin.DisplayName + " Manually", placement.CreatedBy);
        // The anchor itself records the user's Oid as its creator, while the placement records the
        // display name.
        Assert.Equal(StubServer.Admin.Oid, handler.AllAnchors.Single().CreatedBy);
    }

    [Fact]
    public async Task Edit_CancelledPlacementIsNotAdded_ActiveSwitchCounts_OnlyManualOnesCanBeRemoved()
    {
        var placed = new SpatialAnchor { SpatialAnchorId = "asa-1", IsActive = true };
        // The GPS- id and IsDummy flag make this the manual placement, the only kind the editor
        // lets the user remove.
        var manual = new SpatialAnchor { SpatialAnchorId = "GPS-1", IsDummy = true };
        var anchor = NewAnchor("Harbour", AnchorType.AzureSpatial, placed, manual);
        await Seed(anchor);
        SignIn(StubServer.Admin);
        var edit = Render<AnchorEdit>(p => p.Add(a => a.AnchorId, anchor.Id));

        edit.WaitForElement("button.ti-plus", Wait);
        WaitUntilLoaded();
        await edit.Find("button.ti-plus").ClickAsync(new());
        await Button(edit, L.Cancel).ClickAsync(new());
        // Cancelling closes the overlay without adding a placement.
        Assert.Empty(edit.FindAll(".overlay input[type=text]"));

        // The placed anchor's switch counts as an edit.
        await edit.Find(".cardListBase input[type=checkbox]").ChangeAsync(new() { Value = false });
        Assert.False(Button(edit, L.Save).HasAttribute("disabled"));

        // Only the manual placement has a bin.
        await Assert.Single(edit.FindAll(".cardListHeader .ti-trash")).ClickAsync(new());
        Assert.DoesNotContain("GPS-1", edit.Markup);
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("anchorview/" + anchor.Id, CurrentUri));
        var saved = (await Server.HandlerFor(StubServer.Admin).GetAnchorFromServerById(anchor.Id))!;
        // Both edits persist: the manual placement is gone and the remaining placed one is now
        // inactive.
        Assert.False(Assert.Single(saved.SpatialAnchors!).IsActive);
    }

    [Fact]
    public async Task Delete_RemovesTheAnchorAndTakesItOutOfItsExperiences()
    {
        var anchor = NewAnchor("Harbour", AnchorType.EasyAR);
        var other = NewAnchor("Square", AnchorType.GPSOnly);
        // The live experience refers to the anchor through Anchors and the development one through
        // DevAnchors; both lists must lose it.
        var live = new Experience { Anchors = { new AnchorData { AnchorId = anchor.Id }, new AnchorData { AnchorId = other.Id } } };
        var devOnly = new Experience { DevAnchors = { new AnchorData { AnchorId = anchor.Id } } };
        await Seed(anchor, other, live, devOnly);
        SignIn(StubServer.Admin);
        var edit = Render<AnchorEdit>(p => p.Add(a => a.AnchorId, anchor.Id));
        // The anchor editor offers the plain Delete button, and the anchor is gone from the server
        // afterwards rather than binned.
        await Delete(edit, L.Delete, "Harbour");

        Eventually(() => Assert.EndsWith("/anchors", CurrentUri));
        var server = Server.HandlerFor(StubServer.Admin);
        Assert.Null(await server.GetAnchorFromServerById(anchor.Id));
        // The other anchor stays in the live experience, so only the deleted anchor's entry is
        // taken out.
        Assert.Equal(other.Id, Assert.Single((await server.GetExperienceFromServerById(live.Id))!.Anchors).AnchorId);
        Assert.Empty((await server.GetExperienceFromServerById(devOnly.Id))!.DevAnchors);
    }
}
