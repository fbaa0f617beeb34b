/*
 * Streams KuCoin spot or futures trades to a callback and loads recent trade history, dropping
 * trades whose sequence number was already handed out. The socket handlers and the history loaders
 * share one set of sequence numbers and one flag, both guarded by a single semaphore, so a trade
 * seen by both paths is reported once. History comes from the aggregated-trade helper when
 * requested and non-empty, otherwise from the KuCoin REST endpoint for the pair's market type.
 * Clear empties the set, turns the flag off and clears the helper.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using CryptoExchange.Net.Objects.Sockets;
using Kucoin.Net.Clients;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class KucoinTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IKucoinRestClient _restClient;
    private readonly IKucoinSocketClient _socketClient;
    /// <summary>
    /// Sequence numbers already returned or forwarded; HashSet.Add returning false on a repeat is
    /// what filters duplicates.
    /// </summary>
    private readonly HashSet<long> _processedTradeIds = [];
    /// <summary>
    /// One-slot semaphore; it is also passed to the aggregated-trade helper, so both use the same
    /// lock.
    /// </summary>
    private readonly SemaphoreSlim _dedupLock = new(1);
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    /// <summary>
    /// While false, socket ticks are forwarded without being checked or recorded; a history load
    /// sets it true and Clear sets it false.
    /// </summary>
    private bool _ticksFetched = true;
    private readonly AggTradeTicksHelper _aggTradeTicksHelper;

    public KucoinTradeTicksSubService(
        IKucoinRestClient restClient,
        IKucoinSocketClient socketClient,
        AggTradeClient aggTradeClient,
        ILogger<ExchangeTradeTicksService> logger)
        : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        _aggTradeTicksHelper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // Only Futures and Spot subscribe; any other market type throws before a subscription is
        // made.
        var tradeTicksSubscriptionResult = currencyPair.MarketType switch
        {
            MarketType.Futures => await _socketClient.FuturesApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol,
                data =>
                {
                    SubscribeUpdateTradeTicksHandler(data.Data, refreshTradeTicks, currencyPair);
                }, token).ConfigureAwait(false),
            MarketType.Spot => await _socketClient.SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol,
                data =>
                {
                    SubscribeUpdateTradeTicksHandler(data.Data, refreshTradeTicks, currencyPair);
                }, token).ConfigureAwait(false),
            _ => throw new NotImplementedException()
        };

        if (!tradeTicksSubscriptionResult.Success)
            throw new Exception($"Trade ticks subscription failed! | {tradeTicksSubscriptionResult.Error}");

        await SupreviseSubscription(tradeTicksSubscriptionResult.Data, currencyPair, token, _logger);
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades,
        CancellationToken cancellationToken)
    {
        if (useAggTrades)
        {
            // An empty result from the helper falls through to the REST history below.
            var serviceAggTrades = await _aggTradeTicksHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _dedupLock, cancellationToken);
            if (serviceAggTrades.Count > 0) return serviceAggTrades;
        }

        if (currencyPair.MarketType is MarketType.Spot)
        {
            var restSpotTrades = await _restClient.SpotApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, cancellationToken);
            // A failed REST call yields null, not an empty list.
            if (!restSpotTrades.Success) return null;

            try
            {
                await _dedupLock.WaitAsync();
                // From here on, socket ticks are checked against and added to the set.
                _ticksFetched = true;
                // The Where both filters and records, e.g. sequences 5, 6, 5 yield the first 5 and
                // 6; ToList runs the query before the finally releases the lock.
                return restSpotTrades.Data
                    .Where(t => _processedTradeIds.Add(t.Sequence))
                    .Select(t => new GenericTradeResponse(
                        new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(), t.Side is Kucoin.Net.Enums.OrderSide.Buy,
                        t.Price, t.Quantity.GetQuantityWithMultiplier(currencyPair)))
                    .ToList();
            }
            finally
            {
                _dedupLock.Release();
            }
        }

        // Every pair that is not Spot reaches this futures call.
        var restFuturesTrades = await _restClient.FuturesApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, cancellationToken);
        if (!restFuturesTrades.Success) return null;

        try
        {
            await _dedupLock.WaitAsync();
            _ticksFetched = true;
            return restFuturesTrades.Data
                .Where(t => _processedTradeIds.Add(t.Sequence))
                .Select(t => new GenericTradeResponse(
                    new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(), t.Side is Kucoin.Net.Enums.OrderSide.Buy,
                    t.Price, t.Quantity.GetQuantityWithMultiplier(currencyPair)))
                .ToList();
        }
        finally
        {
            _dedupLock.Release();
        }
    }

    /// <summary>
    /// Blocks synchronously on the same semaphore the handlers and loaders use.
    /// </summary>
    public override void Clear()
    {
        try
        {
            _dedupLock.Wait();
            _processedTradeIds.Clear();
            _ticksFetched = false;
            _aggTradeTicksHelper.Clear();
        }
        finally
        {
            _dedupLock.Release();
        }
    }

    private void SubscribeUpdateTradeTicksHandler(KucoinStreamMatch stream, Action<List<GenericTradeResponse>> tradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            _dedupLock.Wait();
            // When the flag is false, Add is skipped by short-circuit, so the id is not stored and
            // a later history load can return the same trade.
            if (_ticksFetched && !_processedTradeIds.Add(stream.Sequence))
                return;

            var rawTick = new GenericTradeResponse(
                new DateTimeOffset(stream.Timestamp).ToUnixTimeMilliseconds(), stream.Side is Kucoin.Net.Enums.OrderSide.Buy,
                stream.Price, stream.Quantity.GetQuantityWithMultiplier(currencyPair));

            // The callback runs while the semaphore is held, so it must not call Clear or load
            // history on this instance, since the semaphore does not allow re-entry.
            tradeTicks([rawTick]);
        }
        finally
        {
            _dedupLock.Release();
        }
    }

    /// <summary>
    /// Futures counterpart of the spot handler, with the same dedup and flag rules.
    /// </summary>
    private void SubscribeUpdateTradeTicksHandler(KucoinStreamFuturesMatch stream, Action<List<GenericTradeResponse>> tradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            _dedupLock.Wait();
            if (_ticksFetched && !_processedTradeIds.Add(stream.Sequence))
                return;

            var rawTick = new GenericTradeResponse(
                new DateTimeOffset(stream.Timestamp).ToUnixTimeMilliseconds(), stream.Side is Kucoin.Net.Enums.OrderSide.Buy,
                stream.Price, stream.Quantity.GetQuantityWithMultiplier(currencyPair));

            tradeTicks([rawTick]);
        }
        finally
        {
            _dedupLock.Release();
        }
    }
}
