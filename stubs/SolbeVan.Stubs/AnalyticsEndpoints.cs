// Stands in for the analytics service behind api/GeoJsonData/getTopExperiences: counts the distinct users per scene
// name from the small visits file shipped beside this project (visits.csv).
using System.Text.Json.Nodes;

namespace SolbeVan.Stubs;

public static class AnalyticsEndpoints
{
    public static void MapAnalytics(this IEndpointRouteBuilder app, string visitsFile)
    {
        // Each line: userId,sceneName. Lines starting with # and the header line are skipped.
        var visits = File.ReadAllLines(visitsFile)
            .Where(line => !string.IsNullOrWhiteSpace(line) && !line.StartsWith('#'))
            .Skip(1)
            .Select(line => line.Split(','))
            .Select(parts => (UserId: parts[0].Trim(), SceneName: parts[1].Trim()))
            .ToList();

        // Body {"sceneList": [...]}; answers [{"sceneName": ..., "userCount": ...}] for each scene asked for.
        app.MapPost("api/GeoJsonData/getTopExperiences", (JsonNode request) =>
        {
            var scenes = request["sceneList"]?.AsArray().Select(s => s?.GetValue<string>() ?? "") ?? [];

            return Results.Ok(scenes.Select(scene => new
            {
                sceneName = scene,
                userCount = visits.Where(v => v.SceneName == scene).Select(v => v.UserId).Distinct().Count()
            }));
        }).RequireAuthorization();
    }
}
