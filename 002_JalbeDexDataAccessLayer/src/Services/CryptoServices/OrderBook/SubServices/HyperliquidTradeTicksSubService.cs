/*
 * Streams Hyperliquid spot or futures trades to a caller-supplied callback and loads earlier
 * trades through an AggTradeTicksHelper. Each socket batch is filtered by the helper's AcceptId,
 * converted to GenericTradeResponse and delivered while holding the same single-slot semaphore
 * that history loading receives. As a result, live batches, history loads and Clear never overlap.
 */
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class HyperliquidTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IHyperLiquidRestClient _restClient;
    private readonly IHyperLiquidSocketClient _socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly AggTradeTicksHelper _aggTrade;
    private readonly HashSet<long> _aggregatedTradeIds = new();
    /// <summary>
    /// An initial count of 1 makes this a mutual-exclusion lock; callers use the synchronous Wait,
    /// so a holder blocks its thread rather than awaiting.
    /// </summary>
    private readonly SemaphoreSlim _tradeIdsLock = new(1);

    public HyperliquidTradeTicksSubService(IHyperLiquidRestClient restClient, IHyperLiquidSocketClient socketClient, AggTradeClient aggTradeClient, ILogger<ExchangeTradeTicksService> logger)
        : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        // Each instance builds its own helper from the injected client.
        _aggTrade = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CancellationToken token)
    {
        // Adapts the socket's DataEvent wrapper to HandleTrades, capturing the pair and callback
        // for every batch.
        void HandleTradesUpdate(CryptoExchange.Net.Objects.Sockets.DataEvent<HyperLiquidTrade[]> trades) =>
            HandleTrades(trades.Data, refreshTradeTicks, currencyPair);
        // Only Spot and Futures subscribe; any other market type throws before a socket call is
        // made.
        var result = currencyPair.MarketType switch
        {
            MarketType.Spot => await _socketClient.SpotApi.ExchangeData
                .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, HandleTradesUpdate, token)
                .ConfigureAwait(false),

            MarketType.Futures => await _socketClient.FuturesApi.ExchangeData
                .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, HandleTradesUpdate, token)
                .ConfigureAwait(false),

            _ => throw new NotImplementedException("Unknown exchange")
        };

        // nameof yields only the method name, so the message reads the same for futures
        // subscriptions.
        if (!result.Success) throw new Exception($"Failed to subscribe to {nameof(_socketClient.SpotApi.ExchangeData.SubscribeToTradeUpdatesAsync)} updates: {result.Error}");

        // Hands the subscription to the base class with the token and logger; this method
        // completes only when that call does.
        await SupreviseSubscription(result.Data, currencyPair, token, _logger).ConfigureAwait(false);
    }

    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair,
        DateTime? earliestDataUtc,
        bool useAggTrades,
        CancellationToken cancellationToken)
    {
        var trades = useAggTrades
            ? await _aggTrade.LoadHistoryAsync(currencyPair, earliestDataUtc, _tradeIdsLock, cancellationToken)
            : new List<GenericTradeResponse>();

        // Empty results become null, so callers get null both when useAggTrades is false and when
        // the helper finds nothing.
        return trades.Count > 0 ? trades : null;
    }

    public override void Clear()
    {
        try
        {
            // Takes the shared lock so the set is not emptied in the middle of a batch or a
            // history load.
            _tradeIdsLock.Wait();
            _aggregatedTradeIds.Clear();
        }
        finally
        {
            _tradeIdsLock.Release();
        }
    }

    private void HandleTrades(HyperLiquidTrade[] trades, Action<List<GenericTradeResponse>> refreshTradeTicks,
        CurrencyPair currencyPair)
    {
        try
        {
            _tradeIdsLock.Wait();
            // Trades whose TradeId AcceptId rejects are dropped; Buy maps to true and any other
            // side to false; the DateTime's Kind decides the offset used for the Unix
            // milliseconds.
            var mappedTrades = trades
                .Where(t => _aggTrade.AcceptId(t.TradeId))
                .Select(t => new GenericTradeResponse(
                    new DateTimeOffset(t.Timestamp).ToUnixTimeMilliseconds(),
                    t.Side == OrderSide.Buy,
                    t.Price,
                    ExchangeUtils.GetQuantityWithMultiplier(t.Quantity, currencyPair))
                ).ToList();

            // Runs while the lock is held, so a slow callback delays history loads and Clear; it
            // also receives an empty list when every trade is rejected.
            refreshTradeTicks(mappedTrades);
        }
        finally
        {
            _tradeIdsLock.Release();
        }
    }
}
