/*
 * Drives the city pages through bUnit against StubServer: it seeds cities and the items they list,
 * signs a user in, renders CitiesPage, CityView or CityEdit, clicks and types, then checks the
 * markup, the current URI and what the server now holds. Signing in as admin unlocks the view
 * links and the editor, and a plain user gets neither. Save errors reach the page as status codes
 * in the markup: conflicts, unknown ids and oversized images. ServerCities clears the shared cache
 * before it reads, because a load could otherwise return a list cached before the page saved.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components.Forms;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using Microsoft.AspNetCore.Components.Web;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Cities (job 3): the list, the view, and adding, editing and deleting a city.
/// </summary>
public class CitiesTests : PageTest
{

    [Fact]
    public async Task Cities_ListsNewestFirst_SortsByName_SearchesAndOpensTheAddPage()
    {
        // The creation dates set the order. Malmö is one day old, Lund two and Arvika three, so
        // newest first reads Malmö, Lund, Arvika and alphabetical reads Arvika, Lund, Malmö.
        await Seed(new City { Name = "Lund", CreateDate = DateTime.UtcNow.AddDays(-2) },
            new City { Name = "Malmö", CreateDate = DateTime.UtcNow.AddDays(-1) },
            new City { Name = "Arvika", CreateDate = DateTime.UtcNow.AddDays(-3) });
        SignIn(StubServer.Admin);

        var page = Render<CitiesPage>();

        page.WaitForAssertion(() => Assert.Equal(new[] { "Malmö", "Lund", "Arvika" }, Names(page)), Wait);
        // An admin gets one view link per city card; the role test below checks that the same
        // selector finds none.
        Assert.Equal(3, page.FindAll("a[href^='/cityview/']").Count);
        WaitUntilLoaded();
        // Choosing Alphabetical reorders the same three names in place, and the assertion follows
        // the change directly.
        await page.Find("select").ChangeAsync(new() { Value = "Alphabetical" });
        Assert.Equal(new[] { "Arvika", "Lund", "Malmö" }, Names(page));
        // The search ignores case.
        await page.Find("input.lineInput").InputAsync(new() { Value = "LU" });
        // Of the three names only Lund contains "lu", so a single card is left.
        Assert.Equal(new[] { "Lund" }, Names(page));
        // The new-city button navigates away rather than opening a form in place, so the check is
        // on the URI.
        await Button(page, L.NewCity).ClickAsync(new());
        Assert.EndsWith("/cityadd", CurrentUri);
    }

    [Fact]
    public async Task Cities_WithoutTheAdminRole_ShowsCardsWithoutLinksAndNoEditPage()
    {
        await Seed(new City { Name = "Lund" });
        // The user is signed in with "User" where StubServer.Admin carries the admin role.
        SignIn(new SignInUser("Una User", "una@example.org", "User"));

        var list = Render<CitiesPage>();
        // CityEdit with no CityId is the add form, as the CityAdd test shows; for this user it
        // renders no name input at all.
        var edit = Render<CityEdit>();

        list.WaitForAssertion(() => Assert.Equal(new[] { "Lund" }, Names(list)), Wait);
        Assert.Empty(list.FindAll("a[href^='/cityview/']"));
        Assert.Empty(edit.FindAll("input.inputTitleName"));
    }

    [Fact]
    public async Task CityView_ShowsTheCityItsListsAndSettings_AndLeadsToEditAndTheList()
    {
        // The city holds only the ids of these items, yet the view shows their English names, so
        // each item is seeded as an entity of its own.
        var walk = new Experience { NameLoc = { [Language.en] = "Harbour walk" } };
        var bells = new Sound { NameLoc = { [Language.en] = "Bells" } };
        var dayOut = new Outing { NameLoc = { [Language.en] = "Day out" } };
        var city = new City
        {
            Name = "Lund", IsActive = true,
            Experiences = { new CityItem { Id = walk.Id, IsFeatured = true } },
            Sounds = { new CityItem { Id = bells.Id } },
            Outings = { new CityItem { Id = dayOut.Id } },
            Activities = { new ActivityItem { Id = "kayak", Name = "Kayak" } }
        };
        await Seed(walk, bells, dayOut, city);
        SignIn(StubServer.Admin);

        var page = Render<CityView>(p => p.Add(v => v.CityId, city.Id));

        // Waiting on the experience name means the linked items have been resolved before the rest
        // is checked.
        page.WaitForAssertion(() => Assert.Contains("Harbour walk", page.Markup), Wait);
        Assert.All(new[] { "Lund", "Bells", "Day out", "Kayak" }, text => Assert.Contains(text, page.Markup));
        // Only the walk is featured, so exactly one filled star appears across the three lists.
        Assert.Single(page.FindAll(".ti-star-filled"));
        // Live on, development off, both read-only.
        var switches = page.FindAll("input[type=checkbox]");
        Assert.Equal(new[] { true, false }, switches.Select(s => s.HasAttribute("checked")));
        Assert.All(switches, s => Assert.True(s.HasAttribute("disabled")));
        // Edit goes to the city's own edit route, which carries its id.
        await Button(page, L.CityEdit).ClickAsync(new());
        Assert.EndsWith("/cityedit/" + city.Id, CurrentUri);
        await Button(page, L.ViewAll).ClickAsync(new());
        Assert.EndsWith("/cities", CurrentUri);
    }

    [Fact]
    public async Task CityAdd_SavesTheNewCityWithItsCreatorAndReturnsToTheList()
    {
        SignIn(StubServer.Admin);
        // No CityId is passed, so CityEdit starts as an empty new city.
        var page = Render<CityEdit>();
        var name = page.WaitForElement("input.inputTitleName", Wait);

        WaitUntilLoaded();
        // The change is followed by a blur, as when a user leaves the field, before Save is
        // pressed.
        await name.ChangeAsync(new() { Value = "Visby" });
        await name.BlurAsync(new());
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/cities", CurrentUri));
        // After a cache reset the server holds exactly this one city, with the signed-in admin's
        // Oid recorded as its creator.
        var saved = Assert.Single(await ServerCities());
        Assert.Equal("Visby", saved.Name);
        Assert.Equal(StubServer.Admin.Oid, saved.CreatedBy);
    }

    [Fact]
    public async Task CityEdit_RemovesAndFavouritesListItems_SwitchesItLive_UploadsItsImage_AndSaves()
    {
        var walk = new Experience { NameLoc = { [Language.en] = "Harbour walk" } };
        var bells = new Sound { NameLoc = { [Language.en] = "Bells" } };
        var city = new City
        {
            Name = "Lund",
            Experiences = { new CityItem { Id = walk.Id } },
            Sounds = { new CityItem { Id = bells.Id } }
        };
        await Seed(walk, bells, city);
        SignIn(StubServer.Admin);
        var page = Render<CityEdit>(p => p.Add(e => e.CityId, city.Id));
        page.WaitForAssertion(() => Assert.Contains("Bells", page.Markup), Wait);

        // Experiences come first, then sounds: star the walk, take out the bells.
        WaitUntilLoaded();
        await page.FindAll(".ti-star")[0].ClickAsync(new());
        // Index 1 is the bells: with one experience and one sound, the trash icons run walk, then
        // bells.
        await page.FindAll(".ti-trash-x")[1].ClickAsync(new());
        // The first checkbox is the live switch, so ticking it sets IsActive, which is checked
        // after the save.
        await page.FindAll("input[type=checkbox]")[0].ChangeAsync(new() { Value = true });
        // A 2048-byte image is far under the 300 kB refusal tested below, so this upload is
        // accepted.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[2048], "lund.png", null, "image/png"));
        // The stored image URL contains /files/{city id}/, so its appearance in the markup shows
        // that the upload finished before Save is pressed.
        page.WaitForAssertion(() => Assert.Contains("/files/" + city.Id + "/", page.Markup), Wait);
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/cities", CurrentUri));
        // An admin handler reads back what the save wrote: the walk kept and featured, the sound
        // list empty, the city live and the landscape image set.
        var saved = (await Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id))!;
        Assert.True(Assert.Single(saved.Experiences).IsFeatured);
        Assert.Empty(saved.Sounds);
        Assert.True(saved.IsActive);
        Assert.Contains("/files/" + city.Id + "/", saved.ImageUrls.Landscape);
    }

    [Fact]
    public async Task CityEdit_RefusedOrFailedImage_ShowsItsErrorAndKeepsTheOldImage()
    {
        var city = new City { Name = "Lund" };
        await Seed(city);
        SignIn(StubServer.Admin);
        var page = Render<CityEdit>(p => p.Add(e => e.CityId, city.Id));
        page.WaitForElement("input[type=file]", Wait);
        // The same InputFile component takes both uploads.
        var upload = page.FindComponent<InputFile>();

        // The storage refuses an image of 300 kB or more and says why.
        WaitUntilLoaded();
        // 400 * 1024 is 409,600 bytes, which the error reports as 400 kb.
        upload.UploadFiles(InputFileContent.CreateFromBinary(new byte[400 * 1024], "big.png", null, "image/png"));
        page.WaitForAssertion(() => Assert.Contains("Compressed Size = 400 kb", page.Markup), Wait);
        // The first error is dismissed before the second upload.
        await Button(page, "Dismiss").ClickAsync(new());

        // Over 5 MiB the file is not even sent: the request fails as an unsupported media type.
        upload.UploadFiles(InputFileContent.CreateFromBinary(new byte[6 * 1024 * 1024], "huge.png", null, "image/png"));
        // 6 * 1024 * 1024 is 6,291,456 bytes, past 5 MiB (5,242,880), so the page shows the 415
        // status.
        page.WaitForAssertion(() => Assert.Contains("415", page.Markup), Wait);
        // Neither failure put a /files/ URL into the page.
        Assert.DoesNotContain("/files/", page.Markup);
    }

    [Fact]
    public async Task CityEdit_SaveOverANewerServerCopy_ShowsTheConflictAndStays()
    {
        var city = new City { Name = "Lund", LastModifiedDate = DateTime.UtcNow.AddHours(-1) };
        await Seed(city);
        SignIn(StubServer.Admin);
        var page = Render<CityEdit>(p => p.Add(e => e.CityId, city.Id));
        var name = page.WaitForElement("input.inputTitleName", Wait);

        // Another editor saves the city in the meantime.
        var other = Server.HandlerFor(StubServer.Admin);
        // A second admin handler loads and saves the city after the page has read it, so the
        // page's copy is now behind the server's.
        var theirs = (await other.GetCityFromServerById(city.Id))!;
        theirs.Name = "Lund C";
        await other.SyncCosmosEntity(theirs);
        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Lunda" });
        await name.BlurAsync(new());
        await Button(page, L.Save).ClickAsync(new());

        // The page's save is refused with the mismatch message and 409; it stays on the edit page
        // and the server keeps the other editor's name.
        page.WaitForAssertion(() => Assert.Contains("Mismatch of data between server and local version", page.Markup), Wait);
        Assert.Contains("409", page.Markup);
        Assert.DoesNotContain("/cities", CurrentUri);
        Assert.Equal("Lund C", (await other.GetCityFromServerById(city.Id))!.Name);
    }

    [Fact]
    public void CityEdit_UnknownId_ShowsNotFound()
    {
        SignIn(StubServer.Admin);

        // An id with no stored city gives the not-found message and 404, and the name input is
        // never rendered.
        var page = Render<CityEdit>(p => p.Add(e => e.CityId, "no-such-city"));

        page.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, page.Markup), Wait);
        Assert.Contains("404", page.Markup);
        Assert.Empty(page.FindAll("input.inputTitleName"));
    }

    [Fact]
    public async Task CityEdit_DeleteAfterTypingTheName_BinsTheCityThenDeletesItForGood()
    {
        var city = new City { Name = "Lund", IsActive = true };
        await Seed(city);
        SignIn(StubServer.Admin);
        var page = Render<CityEdit>(p => p.Add(e => e.CityId, city.Id));

        // The first delete, confirmed by typing the city's name, bins the city and takes it
        // offline.
        await Delete(page, L.Delete, "Lund");

        Eventually(() => Assert.EndsWith("/cities", CurrentUri));
        var binned = (await Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id))!;
        Assert.True(binned.IsGarbage);
        Assert.False(binned.IsActive);

        // Opened again from the bin, the city offers DeletePermanently, which removes it from the
        // server.
        var again = Render<CityEdit>(p => p.Add(e => e.CityId, city.Id));
        await Delete(again, L.DeletePermanently, "Lund");

        Eventually(() => Assert.Empty(ServerCities().Result));
    }

    /// <summary>
    /// The cities the stand-in holds, read afresh.
    /// </summary>
    private async Task<List<City>> ServerCities()
    {
        // ResetCache comes first so that Load reads the server instead of returning a list cached
        // before the page saved, as Load_KeepsTheCacheUntilItIsStale shows.
        StubServer.ResetCache();
        var handler = Server.HandlerFor(StubServer.Admin);
        await handler.Load(CosmosEntityType.City);
        return handler.AllCities;
    }
}
