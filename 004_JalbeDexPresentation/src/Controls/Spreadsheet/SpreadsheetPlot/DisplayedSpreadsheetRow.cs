/*
 * Holds one displayed row's cells as three dictionaries keyed by data column index, for text,
 * theme color and decimal values, plus selection and drag flags. Each getter returns null for a
 * column missing from its dictionary instead of throwing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

public class DisplayedSpreadsheetRow
{
    #region Properties

    public bool IsSelected { get; set; }

    /// <summary>
    /// The drag handler sets this when a row drag-drop starts and clears it whenever it resets its
    /// drag state.
    /// </summary>
    public bool IsDragged { get; set; }

    public required Dictionary<int, string> StringData { get; init; }

    public required Dictionary<int, ThemeColorType> ColorData { get; init; }

    public required Dictionary<int, decimal> DecimalsData { get; init; }

    #endregion

    #region Methods

    public string? GetText(int dataColumnIndex)
    {
        return StringData.TryGetValue(dataColumnIndex, out var value) ? value : null;
    }

    public decimal? GetDecimal(int dataColumnIndex)
    {
        return DecimalsData.TryGetValue(dataColumnIndex, out var value) ? value : null;
    }

    public ThemeColorType? GetColor(int dataColumnIndex)
    {
        return ColorData.TryGetValue(dataColumnIndex, out var value) ? value : null;
    }

    #endregion
}
