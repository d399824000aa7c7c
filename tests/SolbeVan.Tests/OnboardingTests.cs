/*
 * Drives the onboarding pages as a user would and checks two things: the address each step
 * navigates to, and the progress record stored for the signed-in user. Each test seeds entities
 * and progress, signs in, renders one step page and acts through the DOM. It then reads the stored
 * progress back to confirm its step number and data. Map results reach the page through
 * PointSelectionMap's static callbacks, run inside InvokeAsync so state changes happen on the
 * renderer's dispatcher. JS calls are checked through the recorded interop invocations.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Models;
using SolbeVan.Client.Pages;
using SolbeVan.Client.Shared;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Onboarding (job 16): the landing, the visitor steps (template, stops on the map, details), the resident steps
/// (activity, city, waitlist), the team step and the waitlist share. The map script's callback is called as the
/// script calls it.
/// </summary>
public class OnboardingTests : PageTest
{
    /// <summary>
    /// A single admin user shared by the tests. The resident test takes a copy with a team through
    /// `with`, so this static value never changes.
    /// </summary>
    private static readonly SignInUser Olga = new("Olga Onboard", "olga@example.org", "Admin");

    /// <summary>
    /// Returns a new City on each call, active and with coordinates, so tests never share one
    /// instance.
    /// </summary>
    private static City Helsinki() => new() { Name = "Helsinki", IsActive = true, GpsData = new GPSData { Latitude = 60.17, Longitude = 24.95 } };

    /// <summary>
    /// Every place shares the same coordinates and differs only in its display name, so assertions
    /// compare LocationDisplayName.
    /// </summary>
    private static ItemLocation Place(string name) => new() { LocationDisplayName = name, GpsData = new GPSData { Latitude = 60.17, Longitude = 24.95 } };

    /// <summary>
    /// Seed, and the progress records (abstract UserData, which StubServer.ResetCache passes over) stale too.
    /// </summary>
    private async Task SeedAll(params Culture_Models.Interfaces.ICosmosEntity[] entities)
    {
        await Seed(entities);
        // Must run after Seed, so the first load of a rendered page fetches the seeded progress
        // again.
        CacheStatus.Set<UserData>(false);
    }

    /// <summary>
    /// The user's progress of this kind as the stand-in keeps it.
    /// </summary>
    private async Task<T> Stored<T>(SignInUser user) where T : UserData
    {
        // Clears what was cached before this load, so the result reflects what the page saved and
        // not what the handler already held.
        StubServer.ResetCache();
        CacheStatus.Set<UserData>(false);
        var handler = Server.HandlerFor(user);
        await handler.Load(CosmosEntityType.UserData);
        // Single fails when there is no record of kind T for the user, and also when a step
        // created a second one.
        return handler.AllUserData.OfType<T>().Single();
    }

    private async Task Click(IRenderedComponent<IComponent> page, string selector, string text)
    {
        // Waits for loading, then waits until a matching element exists, because lists can fill in
        // after the first render.
        WaitUntilLoaded();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(selector), e => e.TextContent.Contains(text)), Wait);
        // Queries again rather than reusing the asserted elements, which can be replaced by a
        // rerender. It clicks the first element whose text contains the given text.
        await page.FindAll(selector).First(e => e.TextContent.Contains(text)).ClickAsync(new());
    }

    /// <summary>
    /// Opens a stop of the visitor's tour and places it where the map says.
    /// </summary>
    private async Task PlaceStop(IRenderedComponent<IComponent> page, string stop, string place)
    {
        // Opening the stop's card starts placing it. The map result must come before Confirm,
        // which commits the place to that stop.
        await Click(page, ".addCard", stop);
        await page.InvokeAsync(() => PointSelectionMap.ResultFound(Place(place)));
        await Button(page, L.Confirm).ClickAsync(new());
    }

    [Fact]
    public async Task Landing_ContinuesTheResidentFlowAtItsWaitlist_AndStartsTheVisitorFlow()
    {
        // Progress 3 with a Gathering is a resident flow that has reached its waitlist, so
        // Continue must jump there.
        var resident = new ResidentOnboardingProgress { UserId = Olga.Oid, Progress = 3, Data = new Gathering { CityId = "c1", Team = "t1" } };
        await SeedAll(resident);
        SignIn(Olga);
        var page = Render<OnboardingLandingPage>();

        await Button(page, L.OnboardingContinue).ClickAsync(new());
        // The address is built as /waitlist/{CityId}/{gathering Id}/{Team}.
        Eventually(() => Assert.EndsWith($"/waitlist/c1/{resident.Data.Id}/t1", CurrentUri));

        // Start creates a new visitor progress at step 1 and opens the selection page, with that
        // record's id at the end of the address.
        await Button(page, L.Start).ClickAsync(new());
        Eventually(() => Assert.Contains("/onboarding/visitors/selection/", CurrentUri));
        var visitor = await Stored<VisitorOnboardingProgress>(Olga);
        Assert.EndsWith(visitor.Id, CurrentUri);
        Assert.Equal(1, visitor.Progress);
    }

    [Fact]
    public async Task VisitorSelection_PicksATemplate_SavesItAsTheTourAndOpensTheContentStep()
    {
        // Only IsTemplate outings are offered; the second, plain outing is seeded to show
        // non-templates are left out.
        var template = new Outing { IsTemplate = true, NameLoc = { [Language.en] = "Old town" } };
        var progress = new VisitorOnboardingProgress { UserId = Olga.Oid, Progress = 1, CityId = "earlier" };
        await SeedAll(template, new Outing { NameLoc = { [Language.en] = "Not a template" } }, progress);
        SignIn(Olga);
        var page = Render<OnboardingVisitorSelection>(p => p.Add(s => s.TourId, progress.Id));
        // The start-from-scratch card always comes first and templates follow, so index 1 below is
        // the "Old town" template.
        page.WaitForAssertion(() => Assert.Equal(new[] { L.StartFromScratch, "Old town" }, page.FindAll(".cardTitle").Select(t => t.TextContent)), Wait);

        WaitUntilLoaded();
        await page.FindAll(".portraitListCard")[1].ClickAsync(new());

        Eventually(() => Assert.EndsWith("/onboarding/visitors/content", CurrentUri));
        // Picking a template moves the progress to step 2, copies the template into Data and drops
        // the city stored earlier.
        var stored = await Stored<VisitorOnboardingProgress>(Olga);
        Assert.Equal(2, stored.Progress);
        Assert.Equal("", stored.CityId);
        Assert.Equal("Old town", stored.Data!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task VisitorContent_AddsAnExperienceStop_AutoSaves_PlacesItAndGoesToTheDetails()
    {
        var helsinki = Helsinki();
        var harbour = new Experience { IsActive = true, NameLoc = { [Language.en] = "Harbour AR" } };
        // Seeded at step 1 although this is the content page; the first category choice saves it
        // at step 2.
        var progress = new VisitorOnboardingProgress { UserId = Olga.Oid, Progress = 1, CityId = helsinki.Id, Data = new Outing() };
        await SeedAll(helsinki, harbour, progress);
        SignIn(Olga);
        var page = Render<OnboardingVisitorContent>(p => p.Add(c => c.TourId, progress.Id));

        // Each change of step saves the progress, now at step 2.
        await Click(page, ".addCard", "Add An AR Experience");
        // Eventually takes a synchronous assertion, so the stored progress is read by blocking on
        // Result.
        Eventually(() => Assert.Equal(2, Stored<VisitorOnboardingProgress>(Olga).Result.Progress));

        // Choosing the experience starts placing it on the map.
        await Click(page, ".addCard", "Harbour AR");
        // Placing the stop turns the map's cursor into a crosshair.
        WaitUntilLoaded();
        // At least one recorded ChangeCursor call must pass "crosshair" as its first argument.
        Assert.Contains(JSInterop.Invocations["Maps.ChangeCursor"], i => (string?)i.Arguments[0] == "crosshair");
        await page.InvokeAsync(() => PointSelectionMap.ResultFound(Place("Helsinki Cathedral")));
        await Button(page, L.Confirm).ClickAsync(new());
        // Next leaves the step only once each stop has a place.
        await Button(page, L.Next).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/onboarding/visitors/details/" + progress.Id, CurrentUri));
        var stored = await Stored<VisitorOnboardingProgress>(Olga);
        Assert.Equal(3, stored.Progress);
        var stop = Assert.Single(stored.Data!.OutingContent);
        // The stored stop keeps the experience's id, its content type and the place chosen on the
        // map.
        Assert.Equal((harbour.Id, ContentItem.ContentType.Experience, "Helsinki Cathedral"), (stop.Id, stop.Type, stop.ItemLocation!.LocationDisplayName));
    }

    [Fact]
    public async Task VisitorContent_AStopPlacedWhileTheMapIsStillSettingUp_ShowsOnTheMapOnceItIsUp()
    {
        var helsinki = Helsinki();
        var harbour = new Experience { IsActive = true, NameLoc = { [Language.en] = "Harbour AR" } };
        var progress = new VisitorOnboardingProgress { UserId = Olga.Oid, Progress = 2, CityId = helsinki.Id, Data = new Outing() };
        await SeedAll(helsinki, harbour, progress);
        // The PoiSelection call is left unanswered, keeping the map in its setup state while a
        // stop is placed.
        var mapSetup = JSInterop.SetupVoid("Maps.PoiSelection", _ => true);
        SignIn(Olga);
        var page = Render<OnboardingVisitorContent>(p => p.Add(c => c.TourId, progress.Id));

        await Click(page, ".addCard", "Add An AR Experience");
        await PlaceStop(page, "Harbour AR", "Helsinki Cathedral");
        // Answering the setup call lets the page send its points, and the stop placed earlier must
        // then be the only entry under the "Experience" key.
        mapSetup.SetVoidResult();
        Eventually(() => Assert.Equal("Helsinki Cathedral", Assert.Single(
            ((Dictionary<string, List<ItemLocation>>)JSInterop.VerifyInvoke("Maps.UpdatePoiPoints").Arguments[0]!)["Experience"]).LocationDisplayName));
    }

    [Fact]
    public async Task VisitorContent_NewSoundAndPoint_AreStopsThatWaitForAPlace_AndAreKeptInTheProgress()
    {
        var helsinki = Helsinki();
        var progress = new VisitorOnboardingProgress { UserId = Olga.Oid, Progress = 2, CityId = helsinki.Id, Data = new Outing() };
        await SeedAll(helsinki, progress);
        SignIn(Olga);
        var page = Render<OnboardingVisitorContent>(p => p.Add(c => c.TourId, progress.Id));

        // Opens the audio category and then the form for a new sound.
        await Click(page, ".addCard", "Add Audio Content");
        await Click(page, ".addCard", L.NewSound);
        // Uploads a three-byte mp3. Next stays disabled until the page has taken the file.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "bell.mp3", contentType: "audio/mpeg"));
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Contains(L.Next) && !b.HasAttribute("disabled")), Wait);
        await Button(page, L.Next).ClickAsync(new());
        await page.Find("input.inputTitleName").ChangeAsync(new() { Value = "Harbour bell" });
        await Button(page, L.Save).ClickAsync(new());

        // Clicks the first button holding a .ti-flag-2 icon, after which the NewPOI card is
        // offered.
        await page.FindAll("button").First(b => b.QuerySelector(".ti-flag-2") != null).ClickAsync(new());
        await Click(page, ".addCard", L.NewPOI);
        await page.Find("input.inputTitleName").ChangeAsync(new() { Value = "Fish stall" });
        await Button(page, L.Save).ClickAsync(new());

        // Both are stops with no place yet, so the next step waits.
        Assert.Equal(2, page.FindAll(".addCard").Count(c => c.TextContent.Contains("No Location Set")));
        Assert.True(Button(page, L.Next).HasAttribute("disabled"));

        // Both new stops are placed, in the order they were created.
        await PlaceStop(page, "Harbour bell", "Market Square");
        await PlaceStop(page, "Fish stall", "Old Market Hall");
        await Button(page, L.Next).ClickAsync(new());

        Eventually(() => Assert.Contains("/onboarding/visitors/details/", CurrentUri));
        var stored = await Stored<VisitorOnboardingProgress>(Olga);
        // Entities made during the flow are kept in CreatedEntities in creation order: the sound
        // first, then the point.
        var sound = Assert.IsType<Sound>(stored.CreatedEntities![0]);
        var point = Assert.IsType<BusinessLocation>(stored.CreatedEntities[1]);
        Assert.Equal("Harbour bell", sound.NameLoc[Language.en]);
        // The uploaded file's address contains /files/{sound id}/.
        Assert.Contains($"/files/{sound.Id}/", sound.UrlLoc[Language.en]);
        Assert.Equal("Fish stall", point.NameLoc[Language.en]);
        // The tuples pair each stop's id with its place, so both the order and the placement are
        // checked.
        Assert.Equal(new[] { (sound.Id, "Market Square"), (point.Id, "Old Market Hall") },
            stored.Data!.OutingContent.Select(c => (c.Id, c.ItemLocation!.LocationDisplayName)));
    }

    [Fact]
    public async Task VisitorDetails_SavingWaitsForAName_ThenEndsTheFlowAtTheTourShare()
    {
        var helsinki = Helsinki();
        var progress = new VisitorOnboardingProgress { UserId = Olga.Oid, Progress = 3, CityId = helsinki.Id, Data = new Outing() };
        await SeedAll(helsinki, progress);
        SignIn(Olga);
        var page = Render<OnboardingVisitorDetails>(p => p.Add(d => d.TourId, progress.Id));
        // Save starts disabled because the seeded outing has no name.
        Assert.True(Button(page, L.Save).HasAttribute("disabled"));

        await page.Find("input.inputTitleName").ChangeAsync(new() { Value = "My harbour tour" });
        await Button(page, L.Save).ClickAsync(new());

        // The share page is addressed by the Outing's id, not by the progress record's id.
        Eventually(() => Assert.EndsWith("/share-tour/" + progress.Data.Id, CurrentUri));
        var stored = await Stored<VisitorOnboardingProgress>(Olga);
        // Saving with a name ends the visitor flow at step 4.
        Assert.Equal(4, stored.Progress);
        Assert.Equal("My harbour tour", stored.Data!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task ResidentFlow_PicksAnActivityAndACity_ThenSharesTheWaitlistOfTheUsersTeam()
    {
        var team = new TeamData { Name = "Olga team" };
        var chess = new ActivityTypeContent { IsActive = true, NameLoc = { [Language.en] = "Chess" } };
        var helsinki = Helsinki();
        // The copy carries the team's id, which the waitlist address ends with.
        var olga = Olga with { Team = team.Id };
        await SeedAll(team, chess, helsinki, new ResidentOnboardingProgress { UserId = olga.Oid, Progress = 1 });
        SignIn(olga);

        var selection = Render<OnboardingResidentSelection>();
        // Each activity is shown as a label; clicking the one containing "Chess" selects it.
        await Click(selection, "label", "Chess");
        await Button(selection, L.Next).ClickAsync(new());
        Eventually(() => Assert.EndsWith("/onboarding/residents/content", CurrentUri));

        var content = Render<OnboardingResidentContent>();
        // The city is chosen in the select, then confirmed before Next.
        await content.WaitForElement("select").ChangeAsync(new() { Value = helsinki.Id });
        await Button(content, L.Confirm).ClickAsync(new());
        await Button(content, L.Next).ClickAsync(new());

        Eventually(() => Assert.Contains("/waitlist/", CurrentUri));
        var stored = await Stored<ResidentOnboardingProgress>(olga);
        // The resident flow ends at step 3 with the chosen activity in its gathering.
        Assert.Equal(3, stored.Progress);
        Assert.Equal(chess.Id, stored.Data!.ActivityId);
        Assert.EndsWith($"/waitlist/{helsinki.Id}/{stored.Data.Id}/{team.Id}", CurrentUri);
    }

    [Fact]
    public async Task TeamStep_SavesTheResidentProgress_AndGoesOnToItsNextDestination()
    {
        await SeedAll(new ResidentOnboardingProgress { UserId = Olga.Oid, Progress = 2 });
        SignIn(Olga);
        // NextDestination is where the step goes after saving. The select is awaited so the page
        // has loaded before Next is pressed.
        var page = Render<OnboardingTeamCreate>(p => p.Add(t => t.NextDestination, "onboarding/residents/details"));
        page.WaitForElement("select");

        await Button(page, L.Next).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/onboarding/residents/details", CurrentUri));
        // The team step moves the resident progress from 2 to 3.
        Assert.Equal(3, (await Stored<ResidentOnboardingProgress>(Olga)).Progress);
    }

    [Fact]
    public async Task Waitlist_CopiesItsLink_AndFinishesAtHome()
    {
        SignIn(Olga);
        // Nothing is seeded: the link comes only from the ActivityId and TeamId parameters.
        var page = Render<ShareWaitlist>(p => p.Add(w => w.ActivityId, "a2").Add(w => w.TeamId, "t3"));

        WaitUntilLoaded();
        // The copy icon writes the full link to the clipboard through JS interop, ending in the
        // activity id and then the team id.
        await page.Find("span.copyLarge").ClickAsync(new());
        Assert.Equal("https://www.culture-tours.example/waitlist/a2/t3", JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments[0]);

        await Button(page, L.Finish).ClickAsync(new());
        // Finish returns to the app's root.
        Assert.Equal("http://localhost/", CurrentUri);
    }

    [Fact]
    public async Task Steps_WithoutProgressGoBackToOnboarding_AndAnUnknownIdSaysSoFirst()
    {
        // No progress is seeded, so the content step has nothing to continue and sends the user
        // back to /onboarding.
        CacheStatus.Set<UserData>(false);
        SignIn(Olga);
        Render<OnboardingVisitorContent>();
        Eventually(() => Assert.EndsWith("/onboarding", CurrentUri));
        // Leaving for the root lets the next check show that the details page does not navigate on
        // its own.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/");

        var page = Render<OnboardingResidentDetails>(p => p.Add(d => d.GatheringId, "no-such-id"));
        // An unknown gathering id shows the not-found text and stays at the root until the message
        // is closed.
        page.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, page.Markup), Wait);
        Assert.Equal("http://localhost/", CurrentUri);

        await Button(page, L.Close).ClickAsync(new());
        Assert.EndsWith("/onboarding", CurrentUri);
    }

    [Fact]
    public async Task ResidentDetails_ProgressWithNoGatheringYet_ShowsTheForm()
    {
        // Step 2 with no Data. The details page gets the progress record's own id and must show an
        // empty form, not the not-found text.
        var progress = new ResidentOnboardingProgress { UserId = Olga.Oid, Progress = 2 };
        await SeedAll(progress);
        SignIn(Olga);
        var page = Render<OnboardingResidentDetails>(p => p.Add(d => d.GatheringId, progress.Id));

        WaitUntilLoaded();
        await page.WaitForElement("input.inputTitleName", Wait).ChangeAsync(new() { Value = "Chess club" });

        // Typing a name alone enables Save.
        Assert.False(Button(page, L.Save).HasAttribute("disabled"));
    }

    [Fact]
    public async Task ResidentContent_OffersSelectedAndSuggested_AndAPickedSuggestionShowsUnderSelected()
    {
        var helsinki = Helsinki();
        await SeedAll(helsinki, new ResidentOnboardingProgress { UserId = Olga.Oid, Progress = 2 });
        SignIn(Olga);
        var page = Render<OnboardingResidentContent>();
        WaitUntilLoaded();
        await page.WaitForElement("select").ChangeAsync(new() { Value = helsinki.Id });
        await Button(page, L.Confirm).ClickAsync(new());
        // Once a city is confirmed, the toggle offers two lists, valued Selected and Suggested.
        page.WaitForAssertion(() => Assert.Equal(new[] { "Selected", "Suggested" }, page.FindAll(".toggle input").Select(i => i.GetAttribute("value"))), Wait);

        // ResultsFound fills the suggested list with one place.
        await page.InvokeAsync(() => PointSelectionMap.ResultsFound(new[] { Place("Market Hall") }));
        await page.Find("input[value=Suggested]").ChangeAsync(new() { Value = true });
        // Clicking the suggested card picks it; switching back to Selected must then show it as
        // the first card there.
        await Click(page, ".content-list-vertical .card", "Market Hall");
        await page.Find("input[value=Selected]").ChangeAsync(new() { Value = true });

        page.WaitForAssertion(() => Assert.True(page.Find("input[value=Selected]").HasAttribute("checked")), Wait);
        Assert.Contains("Market Hall", page.Find(".content-list-vertical .card").TextContent);
    }
}
