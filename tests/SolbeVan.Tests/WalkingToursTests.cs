/*
 * Tests the walking tour pages through bUnit against a stub server: the tour list, the tour editor
 * and the share page. Each test seeds entities, signs in a user, renders a page and then drives it
 * with DOM events. Stops are added by calling the editor's static map callbacks through the
 * renderer's dispatcher, the way the map script would. Results are checked in the markup, in the
 * recorded JS interop calls, or by reading the saved tour back through a fresh server handler.
 */
using System.Text;
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components.Web;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Walking tours (job 13): the list, adding and editing a tour and its stops (the map script's
/// callbacks are called as the script calls them), and sharing a tour.
/// </summary>
public class WalkingToursTests : PageTest
{

    /// <summary>
    /// Every stop built here has the same coordinates and differs only in its English name, so the
    /// tests tell stops apart by name alone.
    /// </summary>
    private static MapPoint Stop(string name) =>
        new() { NameLoc = { [Language.en] = name }, GpsData = new GPSData { Latitude = 55.70, Longitude = 13.19 } };

    /// <summary>
    /// Resets the stub server's cache before the read, so the tour is fetched again through an
    /// admin handler after whatever the page has saved.
    /// </summary>
    private async Task<WalkingTour?> Stored(string id)
    {
        StubServer.ResetCache();
        return await Server.HandlerFor(StubServer.Admin).GetWalkingTourFromServerById(id);
    }

    /// <summary>
    /// The open stop popup (the page keeps it in the markup, hidden, while closed).
    /// </summary>
    private static AngleSharp.Dom.IElement StopPopup(IRenderedComponent<WalkingTourEdit> page)
    {
        // Assert.Single fails if no visible popup is open and also if two are, so this also checks
        // that only one popup is open at a time.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("div:not([hidden]) > .overlay .pointEditBtns")), Wait);
        return page.Find("div:not([hidden]) > .overlay > .cardPopup");
    }

    /// <summary>
    /// The tour's name in the heading, once the page has loaded the tour.
    /// </summary>
    private void WaitForTour(IRenderedComponent<WalkingTourEdit> page, string name)
    {
        // The heading is checked first and the loading wait comes second, so later clicks land on
        // a page that shows the tour being tested.
        page.WaitForAssertion(() => Assert.Equal(name, page.Find(".headline4").TextContent), Wait);
        WaitUntilLoaded();
    }

    /// <summary>
    /// The + card, the stop type, then the first entry of that type's list.
    /// </summary>
    private async Task AddContentStop(IRenderedComponent<WalkingTourEdit> page, string type)
    {
        await page.Find(".newCard").ClickAsync(new());
        // The type string is both the id of the radio input and the value it is changed to.
        await page.WaitForElement("input#" + type, Wait).ChangeAsync(new() { Value = type });
        await Button(page, L.Confirm).ClickAsync(new());
        // Clicks the first entry in the list, so each test seeds at most one entity of the type it
        // picks.
        await page.WaitForElement(".overlay .cardList > div", Wait).ClickAsync(new());
        // Waits for the list overlay to close, so the next step does not click into a list that is
        // still open.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".overlay .cardList")), Wait);
    }

    /// <summary>
    /// Returns the names in display order, trimmed; a stop that appears twice is listed twice.
    /// </summary>
    private static List<string> StopNames(IRenderedComponent<WalkingTourEdit> page) =>
        page.FindAll(".content-list-vertical .singleLineWithEllipsis").Select(e => e.TextContent.Trim()).ToList();

    [Fact]
    public async Task WalkingTours_ListsNewestFirst_SortsByName_Searches_AndTheNewButtonOpensTheEditor()
    {
        // The creation dates are one, two and three days back, which gives the order expected for
        // newest first; the third tour is binned.
        await Seed(new WalkingTour { Name = "Harbour", CreateDate = DateTime.UtcNow.AddDays(-1), MapPoints = { Stop("Pier") } },
            new WalkingTour { Name = "Cathedral", CreateDate = DateTime.UtcNow.AddDays(-2) },
            new WalkingTour { Name = "Old town", CreateDate = DateTime.UtcNow.AddDays(-3), IsGarbage = true });
        SignIn(StubServer.Admin);

        var page = Render<WalkingToursPage>();

        // The bin is left out.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Harbour", "Cathedral" }, Names(page)), Wait);
        // The "1" comes from the single stop of the Harbour tour.
        Assert.Contains("1 " + L.Stops, page.Markup);
        Assert.Equal(2, page.FindAll("a[href^='/WalkingTourEdit/']").Count);
        WaitUntilLoaded();
        await page.Find("select").ChangeAsync(new() { Value = "Alphabetical" });
        // Only the first two names are compared once the sort has changed.
        Assert.Equal(new[] { "Cathedral", "Harbour" }, Names(page).Take(2));
        // The search is typed in upper case and still matches, so matching ignores case.
        await page.Find("input.lineInput").InputAsync(new() { Value = "HARB" });
        Assert.Equal(new[] { "Harbour" }, Names(page));
        await Button(page, L.NewWalkingTour).ClickAsync(new());
        Assert.EndsWith("/WalkingTourEdit", CurrentUri);
    }

    [Fact]
    public async Task WalkingTours_OfOneEmail_ShowsOnlyTheToursThatEmailAdded()
    {
        var una = new SignInUser("Una User", "una@example.org", "User");
        await Seed(new WalkingTour { Name = "Harbour" });
        // Saving through this user's handler makes the tour one that this email added, as the list
        // later shows.
        await Server.HandlerFor(una).SyncCosmosEntity(new WalkingTour { Name = "Una's walk", MapPoints = { Stop("Pier") } }, true);
        StubServer.ResetCache();
        SignIn(StubServer.Admin);

        // The email is passed as Base64 of its UTF-8 bytes, using the parameter name as it stands.
        var page = Render<WalkingToursPage>(p => p.Add(w => w.EmailBase46, Convert.ToBase64String(Encoding.UTF8.GetBytes(una.Email))));

        page.WaitForAssertion(() => Assert.Equal(new[] { "Una's walk" }, Names(page)), Wait);
    }

    [Fact]
    public async Task WalkingTourAdd_AfterAnotherTour_AddsStopsByAddressAndByMapClick_NamesTheTour_AndSaves()
    {
        var harbour = new WalkingTour { Name = "Harbour", MapPoints = { Stop("Pier") } };
        await Seed(harbour);
        SignIn(StubServer.Admin);
        // Opens another tour first, so the render of the new tour below can show that no stops are
        // carried over from it.
        WaitForTour(Render<WalkingTourEdit>(p => p.Add(e => e.TourId, harbour.Id)), "Harbour");
        // With no TourId, the editor starts a new tour, whose heading is L.Unnamed.
        var page = Render<WalkingTourEdit>();
        WaitForTour(page, L.Unnamed);
        // The new tour's map is drawn empty, not with the stops of the tour opened before.
        Assert.Equal(new[] { 1, 0 }, JSInterop.Invocations["Maps.WalkingTour"].Select(i => ((List<MapPoint>)i.Arguments[0]!).Count));

        // With no content to link, the + card starts a GPS stop at once; its address is searched.
        await page.Find(".newCard").ClickAsync(new());
        await StopPopup(page).QuerySelector("input.nameInput")!.ChangeAsync(new() { Value = "Square" });
        // Calls the static callback on the renderer's dispatcher, as the map script does once it
        // has found the address.
        await page.InvokeAsync(() => WalkingTourEdit.SetNewPoint(55.7047f, 13.1910f, "Stortorget, Lund"));
        // The address found is sent back to the map script's address input.
        page.WaitForAssertion(() => Assert.Equal("Stortorget, Lund", JSInterop.VerifyInvoke("Maps.SetInputAddress").Arguments[0]), Wait);
        await ClickIn(StopPopup(page), L.Add);
        page.WaitForAssertion(() => Assert.Equal(new[] { "Square" }, StopNames(page)), Wait);
        // A click on the map starts a stop there.
        await page.InvokeAsync(() => WalkingTourEdit.SetNewPointClick(55.7058f, 13.1932f, "Domkyrkan, Lund"));
        await StopPopup(page).QuerySelector("input.nameInput")!.ChangeAsync(new() { Value = "Cathedral" });
        await ClickIn(StopPopup(page), L.Add);
        page.WaitForAssertion(() => Assert.Equal(new[] { "Square", "Cathedral" }, StopNames(page)), Wait);
        // One map draw per added stop: two stops, two calls.
        Assert.Equal(2, JSInterop.Invocations["Maps.AddPointToMap"].Count);

        // The first edit icon opens the tour's own details, where its name is edited.
        await page.FindAll(".ti-edit")[0].ClickAsync(new());
        var name = page.WaitForElement(".overlay .horizontalViewCardDetails input.nameInput", Wait);
        await name.ChangeAsync(new() { Value = "Old town" });
        await name.BlurAsync(new());
        await Button(page, L.Apply).ClickAsync(new());
        WaitForTour(page, "Old town");
        // The Save button is looked up inside .show-in-desktop so that only one button matches.
        await ClickIn(page.Find(".show-in-desktop"), L.Save);

        Eventually(() => Assert.EndsWith("/WalkingTours", CurrentUri));
        StubServer.ResetCache();
        var handler = Server.HandlerFor(StubServer.Admin);
        await handler.Load(CosmosEntityType.WalkingTour);
        // Single also checks that the save created exactly one new tour alongside the seeded one.
        var saved = handler.AllWalkingTours.Single(t => t.Id != harbour.Id);
        Assert.Equal("Old town", saved.Name);
        Assert.Equal(new[] { "Stortorget, Lund", "Domkyrkan, Lund" }, saved.MapPoints.Select(p => p.Address));
        // The coordinate was passed as a float, and 13.1932f widened to a double is not exactly
        // 13.1932, so the comparison uses a tolerance.
        Assert.Equal(13.1932, saved.MapPoints[1].GpsData.Longitude, 0.0001);
        Assert.Equal("Cathedral", saved.MapPoints[1].NameLoc[Language.en]);
    }

    [Fact]
    public async Task WalkingTourEdit_AddsContentStops_MovesAndDeletesStops_AndSaves()
    {
        // The experience has no GPS data of its own; its stop takes the position of its anchor,
        // which gives the 12.99 longitude checked at the end.
        var walk = new Experience { NameLoc = { [Language.en] = "Harbour walk" },
            Anchors = { new AnchorData { GpsData = new GPSData { Latitude = 55.61, Longitude = 12.99 } } } };
        var bells = new Sound { NameLoc = { [Language.en] = "Bells" }, GpsData = new GPSData { Latitude = 55.60, Longitude = 13.00 } };
        // Adding this outing adds the experience it contains as a stop, shown as the experience's
        // name rather than the outing's.
        var dayOut = new Outing { NameLoc = { [Language.en] = "Day out" },
            OutingContent = { new ContentItem { Id = walk.Id, Type = ContentItem.ContentType.Experience } } };
        var tour = new WalkingTour { Name = "Malmö", PointsOrdered = true, MapPoints = { Stop("Square") } };
        await Seed(walk, bells, dayOut, tour);
        SignIn(StubServer.Admin);
        var page = Render<WalkingTourEdit>(p => p.Add(e => e.TourId, tour.Id));
        WaitForTour(page, "Malmö");

        // A sound picked from the list, then an outing's content.
        await AddContentStop(page, "Sound");
        await AddContentStop(page, "Outing");
        page.WaitForAssertion(() => Assert.Equal(new[] { "Square", "Bells", "Harbour walk" }, StopNames(page)), Wait);

        // Sorting shows the arrows: the square goes down one; then it is opened and removed.
        await page.FindAll("div.button").Single(b => b.TextContent == L.Sort).ClickAsync(new());
        // The first down arrow belongs to the first stop, so the square moves from first to
        // second.
        await page.WaitForElement(".ti-chevron-down", Wait).ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal(new[] { "Bells", "Square", "Harbour walk" }, StopNames(page)), Wait);
        // After the move, index 1 is the square, which is opened and removed.
        await page.FindAll(".content-list-vertical .horizontalCardViewLayout")[1].ClickAsync(new());
        await ClickIn(StopPopup(page), L.Remove);
        page.WaitForAssertion(() => Assert.Equal(new[] { "Bells", "Harbour walk" }, StopNames(page)), Wait);
        await Button(page, L.SaveAndPreview).ClickAsync(new());

        // Save and preview opens the tour's preview through a JS "open" call once the save has
        // gone through.
        Eventually(() => Assert.EndsWith("/WalkingTour/" + tour.Id, (string)JSInterop.VerifyInvoke("open").Arguments[0]!));
        var saved = (await Stored(tour.Id))!;
        // Each saved stop keeps the content's id and type, and its longitude is copied from the
        // sound and from the experience's anchor.
        Assert.Equal(new[] { (MapPointType.Sound, bells.Id, 13.00), (MapPointType.Experience, walk.Id, 12.99) },
            saved.MapPoints.Select(p => (p.MapPointType, p.Id, p.GpsData.Longitude)));
    }

    [Fact]
    public async Task WalkingTourEdit_AddsAnOutingWithAGpsItem_AndMovesTheSecondStopOfTheSameSound()
    {
        var bells = new Sound { NameLoc = { [Language.en] = "Bells" }, GpsData = new GPSData { Latitude = 55.60, Longitude = 13.00 } };
        // The outing holds a GPS item and the sound that the tour already uses.
        var dayOut = new Outing { NameLoc = { [Language.en] = "Day out" },
            OutingContent = { new ContentItem { Id = "gps", Type = ContentItem.ContentType.Gps }, new ContentItem { Id = bells.Id, Type = ContentItem.ContentType.Sound } } };
        var tour = new WalkingTour { Name = "Lund", PointsOrdered = true,
            MapPoints = { new MapPoint { Id = bells.Id, MapPointType = MapPointType.Sound }, Stop("Square") } };
        await Seed(bells, dayOut, tour);
        SignIn(StubServer.Admin);
        var page = Render<WalkingTourEdit>(p => p.Add(e => e.TourId, tour.Id));
        WaitForTour(page, "Lund");

        // The outing's GPS item has no stop of its own; its sound is a second stop of the bells.
        await AddContentStop(page, "Outing");
        // The GPS item adds nothing, and the sound is added again even though the tour already has
        // it, so the bells appear twice.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Bells", "Square", "Bells" }, StopNames(page)), Wait);

        // Each stop has its own number, and the last one moves up past the square.
        await page.FindAll("div.button").Single(b => b.TextContent == L.Sort).ClickAsync(new());
        // The numbers follow list position, so the two stops that share an id still get different
        // numbers.
        page.WaitForAssertion(() => Assert.Equal(new[] { "1", "2", "3" }, page.FindAll(".number-backing").Select(n => n.TextContent)), Wait);
        // The up arrow is taken from the third card, so the second bells stop is the one that
        // moves and not the first.
        await page.FindAll(".content-list-vertical .horizontalCardViewLayout")[2].QuerySelector(".ti-chevron-up")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal(new[] { "Bells", "Bells", "Square" }, StopNames(page)), Wait);
    }

    [Fact]
    public async Task WalkingTourEdit_SaveOverANewerServerCopy_ShowsTheConflictAndStaysWithTheEdits()
    {
        // The tour's stored modification time is an hour old, so the other handler's save below
        // makes the server copy newer than the page's copy.
        var tour = new WalkingTour { Name = "Harbour", LastModifiedDate = DateTime.UtcNow.AddHours(-1) };
        await Seed(tour);
        SignIn(StubServer.Admin);
        var page = Render<WalkingTourEdit>(p => p.Add(e => e.TourId, tour.Id));
        WaitForTour(page, "Harbour");

        // Another editor saves the tour in the meantime.
        var other = Server.HandlerFor(StubServer.Admin);
        var theirs = (await other.GetWalkingTourFromServerById(tour.Id))!;
        theirs.Name = "Harbour walk";
        // This save comes after the page has loaded the tour, so the page now holds an older copy.
        await other.SyncCosmosEntity(theirs);
        await page.FindAll(".ti-edit")[0].ClickAsync(new());
        await Type(page, ".overlay .horizontalViewCardDetails input.nameInput", "Old harbour");
        await Button(page, L.Apply).ClickAsync(new());
        WaitForTour(page, "Old harbour");
        await ClickIn(page.Find(".show-in-desktop"), L.Save);

        // The conflict message is matched by its literal text.
        page.WaitForAssertion(() => Assert.Contains("Mismatch of data between server and local version", page.Markup), Wait);
        WaitUntilLoaded();
        // After the conflict the page does not leave the editor and keeps the name typed locally.
        Assert.DoesNotContain("/WalkingTours", CurrentUri);
        Assert.Equal("Old harbour", page.Find(".headline4").TextContent);
    }

    [Fact]
    public async Task WalkingTourEdit_SaveAndPreview_ThenASecondSave_IsNoConflict()
    {
        var tour = new WalkingTour { Name = "Harbour", LastModifiedDate = DateTime.UtcNow.AddHours(-1) };
        await Seed(tour);
        SignIn(StubServer.Admin);
        var page = Render<WalkingTourEdit>(p => p.Add(e => e.TourId, tour.Id));
        WaitForTour(page, "Harbour");

        // The first save goes through the same button row that the final save uses.
        await ClickIn(page.Find(".show-in-desktop"), L.SaveAndPreview);
        // The preview opens once the first save has gone through.
        Eventually(() => JSInterop.VerifyInvoke("open"));
        WaitUntilLoaded();
        await page.FindAll(".ti-edit")[0].ClickAsync(new());
        await Type(page, ".overlay .horizontalViewCardDetails input.nameInput", "Old harbour");
        await Button(page, L.Apply).ClickAsync(new());
        WaitForTour(page, "Old harbour");
        await ClickIn(page.Find(".show-in-desktop"), L.Save);

        // The second save must reach the list without a conflict, so the page's copy is taken to
        // be in step with its own first save.
        Eventually(() => Assert.EndsWith("/WalkingTours", CurrentUri));
        Assert.DoesNotContain("Mismatch of data between server and local version", page.Markup);
        // The stored name shows that the second save was written.
        Assert.Equal("Old harbour", (await Server.HandlerFor(StubServer.Admin).GetWalkingTourFromServerById(tour.Id))!.Name);
    }

    [Fact]
    public async Task WalkingTourEdit_Delete_BinsTheTourAndReturnsToTheList()
    {
        var tour = new WalkingTour { Name = "Harbour" };
        await Seed(tour);
        SignIn(StubServer.Admin);
        var page = Render<WalkingTourEdit>(p => p.Add(e => e.TourId, tour.Id));
        WaitForTour(page, "Harbour");

        // Deleting asks for confirmation with the tour's name.
        await Delete(page, L.Delete, "Harbour");

        Eventually(() => Assert.EndsWith("/WalkingTours", CurrentUri));
        // The tour is still stored after the delete, only flagged as garbage.
        Assert.True((await Stored(tour.Id))!.IsGarbage);
    }

    [Fact]
    public async Task ShareTour_ShowsTheTourLink_CopiesIt_AndDownloadsItsQrCode()
    {
        SignIn(StubServer.Admin);

        // Nothing is seeded: the link and the QR code are built from the TourId alone.
        var page = Render<ShareTour>(p => p.Add(s => s.TourId, "harbour-walk"));

        var link = page.Find(".copyLarge a").GetAttribute("href")!;
        Assert.EndsWith("/tours/harbour-walk", link);
        WaitUntilLoaded();
        await page.Find(".copyLarge").ClickAsync(new());
        // Clicking the link box writes the same href to the clipboard.
        Assert.Equal(link, JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments[0]);
        var download = page.Find("a[download]");
        Assert.Contains(L.DownloadQRCode, download.TextContent);
        // The download href is a data URL; the part after the comma is the Base64 image.
        var png = Convert.FromBase64String(download.GetAttribute("href")!.Split(',')[1]);
        // The first four bytes are the start of the standard PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
    }

}
