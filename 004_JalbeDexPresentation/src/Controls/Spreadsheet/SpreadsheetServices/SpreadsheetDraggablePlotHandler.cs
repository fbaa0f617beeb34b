/*
 * Handles mouse input on the spreadsheet plot. In the header band it highlights the column under
 * the pointer and sorts on a left click. Near a column's right edge a press resizes the boundary
 * shared with the next column. Elsewhere, a left press followed by movement starts a drag-drop of
 * the row the selector returns, which subclasses perform in DoDragDrop. Click state is held in the
 * target column, its right neighbour, the press origin and the pressed button, and ResetClickState
 * clears all of it. UpdateDisplayedColumns must load the columns before any header hit-test can
 * succeed.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using ScottPlot;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;

public abstract class SpreadsheetDraggablePlotHandler(
    SpreadsheetAdapter adapter,
    BaseSpreadsheetProcessor baseSpreadsheetProcessor,
    BaseSpreadsheetRowSelector rowSelector,
    SpreadsheetRendererPack spreadsheetRendererPack)
    : BaseDraggablePlotHandler
{
    #region Fields

    private readonly SpreadsheetAdapter _adapter = adapter;
    private readonly BaseSpreadsheetProcessor _baseSpreadsheetProcessor = baseSpreadsheetProcessor;
    private readonly BaseSpreadsheetRowSelector _rowSelector = rowSelector;

    protected FrameworkElement Owner = null!;

    /// <summary>
    /// Empty until UpdateDisplayedColumns runs, so ChangeTargetColumn finds nothing before then.
    /// </summary>
    private DisplayedSpreadsheetColumn[] _displayedColumns = [];

    /// <summary>
    /// The header column under the pointer; while it is non-null, IsDragged reports true, even for
    /// a plain hover.
    /// </summary>
    private DisplayedSpreadsheetColumn? _targetColumn;

    /// <summary>
    /// Set only by InitAndValidateColumn; its left edge moves together with the target's right
    /// edge.
    /// </summary>
    private DisplayedSpreadsheetColumn? _rightColumn;

    private DisplayedSpreadsheetRow? _draggedRow;

    /// <summary>
    /// The target's right edge when the resize edge was found; each move adds the scaled pointer
    /// offset to this value.
    /// </summary>
    private double? _originalPriceValue;

    private DpiMousePosition? _originalMousePixelPosition;

    /// <summary>
    /// Plot units per column pixel, used to turn pointer movement into coordinate movement.
    /// </summary>
    private float _adjacentColumnRatio;

    private MouseButton? _pressedButton;

    private readonly SpreadsheetRendererPack _spreadsheetRendererPack = spreadsheetRendererPack;
    /// <summary>
    /// Serves as the pixel tolerance for hitting an edge and as the minimum coordinate width kept
    /// on each side during a resize.
    /// </summary>
    private const double DragDropRangePixel = 6d;
    /// <summary>
    /// Records whether this handler set the resize cursor, so it only resets a cursor it changed
    /// itself.
    /// </summary>
    private bool _wasCursorSizeWeSet;

    #endregion

    #region Properties

    public override bool IsDragged => _targetColumn is not null;

    #endregion

    #region Methods

    protected abstract void DoDragDrop(DisplayedSpreadsheetRow spreadsheetRow, FrameworkElement owner);

    public override void InjectOwner(
        FrameworkElement owner)
    {
        // Restores the cursor on the previous owner before switching, so no resize cursor is left
        // behind.
        if (Owner is not null) ToggleCursorForResize(false);

        Owner = owner;
    }

    public override void OnMouseLeave(
        IPlotControl plotControl)
    {
        // Leaving the plot cancels any press, drag flag and highlight.
        ResetClickState();
        plotControl.Refresh();
    }

    public override void OnMouseMove(
        DpiMousePosition dpiMousePosition,
        IPlotControl plotControl,
        MouseEventArgs e)
    {
        // Header tracking is suspended while a row is being dragged.
        if (_draggedRow is { IsDragged: true }) return;

        var wasTargetColumn = _targetColumn is not null;

        if (_targetColumn is not null)
            HandleTargetColumn(_targetColumn, dpiMousePosition);
        else
            ChangeTargetColumn(dpiMousePosition);

        // A refresh is needed when a column is highlighted now or was before, so the highlight is
        // drawn or erased.
        if (_targetColumn is not null || wasTargetColumn) plotControl.Refresh();

        if (Owner is null) return;

        // A left press made outside any header column starts a row drag on the next move.
        if (_pressedButton is MouseButton.Left && _targetColumn is null)
        {
            _rowSelector.ForceSelectRow(0);
            _draggedRow = _rowSelector.GetSelectedRow();

            if (_draggedRow is not null)
            {
                _draggedRow.IsDragged = true;

                _rowSelector.OnDragStarted();

                DoDragDrop(_draggedRow, Owner);
                // The drag loop takes the button release, so MouseUp does not run after a drop.
                ResetClickState();
            }
        }
    }

    protected void HandleTargetColumn(
        DisplayedSpreadsheetColumn targetColumn,
        DpiMousePosition dpiMousePosition)
    {
        if (targetColumn.IsResizing && _originalMousePixelPosition.HasValue && _originalPriceValue.HasValue &&
            _rightColumn is not null)
        {
            // Example: column coordinates 0 to 30 over 300 pixels give a ratio of 0.1, so a
            // 40-pixel move shifts the edge from 30 to 34. The result is clamped between the
            // target's left edge plus 6 and the neighbour's right edge minus 6, and within 0 to
            // EdgeValue.
            var pixelMoved = (dpiMousePosition.RawX - _originalMousePixelPosition.Value.RawX) * _adjacentColumnRatio;

            var leftBound = Math.Max(targetColumn.XLeftCoordinate + DragDropRangePixel, 0);
            var rightBound = Math.Min(_rightColumn.XRightCoordinate - DragDropRangePixel,
                PlotUtilities.EdgeValue);

            // When the two columns leave no room between those limits, the edge stays where it is.
            if (leftBound > rightBound) return;

            var newPriceValue = double.Clamp(_originalPriceValue.Value + pixelMoved, leftBound, rightBound);

            targetColumn.XRightCoordinate = newPriceValue;
            _rightColumn.XLeftCoordinate = newPriceValue;
        }
        else
        {
            // When not resizing, the hit test runs again so the highlight follows the pointer.
            ChangeTargetColumn(dpiMousePosition);
        }
    }

    protected void ChangeTargetColumn(DpiMousePosition dpiMousePosition)
    {
        // Below the header row height the pointer is on no header, so any highlight is cleared.
        if (dpiMousePosition.RawY > _spreadsheetRendererPack.RowHeightPixel)
        {
            CleanHighlightingTargetColumn(true);
            return;
        }

        for (var i = 0; i < _displayedColumns.Length; i++)
        {
            var column = _displayedColumns[i];

            // Columns are scanned in order, and the first whose pixel span, widened by the
            // tolerance on the right, contains X is chosen.
            if (column.XRightPixel + DragDropRangePixel < dpiMousePosition.RawX) continue;

            if (column.XLeftPixel > dpiMousePosition.RawX) continue;

            // Near the right edge the column becomes ready to resize only if a right neighbour
            // exists; otherwise it falls through to a plain hover.
            if (Math.Abs(dpiMousePosition.RawX - column.XRightPixel) <= DragDropRangePixel &&
                InitAndValidateColumn(i, _displayedColumns))
            {
                SetHighlightedTargetColumn(column, isReadyToResize: true);
                return;
            }

            SetHighlightedTargetColumn(column);
            return;
        }

        CleanHighlightingTargetColumn(true);
    }

    private void ToggleCursorForResize(bool shouldResize)
    {
        if (Owner is null) return;
        if (shouldResize && !_wasCursorSizeWeSet)
        {
            _wasCursorSizeWeSet = true;
            Owner.Cursor = Cursors.SizeWE;
        }
        else if (!shouldResize && _wasCursorSizeWeSet)
        {
            _wasCursorSizeWeSet = false;
            Owner.Cursor = null;
        }
    }

    private void ResetClickState()
    {
        _pressedButton = null;

        CleanDraggedRow();
        CleanHighlightingTargetColumn(true);
    }

    private void CleanDraggedRow()
    {
        if (_draggedRow is not null)
            _draggedRow.IsDragged = false;

        _draggedRow = null;
    }

    /// <summary>
    /// forceRefresh only decides whether the cursor is restored; SetHighlightedTargetColumn passes
    /// false because it sets the cursor itself right afterwards.
    /// </summary>
    private void CleanHighlightingTargetColumn(bool forceRefresh)
    {
        if (_targetColumn is not null)
        {
            _targetColumn.IsResizing = false;
            _targetColumn.IsReadyToResize = false;
            _targetColumn.IsMouseOver = false;
        }

        _targetColumn = null;
        _rightColumn = null;

        _originalPriceValue = null;
        _originalMousePixelPosition = null;

        if (forceRefresh) ToggleCursorForResize(false);
    }

    private bool InitAndValidateColumn(
        int columnIndex,
        DisplayedSpreadsheetColumn[] displayedSpreadsheetColumns)
    {
        // A right neighbour is required, so this fails without side effects for the last column,
        // for fewer than two columns, and for a negative index.
        if (columnIndex >= displayedSpreadsheetColumns.Length - 1 ||
            displayedSpreadsheetColumns.Length < 2 || columnIndex < 0) return false;

        var leftColumn = displayedSpreadsheetColumns[columnIndex];

        _originalPriceValue = leftColumn.XRightCoordinate;
        _rightColumn = displayedSpreadsheetColumns[columnIndex + 1];

        var priceWidthColumn = (float)(leftColumn.XRightCoordinate - leftColumn.XLeftCoordinate);
        var pixelWidthColumn = leftColumn.XRightPixel - leftColumn.XLeftPixel;
        // If the left column has no positive width in pixels or coordinates, the ratio comes from
        // the right neighbour. If that width is not positive either, a fixed 0.2 is used.
        if (pixelWidthColumn <= 0 || priceWidthColumn <= 0)
        {
            priceWidthColumn = (float)(_rightColumn.XRightCoordinate - _rightColumn.XLeftCoordinate);
            pixelWidthColumn = _rightColumn.XRightPixel - _rightColumn.XLeftPixel;
        }

        if (pixelWidthColumn <= 0 || priceWidthColumn <= 0)
            _adjacentColumnRatio = 0.2f;
        else
            _adjacentColumnRatio = priceWidthColumn / pixelWidthColumn;

        return true;
    }

    private void SetHighlightedTargetColumn(
        DisplayedSpreadsheetColumn column,
        bool isReadyToResize = false,
        bool isResizing = false)
    {
        if (!ReferenceEquals(_targetColumn, column)) CleanHighlightingTargetColumn(false);

        _targetColumn = column;
        // The flags are exclusive: the plain hover flag is set only when neither resize state is
        // requested.
        _targetColumn.IsMouseOver = isReadyToResize is false && isResizing is false;
        _targetColumn.IsResizing = isResizing;
        _targetColumn.IsReadyToResize = isReadyToResize;
        ToggleCursorForResize(isReadyToResize || isResizing);
    }

    public override void MouseDown(
        DpiMousePosition dpiMousePosition,
        MouseButtonEventArgs e)
    {
        // Ignored while another press is already tracked.
        if (e.LeftButton == MouseButtonState.Pressed && !_pressedButton.HasValue)
        {
            // A plain click on a hovered header sorts by that column's index and current sort
            // mode. No button is tracked afterwards, so no row drag follows.
            if (_targetColumn is not null && _targetColumn.IsReadyToResize is false &&
                _targetColumn.IsResizing is false)
                _adapter.ApplySortByColumn?.Invoke((_targetColumn.Index, _targetColumn.SortMode));
            else if (_targetColumn is { IsReadyToResize: true })
            {
                // On a resize edge the press origin is stored, and later moves measure from it.
                _pressedButton = MouseButton.Left;
                _targetColumn.IsResizing = true;
                _originalMousePixelPosition = dpiMousePosition;
            }
            else
            {
                // Anywhere else the press is tracked so that the next move can start a row drag.
                _pressedButton = MouseButton.Left;
            }
        }

        // A right press during a tracked left press cancels everything.
        if (e.RightButton == MouseButtonState.Pressed)
            if (_pressedButton is MouseButton.Left)
                ResetClickState();
    }

    public override void MouseUp(
        DpiMousePosition dpiMousePosition,
        MouseButtonEventArgs e,
        IPlotControl plotControl)
    {
        // The row's drag flag is cleared on every release, even with no tracked press.
        CleanDraggedRow();

        if (_pressedButton is null) return;

        // During a resize, the column state is cleared only once the tracked button reports
        // released; otherwise the press stays active.
        if (_targetColumn is { IsResizing: true })
        {
            MouseButtonState? pressedButtonState = _pressedButton switch
            {
                MouseButton.Left => e.LeftButton,
                MouseButton.Right => e.RightButton,
                _ => null
            };

            if (pressedButtonState is null or MouseButtonState.Pressed) return;

            if (_targetColumn is not null)
                CleanHighlightingTargetColumn(true);
        }

        _pressedButton = null;
        plotControl.Refresh();
    }

    public override void ClearDisplayedDraggable()
    {
        CleanDraggedRow();
    }

    public void UpdateDisplayedColumns()
    {
        // Resetting first ensures no column from the previous array stays targeted.
        ResetClickState();
        _displayedColumns = _baseSpreadsheetProcessor.GetDisplayedColumnsOnUi();
    }

    #endregion
}
