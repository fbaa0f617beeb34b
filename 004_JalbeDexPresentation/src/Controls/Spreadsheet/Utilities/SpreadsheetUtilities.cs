namespace JalbeDex.Presentation.Controls.Spreadsheet.Utilities;

public static class SpreadsheetUtilities
{
    /// <summary>
    /// A public mutable static, so any change here affects every spreadsheet.
    /// </summary>
    public static double HeaderCoordinatesHeight = 1.5d;

    /// <summary>
    /// Vertical span, in row units, the spreadsheet shows before its first resize sets the span
    /// from the control height.
    /// </summary>
    public static double DefaultSpreadsheetChartPriceHeight = 30d;
}
