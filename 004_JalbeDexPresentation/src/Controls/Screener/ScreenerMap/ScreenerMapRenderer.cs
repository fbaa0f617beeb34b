/*
 * Draws the screener map as a ScottPlot plottable. X positions 15, 50 and 85 serve as the small,
 * medium and huge density columns, and Y is the distance coordinate. Each frame writes percentage
 * labels every 10 Y units, then draws the densities that ScreenerMapProcessor returns for the
 * visible Y range as rounded rows with an optional exchange icon. It then redraws the drag
 * handler's highlighted density on top and finishes with a separator and column captions at Y 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerManagers;
using ScottPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Screener.ScreenerServices;
using JalbeDex.Presentation.Controls.Screener.Utilities;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public class ScreenerMapRenderer(
    ScreenerAdapter adapter,
    ScreenerMapProcessor screenerMapProcessor,
    ScreenerMapDraggablePlotHandler screenerMapDraggablePlotHandler
) : IPlottable
{
    private readonly ScreenerAdapter _adapter = adapter;
    private readonly ScreenerPalette _palette = adapter.Palette;
    private readonly ScreenerMapProcessor _screenerMapProcessor = screenerMapProcessor;
    private readonly ExchangeIconProvider _iconProvider = ExchangeIconProvider.Instance;

    private bool _isVisible = true;

    /// <summary>
    /// The icon is inset by half of this value, 3 pixels, from the row's left edge.
    /// </summary>
    private const float IconPaddingFinal = 6f;

    private const int IconSizeFinal = 18;

    public bool IsVisible
    {
        get => _isVisible;
        set => _isVisible = value;
    }

    private IAxes _axes = new Axes();

    public IAxes Axes
    {
        get => _axes;
        set => _axes = value;
    }

    public IEnumerable<LegendItem> LegendItems => LegendItem.None;

    public AxisLimits GetAxisLimits() => new();

    /// <summary>
    /// Holds the width the icon adds to the density being drawn: 18 when an icon exists, otherwise
    /// 0. It is reset at the start of every RenderDensity call.
    /// </summary>
    private float _measuredIconOffset;

    public void Render(RenderPack rp)
    {
        var canvas = rp.Canvas;

        var (bottomY, topY) = (Axes.YAxis.Min, Axes.YAxis.Max);

        // Columns and edges are given in X data units; the span rules in ScreenerMapWpfPlot keep
        // the X span at 100 units.
        var smallXColumn = Axes.GetPixelX(15);
        var mediumXColumn = Axes.GetPixelX(50);
        var largeXColumn = Axes.GetPixelX(85);
        var rightEdgePixelX = Axes.GetPixelX(0);
        var leftEdgePixelX = Axes.GetPixelX(100);

        var spaceXAxis = 24f;

        var bottomYInt = (int)bottomY;
        // Starts at the first multiple of 10 not below the truncated bottom. For bottom 23.7: 23 %
        // 10 = 3 and (10 - 3) % 10 = 7, so the start is 30. Bottom 20 starts at 20, because the
        // outer % 10 turns 10 into 0. Bottom -23 gives (10 + 3) % 10 = 3, so the start is -20.
        for (int textPositionY = bottomYInt + (10 - bottomYInt % 10) % 10; textPositionY <= (int)topY; textPositionY += 10)
        {
            // The label is placed at the adjusted coordinate, as the tick generator does. Its text
            // comes from the unadjusted value through TranslateCoordinatesToDistance with the
            // adapter's precision, multiplied by 100 for a percentage.
            var adjustedCoordinate = ScreenerUtilities.AdjustDistanceCoordinates(textPositionY);

            RendererUtilities.RenderScreenerText(canvas, _palette.TextPaintGeneric, mediumXColumn,
                Axes.GetPixelY(adjustedCoordinate),
                $"{(ScreenerUtilities.TranslateCoordinatesToDistance(textPositionY, _adapter.Precision) * 100)}{'%'}",
                ScottPlot.Alignment.MiddleCenter);
        }

        var densities = _screenerMapProcessor.GetDisplayedDensitiesOnUi((bottomY, topY));
        foreach (var density in densities)
        {
            RenderColumn(canvas, density, smallXColumn, mediumXColumn, largeXColumn, spaceXAxis);
        }

        // The highlighted density is drawn after all columns so it sits above any row it overlaps.
        // Its column is chosen by size type in the same way as in RenderColumn.
        var highlightedDensityOnUi = screenerMapDraggablePlotHandler.GetHighlightedDensityOnUi();

        if (highlightedDensityOnUi is not null)
        {
            var pixelXByDensityType = highlightedDensityOnUi.DensitySizeType switch
            {
                DensitySizeType.Small => smallXColumn,
                DensitySizeType.Medium => mediumXColumn,
                DensitySizeType.Huge => largeXColumn,
                _ => throw new InvalidEnumArgumentException(nameof(highlightedDensityOnUi.DensitySizeType), (int)highlightedDensityOnUi.DensitySizeType, typeof(DensitySizeType))
            };

            RenderDensity(canvas, highlightedDensityOnUi, pixelXByDensityType, spaceXAxis);
        }

        // Drawn last, so the separator covers rows near Y 0.
        RenderColumnSeparator(canvas, rightEdgePixelX, leftEdgePixelX, smallXColumn, mediumXColumn, largeXColumn,
            spaceXAxis);
    }

    private void RenderColumn(
        SKCanvas canvas,
        DisplayedScreenerMapRow screenerMapRow,
        float firstColumnX,
        float secondColumnX,
        float thirdColumnX,
        float spaceXAxis
    )
    {
        // Visits size types in enum declaration order and skips any type missing from the row, so
        // a row can fill any subset of columns. A present type other than Small, Medium or Huge
        // throws InvalidEnumArgumentException.
        foreach (var densityBytype in Enum.GetValues<DensitySizeType>())
        {
            if (!screenerMapRow.DisplayedColumns.TryGetValue(densityBytype, out var displayedScreenerMapColumn))
                continue;

            var pixelX = densityBytype switch
            {
                DensitySizeType.Small => firstColumnX,
                DensitySizeType.Medium => secondColumnX,
                DensitySizeType.Huge => thirdColumnX,
                _ => throw new InvalidEnumArgumentException(nameof(densityBytype), (int)densityBytype, typeof(DensitySizeType))
            };

            RenderDensity(canvas, displayedScreenerMapColumn.DisplayedScreenerDensity, pixelX, spaceXAxis);
        }
    }

    private void RenderDensity(
        SKCanvas canvas,
        DisplayedScreenerDensity density,
        float pixelX,
        float spaceXAxis
    )
    {
        _measuredIconOffset = default;
        var pixelY = Axes.GetPixelY(density.YCoordinate);

        var densityIcon = _iconProvider.Get(density.ScreenerUpdate.CurrencyPair.ExchangeType, IconSizeFinal);

        if (densityIcon is not null)
        {
            var densityIconEffectiveWidth = IconSizeFinal;
            _measuredIconOffset += densityIconEffectiveWidth;
        }

        // The width is measured once and cached on the density: text width plus 12 pixels plus the
        // icon offset, for example 40 + 12 + 18 = 70, giving a halfWidth of 35. Later frames reuse
        // MeasuredWidth, so the icon allowance stays as it was at the first measurement.
        var measuredDensityWidth = density.MeasuredWidth ??
                                   (RendererUtilities.Measure(_palette.TextPaintGeneric, density.Text).Width + 12f + _measuredIconOffset);
        density.MeasuredWidth = measuredDensityWidth;

        var fillPaint = density.ScreenerUpdate.IsBuyer ? _palette.BidDensityFill : _palette.AskDensityFill;
        var textPaint = density.ScreenerUpdate.IsBuyer
            ? _palette.BidDensityTextPaint
            : _palette.AskDensityTextPaint;

        // Hover replaces only the fill; the text keeps its bid or ask paint.
        if (density.IsMouseOver) fillPaint = _palette.HighlightedDensityFill;

        var backgroundPaint = _palette.BackgroundFill;
        var halfWidth = measuredDensityWidth / 2;

        //Это обертка, внутрь которой помещается размеченная плотность для ее выделения наведением мыши
        RendererUtilities.RenderRoundRow(
            canvas,
            backgroundPaint,
            pixelX - halfWidth,
            pixelX + halfWidth,
            spaceXAxis,
            pixelY
        );

        RendererUtilities.RenderRoundRow(
            canvas,
            fillPaint,
            pixelX - halfWidth,
            pixelX + halfWidth,
            spaceXAxis,
            pixelY
        );

        if (densityIcon is not null)
        {
            // The icon's top sits 9 pixels (half of 18) above the row centre, so it is centred
            // vertically. The text that follows is shifted right by half the icon offset, 9
            // pixels, so it centres in the space beside the icon.
            canvas.DrawImage(densityIcon, pixelX - halfWidth + IconPaddingFinal / 2, pixelY - IconSizeFinal / 2f);
        }

        //Но текст и иконка отображается отцентрованно внутри этой обертки
        RendererUtilities.RenderScreenerText(
            canvas,
            textPaint,
            pixelX + _measuredIconOffset / 2,
            pixelY,
            density.Text,
            ScottPlot.Alignment.MiddleCenter
        );
    }

    private void RenderColumnSeparator(
        SKCanvas canvas,
        float columnsLowerEdge,
        float columnUpperEdge,
        float smallXColumn,
        float mediumXColumn,
        float largeXColumn,
        float spaceXAxis
    )
    {
        // Separator and captions are placed from the pixel of data Y 0, so they move with the Y
        // axis limits.
        var xAxisPixelY = Axes.GetPixelY(0);

        //Сепаратор
        RendererUtilities.RenderRoundRow(
            canvas,
            _palette.SeparatorFill,
            columnsLowerEdge,
            columnUpperEdge,
            xAxisPixelY - spaceXAxis,
            (spaceXAxis + xAxisPixelY) / 2
        );

        //Текст под сепаратором
        RendererUtilities.RenderScreenerText(
            canvas,
            _palette.TextPaintDisplay,
            smallXColumn,
            xAxisPixelY,
            _adapter.L.SmallText,
            ScottPlot.Alignment.MiddleCenter
        );

        RendererUtilities.RenderScreenerText(
            canvas,
            _palette.TextPaintDisplay,
            mediumXColumn,
            xAxisPixelY,
            _adapter.L.MediumText,
            ScottPlot.Alignment.MiddleCenter
        );

        RendererUtilities.RenderScreenerText(
            canvas,
            _palette.TextPaintDisplay,
            largeXColumn,
            xAxisPixelY,
            _adapter.L.LargeText,
            ScottPlot.Alignment.MiddleCenter
        );
    }
}
