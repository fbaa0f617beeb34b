/*
 * Lets the user drag orders shown on an order book plot to a new price with the mouse.
 * UpdateDisplayedOrders loads the displayed orders grouped by price coordinate. OnMouseMove picks
 * the first order at the adapter's highlighted Y as a candidate, and UpdateDraggedOrder marks it
 * hovered once the cursor enters a strip at the right edge of the data area, switching off the
 * plot's own input. MouseDown then starts a drag: the left button drags that order alone, the
 * right button drags every displayed order. MouseUp passes the moves to the adapter if the cursor
 * is still in the strip, and ResetDraggedOrder clears the drag state and turns plot input back on.
 */
using System.Collections.Generic;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using ScottPlot;
using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;

public class OrderBookDraggablePlotHandler : BaseDraggablePlotHandler
{
    /// <summary>
    /// True only while an order is held and is being dragged; a candidate or hovered order does not
    /// count.
    /// </summary>
    public override bool IsDragged => !(this.draggedOrder == null || !this.draggedOrder.IsDragged);

    public OrderBookDraggablePlotHandler(OrderBookAdapter adapter, OrderBookProcessor orderBookProcessor)
    {
        this.adapter = adapter;
        this.orderBookProcessor = orderBookProcessor;
    }

    public override void OnMouseLeave(IPlotControl plotControl)
    {
        // Leaving the plot drops a candidate or hovered order. An order in mid-drag is kept, so
        // the drag survives the cursor leaving and can still finish on MouseUp.
        var draggedOrder = this.draggedOrder;
        if (!(draggedOrder == null || draggedOrder.IsDragged))
            this.ResetDraggedOrder(plotControl);
    }

    /// <summary>
    /// Clears every drag flag on the held order and forgets it; does nothing when no order is held.
    /// </summary>
    private void ResetDraggedOrder(IPlotControl plot)
    {
        if (this.draggedOrder == null)
            return;

        this.draggedOrder.DraggableX = default(float?);
        this.draggedOrder.DraggableY = default(float?);
        this.draggedOrder.IsDragged = false;
        this.draggedOrder.IsMultiDragged = false;
        this.draggedOrder.IsMouseOver = false;
        this.draggedOrder = null;

        // Turns back on the plot input that UpdateDraggedOrder switched off when hover began;
        // without this the plot would stay unresponsive to its own mouse handling.
        plot.UserInputProcessor.IsEnabled = true;
        this.pressedButton = default(MouseButton?);

        plot.Refresh();
    }

    public override void OnMouseMove(DpiMousePosition dpiMousePosition, IPlotControl plotControl,
        MouseEventArgs e)
    {
        // Nothing can be picked or moved until displayed orders are loaded and the adapter reports
        // a highlighted price.
        if (this.displayedOrdersByPrice == null || !this.adapter.HighlightedYCoordinate.HasValue)
            return;

        if (this.draggedOrder != null)
        {
            this.UpdateDraggedOrder(dpiMousePosition, plotControl);
            return;
        }

        // The lookup needs exact double equality between the highlighted coordinate and a
        // dictionary key, and only the first order at that price becomes the candidate.
        if (!this.displayedOrdersByPrice.TryGetValue(this.adapter.HighlightedYCoordinate.Value, out var orders) || orders.Count == 0)
            return;

        this.draggedOrder = orders[0];
        this.UpdateDraggedOrder(dpiMousePosition, plotControl);
    }

    public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        var draggedOrder = this.draggedOrder;
        // A drag can only start on a hovered order, meaning the cursor is already inside the
        // right-edge strip.
        if (draggedOrder == null || !draggedOrder.IsMouseOver)
            return;

        // pressedButton keeps the first button only: if both buttons are down in one event, left
        // wins because the right-button check then sees a value.
        if (e.LeftButton == MouseButtonState.Pressed && !this.pressedButton.HasValue)
        {
            this.pressedButton = MouseButton.Left;
            this.draggedOrder.DraggableX = dpiMousePosition.RawX;
            this.draggedOrder.DraggableY = dpiMousePosition.RawY;
            this.draggedOrder.IsDragged = true;
        }

        if (e.RightButton == MouseButtonState.Pressed && !this.pressedButton.HasValue)
        {
            this.pressedButton = MouseButton.Right;
            this.draggedOrder.DraggableX = dpiMousePosition.RawX;
            this.draggedOrder.DraggableY = dpiMousePosition.RawY;
            this.draggedOrder.IsDragged = true;
            // The multi-drag flag makes MouseUp move every displayed price level instead of this
            // order alone.
            this.draggedOrder.IsMultiDragged = true;
        }
    }

    public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e, IPlotControl plotControl)
    {
        var draggedOrder = this.draggedOrder;
        if (draggedOrder == null || !draggedOrder.IsDragged)
            return;

        // Reads the state of the button that started the drag. Releasing any other button leaves
        // this one Pressed, so the method returns and the drag goes on.
        var pressed = this.pressedButton switch
        {
            MouseButton.Left => e.LeftButton,
            MouseButton.Right => e.RightButton,
            _ => (MouseButtonState?)null
        };

        if (pressed is null or MouseButtonState.Pressed)
            return;

        // IsReady is true only if the cursor was last seen in the right-edge strip. Otherwise
        // neither branch runs, and the reset below cancels the drag without moving anything.
        if (this.draggedOrder.IsReady && this.draggedOrder.IsMultiDragged && this.displayedOrdersByPrice != null)
        {
            if (this.adapter.HighlightedYCoordinate.HasValue && this.draggedOrder.RealOrders != null)
            {
                var moves = new List<(IEnumerable<Order> Orders, double DeltaPrice)>();
                foreach (var column in this.displayedOrdersByPrice)
                {
                    var sameOrders = new List<Order>();
                    foreach (var row in column.Value)
                        if (row.RealOrders != null)
                            sameOrders.AddRange(row.RealOrders);

                    // Every price level is shifted by the offset between the highlighted and
                    // dragged prices: with the dragged order at 100 and highlight at 105, the
                    // column at 98 gets 98 + 5 = 103.
                    moves.Add((sameOrders,
                        this.adapter.HighlightedYCoordinate.Value - this.draggedOrder.PriceCoordinate + column.Key));
                }

                if (moves.Count > 0) this.adapter.MoveOrders(moves);
            }
        }
        else if (this.draggedOrder.IsReady && this.adapter.HighlightedYCoordinate.HasValue && this.draggedOrder.RealOrders != null)
        {
            // A single drag moves only the dragged order's real orders to the highlighted price.
            this.adapter.MoveOrders(this.draggedOrder.RealOrders, this.adapter.HighlightedYCoordinate.Value);
        }

        this.ResetDraggedOrder(plotControl);
    }

    private void UpdateDraggedOrder(DpiMousePosition dpiMousePosition, IPlotControl plotControl)
    {
        // Without a measured width the strip cannot be located, so nothing is updated.
        if (this.draggedOrder is not { MeasuredWidth: not null })
            return;

        if (this.draggedOrder.IsDragged)
        {
            this.draggedOrder.DraggableX = dpiMousePosition.RawX;
            this.draggedOrder.DraggableY = dpiMousePosition.RawY;

            // The strip spans the last MeasuredWidth units before the data area's right edge: with
            // the right edge at 800 and width 60, the order is ready at X ≥ 740.
            this.draggedOrder.IsReady = dpiMousePosition.RawX >= plotControl.Plot.LastRender.DataRect.Right -
                               this.draggedOrder.MeasuredWidth.Value;
            plotControl.Refresh();
            return;
        }

        var local = this.adapter.HighlightedYCoordinate;
        var draggedPrice = this.draggedOrder.PriceCoordinate;

        // Once the highlight leaves the candidate's price, it is reset so the next move can pick a
        // new candidate.
        if (local == draggedPrice)
        {
            if (!this.draggedOrder.IsMouseOver && dpiMousePosition.RawX >=
                plotControl.Plot.LastRender.DataRect.Right - this.draggedOrder.MeasuredWidth.Value &&
                local == draggedPrice)
            {
                this.draggedOrder.IsMouseOver = true;

                // With plot input off, the next press goes to starting a drag instead of to the
                // plot's own mouse handling.
                plotControl.UserInputProcessor.IsEnabled = false;
                plotControl.Refresh();
            }
            else if (this.draggedOrder.IsMouseOver &&
                     (dpiMousePosition.RawX < plotControl.Plot.LastRender.DataRect.Right - this.draggedOrder.MeasuredWidth.Value ||
                      local != draggedPrice))
            {
                this.ResetDraggedOrder(plotControl);
            }
        }
        else
            this.ResetDraggedOrder(plotControl);
    }

    /// <summary>
    /// Returns the order only while it is being dragged; candidates and hovered orders give null.
    /// </summary>
    public DisplayedOrder? GetDraggedOrderOnUi()
    {
        var draggedOrder = this.draggedOrder;
        return draggedOrder is { IsDragged: true } ? this.draggedOrder : null;
    }

    public void UpdateDisplayedOrders()
    {
        // An idle previous order belongs to the replaced collection, so it is dropped. A hovered
        // or dragged one is kept until the mouse handlers reset it and restore plot input.
        if (this.draggedOrder is not { IsMouseOver: true } and not { IsDragged: true })
            this.draggedOrder = null;
        // Keys are price coordinates and are matched against HighlightedYCoordinate.
        this.displayedOrdersByPrice = this.orderBookProcessor.GetMergedDisplayedOrdersOnUi();
    }

    private readonly OrderBookAdapter adapter;
    private readonly OrderBookProcessor orderBookProcessor;

    private Dictionary<double, List<DisplayedOrder>>? displayedOrdersByPrice;
    /// <summary>
    /// The candidate, hovered or dragged order; its own flags say which of these it is.
    /// </summary>
    private DisplayedOrder? draggedOrder;
    private List<DisplayedOrder>? displayedOrdersBuffer;
    /// <summary>
    /// The button that started the current drag, or null when no drag is running.
    /// </summary>
    private MouseButton? pressedButton;
}
