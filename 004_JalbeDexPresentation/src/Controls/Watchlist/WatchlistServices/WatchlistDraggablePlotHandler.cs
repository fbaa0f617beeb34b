/*
 * Drag handler for the watchlist plot that, when a drag starts from a row, passes that row's
 * currency pair to WPF drag-and-drop as a copy.
 */
using System.Windows;

using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;

public sealed class WatchlistDraggablePlotHandler(
        SpreadsheetAdapter adapter, BaseSpreadsheetProcessor baseSpreadsheetProcessor,
                BaseSpreadsheetRowSelector rowSelector, SpreadsheetRendererPack spreadsheetRendererPack) :
        SpreadsheetDraggablePlotHandler(adapter, baseSpreadsheetProcessor, rowSelector, spreadsheetRendererPack)
{
        protected override void DoDragDrop(DisplayedSpreadsheetRow spreadsheetRow, FrameworkElement owner)
        {
                // Rows of any other type start no drag, and WPF's DoDragDrop blocks until the drop
                // ends.
                if (spreadsheetRow is DisplayedWatchlistRow watchlistRow)
                        DragDrop.DoDragDrop(owner, watchlistRow.CurrencyPair, DragDropEffects.Copy);
        }
}
