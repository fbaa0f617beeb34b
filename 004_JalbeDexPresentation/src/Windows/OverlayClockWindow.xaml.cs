using System.Windows;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using Point = System.Windows.Point;

namespace JalbeDex.Presentation.Windows;

/// <summary>
/// Overlay clock window shown above the main window.
/// The window can be dragged by the user and dropped anywhere.
/// </summary>
public partial class OverlayClockWindow : Window
{
    private bool _isDragging;
    private Point _dragStartPoint;

    /// <summary>
    /// Raised when the window is closed (e.g. via the Escape key or programmatically).
    /// </summary>
    public Action? OnClosedAction { get; set; }

    /// <summary>
    /// Raised when the user finishes dragging, providing the final left and top screen position.
    /// </summary>
    public Action<double, double>? OnPositionChangedAction { get; set; }

    /// <summary>
    /// Dragged by the mouse with capture; the final position is reported only on button release,
    /// not while moving.
    /// </summary>
    public OverlayClockWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Falls back to the main window as owner so the clock stays above it and is minimized and
        // closed along with it.
        if (Owner == null)
        {
            var mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
                Owner = mainWindow;
        }

        // Needs the handle created by this point; the clock stays out of the Alt+Tab list as well
        // as the taskbar.
        WindowStyleHelper.HideFromAltTab(this);
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _isDragging = true;
        // Stored in window coordinates; as the window moves with the mouse, each move measures
        // only the new offset from this point.
        _dragStartPoint = e.GetPosition(this);
        // Capture keeps move and up events coming when the cursor leaves the small window during a
        // fast drag.
        CaptureMouse();
    }

    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (!_isDragging)
            return;

        _isDragging = false;
        ReleaseMouseCapture();
        OnPositionChangedAction?.Invoke(Left, Top);
    }

    private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // Checking the button too stops the window from following the cursor if the release was
        // missed.
        if (!_isDragging || e.LeftButton != MouseButtonState.Pressed)
            return;

        var delta = e.GetPosition(this) - _dragStartPoint;
        Left += delta.X;
        Top += delta.Y;
    }

    private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // Taking focus on hover is what lets Escape close the clock without clicking it first.
        Focus();
    }

    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }

    private void Window_Closed(object? sender, EventArgs e)
    {
        OnClosedAction?.Invoke();
    }
}
