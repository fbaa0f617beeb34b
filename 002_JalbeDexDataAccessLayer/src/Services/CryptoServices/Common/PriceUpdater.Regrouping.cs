/*
 * Periodically folds per-pair price subscriptions into batched subscriptions per exchange and
 * market, holding a semaphore that guards the shared subscription state. Every 15 minutes the loop
 * stops the pairs queued in _pendingBatchStops and every individual subscription in _currentSubs.
 * Then, for each market key in _batchSubs, it tears down all batch subscriptions and rebuilds them
 * from the merged symbol set in chunks of the configured size. UpdateCurrencyPairBatchAsync runs a
 * one-off update only when no continuous update task exists.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using System.Diagnostics;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    public async Task UpdateCurrencyPairBatchAsync(IList<CurrencyPair> batchPairs)
    {
        if (_continuousUpdateTask == null)
        {
            await UpdateCurrencyPairAsync(batchPairs).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The method awaits nothing, so it returns an already completed task holding a subscription
    /// built with two null arguments.
    /// </summary>
    private async Task<RenewableSubscription> CreateEmptySpotSubscription() => new RenewableSubscription(null, null);

    private async Task<RenewableSubscription> CreateEmptyFuturesSubscription() => new RenewableSubscription(null, null);

    private async Task SubscribeToUpdates(CancellationToken cancellationToken)
    {
        try
        {
            while (!_shutdownCts.IsCancellationRequested)
            {
                // The delay observes cancellationToken, while the loop condition checks
                // _shutdownCts. Cancelling the token throws OperationCanceledException, which the
                // outer handler swallows, ending the loop.
                await Task.Delay(TimeSpan.FromMinutes(15), cancellationToken);

                // The wait is outside the try, so the finally releases only a semaphore this pass
                // actually holds.
                await _stateSemaphore.WaitAsync();
                try
                {
                    var batchesToStop = new HashSet<CurrencyPair>();
                    var batchesToRestart = new HashSet<CurrencyPair>();
                    var pricesToUpdate = new List<Task>();

                    foreach (var pair in _pendingBatchStops)
                    {
                        // A pair with its own subscription is simply stopped. Otherwise, if it
                        // sits in a batch with the same exchange and market, it is recorded so
                        // that the rebuild below drops it.
                        if (_currentSubs.TryRemove(pair, out var sub))
                        {
                            pricesToUpdate.Add(sub.StopAsync());
                        }
                        else if (_batchSubs.TryGetValue(new ExchangeMarketKey(pair.ExchangeType, pair.MarketType), out var batches))
                        {
                            foreach (var batch in batches)
                            {
                                if (batch.symbols.Contains(pair))
                                {
                                    batchesToRestart.Add(pair);
                                }
                            }
                        }
                    }
                    _pendingBatchStops.Clear();

                    // Every remaining individual subscription is stopped, and its pair is queued
                    // to be merged into the batches of its key.
                    foreach (var (pair, sub) in _currentSubs)
                    {
                        pricesToUpdate.Add(sub.StopAsync());
                        batchesToStop.Add(pair);
                    }
                    _currentSubs.Clear();

                    var groupedBatchPairs = batchesToStop.GroupBy(p => new ExchangeMarketKey(p.ExchangeType, p.MarketType))
                        .ToDictionary(g => g.Key, g => g.ToHashSet());
                    var groupedBatchesToRestart = batchesToRestart.GroupBy(p => new ExchangeMarketKey(p.ExchangeType, p.MarketType))
                        .ToDictionary(g => g.Key, g => g.ToHashSet());

                    foreach (var (marketKey, batches) in _batchSubs)
                    {
                        var stoppingTasks = new List<Task>();
                        foreach (var (_, batchSub) in batches)
                        {
                            stoppingTasks.Add(batchSub.StopAsync());
                        }

                        // The new set starts from all symbols of the existing batches. It then
                        // gains this key's formerly individual pairs and loses the pairs pending
                        // stop.
                        var reusableBatches = batches.SelectMany(p => p.symbols).ToHashSet();

                        if (groupedBatchPairs.TryGetValue(marketKey, out var requirements))
                        {
                            reusableBatches.UnionWith(requirements);
                        }

                        if (groupedBatchesToRestart.TryGetValue(marketKey, out var toBeDeleted))
                        {
                            reusableBatches.ExceptWith(toBeDeleted);
                        }

                        // Old batch subscriptions must finish stopping before replacements for the
                        // same symbols are started.
                        await Task.WhenAll(stoppingTasks);

                        var newBatch = new List<(HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>)>();

                        // The set is chunked by the key's batch size. With size 50 and 120 pairs,
                        // i runs 0, 50 and 100, giving batches of 50, 50 and 20.
                        for (int i = 0; i < reusableBatches.Count; i += _subscriptionPairBatchSize[marketKey])
                        {
                            var currentBatch = reusableBatches.Skip(i).Take(_subscriptionPairBatchSize[marketKey]).ToHashSet();
                            if (currentBatch.Count == 0)
                            {
                                break;
                            }

                            var batchElement = _batchSubCreate[marketKey]();
                            pricesToUpdate.Add(batchElement.StartAsync(currentBatch, true));
                            newBatch.Add((currentBatch, batchElement));
                        }
                        // The list is refilled in place, so _batchSubs keeps the same list
                        // instance for this key.
                        batches.Clear();
                        batches.AddRange(newBatch);
                    }

                    // Waits together on the stops of the individual subscriptions and the starts
                    // of all new batches.
                    await Task.WhenAll(pricesToUpdate);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Other failures are only traced, and the loop carries on to the next cycle.
                    // Cancellation passes through the filter and ends the loop.
                    Trace.TraceError($"Periodic batch regroup failed: {ex}");
                }
                finally
                {
                    _stateSemaphore.Release();
                }
            }
        }
        catch (OperationCanceledException) { }
    }
}
