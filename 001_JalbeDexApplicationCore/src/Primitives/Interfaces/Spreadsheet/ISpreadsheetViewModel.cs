/*
 * Sets up a plot, asynchronously, on the spreadsheet control it is given.
 */
using System.Threading.Tasks;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface ISpreadsheetViewModel
{
    Task InitializePlot(ISpreadsheetControl spreadsheetControl);
}
