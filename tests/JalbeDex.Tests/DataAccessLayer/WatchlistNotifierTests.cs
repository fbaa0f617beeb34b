/*
 * Tests WatchlistNotifier's per-pair delivery of Added, Modified and Removed events to subscribed
 * refresh services, and its per-pair locking. RecordingRefresh logs each event and can run a hook
 * inside a Modified callback; the lock tests use that hook to start competing calls while the pair
 * is held.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class WatchlistNotifierTests
{
    private static readonly CurrencyPair Pair = NewPair();

    /// <summary>
    /// Builds a fresh instance with the same field values as Pair, for tests that need a separate
    /// but equal pair.
    /// </summary>
    private static CurrencyPair NewPair() => new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "ETHUSDT",
        BaseAsset = "ETH",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Bybit,
        MarketType = MarketType.Spot,
        TickSize = 0.01m
    };

    [Fact]
    public async Task PriceChangesReachEverySubscriberOfThePairUntilItUnsubscribes()
    {
        var notifier = new WatchlistNotifier();
        var first = new RecordingRefresh();
        var second = new RecordingRefresh();

        await notifier.Subscribe(Pair, first);
        // Subscribing first twice still leaves a single Added event in its log.
        await notifier.Subscribe(Pair, first);
        await notifier.Subscribe(Pair, second);
        await notifier.Modified(Pair);
        await notifier.Unsubscribe(Pair, first);
        await notifier.Modified(Pair);

        // Unsubscribe sends Removed only to the subscriber that leaves, so the second Modified
        // reaches second alone.
        Assert.Equal([CollectionEventType.Added, CollectionEventType.Modified, CollectionEventType.Removed], first.Events);
        Assert.Equal([CollectionEventType.Added, CollectionEventType.Modified, CollectionEventType.Modified], second.Events);
    }

    [Fact]
    public async Task AnEqualPairInstanceWaitsWhileThePairIsInUse()
    {
        var notifier = new WatchlistNotifier();
        var holder = new RecordingRefresh();
        var ranAlongside = false;
        // This runs inside Modified while the pair is held; Wait(200) returns false when the
        // competing Subscribe, made on a separate equal instance, has not finished within 200 ms.
        holder.OnModified = () => ranAlongside = Task.Run(() => notifier.Subscribe(NewPair(), new RecordingRefresh())).Wait(200);

        await notifier.Subscribe(Pair, holder);
        await notifier.Modified(Pair);

        Assert.False(ranAlongside);
    }

    [Fact]
    public async Task ACallerThatWaitedOnADroppedLockWaitsForThePairsCurrentOne()
    {
        var notifier = new WatchlistNotifier();
        var holder = new RecordingRefresh();
        var current = new RecordingRefresh();
        var inside = new ManualResetEventSlim();
        Task? waiter = null, currentHolder = null;
        var ranAlongside = false;
        holder.OnModified = () =>
        {
            // Cleared so the hook runs only once.
            holder.OnModified = null;
            var started = new ManualResetEventSlim();
            waiter = Task.Factory.StartNew(() => { started.Set(); notifier.Subscribe(Pair, new RecordingRefresh()).Wait(); }, TaskCreationOptions.LongRunning);
            started.Wait();
            // Gives the waiter time to reach the held lock before the holder unsubscribes; this is
            // a timing assumption, not a guarantee.
            Thread.Sleep(100);
            // These calls are waited on synchronously inside the first Modified, so the test only
            // finishes if they complete while that call is still in progress.
            notifier.Unsubscribe(Pair, holder).Wait();
            notifier.Subscribe(Pair, current).Wait();
            // True only if the waiter was still pending on entry and then finished within 300 ms
            // while this callback holds the pair's current lock.
            current.OnModified = () => { ranAlongside = !waiter.IsCompleted; inside.Set(); ranAlongside &= waiter.Wait(300); };
            currentHolder = Task.Run(() => notifier.Modified(Pair));
            // Keeps the first Modified from returning until the current holder's callback has
            // started.
            inside.Wait();
        };

        await notifier.Subscribe(Pair, holder);
        await notifier.Modified(Pair);
        await currentHolder!;

        Assert.False(ranAlongside);
    }

    private sealed class RecordingRefresh : IWatchlistRefreshService
    {
        public List<CollectionEventType> Events { get; } = [];
        public Action? OnModified { get; set; }
        public void Refresh(IReadOnlyList<CurrencyPair> currencyPairs, CollectionEventType eventType)
        {
            Events.Add(eventType);
            // The hook fires only for Modified events, after the event has been logged.
            if (eventType == CollectionEventType.Modified) OnModified?.Invoke();
        }
        public void RefreshFiltered(IReadOnlyList<CurrencyPair> currencyPairs) { }
        public void RefreshColumns(IReadOnlyList<WatchlistColumn> watchlistColumns) { }
        public void RefreshSearchFilter(string searchFilter) { }
        public void Sort(Comparison<CurrencyPair> comparison, WatchlistColumn watchlistColumn, SpreadsheetSortMode sortMode) { }
        public void Sort() { }
        public void SortByFlag(bool enabled) { }
        public void ApplyLocalizationChanged() { }
        public CurrencyPair GetSelectedCurrencyPair() => Pair;
        public CurrencyPair? ForceSelectedCurrencyPair() => null;
        public void SubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler) { }
        public void UnsubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler) { }
    }
}
