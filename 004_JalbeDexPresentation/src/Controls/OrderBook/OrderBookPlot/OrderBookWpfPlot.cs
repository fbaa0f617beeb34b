/*
 * Keeps the order book plot's vertical window tracking the adapter's best bid coordinate, where a
 * coordinate of zero means no data yet. A snapshot centers the axes on the rounded best bid, sizes
 * the row count from the parent height, applies the snapshot and hooks a pre-render handler that
 * re-aligns the view every frame. ScrollToCurrentPrice instead pans step by step toward the best
 * bid, and Reset unhooks the per-frame handler so the view stays where it is left.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using ScottPlot;
using ScottPlot.Rendering;
using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

/// <summary>
///     A wpf control that is simply a plot.
///     The benefit of this control is that it allows us to control the timing of the rendering and decouple the model logic from the GUI.
/// </summary>
public sealed class OrderBookWpfPlot : BaseOrderBookWpfPlot
{
    private readonly OrderBookAdapter _orderBookAdapter;
    public bool IsAutoScrolling;
    /// <summary>
    /// Stays false until a nonzero best bid is seen, and goes back to false whenever the best bid
    /// is zero, so the next nonzero value jumps straight to it.
    /// </summary>
    private bool _isFirstUpdate;

    /// <summary>
    ///     Creates an instance of an OrderBookWpfPlot given the provided Adapter and other parameters.
    /// </summary>
    public OrderBookWpfPlot(HotkeysGroup hotkeysGroup, OrderBookAdapter orderBookAdapter, OrderBookActionNotificationManager orderBookActionNotificationManager) : base(orderBookAdapter)
    {
        BaseOrderBookInteraction = new OrderBookInteraction(this, orderBookAdapter, hotkeysGroup, orderBookActionNotificationManager);
        _orderBookAdapter = orderBookAdapter;
        ApplyThemeColors();

        ApplyGridInterval(10);
    }

    /// <summary>
    ///     This method removes the adjustment axes method, allowing us to refresh the page wherever we want.
    /// </summary>
    public void Reset()
    {
        Plot.RenderManager.PreRenderLock -= MaintainBestBidVerticalCenter;
    }

    public void ApplyPrecision()
    {
        if (SavedHeight is not null)
        {
            SetYSpanRule(SavedHeight.Value);
        }

        ApplyGridInterval(10);
        MaintainPanelOrientationBorders(_orderBookAdapter.BestBidCoordinate);
    }

    /// <summary>
    ///     Every frame, this method checks a coordinate and allows us to see that coordinate at the exact center of the screen.
    /// </summary>
    /// <param name="coordinate">Our reference point</param>
    private void MaintainPanelOrientationBorders(double coordinate)
    {
        // The window spans 73 units around the coordinate, e.g. 500 gives limits 463 to 536.
        Plot.Axes.SetLimits(bottom: coordinate - 37, top: coordinate + 36);
    }

    protected override void SetYSpanRule(double height)
    {
        base.SetYSpanRule(height);
        // The row count is the span rule's YSpan truncated toward zero, so a YSpan of 42.7 gives
        // 42 rows.
        OrderBookAdapter.RowsCount = (int)MaximumSpanRule.YSpan;
    }

    public override void ApplyThemeColors()
    {
        base.ApplyThemeColors();
        Refresh();
    }

    public bool ScrollToCurrentPrice()
    {
        if (_orderBookAdapter.BestBidCoordinate == 0)
        {
            _isFirstUpdate = false;
            return false;
        }

        if (!_isFirstUpdate && _orderBookAdapter.BestBidCoordinate != 0)
        {
            _isFirstUpdate = true;
            MaintainBestBidVerticalCenter();
            return true;
        }

        if (_orderBookAdapter.SharedOrderBookAdapter.IsForcedCentering)
        {
            MaintainBestBidVerticalCenter();
            return true;
        }

        // Outside forced centering, the best bid may drift up to 30% of the visible span from the
        // center before panning starts, e.g. a span of 73 allows 21.9.
        var allowableDeviation = Plot.Axes.GetLimits().YRange.Span * 0.3;
        var pointer = _orderBookAdapter.BestBidCoordinate - Plot.Axes.GetLimits().VerticalCenter;

        if (Math.Abs(pointer) < allowableDeviation) return true;
        // The pan step grows with distance: a pointer of 3000 gives 0.1 + Math.Round(1.5, 1) =
        // 1.6, and any pointer under 100 gives 0.1.
        var panElement = 0.1 + Math.Round(Math.Abs(pointer) / 2000, 1);
        if (pointer > 0)
        {
            BaseOrderBookInteraction.PanUp(panElement);
        }
        else
        {
            BaseOrderBookInteraction.PanDown(panElement);
        }

        // False tells the caller the best bid is still outside the band, so it must call again to
        // keep panning.
        return false;
    }

    private void MaintainBestBidVerticalCenter()
    {
        if (_orderBookAdapter.BestBidCoordinate == 0) return;
        if (_orderBookAdapter.SharedOrderBookAdapter.IsForcedCentering)
        {
            MaintainPanelOrientationBorders(_orderBookAdapter.BestBidCoordinate);
            return;
        }

        var allowableDeviation = Plot.Axes.GetLimits().YRange.Span * 0.3;
        var pointer = _orderBookAdapter.BestBidCoordinate - Plot.Axes.GetLimits().VerticalCenter;

        // Instead of centering, the window is moved only far enough that the best bid sits on the
        // edge of the 30% band, on the side it drifted toward.
        if (Math.Abs(pointer) < allowableDeviation) return;
        if (pointer > 0)
        {
            MaintainPanelOrientationBorders(_orderBookAdapter.BestBidCoordinate - allowableDeviation);
        }
        else
        {
            MaintainPanelOrientationBorders(_orderBookAdapter.BestBidCoordinate + allowableDeviation);
        }
    }

    private void MaintainBestBidVerticalCenter(object? sender, EventArgs e)
    {
        // Skips re-aligning while the user hovers over the book (unless centering is forced) or
        // while auto-scrolling, so manual scrolling isn't overridden each frame.
        if (OrderBookAdapter is { IsMouseOver: true, SharedOrderBookAdapter.IsForcedCentering: false } || IsAutoScrolling) return;
        MaintainBestBidVerticalCenter();
    }

    public void SnapshotAddedAction(ISymbolOrderBook book, WpfOrderBookControl parent, Action? onAxesAligned = null)
    {
        // All plot and axis changes are queued on the control's dispatcher, so the caller need not
        // be on the UI thread.
        Dispatcher.InvokeAsync(() =>
        {
            MaintainPanelOrientationBorders(OrderBookUtilities.RoundPriceToCoordinate(book.BestBid.Price, OrderBookAdapter.Precision));

            // A zero height means the parent isn't laid out yet, so the span rule and row count
            // are left unchanged.
            if (parent.ActualHeight > 0)
            {
                SetYSpanRule(parent.ActualHeight);
            }

            _orderBookAdapter.ApplyOrderBookSnapshotSync();

            ApplyGridInterval(10);
            // Removing before adding keeps repeated snapshots from subscribing the handler more
            // than once.
            Plot.RenderManager.PreRenderLock -= MaintainBestBidVerticalCenter;
            Plot.RenderManager.PreRenderLock += MaintainBestBidVerticalCenter;
            Refresh();
            // Runs only after the axes are set and the plot refreshed.
            onAxesAligned?.Invoke();
        });
    }
}
