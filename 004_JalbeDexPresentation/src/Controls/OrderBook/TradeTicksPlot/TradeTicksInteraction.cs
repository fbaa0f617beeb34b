/*
 * Handles mouse input on the trade-ticks plot. Each mouse override runs the base handler first,
 * then forwards the same event to DraggablePlotHandler when one is set. A left double-click
 * switches the adapter to ClustersHidden mode. No other button changes the mode.
 */
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;

namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using ScottPlot;

public class TradeTicksInteraction : BaseOrderBookInteraction
{
	public TradeTicksInteraction(
		IPlotControl control,
		OrderBookAdapter adapter,
		HotkeysGroup hotkeysGroup,
		OrderBookActionNotificationManager actionNotificationManager)
		: base(control, adapter, hotkeysGroup, actionNotificationManager)
	{
		InitializedRegistries();
	}

	public override void MouseDoubleClick(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
	{
		// Other buttons are ignored here, so a right double-click leaves the mode unchanged.
		if (e.ChangedButton == MouseButton.Left) Adapter.ChangeMode(OrderBookMode.ClustersHidden);
	}

	public override void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
	{
		base.OnMouseMove(dpiMousePosition, e);
		// The null-conditional call lets the plot handle mouse events even when no drag handler is
		// attached.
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
}
