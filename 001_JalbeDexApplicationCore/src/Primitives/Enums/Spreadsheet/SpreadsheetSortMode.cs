/*
 * Sort direction for a spreadsheet; None is the zero value, and Ascending and Descending follow
 * it.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet
{
    public enum SpreadsheetSortMode
    {
        None,
        Ascending,
        Descending
    }
}
