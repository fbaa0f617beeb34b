/*
 * Keeps one running ExchangeTradeTicksService per currency pair and shares it among all
 * subscribers to that pair. SubscribeAsync builds the service and its bridging handlers for the
 * first subscriber to a key and only registers later ones. UnsubscribeAsync stops, disposes and
 * forgets the service when the last subscriber leaves. Both methods hold the same per-key
 * semaphore, so the lists, count and service field change only under that lock. A per-key cache
 * keeps the widest span of historical minutes reported so far and replays it to subscribers who
 * join.
 */
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.ApplicationCore.Localization;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

/// <summary>
/// Factory that manages shared ExchangeTradeTicksService instances
/// to avoid duplicate trade tick subscriptions for the same currency pair.
/// </summary>
public sealed class ExchangeTradeTicksServiceFactory
{
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    private readonly AppConfiguration _appConfiguration;
    private readonly ECC _ecc;
    private readonly LighterMarketDataClient _lighterClient;
    private readonly PhemexMarketDataClient _phemexClient;
    private readonly AggTradeClient _aggTradeClient;
    /// <summary>
    /// Typed for the service rather than the factory; it is passed to each
    /// ExchangeTradeTicksService and also used by the bridging handlers here.
    /// </summary>
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly CreatePaywallAccessCoordinator _createPaywallAccessCoordinator;

    /// <summary>
    /// Per-pair state: the running service, its cancellation source, the two subscriber lists, the
    /// handlers given to BeginUpdating, and a count that follows Subscribers.Count through
    /// subscribe and unsubscribe.
    /// </summary>
    private sealed class SharedInstance
    {
        public readonly CurrencyPair Pair;
        public ExchangeTradeTicksService? Service;
        public CancellationTokenSource? Cts;
        /// <summary>
        /// Subscribers receive tick batches through TickHandler, and StickySubscribers receive
        /// historical minute ranges through MinutesAddedHandler; the code here adds to and removes
        /// from both lists together.
        /// </summary>
        public readonly List<IExchangeTradeTicksSubscriber> Subscribers = [];
        public readonly List<IExchangeTradeTicksSubscriber> StickySubscribers = [];
        public Action<List<GenericTradeResponse>>? TickHandler;
        public Action<long, long>? MinutesAddedHandler;
        public int SubscriberCount;

        public SharedInstance(CurrencyPair pair) => Pair = pair;
    }

    private readonly ConcurrentDictionary<CurrencyPairKey, SharedInstance> _instances = new();
    /// <summary>
    /// Static, so every factory instance shares one lock per key; entries are never removed, so a
    /// resubscribed pair reuses its semaphore.
    /// </summary>
    private static readonly ConcurrentDictionary<CurrencyPairKey, SemaphoreSlim> _semaphores = new();
    /// <summary>
    /// (long.MaxValue, long.MinValue) marks a key with no minutes yet; the first merge replaces
    /// both ends.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, (long FromMinute, long ToMinute)> _rangesCache = new();

    public ExchangeTradeTicksServiceFactory(
        ConnectionsConfigurationService connectionsConfigurationService,
        AppConfiguration appConfiguration,
        ECC ecc,
        LighterMarketDataClient lighterClient,
        PhemexMarketDataClient phemexClient,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator,
        AggTradeClient agg,
        ILogger<ExchangeTradeTicksService> logger)
    {
        _connectionsConfigurationService = connectionsConfigurationService;
        _appConfiguration = appConfiguration;
        _ecc = ecc;
        _lighterClient = lighterClient;
        _phemexClient = phemexClient;
        _createPaywallAccessCoordinator = createPaywallAccessCoordinator;
        _aggTradeClient = agg;
        _logger = logger;
    }

    private static SemaphoreSlim GetSemaphore(CurrencyPairKey key) =>
        _semaphores.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));

    /// <summary>
    /// Subscribes a subscriber to the shared service for the given currency pair.
    /// Creates the underlying service on first subscription.
    /// </summary>
    public async Task SubscribeAsync(CurrencyPair pair, IExchangeTradeTicksSubscriber subscriber)
    {
        var key = pair.ToCurrencyPairKey;
        var ctx = new TicksLogCtx(pair.ExchangeType, pair.MarketType, LogActor.ExchangeTradeTicksServiceFactory, pair.Symbol);
        var semaphore = GetSemaphore(key);

        await semaphore.WaitAsync();
        try
        {
            if (!_instances.TryGetValue(key, out var instance))
            {
                instance = new SharedInstance(pair);
                // Only code holding this key's semaphore adds or removes the key, so this TryAdd
                // does not compete with another caller.
                _instances.TryAdd(key, instance);
            }

            if (!_rangesCache.TryGetValue(key, out _))
                _rangesCache.TryAdd(key, (long.MaxValue, long.MinValue));

            if (instance.SubscriberCount == 0)
            {
                // First subscriber — create and start the service
                instance.Cts = new CancellationTokenSource();
                instance.Service = new ExchangeTradeTicksService(
                    pair,
                    _connectionsConfigurationService,
                    _appConfiguration,
                    _createPaywallAccessCoordinator,
                    _ecc,
                    _lighterClient,
                    _phemexClient,
                    _aggTradeClient,
                    _logger);

                // Wire up the minute aggregator to the subscriber
                subscriber.AddMinuteAggregator(instance.Service.MinuteAggregator);

                // Create bridging handlers that forwards events to all current subscribers
                instance.TickHandler = ticks =>
                {
                    // Empty batches are dropped before any subscriber is called.
                    if (ticks.Count == 0) return;
                    // Iterating a snapshot lets subscribers join or leave while a batch is
                    // forwarded; an exception from one subscriber is logged and the rest still get
                    // the batch.
                    foreach (var sub in instance.Subscribers.ToArray())
                    {
                        try { sub.RefreshTradeTicks(ticks); }
                        catch (Exception ex)
                        {
                            _logger.TicksError(ctx, ex, LogActor.ExchangeTradeTicksServiceFactory);
                        }
                    }
                };

                instance.MinutesAddedHandler = (from, to) =>
                {
                    // Ordering from and to first keeps the cache as (low, high) whichever way
                    // round they arrive. Example: from the sentinel, a call with (100, 90) stores
                    // (90, 100); a later (80, 95) widens it to (80, 100).
                    var low = Math.Min(from, to);
                    var high = Math.Max(from, to);
                    _rangesCache.AddOrUpdate(key, _ => (low, high), (_, cur) =>
                        (Math.Min(cur.FromMinute, low), Math.Max(cur.ToMinute, high)));
                    // Sticky subscribers get the original from and to rather than the ordered
                    // pair, and a failure only logs a warning.
                    foreach (var sub in instance.StickySubscribers.ToArray())
                    {
                        try { sub.OnHistoricalMinutesAdded(from, to); }
                        catch (Exception) { _logger.TicksWarn(ctx, LogActor.ExchangeTradeTicksServiceFactory); }
                    }
                };

                instance.Subscribers.Add(subscriber);
                instance.StickySubscribers.Add(subscriber);
                instance.SubscriberCount = 1;

                // Replay any already-queued minutes to the first subscriber
                (long from, long to)? range = null;
                // Only a range that has left the sentinel is replayed and passed to BeginUpdating;
                // otherwise the service starts with a null range.
                if (_rangesCache.TryGetValue(key, out var rng) &&
                    rng.ToMinute != long.MinValue &&
                    rng.FromMinute != long.MaxValue)
                {
                    range = rng;
                    subscriber.OnHistoricalMinutesAdded(rng.FromMinute, rng.ToMinute);
                }

                // The handlers and the first subscriber are in place before the service is
                // started, so the first batch already has a recipient.
                instance.Service.BeginUpdating(
                    pair,
                    instance.TickHandler,
                    instance.MinutesAddedHandler,
                    range,
                    instance.Cts.Token);
            }
            else
            {
                // Subsequent subscriber — service already running, just add
                if (instance.Service != null)
                    subscriber.AddMinuteAggregator(instance.Service.MinuteAggregator);
                // A subscriber passed twice is added and counted twice; each UnsubscribeAsync call
                // then removes one occurrence.
                instance.Subscribers.Add(subscriber);
                instance.StickySubscribers.Add(subscriber);
                instance.SubscriberCount++;

                // Replay any current minutes to the new subscriber
                if (_rangesCache.TryGetValue(key, out var rng))
                {
                    // The entry always exists because it was added above, so a subscriber joining
                    // before any minutes arrive receives the sentinel pair (long.MaxValue,
                    // long.MinValue).
                    subscriber.OnCurrentMinutesSynced(rng.FromMinute, rng.ToMinute);
                }
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Unsubscribes a subscriber from the shared service.
    /// Stops and disposes the service when the last subscriber leaves.
    /// </summary>
    public async Task UnsubscribeAsync(CurrencyPair currencyPair, IExchangeTradeTicksSubscriber subscriber)
    {
        var key = currencyPair.ToCurrencyPairKey;
        var semaphore = GetSemaphore(key);

        await semaphore.WaitAsync();
        try
        {
            if (!_instances.TryGetValue(key, out var instance))
                return;
            if (instance.SubscriberCount <= 0)
                return;

            // A subscriber not in Subscribers leaves the count unchanged, so repeated unsubscribes
            // cannot push it below the list size.
            if (!instance.Subscribers.Remove(subscriber))
                return;
            instance.StickySubscribers.Remove(subscriber);
            instance.SubscriberCount--;

            if (instance.SubscriberCount == 0)
            {
                // Last subscriber — stop and dispose the shared service
                try { instance.Cts?.Cancel(); } catch { /* ignore */ }
                // The token is cancelled before StopAsync is awaited; any exception in this block
                // is swallowed so the Cts disposal and map removal below still run.
                try
                {
                    if (instance.Service != null)
                        await instance.Service.StopAsync();
                    // Dropping the range makes the next first subscriber start from the sentinel,
                    // unless StopAsync threw before this line.
                    _rangesCache.TryRemove(key, out _);
                    instance.Service?.MinuteAggregator.ClearCurrentAndHistory();
                    instance.Service?.Dispose();
                }
                catch { }
                instance.Cts?.Dispose();
                instance.Cts = null;
                instance.Service = null;
                // The next SubscribeAsync for this key then builds a fresh SharedInstance, while
                // the key's semaphore stays in the static map.
                _instances.TryRemove(key, out _);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }
}
