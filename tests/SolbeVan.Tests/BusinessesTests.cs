/*
 * Component tests for business locations: the list, the view, and the editor's add, edit, save-as
 * and two-step delete. Each test seeds businesses with their headings, teams and cities, signs in,
 * drives the page with bUnit and then reads back what the stub server stored. A business belongs
 * to a city when that city's Experiences holds a CityItem with the business id, so several tests
 * check the cities as well as the business. The editor keeps Save disabled until something
 * changes, and the edit tests check that a single removal is enough to enable it and is saved.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Business locations (job 8): the list, the view and the editor.
/// </summary>
public class BusinessesTests : PageTest
{
    /// <summary>
    /// Builds a business with an English name and the given items.
    /// </summary>
    private static BusinessLocation NewBusiness(string name, params LocationItem[] items) =>
        new() { NameLoc = { [Language.en] = name }, Items = items.ToList() };

    /// <summary>
    /// A heading of type LocationHeadings; the add test also seeds a plain AdditionalContent to
    /// show the editor offers only this type.
    /// </summary>
    private static AdditionalContent NewHeading(string name) =>
        new() { Name = name, NameLoc = { [Language.en] = name }, Type = AdditionalContentType.LocationHeadings };

    /// <summary>
    /// Reads a business back from the stub server, null when it is missing; .Result blocks until
    /// the stub answers.
    /// </summary>
    private BusinessLocation? Stored(string id) => Server.HandlerFor(StubServer.Admin).GetBusinessFromServerById(id).Result;

    /// <summary>
    /// Reads a city back, assuming it exists.
    /// </summary>
    private City StoredCity(string id) => Server.HandlerFor(StubServer.Admin).GetCityFromServerById(id).Result!;

    [Fact]
    public async Task List_ShowsTheBusinessesNewestFirstAndTheSearchNarrowsThem()
    {
        var older = NewBusiness("Bakery");
        // Created a day earlier, so it must be listed after the newer Bookshop.
        older.CreateDate = DateTime.UtcNow.AddDays(-1);
        var binned = NewBusiness("Binned bar");
        // A binned business must not appear in the list at all.
        binned.IsGarbage = true;
        await Seed(older, NewBusiness("Bookshop"), binned);
        SignIn(StubServer.Admin);

        var list = Render<BusinessLocationPage>();

        // Newest first, so Bookshop (created now) comes before Bakery (a day back), and the binned
        // bar is left out.
        list.WaitForAssertion(() => Assert.Equal(["Bookshop", "Bakery"], list.FindAll(".cardTitle").Select(t => t.TextContent)), Wait);
        Assert.Equal("/businessview/" + older.Id, list.FindAll("a.addCard")[1].GetAttribute("href"));
        WaitUntilLoaded();
        // "BAK" in capitals still matches "Bakery" and not "Bookshop", so the search ignores case.
        await list.Find("input.lineInput").InputAsync(new() { Value = "BAK" });
        Assert.Equal(["Bakery"], list.FindAll(".cardTitle").Select(t => t.TextContent));

        // The new card leads straight to the add page.
        await list.Find(".addCard.newCard").ClickAsync(new());
        Assert.EndsWith("/businessadd", CurrentUri);
    }

    [Fact]
    public void List_ForANonAdmin_ShowsTheServiceDescriptionOnly()
    {
        // A user without the admin claim sees the service description and no business cards.
        SignIn(new SignInUser("Una User", "una@example.org"));

        var list = Render<BusinessLocationPage>();

        list.WaitForAssertion(() => Assert.Contains(Client.Localization.ServiceDescriptionResource.ExperienceHeading, list.Markup), Wait);
        Assert.Empty(list.FindAll(".addCard"));
    }

    [Fact]
    public async Task View_ShowsItsItemsHeadingsCityGpsTeamAndQrCode()
    {
        var heading = NewHeading("Food");
        var team = new Culture_Models.Models.TeamData { Name = "Harbour team" };
        var business = NewBusiness("Bakery", new LocationItem
        {
            NameLoc = { [Language.en] = "Cinnamon bun" }, SubNameLoc = { [Language.en] = "Fresh" }, Price = "35 kr"
        });
        business.Headings.Add(heading.Id);
        business.GpsData = new GPSData { Latitude = 55.7, Longitude = 13.2 };
        business.Team = team.Id;
        // With a deep link set, the view also shows a QR code image.
        business.DeepLink = "https://app.example/business/1";
        // Lund lists the business in Experiences and Malmö does not, so only Lund appears on the
        // cities card.
        var city = new City { Name = "Lund", Experiences = { new CityItem { Id = business.Id } } };
        await Seed(heading, team, business, city, new City { Name = "Malmö" });
        SignIn(StubServer.Admin);

        var view = Render<BusinessLocationView>(p => p.Add(v => v.BusinessId, business.Id));

        view.WaitForAssertion(() => Assert.Contains("Cinnamon bun", view.Markup), Wait);
        Assert.Contains("35 kr", view.Markup);
        Assert.Contains("Fresh", view.Markup);
        Assert.Equal(["Food"], CardOf(view, L.Categories).QuerySelectorAll(".cardListItem").Select(i => i.TextContent));
        Assert.Equal(["Lund"], CardOf(view, L.Cities).QuerySelectorAll(".cardListItem").Select(i => i.TextContent));
        Assert.Contains("55.7", CardOf(view, L.GPS).TextContent);
        // The team name is awaited separately because it can appear after the rest of the view.
        view.WaitForAssertion(() => Assert.Contains("Harbour team", CardOf(view, L.Team).TextContent), Wait);
        Assert.NotNull(view.Find("img.qrCode"));

        await Button(view, L.BusinessEdit).ClickAsync(new());
        Assert.EndsWith("/businessedit/" + business.Id, CurrentUri);
    }

    [Fact]
    public void ViewAndEdit_UnknownId_ShowTheNotFoundMessage()
    {
        SignIn(StubServer.Admin);

        var view = Render<BusinessLocationView>(p => p.Add(v => v.BusinessId, "no-such-business"));
        var edit = Render<BusinessLocationEdit>(p => p.Add(e => e.BusinessId, "no-such-business"));

        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
        edit.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, edit.Markup), Wait);
    }

    [Fact]
    public async Task Add_SavesNameItemGpsHeadingCityAndTeamAndOpensTheView()
    {
        var heading = NewHeading("Food");
        var team = new Culture_Models.Models.TeamData { Name = "Harbour team" };
        var city = new City { Name = "Lund" };
        await Seed(heading, team, city, new AdditionalContent { Name = "Walks", NameLoc = { [Language.en] = "Walks" } });
        SignIn(StubServer.Admin);
        var edit = Render<BusinessLocationEdit>();
        var name = edit.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Bakery" });
        await name.BlurAsync(new());

        await Button(edit, L.NewItem).ClickAsync(new());
        await edit.Find(".cardList input.inputSmallTitleName").ChangeAsync(new() { Value = "Cinnamon bun" });
        // The third small title input in the item card is its price; the first is its name.
        var price = edit.FindAll(".cardList input.inputSmallTitleName")[2];
        await price.ChangeAsync(new() { Value = "35 kr" });
        await price.BlurAsync(new());
        // The first input in the GPS block is the latitude.
        var latitude = edit.FindAll(".gps-block input")[0];
        await latitude.ChangeAsync(new() { Value = "55.7" });
        await latitude.BlurAsync(new());
        await CardOf(edit, L.Categories).QuerySelector(".ti-plus")!.ClickAsync(new());
        // Only the business headings are offered.
        edit.WaitForAssertion(() => Assert.Equal(["Food"], edit.FindAll(".overlay .cardListItem").Select(i => i.TextContent)));
        await Pick(edit, "Food");
        await CardOf(edit, L.Cities).QuerySelector(".ti-plus")!.ClickAsync(new());
        await Pick(edit, "Lund");
        // Waits until the team picker offers the seeded team before choosing it.
        edit.WaitForAssertion(() => Assert.Contains(team.Id, CardOf(edit, L.Team).InnerHtml), Wait);
        await CardOf(edit, L.Team).QuerySelector("select")!.ChangeAsync(new() { Value = team.Id });
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("/businessview/", CurrentUri));
        var stored = Stored(CurrentUri.Split('/').Last())!;
        Assert.Equal("Bakery", stored.NameLoc[Language.en]);
        Assert.Equal(("Cinnamon bun", "35 kr"), (stored.Items.Single().NameLoc[Language.en], stored.Items.Single().Price));
        Assert.Equal(55.7, stored.GpsData.Latitude);
        Assert.Equal([heading.Id], stored.Headings);
        Assert.Equal(team.Id, stored.Team);
        // Saving also adds a CityItem for the new business to the picked city.
        Assert.Equal(stored.Id, StoredCity(city.Id).Experiences.Single().Id);
    }

    [Fact]
    public async Task Edit_ShowsItsCitiesAndSavesRemovalsOfItemsCitiesAndHeadingsAlone()
    {
        var heading = NewHeading("Food");
        var business = NewBusiness("Bakery", new LocationItem { NameLoc = { [Language.en] = "Bun" } });
        business.Headings.Add(heading.Id);
        var lund = new City { Name = "Lund", Experiences = { new CityItem { Id = business.Id } } };
        var malmo = new City { Name = "Malmö", Experiences = { new CityItem { Id = business.Id } } };
        await Seed(heading, business, lund, malmo, new City { Name = "Ystad" });
        SignIn(StubServer.Admin);
        var edit = Render<BusinessLocationEdit>(p => p.Add(e => e.BusinessId, business.Id));

        // Both cities that list the business show up on the editor's cities card.
        edit.WaitForAssertion(() => Assert.Equal(2, CardOf(edit, L.Cities).QuerySelectorAll(".cardListRow").Length), Wait);
        // Save stays disabled until something changes.
        Assert.True(Button(edit, L.Save).HasAttribute("disabled"));
        // Binning the only item counts as a change and enables Save.
        await edit.Find(".cardList .ti-trash").ClickAsync(new());
        Assert.False(Button(edit, L.Save).HasAttribute("disabled"));
        await CardOf(edit, L.Categories).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        await CardOf(edit, L.Cities).QuerySelectorAll(".cardListRow").First(r => r.TextContent.Contains("Lund")).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        // The star marks the remaining city, Malmö, as featured for this business.
        await CardOf(edit, L.Cities).QuerySelector(".ti-star")!.ClickAsync(new());
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/businessview/" + business.Id, CurrentUri));
        var stored = Stored(business.Id)!;
        // Item, heading and Lund removals were all saved, and only Malmö still lists the business,
        // now featured.
        Assert.Empty(stored.Items);
        Assert.Empty(stored.Headings);
        Assert.Empty(StoredCity(lund.Id).Experiences);
        Assert.True(StoredCity(malmo.Id).Experiences.Single().IsFeatured);
    }

    [Fact]
    public async Task Edit_SavesACategoryRemovedAlone_AndCitiesRemovedAndPickedAgain()
    {
        var heading = NewHeading("Food");
        var business = NewBusiness("Bakery");
        business.Headings.Add(heading.Id);
        var lund = new City { Name = "Lund", Experiences = { new CityItem { Id = business.Id } } };
        var ystad = new City { Name = "Ystad" };
        await Seed(heading, business, lund, ystad);
        SignIn(StubServer.Admin);
        var edit = Render<BusinessLocationEdit>(p => p.Add(e => e.BusinessId, business.Id));
        edit.WaitForAssertion(() => Assert.Single(CardOf(edit, L.Cities).QuerySelectorAll(".cardListRow")), Wait);
        // Removes a city row by name, looking the row up again each time.
        Task RemoveCity(string name) => CardOf(edit, L.Cities).QuerySelectorAll(".cardListRow")
            .First(r => r.TextContent.Contains(name)).QuerySelector(".ti-trash-x")!.ClickAsync(new());

        Assert.True(Button(edit, L.Save).HasAttribute("disabled"));
        await CardOf(edit, L.Categories).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        // Removing the heading alone is enough to enable Save, and it is stored without any other
        // edit.
        Assert.False(Button(edit, L.Save).HasAttribute("disabled"));

        // Lund featured and Ystad added, both removed, then both picked again.
        await CardOf(edit, L.Cities).QuerySelector(".ti-star")!.ClickAsync(new());
        await Pick(edit, "Ystad", L.Cities);
        await RemoveCity("Lund");
        await RemoveCity("Ystad");
        await Pick(edit, "Lund", L.Cities);
        // Each city ends up with one entry for the business even though both were removed and
        // picked again.
        await Pick(edit, "Ystad", L.Cities);
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/businessview/" + business.Id, CurrentUri));
        Assert.Empty(Stored(business.Id)!.Headings);
        Assert.Equal(business.Id, StoredCity(lund.Id).Experiences.Single().Id);
        Assert.Equal(business.Id, StoredCity(ystad.Id).Experiences.Single().Id);
    }

    [Fact]
    public async Task SaveAs_StoresAnInactiveRenamedCopyAndKeepsTheOriginal()
    {
        var business = NewBusiness("Bakery");
        business.IsActive = true;
        await Seed(business);
        SignIn(StubServer.Admin);
        var edit = Render<BusinessLocationEdit>(p => p.Add(e => e.BusinessId, business.Id));

        // Save as on an unchanged business stores a copy and opens the copy's view.
        await Button(edit, L.SaveAs).ClickAsync(new());

        Eventually(() => Assert.Contains("/businessview/", CurrentUri));
        var copy = Stored(CurrentUri.Split('/').Last())!;
        Assert.NotEqual(business.Id, copy.Id);
        // The copy's name starts with the original name, a bracket and the duplicated marker, and
        // the original keeps its name.
        Assert.StartsWith("Bakery[" + L.Duplicated, copy.NameLoc[Language.en]);
        Assert.False(copy.IsActive);
        Assert.Equal("Bakery", Stored(business.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Delete_FirstBinsTheBusinessThenDeletesIt()
    {
        var business = NewBusiness("Bakery");
        business.IsActive = true;
        await Seed(business);
        SignIn(StubServer.Admin);

        // Renders a fresh editor for each delete and then navigates home, so the second wait on
        // "/businesses" has to see a new navigation instead of passing at once on the old URL.
        async Task DeleteThroughThePopup(string button)
        {
            var edit = Render<BusinessLocationEdit>(p => p.Add(e => e.BusinessId, business.Id));
            await Delete(edit, button, "Bakery");
            Eventually(() => Assert.EndsWith("/businesses", CurrentUri));
            Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        }

        // The first delete only bins: the business stays stored with IsGarbage set and IsActive
        // cleared.
        await DeleteThroughThePopup(L.Delete);
        Assert.True(Stored(business.Id)!.IsGarbage);
        Assert.False(Stored(business.Id)!.IsActive);

        // Deleting the binned business permanently removes it from the server.
        await DeleteThroughThePopup(L.DeletePermanently);
        Assert.Null(Stored(business.Id));
    }

    [Fact]
    public async Task View_InAnotherLanguage_ShowsTheItemsInIt()
    {
        // The item and the business both have a Swedish name next to the English one.
        var business = NewBusiness("Bakery", new LocationItem { NameLoc = { [Language.en] = "Bun", [Language.sv] = "Bulle" } });
        business.NameLoc[Language.sv] = "Bageri";
        await Seed(business);
        SignIn(StubServer.Admin);
        var view = Render<BusinessLocationView>(p => p.Add(v => v.BusinessId, business.Id));
        view.WaitForAssertion(() => Assert.Equal("Bun", view.Find(".smallHorizontalCardViewLayout h3").TextContent), Wait);

        WaitUntilLoaded();
        // The language picker in the view title switches the item names to Swedish.
        await view.Find(".cardViewTitle select").ChangeAsync(new() { Value = "sv" });

        view.WaitForAssertion(() => Assert.Equal("Bulle", view.Find(".smallHorizontalCardViewLayout h3").TextContent));
    }
}
