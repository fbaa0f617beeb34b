/*
 * Streams and back-fills Gate.io trade ticks for a currency pair, turning spot and
 * perpetual-futures trades into GenericTradeResponse values with a Unix-millisecond time, a sell
 * flag and a multiplier-adjusted absolute quantity. BeginUpdatingTradeTicksAsync opens a socket
 * subscription whose messages reach one of two HandleTradeUpdateMessage overloads, which push
 * accepted trades to the caller's callback. GetAggregatedTradeHistoryAsync tries the
 * aggregated-trade helper first and falls back to a single 1000-trade REST page when that yields
 * nothing. The handlers, the REST mapping and Clear reach the helper only while holding one shared
 * semaphore, which is also passed to LoadHistoryAsync.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.Sockets;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class GateTradeTicksSubService(
    IGateIoRestClient restClient,
    IGateIoSocketClient socketClient,
    AggTradeClient aggTradeClient,
    ILogger<ExchangeTradeTicksService> logger)
    : ExchangeTradeTicksSubService(restClient, socketClient)
{
    private readonly IGateIoRestClient? gateRestClient = restClient;
    private readonly IGateIoSocketClient? gateSocketClient = socketClient;
    private readonly AggTradeTicksHelper aggTradeTicksHelper = new(aggTradeClient);
    private readonly ILogger<ExchangeTradeTicksService> logger = logger;
    /// <summary>
    /// With a count of one, this works as a mutual-exclusion lock around every helper call made in
    /// this class.
    /// </summary>
    private readonly SemaphoreSlim tradeDataLock = new(1);

    public override async Task BeginUpdatingTradeTicksAsync(
        CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        UpdateSubscription socketSubscription;
        switch (currencyPair.MarketType)
        {
            case MarketType.Spot:
                // A spot message carries a single trade, so the lambda binds to the
                // GateIoTradeUpdate overload.
                CallResult<UpdateSubscription> socketResult = await gateSocketClient!.SpotApi!.SubscribeToTradeUpdatesAsync(
                    currencyPair.Symbol,
                    data => HandleTradeUpdateMessage(data.Data, refreshTradeTicks, currencyPair),
                    token).ConfigureAwait(false);
                // A failed subscription throws with the library's error text, so supervision never
                // starts.
                if (!socketResult.Success)
                    throw new Exception($"Failed to subcribe to trade data\n{socketResult.Error}");
                socketSubscription = socketResult.Data;
                break;

            case MarketType.Futures:
                // Futures messages carry a batch of trades and bind to the enumerable overload.
                CallResult<UpdateSubscription> futuresSocketResult = await gateSocketClient!.PerpetualFuturesApi!.SubscribeToTradeUpdatesAsync(currencyPair.QuoteAsset,
                    currencyPair.Symbol,
                    data => HandleTradeUpdateMessage(data.Data, refreshTradeTicks, currencyPair),
                    token).ConfigureAwait(false);
                if (!futuresSocketResult.Success)
                    throw new Exception($"Failed to subcribe to trade data\n{futuresSocketResult.Error}");
                socketSubscription = futuresSocketResult.Data;
                break;

            default: throw new NotImplementedException("Unsupported MarketType");
        }

        // The method stays pending until the SupreviseSubscription call completes.
        await SupreviseSubscription(socketSubscription, currencyPair, token, logger).ConfigureAwait(false);
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken)
    {
        List<GenericTradeResponse> aggTradesTicks;
        if (useAggTrades)
            aggTradesTicks = await aggTradeTicksHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, tradeDataLock, cancellationToken);
        else
            aggTradesTicks = new List<GenericTradeResponse>();

        // Any aggregated result is returned as-is; the raw trade endpoint is queried only when the
        // list is empty, including when useAggTrades is false.
        if (aggTradesTicks.Count > 0)
            return aggTradesTicks;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Fetches up to 1000 trades ending at earliestDataUtc; a null value leaves the end
            // open.
            CallResult<GateIoTrade[]> spotResult = await gateRestClient!.SpotApi!.ExchangeData.GetTradesAsync(
                currencyPair.Symbol,
                limit: 1000,
                lastId: null,
                reverse: null,
                to: earliestDataUtc,
                from: null,
                page: null,
                ct: cancellationToken);
            // On failure the caller receives null rather than an empty list.
            if (!spotResult.Success)
                return null!;

            try
            {
                // ToList runs inside the lock, so every AcceptId call for this page happens while
                // the semaphore is held.
                await tradeDataLock.WaitAsync();
                // Spot sells come from the side field; the quantity is made absolute both before
                // and after the pair's multiplier is applied.
                return spotResult.Data!
                    .Where(t => aggTradeTicksHelper.AcceptId(t.Id))
                    .Select(t => new GenericTradeResponse(
                        new DateTimeOffset(t.CreateTime).ToUnixTimeMilliseconds(),
                        t.Side == GateIo.Net.Enums.OrderSide.Sell,
                        t.Price,
                        Math.Abs(Math.Abs(t.Quantity).GetQuantityWithMultiplier(currencyPair))))
                    .ToList();
            }
            finally { tradeDataLock.Release(); }
        }
        else
        {
            CallResult<GateIoPerpTrade[]> futuresResult = await gateRestClient!.PerpetualFuturesApi!.ExchangeData.GetTradesAsync(
                currencyPair.QuoteAsset,
                currencyPair.Symbol,
                limit: 1000,
                offset: null,
                lastId: null,
                from: null,
                to: earliestDataUtc,
                ct: cancellationToken);
            if (!futuresResult.Success)
                return null!;

            try
            {
                await tradeDataLock.WaitAsync();
                // Here a negative size marks a sell, so a size of -5 gives a sell flag of true and
                // a quantity of 5 before the multiplier.
                return futuresResult.Data!
                    .Where(t => aggTradeTicksHelper.AcceptId(t.Id))
                    .Select(t => new GenericTradeResponse(
                        new DateTimeOffset(t.CreateTime).ToUnixTimeMilliseconds(),
                        t.Quantity < 0,
                        t.Price,
                        Math.Abs(Math.Abs(t.Quantity).GetQuantityWithMultiplier(currencyPair))))
                    .ToList();
            }
            finally { tradeDataLock.Release(); }
        }
    }

    /// <summary>
    /// Runs synchronously inside the socket callback, so it blocks with Wait instead of awaiting.
    /// </summary>
    private void HandleTradeUpdateMessage(GateIoTradeUpdate data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            tradeDataLock.Wait();
            if (!aggTradeTicksHelper.AcceptId(data.Id))
                return;

            GenericTradeResponse trade = new(
                new DateTimeOffset(data.CreateTime).ToUnixTimeMilliseconds(),
                data.Side == GateIo.Net.Enums.OrderSide.Sell,
                data.Price,
                Math.Abs(data.Quantity).GetQuantityWithMultiplier(currencyPair));
            // The callback runs while the lock is held; calling Clear from it would block, since
            // the semaphore is not re-entrant.
            refreshTradeTicks([trade]);
        }
        finally { tradeDataLock.Release(); }
    }

    private void HandleTradeUpdateMessage(IEnumerable<GateIoPerpTradeUpdate> data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            tradeDataLock.Wait();
            // The callback can receive an empty list when every trade in a message is rejected.
            List<GenericTradeResponse> trades = data.Where(t => aggTradeTicksHelper.AcceptId(t.Id))
                .Select(t => new GenericTradeResponse(
                    new DateTimeOffset(t.CreateTime).ToUnixTimeMilliseconds(),
                    t.Quantity < 0,
                    t.Price,
                    ExchangeUtils.GetQuantityWithMultiplier(Math.Abs(t.Quantity), currencyPair)))
                .ToList();
            refreshTradeTicks(trades);
        }
        finally { tradeDataLock.Release(); }
    }

    /// <summary>
    /// Taking the lock keeps the reset from interleaving with a socket handler or a REST page being
    /// filtered.
    /// </summary>
    public override void Clear()
    {
        try
        {
            tradeDataLock.Wait();
            aggTradeTicksHelper.Clear();
        }
        finally { tradeDataLock.Release(); }
    }
}
