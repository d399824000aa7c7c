/*
 * Exercises the outing pages end to end: the list, the view, the editor, and the experience, sound
 * and business editors opened from inside an outing. Each test seeds entities, signs in, renders a
 * page and acts through the DOM, then reads the stored result back through the admin's handler.
 * The editor gathers changes to content items, headings and city links into one Save. The tests
 * also cover save-as copies, moderated copies for non-admin users and the two-stage delete. Small
 * factories build entities carrying an English name, which the assertions read back.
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
/// Outings (job 7): the list, the view, the editor and the edits of one item inside an outing.
/// </summary>
public class OutingsTests : PageTest
{
    /// <summary>
    /// The content is copied into a new list, so the outing does not share the params array.
    /// </summary>
    private static Outing NewOuting(string name, params ContentItem[] content)
    {
        var outing = new Outing { OutingContent = content.ToList() };
        outing.NameLoc[Language.en] = name;
        return outing;
    }

    private static Experience NewExperience(string name)
    {
        var experience = new Experience();
        experience.NameLoc[Language.en] = name;
        return experience;
    }

    private static Sound NewSound(string name)
    {
        var sound = new Sound();
        sound.NameLoc[Language.en] = name;
        return sound;
    }

    /// <summary>
    /// A heading is an AdditionalContent with the same text in Name and in the English NameLoc.
    /// </summary>
    private static AdditionalContent NewHeading(string name) =>
        new() { Name = name, NameLoc = { [Language.en] = name } };

    /// <summary>
    /// Reads from the server as the admin, blocking on Result. The delete test relies on this
    /// giving null once the outing is gone.
    /// </summary>
    private Outing? Stored(string id) => Server.HandlerFor(StubServer.Admin).GetOutingFromServerById(id).Result;

    [Fact]
    public async Task List_ShowsTheOutingsNewestFirstAndTheSearchNarrowsThem()
    {
        var older = NewOuting("Harbour walk");
        // Two days older, so it sorts after "Old town", which keeps its own create date.
        older.CreateDate = DateTime.UtcNow.AddDays(-2);
        var binned = NewOuting("Binned walk");
        // Binned outings stay out of the default list and appear only in the Garbage sort mode.
        binned.IsGarbage = true;
        await Seed(older, NewOuting("Old town"), binned);
        SignIn(StubServer.Admin);

        var list = Render<OutingsPage>();

        list.WaitForAssertion(() => Assert.Equal(["Old town", "Harbour walk"], list.FindAll(".cardTitle").Select(t => t.TextContent)), Wait);
        WaitUntilLoaded();
        // "harb" matches "Harbour walk", so the search ignores case.
        await list.Find("input.lineInput").InputAsync(new() { Value = "harb" });
        Assert.Equal(["Harbour walk"], list.FindAll(".cardTitle").Select(t => t.TextContent));
        // Switching to Garbage and clearing the search leaves only the binned outing.
        await list.Find("select").ChangeAsync(new() { Value = nameof(Client.Handlers.SharedConstants.SortMode.Garbage) });
        await list.Find("input.lineInput").InputAsync(new() { Value = "" });
        Assert.Equal(["Binned walk"], list.FindAll(".cardTitle").Select(t => t.TextContent));

        await list.Find(".addCard.newCard").ClickAsync(new());
        Assert.EndsWith("/outingadd", CurrentUri);
    }

    [Fact]
    public async Task View_ShowsItsContentCitiesHeadingsTeamAndQrCode()
    {
        var experience = NewExperience("Castle tour");
        var sound = NewSound("Bells");
        var heading = NewHeading("History");
        // The third item points at an id that was never seeded; the view must still show the other
        // two.
        var outing = NewOuting("Old town",
            new ContentItem { Id = experience.Id, Type = ContentItem.ContentType.Experience },
            new ContentItem { Id = sound.Id, Type = ContentItem.ContentType.Sound },
            new ContentItem { Id = "gone", Type = ContentItem.ContentType.Experience });
        outing.Headings.Add(heading.Id);
        outing.DeepLink = "https://app.example/outing/1";
        // Lund links the outing as featured. Malmö has no link and must not be listed.
        var city = new City { Name = "Lund", Outings = { new CityItem { Id = outing.Id, IsFeatured = true } } };
        await Seed(experience, sound, heading, outing, city, new City { Name = "Malmö" });
        SignIn(StubServer.Admin);

        var view = Render<OutingView>(p => p.Add(v => v.OutingId, outing.Id));

        view.WaitForAssertion(() => Assert.Contains("Bells", view.Markup), Wait);
        Assert.Contains("Castle tour", view.Markup);
        // Only Lund is listed, and the filled star marks it as featured.
        Assert.Equal(["Lund"], CardOf(view, L.Cities).QuerySelectorAll(".cardListItem").Select(i => i.TextContent));
        Assert.NotNull(CardOf(view, L.Cities).QuerySelector(".ti-star-filled"));
        Assert.Equal(["History"], CardOf(view, L.Categories).QuerySelectorAll(".cardListItem").Select(i => i.TextContent));
        // With a DeepLink set, the view shows a QR image and a link to the same address.
        Assert.NotNull(view.Find("img.qrCode"));
        Assert.Equal(outing.DeepLink, view.Find($"a[href='{outing.DeepLink}']").GetAttribute("href"));

        WaitUntilLoaded();
        await view.FindAll("button").First(b => b.TextContent == L.OutingEdit).ClickAsync(new());
        Assert.EndsWith("/outingedit/" + outing.Id, CurrentUri);
    }

    [Fact]
    public void ViewAndEdit_UnknownId_ShowTheNotFoundMessage()
    {
        SignIn(StubServer.Admin);

        // Both pages answer a missing id with the not-found text.
        var view = Render<OutingView>(p => p.Add(v => v.OutingId, "no-such-outing"));
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, "no-such-outing"));

        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
        edit.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, edit.Markup), Wait);
    }

    [Fact]
    public async Task Add_SavesTheNewOutingWithItsCreatorAndOpensItsView()
    {
        SignIn(StubServer.Admin);
        // Without an OutingId the editor makes a new outing and offers no Delete.
        var edit = Render<OutingEdit>();
        var name = edit.WaitForElement("input.inputTitleName", Wait);
        Assert.DoesNotContain(edit.FindAll("button"), b => b.TextContent == L.Delete);

        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "Sunset stroll" });
        // The name is changed and then blurred before Save, as when a user leaves the field.
        await name.BlurAsync(new());
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("/outingview/", CurrentUri));
        // The new outing's id is the last segment of the view address.
        var stored = Stored(CurrentUri.Split('/').Last())!;
        Assert.Equal("Sunset stroll", stored.NameLoc[Language.en]);
        // CreatedBy is set to the signed-in admin's Oid.
        Assert.Equal(StubServer.Admin.Oid, stored.CreatedBy);
    }

    [Fact]
    public async Task Edit_AddsExperienceSoundHeadingAndCityAndSavesThemTogether()
    {
        var experience = NewExperience("Castle tour");
        var sound = NewSound("Bells");
        var heading = NewHeading("History");
        var outing = NewOuting("Old town");
        var city = new City { Name = "Lund" };
        await Seed(experience, sound, heading, outing, city);
        SignIn(StubServer.Admin);
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
        // Save stays disabled until something is changed.
        Assert.True(Button(edit, L.Save).HasAttribute("disabled"));

        await Button(edit, L.ExperienceAdd).ClickAsync(new());
        // Each add button opens an overlay, and Pick chooses the named entry in it.
        await Pick(edit, "Castle tour");
        await Button(edit, L.SoundAdd).ClickAsync(new());
        await Pick(edit, "Bells");
        await CardOf(edit, L.Categories).QuerySelector(".ti-plus")!.ClickAsync(new());
        await Pick(edit, "History");
        await CardOf(edit, L.Cities).QuerySelector(".ti-plus")!.ClickAsync(new());
        await Pick(edit, "Lund");

        // Each pick closes its overlay, so no overlay list items remain.
        Assert.Empty(edit.FindAll(".overlay .cardListItem"));
        // The experience card links to the nested editor, with the outing's id in the path for the
        // return trip.
        Assert.Equal($"/outingedit/{outing.Id}/experienceedit/{experience.Id}",
            edit.Find(".portraitListCard a").GetAttribute("href"));
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/outingview/" + outing.Id, CurrentUri));
        var stored = Stored(outing.Id)!;
        // Content keeps the order of picking, each item with its type.
        Assert.Equal([(experience.Id, ContentItem.ContentType.Experience), (sound.Id, ContentItem.ContentType.Sound)],
            stored.OutingContent.Select(c => (c.Id, c.Type)));
        Assert.Equal([heading.Id], stored.Headings);
        // The city link is stored on the City's Outings list.
        Assert.Equal(outing.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Outings.Single().Id);
    }

    [Fact]
    public async Task Edit_RemovingItemsCitiesOrHeadingsAloneCanBeSaved()
    {
        var experience = NewExperience("Castle tour");
        var heading = NewHeading("History");
        var outing = NewOuting("Old town", new ContentItem { Id = experience.Id, Type = ContentItem.ContentType.Experience });
        outing.Headings.Add(heading.Id);
        var lund = new City { Name = "Lund", Outings = { new CityItem { Id = outing.Id } } };
        var malmo = new City { Name = "Malmö", Outings = { new CityItem { Id = outing.Id } } };
        await Seed(experience, heading, outing, lund, malmo);
        SignIn(StubServer.Admin);
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
        // Waits until both linked cities show a trash button before acting.
        edit.WaitForAssertion(() => Assert.Equal(2, CardOf(edit, L.Cities).QuerySelectorAll(".ti-trash-x").Length), Wait);

        // Each change on its own turns Save on.
        WaitUntilLoaded();
        // Removing Lund alone enables Save.
        await CardOf(edit, L.Cities).QuerySelectorAll(".cardListRow").First(r => r.TextContent.Contains("Lund")).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        Assert.False(Button(edit, L.Save).HasAttribute("disabled"));
        // The star on the remaining city, Malmö, makes it featured.
        await CardOf(edit, L.Cities).QuerySelector(".ti-star")!.ClickAsync(new());
        await CardOf(edit, L.Categories).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        // Also removes the heading and the only content item, then saves everything at once.
        await edit.Find(".portraitListCard .ti-trash").ClickAsync(new());
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("/outingview/" + outing.Id, CurrentUri));
        var stored = Stored(outing.Id)!;
        Assert.Empty(stored.OutingContent);
        Assert.Empty(stored.Headings);
        var handler = Server.HandlerFor(StubServer.Admin);
        // Lund no longer lists the outing; Malmö keeps it, now featured.
        Assert.Empty(handler.GetCityFromServerById(lund.Id).Result!.Outings);
        Assert.True(handler.GetCityFromServerById(malmo.Id).Result!.Outings.Single().IsFeatured);
    }

    [Fact]
    public async Task SaveAs_StoresAnInactiveRenamedCopyAndKeepsTheOriginal()
    {
        var outing = NewOuting("Old town");
        outing.IsActive = true;
        await Seed(outing);
        SignIn(StubServer.Admin);
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));

        // Save-as needs no change first.
        await Button(edit, L.SaveAs).ClickAsync(new());

        Eventually(() => Assert.Contains("/outingview/", CurrentUri));
        // The copy gets a new id, so the view address differs from the original's.
        Assert.DoesNotContain(outing.Id, CurrentUri);
        var copy = Stored(CurrentUri.Split('/').Last())!;
        // The copy's name is the original name, a bracket, then the Duplicated text. The copy is
        // stored inactive, and the original keeps its name.
        Assert.StartsWith("Old town[" + L.Duplicated, copy.NameLoc[Language.en]);
        Assert.False(copy.IsActive);
        Assert.Equal("Old town", Stored(outing.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Save_ByANonAdmin_SendsAModeratedCopyInstead()
    {
        var outing = NewOuting("Old town");
        await Seed(outing);
        // Signed in without the Admin role.
        SignIn(new SignInUser("Una User", "una@example.org"));
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
        var name = edit.WaitForElement("input.inputTitleName", Wait);

        WaitUntilLoaded();
        await name.ChangeAsync(new() { Value = "New town" });
        await name.BlurAsync(new());
        await Button(edit, L.Save).ClickAsync(new());

        // The save becomes a moderated entity and opens its edit page, whose id is the address's
        // last segment.
        Eventually(() => Assert.Contains("/moderatededit/", CurrentUri));
        var moderated = Server.HandlerFor(StubServer.Admin).GetModeratedEntityFromServerById(CurrentUri.Split('/').Last()).Result!;
        Assert.Equal("New town", Assert.IsType<Outing>(moderated.Entity).NameLoc[Language.en]);
        // The stored outing keeps its old name.
        Assert.Equal("Old town", Stored(outing.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Delete_FirstBinsTheOutingThenDeletesItAndUnlinksItsCities()
    {
        var outing = NewOuting("Old town");
        outing.IsActive = true;
        var city = new City { Name = "Lund", Outings = { new CityItem { Id = outing.Id } } };
        await Seed(outing, city);
        SignIn(StubServer.Admin);

        // Renders a fresh editor each time, since every delete navigates away to /outings.
        async Task DeleteThroughThePopup(string button)
        {
            var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
            await Delete(edit, button, "Old town");
            Eventually(() => Assert.EndsWith("/outings", CurrentUri));
        }

        await DeleteThroughThePopup(L.Delete);
        // The first delete only bins the outing: it sets IsGarbage and clears IsActive.
        Assert.True(Stored(outing.Id)!.IsGarbage);
        Assert.False(Stored(outing.Id)!.IsActive);

        // Leaving for the root lets the next wait see a new navigation to /outings.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        await DeleteThroughThePopup(L.DeletePermanently);
        // The permanent delete removes the record and unlinks it from its city; both are awaited
        // with Eventually.
        Eventually(() => Assert.Null(Stored(outing.Id)));
        Eventually(() => Assert.Empty(Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Outings));
    }

    [Fact]
    public async Task NestedEdits_OfAnExperienceSoundOrBusinessReturnToTheOuting()
    {
        var experience = NewExperience("Castle tour");
        var sound = NewSound("Bells");
        var business = new BusinessLocation { NameLoc = { [Language.en] = "Bakery" } };
        var outing = NewOuting("Old town",
            new ContentItem { Id = experience.Id, Type = ContentItem.ContentType.Experience },
            new ContentItem { Id = sound.Id, Type = ContentItem.ContentType.Sound });
        await Seed(experience, sound, business, outing);
        SignIn(StubServer.Admin);

        // Each nested editor, once saved, returns to /outingedit/{outing id}. Going to the root in
        // between makes each check see a new navigation.
        async Task EditName(IRenderedComponent<IComponent> page, string name)
        {
            var input = page.WaitForElement("input.inputTitleName", Wait);
            WaitUntilLoaded();
            await input.ChangeAsync(new() { Value = name });
            await input.BlurAsync(new());
            await Button(page, L.Save).ClickAsync(new());
            Eventually(() => Assert.EndsWith("/outingedit/" + outing.Id, CurrentUri));
            Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        }

        await EditName(Render<ExperienceEdit>(p => p.Add(e => e.OutingId, outing.Id).Add(e => e.ExperienceId, experience.Id)), "Castle tour 2");
        await EditName(Render<SoundEdit>(p => p.Add(e => e.OutingId, outing.Id).Add(e => e.SoundId, sound.Id)), "Bells 2");
        // Experience, sound and business editors each take the outing's id as well as their own.
        await EditName(Render<BusinessLocationEdit>(p => p.Add(e => e.OutingId, outing.Id).Add(e => e.BusinessId, business.Id)), "Bakery 2");

        var handler = Server.HandlerFor(StubServer.Admin);
        Assert.Equal("Castle tour 2", handler.GetExperienceFromServerById(experience.Id).Result!.NameLoc[Language.en]);
        Assert.Equal("Bells 2", handler.GetSoundFromServerById(sound.Id).Result!.NameLoc[Language.en]);
        Assert.Equal("Bakery 2", handler.GetBusinessFromServerById(business.Id).Result!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task SaveAs_InALanguageWithoutAName_StoresTheCopy()
    {
        var outing = NewOuting("Old town");
        await Seed(outing);
        SignIn(StubServer.Admin);
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
        edit.WaitForAssertion(() => Assert.Equal("Old town", edit.Find("input.inputTitleName").GetAttribute("value")), Wait);

        WaitUntilLoaded();
        // Switches the editing language to Swedish, which has no name yet. Save-as must still
        // store a copy named from the English text.
        await edit.Find(".cardViewTitle select").ChangeAsync(new() { Value = "sv" });
        await Button(edit, L.SaveAs).ClickAsync(new());

        Eventually(() => Assert.Contains("/outingview/", CurrentUri));
        Assert.StartsWith("Old town[" + L.Duplicated, Stored(CurrentUri.Split('/').Last())!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Edit_CitiesFeaturedRemovedAndPickedAgain_AreLinkedOnSave()
    {
        var outing = NewOuting("Old town");
        var lund = new City { Name = "Lund", Outings = { new CityItem { Id = outing.Id } } };
        var malmo = new City { Name = "Malmö" };
        await Seed(outing, lund, malmo);
        SignIn(StubServer.Admin);
        var edit = Render<OutingEdit>(p => p.Add(e => e.OutingId, outing.Id));
        // Waits until the Cities card lists only Lund, the city linked at load.
        edit.WaitForAssertion(() => Assert.Equal(["Lund"], Items(edit, L.Cities)), Wait);

        // Featuring Lund alone turns Save on.
        WaitUntilLoaded();
        // Featuring Lund alone turns Save on.
        await CardOf(edit, L.Cities).QuerySelector(".ti-star")!.ClickAsync(new());
        Assert.False(Button(edit, L.Save).HasAttribute("disabled"));
        // Lund was linked at load and Malmö is linked here; both are removed and picked again.
        await Pick(edit, "Malmö", L.Cities);
        // Removing both cities and picking them again must still leave each linked after Save.
        await RemoveAndPickAgain(edit, L.Cities, "Lund", "Malmö");
        Assert.Equal(["Lund", "Malmö"], Items(edit, L.Cities));
        await Press(edit, L.Save);

        Eventually(() => Assert.EndsWith("/outingview/" + outing.Id, CurrentUri));
        // Each city lists exactly one outing, and it is this one.
        Assert.All([lund, malmo], c => Assert.Equal(outing.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(c.Id).Result!.Outings.Single().Id));
    }
}
