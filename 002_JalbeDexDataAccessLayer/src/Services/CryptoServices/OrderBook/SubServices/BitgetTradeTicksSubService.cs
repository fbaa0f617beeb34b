/*
 * Streams and backfills Bitget trade ticks for one spot or futures currency pair. Each trade
 * becomes a GenericTradeResponse with a millisecond Unix timestamp, a sell flag, the price and the
 * multiplied quantity. Live socket batches and REST history pages both filter through one shared
 * set of seen trade IDs, which a single-slot semaphore guards, so a trade that arrives by both
 * paths is reported once. The agg-trade helper is handed the same semaphore. Clear empties the
 * helper and the seen set under that lock, so previously seen IDs can be reported again.
 */
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class BitgetTradeTicksSubService(
    IBitgetRestClient restClient,
    IBitgetSocketClient socketClient,
    AggTradeClient aggTradeClient,
    ILogger<ExchangeTradeTicksService> logger
) : ExchangeTradeTicksSubService(restClient, socketClient)
{
    private readonly IBitgetRestClient _restClient = restClient;
    private readonly IBitgetSocketClient _socketClient = socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger = logger;
    private readonly AggTradeTicksHelper _helper = new(aggTradeClient);
    /// <summary>
    /// Keeps every trade ID that has been reported and grows until Clear is called.
    /// </summary>
    private readonly HashSet<string> _seenTradeIds = [];
    /// <summary>
    /// An initial count of 1 makes this a mutual-exclusion lock around the HashSet, which is not
    /// thread-safe.
    /// </summary>
    private readonly SemaphoreSlim _seenLock = new(1);

    public override BackfillPacing GetBackfillPacing() => BackfillPacing.Aggressive;

    public override async Task BeginUpdatingTradeTicksAsync(
        CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CancellationToken token
    )
    {
        void TryRefreshTradeTicks(
            IEnumerable<BitgetTradeUpdate> tradeUpdates,
            Action<List<GenericTradeResponse>> refreshTradeTicks,
            CurrencyPair currencyPair)
        {
            // The wait is synchronous because the socket callback is a plain Action. It stops a
            // live batch and a concurrent REST page from running Add on the set at the same time.
            _seenLock.Wait();
            try
            {
                // Dedupe TradeId against the shared seen-set before mapping. Absorbs both the
                // REST/WS overlap on connect and reconnect replays. Only the first occurrence
                // of each TradeId survives.
                tradeUpdates =
                    from t in tradeUpdates
                    where _seenTradeIds.Add(t.TradeId)
                    select t;

                // ToList runs the deferred filter here, while the lock is still held. For example,
                // if A was already seen from REST, a batch with IDs A, B, A yields only B. A Buy
                // trade maps to false.
                var tradeTicks =
                    (from t in tradeUpdates
                     select new GenericTradeResponse(
                         new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                         t.Side == Bitget.Net.Enums.V2.OrderSide.Sell, t.Price,
                         t.Quantity.GetQuantityWithMultiplier(currencyPair)
                     )).ToList();

                // This is called even when every trade in the batch was a duplicate, in which case
                // it passes an empty list.
                refreshTradeTicks(tradeTicks);
            }
            finally
            {
                _seenLock.Release();
            }
        }

        // An unsupported market type throws before any subscription is made.
        var subscribeResult = currencyPair.MarketType switch
        {
            MarketType.Futures => await _socketClient.FuturesApiV2.SubscribeToTradeUpdatesAsync(
                currencyPair.GetBitgetProductType(),
                currencyPair.Symbol,
                tradeUpdates => TryRefreshTradeTicks(tradeUpdates.Data, refreshTradeTicks, currencyPair),
                token).ConfigureAwait(false),
            MarketType.Spot => await _socketClient.SpotApiV2.SubscribeToTradeUpdatesAsync(
                currencyPair.Symbol,
                tradeUpdates => TryRefreshTradeTicks(tradeUpdates.Data, refreshTradeTicks, currencyPair),
                token).ConfigureAwait(false),
            _ => throw new NotImplementedException(
                $"Currency pair {currencyPair.MarketType} type - is not supported for trade ticks")
        };

        if (!subscribeResult.Success)
        {
            // Subscription failure throws, whereas a failed history call returns null.
            throw new Exception(
                $"SymbolKLineRealTime data language: Failed to subscribe to real time kline: {subscribeResult.Error}");
        }

        // The subscription is handed to the base class's supervision, and this method completes
        // only when that awaited call completes.
        await SupreviseSubscription(subscribeResult.Data, currencyPair, token, _logger);
    }

    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken)
    {
        // The helper's result is used only when it is non-empty. An empty list falls through to
        // the raw trade endpoint.
        if (useAggTrades)
        {
            List<GenericTradeResponse> list = await _helper.LoadHistoryAsync(currencyPair, earliestDataUtc, _seenLock, cancellationToken);
            if (list.Count > 0)
                return list;
        }
        // Requests up to 1000 trades ending at earliestDataUtc, and a null value is passed through
        // unchanged.
        var tradeUpdates = currencyPair.MarketType switch
        {
            MarketType.Spot => await _restClient.SpotApiV2.ExchangeData.GetTradesAsync(
                currencyPair.Symbol,
                endTime: earliestDataUtc,
                limit: 1000,
                ct: cancellationToken),
            MarketType.Futures => await _restClient.FuturesApiV2.ExchangeData.GetTradesAsync(
                currencyPair.GetBitgetProductType(),
                currencyPair.Symbol,
                endTime: earliestDataUtc,
                limit: 1000,
                ct: cancellationToken),
            _ => throw new NotImplementedException($"Currency pair {currencyPair.MarketType} type - is not supported for trade ticks")
        };

        if (!tradeUpdates.Success)
            return null;

        // Applies the same seen-set filter as the live path. Trades already streamed are dropped
        // from this page, and this page's IDs will be dropped from later socket batches.
        await _seenLock.WaitAsync();
        try
        {
            return
                (from t in tradeUpdates.Data
                 where _seenTradeIds.Add(t.TradeId)
                 select new GenericTradeResponse(
                     new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                     t.Side == Bitget.Net.Enums.BitgetOrderSide.Sell, t.Price,
                     t.Quantity.GetQuantityWithMultiplier(currencyPair)
                 )).ToList();
        }
        finally
        {
            _seenLock.Release();
        }
    }

    public override void Clear()
    {
        _seenLock.Wait();
        try
        {
            _helper.Clear();
            _seenTradeIds.Clear();
        }
        finally
        {
            _seenLock.Release();
        }
    }
}
