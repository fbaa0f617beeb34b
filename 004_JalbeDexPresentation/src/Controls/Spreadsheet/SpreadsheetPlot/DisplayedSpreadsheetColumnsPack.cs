/*
 * Bundles a dictionary of decimal values keyed by integer column index.
 */
namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

public class DisplayedSpreadsheetColumnsPack
{
    #region Properties

    public required Dictionary<int, decimal> MaxDecimalsData { get; init; }

    #endregion
}
