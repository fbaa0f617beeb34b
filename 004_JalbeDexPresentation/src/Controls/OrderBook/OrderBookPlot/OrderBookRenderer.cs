/*
 * Draws an order book panel on a ScottPlot plot as SkiaSharp paint calls: price rows with volume
 * bars, coloured runs of bid and ask rows, live orders, a position bar, level lines, a hover
 * highlight with rulers, and combined-order banners. OrderBookProcessor supplies only the rows and
 * objects that fall inside the current vertical axis range. OrderBookAdapter supplies
 * configuration, limits and hover state, and receives the reserved ruler width in return. Render
 * fixes the draw order, so later layers paint over earlier ones. The private helpers turn each
 * item into pixel rectangles, rows and text.
 */
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

/// <summary>
/// ScottPlot plottable that supplies no legend entries. All drawing happens in Render, which reads
/// its vertical range from Axes on every call.
/// </summary>
public class OrderBookRenderer : IPlottable
{
    /// <summary>
    /// Source of configuration, volume limits and hover/ruler state. Render also writes
    /// ReservedRulerZoneWidth back to it.
    /// </summary>
    private readonly OrderBookAdapter _orderBookAdapter;
    /// <summary>
    /// Taken from the adapter once in the constructor, so a palette the adapter swaps in later is
    /// not seen here.
    /// </summary>
    private readonly OrderBookPalette _orderBookPalette;
    /// <summary>
    /// Filters order book data to the visible price range. Render passes the current Y axis minimum
    /// and maximum to each query.
    /// </summary>
    private readonly OrderBookProcessor _orderBookProcessor;

    public bool IsVisible { get; set; } = true;
    public IAxes Axes { get; set; } = new Axes();
    /// <summary>
    /// Width in pixels of the strip left of the border that holds the PnL bar and level lines, used
    /// unless the bar style is OverPrice.
    /// </summary>
    private const float _defaultPnlBarWidth = 24f;
    private const float _compactPnlBarWidth = 6f;
    private const float _betweenOrdersSpace = 3f;
    public IEnumerable<LegendItem> LegendItems => LegendItem.None;
    /// <summary>
    /// Evaluated on every access against the current configuration: 6 px for OverPrice, otherwise
    /// 24 px.
    /// </summary>
    private float _pnlBarWidth => _orderBookAdapter.GenericConfiguration.PnlBarStyle == OrderBookPnlBarStyle.OverPrice
        ? _compactPnlBarWidth
        : _defaultPnlBarWidth;

    public OrderBookRenderer(OrderBookAdapter adapter, OrderBookProcessor orderBookProcessor)
    {
        _orderBookAdapter = adapter;
        _orderBookPalette = adapter.OrderBookPalette;
        _orderBookProcessor = orderBookProcessor;
    }

    /// <summary>
    /// Returns default limits. The visible range is taken from Axes during Render, not derived from
    /// the data here.
    /// </summary>
    public AxisLimits GetAxisLimits()
    {
        return default;
    }

    public void Render(RenderPack rp)
    {
        // Both axes are needed for coordinate-to-pixel mapping. Without them, and likewise with no
        // visible rows, nothing is drawn and ReservedRulerZoneWidth keeps its previous value.
        if (Axes.YAxis == null || Axes.XAxis == null)
            return;
        var dataRect = rp.DataRect;

        // The same (Min, Max) tuple is passed to every processor query, so rows, orders, positions
        // and levels all come from one consistent window.
        var axisLimits = (Min: Axes.YAxis.Min, Max: Axes.YAxis.Max);
        var rows = _orderBookProcessor.GetDisplayedOrderBookRowsOnUi(axisLimits);
        if (rows.Count == 0)
            return;
        var (liveOrders, combinedBid, combinedAsk) = _orderBookProcessor.GetDisplayedOrdersOnUi(axisLimits);
        var analyticsObjects = _orderBookProcessor.GetDisplayedAnalyticsObjectsOnUi(axisLimits);
        var position = _orderBookProcessor.GetDisplayedPositionsOnUi(axisLimits);
        var levels = _orderBookProcessor.GetDisplayedLevelsOnUi(axisLimits);
        // The zero coordinate is moved one pixel left, so fills starting here cover the left edge
        // with no gap.
        var pixelXZero = Axes.GetPixelX(0d) - 1;
        var pixelXBorder = Axes.GetPixelX(PlotUtilities.EdgeValue);
        // Pixel height of one RowSize step, measured at the bottom of the view. Abs is needed
        // because screen Y grows downward as price grows upward.
        var pixelRowHeight = Math.Abs(Axes.GetPixelY(axisLimits.Min + PlotUtilities.RowSize) - Axes.GetPixelY(axisLimits.Min));
        // Horizontal span in data coordinates from the strip's left edge to EdgeValue.
        // RenderRowOnUi uses it as the full-scale length of a volume bar.
        var leftBorderDistance = PlotUtilities.EdgeValue - Axes.GetCoordinateX(_pnlBarWidth);
        var regularPaint = _orderBookPalette.RulerTextPaint;
        var boldPaint = _orderBookPalette.RulerTextBoldPaint;

        // Bid and ask background runs are drawn first, so row bars, text and every later layer
        // paint over them.
        RenderAreasOnUi(rp.Canvas, rows, pixelXZero, pixelXBorder, pixelRowHeight);

        // Width of the price column: the wider of the first and last row prices in bold paint.
        // Example: widths 38 and 42 give 42, plus 6 px padding gives 48.
        var bestTextWidth = Math.Max(RendererUtilities.Measure(_orderBookPalette.TextPaintBold, rows[0].PriceText).Width,
            RendererUtilities.Measure(_orderBookPalette.TextPaintBold, rows[^1].PriceText).Width);
        bestTextWidth += 6f;
        // With the ruler above the price, the reserved width is strip + gap + price column + 6.
        // Example: 24 + 3 + 48 + 6 = 81 px, or 63 px in OverPrice style.
        _orderBookAdapter.ReservedRulerZoneWidth = _orderBookAdapter.RulerStyle == OrderBookRulerStyle.RulerAbovePrice
            ? _pnlBarWidth + _betweenOrdersSpace + bestTextWidth + 6f
            : 0f;

        foreach (var row in rows)
        {
            RenderRowOnUi(rp.Canvas, row, pixelXZero, pixelXBorder, pixelRowHeight, this._pnlBarWidth, leftBorderDistance, bestTextWidth);
        }

        foreach (var order in liveOrders)
        {
            RenderOrder(rp, pixelXZero, pixelXBorder, pixelRowHeight, order.PriceCoordinate, order.Side, order.IsNotExecuted, order.ReduceOnly);
        }

        // Only analytics objects with a side are drawn as order rows. Density signals are drawn
        // again later as lines in the strip.
        foreach (var analyticsObject in analyticsObjects)
        {
            if (analyticsObject.Side != null)
            {
                RenderOrder(rp, pixelXZero, pixelXBorder, pixelRowHeight, analyticsObject.PriceCoordinate, analyticsObject.Side.Value);
            }
        }

        // The fill and stroke follow profitability, while the icon colour follows the side. A side
        // other than Long or Short falls back to the long stroke.
        if (position != null)
        {
            var strokePaint = position.IsProfitable
                ? _orderBookPalette.PositionPaintProfitStroke
                : _orderBookPalette.PositionPaintLossStroke;
            var barFillPaint = position.IsProfitable
                ? _orderBookPalette.PositionPaintProfitFill
                : _orderBookPalette.PositionPaintLossFill;
            var iconPaint = position.Side switch
            {
                RealPositionSide.Long => _orderBookPalette.PositionPaintLongStroke,
                RealPositionSide.Short => _orderBookPalette.PositionPainShortStroke,
                _ => _orderBookPalette.PositionPaintLongStroke,
            };
            float pixelLeft;
            float pixelCenterY;
            // In OverPrice style, pixelCenterY holds the strip's left edge and pixelLeft lies a
            // price column further left, so the bar covers the price text. Example: border 500,
            // strip 6, column 48 gives 446 to 494.
            if (_orderBookAdapter.GenericConfiguration.PnlBarStyle == OrderBookPnlBarStyle.OverPrice)
            {
                pixelCenterY = pixelXBorder - _pnlBarWidth;
                pixelLeft = pixelCenterY - bestTextWidth;
            }
            else
            {
                // Otherwise the bar takes the left half of the strip and a wick runs at its
                // centre. Example: border 500, strip 24 gives 476 to 488 with the wick at 482.
                pixelLeft = pixelXBorder - _pnlBarWidth;
                pixelCenterY = pixelXBorder - _pnlBarWidth / 2;
                var wickX = pixelLeft + _pnlBarWidth / 4;
                RendererUtilities.RenderLine(rp, new Pixel(wickX, Axes.GetPixelY(position.MinPnlWickCoordinate)), new Pixel(wickX, Axes.GetPixelY(position.MaxPnlWickCoordinate)), strokePaint);
            }

            // Vertically the bar spans from entry price to profit price. It is clamped to the data
            // rectangle, so a target outside the view stops at the plot edge.
            RendererUtilities.RenderRoundRectangle(rp.Canvas, barFillPaint, pixelLeft, pixelCenterY, Math.Min(dataRect.Bottom, Axes.GetPixelY(Math.Min(position.PriceCoordinate, position.ProfitCoordinate))), Math.Max(dataRect.Top, Axes.GetPixelY(Math.Max(position.PriceCoordinate, position.ProfitCoordinate))), pixelRowHeight, 0f, 0f);
            // The shadow row runs to the strip's left edge. The icon row, drawn after it, reaches
            // halfway into the strip.
            RendererUtilities.RenderRow(rp.Canvas, _orderBookPalette.OrderPaintOrderShadowFill, pixelXZero, pixelXBorder - _pnlBarWidth, pixelRowHeight, Axes.GetPixelY(position.PriceCoordinate));
            RendererUtilities.RenderRow(rp.Canvas, iconPaint, pixelXZero, pixelXBorder - _pnlBarWidth / 2, pixelRowHeight, Axes.GetPixelY(position.PriceCoordinate));
        }

        // Level lines span the PnL strip with 2 px insets on both ends. Type picks the colour
        // family, and IsTriggered picks the triggered variant.
        foreach (var level in levels)
        {
            var strokePaint = level.Type switch
            {
                GenericLevelType.Signal => !level.IsTriggered
                    ? _orderBookPalette.SignalLevelPaintStroke
                    : _orderBookPalette.SignalLevelPaintTriggeredStroke,
                GenericLevelType.AutoLevel => !level.IsTriggered
                    ? _orderBookPalette.AutoLevelPaintStroke
                    : _orderBookPalette.AutoLevelPaintTriggeredStroke,
                _ => !level.IsTriggered
                    ? _orderBookPalette.LevelPaintStroke
                    : _orderBookPalette.LevelPaintTriggeredStroke,
            };
            RendererUtilities.RenderHorizontalLine(rp.Canvas, strokePaint, pixelXBorder - _pnlBarWidth + 2f, pixelXBorder - 2f, Axes.GetPixelY(level.PriceCoordinate));
        }

        foreach (var analyticsObject in analyticsObjects)
        {
            if (analyticsObject.Type == MonitoredObjectType.OnDensityChangeSignal)
            {
                var strokePaint = !analyticsObject.IsTriggered
                    ? _orderBookPalette.DensityLevelPaintStroke
                    : _orderBookPalette.DensityLevelPaintTriggeredStroke;
                RendererUtilities.RenderHorizontalLine(rp.Canvas, strokePaint, pixelXBorder - _pnlBarWidth + 2f, pixelXBorder - 2f, Axes.GetPixelY(analyticsObject.PriceCoordinate));
            }
        }

        // The highlight needs a hovered price strictly inside the visible range. It draws a row
        // from zero to three quarters of the strip, followed by rulers chosen by the adapter
        // flags.
        if (_orderBookAdapter.HighlightedYCoordinate != null &&
            _orderBookAdapter.HighlightedYCoordinate > Axes.YAxis.Min &&
            _orderBookAdapter.HighlightedYCoordinate < Axes.YAxis.Max)
        {
            rp.Canvas.RenderRoundRow(_orderBookPalette.OrderBookPaintHighlightedRowFill, pixelXZero, pixelXBorder - _pnlBarWidth / 4, pixelRowHeight, Axes.GetPixelY(_orderBookAdapter.HighlightedYCoordinate.Value), 0, 0);

            // This branch needs a trailing ruler. It shades the strip between the hovered price
            // and the trailing price, clamped to the plot, then labels the quantity between them.
            if (_orderBookAdapter is { HasTrailingRuler: true } vm && _orderBookAdapter.HighlightedYCoordinate is not null &&
                _orderBookAdapter.TrailingRulerPriceCoordinate is not null && _orderBookAdapter.HighlightedYCoordinate >
                Axes.YAxis.Min && _orderBookAdapter.HighlightedYCoordinate < Axes.YAxis.Max)
            {
                //Highlight rows between ruler prices
                rp.Canvas.RenderRoundRectangle(_orderBookPalette.OrderBookPaintHighlightedRowFill, pixelXBorder - _pnlBarWidth, pixelXBorder - _pnlBarWidth / 2,
                    Math.Min(dataRect.Bottom, Axes.GetPixelY(Math.Min(_orderBookAdapter.HighlightedYCoordinate.Value, _orderBookAdapter.TrailingRulerPriceCoordinate.Value))),
                    Math.Max(dataRect.Top, Axes.GetPixelY(Math.Max(_orderBookAdapter.HighlightedYCoordinate.Value, _orderBookAdapter.TrailingRulerPriceCoordinate.Value))),
                    pixelRowHeight, 0, 0);


                float yTradingPair = Axes.GetPixelY(_orderBookAdapter.HighlightedYCoordinate.Value);

                string quantityText = _orderBookProcessor.GetDisplayedRulerQuantityOnUi(_orderBookAdapter.HighlightedYCoordinate.Value, _orderBookAdapter.TrailingRulerPriceCoordinate.Value);

                float width = RendererUtilities.Measure(regularPaint, quantityText).Width;

                // The x argument is a 6 px inset from zero plus half the measured text width, so
                // the label grows rightward from the left edge.
                OrderBookRendererUtilitites.RenderRuler(rp.Canvas, yTradingPair, pixelXZero + 6f + width / 2f, pixelRowHeight, width, quantityText, regularPaint, boldPaint, _orderBookAdapter.BoldRulerFont, _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);

                if (_orderBookAdapter is { RulerStyle: OrderBookRulerStyle.RulerAbovePrice })
                {
                    // Despite its name, y is a horizontal pixel: the centre of the price column,
                    // shifted 3 px further left than where RenderRowOnUi centres price text.
                    float y = pixelXBorder - _pnlBarWidth - 3f - bestTextWidth / 2f;

                    OrderBookRendererUtilitites.RenderRuler(rp.Canvas, yTradingPair, y, pixelRowHeight,
                        bestTextWidth, _orderBookProcessor.GetDisplayedRulerOnUi(_orderBookAdapter.HighlightedYCoordinate.Value, _orderBookAdapter.TrailingRulerPriceCoordinate.Value),
                        regularPaint, boldPaint, _orderBookAdapter.BoldRulerFont, _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);
                }
            }
            else if (_orderBookAdapter is { ShowRuler: true, RulerStyle: OrderBookRulerStyle.RulerAbovePrice } && _orderBookAdapter.HighlightedYCoordinate is not null &&
                _orderBookAdapter.HighlightedYCoordinate > Axes.YAxis.Min && _orderBookAdapter.HighlightedYCoordinate < Axes.YAxis.Max)
            {
                float yTradingPair = Axes.GetPixelY(_orderBookAdapter.HighlightedYCoordinate.Value);

                float y = pixelXBorder - _pnlBarWidth - 3f - bestTextWidth / 2f;

                OrderBookRendererUtilitites.RenderRuler(rp.Canvas, yTradingPair, y, pixelRowHeight,
                    bestTextWidth, _orderBookProcessor.GetDisplayedRulerOnUi(_orderBookAdapter.HighlightedYCoordinate.Value),
                    regularPaint, boldPaint, _orderBookAdapter.BoldRulerFont, _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);
            }

            // This is a separate if, not part of the chain above. With no trailing ruler, a
            // quantity label measured from the best price can be drawn alongside the plain price
            // ruler.
            if (_orderBookAdapter is { HasTrailingRuler: false, ShowRuler: true, AlwaysShowRulerQuantity: true } && _orderBookAdapter.HighlightedYCoordinate is not null &&
                _orderBookAdapter.HighlightedYCoordinate > Axes.YAxis.Min && _orderBookAdapter.HighlightedYCoordinate < Axes.YAxis.Max)
            {
                float yTradingPair = Axes.GetPixelY(_orderBookAdapter.HighlightedYCoordinate.Value);

                string quantityText = _orderBookProcessor.GetDisplayedRulerQuantityFromBestOnUi(_orderBookAdapter.HighlightedYCoordinate.Value);

                float width = RendererUtilities.Measure(regularPaint, quantityText).Width;

                OrderBookRendererUtilitites.RenderRuler(rp.Canvas, yTradingPair, pixelXZero + 6f + width / 2f, pixelRowHeight, width, quantityText, regularPaint, boldPaint, _orderBookAdapter.BoldRulerFont, _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);

            }
        }

        // When PnL lines sit above or below the book, the combined-order banners on that side move
        // inward by the reserved height, so the two do not overlap.
        var topLinesOnTop = _orderBookAdapter.GenericConfiguration.OrderBookPnlStyle == OrderBookPnlStyle.Line && _orderBookAdapter.GenericConfiguration.OrderBookPnlPosition == OrderBookTradePanelPosition.Top
            ? _orderBookAdapter.PnlLineReservedHeight
            : 0;
        var bottomLinesOnTop = _orderBookAdapter.GenericConfiguration.OrderBookPnlStyle == OrderBookPnlStyle.Line && _orderBookAdapter.GenericConfiguration.OrderBookPnlPosition == OrderBookTradePanelPosition.Bottom
            ? _orderBookAdapter.PnlLineReservedHeight
            : 0;

        if (combinedBid.HasValue)
        {
            // The bid banner sits one row above the bottom edge, 3 px lower than that and above
            // any bottom PnL lines. Example: bottom 600, row 20, reserved 30 gives y = 553.
            float y = (float)(dataRect.Bottom - pixelRowHeight + 3f - bottomLinesOnTop);
            RenderCombinedOrders(rp.Canvas, combinedBid, TradingOperationType.Buy, y, pixelXZero, pixelXBorder, pixelRowHeight, _orderBookPalette.CombinedOrdersBuyTextPaint, _orderBookPalette.CombinedOrdersBuyTextPaint);
        }

        if (combinedAsk.HasValue)
        {
            // The ask banner mirrors the bid banner at the top edge: one row down, 3 px up, then
            // below any top PnL lines.
            float y = (float)(dataRect.Top + pixelRowHeight - 3f + topLinesOnTop);
            RenderCombinedOrders(rp.Canvas, combinedAsk, TradingOperationType.Sell, y, pixelXZero, pixelXBorder, pixelRowHeight, _orderBookPalette.CombinedOrdersSellTextPaint, _orderBookPalette.CombinedOrdersSellTextPaint);
        }
    }

    /// <summary>
    /// Draws one order as a full-width row from zero to the border: shadow first, then the stroke
    /// over it.
    /// </summary>
    private void RenderOrder(RenderPack rp, float pixelXZero, float pixelXBorder, float pixelRowHeight, double priceCoordinate, TradingOperationType tradingOperationType, bool isNotExecuted = false, bool reduceOnly = false)
    {
        float pixelY = Axes.GetPixelY(priceCoordinate);
        SKPaint orderStrokePaint;
        // Reduce-only styling applies only to executed orders. A not-executed order always takes
        // the not-executed stroke, whatever its reduce-only flag.
        if (tradingOperationType == TradingOperationType.Buy && !isNotExecuted && reduceOnly)
        {
            orderStrokePaint = _orderBookPalette.OrderPaintReduceOnlyStroke;
        }
        else if (tradingOperationType == TradingOperationType.Sell && !isNotExecuted && reduceOnly)
        {
            orderStrokePaint = _orderBookPalette.OrderPaintReduceOnlyStroke;
        }
        else
        {
            // Example: Sell with isNotExecuted false and reduceOnly false gives the ask stroke.
            orderStrokePaint = (tradingOperationType, isNotExecuted) switch
            {
                (TradingOperationType.Buy, false) => _orderBookPalette.OrderPaintBidStroke,
                (TradingOperationType.Sell, false) => _orderBookPalette.OrderPaintAskStroke,
                (TradingOperationType.Buy, true) => _orderBookPalette.OrderPaintNotExecutedStroke,
                (TradingOperationType.Sell, true) => _orderBookPalette.OrderPaintNotExecutedStroke,
                _ => _orderBookPalette.OrderPaintBidStroke,
            };
        }

        RendererUtilities.RenderRow(rp.Canvas, _orderBookPalette.OrderPaintOrderShadowFill, pixelXZero, pixelXBorder, pixelRowHeight, pixelY);
        RendererUtilities.RenderRow(rp.Canvas, orderStrokePaint, pixelXZero, pixelXBorder, pixelRowHeight, pixelY);
    }

    /// <summary>
    /// Banner for orders gathered outside the view: a row 1.3 times the row height with the count
    /// on the left and the quantity in a filled box on the right.
    /// </summary>
    private void RenderCombinedOrders(SKCanvas canvas, DisplayedCombinedOrders displayedCombinedOrders, TradingOperationType tradingOperationType, float y,
        float pixelXZero, float pixelXBorder, float pixelRowHeight, SKPaint paintTextQuantity, SKPaint paintTextCount)
    {
        float height = (float)(pixelRowHeight * 1.3);

        SKPaint fillPaint = tradingOperationType switch
        {
            TradingOperationType.Buy => _orderBookPalette.OrderPaintBidFill,
            TradingOperationType.Sell => _orderBookPalette.OrderPaintAskFill,
            _ => _orderBookPalette.OrderBookPaintBidFill,
        };

        SKPaint strokePaint = tradingOperationType switch
        {
            TradingOperationType.Buy => _orderBookPalette.OrderPaintBidStroke,
            TradingOperationType.Sell => _orderBookPalette.OrderPaintAskStroke,
            _ => _orderBookPalette.OrderBookPaintBidFill,
        };

        // An opaque background row goes first, so the banner hides the book rows beneath it before
        // its outline is drawn.
        canvas.RenderRoundRow(_orderBookPalette.PlotPaintBackgroundFill, pixelXZero, pixelXBorder, height, y, 0, 3);
        canvas.RenderRoundRow(strokePaint, pixelXZero, pixelXBorder, height, y, 0, 3);

        canvas.RenderOrderBookDisplayText(paintTextCount, pixelXZero + 6f, y, displayedCombinedOrders.CountText, Alignment.MiddleLeft);

        // The quantity box is as wide as the text plus 12 px, anchored at the border. The text
        // ends 6 px inside it, leaving 6 px of padding on each side.
        float padding = RendererUtilities.Measure(paintTextQuantity, displayedCombinedOrders.QuantityText).Width + 12f;
        canvas.RenderRoundRow(fillPaint, pixelXBorder - padding, pixelXBorder, height, y, 0, 0);

        canvas.RenderOrderBookText(paintTextQuantity, pixelXBorder - 6f, y, displayedCombinedOrders.QuantityText, Alignment.MiddleRight);
    }

    /// <summary>
    /// Merges consecutive rows of the same Type into one rectangle each. Example: Ask, Ask, empty,
    /// Bid, Bid, ExtremeBid gives three areas: two Ask rows, two Bid rows and one ExtremeBid row.
    /// </summary>
    private void RenderAreasOnUi(SKCanvas canvas, List<DisplayedOrderBookRow> rows, float pixelXZero, float pixelXBorder, float pixelRowHeight)
    {
        (OrderType? type, double start, double end) currentArea = default;

        foreach (var r in rows)
        {
            // A row without a value ends the current run. Same-type rows on either side of it
            // become separate areas.
            if (!r.HasValue)
            {
                FlushArea();
                continue;
            }

            if (currentArea.type is null)
            {
                StartArea(r);
            }
            else if (currentArea.type == r.Type)
            {
                // Only the end coordinate moves, so an area's span runs from its first row's Y to
                // its last row's Y.
                currentArea.end = r.YCoordinate;
            }
            else
            {
                FlushArea();
                StartArea(r);
            }
        }

        // Flushes the run still open when the loop ends. Without this, the last area would never
        // be drawn.
        FlushArea();

        return;

        // The local functions share currentArea with the loop. A null type marks that no run is
        // open, so flushing twice does nothing.
        void FlushArea()
        {
            if (currentArea.type is null) return;

            RenderArea(canvas, currentArea.start, currentArea.end, pixelXZero, pixelXBorder, pixelRowHeight,
                currentArea.type.Value);
            currentArea = default;
            currentArea.start = currentArea.end = 0d;
        }

        void StartArea(DisplayedOrderBookRow r)
        {
            currentArea.type = r.Type;
            currentArea.start = r.YCoordinate;
            currentArea.end = r.YCoordinate;
        }
    }

    /// <summary>
    /// Fills one run of rows from zero to an edge chosen by type. Bid and Ask stop at the strip's
    /// left edge, while the extreme types and any other type reach the border.
    /// </summary>
    private void RenderArea(SKCanvas canvas, double start, double end, float pixelXZero, float pixelXBorder, float pixelRowHeight,
        OrderType type)
    {
        SKPaint fillPaint = type switch
        {
            OrderType.Bid => _orderBookPalette.OrderBookPaintBidFill,
            OrderType.Ask => _orderBookPalette.OrderBookPaintAskFill,
            OrderType.ExtremeBid => _orderBookPalette.OrderBookPaintBestBidFill,
            OrderType.ExtremeAsk => _orderBookPalette.OrderBookPaintBestAskFill,
            _ => _orderBookPalette.OrderBookPaintBidFill,
        };

        float x1;
        switch (type)
        {
            case OrderType.Bid:
                x1 = pixelXBorder - _pnlBarWidth;

                break;
            case OrderType.Ask:
                x1 = pixelXBorder - _pnlBarWidth;

                break;
            case OrderType.ExtremeBid:
                x1 = pixelXBorder;

                break;
            case OrderType.ExtremeAsk:
                x1 = pixelXBorder;

                break;
            default:
                x1 = pixelXBorder;
                break;
        }

        RendererUtilities.RenderRoundRectangle(canvas, fillPaint, pixelXZero, x1, Axes.GetPixelY(start), Axes.GetPixelY(end), pixelRowHeight, 0f, 0f);
    }

    /// <summary>
    /// Draws one row: when the row has a value, a volume bar and quantity text right of the border,
    /// then, for every row, the price text centred in the column left of the strip.
    /// </summary>
    private void RenderRowOnUi(SKCanvas canvas, DisplayedOrderBookRow row, float pixelXZero, float pixelXBorder, float pixelRowHeight,
        float pnlBarWidth, double leftBorderDistance, float bestTextWidth)
    {
        float y = Axes.GetPixelY(row.YCoordinate);

        if (row.HasValue)
        {
            // With ScaleVolumesWithStep, quantity is divided by 0.66 × PrecisionStep. The 1e-12
            // floor keeps the divisor positive when the step is zero. Example: step 0.5 gives
            // 0.33, so quantity 10 becomes about 30.3.
            const double fillUiValueReduction = 0.66;
            double stepFillValue = _orderBookAdapter.GenericConfiguration.ScaleVolumesWithStep ? Math.Max(1e-12, _orderBookAdapter.PrecisionStep * fillUiValueReduction) : 1d;
            double usdLimit = (double)row.Quantity / stepFillValue;
            // Returns both the bar's far pixel and the size class, which together choose the
            // paints below.
            var (width, volumeLimitType) = RenderVolume(usdLimit, leftBorderDistance);

            // Bold variants apply only to Large or ExtraLarge classes whose bold flag is set on
            // the adapter. The bold flag also picks which text call is made.
            var (paint, bold) = volumeLimitType switch
            {
                VolumeLimitType.Regular => (_orderBookPalette.VolumeTextPaint, false),
                VolumeLimitType.Large when _orderBookAdapter.BoldLargeVolumeFont => (_orderBookPalette.LargeVolumeTextBoldPaint, true),
                VolumeLimitType.Large => (_orderBookPalette.LargeVolumeTextPaint, false),
                VolumeLimitType.ExtraLarge when _orderBookAdapter.BoldExtraLargeVolumeFont => (_orderBookPalette.ExtraLargeVolumeTextBoldPaint, true),
                VolumeLimitType.ExtraLarge => (_orderBookPalette.ExtraLargeVolumeTextPaint, false),
                _ => (_orderBookPalette.VolumeTextPaint, false),
            };

            // Only Regular volumes are coloured by side. Large and ExtraLarge use one fill for all
            // four order types.
            SKPaint fillPaint = (row.Type, volumeLimitType) switch
            {
                (OrderType.Bid, VolumeLimitType.Regular) => _orderBookPalette.OrderBookPaintBidVolumeFill,
                (OrderType.Ask, VolumeLimitType.Regular) => _orderBookPalette.OrderBookPaintAskVolumeFill,
                (OrderType.ExtremeBid, VolumeLimitType.Regular) => _orderBookPalette.OrderBookPaintBestBidVolumeFill,
                (OrderType.ExtremeAsk, VolumeLimitType.Regular) => _orderBookPalette.OrderBookPaintBestAskVolumeFill,
                (OrderType.Bid, VolumeLimitType.Large) => _orderBookPalette.OrderBookPaintLargeVolumeFill,
                (OrderType.Ask, VolumeLimitType.Large) => _orderBookPalette.OrderBookPaintLargeVolumeFill,
                (OrderType.ExtremeBid, VolumeLimitType.Large) => _orderBookPalette.OrderBookPaintLargeVolumeFill,
                (OrderType.ExtremeAsk, VolumeLimitType.Large) => _orderBookPalette.OrderBookPaintLargeVolumeFill,
                (OrderType.Bid, VolumeLimitType.ExtraLarge) => _orderBookPalette.OrderBookPaintExtraLargeVolumeFill,
                (OrderType.Ask, VolumeLimitType.ExtraLarge) => _orderBookPalette.OrderBookPaintExtraLargeVolumeFill,
                (OrderType.ExtremeBid, VolumeLimitType.ExtraLarge) => _orderBookPalette.OrderBookPaintExtraLargeVolumeFill,
                (OrderType.ExtremeAsk, VolumeLimitType.ExtraLarge) => _orderBookPalette.OrderBookPaintExtraLargeVolumeFill,
                _ => _orderBookPalette.OrderBookPaintBidVolumeFill,
            };

            // The bar spans from the border pixel to the pixel returned by RenderVolume.
            canvas.RenderRoundRow(fillPaint, pixelXBorder, width, pixelRowHeight, y, 0, 0);

            if (bold)
            { canvas.RenderOrderBookBoldText(paint, pixelXBorder + 3f, y, row.QuantityText, Alignment.MiddleLeft); }
            else
            { canvas.RenderOrderBookText(paint, pixelXBorder + 3f, y, row.QuantityText, Alignment.MiddleLeft); }
        }

        // Bold prices use the same bold paint that set bestTextWidth, so the widest price still
        // fits the column.
        SKPaint paintText = row.IsPriceBold ? _orderBookPalette.TextPaintBold : _orderBookPalette.PriceTextPaint;
        
        if (row.IsPriceBold)
            canvas.RenderOrderBookBoldText(paintText, pixelXBorder - pnlBarWidth - bestTextWidth / 2f, y, row.PriceText, Alignment.MiddleCenter);
        else 
            canvas.RenderOrderBookText(paintText, pixelXBorder - pnlBarWidth - bestTextWidth / 2f, y , row.PriceText, Alignment.MiddleCenter);
    }

    /// <summary>
    /// Maps a scaled volume to a bar end in pixels and a size class. chartRange is the full-scale
    /// length in data units.
    /// </summary>
    private (float pixelX, VolumeLimitType volumeLimitType) RenderVolume(double usdLimit, double chartRange)
    {
        double fillVolumeLimit = (double)_orderBookAdapter.FillVolumeLimit;

        // Linear scale where FillVolumeLimit reaches the full range, capped there. Example: range
        // 0.8 and limit 1000 give 0.4 for volume 500, while volume 2000 is capped at 0.8.
        double value = Math.Min(usdLimit * chartRange / fillVolumeLimit, chartRange);

        float pixelX = Axes.GetPixelX(value);

        // Thresholds are checked in order with strict less-than. Example: with limits 100 and 500,
        // 99 is Regular, 100 is Large and 500 is ExtraLarge.
        VolumeLimitType volumeLimitType = usdLimit switch
        {
            _ when usdLimit < (double)_orderBookAdapter.LargeVolumeLimit => VolumeLimitType.Regular,
            _ when usdLimit < (double)_orderBookAdapter.ExtraLargeVolumeLimit => VolumeLimitType.Large,
            _ => VolumeLimitType.ExtraLarge,
        };

        return (pixelX, volumeLimitType);
    }
}
