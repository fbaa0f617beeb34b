/*
 * Streams and loads trade ticks for a Lighter market, using the currency pair's symbol parsed as a
 * numeric market id. Live trades come from a client subscription and are pushed one at a time to a
 * caller callback. History comes from an aggregated-trade helper when requested, otherwise from
 * the client's recent trades. Subscriptions build up until Clear disposes them.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public sealed class LighterTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly List<IDisposable> _subscriptions = [];
    private readonly LighterMarketDataClient _client;
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly AggTradeTicksHelper _aggTradeHelper;
    /// <summary>
    /// Capacity 1; handed to every aggregated-history load.
    /// </summary>
    private readonly SemaphoreSlim _fetchSemaphore = new(1);

    public LighterTradeTicksSubService(
        LighterMarketDataClient client,
        JalbeDexServices.AggTradeService.AggTradeClient aggTradeClient,
        ILogger<ExchangeTradeTicksService> logger)
        : base(null!, null!)
    {
        _client = client;
        _aggTradeHelper = new(aggTradeClient);
        _logger = logger;
    }

    public override Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // A non-numeric symbol makes no subscription and returns an already finished task.
        if (!int.TryParse(currencyPair.Symbol, out var marketId)) return Task.CompletedTask;

        var subscription = _client.SubscribeTrades(marketId, trade =>
        {
            var quantity = ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair);
            // Each live trade is sent as its own single-item list.
            refreshTradeTicks([
                new(trade.EventTime, trade.IsMarketMaker, trade.Price, quantity)
            ]);
        });

        _subscriptions.Add(subscription);

        // The returned task never completes on its own; it ends only when the token is cancelled.
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        token.Register(() => tcs.TrySetCanceled(token));
        return tcs.Task;
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken)
    {
        if (useAggTrades)
        {
            var aggTrades = await _aggTradeHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _fetchSemaphore, cancellationToken);
            // An empty aggregated result falls through to the recent-trades path.
            if (aggTrades.Count > 0)
                return aggTrades;
        }

        if (!int.TryParse(currencyPair.Symbol, out var marketId))
            return [];

        try
        {
            // Fetches at most 100 trades, with no use of earliestDataUtc.
            var trades = await _client.GetRecentTradesAsync(marketId, 100, cancellationToken).ConfigureAwait(false);

            return trades
                .Select(trade =>
                {
                    var quantity = ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair);
                    return new GenericTradeResponse(trade.EventTime, trade.IsMarketMaker, trade.Price, quantity);
                })
                .ToList();
        }
        catch (Exception exception)
        {
            // Failures are logged at debug level and returned as an empty list.
            _logger.LogDebug(exception, "Failed to load Lighter trade history");
            return [];
        }
    }

    public override void Clear()
    {
        foreach (var subscription in _subscriptions)
            subscription.Dispose();

        // Emptying the list keeps a later Clear from disposing the same subscriptions again.
        _subscriptions.Clear();
    }
}
