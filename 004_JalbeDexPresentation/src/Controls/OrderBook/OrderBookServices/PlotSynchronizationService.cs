/*
 * Keeps the vertical range of the order book, trade tick and tick cluster plots aligned.
 * InitializePlotSynchronization subscribes to each plot's AxisLimitsChanged event. When one plot
 * changes, its Y limits are copied to the other two, and each of those is refreshed only if its
 * limits actually moved. A guard field marks which plot is driving the sync while it runs.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using ScottPlot;
using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;

public class PlotSynchronizationService
{
    private readonly WpfOrderBookControl _parent;
    private readonly OrderBookBase.OrderBookAdapter _adapter;
    private PlotType _activePlotType = PlotType.None;
    /// <summary>
    /// Top Y limit last acted on; a change with the same top, such as a horizontal pan, is ignored
    /// even if the bottom moved.
    /// </summary>
    private double? _lastTop;

    public PlotSynchronizationService(WpfOrderBookControl parent, OrderBookBase.OrderBookAdapter adapter)
    {
        _parent = parent;
        _adapter = adapter;
    }

    public void InitializePlotSynchronization()
    {
        _parent.OrderBookWpfPlot.Plot.RenderManager.AxisLimitsChanged += OnOrderBookAxisLimitsChanged;
        _parent.TradeTicksWpfPlot.Plot.RenderManager.AxisLimitsChanged += OnTradeTicksAxisLimitsChanged;
        _parent.TicksClusterWpfPlot.Plot.RenderManager.AxisLimitsChanged += OnTicksClusterAxisLimitsChanged;
    }

    private void OnAxisLimitsChanged(BaseOrderBookWpfPlot sender, PlotType plotType, RenderDetails renderDetails)
    {
        // Returning while _activePlotType is set stops a plot whose limits this sync changes from
        // starting another sync.
        if (_activePlotType != PlotType.None
            || plotType == PlotType.None
            || _lastTop == renderDetails.AxisLimits.Top)
        {
            return;
        }

        _lastTop = renderDetails.AxisLimits.Top;
        _activePlotType = plotType;
        SynchronizePlot(sender, _parent.OrderBookWpfPlot, PlotType.OrderBook, plotType);
        SynchronizePlot(sender, _parent.TradeTicksWpfPlot, PlotType.Tick, plotType);
        SynchronizePlot(sender, _parent.TicksClusterWpfPlot, PlotType.TickCluster, plotType);
        sender.UpdateHighlightedPrice();
        // Reset so the next change on any plot can drive a sync again.
        _activePlotType = PlotType.None;
    }

    private void SynchronizePlot(IPlotControl sender, IPlotControl target, PlotType targetPlotType, PlotType currentPlotType)
    {
        if (_activePlotType != currentPlotType || targetPlotType == currentPlotType)
        {
            return;
        }

        var limitsBefore = target.Plot.Axes.GetLimits();
        // Only Y is copied; each plot keeps its own X range.
        target.Plot.Axes.SetLimitsY(sender.Plot.Axes.GetLimits());
        var limitsAfter = target.Plot.Axes.GetLimits();

        // Comparing limits before and after skips a redraw when the target already shows that
        // range.
        if (limitsBefore != limitsAfter)
        {
            target.Refresh();
        }
    }

    private void OnOrderBookAxisLimitsChanged(object? sender, RenderDetails e)
    {
        OnAxisLimitsChanged(_parent.OrderBookWpfPlot, PlotType.OrderBook, e);
    }

    private void OnTradeTicksAxisLimitsChanged(object? sender, RenderDetails e)
    {
        OnAxisLimitsChanged(_parent.TradeTicksWpfPlot, PlotType.Tick, e);
    }

    private void OnTicksClusterAxisLimitsChanged(object? sender, RenderDetails e)
    {
        OnAxisLimitsChanged(_parent.TicksClusterWpfPlot, PlotType.TickCluster, e);
    }
}
