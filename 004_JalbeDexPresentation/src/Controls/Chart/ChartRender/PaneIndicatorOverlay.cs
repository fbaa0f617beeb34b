/*
 * Draws nothing in the normal render pass. After the other plottables have rendered, it hands the
 * render pack to the candlestick plot so that plot can paint its pane overlay on top; hiding it
 * skips that call.
 */
using System.Collections.Generic;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

public sealed class PaneIndicatorOverlay : IPlottable, IRenderLast
{
    public bool IsVisible { get; set; } = true;

    public IAxes Axes { get; set; } = new Axes();

    public IEnumerable<LegendItem> LegendItems => [];

    private readonly CustomCandlestickPlot _candlestickPlot;

    public PaneIndicatorOverlay(CustomCandlestickPlot candlestickPlot)
    {
        _candlestickPlot = candlestickPlot;
    }

    /// <summary>
    /// Left empty so all drawing happens in RenderLast, after the other plottables.
    /// </summary>
    public void Render(RenderPack rp)
    {
    }

    public void RenderLast(RenderPack rp)
    {
        if (!IsVisible)
            return;

        _candlestickPlot.RenderPaneOverlay(rp);
    }

    /// <summary>
    /// Returns no limits, so this overlay takes no part in autoscaling.
    /// </summary>
    public AxisLimits GetAxisLimits()
    {
        return AxisLimits.NoLimits;
    }
}
