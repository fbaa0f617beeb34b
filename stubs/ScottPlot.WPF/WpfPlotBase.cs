// Stand-in for ScottPlot.WPF's WpfPlotBase (package not served): a WPF Control that implements
// ScottPlot 5.1.59's IPlotControl, holds a Plot and feeds WPF mouse and keyboard input to the
// plot's UserInputProcessor. Drawing is left to WpfPlot.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ScottPlot.Interactivity;
using ScottPlot.Interactivity.UserActions;
using SkiaSharp;
using MouseButton = System.Windows.Input.MouseButton;

namespace ScottPlot.WPF;

public abstract class WpfPlotBase : Control, IPlotControl
{
    public Plot Plot { get; private set; }
    public IMultiplot Multiplot { get; set; }
    public UserInputProcessor UserInputProcessor { get; }

    // No right-click menu and no GPU context: the control renders on the CPU.
    public IPlotMenu? Menu { get; set; }
    public GRContext? GRContext => null;

    public float DisplayScale { get; set; } = 1;

    protected WpfPlotBase()
    {
        Plot = new Plot { PlotControl = this };
        Multiplot = new Multiplot(Plot);
        UserInputProcessor = new UserInputProcessor(this);
        Focusable = true;
        ClipToBounds = true;
        Loaded += (_, _) => DisplayScale = DetectDisplayScale();
    }

    public abstract void Refresh();

    public void Reset() => Reset(new Plot());

    public void Reset(Plot plot)
    {
        var oldPlot = Plot;
        Plot = plot;
        Plot.PlotControl = this;
        Multiplot = new Multiplot(Plot);
        oldPlot?.Dispose();
        UserInputProcessor.ResetState(this);
        Refresh();
    }

    public void ShowContextMenu(Pixel position) => Menu?.ShowContextMenu(position);

    public float DetectDisplayScale() => (float)VisualTreeHelper.GetDpi(this).DpiScaleX;

    public void SetCursor(Cursor cursor)
    {
        Cursor = cursor switch
        {
            ScottPlot.Cursor.No => Cursors.No,
            ScottPlot.Cursor.Wait => Cursors.Wait,
            ScottPlot.Cursor.Hand => Cursors.Hand,
            ScottPlot.Cursor.Cross => Cursors.Cross,
            ScottPlot.Cursor.SizeAll => Cursors.SizeAll,
            ScottPlot.Cursor.SizeNorthSouth => Cursors.SizeNS,
            ScottPlot.Cursor.SizeWestEast => Cursors.SizeWE,
            _ => Cursors.Arrow,
        };
    }

    /// <summary>
    /// The plot is drawn in device pixels, so a mouse position in WPF units is scaled by the DPI.
    /// </summary>
    protected Pixel GetPixel(MouseEventArgs e)
    {
        var position = e.GetPosition(this);
        var dpi = VisualTreeHelper.GetDpi(this);
        return new Pixel((float)(position.X * dpi.DpiScaleX), (float)(position.Y * dpi.DpiScaleY));
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        Keyboard.Focus(this);
        var pixel = GetPixel(e);
        IUserAction? action = e.ChangedButton switch
        {
            MouseButton.Left => new LeftMouseDown(pixel),
            MouseButton.Right => new RightMouseDown(pixel),
            MouseButton.Middle => new MiddleMouseDown(pixel),
            _ => null,
        };
        if (action is not null)
            UserInputProcessor.Process(action);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        var pixel = GetPixel(e);
        IUserAction? action = e.ChangedButton switch
        {
            MouseButton.Left => new LeftMouseUp(pixel),
            MouseButton.Right => new RightMouseUp(pixel),
            MouseButton.Middle => new MiddleMouseUp(pixel),
            _ => null,
        };
        if (action is not null)
            UserInputProcessor.Process(action);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        UserInputProcessor.Process(new MouseMove(GetPixel(e)));
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        var pixel = GetPixel(e);
        UserInputProcessor.Process(e.Delta > 0 ? new MouseWheelUp(pixel) : new MouseWheelDown(pixel));
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        UserInputProcessor.Process(new ScottPlot.Interactivity.UserActions.KeyDown(GetKey(e)));
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        UserInputProcessor.Process(new ScottPlot.Interactivity.UserActions.KeyUp(GetKey(e)));
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        UserInputProcessor.ProcessLostFocus();
    }

    private static ScottPlot.Interactivity.Key GetKey(KeyEventArgs e)
    {
        var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
        return key switch
        {
            System.Windows.Input.Key.LeftCtrl or System.Windows.Input.Key.RightCtrl => StandardKeys.Control,
            System.Windows.Input.Key.LeftShift or System.Windows.Input.Key.RightShift => StandardKeys.Shift,
            System.Windows.Input.Key.LeftAlt or System.Windows.Input.Key.RightAlt => StandardKeys.Alt,
            System.Windows.Input.Key.Left => StandardKeys.Left,
            System.Windows.Input.Key.Right => StandardKeys.Right,
            System.Windows.Input.Key.Up => StandardKeys.Up,
            System.Windows.Input.Key.Down => StandardKeys.Down,
            _ => new ScottPlot.Interactivity.Key(key.ToString()),
        };
    }
}
