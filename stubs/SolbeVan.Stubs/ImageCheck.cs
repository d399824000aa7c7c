// Stands in for the image storage's check of an uploaded image (api/file/uploadImage): an image whose compressed size
// is 300 kB or more is refused with 400 and the measurements the client shows (its ImageError). The stand-in does not
// compress, so the compressed size is the file's own size; it asks for no least width or height.
namespace SolbeVan.Stubs;

public static class ImageCheck
{
    private const int MaxKb = 300;

    /// <summary>
    /// The refusal for the form's "files" part, or null when the image is accepted.
    /// </summary>
    public static async Task<IResult?> Refusal(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files["files"];
        if (file == null || file.Length < MaxKb * 1024)
        {
            return null;
        }

        using var memory = new MemoryStream();
        await file.CopyToAsync(memory);
        var (width, height) = Dimensions(memory.ToArray());
        var kb = (int)(file.Length / 1024);

        return Results.BadRequest(new
        {
            width, height, size = kb, compressSize = kb, reqWidth = 0, reqHeight = 0
        });
    }

    /// <summary>
    /// Width and height from a PNG's header or a JPEG's frame marker; 0, 0 for anything else.
    /// </summary>
    private static (int Width, int Height) Dimensions(byte[] bytes)
    {
        if (bytes.Length > 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G')
        {
            return (Int(bytes, 16, 4), Int(bytes, 20, 4));
        }

        for (var i = 2; bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8 && i + 8 < bytes.Length;)
        {
            var marker = bytes[i + 1];
            if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
            {
                return (Int(bytes, i + 7, 2), Int(bytes, i + 5, 2));
            }

            i += 2 + Int(bytes, i + 2, 2);
        }

        return (0, 0);
    }

    private static int Int(byte[] bytes, int start, int length)
    {
        var value = 0;
        for (var i = start; i < start + length; i++)
        {
            value = (value << 8) | bytes[i];
        }

        return value;
    }
}
