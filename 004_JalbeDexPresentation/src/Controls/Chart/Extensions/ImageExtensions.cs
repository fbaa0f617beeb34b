/*
 * Draws text onto an existing bitmap with GDI+. The text is first measured on a screen graphics
 * context with antialiased, typographic settings. It is then drawn in Courier New inside a box
 * that starts 30 pixels from the top-left corner. The text is white unless a brush is passed.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class ImageExtensions
{
    private static SizeF MeasureString(string s, Font font)

    {
        SizeF result;
        using (var graphics = Graphics.FromHwnd(nint.Zero))
        {
            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            // Passing int.MaxValue as the layout width keeps the measurement on unwrapped lines.
            result = graphics.MeasureString(s, font, int.MaxValue, StringFormat.GenericTypographic);
        }

        return result;
    }

    public static void AddTextToBitmap(this Bitmap bitmap, string text, float fontSize = 10, Brush? fontColor = null)
    {
        var font = new Font("Courier New", fontSize);
        var size = MeasureString(text, font);


        // The box is 30 pixels wider than the measured text and exactly as tall, so DrawString has
        // extra room before it wraps a line.
        var area = new RectangleF(30, 30, size.Width + 30, size.Height);
        var imageGraphics = System.Drawing.Graphics.FromImage(bitmap);
        
        imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
        imageGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        imageGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        imageGraphics.DrawString(text, font, fontColor ?? Brushes.White, area);
        imageGraphics.Flush();
    }
}
