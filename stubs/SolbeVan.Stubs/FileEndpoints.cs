// Stands in for the image and audio storage (blob storage behind api/file/...): keeps each uploaded file on disk under
// the data folder and answers its URL as plain text; Program serves the folder back at /files.
namespace SolbeVan.Stubs;

public static class FileEndpoints
{
    public static void MapFiles(this IEndpointRouteBuilder app, string filesFolder)
    {
        var files = app.MapGroup("api/file").RequireAuthorization();

        files.MapPut("uploadImage/{id}/{type}", async (string id, string type, HttpRequest request) =>
            await ImageCheck.Refusal(request) ?? await Keep(request, filesFolder, id, type));

        files.MapPut("uploadAudio/{id}/{language}", (string id, string language, HttpRequest request) =>
            Keep(request, filesFolder, id, language));
    }

    /// <summary>
    /// Saves the form's "files" part as files/{id}/{kind}-{random}{extension} (a new name each time, so a browser
    /// never shows a cached older upload) and answers the URL it is served at.
    /// </summary>
    private static async Task<IResult> Keep(HttpRequest request, string filesFolder, string id, string kind)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files["files"];
        if (file == null)
        {
            return Results.BadRequest("No file in the \"files\" part.");
        }

        var name = $"{kind}-{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}";
        var folder = Path.Combine(filesFolder, id);
        Directory.CreateDirectory(folder);
        await using (var stream = File.Create(Path.Combine(folder, name)))
        {
            await file.CopyToAsync(stream);
        }

        return Results.Text($"{request.Scheme}://{request.Host}{request.PathBase}/files/{id}/{name}");
    }
}
