/*
 * Draws trading overlays on a ScottPlot chart: triangle markers for filled orders, price rows with
 * cancel buttons for open orders, and shaded zones with labels and close buttons for positions.
 * Each Render pass rebuilds three hit-test lists: order cancel buttons, position close buttons and
 * draggable order rows. TryHandleClick, IsOverDraggableOrder and TryBeginDrag read those lists, so
 * they only match what the last frame drew. A drag is TryBeginDrag, then UpdateDrag on each
 * pointer move, then EndDrag or CancelDrag; while it lasts, Render draws the dragged group at the
 * live drag price. Results leave the class only through the three events, which pass the affected
 * orders or position to subscribers.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic; 
using System.Linq;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

/// <summary>
/// Implements IPlottable, so the plot calls Render and GetAxisLimits. LegendItems is empty, so
/// nothing from this layer appears in a legend.
/// </summary>
public class OrderAndPositionsPlottable : IPlottable
{
    /// <summary>
    /// Cancel-button rectangles from the last Render, each paired with the orders of one merged
    /// price group. A click inside one raises OrderCancelRequested for the whole list.
    /// </summary>
    private readonly List<(SKRect rect, List<Order> orders)> _xButtons = new();
    /// <summary>
    /// Close-button rectangles from the last Render. They are added only for open positions.
    /// </summary>
    private readonly List<(SKRect rect, Position position)> _positionXButtons = new();
    /// <summary>
    /// Row rectangles of order groups that can be dragged, each with the group's own price, which
    /// seeds the drag price. The list is filled only when AllowOrderDrag is on.
    /// </summary>
    private readonly List<(SKRect rect, List<Order> orders, decimal currentPrice)> _draggableOrders = new();

    public event Action<List<Order>>? OrderCancelRequested;
    public event Action<Position>? PositionCloseRequested;
    public event Action<List<Order>, decimal>? OrdersPriceDragCompleted;

    /// <summary>
    /// The reference is set once in the constructor; callers add or remove entries in place. Only
    /// entries with a FilledTime are drawn, and these never feed GetAxisLimits.
    /// </summary>
    public readonly ICollection<Order> FilledOrders;
    /// <summary>
    /// Assigning null stores an empty list, so Render can enumerate without null checks. Positions
    /// and PositionsHistory do the same.
    /// </summary>
    public ICollection<Order> Orders
    {
        get => _orders;
        set => _orders = value ?? new List<Order>();
    }
    public ICollection<Position> Positions
    {
        get => _positions;
        set => _positions = value ?? new List<Position>();
    }
    /// <summary>
    /// Drawn only while Positions is empty.
    /// </summary>
    public ICollection<Position> PositionsHistory
    {
        get => _positionsHistory;
        set => _positionsHistory = value ?? new List<Position>();
    }
    public IAxes Axes
    {
        get => _axes;
        set => _axes = value;
    }
    public bool IsVisible
    {
        get => _isVisible;
        set => _isVisible = value;
    }
    /// <summary>
    /// Hides closed positions only; open positions in the same collection still draw.
    /// </summary>
    public bool PositionsHistoryVisible
    {
        get => _positionsHistoryVisible;
        set => _positionsHistoryVisible = value;
    }
    /// <summary>
    /// Both this flag and ShowFilledOrders in the configuration must be true for fill markers to
    /// draw.
    /// </summary>
    public bool FilledOrdersVisible
    {
        get => _filledOrdersVisible;
        set => _filledOrdersVisible = value;
    }
    public IEnumerable<LegendItem> LegendItems => Array.Empty<LegendItem>();
    
    // Fields
    private ICollection<Order> _orders = new List<Order>();
    private ICollection<Position> _positions = new List<Position>();
    private ICollection<Position> _positionsHistory = new List<Position>();
    private IAxes _axes = new Axes();
    private bool _isVisible = true;
    private bool _positionsHistoryVisible = true;
    private bool _filledOrdersVisible = true;

    private readonly ChartPalette _chartPalette;
    private readonly ChartGenericConfiguration _chartConfiguration;
    private readonly List<VolumedOHLC> _ohlcs;

    /// <summary>
    /// Drag state: TryBeginDrag sets it, UpdateDrag moves the price, CancelDrag clears it.
    /// _draggedOrders is the same list instance stored in _draggableOrders, so Render finds the
    /// dragged group by testing its orders for membership.
    /// </summary>
    private bool _isDragging = false;
    private List<Order>? _draggedOrders = null;
    private decimal _draggedBasePrice = 0;

    /// <summary>
    /// Keeps the candle list by reference, so candles added later show up in the next Render. X
    /// maps to the bottom axis and Y to the right price axis.
    /// </summary>
    public OrderAndPositionsPlottable(List<VolumedOHLC> ohlcs, ChartPalette chartPalette, AxisManager axes, ChartGenericConfiguration cfg)
    {
        _ohlcs = ohlcs;
        _chartPalette = chartPalette;
        _chartConfiguration = cfg;
        FilledOrders = new List<Order>();

        Axes.XAxis = axes.Bottom;
        Axes.YAxis = axes.Right;
    }

    /// <summary>
    /// Draws in three passes: filled-order markers, open-order rows, then positions. The hit-test
    /// lists are cleared before any visibility check, so a hidden or skipped frame leaves no
    /// clickable buttons.
    /// </summary>
    public void Render(RenderPack rp)
    {
        _xButtons.Clear();
        _positionXButtons.Clear();
        _draggableOrders.Clear();

        if (!IsVisible)    
            return;
        
        if (rp?.Canvas is null || rp?.DataRect is null)
            return;

        // Needs at least two candles, because the candle spacing used for marker size comes from
        // the first two.
        if (_ohlcs == null || _ohlcs.Count < 2)
            return;

        if (_chartPalette == null || _chartPalette.PaintText == null)
            return;

        // Visible time range in OADate days. It is swapped when the axis runs backwards, so the
        // range test below works in either direction.
        double minX = Axes.GetCoordinateX(rp.DataRect.Left);
        double maxX = Axes.GetCoordinateX(rp.DataRect.Right);
        if (minX > maxX) (minX, maxX) = (maxX, minX);

        // White cross stroke shared by every cancel and close button.
        using var xPaint = new SKPaint
        {
            Color = new SKColor(255, 255, 255, 235),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.5f,
            IsAntialias = true,
            StrokeCap = SKStrokeCap.Round
        };

        if (FilledOrdersVisible && _chartConfiguration.ShowFilledOrders)
        {
            foreach (var order in FilledOrders.ToList())
            {
                if (!order.FilledTime.HasValue) continue;

                DateTime filledTime = order.FilledTime.Value;
                var filledOADate = filledTime.ToOADate();
                if (filledOADate < minX || filledOADate > maxX)
                    continue;

                // Snaps the fill time to the candle that opened at or before it, so the marker
                // sits on that candle's X.
                int candleIndex = FindCandleIndex(filledTime);
                if (candleIndex < 0) continue;

                var candleDate = _ohlcs[candleIndex].DateTime.ToOADate();
                var pixelX = Axes.GetPixelX(candleDate);
                var pixelY = Axes.GetPixelY((float)order.Price);

                // The spacing of the first two candles stands for every candle. With one-minute
                // candles the delta is 1/1440 day. If neighbouring candles are 10 px apart, the
                // size is max(10 × 0.6, 6) = 6.
                var candleTimeDelta = _ohlcs[1].DateTime.ToOADate() - _ohlcs[0].DateTime.ToOADate();
                var nextCandleX = Axes.GetPixelX(candleDate + candleTimeDelta);
                var currentCandleX = Axes.GetPixelX(candleDate);
                var candleWidth = Math.Max(Math.Abs(nextCandleX - currentCandleX) * 0.6f, 6f);

                // Buy markers point up and sell markers point down. The size is the arrow's
                // half-width.
                DrawOrderMarker(rp.Canvas, pixelX, pixelY, order.Side == TradingOperationType.Buy, candleWidth, _chartPalette);
            }
        }

        // Orders text
        var paint = _chartPalette.PaintText;
        var metrics = paint.FontMetrics;
        // One text row in pixels. It is used as the label height and as the distance below which
        // order groups merge.
        var rowHeight = metrics.Descent - metrics.Ascent + 1;

        if (_chartConfiguration.ShowOrders)
        {
            // Only orders without a fill time count as open here. Filled ones stay in Orders for
            // GetAxisLimits.
            var unfilledOrders = _orders.Where(a => !a.FilledTime.HasValue);

            // Orders with the same price, type and side form one group, whose Amount is the sum of
            // their RemainingQuantity.
            var roundedOrdersGroups = unfilledOrders
                .GroupBy(a => new { a.Price, a.Type, a.Side })
                .Select(a => new OrderGroup
                {
                    Price = a.Key.Price,
                    CommonType = a.Key.Type,
                    CommonSide = a.Key.Side,
                    Amount = a.Sum(b => b.RemainingQuantity),
                    Orders = a.ToList()
                })
                .ToList();

            // Sorted by ascending pixel Y, which is top to bottom on screen, so neighbours in the
            // list are neighbours on the chart.
            roundedOrdersGroups.Sort(CompareGroups);

            var mergedOrdersGroups = new List<OrderGroup>();

            foreach (var currentGroup in roundedOrdersGroups)
            {
                if (mergedOrdersGroups.Count == 0)
                {
                    mergedOrdersGroups.Add(currentGroup);
                    continue;
                }

                var lastMergedGroup = mergedOrdersGroups[mergedOrdersGroups.Count - 1];

                float pixelY1 = Axes.GetPixelY((float)currentGroup.Price);
                float pixelY2 = Axes.GetPixelY((float)lastMergedGroup.Price);
                var diff = Math.Abs(pixelY1 - pixelY2);

                bool isSameType = currentGroup.CommonType == lastMergedGroup.CommonType;
                bool isSameSide = currentGroup.CommonSide == lastMergedGroup.CommonSide;

                // A group that is closer than one text row to the previous merged group, and has
                // the same type and side, is folded into it so the rows don't overlap. Later
                // groups compare against the merged price, so a chain of close groups can collapse
                // into one row.
                if (diff < rowHeight && isSameType && isSameSide)
                {
                    lastMergedGroup.Amount += currentGroup.Amount;
                    // Pairwise mean, not weighted by amount. Merging 100 into 102 gives 101, and a
                    // third group at 104 then gives 102.5.
                    lastMergedGroup.Price = (currentGroup.Price + lastMergedGroup.Price) / 2m;
                    lastMergedGroup.Orders.AddRange(currentGroup.Orders);
                }
                else
                {
                    mergedOrdersGroups.Add(currentGroup);
                }
            }

            foreach (var group in mergedOrdersGroups)
            {
                // A group holding any dragged order is drawn at the live drag price. All other
                // groups stay at their own price.
                decimal currentPrice = _isDragging && _draggedOrders != null && group.Orders.Count > 0 && group.Orders.Any(o => _draggedOrders.Contains(o))
                    ? _draggedBasePrice
                    : group.Price;

                var pixelY = Axes.GetPixelY((float)currentPrice);
                var shortLabel = PriceFormatter.GetOrderShortLabel(group.CommonType, group.Amount, _chartConfiguration.ShowOrdersShortenedLabel);
                // Notional text is amount times the group price, not the drag price. It is empty
                // when the amount is zero or the short label reports no positive amount, and then
                // no right panel is drawn.
                string valueText = group.Amount != 0 && shortLabel.hasPositiveAmount
                    ? $"{PriceFormatter.GetPrice((double)(group.Amount * group.Price))}{SymbolNames.NUSD}"
                    : string.Empty;

                if (_chartConfiguration.ShowOrdersShortenedLabel)
                {
                    // In shortened mode the short label goes in front of the value text, and the
                    // separate left panel is dropped.
                    valueText = $"{shortLabel.shortLabel}{SymbolNames.UpDown}{valueText}";
                }

                var labelWidth = paint.MeasureText(shortLabel.shortLabel);
                var buttonWidth = string.IsNullOrEmpty(valueText) ? 0 : paint.MeasureText(valueText);

                // Each panel is its text width plus 6 px padding on both sides. Example in full
                // mode: a 40 px label and a 60 px value give 52 + 4 + 72 = 128 px in total, ending
                // 6 px from the clip's right edge.
                float xWidthLeftPanel = _chartConfiguration.ShowOrdersShortenedLabel ? 0 : labelWidth + 12f;
                float xWidthRightPanel = buttonWidth == 0 ? 0 : buttonWidth + 12f; 

                float xGap = !_chartConfiguration.ShowOrdersShortenedLabel && xWidthRightPanel > 0 ? 4f : 0f;
                var xWidthTotal = xWidthLeftPanel + xGap + xWidthRightPanel;

                float startX = rp.Canvas.LocalClipBounds.Right - xWidthTotal - 6f;
                float topY = pixelY - rowHeight / 2f;
                float bottomY = pixelY + rowHeight / 2f;


                var bgColor = group.CommonSide == TradingOperationType.Buy ? _chartPalette.PaintPositionLongLabel : _chartPalette.PaintPositionShortLabel;

                if (_chartConfiguration.ShowOrdersHorizontalLine)
                {
                    using var lineDashPaint = new SKPaint
                    {
                        Color = bgColor.Color,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1f,
                        IsAntialias = true,
                        PathEffect = SKPathEffect.CreateDash(new float[] { 4, 3 }, 0)
                    };
                    // The dashed line runs from the plot's left edge to 2 px before the 14 px
                    // cancel button and its 4 px gap.
                    rp.Canvas.DrawLine(rp.DataRect.Left, pixelY, startX - 14f - 4f - 2f, pixelY, lineDashPaint);
                }

                if (_chartConfiguration.AllowOrderDrag && group.Orders.Count > 0)
                {
                    // The drag area spans the whole row, from the data area's left edge to the
                    // right end of the labels.
                    var priceSquareRect = new SKRect(rp.DataRect.Left, topY, startX + xWidthTotal, bottomY);
                    _draggableOrders.Add((priceSquareRect, group.Orders, group.Price));
                }

                // The 14 px square cancel button sits 4 px left of the labels, centred on the
                // price.
                float xRectLeft = startX - 14f - 4f;
                float xRectTop = pixelY - 7;
                var xRect = new SKRect(xRectLeft, xRectTop, xRectLeft + 14, xRectTop + 14);

                rp.Canvas.DrawRoundRect(xRect, 2f, 2f, bgColor);

                float padding = 4f;
                // Two diagonals inset 4 px form the cross.
                rp.Canvas.DrawLine(xRect.Left + padding, xRect.Top + padding, xRect.Right - padding, xRect.Bottom - padding, xPaint);
                rp.Canvas.DrawLine(xRect.Right - padding, xRect.Top + padding, xRect.Left + padding, xRect.Bottom - padding, xPaint);

                if (group.Orders.Count > 0)
                {
                    _xButtons.Add((xRect, group.Orders));
                }

                var labelRect = new SKRect(startX, topY, startX + xWidthLeftPanel, bottomY);

                if (!_chartConfiguration.ShowOrdersShortenedLabel)
                {
                    rp.Canvas.DrawRoundRect(labelRect, 2f, 2f, bgColor);
                    rp.Canvas.DrawText(shortLabel.shortLabel, labelRect.Left + 6f, bottomY - 1f - metrics.Descent, paint);
                }

                if (xWidthRightPanel > 0)
                {
                    float priceStartX = labelRect.Right + xGap;
                    var priceRect = new SKRect(priceStartX, topY, priceStartX + xWidthRightPanel, bottomY);
                    rp.Canvas.DrawRoundRect(priceRect, 2f, 2f, group.CommonSide == TradingOperationType.Buy ? _chartPalette.PaintPositionLongVolume : _chartPalette.PaintPositionShortVolume);
                    rp.Canvas.DrawText(valueText, priceRect.Left + 6f, bottomY - 1f - metrics.Descent, paint);
                }
            }
        }

        // Open positions take precedence; history is used only when there are no open positions at
        // all.
        IEnumerable<Position> positionsToProcess = _positions.Any() ? _positions : _positionsHistory;

        if (!_chartConfiguration.ShowPositions)
            return;

        foreach (var position in positionsToProcess)
        {
            // Closed positions are skipped while history is hidden; the rest are still drawn.
            if (position.IsClosed && !PositionsHistoryVisible)
                continue;

            float positionEntryPrice = (float)position.EntryPrice;

            // Open positions are measured against the last candle's close, closed ones against
            // their closing price.
            var currentPrice = _ohlcs.Last().Close;
            if (position.IsClosed)
            {
                currentPrice = (double)position.ClosingPrice;
            }

            // Pixel bounds of the zone between entry and current price, ordered so the rectangle
            // has positive height.
            float minPositionPrice = Math.Min(Axes.GetPixelY(positionEntryPrice), Axes.GetPixelY(currentPrice));
            float maxPositionPrice = Math.Max(Axes.GetPixelY(positionEntryPrice), Axes.GetPixelY(currentPrice));

            // The zone starts at the latest candle whose low–high range contains the entry price.
            // This matches on price, not time; if no candle matches, the last candle is used.
            int candleIndex = _ohlcs.FindLastIndex(candle => positionEntryPrice >= candle.Low && positionEntryPrice <= candle.High);
            if (candleIndex < 0)
                candleIndex = _ohlcs.Count - 1;

            double candleTimeOADate = _ohlcs[candleIndex].DateTime.ToOADate();
            var pixelX = Axes.GetPixelX(candleTimeOADate);

            var candlePositionEntryPrice = Axes.GetPixelY(positionEntryPrice);
            var candlePosition = Axes.GetPixelY(currentPrice);

            var minCandlePositionPrice = Math.Min(candlePositionEntryPrice, candlePosition);
            var maxCandlePositionPrice = Math.Max(candlePositionEntryPrice, candlePosition);

            bool isLong = position.RealPositionSide == RealPositionSide.Long;
            // For a long, profit means the price is above entry; for a short, below. This picks
            // the zone and badge colours.
            bool isInProfit = isLong ? currentPrice > positionEntryPrice : currentPrice < positionEntryPrice;

            var paintZone = isInProfit ? _chartPalette.PaintPositionLongZone : _chartPalette.PaintPositionShortZone;

            var zonePath = new SKPath { FillType = SKPathFillType.Winding };
            zonePath.AddRect(new SKRect(pixelX, minPositionPrice, rp.DataRect.Right, maxPositionPrice));
            rp.Canvas.DrawPath(zonePath, paintZone);

            rp.Canvas.DrawLine(pixelX, Axes.GetPixelY(positionEntryPrice), rp.DataRect.Right, Axes.GetPixelY(positionEntryPrice), position.RealPositionSide == RealPositionSide.Long ? _chartPalette.PaintPositionLongLine : _chartPalette.PaintPositionShortLine);

            // The closing-price line uses the opposite side's colour, so it stands apart from the
            // entry line.
            if (position is not null && position.IsClosed)
                rp.Canvas.DrawLine(pixelX, Axes.GetPixelY((double)position.ClosingPrice), rp.DataRect.Right, Axes.GetPixelY((double)position.ClosingPrice), position.RealPositionSide == RealPositionSide.Long ? _chartPalette.PaintPositionShortLine : _chartPalette.PaintPositionLongLine);

            // Percent change, with the sign flipped for shorts so a gain is positive. Example:
            // short entry 100, price 95 gives (95 − 100) / 100 × 100 = −5, flipped to 5.00.
            double changeValue = (currentPrice - positionEntryPrice) / positionEntryPrice * 100.0;
            if (!isLong)
                changeValue *= -1.0;

            var positionConfig = _chartConfiguration.PositionIndicatorSideConfigurationModel;

            // With no side configured, labels go on the right.
            bool isShowPositionRight = (positionConfig is not null ? positionConfig.Type : PositionIndicatorSide.Right) == PositionIndicatorSide.Right;

            string labelSideText = isLong ? SymbolNames.LongPos : SymbolNames.ShortPos;
            string percentText = $"{changeValue:F2}{SymbolNames.Percent}";

            // Open positions show current Quantity times entry. Closed ones, and every position in
            // shortened mode, use MaximumQuantity times entry.
            string valueText = !position.IsClosed
                ? $"{position.Quantity * position.EntryPrice}{SymbolNames.NUSD}"
                : $"{position.MaximumQuantity * position.EntryPrice}{SymbolNames.NUSD}";

            if (_chartConfiguration.ShowPositionsShortenedLabel)
            {
                string sideSymbol = isLong ? SymbolNames.TriangleUp : SymbolNames.TriangleDown;
                valueText = $"{sideSymbol}{SymbolNames.UpDown}{position.MaximumQuantity * position.EntryPrice}{SymbolNames.NUSD}";
            }

            var labelSideWidth = paint.MeasureText(labelSideText);
            var percentWidth = paint.MeasureText(percentText);
            var valueWidth = paint.MeasureText(valueText);

            var labelW = labelSideWidth + 12f;
            var percentW = percentWidth + 12f;
            var valueW = valueWidth + 12f;

            var txtHeight = metrics.Descent - metrics.Ascent + 1;

            float leftLabelWidth = 0, rightPercentWidth = 0, rightValueWidth = 0;

            // Right side: panels run leftward from the data edge with 4 px gaps, and each variable
            // holds a panel's left X. Example: right edge 1000, percentW 62 gives 934; valueW 92
            // gives 838; labelW 42 gives 792.
            if (isShowPositionRight)
            {
                rightPercentWidth = rp.DataRect.Right - 4f - percentW;
                rightValueWidth = rightPercentWidth - 4f - valueW;
                // In shortened mode the label isn't drawn, so its slot shares the value panel's X.
                leftLabelWidth = _chartConfiguration.ShowPositionsShortenedLabel ? rightValueWidth : rightValueWidth - 4f - labelW;
            }
            else
            {
                // Left side: label, value and percent run rightward from 4 px inside the data
                // area's left edge.
                float labelStartX = rp.DataRect.Left + 4f;
                if (_chartConfiguration.ShowPositionsShortenedLabel)
                {
                    rightValueWidth = labelStartX;
                    rightPercentWidth = rightValueWidth + valueW + 4f;
                    leftLabelWidth = labelStartX;
                }
                else
                {
                    leftLabelWidth = labelStartX;
                    rightValueWidth = leftLabelWidth + labelW + 4f;
                    rightPercentWidth = rightValueWidth + valueW + 4f;
                }
            }

            // The labels are centred vertically between the entry and current price pixels.
            float yTop = (minCandlePositionPrice + maxCandlePositionPrice) / 2f - txtHeight / 2f;
            float yBottom = yTop + txtHeight;

            var labelRect = new SKRect(leftLabelWidth, yTop, leftLabelWidth + labelW, yBottom);
            var percentRect = new SKRect(rightPercentWidth, yTop, rightPercentWidth + percentW, yBottom);
            var valueRect = new SKRect(rightValueWidth, yTop, rightValueWidth + valueW, yBottom);

            if (!_chartConfiguration.ShowPositionsShortenedLabel)
            {
                rp.Canvas.DrawRoundRect(labelRect, 2f, 2f, isLong ? _chartPalette.PaintPositionLongLabel : _chartPalette.PaintPositionShortLabel);
                rp.Canvas.DrawText(labelSideText, labelRect.Left + 6f, labelRect.Bottom - 1f - metrics.Descent, paint);
            }

            rp.Canvas.DrawRoundRect(percentRect, 2f, 2f, isInProfit ? _chartPalette.PaintPositionLongPercent : _chartPalette.PaintPositionShortPercent);
            rp.Canvas.DrawText(percentText, percentRect.Left + 6f, percentRect.Bottom - 1f - metrics.Descent, paint);

            rp.Canvas.DrawRoundRect(valueRect, 2f, 2f, isInProfit ? _chartPalette.PaintPositionLongPercent : _chartPalette.PaintPositionShortPercent);
            rp.Canvas.DrawText(valueText, valueRect.Left + 6f, valueRect.Bottom - 1f - metrics.Descent, paint);

            // Close buttons go only on open positions, 18 px left of the leftmost drawn panel.
            if (!position.IsClosed)
            {
                float xRectButtonX = _chartConfiguration.ShowPositionsShortenedLabel ? rightValueWidth : leftLabelWidth;
                float xCenterY = (yTop + yBottom) / 2f;
                float xLeft = xRectButtonX - 14f - 4f;

                var xRect = new SKRect(xLeft, xCenterY - 7f, xLeft + 14f, xCenterY + 7f);
                var bgColor = isLong ? _chartPalette.PaintPositionLongLabel : _chartPalette.PaintPositionShortLabel;
                rp.Canvas.DrawRoundRect(xRect, 2f, 2f, bgColor);

                float padding = 4f;
                rp.Canvas.DrawLine(xRect.Left + padding, xRect.Top + padding, xRect.Right - padding, xRect.Bottom - padding, xPaint);
                rp.Canvas.DrawLine(xRect.Right - padding, xRect.Top + padding, xRect.Left + padding, xRect.Bottom - padding, xPaint);

                _positionXButtons.Add((xRect, position));
            }
        }
    }

    /// <summary>
    /// Order cancel buttons are tested before position close buttons. The first hit raises one
    /// event and returns true. Coordinates must be in the same pixel space the canvas used in
    /// Render.
    /// </summary>
    public bool TryHandleClick(float pixelX, float pixelY)
    {
        foreach (var btn in _xButtons)
        {
            var rect = btn.rect;
            var orders = btn.orders;
            if (rect.Contains(pixelX, pixelY))
            {
                OrderCancelRequested?.Invoke(orders);
                return true;
            }
        }

        foreach (var btn in _positionXButtons)
        {
            var rect = btn.rect;
            var position = btn.position;
            if (rect.Contains(pixelX, pixelY))
            {
                PositionCloseRequested?.Invoke(position);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The same hit test as TryBeginDrag, but it changes no state.
    /// </summary>
    public bool IsOverDraggableOrder(float pixelX, float pixelY)
    {
        foreach (var item in _draggableOrders)
        {
            var rect = item.rect;
            if (rect.Contains(pixelX, pixelY))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts a drag on the first row that contains the point. The drag price is seeded with that
    /// group's price, so Render shows no jump.
    /// </summary>
    public bool TryBeginDrag(float pixelX, float pixelY)
    {
        foreach (var item in _draggableOrders)
        {
            var rect = item.rect;
            var orders = item.orders;
            var currentPrice = item.currentPrice;
            if (rect.Contains(pixelX, pixelY))
            {
                _draggedOrders = orders;
                _draggedBasePrice = currentPrice;
                _isDragging = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts pointer Y back to a price through the Y axis; X plays no part. A price of zero or
    /// below is dropped, keeping the last valid price.
    /// </summary>
    public void UpdateDrag(float pixelY)
    {
        if (!_isDragging || _draggedOrders is null) 
            return;

        decimal newPrice = (decimal)Axes.GetCoordinateY(pixelY);
        
        if (newPrice <= decimal.Zero)
            return;

        _draggedBasePrice = newPrice;
    }

    /// <summary>
    /// State is cleared before the event fires, so a handler that triggers a Render sees no active
    /// drag. With no drag in progress, nothing is raised.
    /// </summary>
    public void EndDrag()
    {
        if (!_isDragging || _draggedOrders == null)
        {
            CancelDrag();
            return;
        }

        var dragged = _draggedOrders;
        var finalPrice = _draggedBasePrice;

        CancelDrag();

        OrdersPriceDragCompleted?.Invoke(dragged, finalPrice);
    }

    public void CancelDrag()
    {
        _isDragging = false;
        _draggedOrders = null;
        _draggedBasePrice = 0;
    }

    // Helper methods
    int FindCandleIndex(DateTime time)
    {
        // Binary search for the last candle that opened at or before the time; candles must be in
        // time order. Times before the first candle map to 0. Example: candles at 10:00, 10:05 and
        // 10:10 with time 10:07 end with right = 1.
        if (_ohlcs.Count == 0) return -1;
        if (_ohlcs.Count == 1) return 0;

        int left = 0;
        int right = _ohlcs.Count - 1;

        while (left <= right)
        {
            int mid = (left + right) / 2;
            if (_ohlcs[mid].DateTime <= time)
                left = mid + 1;
            else
                right = mid - 1;
        }

        if (right < 0) return 0;
        if (right >= _ohlcs.Count) return _ohlcs.Count - 1;

        return right;
    }

    /// <summary>
    /// The limits cover only filled orders in Orders, not FilledOrders. Price padding is 0.1% of
    /// the highest price, so a maximum of 50000 gives 50 on each side. With no filled orders, no
    /// limits are returned.
    /// </summary>
    public AxisLimits GetAxisLimits()
    {
        var filledOrders = Orders.Where(a => a.FilledTime.HasValue).ToList();
        if (filledOrders.Count == 0)
            return AxisLimits.NoLimits;

        // The X limits span the earliest to the latest fill time, in OADate days.
        double xMin = filledOrders.Min(a => a.FilledTime!.Value.ToOADate());
        double xMax = filledOrders.Max(a => a.FilledTime!.Value.ToOADate());

        decimal yMin = filledOrders.Min(a => a.Price);
        decimal yMax = filledOrders.Max(a => a.Price);

        double padding = 0.001 * (double)yMax;
        return new AxisLimits(xMin, xMax, (double)(yMin - (decimal)padding), (double)(yMax + (decimal)padding));
    }

    /// <summary>
    /// A four-point arrow: the tip is size above centre, the outer corners size below and to each
    /// side, and the notch a quarter size below centre. Sells mirror it vertically. Palette paints
    /// are cloned, so adding the corner effect leaves the shared paints untouched.
    /// </summary>
    void DrawOrderMarker(SKCanvas canvas, float centerX, float centerY, bool isBuy, float size, ChartPalette palette)
    {
        var path = new SKPath();
        if (isBuy)
        {
            path.MoveTo(centerX, centerY - size);
            path.LineTo(centerX - size, centerY + size);
            path.LineTo(centerX, centerY + size / 4f);
            path.LineTo(centerX + size, centerY + size);
        }
        else
        {
            path.MoveTo(centerX, centerY + size);
            path.LineTo(centerX - size, centerY - size);
            path.LineTo(centerX, centerY - size / 4f);
            path.LineTo(centerX + size, centerY - size);
        }
        path.Close();

        using var cornerEffect = SKPathEffect.CreateCorner(6f);

        using var fill = (isBuy
            ? palette.PaintBuyFilledOrder
            : palette.PaintSellFilledOrder).Clone();
        fill.PathEffect = cornerEffect;
        canvas.DrawPath(path, fill);

        using var stroke = palette.PaintBorder.Clone();
        stroke.StrokeWidth = 1f;
        stroke.Style = SKPaintStyle.Stroke;
        stroke.PathEffect = cornerEffect;
        canvas.DrawPath(path, stroke);
    }

    private int CompareGroups(OrderGroup a, OrderGroup b)
    {
        // Ascending pixel Y, so a higher price sorts first on a normal Y axis.
        return Axes.GetPixelY((float)a.Price).CompareTo(Axes.GetPixelY((float)b.Price));
    }

    /// <summary>
    /// Mutable, so merging can change Price, Amount and Orders of the last group in place.
    /// </summary>
    private sealed class OrderGroup
    {
        public decimal Price;
        public CommonOrderType CommonType;
        public TradingOperationType CommonSide;
        public decimal Amount;
        public List<Order> Orders = new();
    }
}
