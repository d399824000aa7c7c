// Stands in for the app's backend API (the paths DataBaseHandler and the pages call under /api): stores what the
// client sends, as sent, and answers from it. The caller is read from the bearer token (see SignIn/).
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Json.Nodes;

namespace SolbeVan.Stubs;

public static class ApiEndpoints
{
    public static void MapApi(this IEndpointRouteBuilder app)
    {
        var api = app.MapGroup("api").RequireAuthorization();

        // Walking tours carry no creator in their JSON; the stand-in remembers who added each one.
        var tourOwners = new ConcurrentDictionary<string, string>();

        api.MapPost("{type}/add", (string type, JsonNode entity, ClaimsPrincipal user, EntityStore store) =>
        {
            if (IdOf(entity) is not { } id)
            {
                return Results.BadRequest("The entity has no id.");
            }

            DeepLinks.Fill(type, id, entity);
            store.Save(type, id, entity);
            if (type.Equals("WalkingTour", StringComparison.OrdinalIgnoreCase))
            {
                tourOwners[id] = EmailOf(user);
            }

            return Results.Ok();
        });

        // Also matches the walking tour's "api/WalkingTour/update/" (routing ignores the trailing slash).
        api.MapPut("{type}/update", (string type, JsonNode entity, EntityStore store) =>
        {
            if (IdOf(entity) is not { } id)
            {
                return Results.BadRequest("The entity has no id.");
            }

            DeepLinks.Fill(type, id, entity);
            store.Save(type, id, entity);

            return Results.Ok();
        });

        api.MapGet("{type}/all", (string type, EntityStore store) => JsonArrayResult(store.All(type)));

        // A missing item answers 200 with null: the client reads it with GetFromJsonAsync and takes null as "no
        // server copy" (a 404 would throw there).
        api.MapGet("{type}/{id}", (string type, string id, EntityStore store) => JsonResult(store.Get(type, id)));

        api.MapDelete("{type}/{id}", (string type, string id, EntityStore store) =>
        {
            // Activity content is stored with the rest of the additional content.
            var storeType = type.Equals("ActivityType", StringComparison.OrdinalIgnoreCase) ? "AdditionalContent" : type;

            return store.Delete(storeType, id) ? Results.Ok() : Results.NotFound();
        });

        api.MapGet("UserClaims/get", (ClaimsPrincipal user, EntityStore store) =>
        {
            var id = user.FindFirst("oid")?.Value ?? "";
            var record = store.Get("UserClaims", id);
            if (record == null)
            {
                record = FromClaims(user);
                store.Save("UserClaims", id, record.DeepClone());
            }

            return JsonResult(record);
        });

        api.MapGet("TeamData/get/{id}", (string id, EntityStore store) => JsonResult(store.Get("TeamData", id)));

        api.MapGet("UserData/get", (ClaimsPrincipal user, EntityStore store) =>
        {
            var id = user.FindFirst("oid")?.Value ?? "";

            return JsonArrayResult(store.All("UserData").Where(d => d["userId"]?.GetValue<string>() == id));
        });

        api.MapGet("WalkingTour/all/{email}", (string email, EntityStore store) =>
            JsonArrayResult(store.All("WalkingTour")
                .Where(t => IdOf(t) is { } id
                    && tourOwners.TryGetValue(id, out var owner)
                    && owner.Equals(email, StringComparison.OrdinalIgnoreCase))));

        // Stands in for the deep-link service: a link into the app for one gathering event.
        api.MapGet("Gathering/eventDeepLink/{id}", (string id) =>
            Results.Text("https://www.culture-tours.example/events/" + id));
    }

    /// <summary>
    /// The user record the client would build from the same claims (DataBaseHandler.FromClaims), in its JSON form.
    /// </summary>
    private static JsonObject FromClaims(ClaimsPrincipal user)
    {
        string Claim(string type, string fallback = "") => user.FindFirst(type)?.Value ?? fallback;

        return new JsonObject
        {
            ["id"] = Claim("oid"),
            ["role"] = Claim("extension_AuthorizationCode"),
            ["companyName"] = Claim("extension_Company"),
            ["stripeId"] = Claim("extension_StripeId"),
            ["soundAccess"] = Claim("extension_SoundAccess", "False") == "True",
            ["experienceAccess"] = Claim("extension_ExperienceAccess", "False") == "True",
            ["outingAccess"] = Claim("extension_OutingAccess", "False") == "True",
            ["teamId"] = int.Parse(Claim("extension_TeamId", "0")),
            ["team"] = Claim("extension_Team"),
            ["displayName"] = Claim("name"),
            ["email"] = EmailOf(user)
        };
    }

    private static string EmailOf(ClaimsPrincipal user) =>
        (user.FindFirst("emails")?.Value ?? "").Trim('[').Trim(']').Trim('"');

    private static string? IdOf(JsonNode entity) => entity["id"]?.GetValue<string>();

    private static IResult JsonResult(JsonNode? entity) =>
        Results.Text(entity?.ToJsonString() ?? "null", "application/json");

    private static IResult JsonArrayResult(IEnumerable<JsonNode> entities) =>
        Results.Text(new JsonArray(entities.ToArray()).ToJsonString(), "application/json");
}
