/*
 * Cluster plot whose horizontal span depends on the control width, the cluster time interval and
 * the cluster width setting. The right edge is held at the latest trade time plus one interval by
 * a maximum-boundary rule. Size changes recompute the span rules from the new size and save it, so
 * later interval or precision changes can reapply them. TrySetLimits moves the view only after the
 * adapter flags a new latest trade time, and then clears the flag.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.Interactivity;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public sealed class TicksClusterWpfPlot : BaseOrderBookWpfPlot 
{
    private readonly OrderBookAdapter _orderBookAdapter;
    
    /// <summary>
    /// Created with zero limits and updated in UpdateAxisLimits, so the view cannot pan past the
    /// newest column.
    /// </summary>
    private readonly MaximumBoundary _rightBoundaryRule;
    
    /// <summary>
    /// The x span last computed by SetXSpanRule, reused as the visible width when limits are set.
    /// </summary>
    private double _maxSpanRuleXSpan;

    public TicksClusterWpfPlot(HotkeysGroup hotkeysGroup, OrderBookAdapter orderBookAdapter, OrderBookActionNotificationManager orderBookActionNotificationManager) : base(orderBookAdapter)
    {
        BaseOrderBookInteraction = new TicksClusterInteraction(this, orderBookAdapter, hotkeysGroup, orderBookActionNotificationManager);

        _orderBookAdapter = orderBookAdapter;
        
        ApplyThemeColors();
        
        ApplyGridInterval();
        
        _rightBoundaryRule = new MaximumBoundary(Plot.Axes.Bottom, Plot.Axes.Right, new AxisLimits(0, 0, 0, 0));
        
        Plot.Axes.Rules.Add(_rightBoundaryRule);
        
        UserInputProcessor.UserActionResponses.Add(UserInputProcessor.DefaultUserResponses()[1]);
    }
    
    public void Reset()
    {
        
    }
    
    public void ApplyPrecision()
    {
        // Without a saved height, nothing is applied until the first resize.
        if (SavedHeight.HasValue) 
            SetYSpanRule(SavedHeight.Value);
    }

    /// <summary>
    /// Marshalled to the main thread because it changes axis rules and limits.
    /// </summary>
    public void ApplyTimeInterval() => Executor.UseMainThread(() => 
    {
        if (SavedWidth.HasValue)
            SetXSpanRule(SavedWidth.Value); 
        
        ApplyGridInterval();
        
        UpdateAxisLimits();
    });
    
    private void UpdateAxisLimits()
    {
        // One interval past the latest trade time, so the current column is fully visible at the
        // right edge.
        var latestCandleUtcStartTime = OrderBookAdapter.LatestTradeTime + OrderBookAdapter.ClusterTimeInterval;

        Executor.UseMainThread(() =>
        {
            // The left edge is the right edge minus the saved span.
            Plot.Axes.SetLimits(latestCandleUtcStartTime - _maxSpanRuleXSpan, latestCandleUtcStartTime);

            _rightBoundaryRule.Limits = new AxisLimits(0, latestCandleUtcStartTime, 0, 0);
        });
    }
    
    public override void ApplyThemeColors()
    {
        base.ApplyThemeColors();
        
        Refresh();
    }

    private void SetXSpanRule(double plotWidth)
    {
        // For example, width 1200, interval 60 and ClusterWidth 0.5 give 1200 × 60 / 600 × 0.5 =
        // 60 x-units.
        _maxSpanRuleXSpan = plotWidth * OrderBookAdapter.ClusterTimeInterval / 600d * _orderBookAdapter.ClusterWidth;

        // Setting the minimum and maximum span to the same value locks the visible time width.
        MaximumSpanRule.XSpan = _maxSpanRuleXSpan;
        MinimumSpanRule.XSpan = _maxSpanRuleXSpan;
    }

    protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
    {
        if (sizeInfo.HeightChanged)
        {
            SavedHeight = sizeInfo.NewSize.Height;
            SetYSpanRule(sizeInfo.NewSize.Height);
        }
        
        if (sizeInfo.WidthChanged)
        {
            SavedWidth = sizeInfo.NewSize.Width;
            // A width change resets both the span and the limits, so the right edge stays on the
            // latest column.
            SetXSpanRule(SavedWidth.Value);
            
            UpdateAxisLimits();
        }
        
        base.OnRenderSizeChanged(sizeInfo);
    }

    public void TrySetLimits()
    {
        // Skipped until the adapter reports a new latest trade time; the flag is cleared
        // afterwards so the limits are set once per update.
        if (!_orderBookAdapter.IsLatestTimeUpdated)
            return;

        UpdateAxisLimits();
        
        _orderBookAdapter.IsLatestTimeUpdated = false;
    }
}
