/*
 * Streams live Kraken trades over websockets and fetches recent trade history over REST, for both
 * spot and futures pairs, turning each trade into a GenericTradeResponse. Live updates go straight
 * to the caller's callback without any filtering. History calls drop trades whose key an earlier
 * history call already returned, using two seen-key sets guarded by one semaphore. Clear empties
 * both sets under that same semaphore, so the next history call returns every trade again. A
 * failed subscription throws, and a successful one is handed to the base class's
 * SupreviseSubscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Kraken.Net.Clients;
using Kraken.Net.Enums;
using Kraken.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

/// <summary>
/// Both clients are passed to the base class and also kept here for the per-market calls below.
/// </summary>
public class KrakenTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IKrakenRestClient _restClient;
    private readonly IKrakenSocketClient _socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;

    /// <summary>
    /// Spot history is keyed only by timestamp ticks, so a spot trade whose timestamp an earlier
    /// batch returned is dropped; trades sharing a timestamp within one batch are all kept.
    /// </summary>
    private readonly HashSet<long> _seenTradeTicksSpot = new HashSet<long>();
    /// <summary>
    /// Futures history is keyed by timestamp ticks plus price and checked per batch, like spot.
    /// </summary>
    private readonly HashSet<string> _seenTradeTicksFutures = new HashSet<string>();
    /// <summary>
    /// One permit, so history calls and Clear take turns on the two HashSets, which do not lock
    /// themselves.
    /// </summary>
    private readonly SemaphoreSlim _tradeTicksSemaphore = new SemaphoreSlim(1);

    public KrakenTradeTicksSubService(
        IKrakenRestClient restClient,
        IKrakenSocketClient socketClient,
        ILogger<ExchangeTradeTicksService> logger)
        : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(
        CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CancellationToken token)
    {
        // Only Futures and Spot are handled; any other market type throws NotImplementedException.
        switch (currencyPair.MarketType)
        {
            case MarketType.Futures:
                // The handler gets data.Data, the batch of updates, and forwards it unfiltered;
                // the seen-key sets are not touched, so live ticks may repeat trades that history
                // also returned.
                var subscriptionResult = await _socketClient.FuturesApi.SubscribeToTradeUpdatesAsync(
                    currencyPair.Symbol,
                    data => ProcessFuturesTradeBySymbol(data.Data, refreshTradeTicks, currencyPair),
                    token).ConfigureAwait(false);

                if (!subscriptionResult.Success)
                    throw new Exception($"Failed to subscribe to Kraken futures trade ticks: {subscriptionResult.Error}");

                // Awaited after the subscription succeeds, so this method completes only when the
                // task from SupreviseSubscription completes.
                await SupreviseSubscription(subscriptionResult.Data, currencyPair, token, _logger).ConfigureAwait(false);
                break;

            case MarketType.Spot:
                var spotSubscriptionResult = await _socketClient.SpotApi.SubscribeToTradeUpdatesAsync(
                    currencyPair.Symbol,
                    data => ProcessSpotTradeBySymbol(data.Data, refreshTradeTicks, currencyPair),
                    token: token).ConfigureAwait(false);

                if (!spotSubscriptionResult.Success)
                    throw new Exception($"Failed to subscribe to Kraken spot trade ticks: {spotSubscriptionResult.Error}");

                await SupreviseSubscription(spotSubscriptionResult.Data, currencyPair, token, _logger).ConfigureAwait(false);
                break;

            default:
                throw new NotImplementedException("Kraken currency type not implemented.");
        }
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair,
        DateTime? startTime = null,
        bool useAggTrades = false,
        CancellationToken cancellationToken = default)
    {
        switch (currencyPair.MarketType)
        {
            case MarketType.Futures:
                var futuresTrades = await _restClient.FuturesApi.ExchangeData
                    .GetTradesAsync(
                        symbol: currencyPair.Symbol,
                        ct: cancellationToken)
                    .ConfigureAwait(false);

                // A failed call or a missing payload yields null rather than an empty list, so
                // callers must check for null.
                if (!futuresTrades.Success || futuresTrades.Data == null)
                    return null;

                // The wait is outside the try, so a cancelled wait, which took no permit, gives
                // none back in the finally block.
                await _tradeTicksSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    // Trades without a timestamp get no key and never appear in the result. A
                    // trade at ticks 638000000000000000 and price 65000.5 gets the key
                    // "638000000000000000_65000.5".
                    var newFuturesKeys = futuresTrades.Data
                        .Where(t => t.Timestamp.HasValue)
                        .Select(t => t.Timestamp!.Value.Ticks.ToString() + "_" + t.Price.ToString())
                        .Where(key => !_seenTradeTicksFutures.Contains(key))
                        .ToHashSet();
                    // The new keys are recorded while the permit is held, so two overlapping
                    // history calls cannot both return a trade with the same key.
                    _seenTradeTicksFutures.UnionWith(newFuturesKeys);

                    return
                    [
                        .. futuresTrades.Data
                            .Where(t =>
                            {
                                // This skips the same timestamp-less trades that the key step
                                // skipped.
                                if (!t.Timestamp.HasValue) return false;

                                var scaledSymbolId = t.Timestamp.Value.Ticks.ToString() + "_" + t.Price.ToString();

                                // Only keys new in this batch pass, so several trades with one
                                // key in the batch are all kept.
                                return newFuturesKeys.Contains(scaledSymbolId);
                            })
                            .Select(t =>
                            {
                                // Timestamp.Value is safe here because the filter above dropped
                                // trades without it. A Sell side maps to IsMarketMaker true, and a
                                // missing quantity counts as 0 before the multiplier.
                                return new GenericTradeResponse(
                                    EventTime: new DateTimeOffset(t.Timestamp.Value).ToUnixTimeMilliseconds(),
                                    IsMarketMaker: t.Side.Equals(OrderSide.Sell),
                                    Price: t.Price,
                                    Quantity: ExchangeUtils.GetQuantityWithMultiplier(t.Quantity.GetValueOrDefault(), currencyPair));
                            })
                    ]; ;
                }
                finally
                {
                    _tradeTicksSemaphore.Release();
                }

            case MarketType.Spot:
                // Only the latest 500 spot trades are requested on each call.
                var spotTrades = await _restClient.SpotApi.ExchangeData
                    .GetTradeHistoryAsync(currencyPair.Symbol, count: 500, ct: cancellationToken)
                    .ConfigureAwait(false);

                if (!spotTrades.Success || spotTrades.Data?.Data == null)
                    return null;

                await _tradeTicksSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    // Spot keys are the ticks alone. If batch one holds trades at t1, t1 and t2,
                    // all three are returned; if batch two holds t2 and t3, only the t3 trade is
                    // returned.
                    var newSpotTicks = spotTrades.Data.Data
                        .Select(t => new DateTimeOffset(t.Timestamp).Ticks)
                        .Where(ticks => !_seenTradeTicksSpot.Contains(ticks))
                        .ToHashSet();
                    // The set grows with every batch and only shrinks when Clear is called.
                    _seenTradeTicksSpot.UnionWith(newSpotTicks);

                    return
                    [
                        .. spotTrades.Data.Data
                        .Where(t => newSpotTicks.Contains(new DateTimeOffset(t.Timestamp).Ticks))
                        .Select(t => new GenericTradeResponse(
                                EventTime: new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                                IsMarketMaker: t.Side.Equals(OrderSide.Sell),
                                Price: t.Price,
                                Quantity: ExchangeUtils.GetQuantityWithMultiplier(t.Quantity, currencyPair)))
                    ]; ;
                }
                finally
                {
                    _tradeTicksSemaphore.Release();
                }

            default:
                throw new NotImplementedException("Kraken currency type not implemented.");
        }
    }

    /// <summary>
    /// The synchronous Wait blocks the calling thread until no history call holds the permit.
    /// </summary>
    public override void Clear()
    {
        try
        {
            _tradeTicksSemaphore.Wait();
            // Once both sets are empty, the next history call returns all trades in its batch as
            // new.
            _seenTradeTicksSpot.Clear();
            _seenTradeTicksFutures.Clear();
        }
        finally
        {
            _tradeTicksSemaphore.Release();
        }
    }

    /// <summary>
    /// Uses the same mapping as the REST spot branch: EventTime in Unix milliseconds and Sell as
    /// market maker. An empty update array still calls the callback, with an empty list.
    /// </summary>
    private static void ProcessSpotTradeBySymbol(
        Kraken.Net.Objects.Models.Socket.KrakenTradeUpdate[] tradeUpdates,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CurrencyPair currencyPair)
    {
        var trades = tradeUpdates.Select(t => new GenericTradeResponse(
                        EventTime: new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                        IsMarketMaker: t.Side.Equals(OrderSide.Sell),
                        Price: t.Price,
                        Quantity: ExchangeUtils.GetQuantityWithMultiplier(t.Quantity, currencyPair)))
                    .ToList();

        refreshTradeTicks(trades);
    }

    /// <summary>
    /// The futures counterpart of the spot handler; here the quantity is passed straight to the
    /// multiplier with no default for a missing value.
    /// </summary>
    private static void ProcessFuturesTradeBySymbol(
        Kraken.Net.Objects.Models.Socket.Futures.KrakenFuturesTradeUpdate[] tradeUpdates,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CurrencyPair currencyPair)
    {
        var trades = tradeUpdates.Select(t => new GenericTradeResponse(
                        EventTime: new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                        IsMarketMaker: t.Side.Equals(OrderSide.Sell),
                        Price: t.Price,
                        Quantity: ExchangeUtils.GetQuantityWithMultiplier(t.Quantity, currencyPair)))
                    .ToList();

        refreshTradeTicks(trades);
    }
}
