namespace Culture_Models.Models;

/// <summary>
/// Why the server refused an uploaded image: the image's own measurements next to the required
/// ones. Sizes are in kB.
/// </summary>
public class ImageError
{
    public int Width { get; set; }

    public int Height { get; set; }

    public int Size { get; set; }

    public int CompressSize { get; set; }

    public int ReqWidth { get; set; }

    public int ReqHeight { get; set; }
}
