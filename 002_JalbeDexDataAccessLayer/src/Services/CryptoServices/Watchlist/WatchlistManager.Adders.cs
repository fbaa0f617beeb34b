using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

/// <summary>
/// The multi-adder's choice that WatchlistViewModel applies: written from that caller.
/// </summary>
public partial class WatchlistManager
{
    /// <summary>
    /// The markets given become the watchlist's enabled markets (invalid keys dropped) and the
    /// watchlist is rebuilt from them, under the same lock as the filtering adders' swap.
    /// </summary>
    public async Task SwapAdders(WatchlistModel watchlistModel, List<ExchangeAndMarketTypeKey> adders)
    {
        var semaphoreSlim = refreshLocks.GetOrAdd(watchlistModel, _ => new SemaphoreSlim(1));

        await UpdateMarketTypesWithAutoSave(semaphoreSlim, () =>
        {
            watchlistModel.EnabledExchangeAndMarketTypeKeys = adders.Where(x => x.IsValid).ToHashSet();
            RefreshWatchlistModel(watchlistModel);
            return Task.CompletedTask;
        });
    }
}
