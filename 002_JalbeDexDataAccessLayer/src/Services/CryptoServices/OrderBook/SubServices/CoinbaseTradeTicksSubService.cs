/*
 * Streams live Coinbase trades for one currency pair and turns each pushed batch into generic
 * trade responses for the caller's callback. Once the socket subscription succeeds, the method
 * passes the subscription, pair, token and logger to the base class's SupreviseSubscription and
 * awaits it. History requests and clearing do no work for this exchange.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Utilities;
using Coinbase.Net.Interfaces.Clients;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class CoinbaseTradeTicksSubService(ICoinbaseRestClient restClient, ICoinbaseSocketClient socketClient, ILogger<ExchangeTradeTicksService> logger) : ExchangeTradeTicksSubService(restClient, socketClient)
{
    private readonly ICoinbaseRestClient _restClient = restClient;
    private readonly ICoinbaseSocketClient _socketClient = socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger = logger;

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        CallResult<UpdateSubscription> subscribeResult = await _socketClient.AdvancedTradeApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol,
           data =>
           {
               // Each trade becomes its timestamp in Unix milliseconds, a flag that is true only
               // for sell-side trades, the price, and the quantity scaled by ExchangeUtils for
               // this pair.
               List<GenericTradeResponse> trades = [.. data.Data.Select(trade => new GenericTradeResponse(new DateTimeOffset(trade.Timestamp).ToUnixTimeMilliseconds(), trade.OrderSide == Coinbase.Net.Enums.OrderSide.Sell, trade.Price, ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair)))];
               refreshTradeTicks(trades);
           }, token).ConfigureAwait(false);

        // A failed subscribe throws with the library's error text, so supervision is never started
        // on an unsuccessful result.
        if (!subscribeResult.Success)
            throw new Exception($"Failed to subscribe to trade updates: {subscribeResult.Error}");
        await SupreviseSubscription(subscribeResult.Data, currencyPair, token, _logger);
    }

    // just skip aggregation for coinbase
    public override Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken)
    {
        // Returns an empty list, never null, whatever the arguments.
        return Task.FromResult(new List<GenericTradeResponse>());
    }

    /// <summary>
    /// The class holds only its injected clients and logger, so there is nothing to reset.
    /// </summary>
    public override void Clear()
    {
    }
}
