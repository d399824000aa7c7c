/*
 * Component tests for the additional content pages: the shared list, and the add, view, edit and
 * delete pages for headers, activities and route activities. Each test seeds content of the needed
 * subtype, signs in as the stub admin, drives the page with bUnit and checks the markup, the URL
 * it navigated to, or the object the stub server stored. Each kind of content has its own view,
 * add and edit paths under /content, and several tests check that a card or button leads to the
 * right one. The stored type is checked too, so a subtype has to survive a round trip through the
 * server.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Pages;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Headers and activities (job 11): the content list, and view, add, edit and delete of headers,
/// activities and route activities.
/// </summary>
public class AdditionalContentTests : PageTest
{
    /// <summary>
    /// Sets the English name in place and returns the same object, so a constructor can be wrapped
    /// inline inside Seed; the type parameter keeps the subtype visible to the caller.
    /// </summary>
    private static T Named<T>(T content, string name) where T : AdditionalContent
    {
        content.NameLoc[Language.en] = name;
        return content;
    }

    /// <summary>
    /// Shared tail of the delete tests: confirm the permanent delete for the named item, then
    /// expect to land on the content list.
    /// </summary>
    private async Task DeleteThroughThePopup(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> page, string name)
    {
        await Delete(page, L.DeletePermanently, name);
        Eventually(() => Assert.EndsWith("/content", CurrentUri));
    }

    [Fact]
    public async Task List_FiltersByTypeSearchesAndAddsEachKind()
    {
        // One item of each kind: a plain header, an activity and a route activity.
        await Seed(Named(new AdditionalContent(), "Food"), Named(new ActivityTypeContent(), "Fishing"),
            Named(new RouteActivityContent(), "Forest run"));
        SignIn(StubServer.Admin);

        var list = Render<AdditionalContentPage>();
        list.WaitForAssertion(() => Assert.Equal(3, list.FindAll("a.addCard").Count), Wait);
        // A route activity's card links to the route view path and not to the plain activity view.
        Assert.StartsWith("/content/routeactivityview/", list.FindAll("a.addCard").Single(a => a.TextContent.Contains("Forest")).GetAttribute("href"));

        // Pickers: the kind to add, the sort order, the type filter.
        var filter = list.FindAll("select")[2];
        WaitUntilLoaded();
        // The Header filter leaves only the plain AdditionalContent "Food".
        await filter.ChangeAsync(new() { Value = "Header" });
        Assert.Contains("Food", Assert.Single(list.FindAll("a.addCard")).TextContent);
        await list.FindAll("select")[2].ChangeAsync(new() { Value = "Activity" });
        // The Activity filter matches both the activity and the route activity, so two cards
        // remain.
        Assert.Equal(2, list.FindAll("a.addCard").Count);
        // The search narrows the filtered list further: "run" leaves only "Forest run", so filter
        // and search combine.
        await list.Find("input.lineInput").InputAsync(new() { Value = "run" });
        Assert.Contains("Forest run", Assert.Single(list.FindAll("a.addCard")).TextContent);

        // The first picker chooses which kind the add button creates, and each kind has its own
        // add path.
        await list.FindAll("select")[0].ChangeAsync(new() { Value = "Route" });
        await Button(list, L.NewContent).ClickAsync(new());
        Eventually(() => Assert.EndsWith("/content/routeactivityadd", CurrentUri));
        await list.FindAll("select")[0].ChangeAsync(new() { Value = "Activity" });
        await Button(list, L.NewContent).ClickAsync(new());
        Eventually(() => Assert.EndsWith("/content/activityadd", CurrentUri));
        await list.FindAll("select")[0].ChangeAsync(new() { Value = "Header" });
        await Button(list, L.NewContent).ClickAsync(new());
        Eventually(() => Assert.EndsWith("/content/headeradd", CurrentUri));
    }

    [Fact]
    public async Task Header_Add_NameTextAndActive_SavesAndOpensItsView()
    {
        SignIn(StubServer.Admin);
        var edit = Render<HeaderEdit>();

        edit.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await edit.Find("input.inputTitleName").ChangeAsync(new() { Value = "Food" });
        await edit.Find("textarea").ChangeAsync(new() { Value = "Places to eat" });
        await edit.Find("textarea").BlurAsync(new());
        // The only checkbox on the header editor sets IsActive.
        await edit.Find("input[type=checkbox]").ChangeAsync(new() { Value = true });
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("content/headerview/", CurrentUri));
        var saved = Server.HandlerFor(StubServer.Admin).GetAdditionalContentFromServerById(CurrentUri.Split('/').Last()).Result!;
        // The header editor stores type Heading, puts the typed title in Name and the text in the
        // English description.
        Assert.Equal(AdditionalContentType.Heading, saved.Type);
        Assert.Equal("Food", saved.Name);
        Assert.Equal("Places to eat", saved.DescLoc[Language.en]);
        Assert.True(saved.IsActive);

        var view = Render<HeaderView>(p => p.Add(h => h.ContentId, saved.Id));
        view.WaitForAssertion(() => Assert.Contains("Places to eat", view.Markup), Wait);
        await Button(view, L.HeaderEdit).ClickAsync(new());
        Eventually(() => Assert.EndsWith("content/headeredit/" + saved.Id, CurrentUri));
    }

    [Fact]
    public async Task Header_Delete_TakesItOutOfExperiencesSoundsAndOutings()
    {
        var header = Named(new AdditionalContent(), "Food");
        // The experience lists a second id so the test can show that only the deleted header's id
        // is taken out.
        var experience = new Experience { Headings = { header.Id, "other" } };
        var sound = new Sound { Headings = { header.Id } };
        var outing = new Outing { Headings = { header.Id } };
        await Seed(header, experience, sound, outing);
        SignIn(StubServer.Admin);
        var edit = Render<HeaderEdit>(p => p.Add(h => h.ContentId, header.Id));

        await DeleteThroughThePopup(edit, "Food");

        var server = Server.HandlerFor(StubServer.Admin);
        Assert.Null(await server.GetAdditionalContentFromServerById(header.Id));
        // Deleting the header strips its id from every experience, sound and outing that lists it:
        // [header id, "other"] becomes ["other"] and the lists holding only the header become
        // empty.
        Assert.Equal(["other"], (await server.GetExperienceFromServerById(experience.Id))!.Headings);
        Assert.Empty((await server.GetSoundFromServerById(sound.Id))!.Headings);
        Assert.Empty((await server.GetOutingFromServerById(outing.Id))!.Headings);
    }

    [Fact]
    public void Header_UnknownId_ShowsNotFound()
    {
        SignIn(StubServer.Admin);

        // An id that the server does not hold shows the not-found message instead of a header.
        var view = Render<HeaderView>(p => p.Add(h => h.ContentId, "no-such-header"));

        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
    }

    [Fact]
    public async Task Activity_Add_NameAndType_ThenViewAndDeleteThroughItsOwnPath()
    {
        SignIn(StubServer.Admin);
        var edit = Render<ActivityContentEdit>();

        edit.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await edit.Find("input.inputTitleName").ChangeAsync(new() { Value = "Fishing" });
        await edit.Find("input.inputTitleName").BlurAsync(new());
        // The last picker on the activity editor sets LinkedType.
        await edit.FindAll("select").Last().ChangeAsync(new() { Value = "Event" });
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("content/activityview/", CurrentUri));
        var id = CurrentUri.Split('/').Last();
        var server = Server.HandlerFor(StubServer.Admin);
        // IsType needs the exact type, so the activity must come back as ActivityTypeContent and
        // not as the base class.
        var saved = Assert.IsType<ActivityTypeContent>(await server.GetAdditionalContentFromServerById(id));
        Assert.Equal("Fishing", saved.Name);
        Assert.Equal(ActivityContentType.Event, saved.LinkedType);

        var view = Render<ActivityContentView>(p => p.Add(a => a.ContentId, id));
        view.WaitForAssertion(() => Assert.Contains("Fishing", view.Markup), Wait);
        // The view shows the linked type with its localised label.
        Assert.Contains(L.EVENT, view.Markup);

        // The delete goes through the activity editor and still ends on the content list.
        var again = Render<ActivityContentEdit>(p => p.Add(a => a.ContentId, id));
        await DeleteThroughThePopup(again, "Fishing");
        Assert.Null(await server.GetAdditionalContentFromServerById(id));
    }

    [Fact]
    public async Task SilentDisco_ListCardLinkOpensTheActivityView()
    {
        // SilentDiscoActivity is a subtype of ActivityTypeContent, so its card link has to resolve
        // to a page that can load it.
        await Seed(Named(new SilentDiscoActivity(), "Quiet dance"));
        SignIn(StubServer.Admin);
        var list = Render<AdditionalContentPage>();

        var href = list.WaitForElement("a.addCard", Wait).GetAttribute("href")!;
        // Navigation only changes the URL here; the router rendered next picks the page from it.
        Services.GetRequiredService<NavigationManager>().NavigateTo(href);
        // The app's own router resolves the link to its page.
        var page = Render<Router>(p => p.Add(r => r.AppAssembly, typeof(Client.App).Assembly)
            .Add(r => r.Found, route => builder =>
            {
                builder.OpenComponent<RouteView>(0);
                builder.AddAttribute(1, "RouteData", route);
                builder.CloseComponent();
            }));

        // This passes only if the link matched a route whose page then loaded the content by its
        // id.
        page.WaitForAssertion(() => Assert.Contains("Quiet dance", page.Markup), Wait);
    }

    [Fact]
    public async Task RouteActivity_ViewShowsItsPoints_EditAddsAPointAndSaves()
    {
        // Seeded with one point, so the editor opens with that single point at latitude 57.7.
        var route = Named(new RouteActivityContent { LinkedType = ActivityContentType.Route, RoutePoints = { new GPSData { Latitude = 57.7, Longitude = 11.9 } } }, "Forest run");
        await Seed(route);
        SignIn(StubServer.Admin);

        var view = Render<RouteActivityView>(p => p.Add(r => r.ContentId, route.Id));
        view.WaitForAssertion(() => Assert.Contains("Forest run", view.Markup), Wait);
        Assert.Contains("57.7", view.Markup);
        Assert.Contains(L.ROUTE, view.Markup);
        await Button(view, L.ActivityTypeEdit).ClickAsync(new());
        Eventually(() => Assert.EndsWith("content/routeactivityedit/" + route.Id, CurrentUri));

        var edit = Render<RouteActivityEdit>(p => p.Add(r => r.ContentId, route.Id));
        edit.WaitForElement("button.ti-plus", Wait);
        WaitUntilLoaded();
        await edit.Find("button.ti-plus").ClickAsync(new());
        // After the plus button adds a second point, the third number input is its latitude,
        // coming after the first point's latitude and longitude.
        var latitude = edit.FindAll("input[type=number]")[2];
        await latitude.ChangeAsync(new() { Value = "58.1" });
        await edit.FindAll("input[type=number]")[2].BlurAsync(new());
        await edit.FindAll("select").Last().ChangeAsync(new() { Value = "Collection" });
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("content/routeactivityview/" + route.Id, CurrentUri));
        var saved = Assert.IsType<RouteActivityContent>(await Server.HandlerFor(StubServer.Admin).GetAdditionalContentFromServerById(route.Id));
        // The seeded point keeps its place and the new point is appended after it: 57.7, then
        // 58.1.
        Assert.Equal([57.7, 58.1], saved.RoutePoints.Select(p => p.Latitude));
        Assert.Equal(ActivityContentType.Collection, saved.LinkedType);
    }
}
