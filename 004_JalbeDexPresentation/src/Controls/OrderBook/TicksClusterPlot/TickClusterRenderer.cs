/*
 * A ScottPlot plottable that draws tick clusters on a time-by-price plot. For each column the
 * processor returns for the visible time range, it draws one row per visible price whose width
 * follows its quantity. It also draws a background block to the right of the column, an optional
 * candle-body line in an 8-pixel strip at the column's left edge, and a highlight on one row. Info
 * bars (timespan, delta, total) are stacked up from the bottom of the data area for every column.
 * The renderer reports no axis limits and no legend items, so it never changes autoscaling. The
 * two price fields are shared between the row loop and the background block of the same column.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public class TickClusterRenderer: IPlottable
{
    private readonly OrderBookAdapter _orderBookAdapter;
    private readonly OrderBookPalette _orderBookPalette;
    private readonly TickClusterProcessor _tickClusterProcessor;
    
    private const float ClusterBorderLineWidth = 3f;

    /// <summary>
    /// Reset for each column and then narrowed over its rows: this field ends as the lowest row
    /// coordinate, no higher than the top axis limit.
    /// </summary>
    private double _maxPrice;
    
    /// <summary>
    /// Ends as the highest row coordinate, no lower than the bottom axis limit; the two fields
    /// bound the background block.
    /// </summary>
    private double _minPrice;

    public bool IsVisible { get; set; } = true;
    
    public IAxes Axes { get; set; } = new Axes();
    
    public IEnumerable<LegendItem> LegendItems => LegendItem.None;
    
    /// <summary>
    /// Default limits keep this plottable out of automatic axis scaling.
    /// </summary>
    public AxisLimits GetAxisLimits() => default;

    public TickClusterRenderer(OrderBookAdapter adapter, TickClusterProcessor processor)
    {
        _orderBookAdapter = adapter;
        
        _orderBookPalette = adapter.OrderBookPalette;
        
        _tickClusterProcessor = processor;
    }
    
    public void Render(RenderPack rp)
    {
        // Nothing can be placed until both axes are assigned.
        if (Axes.YAxis == null || Axes.XAxis == null)
            return;

        // Only columns overlapping the current x range are fetched.
        var clustersData = _tickClusterProcessor.GetDisplayedTickClustersOnUi((Axes.XAxis.Min, Axes.XAxis.Max));
        
        var roundFontSize = 8;
        
        // Converts 8 pixels into x-axis units, giving the width of the strip kept at each column's
        // left edge.
        var realPixelWidth = Axes.GetCoordinateX(roundFontSize) - Axes.GetCoordinateX(0);
        
        // X-axis units per unit of quantity: the column width left after the strip, divided by the
        // fill limit. With interval 60, strip 4 and limit 100, this is 0.56, so quantity 50 spans
        // 28 units.
        var cellWidth = (_orderBookAdapter.ClusterTimeInterval - realPixelWidth) / (double)_orderBookAdapter.ClusterFillLimit;
        
        // Bottom pixel of the data area; the info bars are stacked upward from here.
        var yPriceRowSize = rp.DataRect.Bottom;
        
        var hasPnlLine = _orderBookAdapter.GenericConfiguration.OrderBookPnlStyle == OrderBookPnlStyle.Line &&
                         _orderBookAdapter.GenericConfiguration.OrderBookPnlPosition == OrderBookTradePanelPosition.Bottom &&
                         _orderBookAdapter.HasPosition;
        
        // When a PnL line is drawn at the bottom for an open position, the info bars move 22 px up
        // to clear it.
        var offsetForDashLine = hasPnlLine ? 22f : 0f;

        var yLimits = (Axes.YAxis.Min, Axes.YAxis.Max);

        // Pixel height of one price row, measured as the screen distance covered by one RowSize
        // step on the y axis.
        var priceRowHeight = MathF.Abs(Axes.GetPixelY(yLimits.Min + PlotUtilities.RowSize) - Axes.GetPixelY(yLimits.Min));
        
        foreach (var column in clustersData)
        {
            var x = Axes.GetPixelX(column.StartUtcTradeTime);
            var xx = Axes.GetPixelX(column.UtcEndTradeTime);

            // Columns without values get no rows, but their info bar is still drawn.
            if (column.HasValue)
            {
                RenderCluster(rp, column, x, xx, roundFontSize, realPixelWidth, priceRowHeight, cellWidth, yLimits, column.MaxQuantity);
            }

            RenderClusterInfoBar(rp, column, x, xx, priceRowHeight,  yPriceRowSize - offsetForDashLine);
        }
    }

    private void RenderCluster(
        RenderPack rp, 
        TickClusterColumn column, 
        float x, 
        float xx, 
        float rowSize,
        double realPixelWidth, 
        float priceRowHeight,
        double cellWidth, 
        (double Min, double Max) yLimits, 
        decimal maxQuantity)
    {
        // Both bounds start at the axis limits and are narrowed below; they are consumed when the
        // background block is drawn after the loop.
        _maxPrice = yLimits.Max;
        _minPrice = yLimits.Min;

        if (_orderBookAdapter.GenericConfiguration.FillClusterByLargestVolume)
        {
            // Scales rows so that the largest quantity fills the column. With interval 60, strip 4
            // and max 28, the scale is 2, and a row of 28 reaches the full width. A zero maximum
            // keeps the fill-limit scale.
            if (maxQuantity > 0)
            {
                cellWidth = (_orderBookAdapter.ClusterTimeInterval - realPixelWidth) / (double)maxQuantity;
            }
        }
        
        foreach (var cell in column.DisplayedRows.Values)
        {
            var y = Axes.GetPixelY(cell.YCoordinate);

            // The bounds are updated before the visibility test, so rows outside the view still
            // stretch the background block.
            _maxPrice = Math.Min(cell.YCoordinate, _maxPrice);
            
            _minPrice = Math.Max(cell.YCoordinate, _minPrice);

            if (cell.YCoordinate < yLimits.Min || cell.YCoordinate > yLimits.Max)
                continue;
            
            // With step scaling, quantity is first expressed in precision steps: quantity 5, step
            // 0.5 and cellWidth 2 give 10 × 2 = 20 units.
            var rowWidth = _orderBookAdapter.GenericConfiguration.ScaleVolumesWithStep 
                ? cell.Quantity / _orderBookAdapter.PrecisionStep * (decimal)cellWidth 
                : cell.Quantity * (decimal)cellWidth;
            
            SKPaint rowPaint;
            
            float rightX;
            
            // Opacity rows span the whole interval and take a delta-based paint. Fill rows use
            // fixed bid or ask paints and a quantity-based width. Any other type uses delta paint
            // with quantity width. The Math.Min clamp keeps a row inside its column.
            switch (_orderBookAdapter.TickClusterRenderType)
            {
                case TickClusterRenderType.Opacity:
                {
                    rowPaint = _orderBookPalette.GetPaintClusterRow(cell.Type, cell.DeltaAbs);
                    
                    rightX = Axes.GetPixelX( column.StartUtcTradeTime + _orderBookAdapter.ClusterTimeInterval );

                    break;
                }
                case TickClusterRenderType.Fill:
                {
                    rowPaint = cell.Type switch
                    {
                        OrderType.Bid => _orderBookPalette.ClusterPaintBidFill,
                        OrderType.Ask => _orderBookPalette.ClusterPaintAskFill,
                        _ => _orderBookPalette.ClusterPaintBidFill
                    };
                    
                    var relativeX = column.StartUtcTradeTime + realPixelWidth + Math.Min((double)rowWidth, _orderBookAdapter.ClusterTimeInterval - realPixelWidth);
                    
                    rightX = Axes.GetPixelX(relativeX);
                    
                    break;
                }
                default:
                {
                    rowPaint = _orderBookPalette.GetPaintClusterRow(cell.Type, cell.DeltaAbs);
                    
                    var relativeX = column.StartUtcTradeTime + realPixelWidth + Math.Min((double)rowWidth, _orderBookAdapter.ClusterTimeInterval - realPixelWidth);
                    
                    rightX = Axes.GetPixelX(relativeX);
                    
                    break;
                }
            }

            // Rows start after the 8-pixel strip so they do not cover the body line.
            RendererUtilities.RenderRoundRow(rp.Canvas, rowPaint, x + rowSize, rightX, priceRowHeight, y);

            // Rows without a value show no label.
            if (!cell.HasValue)
                continue;
            
            var textPaint = cell.Type == OrderType.Bid
                ? _orderBookPalette.ClusterBidRowTextPaint 
                : _orderBookPalette.ClusterAskRowTextPaint;
            
            RendererUtilities.RenderOrderBookText(rp.Canvas, textPaint, x + 3f + rowSize, y, cell.Text, Alignment.MiddleLeft);
        }

        // The block starts 1 px right of the column end and is one column-width wide, less 2 px.
        // It spans the tracked row range in the plot background colour.
        RendererUtilities.RenderRoundRectangle(
            rp.Canvas, 
            _orderBookPalette.PlotPaintBackgroundFill, 
            xx + 1, 
            xx + (xx - x) - 2,
            Axes.GetPixelY(_maxPrice), 
            Axes.GetPixelY(_minPrice), 
            priceRowHeight
        );

        SKPaint linePaint;
        
        // The body line uses the bid paint when the first tick coordinate is not above the last,
        // and the ask paint otherwise.
        if (column.YFirstTick <= column.YLastTick)
        {
            linePaint = _orderBookPalette.ClusterPaintBidFill;
        }
        else
        {
            linePaint = _orderBookPalette.ClusterPaintAskFill;
        }
        
        if (_orderBookAdapter.GenericConfiguration.ShowClusterCandleBodyLine)
        {
            // Drawn inside the left strip with a 2 px inset on each side, from the first tick to
            // the last.
            RendererUtilities.RenderRoundRectangle(
                rp.Canvas,
                linePaint,
                x + 2,
                x + rowSize - 2,
                Axes.GetPixelY(Math.Min(column.YFirstTick, column.YLastTick)),
                Axes.GetPixelY(Math.Max(column.YFirstTick, column.YLastTick)),
                priceRowHeight
            );
        }

        // Only these two styles add a border; any other value draws none.
        switch (_orderBookAdapter.GenericConfiguration.ClusterHighlightBorderStyle)
        {
            case ClusterHighlightBorderStyle.HighlightLatestTick:
            {
                RendererUtilities.RenderRoundRow(
                    rp.Canvas,
                    _orderBookPalette.ClusterPaintBorderStroke,
                    x,
                    Axes.GetPixelX(column.UtcEndTradeTime),
                    priceRowHeight,
                    Axes.GetPixelY(column.YLastTick),
                    rowSize
                );
                
                break;
            }
            case ClusterHighlightBorderStyle.HighlightLargestVolume:
            {
                // MaxBy gives null for a column with no displayed rows, which the check below
                // handles.
                var maxVolumeRow = column.DisplayedRows.Values.MaxBy(v => v.Quantity);

                if (maxVolumeRow != null)
                {
                    RendererUtilities.RenderRoundRow(
                        rp.Canvas,
                        _orderBookPalette.ClusterPaintBorderStroke,
                        x,
                        Axes.GetPixelX(column.UtcEndTradeTime),
                        priceRowHeight,
                        Axes.GetPixelY(maxVolumeRow.YCoordinate),
                        rowSize
                    );
                }

                break;
            }
        }
    }

    private void RenderClusterInfoBar(RenderPack rp, TickClusterColumn column, float x, float xx, float rowSize, float y)
    {
        // The first bar is centred half a row plus 2 px above the bottom. Each further enabled bar
        // sits one row higher: with a 16 px row and y 500, the bars sit at 490, 474 and 458.
        var middleY = y - rowSize * 0.5f - 2f;
        
        var interval = 0;

        if (_orderBookAdapter.GenericConfiguration.ShowClusterInfoTimespan)
        {
            RenderClusterInfoBar(rp.Canvas, _orderBookPalette.ClusterPaintInfoDateBackground, _orderBookPalette.ClusterPaintInfoDateText,
                column.DateText, x, xx, rowSize, middleY - interval * rowSize);
            
            interval += 1;
        }
        
        if (_orderBookAdapter.GenericConfiguration.ShowClusterInfoDelta)
        {
            // Colours follow the column side; any other side falls back to bid colours.
            var deltaBackgroundPaint = column.Type switch 
            {
                OrderType.Bid => _orderBookPalette.ClusterPaintInfoBidBackground,
                OrderType.Ask => _orderBookPalette.ClusterPaintInfoAskBackground,
                _ => _orderBookPalette.ClusterPaintInfoBidBackground
            };
            
            var deltaTextPaint = column.Type switch 
            {
                OrderType.Bid => _orderBookPalette.ClusterPaintInfoBidText,
                OrderType.Ask => _orderBookPalette.ClusterPaintInfoAskText,
                _ => _orderBookPalette.ClusterPaintInfoBidText
            };
            
            RenderClusterInfoBar(rp.Canvas, deltaBackgroundPaint, deltaTextPaint,
                column.DifferenceOfValuesText, x, xx, rowSize, middleY - interval * rowSize);
            
            interval += 1;
        }
        
        if (_orderBookAdapter.GenericConfiguration.ShowClusterInfoTotal)
        {
            RenderClusterInfoBar(rp.Canvas, _orderBookPalette.ClusterPaintInfoTotalBackground, _orderBookPalette.ClusterPaintInfoTotalText,
                column.SumOfAllValuesText, x, xx, rowSize, middleY - interval * rowSize);
            
            interval += 1;
        }
    }

    private void RenderClusterInfoBar(SKCanvas canvas, SKPaint backgroundPaint, SKPaint textPaint, string text, 
        float x, float xx, float rowSize, float y)
    {
        // Background spans the full column from x to its end, with the text inset by 3 px.
        RendererUtilities.RenderRow(canvas, backgroundPaint,
            x, xx,             
            rowSize, y
        );
        
        RendererUtilities.RenderOrderBookText(canvas, textPaint, x + 3f, y, text, Alignment.MiddleLeft);
    }
}
