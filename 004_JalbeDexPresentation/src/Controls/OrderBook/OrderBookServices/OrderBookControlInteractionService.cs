/*
 * Routes mouse, grid-splitter and hotkey events for the order book control into the shared adapter
 * state. Mouse enter turns on cursor notifications, marks the adapter as hovered, tries to take
 * keyboard focus and cancels any pending auto-scroll. Mouse leave does the reverse and starts a 10
 * ms timer that keeps asking the order book plot to scroll to the current price until one attempt
 * succeeds. Hotkey actions run only while the adapter reports the mouse is over the control.
 * Dispose stops the timer and detaches its tick handler.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;

public class OrderBookControlInteractionService : UnifiedInteractionBase, IDisposable 
{
    private readonly WpfOrderBookControl _orderBookControl;
    private readonly OrderBookAdapter _orderBookAdapter;
    private readonly OrderBookActionNotificationManager _actionNotificationManager;
    /// <summary>
    /// Runs only from a mouse leave until the first successful scroll or the next mouse enter.
    /// </summary>
    private DispatcherTimer _hoverTimer;

    public OrderBookControlInteractionService(
        WpfOrderBookControl parent, 
        OrderBookAdapter adapter,
        OrderBookActionNotificationManager actionNotificationManager
    ) : base(adapter.HotKeysConfiguration.CommonOrderBookHotkeysGroup) 
    {
        _orderBookControl = parent;
        
        _orderBookAdapter = adapter;

        _actionNotificationManager = actionNotificationManager;
        
        _hoverTimer = new DispatcherTimer();
        
        // A 10 ms interval retries the scroll almost every frame, so the book re-centres soon
        // after the cursor leaves.
        _hoverTimer.Interval = TimeSpan.FromMilliseconds(10);
        
        _hoverTimer.Tick += HoverTimer_Tick;
        
        // Called after all fields are set, so the hold-action delegate registered below can reach
        // the adapter.
        InitializedRegistries();
    }
    
    public void OnGridSplitterDragStarted(object sender, DragStartedEventArgs e)
    {
        // While this flag is set, TryFocusParent leaves keyboard focus alone.
        _orderBookAdapter.IsGridSplitterDragging = true;
    }

    public void OnGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
    {
        _orderBookAdapter.IsGridSplitterDragging = false;
        
        // Each of the three plots re-reads the keys held down, because the drag kept the mouse
        // busy while they could change.
        _orderBookControl.OrderBookWpfPlot.CheckPressedKeys();
        _orderBookControl.TradeTicksWpfPlot.CheckPressedKeys();
        _orderBookControl.TicksClusterWpfPlot.CheckPressedKeys();
    }
    
    public override void MouseEnter()
    {
        CheckPressedKeys();
        
        TryFocusParent();
        
        _orderBookAdapter.CursorNotificationManager.IsNotificationEnabled = true;
        
        _orderBookAdapter.IsMouseOver = true;
        
        // No running timer means there is no pending auto-scroll to cancel.
        if (!_hoverTimer.IsEnabled) 
            return;
        
        // Auto-scrolling is switched off so the book stays where the user is looking while the
        // cursor is over it.
        _orderBookControl.OrderBookWpfPlot.IsAutoScrolling = false;

        _hoverTimer.Stop();
    }

    public override void MouseLeave()
    {
        base.MouseLeave();

        _orderBookAdapter.CursorNotificationManager.IsNotificationEnabled = false;
        
        _orderBookAdapter.IsMouseOver = false;
            
        // An already running timer is left alone rather than restarted.
        if (_hoverTimer.IsEnabled) 
            return;

        _orderBookControl.OrderBookWpfPlot.IsAutoScrolling = true;
        
        _hoverTimer.Start();
    }
    
    public override void MouseMove(MouseEventArgs e)
    {
        var position = e.GetPosition(_orderBookControl);

        var popup = _orderBookControl.CursorPopup;
        
        if (popup != null)
        {
            // The popup sits 12 px right of and below the cursor; a cursor at (100, 50) puts it at
            // (112, 62).
            popup.HorizontalOffset = position.X + 12;
            popup.VerticalOffset = position.Y + 12;
        }
    }
    
    private void TryFocusParent()
    {
        // Focus is not taken when the control already has it, when a quantity is being edited, or
        // during a splitter drag.
        if (_orderBookControl.IsKeyboardFocused || _orderBookAdapter is { IsEditingQuantity: true } || _orderBookAdapter.IsGridSplitterDragging) 
            return;

        var window = Window.GetWindow(_orderBookControl);

        // Focus is only moved inside the active window, so hovering a background window does not
        // pull keyboard input into it.
        if (window is { IsActive: true }) 
            Keyboard.Focus(_orderBookControl);
    }

    /// <summary>
    /// Hotkeys are ignored unless the mouse is over the order book.
    /// </summary>
    protected override bool CanProcessAction(HotkeyAction action) => _orderBookAdapter.IsMouseOver;

    protected override void ExecuteActionCore(HotkeyAction action) => _orderBookAdapter.ApplyAction(action);

    private void HoverTimer_Tick(object? sender, EventArgs e)
    {
        var scrollSuccess = _orderBookControl.OrderBookWpfPlot.ScrollToCurrentPrice();

        // The timer keeps ticking after a failed scroll; it stops only once a scroll succeeds.
        if (!scrollSuccess || !_hoverTimer.IsEnabled) 
            return;
        
        _orderBookControl.OrderBookWpfPlot.IsAutoScrolling = false;
            
        _hoverTimer.Stop();
    }
    
    protected override void RegisterInternalHoldActions(Dictionary<HotkeyAction, Action<bool>> holdActions)
    {
        holdActions[HotkeyAction.TrailingRuler] = OrderBook_ToggleTrailingRuler;
    }

    /// <summary>
    /// Public entry points that forward control events to the interaction overrides above or in the
    /// base class.
    /// </summary>
    public void OnMouseEnter() => MouseEnter();

    public void OnMouseLeave() => MouseLeave();

    public void OnMouseMove(MouseEventArgs e) => MouseMove(e);

    public void OnMouseDown(MouseButtonEventArgs e) => MouseDown(e);

    public void OnMouseUp(MouseButtonEventArgs e) => MouseUp(e);

    public void OnMouseWheelVertical(int delta) => MouseWheelVertical(delta);

    public void Dispose()
    {
        // Stopping first and then unhooking the handler means no further tick can reach this
        // instance.
        if (_hoverTimer.IsEnabled) 
            _hoverTimer.Stop();
        
        _hoverTimer.Tick -= HoverTimer_Tick;
    }
    private void OrderBook_ToggleTrailingRuler(bool isPressed)
    {
        _orderBookAdapter.ToggleTrailingRuler(isPressed);
    }
}
