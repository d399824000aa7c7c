// Stands in for the backend host that can't be had: one server for the app's API (ApiEndpoints, FileEndpoints,
// AnalyticsEndpoints), the sign-in service (SignIn/) and the built Blazor client, at https://localhost:5001.
// Start: dotnet run --project stubs/SolbeVan.Stubs
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.FileProviders;
using SolbeVan.Stubs;

var builder = WebApplication.CreateBuilder(args);

// The client's files from its build output (static web assets) also outside the Development environment.
builder.WebHost.UseStaticWebAssets();

var authority = builder.Configuration["SignIn:Authority"] ?? "https://localhost:5001/signin";
var dataFolder = builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "data");
var filesFolder = Path.Combine(dataFolder, "files");
Directory.CreateDirectory(filesFolder);

var tokens = new TokenIssuer(authority + "/v2.0/");
builder.Services.AddSingleton(tokens);
builder.Services.AddSingleton<EntityStore>();
builder.Services.AddCors(cors => cors.AddPolicy(SignInEndpoints.CorsPolicy,
    policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        // Claim types stay as in the token ("oid", "name", "emails", ...).
        options.MapInboundClaims = false;
        options.TokenValidationParameters = tokens.ValidationParameters;
    });
builder.Services.AddAuthorization();

// HTTPS with a certificate made now, and http for tools. In-process tests (WebApplicationFactory) replace Kestrel,
// so this does not run there.
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(5000);
    kestrel.ListenLocalhost(5001, listen => listen.UseHttps(DevCertificate.Create()));
});

var app = builder.Build();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(filesFolder),
    RequestPath = "/files"
});
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();

app.MapSignIn(tokens);
app.MapApi();
app.MapFiles(filesFolder);
app.MapAnalytics(Path.Combine(AppContext.BaseDirectory, "visits.csv"));
app.MapBilling();
app.MapMapServices(Path.Combine(AppContext.BaseDirectory, "places.csv"));
app.MapFallbackToFile("index.html");

app.Run();

/// <summary>
/// Public for the in-process tests (WebApplicationFactory&lt;Program&gt;).
/// </summary>
public partial class Program;
