/*
 * Draws the crosshair's value tags in the margins of the viewer chart: a Y tag in the strip right
 * of the data area and an X tag in the strip below it. Render does nothing. All drawing happens in
 * RenderLast, which ScottPlot calls after its ordinary render pass, so the tags sit on top of
 * other plottables. A tag is skipped when any crosshair visibility switch is off, its text is
 * blank, its strip is at most 1 px deep, or the crosshair coordinate maps outside the strip. Each
 * tag also draws its crosshair line from the tag's edge across the data area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.ChartPlot.Setup.Crosshair;

/// <summary>
///     Crosshair-aware render layers for the viewer chart.
/// </summary>
internal sealed class ViewerCrosshairPlottable : IPlottable, IRenderLast
{
    private readonly ChartWpfPlot _chartPlot;
    private readonly ChartBase.ChartPalette _palette;
    
    public bool IsVisible { get; set; } = true;
    public IAxes Axes { get; set; } = new Axes();
    
    public IEnumerable<LegendItem> LegendItems => [];

    /// <summary>
    /// NoLimits keeps this layer out of autoscaling.
    /// </summary>
    public AxisLimits GetAxisLimits() => AxisLimits.NoLimits;

    public ViewerCrosshairPlottable(ChartWpfPlot chartPlot, ChartBase.ChartPalette palette)
    {
        _chartPlot = chartPlot;
        _palette = palette;
    }

    public void Render(RenderPack rp) { }

    public void RenderLast(RenderPack rp)
    {
        if (!IsVisible || !_chartPlot.CrosshairVisible || !_chartPlot.Crosshair.IsVisible)
            return;

        RenderYAxisAxisCrosshairLabel(rp);
        RenderXAxisAxisCrosshairLabel(rp);
    }

    private void RenderYAxisAxisCrosshairLabel(RenderPack rp)
    {
        if (string.IsNullOrWhiteSpace(_chartPlot.CrossYText))
            return;

        PixelRect renderRect = rp.DataRect;
        SKRectI cachedCanvasClipBounds = rp.Canvas.DeviceClipBounds;

        // The strip runs from the data area's right edge to the canvas's right clip edge, at the
        // data area's height. The tag is drawn only if the crosshair's Y pixel falls inside that
        // range.
        SKRect axisLabelRect = new(
            renderRect.Right,
            renderRect.Top,
            cachedCanvasClipBounds.Right,
            renderRect.Bottom
        );

        if (axisLabelRect.Width <= 1f)
            return;

        float yPixel = Axes.GetPixelY(_chartPlot.CrossY);
        if (yPixel < axisLabelRect.Top || yPixel > axisLabelRect.Bottom)
            return;

        SKPaint textPaint = _palette.PaintCrosshairLabelText;
        SKPaint labelFillPaint = _palette.PaintCrosshairLabel;
        SKPaint labelBorderPaint = _palette.PaintCrosshairLabel;
        string labelText = _chartPlot.CrossYText;

        PixelSize labelSize = RendererUtilities.Measure(textPaint, labelText);
        const float horizontalPadding = 6f;
        const float rightPadding = 8f;
        const float leftEdgeCompensation = 12f;
        const float labelBackgroundGap = 8f;
        const float leftContentPadding = 8f;
        const float minimumVisibleLabelWidth = 1f;
        const float labelCornerRadius = 2f;

        float labelHeight = labelSize.Height + 8f;
        float top = yPixel - labelHeight / 2f;
        float bottom = yPixel + labelHeight / 2f;

        // The box starts 12 px inside the data area and ends 8 px past the clip edge, so its right
        // border lies outside the visible canvas.
        float right = cachedCanvasClipBounds.Right + rightPadding;
        float left = axisLabelRect.Left - leftEdgeCompensation;

        float labelWidth = horizontalPadding + labelSize.Width + rightPadding;
        float availableWidth = right - left;

        float left2 = left;
        float right2 = right;

        // If the text needs more room, the box first grows left, no further than 8 px from the
        // data area's left edge, and any remainder goes right. Example: data right 700, clip right
        // 760, text width 80. Then left is 688, right is 768, available is 80 and labelWidth is
        // 94, so 14 px is taken on the left and left2 becomes 674.
        if (labelWidth > availableWidth)
        {
            float widthNeeded = labelWidth - availableWidth;
            float minimumLeftEdge = renderRect.Left + labelBackgroundGap;
            float maximumExtraWidthToLeft = Math.Max(0f, left - minimumLeftEdge);
            float widthToAdd = Math.Min(widthNeeded, maximumExtraWidthToLeft);

            left2 -= widthToAdd;
            float widthNeeded2 = widthNeeded - widthToAdd;

            if (widthNeeded2 > 0)
                right2 += widthNeeded2;
        }

        // These two checks keep the right edge at least 8 px past the clip edge and the box at
        // least labelWidth wide.
        if (right2 < cachedCanvasClipBounds.Right + rightPadding)
            right2 = cachedCanvasClipBounds.Right + rightPadding;

        if (right2 - left2 < labelWidth)
            right2 = Math.Max(cachedCanvasClipBounds.Right + rightPadding, left2 + labelWidth);

        // The box never starts left of the data area's left edge plus 8 px. When it is clamped,
        // the right edge is pushed out to keep the full width.
        float minimumLeft = renderRect.Left + leftContentPadding;

        if (left2 < minimumLeft)
        {
            left2 = minimumLeft;
            right2 = Math.Max(cachedCanvasClipBounds.Right + rightPadding, left2 + labelWidth);
        }

        SKRect textRect = new(left2, top, right2, bottom);

        rp.Canvas.DrawRoundRect(textRect, labelCornerRadius, labelCornerRadius, labelFillPaint);
        rp.Canvas.DrawRoundRect(textRect, labelCornerRadius, labelCornerRadius, labelBorderPaint);

        float textLeft = textRect.Left + horizontalPadding;
        // DrawText takes a baseline, so adding half the text height roughly centres the text on
        // yPixel.
        float verticalTextCenter = yPixel + labelSize.Height / 2f;
        float maximumTextLeft = textRect.Right - labelSize.Width - rightPadding;

        // In a tight box the text is pulled left so it ends 8 px before the right edge, but never
        // left of the box's left edge plus 1 px. In the example above both values are 680.
        if (textLeft > maximumTextLeft)
            textLeft = Math.Max(textRect.Left + minimumVisibleLabelWidth, maximumTextLeft);

        rp.Canvas.DrawText(labelText, new SKPoint(textLeft, verticalTextCenter), textPaint);
        // The horizontal crosshair line ends where the tag begins.
        rp.Canvas.DrawLine(textRect.Left, yPixel, renderRect.Left, yPixel, _palette.PaintCrosshairLine);
    }

    private void RenderXAxisAxisCrosshairLabel(RenderPack rp)
    {
        if (string.IsNullOrWhiteSpace(_chartPlot.CrossXText))
            return;

        PixelRect renderRect = rp.DataRect;
        SKRect cachedCanvasClipBounds = rp.Canvas.LocalClipBounds;

        // The strip lies below the data area, as wide as it, and reaches down to the canvas's
        // local clip bottom.
        SKRect axisLabelRect = new(
            renderRect.Left,
            renderRect.Bottom,
            renderRect.Right,
            cachedCanvasClipBounds.Bottom
        );

        if (axisLabelRect.Height <= 1f)
            return;

        float xPixel = Axes.GetPixelX(_chartPlot.CrossX);
        if (xPixel < axisLabelRect.Left || xPixel > axisLabelRect.Right)
            return;

        SKPaint textPaint = _palette.PaintCrosshairLabelText;
        SKPaint labelFillPaint = _palette.PaintCrosshairLabel;
        SKPaint labelBorderPaint = _palette.PaintCrosshairLabel;
        string labelText = _chartPlot.CrossXText;

        PixelSize labelSize = RendererUtilities.Measure(textPaint, labelText);
        const float topMargin = 2f;
        const float horizontalPadding = 6f;
        const float textPadding = 8f;
        const float leftAxisMargin = 8f;
        const float rightAxisMargin = 8f;
        const float labelCornerRadius = 2f;

        float labelHeight = labelSize.Height + textPadding;

        float top = renderRect.Bottom + topMargin;
        float bottom = top + labelHeight;

        float labelWidth = horizontalPadding + labelSize.Width + textPadding;

        // The tag is centred on the crosshair X, then shifted, not shrunk, to stay 8 px inside the
        // strip. Example: strip left 50, xPixel 55, labelWidth 60. Left 25 becomes 58 and right 85
        // becomes 118.
        float left = xPixel - (labelWidth / 2f);
        float right = xPixel + (labelWidth / 2f);

        float minimumX = axisLabelRect.Left + leftAxisMargin;
        float maximumRight = axisLabelRect.Right - rightAxisMargin;

        if (left < minimumX)
        {
            float leftSpace = minimumX - left;
            left = minimumX;
            right += leftSpace;
        }

        if (right > maximumRight)
        {
            float rightSpace = right - maximumRight;
            right = maximumRight;
            left -= rightSpace;
        }

        if (right - left < labelWidth)
            right = Math.Max(left + labelWidth, right);

        SKRect textRect = new(left, top, right, bottom);

        rp.Canvas.DrawRoundRect(textRect, labelCornerRadius, labelCornerRadius, labelFillPaint);
        rp.Canvas.DrawRoundRect(textRect, labelCornerRadius, labelCornerRadius, labelBorderPaint);

        float labelLeft = textRect.Left + horizontalPadding;
        // A baseline at top + (box height + text height) / 2 centres the text vertically. With
        // text height 12 and box height 20, it lands 16 px below the top.
        float labelTop = textRect.Top + (textRect.Height + labelSize.Height) / 2f;
        float maximumLabelLeft = textRect.Right - labelSize.Width - rightAxisMargin;

        if (labelLeft > maximumLabelLeft)
            labelLeft = Math.Max(textRect.Left + 1f, maximumLabelLeft);

        rp.Canvas.DrawText(labelText, new SKPoint(labelLeft, labelTop), textPaint);
        // The vertical crosshair line runs from the tag's top up to the top of the data area.
        rp.Canvas.DrawLine(xPixel, textRect.Top, xPixel, renderRect.Top, _palette.PaintCrosshairLine);
    }
}
