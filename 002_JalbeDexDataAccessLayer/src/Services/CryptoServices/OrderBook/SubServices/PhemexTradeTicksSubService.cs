/*
 * Forwards live Phemex trades to a caller's callback and keeps each subscription handle so Clear
 * can dispose them all. History is not fetched: the history method always yields an empty list.
 * The base receives null for both clients, so the Phemex client injected here does all the work.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public sealed class PhemexTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly PhemexMarketDataClient _client;
    private readonly List<IDisposable> _subscriptions = new();
    private readonly ILogger<ExchangeTradeTicksService> _logger;

    public PhemexTradeTicksSubService(PhemexMarketDataClient client, ILogger<ExchangeTradeTicksService> logger) : base(
        null, null)
    {
        _client = client;
        _logger = logger;
    }

    public override Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // Only MarketType.Futures sets the flag; every other type is sent as non-futures.
        var isFutures = currencyPair.MarketType == MarketType.Futures;
        const decimal priceScale = 1e8m;
        const decimal qtyScale = 1e8m;

        var sub = _client.SubscribeTrades(
            currencyPair.Symbol,
            priceScale,
            qtyScale,
            isFutures,
            trade =>
            {
                // The event time is used as the tick time. IsMarketMaker fills the same argument
                // slot that the OKX service fills with its sell flag.
                var genericTrade = new GenericTradeResponse(
                    trade.EventTime,
                    trade.IsMarketMaker,
                    trade.Price,
                    trade.Quantity.GetQuantityWithMultiplier(currencyPair)
                );
                refreshTradeTicks([genericTrade]);
            });

        // Stored so Clear can dispose it later. Each call adds one more handle.
        _subscriptions.Add(sub);

        // This task only ends by cancellation; nothing sets a result. Awaiting callers therefore
        // stay blocked until the token fires. RunContinuationsAsynchronously keeps their
        // continuations off the thread that triggers the token.
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        token.Register(() => tcs.TrySetCanceled(token));
        return tcs.Task;
    }

    public override Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair,
        DateTime? earliestDataUtc,
        bool useAggTrades,
        CancellationToken cancellationToken)
    {
        // A new empty list is returned regardless of the pair, time bound or useAggTrades.
        return Task.FromResult(new List<GenericTradeResponse>());
    }

    public override void Clear()
    {
        // Disposes every stored subscription, then empties the list so a later Clear does not
        // dispose them again.
        foreach (var sub in _subscriptions) sub.Dispose();
        _subscriptions.Clear();
    }
}
