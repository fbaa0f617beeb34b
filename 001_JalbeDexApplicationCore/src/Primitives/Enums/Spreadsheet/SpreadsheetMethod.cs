/*
 * Spreadsheet method codes: Subscription is 70, SpreadsheetNewUpdate is 71 and AbortSession is 79.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet
{
    public enum SpreadsheetMethod
    {
        Subscription = 70,
        SpreadsheetNewUpdate,
        AbortSession = 79
    }
}
