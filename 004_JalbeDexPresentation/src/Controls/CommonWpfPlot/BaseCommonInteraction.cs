/*
 * Base class for plot interaction handlers. BaseCommonWpfPlot forwards its mouse events here, and
 * each mouse move records the DPI-scaled pointer position, which GetMouseCoordinates later turns
 * into plot coordinates. The mouse-wheel default and the public pan methods shift only the
 * vertical axis limits by a fraction of the visible height, under the plot's Sync lock, then
 * refresh. A single optional draggable handler slot is kept for subclasses to consult.
 */
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot;

public abstract class BaseCommonInteraction : UnifiedInteractionBase
{
    protected BaseCommonInteraction(IPlotControl plotControl, HotkeysGroup? controlHotkeys) : base(controlHotkeys)
    {
        PlotControl = plotControl;
    }

    protected IPlotControl? PlotControl { get; set; }
    protected virtual bool IsPanEnabled { get; set; } = true;
    
    public BaseDraggablePlotHandler? DraggablePlotHandler { get; protected set; }
    
    /// <summary>
    /// Starts as NaN and stays NaN until the first OnMouseMove, so coordinates asked for before any
    /// move are computed from a NaN pixel.
    /// </summary>
    protected Pixel LastDpiMousePixel = Pixel.NaN;

    public virtual void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e) {}

    public virtual void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e) {}

    public virtual void MouseDoubleClick(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e) {}

    /// <summary>
    /// Converts the last recorded pixel, not a fresh pointer reading, passing the optional axes
    /// through to Plot.GetCoordinates.
    /// </summary>
    public Coordinates GetMouseCoordinates(IXAxis? xAxis = null, IYAxis? yAxis = null)
    {
        return PlotControl!.Plot.GetCoordinates(LastDpiMousePixel, xAxis, yAxis);
    }
    
    public virtual void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
    {
        // Stores the scaled DpiX/DpiY rather than the raw WPF position, e.g. (150, 60) for a raw
        // (100, 40) at 150% display scaling.
        LastDpiMousePixel.X = dpiMousePosition.DpiX;
        LastDpiMousePixel.Y = dpiMousePosition.DpiY;
    }
    
    public bool IsEnabled { get; set; }

    protected override void ExecuteMouseWheelDefault(int delta)
    {
        // A positive delta pans up; zero and negative deltas both fall to PanDown.
        if (delta > 0)
        {
            PanUp();
        }
        else
        {
            PanDown();
        }
    }
    
    public void PanUp()
    {
        if (!IsPanEnabled)
        {
            return;
        }
        
        // Reading the limits, setting them and refreshing happen as one step with respect to other
        // code that takes the same Sync lock.
        lock (PlotControl!.Plot.Sync)
        {
            const double flyingAmount = 0.1;
            var limit = PlotControl.Plot.Axes.GetLimits();
            // With a visible Y range of 0 to 50, the height is 50, so the shift is 5 and
            // WithPan(0, 5) yields 5 to 55.
            var flyingY = limit.Rect.Height * flyingAmount;
            PlotControl.Plot.Axes.SetLimits(limit.WithPan(0, flyingY));
            PlotControl.Refresh();
        }
    }
    
    /// <summary>
    /// The shift is panFraction times the visible height, so a negative fraction moves the view the
    /// opposite way.
    /// </summary>
    public void PanUp(double panFraction)
    {
        if (!IsPanEnabled)
        {
            return;
        }
        
        lock (PlotControl!.Plot.Sync)
        {
            var limit = PlotControl.Plot.Axes.GetLimits();
            var flyingY = limit.Rect.Height * panFraction;
            PlotControl.Plot.Axes.SetLimits(limit.WithPan(0, flyingY));
            PlotControl.Refresh();
        }
    }
    
    public void PanDown()
    {
        if (!IsPanEnabled)
        {
            return;
        }
        
        lock (PlotControl!.Plot.Sync)
        {
            const double flyingAmount = 0.1;
            var limit = PlotControl.Plot.Axes.GetLimits();
            var flyingY = limit.Rect.Height * flyingAmount;
            // The offset is negated, so the same 0 to 50 range becomes -5 to 45.
            PlotControl.Plot.Axes.SetLimits(limit.WithPan(0, -flyingY));
            PlotControl.Refresh();
        }
    }
    
    public void PanDown(double panFraction)
    {
        if (!IsPanEnabled)
        {
            return;
        }
        
        lock (PlotControl!.Plot.Sync)
        {
            var limit = PlotControl.Plot.Axes.GetLimits();
            var flyingY = limit.Rect.Height * panFraction;
            PlotControl.Plot.Axes.SetLimits(limit.WithPan(0, -flyingY));
            PlotControl.Refresh();
        }
    }
    
    /// <summary>
    /// There is one slot, and inserting replaces any previous handler without calling anything on
    /// it.
    /// </summary>
    public void InsertPlotHandler(BaseDraggablePlotHandler draggablePlotHandler)
    {
        DraggablePlotHandler = draggablePlotHandler;
    }

    public void RemovePlotHandler()
    {
        DraggablePlotHandler = null;
    }
}
