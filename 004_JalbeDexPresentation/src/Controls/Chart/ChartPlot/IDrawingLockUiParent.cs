using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using System.Windows;

namespace JalbeDex.Presentation.Controls.Chart.ChartPlot;

/// <summary>
/// The control that hosts the chart's drawing-lock panel; ChartWpfPlot shows, hides and rebinds the
/// panel through it.
/// </summary>
public interface IDrawingLockUiParent
{
    bool IsDrawingLockPanelOpen { get; }

    void ShowDrawingLockPanel(AbstractDrawingPlottable drawing, Point anchorPoint);

    void HideDrawingLockPanel();

    void SwitchDrawingLockPanel(AbstractDrawingPlottable drawing);
}
