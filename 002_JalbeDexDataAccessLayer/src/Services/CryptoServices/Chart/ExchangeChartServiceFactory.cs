/*
 * Hands out chart service facades that share one chart sub service per exchange, market type,
 * symbol and interval, and count references so the sub service is disposed when the last facade
 * releases it. The factory keeps a dictionary of SharedSubServiceState entries under a semaphore.
 * Each CreateAsync call finds or builds an entry, retains it, and gives the facade a delegate that
 * later releases it. SharedSubServiceState forwards data queries to the sub service and fans live
 * OHLC updates out to its subscribers through a callback array that is replaced on each change.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;

/// <summary>
/// Factory for creating ExchangeChartService instances.
/// Creates or reuses shared sub service instances for each unique segment+symbol+interval combination.
/// </summary>
public sealed class ExchangeChartServiceFactory : IExchangeChartServiceFactory {
    private readonly IExchangeChartSubServiceBuilder exchangeChartSubServiceBuilder;
    private readonly ExchangeInfoService exchangeInfoService;
    /// <summary>
    /// Guards both the sharedInstances dictionary and every Retain and Release call on its entries,
    /// so lookup, creation and counting happen as one step.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);
    private readonly Dictionary<SharedInstanceKey, SharedSubServiceState> sharedInstances = [];

    public ExchangeChartServiceFactory(IExchangeChartSubServiceBuilder exchangeChartSubServiceBuilder,
        ExchangeInfoService exchangeInfoService) {
        this.exchangeChartSubServiceBuilder = exchangeChartSubServiceBuilder;
        this.exchangeInfoService = exchangeInfoService;
    }

    /// <summary>
    /// The reference exchange's futures pair with the same display symbol is charted; where that
    /// exchange does not list it, the pair's own chart is used.
    /// </summary>
    public Task<ExchangeChartService> CreateAsync(
        CurrencyPair currencyPair,
        WellKnownChartExchangeType chartExchangeType,
        CancellationToken cancellationToken = default) {
        // BybitLinear maps to Bybit; every other chart exchange type, including any added later,
        // falls to Mexc.
        var exchangeType = chartExchangeType switch {
            WellKnownChartExchangeType.BybitLinear => CommonExchangeType.Bybit,
            _ => CommonExchangeType.Mexc
        };
        // The lookup asks for the futures market of the chosen exchange by display symbol; when it
        // returns null the caller's own pair is charted instead, always at the one-minute
        // interval.
        var chartPair = exchangeInfoService.GetCurrencyPairByDisplaySymbol(currencyPair.DisplaySymbol, exchangeType, MarketType.Futures)
            ?? currencyPair;

        return CreateAsync(chartPair, "1m", cancellationToken);
    }

    /// <summary>
    /// Creates an ExchangeChartService instance. Uses existing sub service if available.
    /// </summary>
    public async Task<ExchangeChartService> CreateAsync(
        CurrencyPair currencyPair,
        string interval,
        CancellationToken cancellationToken = default) {
        // Cancellation is checked only here, before the gate; the wait and the lookup that follow
        // do not observe the token.
        cancellationToken.ThrowIfCancellationRequested();
        var sharedInstanceKey = new SharedInstanceKey(currencyPair, interval);
        SharedSubServiceState sharedInstance;

        await gate.WaitAsync();
        try {
            // Creation happens inside the gate, so two concurrent calls for the same key get the
            // same instance. The constructor's Create and Initialize calls therefore run while the
            // gate is held.
            if (!sharedInstances.TryGetValue(sharedInstanceKey, out sharedInstance!)) {
                sharedInstance = new SharedSubServiceState(exchangeChartSubServiceBuilder, currencyPair, interval);
                sharedInstances[sharedInstanceKey] = sharedInstance;
            }

            // Retaining under the same lock as the lookup keeps a concurrent release from dropping
            // the count to zero and disposing the entry between the lookup and the increment.
            sharedInstance.Retain();
        } finally {
            gate.Release();
        }

        // Return the facade that wraps the shared sub service.
        return new ExchangeChartService(
            sharedInstance,
            () => ReleaseSharedInstanceAsync(sharedInstanceKey, sharedInstance));
    }

    /// <summary>
    /// Decrements the entry's count under the gate. When it reaches zero the entry is removed and
    /// disposed, with disposal awaited after the gate is released, so other create calls are not
    /// held up while the sub service shuts down.
    /// </summary>
    private async ValueTask ReleaseSharedInstanceAsync(
        SharedInstanceKey sharedInstanceKey,
        SharedSubServiceState sharedInstance) {
        var shouldDispose = false;

        await gate.WaitAsync();
        try {
            if (sharedInstance.Release()) {
                // The reference check removes the dictionary entry only if it is still this same
                // object, so a newer entry stored under an equal key is left alone.
                if (sharedInstances.TryGetValue(sharedInstanceKey, out var existingInstance)
                    && ReferenceEquals(existingInstance, sharedInstance)) {
                    sharedInstances.Remove(sharedInstanceKey);
                }

                shouldDispose = true;
            }
        } finally {
            gate.Release();
        }

        if (shouldDispose) {
            await sharedInstance.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Two keys match when exchange and market type are equal and symbol and interval match
    /// ignoring case, so BTCUSDT and btcusdt share one sub service.
    /// </summary>
    private sealed class SharedInstanceKey : IEquatable<SharedInstanceKey> {
        public SharedInstanceKey(CurrencyPair currencyPair, string interval) {
            CryptoSegment = new ExchangeAndMarketTypeKey(currencyPair.ExchangeType, currencyPair.MarketType);
            Symbol = currencyPair.Symbol;
            Interval = interval;
        }

        public ExchangeAndMarketTypeKey CryptoSegment { get; }
        public string Symbol { get; }
        public string Interval { get; }

        public bool Equals(SharedInstanceKey? other) {
            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (other is null) {
                return false;
            }

            return CryptoSegment == other.CryptoSegment
                && string.Equals(Symbol, other.Symbol, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Interval, other.Interval, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj) {
            return obj is SharedInstanceKey other && Equals(other);
        }

        /// <summary>
        /// Hashes the strings with the same case-insensitive comparer used in Equals, so keys that
        /// compare equal land in the same dictionary bucket.
        /// </summary>
        public override int GetHashCode() {
            return HashCode.Combine(
                CryptoSegment,
                StringComparer.OrdinalIgnoreCase.GetHashCode(Symbol),
                StringComparer.OrdinalIgnoreCase.GetHashCode(Interval));
        }
    }
}

/// <summary>
/// Shared sub service state for each unique segment+symbol+interval combination.
/// Dispatches updates to all registered callbacks.
/// </summary>
internal sealed class SharedSubServiceState : IAsyncDisposable, IExchangeChartApiCore {
    private readonly IExchangeChartSubService subService;
    private readonly SemaphoreSlim gate = new(1, 1);
    /// <summary>
    /// Subscribers map each facade to its callback and is changed only under this class's gate;
    /// callbacks holds an array copy of the values, read without locking.
    /// </summary>
    private readonly Dictionary<ExchangeChartService, Action<VolumedOHLC>> subscribers = [];
    private System.Action<VolumedOHLC>[] callbacks = [];
    private bool hasBeganUpdating;
    private int referenceCount;
    /// <summary>
    /// Stored as an int so Interlocked.Exchange and Volatile.Read can flip and check it atomically.
    /// </summary>
    private int isDisposed;

    public SharedSubServiceState(
        IExchangeChartSubServiceBuilder builder,
        CurrencyPair currencyPair,
        string interval) {
        subService = builder.Create(currencyPair, interval);
        subService.Initialize(currencyPair, interval);
    }

    private Action<VolumedOHLC>[] GetCallbacks() {
        return Volatile.Read(ref callbacks);
    }

    private void SetCallbacks(Action<VolumedOHLC>[] value) {
        Volatile.Write(ref callbacks, value);
    }

    /// <summary>
    /// The factory calls Retain and Release only while holding its own gate, which keeps these
    /// plain increments and decrements consistent.
    /// </summary>
    public void Retain() {
        referenceCount++;
    }

    public bool Release() {
        referenceCount--;
        return referenceCount == 0;
    }

    public async Task StartProcessingOHLCVUpdatesAsync(Action<VolumedOHLC> callback, ExchangeChartService subscriber) {
        var shouldBeginUpdating = false;

        await gate.WaitAsync();
        try {
            // TryAdd leaves an existing registration unchanged, so a second start from the same
            // facade keeps its first callback.
            subscribers.TryAdd(subscriber, callback);
            // A new array is built and published on every change, so HandleUpdated iterating an
            // old snapshot is never disturbed by a modification.
            SetCallbacks([.. subscribers.Values]);
            if (hasBeganUpdating) {
                return;
            }

            shouldBeginUpdating = true;
            hasBeganUpdating = true;
        } finally {
            gate.Release();
        }

        // hasBeganUpdating makes only the first subscriber start the sub service; BeginUpdating is
        // called after the gate is released.
        if (shouldBeginUpdating) {
            subService.BeginUpdating(HandleUpdated);
        }
    }

    public Task<List<VolumedOHLC>> GetVolumedOHLCAsync(
        DateTimeOffset timestamp,
        int? limit = null,
        CancellationToken cancellationToken = default) {
        return subService.GetVolumedOhlcAsync(timestamp, limit, cancellationToken);
    }

    public Task<List<Kline>> GetKlinesAsync(
        DateTimeOffset timestamp,
        int? limit = null,
        CancellationToken cancellationToken = default) {
        return subService.GetKlinesAsync(timestamp, limit, cancellationToken);
    }

    public List<string> GetSupportedIntervals() {
        return subService.GetSupportedIntervals();
    }

    public bool IsHistoricalKlinesSupported() {
        return subService.IsHistoricalKlinesSupported();
    }

    public bool UseAggTrades => subService.UseAggTrades();

    /// <summary>
    /// Runs on the sub service's update path and reads the published snapshot without taking the
    /// gate; once disposal starts, updates are dropped.
    /// </summary>
    private void HandleUpdated(VolumedOHLC ohlc) {
        if (Volatile.Read(ref isDisposed) == 1) {
            return;
        }

        foreach (var callback in GetCallbacks()) {
            try {
                callback(ohlc);
            } catch (Exception) {
                // Ignore callback failures so one subscriber does not break all.
            }
        }
    }

    /// <summary>
    /// Unregisters the given facade and republishes the callbacks; removing an unknown subscriber
    /// changes nothing but still rebuilds the array.
    /// </summary>
    public async Task RefreshOHLCVAsync(ExchangeChartService subscriber) {
        await gate.WaitAsync();
        try {
            subscribers.Remove(subscriber);
            SetCallbacks([.. subscribers.Values]);
        } finally {
            gate.Release();
        }
    }

    public async ValueTask DisposeAsync() {
        // Only the first call proceeds; later calls see the flag already set to 1 and return at
        // once.
        if (Interlocked.Exchange(ref isDisposed, 1) == 1) {
            return;
        }

        await gate.WaitAsync();
        try {
            subscribers.Clear();
            // Publishes an empty snapshot so updates arriving before the sub service stops reach
            // no subscriber.
            SetCallbacks([.. subscribers.Values]);
        } finally {
            gate.Release();
            // The gate is disposed here, so any call to StartProcessingOHLCVUpdatesAsync or RefreshOHLCVAsync after
            // disposal fails on the disposed semaphore.
            gate.Dispose();
        }

        // The sub service is disposed last, after the gate is gone, so its shutdown does not run
        // while the lock is held.
        await subService.DisposeAsync().ConfigureAwait(false);
    }
}
