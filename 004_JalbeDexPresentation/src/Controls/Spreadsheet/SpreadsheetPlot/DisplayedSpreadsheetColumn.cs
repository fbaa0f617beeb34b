/*
 * Holds one visible spreadsheet column: its horizontal span in plot coordinates and in pixels,
 * position index, header text, translation key and sort mode. It also carries the hover and resize
 * flags that the drag handler sets while the pointer is over the header.
 */
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;

namespace JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

public class DisplayedSpreadsheetColumn(
    double xLeft,
    double xRight,
    int index,
    string headerText,
    TranslationKey translationKey,
    SpreadsheetSortMode sortMode)
{
    #region Properties

    public double XLeftCoordinate { get; set; } = xLeft;

    public double XRightCoordinate { get; set; } = xRight;

    /// <summary>
    /// The constructor does not set the pixel edges, so they stay 0 until assigned; header
    /// hit-testing reads these, while resizing writes only the coordinate edges.
    /// </summary>
    public float XLeftPixel { get; set; }

    public float XRightPixel { get; set; }

    public int Index { get; set; } = index;

    public string HeaderText { get; set; } = headerText;

    public bool IsResizing { get; set; }

    public bool IsReadyToResize { get; set; }

    public bool IsMouseOver { get; set; }

    public SpreadsheetSortMode SortMode { get; set; } = sortMode;

    public TranslationKey TranslationKey { get; init; } = translationKey;

    #endregion
}
