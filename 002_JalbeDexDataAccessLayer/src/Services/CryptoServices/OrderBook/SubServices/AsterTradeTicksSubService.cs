/*
 * Streams live aggregated trades for an Aster symbol and loads aggregated trade history through a
 * shared helper. Each socket update becomes a GenericTradeResponse with a Unix-millisecond
 * timestamp and a quantity adjusted for the pair. The update is pushed to the caller's callback.
 * The history load and Clear both go through one semaphore, so clearing the helper's state is
 * serialized with history loading.
 */
using Aster.Net.Interfaces.Clients;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Requests;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class AsterTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IAsterRestClient _restClient;
    private readonly IAsterSocketClient _socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly AggTradeTicksHelper _aggTradeTicksHelper;
    /// <summary>
    /// Count of one, so only one holder at a time; it is passed into LoadHistoryAsync and also
    /// taken by Clear.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new(1);

    public AsterTradeTicksSubService(IAsterRestClient restClient, IAsterSocketClient socketClient,
        AggTradeClient aggTradeClient, ILogger<ExchangeTradeTicksService> logger) : base(restClient,
        socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        _aggTradeTicksHelper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(
        CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks,
        CancellationToken token)
    {
        void OnTradeUpdate(DataEvent<AsterAggregatedTradeUpdate> tradeEvent)
        {
            var trade = tradeEvent.Data;

            var response = new GenericTradeResponse(
                new DateTimeOffset(trade.TradeTime).ToUnixTimeMilliseconds(),
                trade.BuyerIsMaker,
                trade.Price,
                trade.Quantity.GetQuantityWithMultiplier(currencyPair));

            // Every update is delivered as its own one-element list.
            refreshTradeTicks([response]);
        }

        // Only Futures and Spot pick a socket API; any other market type throws before a
        // subscription is attempted.
        var result = currencyPair.MarketType switch
        {
            MarketType.Futures => await _socketClient.FuturesApi.SubscribeToAggregatedTradeUpdatesAsync(
                currencyPair.Symbol, OnTradeUpdate, token).ConfigureAwait(false),

            MarketType.Spot => await _socketClient.SpotApi.SubscribeToAggregatedTradeUpdatesAsync(
                currencyPair.Symbol, OnTradeUpdate, token).ConfigureAwait(false),

            _ => throw new NotImplementedException("Futures trades are not supported for Aster")
        };

        // A failed subscription is raised with the client's error text; on success the
        // subscription object is handed to the base class's supervising routine with the same
        // token.
        if (!result.Success)
            throw new Exception($"Failed to subscribe to trades: {result.Error}");

        await SupreviseSubscription(result.Data, currencyPair, token, _logger).ConfigureAwait(false);
    }

    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair,
        DateTime? earliestDataUtc, bool useAggTrades,
        CancellationToken cancellationToken)
    {
        var result = useAggTrades
            ? await _aggTradeTicksHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _semaphoreSlim,
                cancellationToken)
            : [];

        // An empty result, including the case where useAggTrades is false, is returned as null
        // rather than an empty list.
        return result.Count > 0 ? result : null;
    }

    public override void Clear()
    {
        try
        {
            // Blocks synchronously on the same semaphore given to the history load, so the helper
            // is not cleared while another holder has it.
            _semaphoreSlim.Wait();
            _aggTradeTicksHelper.Clear();
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }
}
