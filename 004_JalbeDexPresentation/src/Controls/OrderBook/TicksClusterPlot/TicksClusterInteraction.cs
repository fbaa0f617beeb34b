/*
 * Mouse handling for the tick cluster plot. Moves, leaves, presses and releases go first to the
 * base interaction and then, if one is present, to the draggable plot handler. A left double-click
 * switches the order book to the mode with ticks hidden. The wheel scrolls through the base class
 * while a drag is active; otherwise it widens or narrows the clusters.
 */
using System.Windows.Input;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public class TicksClusterInteraction : BaseOrderBookInteraction
{
    public TicksClusterInteraction(
        IPlotControl control, 
        OrderBookAdapter adapter, 
        HotkeysGroup hotkeysGroup,
        OrderBookActionNotificationManager actionNotificationManager
        ) : base(control, adapter, hotkeysGroup, actionNotificationManager)
    {
        // Builds the hotkey registries once the base constructor has stored the adapter and
        // hotkeys group.
        InitializedRegistries();
    }
    
    public override void MouseDoubleClick(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            Adapter.ChangeMode(OrderBookMode.TicksHidden);
        }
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
        base.MouseDown(dpiMousePosition, e);
        DraggablePlotHandler?.MouseDown(dpiMousePosition, e);
    }

    public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        base.MouseUp(dpiMousePosition, e);
        DraggablePlotHandler?.MouseUp(dpiMousePosition, e, PlotControl);
    }

    public override void MouseWheelVertical(int delta) 
    {
        // During a drag the wheel keeps the base behaviour instead of resizing clusters.
        if (DraggablePlotHandler is { IsDragged: true }) 
        {
            base.MouseWheelVertical(delta);
            
            return;
        }
        
        // Only a positive delta widens; zero and negative deltas both narrow.
        var isIncrease = delta > 0;

        Action action = isIncrease
            ? Adapter.IncreaseClusterWidthAction 
            : Adapter.DecreaseClusterWidthAction;

        // The delta is mapped to a mouse key and then to a hotkey action, and the chosen width
        // change is passed along with that action.
        ExecuteAction(HotkeysGroup.GetHotkeyAction(DeviceHelper.GetMouseKey(delta)), 
            () => action());
    }
}
