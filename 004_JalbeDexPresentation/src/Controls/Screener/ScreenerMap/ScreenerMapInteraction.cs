/*
 * Binds the precision hotkeys to the adapter and passes mouse events on to the draggable handler.
 * Each mouse override lets the base class handle the event first, then hands it to
 * DraggablePlotHandler if one is set. Hover and drag handling therefore always runs after the base
 * logic.
 */
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerMap;

public sealed class ScreenerMapInteraction : BaseScreenerInteraction
{
    public ScreenerMapInteraction(
        IPlotControl control, 
        ScreenerAdapter adapter, 
        HotkeysGroup hotkeysGroup) 
        : base(control, adapter, hotkeysGroup)
    {
        InitializedRegistries();
    }

    protected override void RegisterInternalActions(Dictionary<HotkeyAction, Action> actions)
    {
        // Both precision hotkeys point directly at adapter methods and replace any action already
        // stored under those keys.
        actions[HotkeyAction.IncreasePrecision] = Adapter.IncreasePrecision;
        actions[HotkeyAction.DecreasePrecision] = Adapter.DecreasePrecision;
    }

    public override void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
    {
        base.OnMouseMove(dpiMousePosition, e);
        DraggablePlotHandler?.OnMouseMove(dpiMousePosition, PlotControl, e);
    }

    public override void MouseLeave()
    {
        base.MouseLeave();
        DraggablePlotHandler?.OnMouseLeave(PlotControl);
    }

    public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        // The base overload takes only the event args, so the DPI-scaled position reaches the
        // handler alone.
        base.MouseDown(e);
        DraggablePlotHandler?.MouseDown(dpiMousePosition, e);
    }

    public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        base.MouseUp(e);
        DraggablePlotHandler?.MouseUp(dpiMousePosition, e, PlotControl);
    }
}
