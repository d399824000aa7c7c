using System.Net.Http.Headers;
using System.Security.Claims;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Models;
using SolbeVan.Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SolbeVan.Tests;

/// <summary>
/// The stand-in server in-process, with its uploads in a folder of its own, and the clients that
/// talk to it as a signed-in user does.
/// </summary>
public sealed class StubServer : WebApplicationFactory<Program>
{
    public static readonly SignInUser Admin = new("Ada Admin", "ada@example.org", "Admin");

    private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "solbevan-tests-" + Guid.NewGuid());

    static StubServer()
    {
        // Many servers start one after another in a run: no configuration file watchers, which
        // would use up the machine's inotify instances.
        Environment.SetEnvironmentVariable("DOTNET_hostBuilder__reloadConfigOnChange", "false");
        Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", "true");
    }

    public StubServer()
    {
        // CacheStatus is static: every server starts with every type stale.
        ResetCache();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("DataFolder", _dataFolder);
    }

    public HttpClient HttpFor(SignInUser user)
    {
        var http = CreateClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
            Services.GetRequiredService<TokenIssuer>().AccessToken(user));
        return http;
    }

    /// <summary>
    /// The claims the sign-in stand-in puts in the user's token, as the client reads them.
    /// </summary>
    public static Claim[] ClaimsOf(SignInUser user) =>
    [
        new("oid", user.Oid), new("name", user.DisplayName), new("emails", user.Email),
        new("extension_AuthorizationCode", user.Role), new("extension_Team", user.Team)
    ];

    public DataBaseHandler HandlerFor(SignInUser user) =>
        new(new SignedIn(user), HttpFor(user), null!);

    public static void ResetCache()
    {
        foreach (var type in typeof(ICosmosEntity).Assembly.GetTypes()
                     .Where(t => t.IsClass && typeof(ICosmosEntity).IsAssignableFrom(t)))
        {
            typeof(CacheStatus).GetMethod(nameof(CacheStatus.Set))!.MakeGenericMethod(type).Invoke(null, [false]);
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(_dataFolder)) Directory.Delete(_dataFolder, true);
    }

    private sealed class SignedIn(SignInUser user) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() =>
            Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(ClaimsOf(user), "test"))));
    }
}

/// <summary>
/// A file picked in the browser, as InputFile hands it on.
/// </summary>
public sealed class PickedFile(string name, string contentType, byte[] bytes) : IBrowserFile
{
    public string Name => name;
    public DateTimeOffset LastModified => DateTimeOffset.UtcNow;
    public long Size => bytes.Length;
    public string ContentType => contentType;

    public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) =>
        bytes.Length > maxAllowedSize
            ? throw new IOException($"Supplied file with size {bytes.Length} bytes exceeds the maximum of {maxAllowedSize} bytes.")
            : new MemoryStream(bytes);
}
