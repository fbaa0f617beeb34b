/*
 * Builds the watchlist processor on first access, handing it the adapter and, when that adapter is
 * a WatchlistAdapter, its funding service.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistManagers;

public class WatchlistProcessorsManager
{
    public WatchlistProcessorsManager(SpreadsheetAdapter spreadsheetAdapter)
    {
        var watchlistAdapter = spreadsheetAdapter as WatchlistAdapter;

        // Any other adapter type yields a null funding service, which is passed to the processor
        // as is.
        var fundingService = watchlistAdapter?.FundingService;

        _watchlistProcessor = new Lazy<WatchlistProcessor>(() => new WatchlistProcessor(spreadsheetAdapter, fundingService));
    }

    private readonly Lazy<WatchlistProcessor> _watchlistProcessor;

    public WatchlistProcessor WatchlistProcessor => _watchlistProcessor.Value;
}
