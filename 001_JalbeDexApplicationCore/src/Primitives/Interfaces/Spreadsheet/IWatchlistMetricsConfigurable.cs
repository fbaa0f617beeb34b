/*
 * Watchlist decimal thresholds: the nine inherited screener thresholds plus eight more. Each has a
 * same-stem Enabled flag in IWatchlistEnabledMetricsConfigurable.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface IWatchlistMetricsConfigurable : IScreenerMetricsConfigurable
{
    decimal PriceThreshold { get; }
    decimal Volume24hThreshold { get; }
    decimal Trades5mThreshold { get; }
    decimal Trades1hThreshold { get; }
    decimal Trades4hThreshold { get; }
    decimal Trades24hThreshold { get; }
    decimal VolumeExpandThreshold { get; }
    decimal FundingThreshold { get; }
}
