/*
 * Abstract source of the columns and rows a spreadsheet shows on the UI, supplied by subclasses.
 */
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;

public abstract class BaseSpreadsheetProcessor
{
    public abstract DisplayedSpreadsheetColumn[] GetDisplayedColumnsOnUi();

    public abstract DisplayedSpreadsheetRow[] GetDisplayedRowsOnUi();
}
