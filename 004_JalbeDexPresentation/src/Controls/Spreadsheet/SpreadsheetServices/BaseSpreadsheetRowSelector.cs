/*
 * Tracks one selected row among the rows the processor currently shows, keeping its IsSelected
 * flag in step and redrawing the injected plot after each selection. A row can be chosen by a
 * mouse press mapped through the adapter's highlighted Y coordinate, by a direct index, or by
 * stepping with an offset. Derived classes own the TargetRow storage, and InjectPlot must be
 * called before any redraw can happen.
 */
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using ScottPlot;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;

public abstract class BaseSpreadsheetRowSelector
{
    private readonly SpreadsheetAdapter _adapter;
    private readonly BaseSpreadsheetProcessor _baseSpreadsheetProcessor;
    private readonly SpreadsheetRendererPack _spreadsheetRendererPack;

    private IPlotControl? _plotControl;

    protected abstract DisplayedSpreadsheetRow? TargetRow { get; set; }

    public DisplayedSpreadsheetRow? GetSelectedRow()
    {
        return TargetRow;
    }

    public BaseSpreadsheetRowSelector(SpreadsheetAdapter adapter,
                                      BaseSpreadsheetProcessor baseSpreadsheetProcessor,
                                      SpreadsheetRendererPack spreadsheetRendererPack)
    {
        _adapter = adapter;
        _baseSpreadsheetProcessor = baseSpreadsheetProcessor;
        _spreadsheetRendererPack = spreadsheetRendererPack;
    }

    public virtual void InjectPlot(IPlotControl plotControl)
    {
        _plotControl = plotControl;
    }

    public virtual void OnMouseLeave()
    {

    }

    public virtual void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {

    }

    public virtual void OnDragStarted()
    {

    }

    public virtual void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        // A press within the top RowHeightPixel band, or one with no highlighted coordinate or a
        // positive one, clears the selection instead of choosing a row.
        if (dpiMousePosition.RawY <= _spreadsheetRendererPack.RowHeightPixel || _adapter.HighlightedYCoordinate is null or > 0)
        {
            Unselect();

            return;
        }

        // Only zero or negative coordinates get here; the cast truncates and Math.Abs flips the
        // sign, so -3.7 selects row 3.
        var index = Math.Abs((int)_adapter.HighlightedYCoordinate!.Value);

        var displayedRows = _baseSpreadsheetProcessor.GetDisplayedRowsOnUi();

        // An index past the shown rows leaves the current selection untouched.
        if (displayedRows.Length == 0 || index >= displayedRows.Length) return;

        SelectRow(displayedRows[index]);
    }

    public void SelectDisplayedRowByIndex(int index)
    {
        var displayedRows = _baseSpreadsheetProcessor.GetDisplayedRowsOnUi();

        if (displayedRows.Length == 0 || index < 0 || index >= displayedRows.Length) return;

        SelectRow(displayedRows[index]);
    }

    public int? ForceSelectRow(int indexOffset)
    {
        int selectedIndex = -1;

        var displayedRows = _baseSpreadsheetProcessor.GetDisplayedRowsOnUi();

        if (displayedRows.Length == 0) return null;

        // A missing target, or one that is no longer shown, restarts at row 0 and ignores the
        // offset; otherwise the offset steps from the target's current position.
        if (TargetRow != null)
        {
            selectedIndex = Array.IndexOf(displayedRows, TargetRow);
        }

        if (selectedIndex == -1)
        {
            selectedIndex = 0;
        }
        else
        {
            selectedIndex += indexOffset;
        }

        // Stepping past either end returns null and keeps the current row, e.g. five rows with row
        // 4 selected and offset +1 gives 5.
        if (selectedIndex >= displayedRows.Length || selectedIndex < 0)
        {
            if (indexOffset == 0)
            {
                Unselect();

                _plotControl?.Refresh();
            }

            return null;
        }

        SelectRow(displayedRows[selectedIndex]);

        return selectedIndex;
    }

    private void SelectRow(DisplayedSpreadsheetRow displayedRow)
    {
        // Clearing the old row first keeps at most one row flagged IsSelected.
        Unselect();

        TargetRow = displayedRow;

        TargetRow.IsSelected = true;

        _plotControl?.Refresh();
    }

    private void Unselect()
    {
        if (TargetRow is null) return;

        TargetRow.IsSelected = false;

        TargetRow = null;
    }
}
