/*
 * Draws a rounded label box centred on a pixel point, with its text centred inside.
 */
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.OrderBook.Utilities;

public static class OrderBookRendererUtilitites
{
	private const float TextHorizontalPadding = 6;

	public static void RenderRuler(SKCanvas canvas, float pixelY, float pixelX,
		float rowHeightPixel, float minWidth, string text, SKPaint? textPaint,
		SKPaint? boldTextPaint, bool isBoldFont,
		SKPaint fillPaint, SKPaint strokePaint)
	{
		// The width is measured with the paint that will draw the text. The matching paint must be
		// non-null.
		var textSize = RendererUtilities.Measure(isBoldFont ? boldTextPaint : textPaint,
			text.ToString(CultureInfo.InvariantCulture)).Width;
		// The box is at least minWidth wide, plus 6 px padding. For example, text 40 with min 50
		// gives 56, spanning pixelX ± 28.
		var horizontalTextTolerance = Math.Max(textSize, minWidth) + TextHorizontalPadding;
		RendererUtilities.RenderRoundRow(canvas, fillPaint,
			pixelX - horizontalTextTolerance / 2, pixelX + horizontalTextTolerance / 2,
			rowHeightPixel + TextHorizontalPadding, pixelY, 0, 0);
		// The stroke is drawn after the fill so the border sits on top.
		RendererUtilities.RenderRoundRow(canvas, strokePaint,
			pixelX - horizontalTextTolerance / 2, pixelX + horizontalTextTolerance / 2,
			rowHeightPixel + TextHorizontalPadding, pixelY, 0, 0);
		if (isBoldFont)
		{
			// Starting the text at pixelX minus half its width centres it in the box.
			RendererUtilities.RenderOrderBookBoldText(canvas, boldTextPaint!, pixelX - textSize / 2,
				pixelY, text, Alignment.MiddleLeft);
		}
		else
		{
			RendererUtilities.RenderOrderBookText(canvas, textPaint!,
				pixelX - textSize / 2, pixelY, text, Alignment.MiddleLeft);
		}
	}
}
