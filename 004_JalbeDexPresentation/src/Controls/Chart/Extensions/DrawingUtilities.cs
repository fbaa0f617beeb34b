using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

/// <summary>
/// Provides utility methods for various drawing operations.
/// </summary>
public static class DrawingUtilities
{
    /// <summary>
    /// Draws a line connecting the specified list of points.
    /// </summary>
    /// <param name="rp">The render pack containing the rendering context.</param>
    /// <param name="paint">The paint used to draw the line.</param>
    /// <param name="points">The list of coordinates.</param>
    public static void DrawLines(this RenderPack rp, SKPaint paint, IEnumerable<SKPoint> points)
    {
        // Materialised once so the sequence is enumerated a single time; fewer than two points
        // draws nothing, and each pair of neighbours gets its own segment, so the path is open.
        var coordinates = points.ToArray();

        for (var i = 0; i < coordinates.Length - 1; i++)
        {
            rp.Canvas.DrawLine(coordinates[i], coordinates[i + 1], paint);
        }
    }

    /// <summary>
    /// Draws a marker at the specified point.
    /// </summary>
    /// <param name="rp">The render pack containing the rendering context.</param>
    /// <param name="mainPaint">The paint used to draw the shape of the marker.</param>
    /// <param name="strokePaint">The paint used to draw the border of the marker.</param>
    /// <param name="center">The center point of the marker.</param>
    /// <param name="radius">The radius of the marker.</param>
    public static void DrawMarker(this RenderPack rp, SKPaint mainPaint, SKPaint strokePaint, SKPoint center, float radius = 5f)
    {
        // Fill first, then the outline on top, so the border is never covered by the fill.
        rp.Canvas.DrawCircle(center, radius, mainPaint);
        rp.Canvas.DrawCircle(center, radius, strokePaint);
    }

    /// <summary>
    /// Calculates the center point between two points based on the width of the provided text.
    /// </summary>
    /// <param name="point1">The first point.</param>
    /// <param name="point2">The second point.</param>
    /// <param name="text">The text used to calculate the width.</param>
    /// <param name="paint">The paint used to measure the width of the text.</param>
    /// <returns>The calculated center point.</returns>
    public static SKPoint CalculateCenterPoint(SKPoint point1, SKPoint point2, string text, SKPaint paint)
    {
        var centerX = (point1.X + point2.X) / 2;
        var centerY = (point1.Y + point2.Y) / 2;
        var textWidth = PixelExtensions.MeasureText(paint, text);

        // Only X is shifted, by half the measured width, so text drawn from this point sits
        // centred horizontally on the midpoint; Y stays the midpoint. For points (0,0) and
        // (100,40) and a 20 px wide text the result is (40,20).
        return new SKPoint(centerX - textWidth / 2, centerY);
    }

    /// <summary>
    /// Draws a rectangle with text on it.
    /// </summary>
    /// <param name="renderPack">The render pack containing the rendering context.</param>
    /// <param name="startPoint">Starting point.</param>
    /// <param name="endPoint">Ending point.</param>
    /// <param name="textPaint">Text paint.</param>
    /// <param name="backgroundPaint">Background paint.</param>
    /// <param name="borderColor">Border color.</param>
    /// <param name="text">Text to draw.</param>
    /// <param name="radius">Border radius.</param>
    /// <param name="horizontalTextAlignment">Horizontal text alignment.</param>
    /// <param name="textPadding">Text padding.</param>
    /// <param name="width">Optional width for the rectangle. If 0, it will be calculated based on the text width and padding.</param>
    /// <param name="height">Optional height for the rectangle. If 0, it will be calculated based on the text height and padding.</param>
    /// <param name="lineSpacing">Line spacing for text.</param>
    /// <param name="margin">Margin around the rectangle.</param>
    public static void DrawRectangleWithText(this RenderPack renderPack, SKPoint startPoint, SKPoint endPoint, SKPaint textPaint, SKPaint backgroundPaint, SKPaint borderColor, string text, float radius, SKTextAlign horizontalTextAlignment, PixelPadding? textPadding = null, float width = 0, float height = 0, float lineSpacing = 0, PixelPadding? margin = null)
    {
        textPadding ??= PixelPadding.Zero;
        margin ??= PixelPadding.Zero;

        // Each '\n' separated piece is measured and drawn as its own line; an empty string still
        // yields one line.
        var texts = text.Split('\n');
        var textSizes = new PixelSize[texts.Length];
        var longestTextWidth = 0f;
        var totalTextHeight = 0f;

        for (var i = 0; i < texts.Length; i++)
        {
            var currentString = texts[i];
            textSizes[i] = RendererUtilities.Measure(textPaint, currentString);
            totalTextHeight += textSizes[i].Height;

            if (textSizes[i].Width > longestTextWidth)
            {
                longestTextWidth = textSizes[i].Width;
            }
        }

        // Zero means "fit to content"; any other value, even one too small for the text, is used
        // as given.
        if (height == 0)
        {
            height = totalTextHeight + textPadding.Value.Top + textPadding.Value.Bottom;
        }

        if (width == 0)
        {
            width = longestTextWidth + textPadding.Value.Left + textPadding.Value.Right;
        }

        // The box is centred on the midpoint of the two points. Margins are added, not subtracted,
        // so both left and right (and top and bottom) push the box the same way; with Left 4 and
        // Right 6 the box moves 10 px right.
        var pos = new SKPoint(startPoint.X + (endPoint.X - startPoint.X) / 2 - width / 2, startPoint.Y + (endPoint.Y - startPoint.Y) / 2 - height / 2);
        pos.Y += margin.Value.Top + margin.Value.Bottom;
        pos.X += margin.Value.Left + margin.Value.Right;

        // This mutates the caller's paint, so the 2 px width stays on it after the call.
        borderColor.StrokeWidth = 2;
        // The border is drawn before the background, so only the part of its stroke outside the
        // fill stays visible.
        renderPack.Canvas.DrawRoundRect(pos.X, pos.Y, width, height, radius, radius, borderColor);
        renderPack.Canvas.DrawRoundRect(pos.X, pos.Y, width, height, radius, radius, backgroundPaint);

        var textsHeight = GetLinesHeight(ref textSizes, textSizes.Length, lineSpacing);
        // Half the unused height goes above the text block, centring it vertically; lineSpacing is
        // counted here but not in the automatic height.
        var remainingHeight = (height - textsHeight) / 2;
        for (var i = 0; i < texts.Length; i++)
        {
            var currentString = texts[i];
            // Y uses the height of lines up to and including this one, because DrawText places the
            // baseline, not the top.
            var positionToDraw = horizontalTextAlignment switch
            {
                SKTextAlign.Left => new SKPoint(pos.X + textPadding.Value.Left, pos.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                SKTextAlign.Center => new SKPoint(pos.X + (width - textSizes[i].Width) / 2, pos.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                SKTextAlign.Right => new SKPoint(pos.X + width - textSizes[i].Width - textPadding.Value.Right, pos.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                _ => throw new ArgumentOutOfRangeException(nameof(horizontalTextAlignment), horizontalTextAlignment, null)
            };

            renderPack.Canvas.DrawText(currentString, positionToDraw, textPaint);
        }
    }

    /// <summary>
    /// Same layout as the overload above, but the box's top-left corner is the given point rather
    /// than a centre, and no border is drawn.
    /// </summary>
    public static void DrawRectangleWithText(this RenderPack renderPack, SKPoint point, SKPaint textPaint, SKPaint backgroundPaint, string text, float radius, SKTextAlign horizontalTextAlignment, PixelPadding? textPadding = null, float width = 0, float height = 0, float lineSpacing = 0, PixelPadding? margin = null)
    {
        textPadding ??= PixelPadding.Zero;
        margin ??= PixelPadding.Zero;

        var texts = text.Split('\n');
        var textSizes = new PixelSize[texts.Length];
        var longestTextWidth = 0f;

        var totalTextHeight = 0f;
        for (var i = 0; i < texts.Length; i++)
        {
            var currentString = texts[i];
            textSizes[i] = RendererUtilities.Measure(textPaint, currentString);
            totalTextHeight += textSizes[i].Height;

            if (textSizes[i].Width > longestTextWidth)
            {
                longestTextWidth = textSizes[i].Width;
            }
        }

        if (height == 0)
        {
            height = totalTextHeight + textPadding.Value.Top + textPadding.Value.Bottom;
        }

        if (width == 0)
        {
            width = longestTextWidth + textPadding.Value.Left + textPadding.Value.Right;
        }

        // point is a copy, so moving it here does not affect the caller.
        point.X += margin.Value.Left + margin.Value.Right;
        point.Y += margin.Value.Top + margin.Value.Bottom;

        renderPack.Canvas.DrawRoundRect(point.X, point.Y, width, height, radius, radius, backgroundPaint);

        var textsHeight = GetLinesHeight(ref textSizes, textSizes.Length, lineSpacing);
        var remainingHeight = (height - textsHeight) / 2;
        for (var i = 0; i < texts.Length; i++)
        {
            var currentString = texts[i];
            var positionToDraw = horizontalTextAlignment switch
            {
                SKTextAlign.Left => new SKPoint(point.X + textPadding.Value.Left, point.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                SKTextAlign.Center => new SKPoint(point.X + (width - textSizes[i].Width) / 2, point.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                SKTextAlign.Right => new SKPoint(point.X + width - textSizes[i].Width - textPadding.Value.Right, point.Y + GetLinesHeight(ref textSizes, i + 1, lineSpacing) + remainingHeight),
                _ => throw new ArgumentOutOfRangeException(nameof(horizontalTextAlignment), horizontalTextAlignment, null)
            };

            renderPack.Canvas.DrawText(currentString, positionToDraw, textPaint);
        }
    }

    /// <summary>
    /// Renders a statistics-style table as a filled (optionally rounded) rectangle of cells.
    /// </summary>
    /// <param name="renderPack">The render pack containing the rendering context.</param>
    /// <param name="point">Top-left origin in pixels.</param>
    /// <param name="textPaint">Default text paint for labels and values.</param>
    /// <param name="backgroundPaint">Default background paint for the table and its cells.</param>
    /// <param name="texts">Rows of text; each inner array is a row.</param>
    /// <param name="horizontalTextAlignment">Left / center / right alignment within each cell.</param>
    /// <param name="specialBackgroundPaint">Special background paint (currently not used).</param>
    /// <param name="textPadding">Inner padding for each cell.</param>
    /// <param name="cellHeight">Fixed row height; if 0, derived from text and padding.</param>
    /// <param name="margin">Outer margin around the table.</param>
    /// <param name="tableBorderPaint">Optional stroke around the whole table; when null, no outer border is drawn.</param>
    /// <param name="customCellPaints">Optional per-cell (background, text) pairs in row-major order; overrides the default paints.</param>
    /// <param name="cellBorderPaint">Cell border paint (currently not used).</param>
    /// <param name="columnWidths">Optional width per column within the table (must match <c>texts[0].Length</c>); otherwise columns share equal width based on the widest text cell.</param>
    /// <param name="cornerRadius">Rounded corner radius for the clipped background (0 = sharp corners).</param>
    /// <param name="valueColumnSidePadding">Extra inset in pixels for horizontally centered text (in addition to <paramref name="textPadding" /> Left/Right). Applied to the second column (values) when there are exactly two columns; 0 disables. Negative values are treated as 0.</param>
    public static void DrawTableWithText(
        RenderPack renderPack,
        SKPoint point,
        SKPaint textPaint,
        SKPaint backgroundPaint,
        string[][] texts,
        SKTextAlign horizontalTextAlignment,
        SKPaint specialBackgroundPaint,
        PixelPadding? textPadding = null,
        float cellHeight = 0,
        PixelPadding? margin = null,
        SKPaint? tableBorderPaint = null,
        List<(SKPaint? CellBackgroundPaint, SKPaint? TextPaint)>? customCellPaints = null,
        SKPaint? cellBorderPaint = null,
        float[]? columnWidths = null,
        float cornerRadius = 0,
        float valueColumnSidePadding = 0)
    {
        textPadding ??= PixelPadding.Zero;
        margin ??= PixelPadding.Zero;

        // texts must hold at least one row; the first row's length sets the column count for every
        // row, so a shorter later row throws when indexed.
        var rowCount = texts.Length;
        var columnCount = texts[0].Length;

        var maxTextWidth = 0f;
        var maxTextHeight = 0f;

        // Determine maximum text size for width and height calculations
        foreach (var row in texts)
        {
            foreach (var cell in row)
            {
                var size = RendererUtilities.Measure(textPaint, cell);
                if (size.Width > maxTextWidth)
                {
                    maxTextWidth = size.Width;
                }

                if (size.Height > maxTextHeight)
                {
                    maxTextHeight = size.Height;
                }
            }
        }

        // All cells share one width and height taken from the largest text anywhere in the table,
        // measured with the default paint even where a custom text paint is given.
        var cellWidth = maxTextWidth + textPadding.Value.Left + textPadding.Value.Right;
        if (cellHeight <= 0)
        {
            cellHeight = maxTextHeight + textPadding.Value.Top + textPadding.Value.Bottom;
        }

        // Custom widths are used only when their count equals the column count; otherwise they are
        // ignored silently and equal widths are used.
        var widths = columnWidths is not null && columnWidths.Length == columnCount
            ? columnWidths
            : Enumerable.Repeat(cellWidth, columnCount).ToArray();
        var tableWidth = widths.Sum();
        var tableHeight = cellHeight * rowCount;

        // Only Left and Top margins move the table; Right and Bottom have no effect.
        point.X += margin.Value.Left;
        point.Y += margin.Value.Top;

        var outerRect = new SKRect(point.X, point.Y, point.X + tableWidth, point.Y + tableHeight);
        var drawCornerRadius = cornerRadius > 0 ? cornerRadius : 0;

        if (drawCornerRadius > 0)
        {
            // The canvas state is saved only when clipping will happen, and restored under the
            // same condition below, so Save and Restore stay paired.
            renderPack.Canvas.Save();
        }

        // Background: solid round rectangle (no drop shadow)
        if (drawCornerRadius > 0)
        {
            renderPack.Canvas.DrawRoundRect(outerRect, drawCornerRadius, drawCornerRadius, backgroundPaint);
        }
        else
        {
            renderPack.Canvas.DrawRect(point.X, point.Y, tableWidth, tableHeight, backgroundPaint);
        }

        if (drawCornerRadius > 0)
        {
            using var clipPath = new SKPath();
            clipPath.AddRoundRect(outerRect, drawCornerRadius, drawCornerRadius);
            // Each cell is a plain rectangle, so clipping to the rounded outline keeps cell fills
            // from covering the rounded corners.
            renderPack.Canvas.ClipPath(clipPath, SKClipOperation.Intersect, true);
        }

        // Rows and columns
        var cellIndex = 0;
        for (var r = 0; r < rowCount; r++)
        {
            var offsetX = 0f;
            for (var c = 0; c < columnCount; c++)
            {
                var cellW = widths[c];
                var cellX = point.X + offsetX;
                var cellY = point.Y + r * cellHeight;

                var bgPaint = backgroundPaint;
                var txtPaint = textPaint;

                // Custom paints are matched by row-major index (row * columnCount + column); a
                // short list leaves the remaining cells on the defaults, and a null entry keeps
                // that default.
                if (customCellPaints is not null && cellIndex < customCellPaints.Count)
                {
                    var (customBackground, customText) = customCellPaints[cellIndex];
                    if (customBackground is not null)
                    {
                        bgPaint = customBackground;
                    }

                    if (customText is not null)
                    {
                        txtPaint = customText;
                    }
                }

                renderPack.Canvas.DrawRect(cellX, cellY, cellW, cellHeight, bgPaint);

                var label = texts[r][c];
                var measured = RendererUtilities.Measure(txtPaint, label);

                // The extra inset applies only to the value column of a two-column table; a
                // negative setting fails the > 0 check and gives no inset.
                var valueInset = columnCount == 2 && c == 1 && valueColumnSidePadding > 0f
                    ? valueColumnSidePadding
                    : 0f;
                var leftTextInset = textPadding.Value.Left + valueInset;
                var rightTextInset = textPadding.Value.Right + valueInset;

                var textX = cellX;
                // Vertically centres the baseline: with a 20 px row and 10 px text, the baseline
                // sits 15 px from the cell top.
                float textY = cellY + (cellHeight + measured.Height) / 2,
                    centerInset = 2f * valueInset;
                switch (horizontalTextAlignment)
                {
                case SKTextAlign.Left:
                    textX += leftTextInset;
                    break;
                case SKTextAlign.Center:
                    // Centering inside the cell narrowed by the inset on both sides: a 100 px
                    // cell, 10 px inset and 30 px text gives 10 + (100 - 20 - 30) / 2 = 35.
                    textX += valueInset + (cellW - centerInset - measured.Width) / 2f;
                    break;
                case SKTextAlign.Right:
                    textX += cellW - measured.Width - rightTextInset;
                    break;
                }

                renderPack.Canvas.DrawText(label, new SKPoint(textX, textY), txtPaint);
                cellIndex++;

                offsetX += cellW;
            }
        }

        // The clip is removed before the border so the outer stroke is not cut in half by it.
        if (drawCornerRadius > 0)
        {
            renderPack.Canvas.Restore();
        }

        // Outer border around the whole table
        if (tableBorderPaint is not null)
        {
            if (drawCornerRadius > 0)
            {
                renderPack.Canvas.DrawRoundRect(outerRect, drawCornerRadius, drawCornerRadius, tableBorderPaint);
            }
            else
            {
                renderPack.Canvas.DrawRect(point.X, point.Y, tableWidth, tableHeight, tableBorderPaint);
            }
        }

    }

    /// <summary>
    /// Sums the heights of the first length lines plus one lineSpacing between each pair: three 10
    /// px lines with spacing 2 give 34.
    /// </summary>
    private static float GetLinesHeight(ref PixelSize[] textSizes, int length, float lineSpacing)
    {
        var textsHeight = 0f;

        for (var j = 0; j < length; j++)
        {
            textsHeight += textSizes[j].Height;
            if (j == 0)
            {
                continue;
            }

            textsHeight += lineSpacing;
        }

        return textsHeight;
    }
}
