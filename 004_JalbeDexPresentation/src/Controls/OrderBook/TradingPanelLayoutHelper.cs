using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Controls.OrderBook;

/// <summary>
/// Splits an order book's trading panel row: the profit panel sits in the left host, the right host
/// mirrors the width of the tools panel so the tools stay centred, and both roots are pushed down
/// by the height of a profit line shown above them.
/// </summary>
internal static class TradingPanelLayoutHelper
{
    public static void ApplyTradingPanelSplitLayout(Grid targetHost, Grid mirrorHost, FrameworkElement sourcePanel,
        FrameworkElement targetRoot, FrameworkElement mirrorRoot, double pushMarginHeight)
    {
        // The tools panel's own width is left to it; the two sides take the wider of the two roots.
        var sideWidth = Math.Max(targetRoot.ActualWidth, mirrorRoot.ActualWidth);
        targetHost.MinWidth = sideWidth;
        mirrorHost.MinWidth = sideWidth;

        var margin = new Thickness(0, pushMarginHeight, 0, 0);
        if (targetRoot.Margin != margin)
            targetRoot.Margin = margin;
        if (mirrorRoot.Margin != margin)
            mirrorRoot.Margin = margin;
    }
}
