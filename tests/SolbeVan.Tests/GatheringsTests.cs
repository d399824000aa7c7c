/*
 * Drives the gatherings list, view and edit pages through bUnit against seeded stub data and
 * checks what the stub server stores afterwards. Each test seeds entities, signs in and renders
 * one page. It then acts on the markup, or calls the edit page's static calendar callbacks inside
 * page.InvokeAsync, so they run on the renderer's dispatcher. Calendar drawing is checked through
 * the recorded JSInterop calls. Results are read back through Stored, which resets the stub cache
 * first, so the assertions see what the save wrote rather than what the test seeded.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Gatherings (job 12): the list, the view, and adding, editing and deleting a gathering with its
/// calendar of events (the calendar script's callbacks are called as the script calls them).
/// </summary>
public class GatheringsTests : PageTest
{

    /// <summary>
    /// Sets CreateDate daysAgo days before now, so a larger daysAgo is an older gathering. With 1,
    /// 2 and 3, newest-first order is Market, Choir, Yoga.
    /// </summary>
    private static Gathering Named(string name, int daysAgo = 0) =>
        new() { NameLoc = { [Language.en] = name }, CreateDate = DateTime.UtcNow.AddDays(-daysAgo) };

    /// <summary>
    /// LinkedType decides what the gathering is linked to once this activity is picked: a Location
    /// activity asks for a location and its city, an Outing activity asks for an outing.
    /// </summary>
    private static ActivityTypeContent Activity(string name, ActivityContentType linkedType) =>
        new() { NameLoc = { [Language.en] = name }, LinkedType = linkedType };

    /// <summary>
    /// Signs in and gives the edit page the HttpClient it asks the deep links with.
    /// </summary>
    private void SignInWithHttp(SignInUser user)
    {
        // The client has to be registered before SignIn and before the first Render, because bUnit
        // does not accept new services once a component has rendered.
        Services.AddSingleton(Server.HttpFor(user));
        SignIn(user);
    }

    private async Task<Gathering> Stored(string id)
    {
        // Reset first, so the read reflects the stored gathering after the page's save and not a
        // cached copy.
        StubServer.ResetCache();
        return (await Server.HandlerFor(StubServer.Admin).GetGatheringById(id))!;
    }

    /// <summary>
    /// The event popup's root (it carries the popup's scope attribute).
    /// </summary>
    private static AngleSharp.Dom.IElement EventPopup(IRenderedComponent<GatheringEdit> page) =>
        page.Find("div[b-s5m8r22vhx]");

    /// <summary>
    /// Picks an entry of the selection popup once the page has loaded the list it offers.
    /// </summary>
    private static async Task Pick(IRenderedComponent<GatheringEdit> page, string name)
    {
        // The popup fills its list asynchronously, so the wait comes first; the list is then
        // queried again, because the re-render replaces the elements the wait saw.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".overlay .cardListItem"), i => i.TextContent.Contains(name)), Wait);
        await page.FindAll(".overlay .cardListItem").First(i => i.TextContent.Contains(name)).ClickAsync(new());
    }

    [Fact]
    public async Task Gatherings_ListsNewestFirst_SortsByName_SearchesAndOpensTheAddPage()
    {
        await Seed(Named("Market", 1), Named("Choir", 2), Named("Yoga", 3));
        SignIn(StubServer.Admin);

        var page = Render<GatheringsPage>();

        // Seeded one, two and three days ago, so the default newest-first order puts Market first.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Market", "Choir", "Yoga" }, Names(page, ".cardTitle")), Wait);
        Assert.Equal(3, page.FindAll("a[href^='/gatheringview/']").Count);
        WaitUntilLoaded();
        // WaitUntilLoaded comes before the sort change, so the change acts on the fully loaded
        // list. Alphabetical then reorders the same three cards.
        await page.Find("select").ChangeAsync(new() { Value = "Alphabetical" });
        Assert.Equal(new[] { "Choir", "Market", "Yoga" }, Names(page, ".cardTitle"));
        // The search is case-insensitive: "MAR" keeps only Market.
        await page.Find("input.lineInput").InputAsync(new() { Value = "MAR" });
        Assert.Equal(new[] { "Market" }, Names(page, ".cardTitle"));
        await page.Find(".newCard").ClickAsync(new());
        Assert.EndsWith("/gatheringadd", CurrentUri);
    }

    [Fact]
    public async Task GatheringView_ShowsItsActivityPlaceAndCityAndAReadOnlyCalendar_AndLeadsToEdit()
    {
        var lund = new City { Name = "Lund" };
        var cathedral = new Location { NameLoc = { [Language.en] = "Cathedral" }, CityId = lund.Id };
        var choir = Activity("Choir", ActivityContentType.Location);
        var gathering = Named("Evensong");
        gathering.ActivityId = choir.Id;
        gathering.LinkedId = cathedral.Id;
        gathering.GatheringEvents.Add(new GatheringEvent { StartTime = new DateTime(2030, 5, 1, 18, 0, 0) });
        await Seed(lund, cathedral, choir, gathering);
        SignIn(StubServer.Admin);

        var page = Render<GatheringView>(p => p.Add(v => v.GatheringId, gathering.Id));

        page.WaitForAssertion(() => Assert.Contains("Cathedral", page.Markup), Wait);
        // The link kind is shown as the localized Location label followed by the city name in
        // brackets, taken through the location's CityId.
        Assert.All(new[] { "Evensong", "Choir", L.Location + " [Lund]" }, text => Assert.Contains(text, page.Markup));
        page.WaitForAssertion(() => JSInterop.VerifyInvoke("EventCalendar.InitCalendar"), Wait);
        var calendar = JSInterop.VerifyInvoke("EventCalendar.InitCalendar");
        // The calendar script receives the whole gathering as its first argument; its single event
        // must be the seeded one.
        Assert.Equal(gathering.GatheringEvents[0].Id, ((Gathering)calendar.Arguments[0]!).GatheringEvents.Single().Id);
        // The second argument false starts the calendar read-only on the view page.
        Assert.Equal(false, calendar.Arguments[1]);
        await Button(page, L.GatheringEdit).ClickAsync(new());
        Assert.EndsWith("/gatheringedit/" + gathering.Id, CurrentUri);
    }

    [Fact]
    public async Task GatheringAdd_PicksActivityAndLocation_AddsAnEventWithItsDeepLink_SavesAndOpensTheView()
    {
        var lund = new City { Name = "Lund" };
        var cathedral = new Location { NameLoc = { [Language.en] = "Cathedral" }, CityId = lund.Id };
        var choir = Activity("Choir", ActivityContentType.Location);
        await Seed(lund, cathedral, choir);
        SignInWithHttp(StubServer.Admin);
        var page = Render<GatheringEdit>();
        var name = page.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Evensong" });
        await name.BlurAsync(new());

        // The first refresh icon opens the activity picker and the second opens the link picker.
        // Choir is a Location activity, so the second picker asks for a city in its select before
        // Add lists that city's locations.
        await page.FindAll(".ti-refresh")[0].ClickAsync(new());
        await Pick(page, "Choir");
        await page.FindAll(".ti-refresh")[1].ClickAsync(new());
        await page.WaitForElement(".selectionArea select", Wait).ChangeAsync(new() { Value = lund.Id });
        await ClickIn(page.Find(".selectionArea"), L.Add);
        page.WaitForAssertion(() => Assert.Contains("Cathedral", page.Markup), Wait);

        // Selecting a time span in the calendar opens the add popup with that span.
        await page.InvokeAsync(() => GatheringEdit.EnableAddEventPopup(new DateTime(2030, 5, 1, 18, 0, 0), new DateTime(2030, 5, 1, 19, 0, 0)));
        page.WaitForAssertion(() => Assert.False(EventPopup(page).HasAttribute("hidden")), Wait);
        // Checking the popup's checkbox is what makes the saved event featured.
        await EventPopup(page).QuerySelector("input[type=checkbox]")!.ChangeAsync(new() { Value = true });
        await ClickIn(EventPopup(page), L.Add);
        page.WaitForAssertion(() => Assert.True(EventPopup(page).HasAttribute("hidden")), Wait);
        // The event sent to the calendar script carries the Id that the stored event and its deep
        // link must share.
        var added = (GatheringEvent)JSInterop.VerifyInvoke("EventCalendar.addCalendarEvent").Arguments[0]!;
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("/gatheringview/", CurrentUri));
        // The new gathering's id is the last URI segment of the view the page navigated to.
        var saved = await Stored(CurrentUri.Split('/').Last());
        Assert.Equal("Evensong", saved.NameLoc[Language.en]);
        // CityId is not set directly by the test; it is filled from the picked location's city.
        Assert.Equal((choir.Id, cathedral.Id, lund.Id), (saved.ActivityId, saved.LinkedId, saved.CityId));
        Assert.Equal(StubServer.Admin.Oid, saved.CreatedBy);
        var gatheringEvent = Assert.Single(saved.GatheringEvents);
        Assert.Equal((added.Id, new DateTime(2030, 5, 1, 18, 0, 0), new DateTime(2030, 5, 1, 19, 0, 0), true),
            (gatheringEvent.Id, gatheringEvent.StartTime, gatheringEvent.EndTime, gatheringEvent.IsFeatured));
        // The deep link is built with the HttpClient registered by SignInWithHttp and ends with
        // the event's id.
        Assert.EndsWith("/events/" + added.Id, gatheringEvent.DeepLink);
    }

    [Fact]
    public async Task GatheringEdit_RemovesMovesAndEditsEvents_SwitchesToAnOutingActivity_AndSaves()
    {
        var parade = Activity("Parade", ActivityContentType.Outing);
        var dayOut = new Outing { NameLoc = { [Language.en] = "Day out" } };
        var gathering = Named("Carnival");
        // Only the first event has a deep link, so the popup showing that link proves the right
        // event was opened.
        var (first, second) = (new GatheringEvent { DeepLink = "https://link/first" }, new GatheringEvent());
        gathering.GatheringEvents.AddRange([first, second]);
        await Seed(parade, dayOut, gathering);
        SignInWithHttp(StubServer.Admin);
        var page = Render<GatheringEdit>(p => p.Add(e => e.GatheringId, gathering.Id));
        page.WaitForElement("input.inputTitleName", Wait);

        // Clicking an event opens it with its deep link; Delete takes it out of the calendar.
        WaitUntilLoaded();
        await page.InvokeAsync(() => GatheringEdit.EnableEditEventPopup(new EventItem { id = first.Id }));
        page.WaitForAssertion(() => Assert.Contains("https://link/first", EventPopup(page).InnerHtml), Wait);
        await ClickIn(EventPopup(page), L.Delete);
        // Deleting asks the calendar script to remove the event by its id; the saved gathering no
        // longer has it.
        page.WaitForAssertion(() => Assert.Equal(first.Id, JSInterop.VerifyInvoke("EventCalendar.removeCalendarEvent").Arguments[0]), Wait);
        // Dragging an event moves it; editing its end in the popup redraws the calendar.
        await page.InvokeAsync(() => GatheringEdit.EventChanged(new EventItem
            { id = second.Id, start = new DateTime(2030, 6, 1, 10, 0, 0), end = new DateTime(2030, 6, 1, 11, 0, 0) }));
        await page.InvokeAsync(() => GatheringEdit.EnableEditEventPopup(new EventItem { id = second.Id }));
        // The popup's first datetime-local input shows the start that EventChanged moved the event
        // to, in ISO form without an offset.
        page.WaitForAssertion(() => Assert.Equal("2030-06-01T10:00:00", EventPopup(page).QuerySelector("input[type=datetime-local]")!.GetAttribute("value")), Wait);
        // The second datetime-local input is the end; it moves from 11:00 to 12:30 while the start
        // stays at 10:00.
        await EventPopup(page).QuerySelectorAll("input[type=datetime-local]")[1].ChangeAsync(new() { Value = "2030-06-01T12:30:00" });
        await ClickIn(EventPopup(page), L.Update);
        // Updating redraws the whole calendar, so InitCalendar is recorded a second time after the
        // first draw on load.
        page.WaitForAssertion(() => Assert.Equal(2, JSInterop.Invocations["EventCalendar.InitCalendar"].Count), Wait);

        // An activity of outings asks for an outing instead of a location.
        await page.FindAll(".ti-refresh")[0].ClickAsync(new());
        await Pick(page, "Parade");
        // Parade's Outing type relabels the second selection header to the Outing label, and its
        // picker then lists outings.
        page.WaitForAssertion(() => Assert.Contains(L.Outing, page.FindAll(".cardListHeader")[1].TextContent), Wait);
        await page.FindAll(".ti-refresh")[1].ClickAsync(new());
        await Pick(page, "Day out");
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/gatheringview/" + gathering.Id, CurrentUri));
        var saved = await Stored(gathering.Id);
        var kept = Assert.Single(saved.GatheringEvents);
        Assert.Equal((second.Id, new DateTime(2030, 6, 1, 10, 0, 0), new DateTime(2030, 6, 1, 12, 30, 0)), (kept.Id, kept.StartTime, kept.EndTime));
        // An outing has no city, so CityId is saved as an empty string rather than kept from
        // before.
        Assert.Equal((parade.Id, dayOut.Id, ""), (saved.ActivityId, saved.LinkedId, saved.CityId));
    }

    [Fact]
    public async Task GatheringEdit_AnActivityOfTheSameTypeKeepsTheLocation_OneOfAnotherTypeClearsItsIds()
    {
        var lund = new City { Name = "Lund" };
        var cathedral = new Location { NameLoc = { [Language.en] = "Cathedral" }, CityId = lund.Id };
        var (choir, concert, parade) = (Activity("Choir", ActivityContentType.Location),
            Activity("Concert", ActivityContentType.Location), Activity("Parade", ActivityContentType.Outing));
        var gathering = Named("Evensong");
        (gathering.ActivityId, gathering.LinkedId, gathering.CityId) = (choir.Id, cathedral.Id, lund.Id);
        await Seed(lund, cathedral, choir, concert, parade, gathering);
        SignInWithHttp(StubServer.Admin);
        var page = Render<GatheringEdit>(p => p.Add(e => e.GatheringId, gathering.Id));
        page.WaitForElement("input.inputTitleName", Wait);

        WaitUntilLoaded();
        await page.FindAll(".ti-refresh")[0].ClickAsync(new());
        // Concert has the same LinkedType as Choir, so the picked Cathedral stays on the page.
        await Pick(page, "Concert");
        page.WaitForAssertion(() => Assert.Contains("Cathedral", page.Markup), Wait);
        await page.FindAll(".ti-refresh")[0].ClickAsync(new());
        // Parade is an Outing activity, so the location link is dropped, and the save stores empty
        // strings for LinkedId and CityId.
        await Pick(page, "Parade");
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/gatheringview/" + gathering.Id, CurrentUri));
        var saved = await Stored(gathering.Id);
        Assert.Equal((parade.Id, "", ""), (saved.ActivityId, saved.LinkedId, saved.CityId));
    }

    [Fact]
    public async Task GatheringEdit_WithoutTheAdminRole_SavesAModeratedCopyAndLeavesTheGathering()
    {
        var gathering = Named("Carnival");
        await Seed(gathering);
        // The role given here is "User", not the admin role, so saving goes to moderation instead
        // of the gathering.
        SignInWithHttp(new SignInUser("Una User", "una@example.org", "User"));
        var page = Render<GatheringEdit>(p => p.Add(e => e.GatheringId, gathering.Id));
        var name = page.WaitForElement("input.inputTitleName", Wait);

        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Carnival 2030" });
        await name.BlurAsync(new());
        await Button(page, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("/moderatededit/", CurrentUri));
        // The moderated copy's id is the last segment of the editor URI the page navigated to.
        var moderated = (await Server.HandlerFor(StubServer.Admin).GetModeratedEntityById(CurrentUri.Split('/').Last()))!;
        Assert.Equal("Carnival 2030", ((Gathering)moderated.Entity).NameLoc[Language.en]);
        // The stored gathering keeps its old name; only the copy holds the edit.
        Assert.Equal("Carnival", (await Stored(gathering.Id)).NameLoc[Language.en]);
    }

    [Fact]
    public async Task GatheringEdit_Delete_BinsTheGatheringAndReturnsToTheList_AnUnknownIdIsNotFound()
    {
        var gathering = Named("Carnival");
        gathering.IsActive = true;
        await Seed(gathering);
        SignInWithHttp(StubServer.Admin);
        var page = Render<GatheringEdit>(p => p.Add(e => e.GatheringId, gathering.Id));

        await Button(page, L.Delete).ClickAsync(new());
        // Removing requires typing the gathering's name into the overlay's text input; the blur
        // commits the value before Remove is pressed.
        var confirm = page.WaitForElement(".overlay input.lineInput[type=text]", Wait);
        await confirm.ChangeAsync(new() { Value = "Carnival" });
        await confirm.BlurAsync(new());
        await Button(page, L.Remove).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/gatherings", CurrentUri));
        var binned = await Stored(gathering.Id);
        Assert.True(binned.IsGarbage);
        // Binning also clears IsActive, which was set true before seeding.
        Assert.False(binned.IsActive);

        var unknown = Render<GatheringEdit>(p => p.Add(e => e.GatheringId, "no-such-gathering"));
        unknown.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, unknown.Markup), Wait);
        // No title input is rendered for an unknown id, so there is nothing to edit.
        Assert.Empty(unknown.FindAll("input.inputTitleName"));
    }

}
