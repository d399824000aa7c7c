/*
 * Drives the sound pages (SoundsPage, SoundView and SoundEdit) with bUnit against the stub server.
 * Each test seeds entities, signs in as the stub admin, renders a page and acts on its markup. It
 * then checks the rendered DOM, the current URI or what the admin's handler reads back from the
 * server. The private helpers serve that flow: NewSound builds the seed, Stored reads a sound back
 * by id, UploadAudio feeds a file to the audio input and SaveEnabled reports whether saving is
 * possible.
 */
using AngleSharp.Dom;
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Sounds (job 6): the list, the view with its audio player, and the editor with an audio file
/// per language, the sound's place and the guard against leaving unsaved edits.
/// </summary>
public class SoundsTests : PageTest
{
    /// <summary>
    /// Only the English entry of NameLoc is set, because the nested initializer indexes into the
    /// dictionary the new Sound already holds, so every other language stays absent until a test
    /// adds it.
    /// </summary>
    private static Sound NewSound(string name) => new() { NameLoc = { [Language.en] = name } };

    /// <summary>
    /// Reads through the admin's handler and blocks on Result, so it returns the server's copy
    /// rather than the page's; callers use it after a save or navigation has been awaited.
    /// </summary>
    private Sound? Stored(string id) => Server.HandlerFor(StubServer.Admin).GetSoundFromServerById(id).Result;

    /// <summary>
    /// Single throws unless exactly one InputFile carries the id audioFile; every upload is named
    /// bells.mp3 with type audio/mpeg, which is why the saved FileNameLoc is bells.mp3.
    /// </summary>
    private static void UploadAudio(IRenderedComponent<IComponent> page, byte[] bytes) =>
        page.FindComponents<InputFile>().Single(f => (string?)f.Instance.AdditionalAttributes?["id"] == "audioFile")
            .UploadFiles(InputFileContent.CreateFromBinary(bytes, "bells.mp3", null, "audio/mpeg"));

    /// <summary>
    /// True when some button whose trimmed text equals the Save label has no disabled attribute; a
    /// page with no Save button at all counts as not enabled.
    /// </summary>
    private static bool SaveEnabled(IRenderedComponent<IComponent> page) =>
        page.FindAll("button").Any(b => b.TextContent.Trim() == L.Save && !b.HasAttribute("disabled"));

    [Fact]
    public async Task List_SortsAndSearches_KeepsTheSearchWhenNothingMatches_AndItsAddCardOpensANewOne()
    {
        var older = NewSound("Harbour bells");
        older.CreateDate = DateTime.UtcNow.AddDays(-2);
        // The binned sound is seeded with the others, so the first assertion also proves garbage
        // stays out of the default list.
        var binned = NewSound("Old horn");
        binned.IsGarbage = true;
        await Seed(older, NewSound("Church organ"), binned);
        SignIn(StubServer.Admin);

        var list = Render<SoundsPage>();

        list.WaitForAssertion(() => Assert.Equal(["Church organ", "Harbour bells"], list.FindAll(".cardTitle").Select(t => t.TextContent)), Wait);
        WaitUntilLoaded();
        await list.Find("input.lineInput").InputAsync(new() { Value = "no such sound" });
        Assert.Empty(list.FindAll(".cardTitle"));
        // The search is cleared before the filter changes, so the next list depends on the Garbage
        // filter alone.
        await list.Find("input.lineInput").InputAsync(new() { Value = "" });
        await list.Find("select").ChangeAsync(new() { Value = "Garbage" });
        Assert.Equal(["Old horn"], list.FindAll(".cardTitle").Select(t => t.TextContent));
        // Find returns the first a.addCard, which here is the binned sound's own card linking to
        // its view by id; the add card is matched separately by its newCard class.
        Assert.Equal("/soundview/" + binned.Id, list.Find("a.addCard").GetAttribute("href"));

        await list.Find(".addCard.newCard").ClickAsync(new());
        Assert.EndsWith("/soundadd", CurrentUri);
    }

    [Fact]
    public async Task List_WithoutSounds_ItsIntroductionOpensANewSound()
    {
        SignIn(StubServer.Admin);

        var list = Render<SoundsPage>();

        // With no sounds seeded the page shows the service introduction, and its SoundsButton
        // leads to the add route.
        await Press(list, ServiceDescriptionResource.SoundsButton);
        Assert.EndsWith("/soundadd", CurrentUri);
    }

    [Fact]
    public async Task View_PlaysTheChosenLanguagesAudio_AndShowsCitiesHeadingsTeamAndQrCode()
    {
        var heading = new AdditionalContent { Name = "Music" };
        var team = new TeamData { Name = "Harbour Guides" };
        var sound = NewSound("Harbour bells");
        sound.NameLoc[Language.sv] = "Hamnens klockor";
        sound.UrlLoc[Language.en] = "https://files.example/en.mp3";
        sound.UrlLoc[Language.sv] = "https://files.example/sv.mp3";
        sound.Headings.Add(heading.Id);
        sound.Team = team.Id;
        // Lund features the sound and Malmö does not, so the Cities card must list only Lund; the
        // heading and the team are linked to the sound by id only.
        var city = new City { Name = "Lund", Sounds = { new CityItem { Id = sound.Id, IsFeatured = true } } };
        await Seed(heading, team, sound, city, new City { Name = "Malmö" });
        SignIn(StubServer.Admin);

        var view = Render<SoundView>(p => p.Add(v => v.SoundId, sound.Id));

        // The player starts on the English entry, so its source is the English URL before any
        // language is picked.
        view.WaitForAssertion(() => Assert.Equal("https://files.example/en.mp3", view.Find("audio source").GetAttribute("src")), Wait);
        WaitUntilLoaded();
        // Switching the language select to sv swaps both the audio source and the h1 to the
        // Swedish entries.
        await view.Find(".soundViewCard select").ChangeAsync(new() { Value = "sv" });
        Assert.Equal("https://files.example/sv.mp3", view.Find("audio source").GetAttribute("src"));
        Assert.Contains("Hamnens klockor", view.Find("h1").TextContent);
        await view.Find(".playOrPauseBtn").ClickAsync(new());
        // VerifyInvoke fails unless the click reached AudioPlayer.PlayOrPause through JS interop.
        JSInterop.VerifyInvoke("AudioPlayer.PlayOrPause");

        Assert.Equal(["Lund"], Items(view, L.Cities));
        // The filled star reflects Lund's IsFeatured flag on its CityItem.
        Assert.NotNull(CardOf(view, L.Cities).QuerySelector(".ti-star-filled"));
        Assert.Equal(["Music"], Items(view, L.Categories));
        // Unlike the cards checked above it, the team name is waited for before the assertion
        // passes.
        view.WaitForAssertion(() => Assert.Contains("Harbour Guides", CardOf(view, L.Team).TextContent));
        Assert.NotNull(view.Find("img.qrCode"));
        // The in-app deeplink uses the /sound/ route, not the /soundview/ route of this page.
        Assert.EndsWith("/sound/" + sound.Id, view.FindAll("a").First(a => a.TextContent == L.InAppDeeplink).GetAttribute("href"));

        await Press(view, L.SoundEdit);
        Assert.EndsWith("/soundedit/" + sound.Id, CurrentUri);
    }

    [Fact]
    public void ViewAndEdit_UnknownId_ShowTheNotFoundMessage()
    {
        SignIn(StubServer.Admin);

        var view = Render<SoundView>(p => p.Add(v => v.SoundId, "no-such-sound"));
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, "no-such-sound"));

        // Both pages get the same unknown id, and each must render IdNotFoundError instead of an
        // empty page or form.
        view.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, view.Markup), Wait);
        edit.WaitForAssertion(() => Assert.Contains(L.IdNotFoundError, edit.Markup), Wait);
    }

    [Fact]
    public async Task Add_RefusesAnAudioFileOverSixMebibytes_KeepsOnePerLanguage_AndSavesThePlaceCitiesAndHeadings()
    {
        var heading = new AdditionalContent { Name = "Music", NameLoc = { [Language.en] = "Music" } };
        var team = new TeamData { Name = "Harbour Guides" };
        var city = new City { Name = "Helsinki" };
        await Seed(heading, team, city);
        SignIn(StubServer.Admin);
        var edit = Render<SoundEdit>();
        await Type(edit, "input.inputTitleName", "Harbour bells");

        // 6 * 1024 * 1024 + 1 = 6,291,457 bytes, one byte over six mebibytes; the refusal shows as
        // the 415 status text, and Close dismisses it before the next upload.
        UploadAudio(edit, new byte[6 * 1024 * 1024 + 1]);
        edit.WaitForAssertion(() => Assert.Contains("415 UnsupportedMediaType", edit.Markup), Wait);
        await Press(edit, L.Close);
        // A small file is accepted, and its stored URL under /files/ becomes the English source.
        UploadAudio(edit, [73, 68, 51, 4]);
        edit.WaitForAssertion(() => Assert.Contains("/files/", edit.Find("audio source").GetAttribute("src")), Wait);
        // After switching to sv, the next upload fills the Swedish slot, whose URL contains /sv-;
        // the English URL is kept, as the saved UrlLoc keys show later.
        await edit.Find(".soundViewCard select").ChangeAsync(new() { Value = "sv" });
        UploadAudio(edit, [73, 68, 51, 5]);
        edit.WaitForAssertion(() => Assert.Contains("/sv-", edit.Find("audio source").GetAttribute("src")), Wait);

        // A place picked on the map (or found by the search box) comes back through SetLocation.
        await edit.InvokeAsync(() => SoundEdit.SetLocation(60.1693f, 24.9525f, "Aleksanterinkatu 2, Helsinki"));
        // SetLocation is static and runs through InvokeAsync on the renderer's dispatcher; the
        // page then writes the address back to the map input through Maps.SetInputAddress.
        edit.WaitForAssertion(() => JSInterop.VerifyInvoke("Maps.SetInputAddress"));
        await Pick(edit, "Helsinki", L.Cities);
        await Pick(edit, "Music", L.Categories);
        await CardOf(edit, L.Team).QuerySelector("select")!.ChangeAsync(new() { Value = team.Id });
        await Press(edit, L.Save);

        Eventually(() => Assert.Contains("/soundview/", CurrentUri));
        // The new sound's id is the last segment of the view URI that the save navigated to.
        var stored = Stored(CurrentUri.Split('/').Last())!;
        Assert.Equal([Language.en, Language.sv], stored.UrlLoc.Keys.Order());
        Assert.Equal("bells.mp3", stored.FileNameLoc[Language.sv]);
        // Coordinates go in as float and come back as double, so both are rounded to four places:
        // 60.1693f widens to about 60.16930008, which rounds back to 60.1693.
        Assert.Equal(("Aleksanterinkatu 2, Helsinki", 60.1693, 24.9525),
            (stored.Address, Math.Round(stored.GpsData.Latitude, 4), Math.Round(stored.GpsData.Longitude, 4)));
        Assert.Equal([heading.Id], stored.Headings);
        Assert.Equal(team.Id, stored.Team);
        // Picking a city while adding links it on save, so the city's Sounds list holds exactly
        // the new sound.
        Assert.Equal(stored.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Sounds.Single().Id);
    }

    [Fact]
    public async Task Edit_LeavingWithUnsavedChanges_AsksFirst()
    {
        var sound = NewSound("Harbour bells");
        await Seed(sound);
        SignIn(StubServer.Admin);
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        await Type(edit, "input.inputTitleName", "Harbour bells at noon");
        var navigation = Services.GetRequiredService<NavigationManager>();

        await edit.InvokeAsync(() => navigation.NavigateTo("sounds"));
        // Typing made the form dirty, so the navigation is held back: the URI stays and the
        // UnsavedChanges prompt appears.
        Assert.DoesNotContain("/sounds", CurrentUri);
        Assert.Contains(L.UnsavedChanges, edit.Markup);
        await Press(edit, L.Cancel);
        Assert.DoesNotContain(L.UnsavedChanges, edit.Markup);

        // Confirm lets the same navigation through without saving, so the stored English name is
        // still the seeded one.
        await edit.InvokeAsync(() => navigation.NavigateTo("sounds"));
        await Press(edit, L.Confirm);
        Eventually(() => Assert.EndsWith("/sounds", CurrentUri));
        Assert.Equal("Harbour bells", Stored(sound.Id)!.NameLoc[Language.en]);
    }

    [Fact]
    public async Task Edit_ACityOrHeadingChangeAloneCanBeSaved()
    {
        var heading = new AdditionalContent { Name = "Music" };
        var sound = NewSound("Harbour bells");
        sound.Headings.Add(heading.Id);
        var city = new City { Name = "Lund" };
        await Seed(heading, sound, city);
        SignIn(StubServer.Admin);

        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        edit.WaitForAssertion(() => Assert.Equal(["Music"], Items(edit, L.Categories)), Wait);
        // The seeded heading loads without dirtying the form, so Save starts disabled; picking a
        // city alone must enable it.
        Assert.False(SaveEnabled(edit));
        await Pick(edit, "Lund", L.Cities);
        Assert.True(SaveEnabled(edit));
        await Press(edit, L.Save);
        Eventually(() => Assert.EndsWith("/soundview/" + sound.Id, CurrentUri));
        Assert.Equal(sound.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(city.Id).Result!.Sounds.Single().Id);

        // A fresh editor on the same id: removing the only heading through its trash icon must
        // also enable Save and store an empty Headings list.
        var again = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        WaitUntilLoaded();
        await CardOf(again, L.Categories).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        Assert.True(SaveEnabled(again));
        await Press(again, L.Save);
        Eventually(() => Assert.Empty(Stored(sound.Id)!.Headings));
    }

    [Fact]
    public async Task Edit_SaveAsCopySavesAnInactiveDuplicate_AndDeleteBinsTheSound()
    {
        var sound = NewSound("Harbour bells");
        sound.IsActive = true;
        await Seed(sound);
        SignIn(StubServer.Admin);
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));

        await Press(edit, L.SaveAs);

        Eventually(() => Assert.Contains("/soundview/", CurrentUri));
        var copy = Stored(CurrentUri.Split('/').Last())!;
        Assert.NotEqual(sound.Id, copy.Id);
        // The copy's name is the original followed, with no space, by a bracket holding the
        // Duplicated label and today's local date in short format.
        Assert.Equal($"Harbour bells[{L.Duplicated} {DateTime.Today:d}]", copy.NameLoc[Language.en]);
        // The copy starts inactive even though the sound it was copied from is active.
        Assert.False(copy.IsActive);

        var original = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        // Delete requires typing the sound's name; afterwards the sound is only flagged IsGarbage,
        // so Stored still finds it.
        await Delete(original, L.Delete, "Harbour bells");
        Eventually(() => Assert.EndsWith("/sounds", CurrentUri));
        Assert.True(Stored(sound.Id)!.IsGarbage);
    }

    [Fact]
    public async Task View_MovingToAnotherSoundsRoute_ShowsThatSound()
    {
        var bells = NewSound("Harbour bells");
        var organ = NewSound("Church organ");
        await Seed(bells, organ);
        SignIn(StubServer.Admin);
        var view = Render<SoundView>(p => p.Add(v => v.SoundId, bells.Id));
        view.WaitForAssertion(() => Assert.Contains("Harbour bells", view.Find("h1").TextContent), Wait);

        WaitUntilLoaded();
        // Re-rendering the same instance with another SoundId stands for moving between soundview
        // routes, and the heading must follow the new parameter.
        view.Render(p => p.Add(v => v.SoundId, organ.Id));

        view.WaitForAssertion(() => Assert.Contains("Church organ", view.Find("h1").TextContent), Wait);
    }

    [Fact]
    public async Task Edit_CitiesRemovedAndPickedAgain_AreLinkedOnSave()
    {
        var sound = NewSound("Harbour bells");
        var lund = new City { Name = "Lund", Sounds = { new CityItem { Id = sound.Id } } };
        var malmo = new City { Name = "Malmö" };
        await Seed(sound, lund, malmo);
        SignIn(StubServer.Admin);
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        edit.WaitForAssertion(() => Assert.Equal(["Lund"], Items(edit, L.Cities)), Wait);

        // Lund was linked at load and Malmö is linked here; both are removed and picked again.
        await Pick(edit, "Malmö", L.Cities);
        await RemoveAndPickAgain(edit, L.Cities, "Lund", "Malmö");
        Assert.Equal(["Lund", "Malmö"], Items(edit, L.Cities));
        await Press(edit, L.Save);

        Eventually(() => Assert.EndsWith("/soundview/" + sound.Id, CurrentUri));
        // Single also proves Lund, linked at load and picked again, holds no duplicate CityItem
        // for the sound.
        Assert.All([lund, malmo], c => Assert.Equal(sound.Id, Server.HandlerFor(StubServer.Admin).GetCityFromServerById(c.Id).Result!.Sounds.Single().Id));
    }

    [Fact]
    public async Task Edit_ASaveRefusedForANewerServerCopy_ShowsWhyAndLeavesSaveUsable()
    {
        var yesterday = DateTime.UtcNow.AddDays(-1);
        var sound = NewSound("Harbour bells");
        sound.LastModifiedDate = yesterday;
        // Both entities carry yesterday's LastModifiedDate, so a later sync by the admin leaves
        // the server copy newer than the one the page loaded.
        var city = new City { Name = "Lund", LastModifiedDate = yesterday };
        await Seed(sound, city);
        SignIn(StubServer.Admin);
        var editor = Server.HandlerFor(StubServer.Admin);

        // Another editor saves the sound after the page loaded it: the sound is refused.
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        await Type(edit, "input.inputTitleName", "Harbour bells at noon");
        // The direct sync of the unchanged sound must report success before the page tries its own
        // save.
        Assert.True((await editor.SyncCosmosEntity((await editor.GetSoundFromServerById(sound.Id))!)).Result);
        await Press(edit, L.Save);
        edit.WaitForAssertion(() => Assert.Contains("Mismatch", edit.Markup), Wait);
        // The refusal shows a Mismatch text, and Save stays enabled so the edit can be saved
        // again.
        Assert.True(SaveEnabled(edit));

        // Another editor saves the city after the page loaded it: the sound saves, its city link is refused.
        var again = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        await Pick(again, "Lund", L.Cities);
        // Only the city is synced this time, so the sound saves but its link to Lund is refused
        // with the same Mismatch text.
        Assert.True((await editor.SyncCosmosEntity((await editor.GetCityFromServerById(city.Id))!)).Result);
        await Press(again, L.Save);
        again.WaitForAssertion(() => Assert.Contains("Mismatch", again.Markup), Wait);
        Assert.True(SaveEnabled(again));
    }
}
