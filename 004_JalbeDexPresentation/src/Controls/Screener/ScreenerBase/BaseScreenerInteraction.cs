/*
 * Mouse input on a screener plot drives the shared ScreenerAdapter. Each move converts the
 * DPI-scaled pointer position into plot coordinates and stores its Y as the highlighted
 * coordinate, then lets the base handling run. Leaving the plot clears the highlight, and hotkey
 * actions resolved by the base interaction are forwarded to the adapter.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using ScottPlot;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerBase;

public abstract class BaseScreenerInteraction : BaseCommonInteraction
{
    protected readonly ScreenerAdapter Adapter;

    protected BaseScreenerInteraction(IPlotControl plotControl, ScreenerAdapter adapter,
        HotkeysGroup controlHotkeys) : base(plotControl, controlHotkeys)
    {
        Adapter = adapter;
    }

    public override void MouseLeave()
    {
        // Null means no row is under the pointer; the adapter setter keeps null as null instead of
        // rounding it.
        Adapter.HighlightedYCoordinate = null;
    }

    public override void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
    {
        Adapter.HighlightedYCoordinate = PlotControl.Plot.GetCoordinates(dpiMousePosition.DpiX, dpiMousePosition.DpiY).Y;

        base.OnMouseMove(dpiMousePosition, e);
    }

    protected override void ExecuteActionCore(HotkeyAction action)
    {
        Adapter.ApplyAction(action);
    }
}
