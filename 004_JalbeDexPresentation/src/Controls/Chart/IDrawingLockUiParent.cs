using System.Windows;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

namespace JalbeDex.Presentation.Controls.Chart;

/// <summary>
/// The control that hosts the floating lock panel of a chart's drawings (style, colour, lock) and
/// shows it for the drawing the plot hands over.
/// </summary>
public interface IDrawingLockUiParent
{
    bool IsDrawingLockPanelOpen { get; }

    void ShowDrawingLockPanel(AbstractDrawingPlottable drawing, Point anchorPoint);

    void HideDrawingLockPanel();

    void SwitchDrawingLockPanel(AbstractDrawingPlottable drawing);
}
