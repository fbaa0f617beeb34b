namespace JalbeDex.Presentation.Controls.Spreadsheet.Utilities;

public static class SpreadsheetUtilities
{
    /// <summary>
    /// A public mutable static, so any change here affects every spreadsheet.
    /// </summary>
    public static double HeaderCoordinatesHeight = 1.5d;
}
