/*
 * Draws quantity labels at the right edge of an order book plot for the open position, the
 * displayed orders, analytics objects, a dragged order or group of orders, and preview orders, and
 * then a price ruler at the highlighted Y coordinate. Render is empty: all drawing happens in
 * RenderLast, which ScottPlot calls for IRenderLast plottables after the regular ones. On each
 * call it pulls fresh lists from the processor, the drag handler and the notification manager,
 * measures label text, and stores each width on the object's MeasuredWidth. It then draws rounded
 * rows through RendererUtilities in a fixed order, so later shapes cover earlier ones. The widest
 * label or PnL badge on the highlighted row pushes the ruler left so the two do not overlap.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookDrawnings
{
    /// <summary>
    /// Public class that renders an object to the "last" position in a <see cref="Plot"/>
    /// </summary>
    public class OrderLabelsRenderer : IPlottable, IRenderLast
    {
        /// <summary>
        /// Gap in pixels kept between the data rectangle's right edge and the position label or
        /// ruler.
        /// </summary>
        private const float RulerWidth = 6;
        private readonly OrderBookAdapter _adapter;
        private readonly OrderBookPalette _orderBookPalette;
        private readonly OrderBookProcessor _orderBookProcessor;
        private readonly OrderBookDraggablePlotHandler _orderBookDraggablePlotHandler;
        private readonly OrderBookActionNotificationManager _orderBookActionNotificationManager;
        /// <summary>
        /// Pixel gap between an order label's left edge and the PnL badge drawn beside it.
        /// </summary>
        private const float OrderRulerBorderSize = 2;

        /// <summary>
        /// Constructor
        /// </summary>
        public OrderLabelsRenderer(OrderBookAdapter adapter, OrderBookProcessor orderBookProcessor,
            OrderBookDraggablePlotHandler orderBookDraggablePlotHandler, OrderBookActionNotificationManager orderBookActionNotificationManager)
        {
            _adapter = adapter;
            // The palette is read once here, and every paint used later comes from this stored
            // reference.
            _orderBookPalette = adapter.OrderBookPalette;
            _orderBookProcessor = orderBookProcessor;
            _orderBookDraggablePlotHandler = orderBookDraggablePlotHandler;
            _orderBookActionNotificationManager = orderBookActionNotificationManager;
        }

        /// <summary>
        /// Indicates whether this render is enabled
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Defines the axis limits that will encompass all the data in this plottable.
        /// Any axis limits set by the user may override the limits returned by this method.
        /// </summary>
        public AxisLimits GetAxisLimits()
        {
            // Returns the default AxisLimits value; labels are placed from the current axes, not
            // from data extents of their own.
            return default;
        }

        /// <summary>
        /// X and Y axes to be used when rendering this plottable (by default the bottom and left axes are used)
        /// </summary>
        public IAxes Axes { get; set; } = new Axes();

        /// <summary>
        /// Returns list of <see cref="LegendItem"/> objects representing items in this plot worthy of showing in a legend
        /// </summary>
        public IEnumerable<LegendItem> LegendItems => LegendItem.None;

        /// <summary>
        /// Renders the plot to the given bitmap.
        /// </summary>
        /// <param name="rp"></param>
        public void Render(RenderPack rp)
        {
        }

        /// <summary>
        /// Renders a label highlighting the Y axis location of the mouse cursor
        /// </summary>
        /// <param name="rp"></param>
        public void RenderLast(RenderPack rp)
        {
            // Pixel conversion needs both axes, so nothing is drawn until they are assigned.
            if (Axes.YAxis is null || Axes.XAxis is null)
                return;

            _ = rp.DataRect;
            // Holds the Y axis minimum and maximum in axis units; the processor uses this pair to
            // choose which objects fall in view.
            var yPixelRange = (Axes.YAxis.Min, Axes.YAxis.Max);

            // May be null when no order is being dragged; the later branches test it before using
            // it.
            var draggedOrderOnUi = _orderBookDraggablePlotHandler.GetDraggedOrderOnUi();
            // True only while a multi-order drag has both drag coordinates and a highlighted row;
            // in that case every displayed order is drawn hovered and moved along with the drag.
            var mousePositionDragged =
                draggedOrderOnUi is { DraggableX: not null, DraggableY: not null, IsMultiDragged: true } &&
                _adapter.HighlightedYCoordinate.HasValue;

            // The processor returns a tuple, and only its first item, the list of orders, is used
            // here.
            var displayedOrdersOnUi = _orderBookProcessor.GetDisplayedOrdersOnUi(yPixelRange, mousePositionDragged)
                .Item1;
            var displayedPositionOnUi = _orderBookProcessor.GetDisplayedPositionsOnUi(yPixelRange);
            var displayedAnalyticsObjectsOnUi = _orderBookProcessor.GetDisplayedAnalyticsObjectsOnUi(yPixelRange);
            var orderPreviewsOnUi = _orderBookActionNotificationManager.GetPreviewOrders();

            // Returns early when there is nothing to label and no ruler can be drawn, either
            // because both ruler options are off or because no Y coordinate is highlighted.
            if (displayedOrdersOnUi.Count == 0 && displayedPositionOnUi is null && draggedOrderOnUi is null &&
                displayedAnalyticsObjectsOnUi.Count == 0 && orderPreviewsOnUi is null &&
                (_adapter is { ShowRuler: false, HasTrailingRuler: false } || !_adapter.HighlightedYCoordinate.HasValue))
                return;

            var right = rp.DataRect.Right;
            // Pixel height of one order book row, taken from the pixel distance of one RowSize
            // step on the Y axis. Example: if that step spans 12 pixels, every rounded row is 12
            // pixels tall.
            var rowSize = Axes.GetPixelY(yPixelRange.Item1) - Axes.GetPixelY(yPixelRange.Item1 + PlotUtilities.RowSize);
            var rulerTextPaintFont = _orderBookPalette.RulerTextPaint;
            var rulerTextBoldPaintFont = _orderBookPalette.RulerTextBoldPaint;

            // Width of the position label; it sets the left edge of the position rectangle.
            var maxOrderWidth = 0f;
            // Largest label or badge width found on the highlighted row; the ruler is moved left
            // by this amount.
            var maxHoveredWidth = 0f;

            if (displayedPositionOnUi is not null)
            {
                // A long position uses the buy text paint; every other side uses the sell text
                // paint.
                var textPaint = displayedPositionOnUi.Side == RealPositionSide.Long
                    ? _orderBookPalette.CombinedOrdersBuyTextPaint
                    : _orderBookPalette.CombinedOrdersSellTextPaint;

                // The position label is padded by 4 pixels, while order labels are padded by 12.
                var textWidth = RendererUtilities.Measure(textPaint, displayedPositionOnUi.QuantityText).Width + 4;
                maxOrderWidth = Math.Max(maxOrderWidth, textWidth);

                // Unknown sides fall back to the long fill.
                var rectanglePaint = displayedPositionOnUi.Side switch
                {
                    RealPositionSide.Short => _orderBookPalette.PositionPainShortFill,
                    RealPositionSide.Long => _orderBookPalette.PositionPaintLongFill,
                    _ => _orderBookPalette.PositionPaintLongFill
                };

                // Spans from right - width - RulerWidth to right. Example: with text 30 wide,
                // width is 34 and the row covers right-40 to right.
                RendererUtilities.RenderRoundRow(rp.Canvas, rectanglePaint, right - maxOrderWidth - RulerWidth, right,
                    rowSize, Axes.GetPixelY(displayedPositionOnUi.PriceCoordinate), xPixelLeftOffset: 0, xPixelRightOffset: 0);
                // Text is right-aligned at RulerWidth inside the right edge.
                RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, right - RulerWidth,
                    Axes.GetPixelY(displayedPositionOnUi.PriceCoordinate), displayedPositionOnUi.QuantityText,
                    Alignment.MiddleRight);
            }

            foreach (var order in displayedOrdersOnUi)
            {
                var textPaint = order.Side == TradingOperationType.Buy
                    ? _orderBookPalette.CombinedOrdersBuyTextPaint
                    : _orderBookPalette.CombinedOrdersSellTextPaint;

                // ?? binds looser than +, so a cached width is reused as is, and only a new
                // measurement gets the 12-pixel padding.
                var textWidth = order.MeasuredWidth ?? RendererUtilities
                    .Measure(textPaint, order.QuantityText)
                    .Width + 12;

                order.MeasuredWidth = textWidth;

                // Draws the badge first, so the order label drawn below paints over any overlap;
                // the returned width is 0 when no badge applies.
                var badgeWidth = RenderSlTpPnlBadge(rp, order, right, rowSize, displayedPositionOnUi,
                 mousePositionDragged || order.IsMouseOver);

                // Exact double comparison: only an order whose coordinate equals the highlighted
                // one counts toward the ruler offset.
                if (_adapter.HighlightedYCoordinate.HasValue &&
                    order.PriceCoordinate == _adapter.HighlightedYCoordinate.Value)
                {
                    maxHoveredWidth = Math.Max(Math.Max(order.MeasuredWidth.Value, badgeWidth), maxHoveredWidth);
                }

                // The IsNotExecuted flag selects the not-executed fill and ReduceOnly adds the
                // reduce-only stroke; hovering, or a multi-drag, switches to the highlighted fill.
                RenderRectangleAndText(rp, right, rowSize, order.PriceCoordinate, order.MeasuredWidth.Value,
                    order.QuantityText, order.Side, textPaint, order.IsNotExecuted,
                    mousePositionDragged || order.IsMouseOver, order.ReduceOnly);
            }

            foreach (var analytics in displayedAnalyticsObjectsOnUi)
            {
                // Analytics objects without a side get no label.
                if (!analytics.Side.HasValue)
                    continue;

                var textPaint = analytics.Side == TradingOperationType.Buy
                    ? _orderBookPalette.CombinedOrdersBuyTextPaint
                    : _orderBookPalette.CombinedOrdersSellTextPaint;

                var textWidth = analytics.MeasuredWidth ?? RendererUtilities
                    .Measure(textPaint, analytics.Text)
                    .Width + 12;

                analytics.MeasuredWidth = textWidth;
                // All three flags are false, so the fill follows the side only and no stroke or
                // hover fill is applied.
                RenderRectangleAndText(rp, right, rowSize, analytics.PriceCoordinate, analytics.MeasuredWidth.Value,
                    analytics.Text, analytics.Side.Value, textPaint, false, false, false);
            }

            // Draws a moving copy of every displayed order, shifted by the same vertical offset as
            // the dragged order, on top of the labels already drawn at their resting rows.
            if (mousePositionDragged && _adapter.HighlightedYCoordinate.HasValue)
            {
                foreach (var order in displayedOrdersOnUi)
                {
                    var textPaint = order.Side == TradingOperationType.Buy
                        ? _orderBookPalette.CombinedOrdersBuyTextPaint
                        : _orderBookPalette.CombinedOrdersSellTextPaint;

                    var textWidth = order.MeasuredWidth ?? RendererUtilities
                        .Measure(textPaint, order.QuantityText)
                        .Width + 12;

                    order.MeasuredWidth = textWidth;

                    var rectanglePaint = order.Side switch
                    {
                        TradingOperationType.Buy => _orderBookPalette.OrderPaintBidFill,
                        TradingOperationType.Sell => _orderBookPalette.OrderPaintAskFill,
                        _ => _orderBookPalette.OrderPaintBidFill
                    };

                    // Until the drag is ready and while an X position exists, the copy is centered
                    // on DraggableX. Example: width 40 and X 500 give 480 to 520. Otherwise it
                    // stays right-aligned.
                    var left = draggedOrderOnUi.IsReady || !draggedOrderOnUi.DraggableX.HasValue
                        ? right - order.MeasuredWidth.Value
                        : draggedOrderOnUi.DraggableX.Value - order.MeasuredWidth.Value / 2;
                    var tRight = draggedOrderOnUi.IsReady || !draggedOrderOnUi.DraggableX.HasValue
                        ? right
                        : draggedOrderOnUi.DraggableX.Value + order.MeasuredWidth.Value / 2;

                    // Keeps each order's pixel distance from the dragged order. Example: dragged
                    // order at pixel 300, anchor at 250, other order at 320 gives 270.
                    var draggableY = draggedOrderOnUi.IsReady || !draggedOrderOnUi.DraggableY.HasValue
                        ? Axes.GetPixelY(_adapter.HighlightedYCoordinate.Value) -
                        Axes.GetPixelY(draggedOrderOnUi.PriceCoordinate) + Axes.GetPixelY(order.PriceCoordinate)
                        : draggedOrderOnUi.DraggableY.Value - Axes.GetPixelY(draggedOrderOnUi.PriceCoordinate) +
                        Axes.GetPixelY(order.PriceCoordinate);

                    RendererUtilities.RenderRoundRow(rp.Canvas, rectanglePaint, left, tRight, rowSize, draggableY,
                        xPixelLeftOffset: 0, xPixelRightOffset: 0);
                    // Text ends 6 pixels inside the copy's right edge.
                    RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, tRight - 6, draggableY,
                        order.QuantityText, Alignment.MiddleRight);
                }

                // The dragged order's cached width, if any, also widens the ruler offset.
                if (draggedOrderOnUi != null &&
                    draggedOrderOnUi.MeasuredWidth.HasValue)
                    maxHoveredWidth = Math.Max(draggedOrderOnUi.MeasuredWidth.Value, maxHoveredWidth);
            }
            else if (draggedOrderOnUi is { DraggableX: not null, DraggableY: not null } &&
                     _adapter.HighlightedYCoordinate.HasValue)
            {
                var rectanglePaint = draggedOrderOnUi.Side switch
                {
                    TradingOperationType.Buy => _orderBookPalette.OrderPaintBidFill,
                    TradingOperationType.Sell => _orderBookPalette.OrderPaintAskFill,
                    _ => _orderBookPalette.OrderPaintBidFill
                };
                var textPaint = draggedOrderOnUi.Side == TradingOperationType.Buy
                    ? _orderBookPalette.CombinedOrdersBuyTextPaint
                    : _orderBookPalette.CombinedOrdersSellTextPaint;

                // Width is measured once and cached on the dragged object for later frames.
                var textWidth = draggedOrderOnUi.MeasuredWidth ?? RendererUtilities
                    .Measure(textPaint, draggedOrderOnUi.QuantityText)
                    .Width + 12;

                draggedOrderOnUi.MeasuredWidth = textWidth;
                maxHoveredWidth = Math.Max(draggedOrderOnUi.MeasuredWidth.Value, maxHoveredWidth);

                var left = draggedOrderOnUi.IsReady
                    ? right - draggedOrderOnUi.MeasuredWidth.Value
                    : draggedOrderOnUi.DraggableX.Value - draggedOrderOnUi.MeasuredWidth.Value / 2;
                var tRight = draggedOrderOnUi.IsReady
                    ? right
                    : draggedOrderOnUi.DraggableX.Value + draggedOrderOnUi.MeasuredWidth.Value / 2;
                // When ready, the label sits on the highlighted row's pixel; before that it
                // follows the raw DraggableY.
                var draggableY = draggedOrderOnUi.IsReady
                    ? Axes.GetPixelY(_adapter.HighlightedYCoordinate.Value)
                    : draggedOrderOnUi.DraggableY.Value;

                RendererUtilities.RenderRoundRow(rp.Canvas, rectanglePaint, left, tRight, rowSize, draggableY,
                    xPixelLeftOffset: 0, xPixelRightOffset: 0);
                RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, tRight - 6, draggableY,
                    draggedOrderOnUi.QuantityText, Alignment.MiddleRight);
            }

            // Preview orders come from the notification manager and are always drawn with the
            // highlighted fill.
            if (orderPreviewsOnUi is { Count: > 0})
            {
                foreach (var order in orderPreviewsOnUi)
                {
                    var textPaint = order.Side == TradingOperationType.Buy
                            ? _orderBookPalette.CombinedOrdersBuyTextPaint
                            : _orderBookPalette.CombinedOrdersSellTextPaint;

                    var textWidth = order.MeasuredWidth ?? RendererUtilities
                        .Measure(textPaint, order.QuantityText)
                        .Width + 12;

                    order.MeasuredWidth = textWidth;

                    // The isHighlighted parameter is left at its default, so previews never get
                    // the reduce-only stroke.
                    RenderRectangleAndText(rp, right, rowSize, order.PriceCoordinate, order.MeasuredWidth.Value,
                        order.QuantityText, order.Side, textPaint, order.IsNotExecuted, true);
                }
            }

            // The trailing ruler takes precedence over the plain ruler. It needs the
            // RulerAboveTicks style, a trailing coordinate, and a highlighted value strictly
            // inside the axis range.
            if (_adapter is { HasTrailingRuler: true, RulerStyle: OrderBookRulerStyle.RulerAboveTicks } &&
                _adapter.HighlightedYCoordinate.HasValue &&
                _adapter.TrailingRulerPriceCoordinate.HasValue &&
                _adapter.HighlightedYCoordinate.Value > Axes.YAxis.Min &&
                _adapter.HighlightedYCoordinate.Value < Axes.YAxis.Max)
            {
                var fromTopCoordinate = Axes.GetPixelY(_adapter.HighlightedYCoordinate.Value);
                // The trailing coordinate is passed along with the highlighted one, so the
                // processor can build ruler text relative to it.
                var rulerText = _orderBookProcessor.GetDisplayedRulerOnUi(
                    _adapter.HighlightedYCoordinate.Value,
                    _adapter.TrailingRulerPriceCoordinate.Value);
                var textWidth = RendererUtilities.Measure(rulerTextPaintFont,
                    rulerText.ToString(CultureInfo.InvariantCulture)).Width;
                // Places the ruler's centre to the left of any hovered label. Example: right 800,
                // maxHoveredWidth 40, text 20 wide give 800 - 6 - 40 - 10 = 744.
                var rulerPivotLeft =
                    right - RulerWidth - maxHoveredWidth - textWidth / 2;

                OrderBookRendererUtilitites.RenderRuler(rp.Canvas, fromTopCoordinate, rulerPivotLeft, rowSize,
                    textWidth, rulerText, rulerTextPaintFont, rulerTextBoldPaintFont, _adapter.BoldRulerFont,
                    _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);
            }
            else if (_adapter is { ShowRuler: true, RulerStyle: OrderBookRulerStyle.RulerAboveTicks } &&
                _adapter.HighlightedYCoordinate.HasValue &&
                _adapter.HighlightedYCoordinate.Value > Axes.YAxis.Min &&
                _adapter.HighlightedYCoordinate.Value < Axes.YAxis.Max)
            {
                var fromTopCoordinate = Axes.GetPixelY(_adapter.HighlightedYCoordinate.Value);
                // Ruler text here depends on the highlighted coordinate alone.
                var rulerText = _orderBookProcessor.GetDisplayedRulerOnUi(_adapter.HighlightedYCoordinate.Value);
                var textWidth =
                    RendererUtilities.Measure(rulerTextPaintFont, rulerText.ToString(CultureInfo.InvariantCulture))
                        .Width;
                var rulerPivotLeft =
                    right - RulerWidth - maxHoveredWidth - textWidth / 2;

                OrderBookRendererUtilitites.RenderRuler(rp.Canvas, fromTopCoordinate, rulerPivotLeft, rowSize,
                    textWidth, rulerText, rulerTextPaintFont, rulerTextBoldPaintFont, _adapter.BoldRulerFont,
                    _orderBookPalette.RulerPaintFill, _orderBookPalette.RulerPaintStroke);
            }
        }

        /// <summary>
        /// Draws a profit or loss badge left of an order label and returns the pixel distance from
        /// the data rectangle's right edge to the badge's left edge, or 0 when no badge is drawn.
        /// The caller uses that distance to move the ruler.
        /// </summary>
        private float RenderSlTpPnlBadge(RenderPack rp, DisplayedOrder order, float dataRectRight, float rowSize, DisplayedPosition? position, bool isHovered)
        {

            // Badges require a known position with a positive quantity and entry price, the badge
            // option enabled, and an executed order.
            if (position == null ||
                !_adapter.ShowSlTpPnlBadge ||
                order.IsNotExecuted ||
                position.AbsoluteQuantity <= 0m ||
                position.EntryPrice <= 0m)
                return 0;

            // Only stop or take-profit orders, or orders on the opposite side of the position, get
            // a badge.
            var isPositionClosingOrder =
                (position.Side == RealPositionSide.Long && order.Side == TradingOperationType.Sell) ||
                (position.Side == RealPositionSide.Short && order.Side == TradingOperationType.Buy);

            if (!order.IsStopOrTakeProfit && !isPositionClosingOrder)
                return 0;

            // A non-positive order price falls back to a price converted from the row coordinate
            // at the adapter's precision.
            var displayedPrice = order.Price > 0m
                ? order.Price
                : OrderBookUtilities.TranslateCoordinatesToPrice(order.PriceCoordinate, _adapter.Precision);

            if (displayedPrice <= 0m)
                return 0;

            // The quantity is capped at the position size, and an order without a quantity uses
            // the full position.
            var orderQuantity = order.AbsoluteQuantity > 0m
                ? Math.Min(order.AbsoluteQuantity, position.AbsoluteQuantity)
                : position.AbsoluteQuantity;
            var direction = position.Side == RealPositionSide.Long ? 1m : -1m;
            // Example: long, entry 100, price 110, quantity 2 gives pnl 20. Short at the same
            // prices gives -20, a loss.
            var pnl = (displayedPrice - position.EntryPrice) * orderQuantity * direction;
            // Zero PnL counts as profit.
            var isProfit = pnl >= 0m;

            // Percent mode shows the price move relative to entry with two decimals (the long
            // example gives 10.00%); otherwise it shows the absolute PnL with up to four decimals.
            string badgeText =
                _adapter.SlTpPnlBadgeDisplayMode == SlTpPnlBadgeDisplayMode.Percent
                    ? ((displayedPrice - position.EntryPrice) / position.EntryPrice * 100m * direction)
                        .ToString("0.00", CultureInfo.InvariantCulture) + "%"
                    : pnl.ToString("0.####", CultureInfo.InvariantCulture);

            var textPaint = isProfit
                        ? _orderBookPalette.SlTpPnlBadgeProfitTextPaint
                        : _orderBookPalette.SlTpPnlBadgeLossTextPaint;

            var fillPaint = isProfit
                ? _orderBookPalette.SlTpPnlBadgeProfitFill
                : _orderBookPalette.SlTpPnlBadgeLossFill;

            var badgeWidth = RendererUtilities.Measure(textPaint, badgeText).Width + 12;

            // Reads MeasuredWidth, which the caller sets just before this call, so the badge ends
            // OrderRulerBorderSize pixels left of the order label.
            var badgeRight = dataRectRight - order.MeasuredWidth.GetValueOrDefault() - OrderRulerBorderSize;

            var badgeRulerReservedOffset = _adapter.ReservedRulerZoneWidth;
            // A reserved ruler zone can push the badge further left. Example: right 800, label 50
            // gives 748, but a 60-pixel zone caps it at 738.
            if (badgeRulerReservedOffset > 0f)
            {
                var maxRight = dataRectRight - badgeRulerReservedOffset - OrderRulerBorderSize;

                badgeRight = Math.Min(badgeRight, maxRight);
            }

            var badgeLeft = badgeRight - badgeWidth;
            var cy = Axes.GetPixelY(order.PriceCoordinate);
            // Hovered badges drop the profit or loss fill for the highlighted fill, while the text
            // keeps its profit or loss paint.
            var badgeFill = isHovered
                ? _orderBookPalette.OrderBookPaintHighlightedRowFill
                : fillPaint;

            RendererUtilities.RenderRoundRow(rp.Canvas, badgeFill, badgeLeft, badgeRight, rowSize, cy,
                xPixelLeftOffset: 0, xPixelRightOffset: 0);
            RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, badgeRight - 6, cy, badgeText,
                Alignment.MiddleRight);

            // Example: right 800, badge left 708 returns 92.
            return dataRectRight - badgeLeft;
        }

        /// <summary>
        /// Draws one right-aligned rounded row and its text. The third flag picks the not-executed
        /// fill; despite its name, callers pass IsNotExecuted into it. The last flag adds the
        /// reduce-only stroke.
        /// </summary>
        private void RenderRectangleAndText(RenderPack rp, float right, float rowSize, double priceCoordinate,
            float measuredWidth, string text, TradingOperationType side, SKPaint textPaint,
            bool isAnalytics = false, bool isMouseOver = false, bool isHighlighted = false)
        {
            // The not-executed fill replaces the side fill for buy or sell; any other side uses
            // OrderBookPaintBidFill.
            var rectanglePaint = side switch
            {
                TradingOperationType.Buy when !isAnalytics => _orderBookPalette.OrderPaintBidFill,
                TradingOperationType.Sell when !isAnalytics => _orderBookPalette.OrderPaintAskFill,
                TradingOperationType.Buy or TradingOperationType.Sell when isAnalytics => _orderBookPalette.OrderPaintNotExecutedFill,
                _ => _orderBookPalette.OrderBookPaintBidFill
            };
            // Hover overrides every fill chosen above.
            if (isMouseOver)
            {
                rectanglePaint = _orderBookPalette.OrderBookPaintHighlightedRowFill;
            }

            RendererUtilities.RenderRoundRow(rp.Canvas, rectanglePaint, right - measuredWidth, right, rowSize,
                Axes.GetPixelY(priceCoordinate), xPixelLeftOffset: 0, xPixelRightOffset: 0);

            // The stroke is drawn over the same rectangle after the fill, and never for
            // not-executed rows.
            if (!isAnalytics && isHighlighted)
            {
                RendererUtilities.RenderRoundRow(
                    rp.Canvas,
                    _orderBookPalette.OrderPaintReduceOnlyStroke,
                    right - measuredWidth,
                    right,
                    rowSize,
                    Axes.GetPixelY(priceCoordinate),
                    xPixelLeftOffset: 0,
                    xPixelRightOffset: 0
                );
            }

            // Text is drawn last so it stays above the fill and the stroke.
            RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, right - 6,
                Axes.GetPixelY(priceCoordinate), text, Alignment.MiddleRight);
        }
    }
}
