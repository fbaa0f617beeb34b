/*
 * Keeps live price feeds in step with a changing set of watched currency pairs, grouped by market
 * into batches that each run on one subscription lifecycle. The replace path works on
 * watchlistBatches while holding subscriptionLock. It stops every batch touched by a removal and
 * reopens that batch's surviving pairs, together with the new pairs, in fresh batches sized by
 * maxSymbolsPerEndpoint. Dispose cancels the shared token source and stops all single-pair and
 * batch lifecycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Swaps one set of watched pairs for another. When one side is empty it hands off to the
    /// single-direction path; otherwise removals and additions happen together under subscriptionLock so the
    /// batch table watchlistBatches is never seen half-changed.
    /// </summary>
    private async Task ReplaceUpdatingAsync(IList<CurrencyPair> pairsToAdd, IList<CurrencyPair> pairsToRemove)
    {
        // pairsToAdd must be non-null; only pairsToRemove is checked for null.
        if (pairsToAdd.Count == 0)
        {
            if (pairsToRemove == null)
            {
                return;
            }
            StopUpdatingAsync(pairsToRemove);
        }
        else if (pairsToRemove == null || pairsToRemove.Count == 0)
        {
            if (pairsToAdd.Count == 0)
            {
                return;
            }
            BeginUpdatingAsync(pairsToAdd);
        }
        else
        {
            await subscriptionLock.WaitAsync();
            try
            {
                // Duplicate pairs fold into one set per market. Markets here are later read by
                // indexer from watchlistBatches, maxSymbolsPerEndpoint and
                // watchlistSubscriptionFactories, so each needs an entry in all three.
                Dictionary<ExchangeMarketKey, HashSet<CurrencyPair>> addedByMarket = pairsToAdd.GroupBy((CurrencyPair x) => x.Market).ToDictionary((IGrouping<ExchangeMarketKey, CurrencyPair> x) => x.Key, RegisterPairs);
                Dictionary<ExchangeMarketKey, HashSet<CurrencyPair>> removedByMarket = pairsToRemove.GroupBy((CurrencyPair x) => x.Market).ToDictionary((IGrouping<ExchangeMarketKey, CurrencyPair> x) => x.Key, UnregisterPairs);
                List<Task> tasks = new List<Task>();
                using Dictionary<ExchangeMarketKey, HashSet<CurrencyPair>>.Enumerator enumerator = removedByMarket.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    KeyValuePair<ExchangeMarketKey, HashSet<CurrencyPair>> keyValuePair = enumerator.Current;
                    keyValuePair.Deconstruct(out ExchangeMarketKey exchangeMarketKey, out HashSet<CurrencyPair> removedPairs);
                    // Indexed directly, so every market in the remove list must already have a
                    // batch list.
                    List<(HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>)> list = watchlistBatches[exchangeMarketKey];
                    using List<(HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>)>.Enumerator batchEnumerator = list.GetEnumerator();
                    while (batchEnumerator.MoveNext())
                    {
                        var (currencyPairs, lifecycle) = batchEnumerator.Current;
                        currencyPairs.ExceptWith(removedPairs);
                        // Survivors of a partly emptied batch join the add set, which is created
                        // if the market had only removals. For example, batch {A,B,C} with B
                        // removed and D added gives the add set {D,A,C}.
                        if (currencyPairs.Count > 0)
                        {
                            if (!addedByMarket.TryGetValue(exchangeMarketKey, out HashSet<CurrencyPair> leftover))
                            {
                                leftover = new HashSet<CurrencyPair>();
                                addedByMarket[exchangeMarketKey] = leftover;
                            }
                            leftover.UnionWith(currencyPairs);
                        }
                        // An emptied batch stops at once. One that still holds pairs keeps
                        // streaming for about five seconds while its replacement is started below,
                        // then stops.
                        tasks.Add(currencyPairs.Count == 0 ? lifecycle.StopAsync() : Task.Run(async delegate
                            {
                                await Task.Delay(5000);
                                await lifecycle.StopAsync();
                            }));
                    }
                    // Every stopped batch leaves the table; pairs left in partly emptied ones are
                    // opened again on new feeds below.
                    list.Clear();
                }
                using Dictionary<ExchangeMarketKey, HashSet<CurrencyPair>>.Enumerator addedEnumerator = addedByMarket.GetEnumerator();
                while (addedEnumerator.MoveNext())
                {
                    KeyValuePair<ExchangeMarketKey, HashSet<CurrencyPair>> keyValuePair = addedEnumerator.Current;
                    keyValuePair.Deconstruct(out ExchangeMarketKey addedKey, out HashSet<CurrencyPair> addedPairs);
                    // Nothing is subtracted for a market whose list was just cleared. For a market
                    // with only additions, pairs already served by an existing batch are dropped
                    // so they are not subscribed twice.
                    foreach ((HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>) remaining in watchlistBatches[addedKey])
                    {
                        addedPairs.ExceptWith(remaining.Item1);
                    }
                    겛(addedKey, addedPairs);
                    // New feeds are cut to the per-market batch size in maxSymbolsPerEndpoint; for example 25 pairs
                    // with a size of 10 give batches of 10, 10 and 5.
                    foreach (CurrencyPair[] chunk in addedPairs.Chunk(maxSymbolsPerEndpoint[addedKey]))
                    {
                        HashSet<CurrencyPair> batchPairs = new HashSet<CurrencyPair>(chunk);
                        // Each new batch gets its own lifecycle from the market's factory and is
                        // recorded in the table before the tasks are awaited.
                        SubscriptionLifecycle<HashSet<CurrencyPair>> batchLifecycle = watchlistSubscriptionFactories[addedKey]();
                        tasks.Add(batchLifecycle.StartAsync(batchPairs, fullySync: true));
                        watchlistBatches[addedKey].Add((batchPairs, batchLifecycle));
                    }
                }
                // Waits for every start and stop, including the delayed ones, so the lock stays
                // held for at least five seconds whenever a batch kept pairs.
                await Task.WhenAll(tasks);
            }
            finally
            {
                // Released in finally so a failing start or stop does not block later subscription
                // changes.
                subscriptionLock.Release();
            }
        }
    }

    /// <summary>
    /// Being async void, callers get control back before the feeds stop, and errors are only
    /// logged.
    /// </summary>
    public async void Dispose()
    {
        try
        {
            // Cancelled first so that work tied to cancellationTokenSource stops before the feeds are shut down.
            cancellationTokenSource.Cancel();
            // Both sequences are lazy; the lifecycles are enumerated and StopAsync is called only
            // when WhenAll consumes them below.
            IEnumerable<Task> first = subscriptionLifecycles.Values.Select((SubscriptionLifecycle<CurrencyPair> subscription) => subscription.StopAsync());
            IEnumerable<Task> second = watchlistBatches.Values.SelectMany((List<(HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>)> list) => list).Select(((HashSet<CurrencyPair>, SubscriptionLifecycle<HashSet<CurrencyPair>>) entry) => entry.Item2.StopAsync());
            await Task.WhenAll(first.Concat(second)).ConfigureAwait(continueOnCapturedContext: false);
            // Reached only if every stop succeeds; otherwise the exception goes to the console and
            // finalization is not suppressed.
            GC.SuppressFinalize(this);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
