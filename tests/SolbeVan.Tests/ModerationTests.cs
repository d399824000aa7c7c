/*
 * Exercises the moderation queue and the moderated-copy editor through bUnit against the stub
 * server. A copy wraps an entity such as a sound or a gathering. Its status decides whether the
 * editor or a read-only view opens, and the submit dialog prices the requested duration against
 * the credits of the signed-in user's active team. Tests seed copies and teams, act on the page,
 * and then read the stored copy back through Stored, which resets the stub cache so the read
 * follows the page's save.
 */
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Pages;
using SolbeVan.Stubs;
using Xunit;
using Status = Culture_Models.Models.ModeratedEntity.ModeratedStatus;

namespace SolbeVan.Tests;

/// <summary>
/// Moderation (job 15): the queue, the moderated copy's editor or view, and submitting it for
/// approval against the active team's credits.
/// </summary>
public class ModerationTests : PageTest
{
    private static Sound Bells()
    {
        var sound = new Sound();
        sound.NameLoc[Language.en] = "Harbour bells";
        return sound;
    }

    /// <summary>
    /// A creator whose active team holds the given credits.
    /// </summary>
    private async Task<SignInUser> CreatorWithCredits(int credits)
    {
        // The team is seeded first, and its id is passed as the user's fourth argument to make it
        // the active team whose credits pay for submission.
        var team = new TeamData { Name = "Harbour Guides", Credits = credits };
        await Seed(team);
        return new SignInUser("Cleo Creator", "cleo@example.org", "User", team.Id);
    }

    private async Task<ModeratedEntity> Stored(string id)
    {
        StubServer.ResetCache();
        return (await Server.HandlerFor(StubServer.Admin).GetModeratedEntityById(id))!;
    }

    private async Task<IRenderedComponent<ModeratedEdit>> OpenSubmitDialog(ModeratedEntity moderated)
    {
        var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, moderated.Id));
        await Press(edit, GeneralLocalization.Submit);
        // The date input appears only inside the submit dialog, so waiting for it means the dialog
        // is open.
        edit.WaitForElement("input[type=date]");
        return edit;
    }

    /// <summary>
    /// The submit-for-approval dialog (the error popups share its classes).
    /// </summary>
    private static AngleSharp.Dom.IElement Dialog(IRenderedComponent<ModeratedEdit> edit) =>
        edit.FindAll(".cardPopup").Single(c => c.QuerySelector("input[type=date]") != null);

    [Fact]
    public async Task Queue_ShowsTheCopiesWithTheirStatus_LeavesOutTheBin_AndLinksEach()
    {
        var pending = new ModeratedEntity { Entity = Bells(), Status = Status.Pending };
        var binned = new ModeratedEntity { Entity = new Gathering(), IsGarbage = true };
        await Seed(pending, binned);
        SignIn(StubServer.Admin);

        var queue = Render<ModerationQueue>();

        // The binned copy is left out of the queue, so only the pending one gets a card.
        queue.WaitForAssertion(() => Assert.Single(queue.FindAll("a.addCard")), Wait);
        var card = queue.Find("a.addCard");
        Assert.Equal("/moderatededit/" + pending.Id, card.GetAttribute("href"));
        Assert.Contains("Harbour bells", card.TextContent);
        Assert.Contains("Pending", card.TextContent);
        // A pending copy shows its status text together with the clock icon.
        Assert.NotNull(card.QuerySelector(".ti-clock"));
    }

    [Fact]
    public async Task Draft_OpensTheEditor_AndSubmittingWithEnoughCreditsSendsItForApproval()
    {
        var creator = await CreatorWithCredits(10);
        var draft = new ModeratedEntity { Entity = Bells() };
        await Seed(draft);
        SignIn(creator);

        var edit = await OpenSubmitDialog(draft);

        // A week of a sound costs 8 credits; the team has 10.
        Assert.Contains("Cost: 8 credits", edit.Markup);
        // The dialog's date input sets the RequestedStartDate that is stored with the submission.
        await Dialog(edit).QuerySelector("input[type=date]")!.ChangeAsync(new ChangeEventArgs { Value = "2030-05-01" });
        await Dialog(edit).QuerySelector("button.primary")!.ClickAsync(new());

        Eventually(() => Assert.EndsWith("/moderated", CurrentUri));
        var stored = await Stored(draft.Id);
        Assert.Equal((Status.Pending, new DateTime(2030, 5, 1), ModeratedEntity.ActiveDuration.WEEK),
            (stored.Status, stored.RequestedStartDate, stored.Duration));
        // The wrapped entity is still stored as a Sound after the round trip.
        Assert.IsType<Sound>(stored.Entity);
    }

    [Fact]
    public async Task SubmitDialog_CreditsMustExceedTheCost_AndForeverIsFree()
    {
        var creator = await CreatorWithCredits(8);
        var draft = new ModeratedEntity { Entity = Bells() };
        await Seed(draft);
        SignIn(creator);
        var edit = await OpenSubmitDialog(draft);

        // 8 credits do not exceed the week's cost of 8.
        Assert.Contains(GeneralLocalization.InsufficientCredits, Dialog(edit).QuerySelector("button[disabled]")!.TextContent);

        // The select takes the duration's enum name, so nameof gives the exact value the page
        // parses.
        await Dialog(edit).QuerySelector("select")!.ChangeAsync(new ChangeEventArgs { Value = nameof(ModeratedEntity.ActiveDuration.FOREVER) });

        edit.WaitForAssertion(() => Assert.Contains("Cost: 0 credits", edit.Markup));
        // At cost 0, the team's 8 credits exceed it, and the primary button returns to Submit.
        Assert.Equal(GeneralLocalization.Submit, Dialog(edit).QuerySelector("button.primary")!.TextContent);
    }

    [Fact]
    public async Task SubmitDialog_WithoutAnActiveTeam_NeverOffersSubmit()
    {
        var draft = new ModeratedEntity { Entity = Bells(), Duration = ModeratedEntity.ActiveDuration.FOREVER };
        await Seed(draft);
        SignIn(new SignInUser("Cleo Creator", "cleo@example.org", "User"));
        var edit = await OpenSubmitDialog(draft);

        await Dialog(edit).QuerySelector("select")!.ChangeAsync(new ChangeEventArgs { Value = nameof(ModeratedEntity.ActiveDuration.FOREVER) });

        edit.WaitForAssertion(() => Assert.Contains("Cost: 0 credits", edit.Markup));
        // With no active team there are no credits to compare, so even a free duration stays
        // disabled.
        Assert.Contains(GeneralLocalization.InsufficientCredits, Dialog(edit).QuerySelector("button[disabled]")!.TextContent);
    }

    [Fact]
    public async Task Submitted_OpensTheView_AndCancelReturnsItToDraft()
    {
        var pending = new ModeratedEntity { Entity = Bells(), Status = Status.Pending };
        await Seed(pending);
        SignIn(StubServer.Admin);

        var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, pending.Id));

        edit.WaitForAssertion(() => Assert.Contains("Harbour bells", edit.Markup), Wait);
        // A submitted copy opens read-only: the sound editor component is not rendered.
        Assert.Empty(edit.FindComponents<SoundEdit>());
        await Press(edit, GeneralLocalization.Cancel);

        Eventually(() => Assert.EndsWith("/moderated", CurrentUri));
        // Cancelling a pending submission sets the copy back to Draft.
        Assert.Equal(Status.Draft, (await Stored(pending.Id)).Status);
    }

    [Fact]
    public async Task Draft_SavingTheEditorSavesTheCopy_AndReturnsToTheQueue()
    {
        var draft = new ModeratedEntity { Entity = Bells() };
        await Seed(draft);
        SignIn(StubServer.Admin);
        var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, draft.Id));

        await Type(edit, "input.inputTitleName", "Harbour bells at noon");
        await Press(edit, GeneralLocalization.Save);

        Eventually(() => Assert.EndsWith("/moderated", CurrentUri));
        // Saving the editor writes the change into the copy's entity, which is still a Sound.
        Assert.Equal("Harbour bells at noon", Assert.IsType<Sound>((await Stored(draft.Id)).Entity).NameLoc[Language.en]);
    }

    [Fact]
    public async Task Draft_PostingAMessageSavesTheCopy()
    {
        var draft = new ModeratedEntity { Entity = Bells() };
        await Seed(draft);
        SignIn(StubServer.Admin);
        var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, draft.Id));

        await Press(edit, GeneralLocalization.NewThread);
        await edit.Find(".overlay input.inputTitleName").ChangeAsync(new ChangeEventArgs { Value = "Photos" });
        await edit.Find(".overlay input.descInput").ChangeAsync(new ChangeEventArgs { Value = "Please add a photo." });
        await Press(edit, GeneralLocalization.Confirm);

        Eventually(() => Assert.EndsWith("/moderated", CurrentUri));
        var thread = Assert.Single((await Stored(draft.Id)).Messages!);
        Assert.Equal("Photos", thread.Title);
        // The thread's first message records Admin as its source, matching the admin sign-in.
        Assert.Equal(("Please add a photo.", ModeratedEntity.MessageSource.Admin), (thread.Messages![0].Message, thread.Messages[0].Source));
    }

    [Fact]
    public async Task Draft_Delete_SendsTheCopyToTheBin_AndDeletedFromTheBinItIsGone()
    {
        var market = new Gathering();
        market.NameLoc[Language.en] = "Fish market";
        var draft = new ModeratedEntity { Entity = market };
        await Seed(draft);
        SignIn(StubServer.Admin);

        async Task DeleteInTheEditor()
        {
            var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, draft.Id));
            await Press(edit, GeneralLocalization.Delete);
            // The confirmation input follows the overlay's h5 heading, and it has to hold the
            // entity's name before the danger button is pressed.
            await Type(edit, ".overlay h5 ~ input.lineInput", "Fish market");
            await edit.Find(".overlay button.danger").ClickAsync(new());
        }

        // The first delete only bins the copy.
        await DeleteInTheEditor();

        Eventually(() => Assert.EndsWith("/moderated", CurrentUri));
        Assert.True((await Stored(draft.Id)).IsGarbage);
        // The copy's gathering is not stored as a gathering of its own.
        Assert.Null(await Server.HandlerFor(StubServer.Admin).GetGatheringFromServerById(market.Id));

        // Deleting again, now from the bin, removes the copy altogether.
        await DeleteInTheEditor();

        Eventually(() => Assert.Null(Server.HandlerFor(StubServer.Admin).GetModeratedEntityFromServerById(draft.Id).Result));
    }

    [Fact]
    public void UnknownId_ShowsNotFound()
    {
        SignIn(StubServer.Admin);

        var edit = Render<ModeratedEdit>(p => p.Add(e => e.Id, "no-such-copy"));

        edit.WaitForAssertion(() => Assert.Contains(GeneralLocalization.IdNotFoundError, edit.Markup), Wait);
    }

    [Fact]
    public async Task SoundEdit_SendToModeration_PutsACopyInTheQueueWithItsType()
    {
        var sound = Bells();
        await Seed(sound);
        SignIn(StubServer.Admin);
        var edit = Render<SoundEdit>(p => p.Add(e => e.SoundId, sound.Id));
        await Type(edit, "input.inputTitleName", "Harbour bells at dusk");

        // The unsaved edit goes into the copy and does not hold the page.
        await Press(edit, GeneralLocalization.SendToModeration);

        Eventually(() => Assert.Contains("moderatededit/", CurrentUri));
        var copy = await Stored(CurrentUri.Split('/').Last());
        // A newly sent copy starts as a Draft.
        Assert.Equal(Status.Draft, copy.Status);
        Assert.Equal("Harbour bells at dusk", Assert.IsType<Sound>(copy.Entity).NameLoc[Language.en]);
    }
}
