using System.Reflection;
using AngleSharp.Dom;
using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Handlers;
using SolbeVan.Stubs;

namespace SolbeVan.Tests;

/// <summary>
/// A page as the program joins it: its own DataBaseHandler on the stand-in API in-process, the
/// signed-in user's claims and the policies their role gives, localization and loose JS interop.
/// </summary>
public abstract class PageTest : BunitContext
{
    protected readonly StubServer Server = new();

    protected PageTest()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.Setup<string>("blazorCulture.get").SetResult("en-GB");
        Services.AddLocalization();
        Services.AddScoped<ClipboardService>();
    }

    /// <summary>
    /// Signs the user in (or leaves everyone signed out for null) and returns the page's handler.
    /// </summary>
    protected DataBaseHandler SignIn(SignInUser? user)
    {
        var auth = AddAuthorization();
        if (user == null)
        {
            Services.AddSingleton(_ => new DataBaseHandler(Services.GetRequiredService<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>(), Server.CreateClient(), JSInterop.JSRuntime));
            TrackLoads();
            return null!;
        }

        auth.SetAuthorized(user.DisplayName);
        auth.SetClaims(StubServer.ClaimsOf(user));
        auth.SetPolicies(user.Role switch
        {
            "SuperUser" => ["Admin", "SuperUser"],
            "Admin" => ["Admin"],
            _ => []
        });
        Services.AddSingleton(sp => new DataBaseHandler(
            sp.GetRequiredService<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>(),
            Server.HttpFor(user), JSInterop.JSRuntime));
        TrackLoads();
        return Services.GetRequiredService<DataBaseHandler>();
    }

    /// <summary>
    /// Saves entities as another signed-in editor would, before the page opens.
    /// </summary>
    protected async Task Seed(params Culture_Models.Interfaces.ICosmosEntity[] entities)
    {
        var editor = Server.HandlerFor(StubServer.Admin);
        foreach (var entity in entities)
        {
            Xunit.Assert.True((await editor.SyncCosmosEntity(entity, true)).Result);
        }

        StubServer.ResetCache();
    }

    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The button that reads the text, once the page has loaded and shows it.
    /// </summary>
    protected IElement Button(IRenderedComponent<IComponent> page, string text)
    {
        WaitUntilLoaded();
        page.WaitForAssertion(() => Xunit.Assert.Contains(page.FindAll("button"), b => b.TextContent.Contains(text)), Wait);
        return page.FindAll("button").First(b => b.TextContent.Contains(text));
    }

    /// <summary>
    /// Once the page has loaded, clicks the enabled button that reads the text exactly.
    /// </summary>
    protected async Task Press(IRenderedComponent<IComponent> page, string text)
    {
        WaitUntilLoaded();
        page.WaitForAssertion(() => Xunit.Assert.Contains(page.FindAll("button"), IsEnabled), Wait);
        await page.FindAll("button").First(IsEnabled).ClickAsync(new());

        bool IsEnabled(IElement button) => button.TextContent.Trim() == text && !button.HasAttribute("disabled");
    }

    /// <summary>
    /// Once the page has loaded, types the value into the input and leaves it.
    /// </summary>
    protected async Task Type(IRenderedComponent<IComponent> page, string selector, string value)
    {
        WaitUntilLoaded();
        await page.WaitForElement(selector, Wait).ChangeAsync(new ChangeEventArgs { Value = value });
        await page.Find(selector).BlurAsync(new());
    }

    /// <summary>
    /// Deletes through the delete popup: the button that opens it, the name typed, then Remove.
    /// </summary>
    protected async Task Delete(IRenderedComponent<IComponent> page, string buttonText, string name)
    {
        await Press(page, buttonText);
        await Type(page, ".overlay input.lineInput", name);
        await Press(page, SolbeVan.Client.Localization.GeneralLocalization.Remove);
    }

    /// <summary>
    /// Picks the entry of the selection popup that reads the name, once the popup shows it. With a
    /// header, the popup is first opened from the + of the list card with that header.
    /// </summary>
    protected async Task Pick(IRenderedComponent<IComponent> page, string name, string? header = null)
    {
        WaitUntilLoaded();
        if (header != null)
        {
            await CardOf(page, header).QuerySelector(".ti-plus")!.ClickAsync(new());
        }

        page.WaitForAssertion(() => Xunit.Assert.Contains(page.FindAll(".overlay .cardListItem"), i => i.TextContent.Trim() == name), Wait);
        await page.FindAll(".overlay .cardListItem").First(i => i.TextContent.Trim() == name).ClickAsync(new());
    }

    /// <summary>
    /// Removes the entries that read the names from the list card with the header, then picks them
    /// again from its +.
    /// </summary>
    protected async Task RemoveAndPickAgain(IRenderedComponent<IComponent> page, string header, params string[] names)
    {
        WaitUntilLoaded();
        foreach (var name in names)
        {
            await CardOf(page, header).QuerySelectorAll(".cardListRow").First(r => r.TextContent.Contains(name)).QuerySelector(".ti-trash-x")!.ClickAsync(new());
        }

        foreach (var name in names)
        {
            await Pick(page, name, header);
        }
    }

    /// <summary>
    /// The list card whose header reads the text.
    /// </summary>
    protected static IElement CardOf(IRenderedComponent<IComponent> page, string header) =>
        page.FindAll(".cardListBase").First(c => c.QuerySelector("h3, h1")?.TextContent == header);

    /// <summary>
    /// The entries of the list card whose header reads the text.
    /// </summary>
    protected static IEnumerable<string> Items(IRenderedComponent<IComponent> page, string header) =>
        CardOf(page, header).QuerySelectorAll(".cardListItem").Select(i => i.TextContent.Trim());

    /// <summary>
    /// Clicks the button in the area that reads the text exactly.
    /// </summary>
    protected static Task ClickIn(IElement area, string text) =>
        area.QuerySelectorAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new());

    /// <summary>
    /// The titles of a list page's cards.
    /// </summary>
    protected static List<string> Names(IRenderedComponent<IComponent> page, string selector = ".anchorTitle") =>
        page.FindAll(selector).Select(e => e.TextContent.Trim()).ToList();

    /// <summary>
    /// For what changes without a render, such as a navigation: checks until it holds or ten
    /// seconds have passed.
    /// </summary>
    protected static void Eventually(Action assertion)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            try
            {
                assertion();
                return;
            }
            catch (Exception) when (DateTime.UtcNow < until)
            {
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Has the renderer keep the tasks of the components' loads (their initialization and parameter
    /// tasks), as it does while prerendering. It keeps them only while its list of pending tasks
    /// exists, and drops that list once it has waited for them; the list is not public, so it is set
    /// by reflection.
    /// </summary>
    private void TrackLoads() =>
        typeof(Renderer).GetField("_pendingTasks", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(Renderer, new List<Task>());

    /// <summary>
    /// Waits until the pages have finished rendering what they load: every load the renderer keeps
    /// has completed, and so has every load that those started (the renderer's quiescence, which
    /// prerendering waits for). Then it keeps the loads that come next. A test calls it before it
    /// acts on a page.
    /// </summary>
    protected void WaitUntilLoaded()
    {
        var quiescence = typeof(Renderer).GetMethod("WaitForQuiescence", BindingFlags.Instance | BindingFlags.NonPublic)!;
        Xunit.Assert.True(Renderer.Dispatcher.InvokeAsync(() => ((Task)quiescence.Invoke(Renderer, null)!)
                .ContinueWith(_ => TrackLoads(), TaskContinuationOptions.ExecuteSynchronously)).Wait(Wait),
            "The page is still loading after ten seconds.");
    }

    protected string CurrentUri => Services.GetRequiredService<NavigationManager>().Uri;

    protected override ValueTask DisposeAsyncCore()
    {
        Server.Dispose();
        return base.DisposeAsyncCore();
    }
}
