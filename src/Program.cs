/*
 * Starts the Blazor WebAssembly client: it mounts App and the head outlet, registers the named API
 * client, the page services and localisation, defines the two role policies and sets up MSAL
 * sign-in from configuration. Every registration has to be made before builder.Build(); RunAsync
 * then hands control to the app.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using SolbeVan.Client;
using SolbeVan.Client.Handlers;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Every API call goes to the host that serves the client and carries the signed-in user's
// access token.
builder.Services.AddHttpClient("SolbeVan.ServerAPI", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
    .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>();
// Components that inject a plain HttpClient receive the named client, so their calls carry the
// token too.
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("SolbeVan.ServerAPI"));

builder.Services.AddScoped<DataBaseHandler>();
builder.Services.AddScoped<ClipboardService>();
builder.Services.AddLocalization();

// The role is the claim that DataBaseHandler.FromClaims reads as UserClaims.Role.
builder.Services.AddAuthorizationCore(options =>
{
    // Admin accepts either claim value, so a SuperUser passes both this policy and the next one.
    options.AddPolicy("Admin", policy => policy.RequireClaim("extension_AuthorizationCode", "Admin", "SuperUser"));
    options.AddPolicy("SuperUser", policy => policy.RequireClaim("extension_AuthorizationCode", "SuperUser"));
});

builder.Services.AddMsalAuthentication(options =>
{
    builder.Configuration.Bind("AzureAdB2C", options.ProviderOptions.Authentication);
    builder.Configuration.Bind("Scopes", options.ProviderOptions.DefaultAccessTokenScopes);
    // Sign-in navigates the whole page away and back instead of opening a popup.
    options.ProviderOptions.LoginMode = "redirect";
});

await builder.Build().RunAsync();
