/*
 * Converts WPF pointer positions into plot data coordinates for a ScottPlot WPF control. Both
 * overloads scale the device-independent position by the control's DPI factors to get physical
 * pixels. They then map the pixels through the plot against the right-hand Y axis, so Y values
 * follow that axis's scale.
 */
using ScottPlot;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class MouseExtensions
{
    /// <summary>
    /// Gets the mouse coordinates for the plot.
    /// </summary>
    /// <param name="plot">The plot.</param>
    /// <param name="e">The mouse event arguments.</param>
    public static Coordinates GetMouseCoordinates(this WpfPlotBase plot, MouseEventArgs e)
    {
        var position = e.MouseDevice.GetPosition(plot);
        var dpi = VisualTreeHelper.GetDpi(plot);
        // At 150% scaling, a position of 100 becomes pixel 150. Without this scaling, the plot
        // mapping would miss on high-DPI screens.
        var x = position.X * dpi.DpiScaleX;
        var y = position.Y * dpi.DpiScaleY;

        return plot.Plot.GetCoordinates((float)x, (float)y, null, plot.Plot.Axes.Right);
    }

    public static Coordinates GetMouseCoordinates(this WpfPlotBase plot, Point position)
    {
        var dpi = VisualTreeHelper.GetDpi(plot);
        var x = position.X * dpi.DpiScaleX;
        var y = position.Y * dpi.DpiScaleY;

        return plot.Plot.GetCoordinates((float)x, (float)y, null, plot.Plot.Axes.Right);
    }
}
