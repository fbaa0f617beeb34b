/*
 * Streams and backfills Bybit trades for one currency pair and turns each into a
 * GenericTradeResponse: Unix-millisecond timestamp, a flag set when the taker sold, price, and
 * quantity scaled for the pair. Live trades come from a spot or linear socket subscription.
 * History comes first from the agg-trade helper and falls back to one REST page when the helper
 * yields nothing. Both paths share one set of trade IDs behind a single-slot semaphore, which is
 * also passed to the helper, so a trade already seen on one path is dropped on the other.
 */
using Bybit.Net.Clients.V5;
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class BybitTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IBybitRestClient _restClient;
    private readonly IBybitSocketClient _socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;

    public override BackfillPacing GetBackfillPacing() => BackfillPacing.Aggressive;

    /// <summary>
    /// Trade IDs already emitted by either path. A repeat is dropped because HashSet.Add returns
    /// false for it, and only Clear empties the set.
    /// </summary>
    private readonly HashSet<string> _explicitAggIds = new();
    private readonly AggTradeTicksHelper _aggTradesHelper;

    /// <summary>
    /// Single-count semaphore that serializes access to the ID set across socket callbacks, REST
    /// history and Clear. The socket handler waits synchronously, while the history path awaits.
    /// </summary>
    private readonly SemaphoreSlim _tradeLock = new(1);

    public BybitTradeTicksSubService(
        IBybitRestClient restClient,
        IBybitSocketClient socketClient,
        JalbeDexServices.AggTradeService.AggTradeClient aggTradeClient,
        ILogger<ExchangeTradeTicksService> logger)
        : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        _aggTradesHelper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // Both handlers are identical and forward the event's trade array with the same callback
        // and pair.
        var handleTradeTickUpdates = (DataEvent<BybitTrade[]> data) =>
            HandleTradeUpdates(data.Data, refreshTradeTicks, currencyPair);

        var handleLinearTrades = (DataEvent<BybitTrade[]> data) =>
            HandleTradeUpdates(data.Data, refreshTradeTicks, currencyPair);

        // Only Futures (routed to the linear API) and Spot are supported; any other market type
        // throws before subscribing.
        var subscription = currencyPair.MarketType switch
        {
            MarketType.Futures => (await _socketClient.V5LinearApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, handleLinearTrades, token).ConfigureAwait(false)),
            MarketType.Spot => (await _socketClient.V5SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, handleTradeTickUpdates, token).ConfigureAwait(false)),
            _ => throw new NotImplementedException(),
        };


        // A failed subscription surfaces as an exception carrying the socket error, so supervision
        // is never started.
        if (!subscription.Success)
            throw new Exception($"Failed to connect to Bybit, Error:{subscription.Error}");

        // Hands the live subscription, token and logger to the base-class supervisor.
        await SupreviseSubscription(subscription.Data, currencyPair, token, _logger);
    }

    private void HandleTradeUpdates(IEnumerable<BybitTrade> data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        _tradeLock.Wait();
        try
        {
            // This filter is lazy and runs during the ToList below, still inside the lock. If IDs
            // 7 and 8 arrive and 7 was already seen, only 8 is added and emitted.
            data = data.Where(b => _explicitAggIds.Add(b.TradeId));

            // Bybit's side is the taker's: a taker sell was made by the buyer (Binance's BuyerIsMaker).
            var results = data.Select(
                    b => new GenericTradeResponse(
                            new DateTimeOffset(b.Timestamp).ToUnixTimeMilliseconds(),
                            b.Side == OrderSide.Sell,
                            b.Price,
                            ExchangeUtils.GetQuantityWithMultiplier(b.Quantity, currencyPair)))
                .ToList();

            // Runs while the lock is held, and runs even when every trade was filtered out, so the
            // callback can receive an empty list.
            refreshTradeTicks(results);
        }
        finally
        {
            _tradeLock.Release();
        }
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair,
        DateTime? earliestDataUtc,
        bool useAggTrades,
        CancellationToken cancellationToken)
    {
        List<GenericTradeResponse> results;
        // When useAggTrades is false, the helper is skipped and the REST page below is used
        // directly.
        if (useAggTrades)
        {
            // Gate so only one backfill window runs at a time
            results = await _aggTradesHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _tradeLock, cancellationToken);
        }
        else
        {
            results = new List<GenericTradeResponse>();
        }

        // A non-empty helper result is returned as is, without passing through this class's ID
        // filter.
        if (results.Count > 0)
            return results;

        // Makes one request, capped at 60 trades for spot and 1000 for linear futures, and does no
        // paging toward earliestDataUtc.
        var historyData = currencyPair.MarketType switch
        {
            MarketType.Spot => await _restClient.V5Api.ExchangeData.GetTradeHistoryAsync(Category.Spot, currencyPair.Symbol, limit: 60, ct: cancellationToken),
            MarketType.Futures => await _restClient.V5Api.ExchangeData.GetTradeHistoryAsync(Category.Linear, currencyPair.Symbol, limit: 1000, ct: cancellationToken),
            _ => throw new NotImplementedException()
        };

        // A failed request returns null rather than an empty list, so callers must check for null.
        if (!historyData.Success)
            return null;

        // The lock is taken only after the REST call returns, so the network wait does not block
        // socket updates.
        await _tradeLock.WaitAsync();
        try
        {
            return historyData.Data.List.Where(b => _explicitAggIds.Add(b.TradeId)).Select(
                        b => new GenericTradeResponse(
                            new DateTimeOffset(b.Timestamp).ToUnixTimeMilliseconds(),
                            b.Side == OrderSide.Sell,
                            b.Price,
                            ExchangeUtils.GetQuantityWithMultiplier(b.Quantity, currencyPair)))
                .ToList();
        }
        finally
        {
            _tradeLock.Release();
        }
    }

    /// <summary>
    /// Empties the helper and the ID set under the same lock, so trades seen before can be emitted
    /// again afterwards.
    /// </summary>
    public override void Clear()
    {
        _tradeLock.Wait();
        try
        {
            _aggTradesHelper.Clear();
            _explicitAggIds.Clear();
        }
        finally
        {
            _tradeLock.Release();
        }
    }
}
