/*
 * Pushes filter thresholds from the watchlist models into the GUI filter. Each of nine settings is
 * read through a flag selector paired with a value selector over WatchlistModels, and all nine
 * results go to the filter in one call.
 */
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist
{
    public partial class WatchlistManager
    {
        public async Task UpdateFilters()
        {
            // Arguments are positional, so their order must match the parameter order of the
            // filter's UpdateFilters. Only the correlation setting goes through
            // GetEnabledCorrelationThreshold rather than GetEnabledThreshold.
            GetGuiFilter().UpdateFilters(
                GetEnabledThreshold(x => x.NatrThresholdEnabled, x => x.NatrThreshold, WatchlistModels),
                GetEnabledCorrelationThreshold(x => x.BtcCorrelationThresholdEnabled, x => x.BtcCorrelationThreshold, WatchlistModels),
                GetEnabledThreshold(x => x.RelativeVolumeThresholdEnabled, x => x.RelativeVolumeThreshold, WatchlistModels),
                GetEnabledThreshold(x => x.MinChangePercent1hEnabled, x => x.MinChangePercent1h, WatchlistModels),
                GetEnabledThreshold(x => x.MinChangePercent4hEnabled, x => x.MinChangePercent4h, WatchlistModels),
                GetEnabledThreshold(x => x.MinChangePercent24hEnabled, x => x.MinChangePercent24h, WatchlistModels),
                GetEnabledThreshold(x => x.VolatilityThresholdEnabled, x => x.VolatilityThreshold, WatchlistModels),
                GetEnabledThreshold(x => x.VolatilityExpandThresholdEnabled, x => x.VolatilityExpandThreshold, WatchlistModels),
                GetEnabledThreshold(x => x.ImpulsePercentThresholdEnabled, x => x.ImpulsePercentThreshold, WatchlistModels));
        }
    }
}
