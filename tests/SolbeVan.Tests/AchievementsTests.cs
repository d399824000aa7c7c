/*
 * Component tests for the achievement list, view and editor pages, run against the stub server.
 * Each test seeds achievements, signs in as the stub admin, renders a page, drives it with bUnit
 * events and then checks the markup, the navigation target or what the stub server stored. Stored
 * results are read back through the admin's handler, so they reflect what the page sent to the
 * server and not only what it shows.
 */
using Bunit;
using Culture_Models.Models;
using SolbeVan.Client.Pages;
using Xunit;
using L = SolbeVan.Client.Localization.GeneralLocalization;

namespace SolbeVan.Tests;

/// <summary>
/// Achievements (job 10): list, view, add, edit and delete an achievement and its stages.
/// </summary>
public class AchievementsTests : PageTest
{
    /// <summary>
    /// Builds an achievement with an English name and one stage per amount; each stage's reward
    /// bundle id comes from its amount, so stages 5 and 10 give "bundle-5" and "bundle-10", which
    /// the view test looks for.
    /// </summary>
    private static Achievement NewAchievement(string name, DateTime created, params int[] stages) => new()
    {
        NameLoc = new() { [Language.en] = name },
        CreateDate = created,
        AchievementStages = stages.Select(s => new AchievementStage { StageAmount = s, RewardBundleId = "bundle-" + s }).ToList()
    };

    [Fact]
    public async Task List_SortsSearchesAndAddsOne()
    {
        await Seed(NewAchievement("Walker", DateTime.UtcNow.AddDays(-2)), NewAchievement("Explorer", DateTime.UtcNow));
        SignIn(StubServer.Admin);

        var list = Render<AchievementsPage>();
        // Before any sort is chosen the newest card is first: Explorer was created now, Walker two
        // days earlier.
        WaitUntilLoaded(); Assert.Equal(2, list.FindAll("a.addCard").Count);
        Assert.Contains("Explorer", list.FindAll("a.addCard")[0].TextContent);

        await list.Find("select").ChangeAsync(new() { Value = "Alphabetical" });
        // Alphabetical order also puts Explorer before Walker, so this only checks that the list
        // still holds both in that order after the change.
        Assert.Contains("Explorer", list.FindAll("a.addCard")[0].TextContent);
        // The lowercase "walk" has to match "Walker", so the search ignores case.
        await list.Find("input.lineInput").InputAsync(new() { Value = "walk" });
        Assert.Contains("Walker", Assert.Single(list.FindAll("a.addCard")).TextContent);

        await Button(list, L.NewAchievement).ClickAsync(new());
        Eventually(() => Assert.EndsWith("/achievementadd", CurrentUri));
    }

    [Fact]
    public async Task View_ShowsTheAchievementItsStagesAndSettings()
    {
        var achievement = NewAchievement("Walker", DateTime.UtcNow, 5, 10);
        achievement.ReferenceId = "ref-7";
        achievement.ResetInterval = ResetInterval.Weekly;
        await Seed(achievement);
        SignIn(StubServer.Admin);

        var view = Render<AchievementView>(p => p.Add(a => a.AnchorId, achievement.Id));

        view.WaitForAssertion(() => Assert.Contains("Walker", view.Markup), Wait);
        Assert.Contains("bundle-5", view.Markup);
        Assert.Contains("bundle-10", view.Markup);
        Assert.Contains("ref-7", view.Markup);
        Assert.Contains(L.Weekly, view.Markup);

        await Button(view, L.AchievementEdit).ClickAsync(new());
        Eventually(() => Assert.EndsWith("achievementedit/" + achievement.Id, CurrentUri));
    }

    [Fact]
    public async Task Add_NamesStageReferenceAndInterval_SavesAndOpensItsView()
    {
        SignIn(StubServer.Admin);
        var edit = Render<AchievementEdit>();

        edit.WaitForElement("input.inputTitleName", Wait);
        WaitUntilLoaded();
        await edit.Find("input.inputTitleName").ChangeAsync(new() { Value = "Walker" });
        // A name per language: the Swedish one goes in after switching the language.
        await edit.FindAll("select")[0].ChangeAsync(new() { Value = "sv" });
        await edit.Find("input.inputTitleName").ChangeAsync(new() { Value = "Vandrare" });
        // After losing focus the field must still show the Swedish name, so the language switch
        // has kept sv selected.
        await edit.Find("input.inputTitleName").BlurAsync(new());
        Assert.Equal("Vandrare", edit.Find("input.inputTitleName").GetAttribute("value"));
        // The second picker holds the reset interval; the first one holds the language.
        await edit.FindAll("select")[1].ChangeAsync(new() { Value = "Daily" });
        await Button(edit, L.NewStage).ClickAsync(new());
        // The amount field of the stage just added is the first number input on the page.
        await edit.Find("input[type=number]").ChangeAsync(new() { Value = "5" });
        await edit.Find("input[type=number]").BlurAsync(new());
        await edit.Find("input[placeholder='" + L.ReferenceId + "']").ChangeAsync(new() { Value = "ref-1" });
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.Contains("achievementview/", CurrentUri));
        // The new id is the last segment of the view URL; .Result blocks until the stub call
        // returns.
        var saved = Server.HandlerFor(StubServer.Admin).GetAchievementFromServerById(CurrentUri.Split('/').Last()).Result!;
        Assert.Equal("Walker", saved.NameLoc![Language.en]);
        Assert.Equal("Vandrare", saved.NameLoc[Language.sv]);
        Assert.Equal(ResetInterval.Daily, saved.ResetInterval);
        Assert.Equal(5, Assert.Single(saved.AchievementStages).StageAmount);
        Assert.Equal("ref-1", saved.ReferenceId);
    }

    [Fact]
    public async Task Edit_RemovesAStage_ThenDeleteRemovesTheAchievement()
    {
        var achievement = NewAchievement("Walker", DateTime.UtcNow, 5, 10);
        await Seed(achievement);
        SignIn(StubServer.Admin);
        var edit = Render<AchievementEdit>(p => p.Add(a => a.AchievementId, achievement.Id));

        edit.WaitForElement(".smallHorizontalCardViewLayout .ti-trash", Wait);
        WaitUntilLoaded();
        // Binning the first stage (amount 5) leaves only the stage of 10, which the stored
        // achievement must then hold on its own.
        await edit.FindAll(".smallHorizontalCardViewLayout .ti-trash")[0].ClickAsync(new());
        await Button(edit, L.Save).ClickAsync(new());

        Eventually(() => Assert.EndsWith("achievementview/" + achievement.Id, CurrentUri));
        var server = Server.HandlerFor(StubServer.Admin);
        Assert.Equal(10, Assert.Single((await server.GetAchievementFromServerById(achievement.Id))!.AchievementStages).StageAmount);

        // The delete runs from a newly rendered editor on the achievement just saved.
        var again = Render<AchievementEdit>(p => p.Add(a => a.AchievementId, achievement.Id));
        await Delete(again, L.DeletePermanently, "Walker");

        Eventually(() => Assert.EndsWith("/achievements", CurrentUri));
        // After the permanent delete the stub returns null for that id.
        Assert.Null(await server.GetAchievementFromServerById(achievement.Id));
    }
}
