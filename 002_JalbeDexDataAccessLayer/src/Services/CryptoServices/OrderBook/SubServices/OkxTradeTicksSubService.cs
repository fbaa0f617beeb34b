/*
 * Streams live OKX trades and fetches recent trade history, converting each trade into a
 * GenericTradeResponse for the caller. Socket callbacks, history loads and Clear all go through
 * one AggTradeTicksHelper, whose AcceptId check decides which trade ids pass. A single-slot
 * semaphore guards that shared helper, so live ticks and history cannot interleave their id
 * checks. Clear resets the helper under the same lock.
 */
using Microsoft.Extensions.Logging;
using OKX.Net.Clients;
using OKX.Net.Enums;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Market;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class OkxTradeTicksSubService : ExchangeTradeTicksSubService
{
    /// <summary>
    /// Initial count 1 makes this a mutex shared by the socket callback, the history fetch and
    /// Clear. All three touch _helper.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1);
    private readonly IOKXRestClient _okxRestClient;
    private readonly IOKXSocketClient _okxSocketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly AggTradeTicksHelper _helper;

    public OkxTradeTicksSubService(IOKXRestClient restClient, IOKXSocketClient socketClient,
        JalbeDexServices.AggTradeService.AggTradeClient aggTradeClient, ILogger<ExchangeTradeTicksService> logger) : base(restClient,
        socketClient)
    {
        _okxRestClient = restClient;
        _okxSocketClient = socketClient;
        _helper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // Spot and Futures use the same socket call. Any other market type throws before anything
        // is subscribed.
        var result = currencyPair.MarketType switch
        {
            MarketType.Spot => await _okxSocketClient.UnifiedApi.ExchangeData
                .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, trade => Helper(trade.Data, refreshTradeTicks, currencyPair),
                    token).ConfigureAwait(false),
            MarketType.Futures => await _okxSocketClient.UnifiedApi.ExchangeData
                .SubscribeToTradeUpdatesAsync(currencyPair.Symbol, trade => Helper(trade.Data, refreshTradeTicks, currencyPair),
                    token).ConfigureAwait(false),
            _ => throw new NotImplementedException("Unknown market type")
        };

        // A failed subscription surfaces as an exception carrying the client's error text, so
        // nothing is supervised.
        if (!result.Success) throw new Exception($"Failed to subscribe to trade updates: {result.Error}");

        // Hands the live subscription to the base class's supervision with the caller's token and
        // logger. This method completes only when that await does.
        await SupreviseSubscription(result.Data, currencyPair, token, _logger!);
    }

    /// <summary>
    /// Runs on each socket message. It takes the lock synchronously because the callback is not
    /// async.
    /// </summary>
    private void Helper(OKXTrade trade, Action<List<GenericTradeResponse>> refreshTradeTicks,
        CurrencyPair currencyPair)
    {
        try
        {
            _lock.Wait();
            // OKX requires dedup when a trade occurs at the millisecond timestep and
            // the previous trade ids
            if (!_helper.AcceptId(trade.TradeId)) return;
            // Time becomes Unix milliseconds; for example, a UTC time one second after the epoch
            // gives 1000. The boolean is true only for sell-side trades, and the quantity is
            // scaled for the pair.
            var genericTrade = new GenericTradeResponse(
                new DateTimeOffset(trade.Time).ToUnixTimeMilliseconds(),
                trade.Side == OrderSide.Sell,
                trade.Price,
                trade.Quantity.GetQuantityWithMultiplier(currencyPair)
            );

            // Each accepted trade is pushed alone as a one-element list.
            refreshTradeTicks([genericTrade]);
        }
        finally
        {
            _lock.Release();
        }
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(
        CurrencyPair currencyPair,
        DateTime? earliestDataUtc,
        bool useAggTrades,
        CancellationToken cancellationToken)
    {
        // When aggregated trades are requested, the helper's local history wins if it has any
        // rows. An empty result falls through to the REST snapshot.
        if (useAggTrades)
        {
            // The same semaphore is passed in, so the helper's load is coordinated with live
            // ticks.
            var localAgg = await _helper.LoadHistoryAsync(currencyPair, earliestDataUtc, _lock, cancellationToken);
            if (localAgg.Count > 0) return localAgg;
        }

        // Both supported market types request at most 100 trades, paginated by timestamp, bounded
        // by earliestDataUtc. Other types throw.
        var okxSnapshot = (currencyPair.MarketType) switch
        {
            MarketType.Spot => await _okxRestClient.UnifiedApi.ExchangeData.GetTradeHistoryAsync(
                currencyPair.Symbol,
                TradeHistoryPaginationType.Timestamp,
                null, earliestDataUtc,
                100, cancellationToken),
            MarketType.Futures => await _okxRestClient.UnifiedApi.ExchangeData.GetTradeHistoryAsync(
                currencyPair.Symbol,
                TradeHistoryPaginationType.Timestamp,
                null, earliestDataUtc,
                100, cancellationToken),
            _ => throw new NotImplementedException("Unknown market type")
        };

        // A failed REST call returns null, not an empty list, so callers must handle null.
        if (!okxSnapshot.Success) return null;

        try
        {
            await _lock.WaitAsync();
            // Snapshot trades go through the same AcceptId check as live ticks under the lock, so
            // both paths share one dedup state.
            return okxSnapshot.Data.Where(t => _helper.AcceptId(t.TradeId))
                .Select(t => new GenericTradeResponse(new DateTimeOffset(t.Time).ToUnixTimeMilliseconds(),
                    t.Side == OrderSide.Sell,
                    t.Price,
                    t.Quantity.GetQuantityWithMultiplier(currencyPair))).ToList();
        }
        finally
        {
            _lock.Release();
        }
    }

    public override void Clear()
    {
        try
        {
            _lock.Wait();
            _helper.Clear();
        }
        finally
        {
            _lock.Release();
        }
    }
}
