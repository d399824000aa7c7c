using Bunit;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components;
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

    /// <summary>
    /// The button that reads the text, once the page shows it.
    /// </summary>
    protected static AngleSharp.Dom.IElement Button(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> page, string text)
    {
        page.WaitForAssertion(() => Xunit.Assert.Contains(page.FindAll("button"), b => b.TextContent.Contains(text)), TimeSpan.FromSeconds(10));
        return page.FindAll("button").First(b => b.TextContent.Contains(text));
    }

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

    protected string CurrentUri => Services.GetRequiredService<NavigationManager>().Uri;

    protected override ValueTask DisposeAsyncCore()
    {
        Server.Dispose();
        return base.DisposeAsyncCore();
    }
}
