/*
 * Connects the chart control's mouse and keyboard input to the shared hotkey handling in
 * UnifiedInteractionBase, which is built from the adapter's CommonChartHotkeysGroup; resolved
 * hotkey actions run through ChartAdapter.ApplyAction. WpfChartControl calls the public On*
 * methods from its event overrides, and they forward to the base or overridden handlers. Entering
 * and leaving the chart switches the adapter's cursor notifications on and off, and mouse moves
 * make the drawing lock color popup follow the pointer.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.Presentation.Controls.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.CommonWpfPlot;

namespace JalbeDex.Presentation.Controls.Chart.Services;

public class ChartControlInteractionService : UnifiedInteractionBase, IDisposable
{
    // ===========================================================================
    // MEMBER VARIABLES
    // ===========================================================================

    private readonly WpfChartControl ContextParent;
    private readonly ChartAdapter ChartAdapter;

    // ===========================================================================
    // CONSTRUCTORS AND DESTRUCTORS
    // ===========================================================================

    public ChartControlInteractionService(WpfChartControl parent, ChartAdapter adapter) : base(adapter.CommonChartHotkeysGroup)
    {
        ContextParent = parent;
        ChartAdapter = adapter;

        InitializedRegistries();
    }

    // ===========================================================================
    // EVENT METHODS
    // ===========================================================================

    public override void MouseEnter()
    {
        // Refreshes the pressed-key state, takes keyboard focus so key events reach the chart, and
        // turns cursor notifications on.
        CheckPressedKeys();
        EnsureKeyboardFocus();
        ChartAdapter.CursorNotificationManager.IsNotificationEnabled = true;
    }

    public override void MouseLeave()
    {
        base.MouseLeave();
        ChartAdapter.CursorNotificationManager.IsNotificationEnabled = false;
    }

    public override void MouseMove(MouseEventArgs e)
    {
        // The popup is placed 12 px right of and below the pointer in control coordinates; for
        // example, a pointer at (300,200) puts it at (312,212).
        var mousePosition = e.GetPosition(ContextParent);
        var popup = ContextParent.DrawingLockColorPopup;

        if (popup != null)
        {
            popup.HorizontalOffset = mousePosition.X + 12.0;
            popup.VerticalOffset = mousePosition.Y + 12.0;
        }
    }

    private void EnsureKeyboardFocus()
    {
        // Focus is taken only when the hosting window is active, so hovering over a chart in a
        // background window does not pull focus into it.
        if (ContextParent.IsKeyboardFocused) return;
        var window = Window.GetWindow(ContextParent);

        if (window is { IsActive: true })
            Keyboard.Focus(ContextParent);
    }

    // ===========================================================================
    // PRIVATE METHODS
    // ===========================================================================

    protected override void ExecuteActionCore(HotkeyAction action) => ChartAdapter.ApplyAction(action);

    // ===========================================================================
    // PUBLIC METHODS
    // ===========================================================================

    public void OnMouseEnter()
        => MouseEnter();

    public void OnMouseLeave()
        => MouseLeave();

    public void OnMouseMove(MouseEventArgs e)
        => MouseMove(e);

    public void OnMouseDown(MouseButtonEventArgs e)
        => MouseDown(e);

    public void OnMouseUp(MouseButtonEventArgs e)
        => MouseUp(e);

    public void OnMouseWheelVertical(int delta)
        => MouseWheelVertical(delta);

    public void Dispose()
    {
    }
}
