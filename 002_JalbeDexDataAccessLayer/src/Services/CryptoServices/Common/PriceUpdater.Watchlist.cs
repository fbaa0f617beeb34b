using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// The members WatchlistManager calls: a watchlist's displayed pairs are followed through the
/// watchlist batches, after a delay that a newer call or a cancel replaces.
/// </summary>
public partial class PriceUpdater
{
    // Pending delayed update of each watchlist.
    private readonly ConcurrentDictionary<WatchlistModel, CancellationTokenSource> refreshCancellations = new();

    // The displayed pairs of each watchlist as last followed; together they are the batch symbols.
    private readonly ConcurrentDictionary<WatchlistModel, HashSet<CurrencyPair>> watchlistUpdatedPairs = new();

    // Told about a pair whose stream failed to open, so the watchlists showing it refresh.
    private event Action<CurrencyPair>? requireRefreshFromCurrentCrypto;

    public void SubscribeToRequireRefreshFromCurrentCrypto(Action<CurrencyPair> handler)
        => requireRefreshFromCurrentCrypto += handler;

    public CancellationTokenSource GetRefreshCancellationToken(WatchlistModel watchlistModel)
        => refreshCancellations.GetOrAdd(watchlistModel, _ => new CancellationTokenSource());

    public async Task RespectWorkflowLock(SemaphoreSlim sem, Func<Task> workflow)
    {
        await sem.WaitAsync();
        try
        {
            await workflow();
        }
        finally
        {
            sem.Release();
        }
    }

    public async Task PerformDelayedManualPriceUpdate(WatchlistModel watchlistModel, int delayMilliseconds)
    {
        var cancellation = new CancellationTokenSource();
        if (refreshCancellations.TryGetValue(watchlistModel, out var pending))
            pending.Cancel();
        refreshCancellations[watchlistModel] = cancellation;

        try
        {
            await Task.Delay(delayMilliseconds, cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await subscriptionLock.WaitAsync();
        try
        {
            // Pairs of a market with no batch stream are left out; the other markets' batches open.
            watchlistUpdatedPairs[watchlistModel] = watchlistModel.DisplayedCurrencyPairs.Where(x => watchlistSubscriptionFactories.ContainsKey(new(x.ExchangeType, x.MarketType))).ToHashSet();
            await UpdateWatchlistBatchesAsync();
        }
        finally
        {
            subscriptionLock.Release();
        }
    }
}
