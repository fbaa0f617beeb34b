/*
 * Streams and fetches BloFin futures trades, turning each exchange trade into a
 * GenericTradeResponse with a Unix-millisecond timestamp, a sell flag, the price and a
 * multiplier-adjusted quantity. Both paths reject pairs that are not futures with
 * NotImplementedException. The live path subscribes through the socket client, hands each
 * converted batch to the caller's callback, then awaits the base class supervision of that
 * subscription. The history path makes a single REST call for recent trades.
 */
using BloFin.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class BlofinTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IBloFinRestClient _restClient;
    private readonly IBloFinSocketClient _socketClient;
    /// <summary>
    /// Only used when the subscription is handed to the base class supervisor.
    /// </summary>
    private readonly ILogger<ExchangeTradeTicksService> _logger;

    public BlofinTradeTicksSubService(
        IBloFinRestClient restClient, 
        IBloFinSocketClient socketClient,
        ILogger<ExchangeTradeTicksService> logger) : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        if (currencyPair.MarketType != JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Futures)
        {
            throw new NotImplementedException("BloFin trade ticks are only implemented for Futures");
        }

        var subResult = await _socketClient.FuturesApi.SubscribeToTradeUpdatesAsync(
            currencyPair.Symbol,
            trade =>
            {
                // One update can carry several trades, and the whole batch reaches the callback in
                // a single call.
                var response = trade.Data.Select(x => new GenericTradeResponse(
                    new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
                    x.Side == BloFin.Net.Enums.OrderSide.Sell,
                    x.Price,
                    ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair)
                )).ToList();
                refreshTradeTicks.Invoke(response);
            },
            token).ConfigureAwait(false);

        // On failure the method throws before supervision starts, so the callback is never
        // registered with it.
        if (!subResult.Success)
        {
            throw new Exception($"Failed to subscribe to Blofin trades readoff: {subResult.Error}");
        }

        // Awaited, so this method returns only when the supervision task completes.
        await SupreviseSubscription(subResult.Data, currencyPair, token, _logger).ConfigureAwait(false);
    }

    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair,
        DateTime? startTime, bool useAggTrades, CancellationToken cancellationToken)
    {
        if (currencyPair.MarketType != JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Futures)
        {
            throw new NotImplementedException("BloFin trade ticks are only implemented for Futures");
        }

        // startTime and useAggTrades are not used, so each call returns up to the 100 most recent
        // trades.
        var result = await _restClient.FuturesApi.ExchangeData.GetRecentTradesAsync(
            currencyPair.Symbol,
            limit: 100,
            ct: cancellationToken).ConfigureAwait(false);

        // Unlike the subscription path, a failed request yields null instead of throwing.
        if (!result.Success || result.Data == null)
        {
            return null;
        }

        return result.Data.Select(x => new GenericTradeResponse(
            new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
            x.Side == BloFin.Net.Enums.OrderSide.Sell,
            x.Price,
            ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair)
        )).ToList();
    }

    /// <summary>
    /// The class keeps no local state, so there is nothing to reset.
    /// </summary>
    public override void Clear()
    {
    }
}
