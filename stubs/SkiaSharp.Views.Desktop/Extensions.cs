// Stand-in for SkiaSharp.Views.Desktop (package not served): only SKImage.ToBitmap(), which goes
// through an encoded PNG image.
using System.Drawing;
using System.IO;

namespace SkiaSharp.Views.Desktop;

public static class Extensions
{
    public static Bitmap ToBitmap(this SKImage image)
    {
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var stream = new MemoryStream(data.ToArray());
        // Bitmap keeps reading its stream, so it is copied into a bitmap that owns its pixels.
        using var decoded = new Bitmap(stream);
        return new Bitmap(decoded);
    }
}
