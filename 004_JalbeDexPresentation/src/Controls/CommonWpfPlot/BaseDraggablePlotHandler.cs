/*
 * Base for handlers placed in BaseCommonInteraction through InsertPlotHandler. Each hook is an
 * empty virtual and IsDragged is false, so a subclass overrides only the events it needs.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Records;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot;

public abstract class BaseDraggablePlotHandler
{
    public virtual bool IsDragged => false;

    public virtual void OnMouseLeave(IPlotControl plotControl) {}
    
    public virtual void OnMouseMove(DpiMousePosition dpiMousePosition, IPlotControl plotControl, MouseEventArgs e) {}

    public virtual void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e) {}

    public virtual void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e, IPlotControl plotControl) {}

    public virtual void ClearDisplayedDraggable() {}

    public virtual void InjectOwner(FrameworkElement owner) {}
}
