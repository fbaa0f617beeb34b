/*
 * Hosts the chart plot, forwards input events to ChartControlInteractionService, and implements
 * IDrawingLockUiParent to show, hide and retarget the drawing lock floating panel. The constructor
 * builds the plot and the interaction service, then, after InitializeComponent has created the
 * named elements, binds the panel to the adapter and to PlotHost as its drag coordinate space. The
 * first Loaded event places the plot in its border, registers this control as the plot's lock UI
 * parent and lets ChartViewModel initialize the plot. The panel's margin is remembered when it is
 * hidden and reused at the next show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartPlot;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using JalbeDex.Presentation.Controls.Chart.Services;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.Controls.Chart;

public partial class WpfChartControl : BaseCommonWpfControl, IDrawingLockUiParent
{
    // ===========================================================================
    // MEMBER VARIABLES
    // ===========================================================================

    private readonly ChartBase.ChartAdapter ChartAdapter;
    /// <summary>
    /// Receives the mouse, wheel and key events routed from this control's overrides.
    /// </summary>
    private readonly ChartControlInteractionService UserControlCrosshairManager;
    private readonly ChartWpfPlot ChartWpfPlot;
    /// <summary>
    /// Null until the panel is hidden for the first time; after that, the panel reappears where the
    /// user left it instead of at the anchor.
    /// </summary>
    private Thickness? DrawingLockPanelLastMargin;

    // ===========================================================================
    // CONSTRUCTORS AND DESTRUCTORS
    // ===========================================================================

    public WpfChartControl(ChartAdapter chartAdapter)
    {
        ChartAdapter = chartAdapter;
        ChartWpfPlot = new ChartWpfPlot(ChartAdapter);
        ChartWpfPlot.Cursor = Cursors.Cross;
        UserControlCrosshairManager = new ChartControlInteractionService(this, ChartAdapter);

        InitializeComponent();
        // The panel exists only after InitializeComponent, so the binding calls must follow it.
        DrawingLockFloatingPanel.BindContext(ChartAdapter);
        DrawingLockFloatingPanel.SetDragCoordinateParent(PlotHost);

        Loaded += LoadHost;
    }

    // ===========================================================================
    // PUBLIC METHODS
    // ===========================================================================

    bool IDrawingLockUiParent.IsDrawingLockPanelOpen => DrawingLockFloatingPanel.Visibility == Visibility.Visible;

    /// <summary>
    /// A visible panel is only retargeted and stays where it is. Otherwise the panel uses the
    /// remembered margin or the anchor with an 8 px minimum, so an anchor at (3,150) gives a margin
    /// of (8,150). The drawing is bound before the panel becomes visible, and clamping runs last,
    /// which does nothing while PlotHost has no size.
    /// </summary>
    void IDrawingLockUiParent.ShowDrawingLockPanel(AbstractDrawingPlottable drawing, Point anchorPoint)
    {
        if (DrawingLockFloatingPanel.Visibility == Visibility.Visible)
        {
            DrawingLockFloatingPanel.BindToDrawing(drawing);

            return;
        }

        var initialMargin = DrawingLockPanelLastMargin ?? new Thickness(Math.Max(8.0, anchorPoint.X), Math.Max(8.0, anchorPoint.Y), 0.0, 0.0);
        DrawingLockFloatingPanel.BindToDrawing(drawing);
        DrawingLockFloatingPanel.Margin = initialMargin;
        DrawingLockFloatingPanel.Visibility = Visibility.Visible;
        DrawingLockFloatingPanel.ClampIntoParent();
    }

    void IDrawingLockUiParent.HideDrawingLockPanel()
    {
        // The margin is saved only while the panel is visible, so hiding an already hidden panel
        // keeps the remembered position.
        if (DrawingLockFloatingPanel.Visibility == Visibility.Visible)
            DrawingLockPanelLastMargin = DrawingLockFloatingPanel.Margin;

        DrawingLockFloatingPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Retargets the panel whether or not it is visible, without changing its position.
    /// </summary>
    void IDrawingLockUiParent.SwitchDrawingLockPanel(AbstractDrawingPlottable drawing) => DrawingLockFloatingPanel.BindToDrawing(drawing);

    /// <summary>
    /// The wheel delta goes both to the hotkey handling and to the plot's own wheel interaction.
    /// </summary>
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        UserControlCrosshairManager.OnMouseWheelVertical(e.Delta);
        ChartWpfPlot.ChartInteraction.OnMouseWheel(e);
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);
        UserControlCrosshairManager.OnMouseDown(e);
    }

    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseUp(e);
        UserControlCrosshairManager.OnMouseUp(e);
    }

    /// <summary>
    /// Key presses and releases are forwarded so the interaction service can follow which keys are
    /// held.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        UserControlCrosshairManager.KeyDown(e.Key);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        UserControlCrosshairManager.KeyUp(e.Key);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        UserControlCrosshairManager.OnMouseEnter();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        UserControlCrosshairManager.OnMouseLeave();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        UserControlCrosshairManager.OnMouseMove(e);
    }

    // ===========================================================================
    // EVENT METHODS
    // ===========================================================================

    private void LoadHost(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the control re-enters the visual tree; removing the handler
        // first makes the setup run only once, so it is skipped for good if the DataContext is not
        // a ChartViewModel at that moment.
        Loaded -= LoadHost;

        if (DataContext is not ChartViewModel viewModel) return;

        PlotContainerBorder.Child = ChartWpfPlot;
        ChartWpfPlot.RegisterDrawingLockUiParent(this);
        viewModel.InitializePlot(ChartWpfPlot, false);
    }
}
