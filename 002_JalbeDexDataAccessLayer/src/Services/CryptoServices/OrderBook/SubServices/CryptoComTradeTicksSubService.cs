/*
 * Streams live Crypto.com trades for one currency pair and can also fetch a one-off batch of past
 * trades over REST, mapping both to generic trade responses. The socket callback sends each pushed
 * array through ParseCryptoComTrade to the caller's callback. After a successful subscribe, the
 * method hands the subscription to the base class's SupreviseSubscription and awaits it.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Utilities;
using CryptoCom.Net.Interfaces.Clients;
using CryptoCom.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class CryptoComTradeTicksSubService(ICryptoComRestClient restClient, ICryptoComSocketClient socketClient, ILogger<ExchangeTradeTicksService> logger) : ExchangeTradeTicksSubService(restClient, socketClient)
{
    private readonly ICryptoComRestClient _restClient = restClient;
    private readonly ICryptoComSocketClient _socketClient = socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger = logger;

    // limit param is capped to 150 https://exchange-docs.crypto.com/exchange/v1/rest-ws/index.html#public-get-trades
    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        CallResult<UpdateSubscription> subscribeResult = await _socketClient.ExchangeApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol,
            data =>
            {
                ParseCryptoComTrade(data.Data, refreshTradeTicks, currencyPair);
            }, token).ConfigureAwait(false);

        // A failed subscribe throws with the library's error text, so SupreviseSubscription is
        // only reached with a successful result.
        if (!subscribeResult.Success)
            throw new Exception($"Failed to subscribe to trade updates: {subscribeResult.Error}");
        await SupreviseSubscription(subscribeResult.Data, currencyPair, token, _logger);
    }
    
    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? startTime, bool useAggTrades, CancellationToken cancellationToken)
    {
        // The request carries only the symbol and a limit of 150, so startTime and useAggTrades do
        // not narrow or change it.
        var tradesResponse = await _restClient.ExchangeApi.ExchangeData.GetTradeHistoryAsync(currencyPair.Symbol, limit: 150, ct: cancellationToken).ConfigureAwait(false);

        // Returns null, not an empty list, on failure or missing data, so callers can tell failure
        // apart from an empty result.
        if (!tradesResponse.Success || tradesResponse.Data == null)
            return null;

        return [.. tradesResponse.Data.Select(trade => new GenericTradeResponse(new DateTimeOffset(trade.Timestamp).ToUnixTimeMilliseconds(), trade.Side == CryptoCom.Net.Enums.OrderSide.Sell, trade.Price, ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair)))];
    }

    public override void Clear()
    {
        
    }

    /// <summary>
    /// Uses the same mapping as the REST path: Unix milliseconds from the timestamp, true for
    /// sell-side trades, the price, and the quantity scaled for the pair. An empty array yields an
    /// empty list.
    /// </summary>
    private static void ParseCryptoComTrade(CryptoComTrade[] data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        List<GenericTradeResponse> trades = [.. data.Select(trade => new GenericTradeResponse(new DateTimeOffset(trade.Timestamp).ToUnixTimeMilliseconds(), trade.Side == CryptoCom.Net.Enums.OrderSide.Sell, trade.Price, ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair)))];
        refreshTradeTicks(trades);
    }
}
