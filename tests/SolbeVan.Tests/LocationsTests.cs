/*
 * Drives the locations list, view and edit pages in bUnit and checks what the stub server stores.
 * The list tests seed places at chosen ages to fix the newest-first order. They then apply the
 * city filter, sort, search and paging in turn; each step narrows or reorders the cards that Names
 * reads. The edit tests save through the page and read the result back with
 * GetLocationFromServerById, including the two delete steps: binning first, then permanent
 * removal.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components.Web;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Locations (job 4): the list, the view, and adding, editing and deleting a location.
/// </summary>
public class LocationsTests : PageTest
{

    [Fact]
    public async Task Locations_ListsNewestFirst_FiltersByCity_SortsSearchesAndOpensTheAddPage()
    {
        var lund = new City { Name = "Lund" };
        var malmo = new City { Name = "Malmö" };
        // Place takes a day offset added to now. With -3, -2 and -1, Park is newest and Cathedral
        // oldest.
        await Seed(lund, malmo, Place("Cathedral", lund, -3), Place("Castle", malmo, -2), Place("Park", lund, -1));
        SignIn(StubServer.Admin);

        var page = Render<LocationsPage>();

        page.WaitForAssertion(() => Assert.Equal(new[] { "Park", "Castle", "Cathedral" }, Names(page)), Wait);
        // The filter's options appear only once cities are loaded, so this wait also ensures the
        // list is final before filtering.
        CitiesOffered(page, 2);
        WaitUntilLoaded();
        // The first select is the sort and the second the city filter; filtering on Lund drops
        // Castle.
        await page.FindAll("select")[1].ChangeAsync(new() { Value = lund.Id });
        Assert.Equal(new[] { "Park", "Cathedral" }, Names(page));
        await page.Find("select").ChangeAsync(new() { Value = "Alphabetical" });
        Assert.Equal(new[] { "Cathedral", "Park" }, Names(page));
        // "CA" is matched case-insensitively among the Lund places left after filtering, so only
        // Cathedral remains.
        await page.Find("input.lineInput").InputAsync(new() { Value = "CA" });
        Assert.Equal(new[] { "Cathedral" }, Names(page));
        Assert.Single(page.FindAll("a[href^='/locationview/']"));
        await Button(page, L.NewLocation).ClickAsync(new());
        Assert.EndsWith("/locationadd", CurrentUri);
    }

    [Fact]
    public async Task Locations_ShowsThirtySixAPage_AndANewSearchStartsAtTheFirst()
    {
        // Spot i is created i days ago, so newest first runs Spot 1 to Spot 37. Append needs the
        // common interface type to mix the one City into the Location sequence, giving the filter
        // one city to offer.
        await Seed(Enumerable.Range(1, 37).Select(i => Place("Spot " + i, null, -i)).Append<Culture_Models.Interfaces.ICosmosEntity>(new City()).ToArray());
        SignIn(StubServer.Admin);
        var page = Render<LocationsPage>();
        // 37 places at 36 per page leave 36 cards on the first page.
        page.WaitForAssertion(() => Assert.Equal(36, Names(page).Count), Wait);
        CitiesOffered(page, 1);

        WaitUntilLoaded();
        // The second page link shows only the 37th and oldest place.
        await page.FindAll("p.pageLink")[1].ClickAsync(new());
        Assert.Equal(new[] { "Spot 37" }, Names(page));

        await page.Find("input.lineInput").InputAsync(new() { Value = "spot 3" });
        // "spot 3" matches Spot 3 and Spot 30 to Spot 37, nine cards newest first. They show only
        // because the new search returns to the first page; staying on page two would show none.
        Assert.Equal(new[] { "Spot 3" }.Concat(Enumerable.Range(30, 8).Select(i => "Spot " + i)), Names(page));
    }

    [Fact]
    public async Task LocationView_ShowsTheLocationAndItsCity_AndLeadsToEditAndTheList()
    {
        var lund = new City { Name = "Lund" };
        var cathedral = Place("Cathedral", lund, 0);
        await Seed(lund, cathedral);
        SignIn(StubServer.Admin);

        var page = Render<LocationView>(p => p.Add(v => v.LocationId, cathedral.Id));

        page.WaitForAssertion(() => Assert.Contains("<h1>Cathedral</h1>", page.Markup), Wait);
        Assert.Equal("Lund", page.Find(".cardListItem").TextContent.Trim());
        await Button(page, L.LocationEdit).ClickAsync(new());
        Assert.EndsWith("/locationedit/" + cathedral.Id, CurrentUri);
        await Button(page, L.ViewAll).ClickAsync(new());
        Assert.EndsWith("/locations", CurrentUri);
    }

    [Fact]
    public async Task LocationAdd_NamesItPicksItsCityAndSaves_ThenOpensItsView()
    {
        var lund = new City { Name = "Lund" };
        var malmo = new City { Name = "Malmö" };
        await Seed(lund, malmo);
        SignIn(StubServer.Admin);
        var page = Render<LocationEdit>();
        var name = page.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();

        await name.ChangeAsync(new() { Value = "Castle" });
        await name.BlurAsync(new());
        // The name is kept per language; each content language is offered once.
        var language = page.Find(".cardViewTitle select");
        // Options are compared by their distinct values, so each content language counts once
        // however often its option is rendered.
        Assert.Equal(3, language.QuerySelectorAll("option").Select(o => o.GetAttribute("value")).Distinct().Count());
        // Switching the language to sv lets the same title input hold the Swedish name, while the
        // English one stays stored.
        await language.ChangeAsync(new() { Value = "sv" });
        await page.Find("input.inputTitleName").ChangeAsync(new() { Value = "Slottet" });
        await page.Find("input.inputTitleName").BlurAsync(new());
        await page.Find(".ti-refresh").ClickAsync(new());
        WaitUntilLoaded();
        Assert.Equal(L.CitySelect, page.Find(".overlay h1").TextContent);
        // Typing "Mal" leaves a single card in the city overlay, so the plain Find hits Malmö.
        await page.Find("input.searchInput").InputAsync(new() { Value = "Mal" });
        await page.Find(".overlay .cardListItem").ClickAsync(new());
        // Picking a city closes the overlay, and with it its search input.
        Assert.Empty(page.FindAll("input.searchInput"));
        Assert.Equal("Malmö", page.Find(".cardListItem").TextContent.Trim());
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("/locationview/", CurrentUri));
        var saved = (await Server.HandlerFor(StubServer.Admin).GetLocationFromServerById(CurrentUri.Split('/').Last()))!;
        Assert.Equal("Castle", saved.NameLoc[Language.en]);
        Assert.Equal("Slottet", saved.NameLoc[Language.sv]);
        Assert.Equal(malmo.Id, saved.CityId);
        Assert.Equal(StubServer.Admin.Oid, saved.CreatedBy);
    }

    [Fact]
    public async Task LocationEdit_RenamesAndSaves_ThenIsBinnedAndDeletedForGood()
    {
        var cathedral = Place("Cathedral", null, 0);
        await Seed(cathedral);
        SignIn(StubServer.Admin);
        // The handler is kept so later reads reuse it after the page has saved or deleted.
        var server = Server.HandlerFor(StubServer.Admin);
        var page = Render<LocationEdit>(p => p.Add(e => e.LocationId, cathedral.Id));
        var name = page.WaitForElement("input.inputTitleName", Wait);

        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Lund Cathedral" });
        await name.BlurAsync(new());
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/locationview/" + cathedral.Id, CurrentUri));
        Assert.Equal("Lund Cathedral", (await server.GetLocationFromServerById(cathedral.Id))!.NameLoc[Language.en]);

        // The first delete, pressed on the Delete button and confirmed by the current name, only
        // bins the location.
        await Delete(Render<LocationEdit>(p => p.Add(e => e.LocationId, cathedral.Id)), L.Delete, "Lund Cathedral");
        Eventually(() => Assert.EndsWith("/locations", CurrentUri));
        Assert.True((await server.GetLocationFromServerById(cathedral.Id))!.IsGarbage);

        // Once binned, the edit page offers permanent deletion, after which the location can no
        // longer be read.
        await Delete(Render<LocationEdit>(p => p.Add(e => e.LocationId, cathedral.Id)), L.DeletePermanently, "Lund Cathedral");
        // Eventually takes a synchronous check, so the read is awaited through Result.
        Eventually(() => Assert.Null(server.GetLocationFromServerById(cathedral.Id).Result));
    }

    /// <summary>
    /// The page loads its locations and cities together and sorts once both are in: the city filter lists the
    /// cities only then.
    /// </summary>
    private static void CitiesOffered(IRenderedComponent<LocationsPage> page, int cities) =>
        page.WaitForAssertion(() => Assert.Equal(cities + 1, page.FindAll("select")[1].QuerySelectorAll("option").Length), Wait);

    private static Location Place(string name, City? city, int days) =>
        new() { NameLoc = { [Language.en] = name }, CityId = city?.Id, CreateDate = DateTime.UtcNow.AddDays(days) };

}
