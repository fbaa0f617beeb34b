/*
 * Spreadsheet row as the watchlist shows it, adding the currency pair it displays, set once at
 * creation, and a settable filtered flag.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

public class DisplayedWatchlistRow : DisplayedSpreadsheetRow
{
        public required CurrencyPair CurrencyPair { get; init; }

        public bool IsFiltered { get => _isFiltered; set => _isFiltered = value; }
        private bool _isFiltered;
}
