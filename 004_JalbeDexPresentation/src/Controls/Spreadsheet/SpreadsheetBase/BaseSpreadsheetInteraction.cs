/*
 * Turns mouse and hotkey input on the spreadsheet plot into row selection, hover highlighting,
 * dragging and adapter actions. Mouse events go first to the adapter's optional custom handling,
 * then to the optional row selector and draggable plot handler. Only when no drag is in progress
 * do they reach the base class's mouse-key action lookup. Hotkeys from outside go through a small
 * table of row-moving performers or straight to the adapter, and are ignored while the plot is
 * hidden. A click timer plus the selected row index pairs left clicks into a double-click action,
 * and the row selector can be swapped or removed at any time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

public class BaseSpreadsheetInteraction : BaseCommonInteraction
{
    //for convenience
    protected readonly SpreadsheetAdapter Adapter;
    /// <summary>
    /// Hotkeys handled locally when they arrive through ExecuteActionExternal; any other action is
    /// passed to the adapter.
    /// </summary>
    private readonly Dictionary<HotkeyAction, Action> _externalActionPerformers;

    protected readonly SharedControlInteraction SharedControlInteraction;

    /// <summary>
    /// Null after RemoveRowSelector. Every use goes through a null-conditional call, so row
    /// selection, panning and double-click pairing then do nothing.
    /// </summary>
    private BaseSpreadsheetRowSelector _spreadsheetRowSelector;
    private readonly SpreadsheetWpfPlot _spreadsheetWpfPlot;

    public BaseSpreadsheetRowSelector SpreadsheetRowSelector
    {
        get => _spreadsheetRowSelector;
        protected set => _spreadsheetRowSelector = value;
    }

    /// <summary>
    /// Largest gap, in Environment.TickCount64 milliseconds, between two left clicks that still
    /// pair as a double click.
    /// </summary>
    private const int DoubleMouseClickInternalMs = 500;

    /// <summary>
    /// Tick of the unpaired first click, or -1 when no click is waiting for its pair.
    /// </summary>
    private long _lastLeftClickTick = -1;
    /// <summary>
    /// Row index recorded with the first click; null when none is waiting or no row selector was
    /// present.
    /// </summary>
    private int? _lastLeftClickRowIndex;

    public BaseSpreadsheetInteraction(SpreadsheetWpfPlot spreadsheetWpfPlot, HotkeysGroup controlHotkeys, SpreadsheetAdapter spreadsheetAdapter)
        : base(spreadsheetWpfPlot, controlHotkeys)
    {
        Adapter = spreadsheetAdapter;
        _spreadsheetWpfPlot = spreadsheetWpfPlot;
        SharedControlInteraction = SharedControlInteraction.Instance();

        _externalActionPerformers = new Dictionary<HotkeyAction, Action>
        {
            { HotkeyAction.MouseKeyBack, OnMouseKeyBack },
            { HotkeyAction.MouseKeyForward, OnMouseKeyForward },
            { HotkeyAction.NextRow, OnNextRow },
        };

        InitializedRegistries();
    }

    /// <summary>
    /// Moves the selection one row forward and pans when the new row passes the top-edge bound. The
    /// axis minimum is truncated toward zero: with Left.Min -10.4, topEdge is -10. A forced row of
    /// 12 passes 10 &lt;= 12 and pans by -(-10 + 12) = -2, while row 8 leaves the view alone.
    /// Nothing pans when there is no selector or it returns null.
    /// </summary>
    public void SelectNextRow()
    {
        int? forcedSelectedRow = _spreadsheetRowSelector?.ForceSelectRow(1);

        var topEdge = (int)PlotControl.Plot.Axes.Left.Min;
        if (forcedSelectedRow != null && Math.Abs(topEdge) <= forcedSelectedRow)
        {
            PlotControl.Plot.Axes.Pan(new ScottPlot.CoordinateOffset(0, -(topEdge + forcedSelectedRow.Value)));
        }
    }

    /// <summary>
    /// Mirror of SelectNextRow, bounded by the axis maximum minus two. With Left.Max -3.5,
    /// bottomEdge is -3 - 2 = -5. Row 4 passes 5 &gt;= 4 and pans by |-5 + 4| = 1, while row 6
    /// leaves the view alone.
    /// </summary>
    public void SelectPreviousRow()
    {
        int? forcedSelectedRow = _spreadsheetRowSelector?.ForceSelectRow(-1);

        var bottomEdge = (int)PlotControl.Plot.Axes.Left.Max - 2;
        if (forcedSelectedRow != null && Math.Abs(bottomEdge) >= forcedSelectedRow)
        {
            PlotControl.Plot.Axes.Pan(new ScottPlot.CoordinateOffset(0, Math.Abs(bottomEdge + forcedSelectedRow.Value)));
        }
    }

    public override void OnMouseMove(DpiMousePosition dpiMousePosition, MouseEventArgs e)
    {
        base.OnMouseMove(dpiMousePosition, e);

        //highlight row on hover
        if (DraggablePlotHandler is { IsDragged: false })
        {
            Adapter.HighlightedYCoordinate = PlotControl.Plot.GetCoordinates(dpiMousePosition.DpiX, dpiMousePosition.DpiY).Y;
        }

        DraggablePlotHandler?.OnMouseMove(dpiMousePosition, PlotControl, e);

        // Without an override the cursor keeps whatever was last set; MouseLeave resets it.
        if (PlotControl is FrameworkElement frameworkElement &&
            Adapter.TryGetCursorOverride(dpiMousePosition, out var cursor))
        {
            frameworkElement.Cursor = cursor;
        }
    }

    public override void MouseLeave()
    {
        base.MouseLeave();

        // Hover state is cleared in the row selector, the adapter highlight and the drag handler.
        SpreadsheetRowSelector?.OnMouseLeave();

        Adapter.HighlightedYCoordinate = null;

        DraggablePlotHandler?.OnMouseLeave(PlotControl);

        if (PlotControl is FrameworkElement frameworkElement)
        {
            // Null lets the element fall back to its inherited cursor, undoing any override from
            // OnMouseMove.
            frameworkElement.Cursor = null;
        }
    }

    public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        // When the adapter consumes the press, the row selector, drag handler and mouse-key
        // actions never see it.
        if (Adapter.TryHandleCustomMouseDown(dpiMousePosition, e))
        {
            return;
        }
        
        SpreadsheetRowSelector?.MouseDown(dpiMousePosition, e);
        DraggablePlotHandler?.MouseDown(dpiMousePosition, e);

        // A press that starts a drag is not also treated as a click action.
        if (DraggablePlotHandler is { IsDragged: true }) return;

        var mouseKey = DeviceHelper.GetMouseKey(e.ChangedButton);
        // Buttons without a mouse-key mapping stop here; mapped ones go to the base class's
        // ExecuteActionByMouseKey.
        if (mouseKey == MouseKeyType.None) return;
        ExecuteActionByMouseKey(mouseKey);
    }

    #region DEFAULT_PERFORMERS

    /// <summary>
    /// Pairs two calls into one double click. The first records the time and the row that
    /// ForceSelectRow(0) reports. The second, if it comes within 500 ms on the same non-null row,
    /// applies OnLeftDoubleClick to the adapter. For example, calls at 1000 and 1400 ms on row 3
    /// fire. A second call at 1400 ms on row 5 only clears the pair, and one at 1600 ms counts as a
    /// new first click.
    /// </summary>
    private void OnDoubleMouseLeftClick()
    {
        long tickNow = Environment.TickCount64;
        // The > 0 test treats the -1 sentinel as no waiting click.
        bool isPairing = _lastLeftClickTick > 0
                         && tickNow - _lastLeftClickTick <= DoubleMouseClickInternalMs;

        if (isPairing)
        {
            // second click in pair - current row index must be the same to fire
            int? currentRowIndex = _spreadsheetRowSelector?.ForceSelectRow(0);
            if (_lastLeftClickRowIndex.HasValue && _lastLeftClickRowIndex == currentRowIndex)
            {
                Adapter.ApplyAction(HotkeyAction.OnLeftDoubleClick);
            }

            // Cleared whether or not the action fired, so a third quick click starts a new pair
            // instead of firing again.
            _lastLeftClickTick = -1;
            _lastLeftClickRowIndex = null;
        }
        else
        {
            _lastLeftClickRowIndex = _spreadsheetRowSelector?.ForceSelectRow(0);
            _lastLeftClickTick = tickNow;
        }
    }

    private void OnMouseKeyBack()
    {
        SelectPreviousRow();
        Adapter.ApplyAction(HotkeyAction.MouseKeyBack);
    }

    private void OnMouseKeyForward()
    {
        SelectNextRow();
        Adapter.ApplyAction(HotkeyAction.MouseKeyForward);
    }

    private void OnNextRow()
    {
        SelectNextRow();
        Adapter.ApplyAction(HotkeyAction.MouseKeyForward);
    }

    private void OnMouseRightClick()
    {
        // Does nothing when no context-menu callback has been assigned.
        Adapter.ShowContextMenu?.Invoke();
    }

    #endregion

    public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        SpreadsheetRowSelector?.MouseUp(dpiMousePosition, e);
        DraggablePlotHandler?.MouseUp(dpiMousePosition, e, PlotControl);

        // After release, the hover highlight is recomputed from the pointer if it is still over
        // the control and no drag is in progress.
        if (Adapter.IsMouseOver && DraggablePlotHandler is { IsDragged: false })
        {
            Adapter.HighlightedYCoordinate = PlotControl.Plot.GetCoordinates(dpiMousePosition.DpiX, dpiMousePosition.DpiY).Y;
        }
    }

    public override void CheckPressedKeys()
    {
        base.CheckPressedKeys();
        // Runs after the base key check and records this instance on the shared singleton as the
        // spreadsheet that last checked keys.
        SharedControlInteraction.LastSpreadsheetInteraction = this;
    }

    protected override void ExecuteActionCore(HotkeyAction action)
    {
        Adapter.ApplyAction(action); //performing our special handlers with Owner
    }

    public override void ExecuteActionExternal(HotkeyAction action)
    {
        // A hidden spreadsheet ignores all external actions, including those with local
        // performers.
        if (_spreadsheetWpfPlot.IsVisible == false)
        {
            return;
        }

        if (_externalActionPerformers.TryGetValue(action, out var performer))
        {
            performer();
        }
        else if (action != HotkeyAction.None)
        {
            // Reached only for actions other than None that have no local performer.
            Adapter.ApplyAction(action); //performing our special handlers with Owner
        }
    }


    public void InsertRowSelector(BaseSpreadsheetRowSelector baseSpreadsheetRowSelector)
    {
        // Replaces any earlier selector; SpreadsheetModeManager inserts one when entering Default
        // mode.
        SpreadsheetRowSelector = baseSpreadsheetRowSelector;
    }

    public void RemoveRowSelector()
    {
        SpreadsheetRowSelector = null;
    }

    /// <summary>
    /// Indexer assignment overwrites entries already present, so these two mappings replace any
    /// earlier ones for the same actions.
    /// </summary>
    protected override void RegisterInternalActions(Dictionary<HotkeyAction, Action> actions)
    {
        //default registry - can be overriden
        actions[HotkeyAction.MouseKeyRight] = OnMouseRightClick;
        actions[HotkeyAction.OnLeftDoubleClick] = OnDoubleMouseLeftClick;
    }
}
