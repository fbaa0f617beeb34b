/*
 * Watchlist on/off flags: the nine inherited screener flags plus eight more for price, 24h volume,
 * four trade-count windows, volume expansion and funding. Each flag pairs with a threshold in
 * IWatchlistMetricsConfigurable.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;

public interface IWatchlistEnabledMetricsConfigurable : IScreenerEnabledMetricsConfigurable
{
    bool PriceThresholdEnabled { get; }
    bool Volume24hThresholdEnabled { get; }
    bool Trades5mThresholdEnabled { get; }
    bool Trades1hThresholdEnabled { get; }
    bool Trades4hThresholdEnabled { get; }
    bool Trades24hThresholdEnabled { get; }
    bool VolumeExpandThresholdEnabled { get; }
    bool FundingThresholdEnabled { get; }
}
