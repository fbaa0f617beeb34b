/*
 * Spreadsheet mode with a single member, Default, explicitly set to zero.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;

public enum SpreadsheetMode
{
    Default = 0
}
