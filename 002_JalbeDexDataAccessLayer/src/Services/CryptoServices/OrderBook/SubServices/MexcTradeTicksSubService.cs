/*
 * Streams live MEXC trade ticks and loads recent trade history for spot and futures pairs, mapping
 * each exchange trade into a GenericTradeResponse with Unix-millisecond time, a sell or
 * buyer-maker flag, price and absolute quantity scaled by the pair's multiplier.
 * BeginUpdatingTradeTicksAsync subscribes through the socket client and routes each message to a
 * HandleData overload, which passes the mapped batch to the caller's callback.
 * GetAggregatedTradeHistoryAsync tries the aggregated-trade helper's cache first and falls back to
 * REST. One semaphore is shared by the handlers, the history mapping, the helper load and Clear.
 */
using CryptoExchange.Net;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class MexcTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IMexcRestClient _restClient;
    private readonly IMexcSocketClient _socketClient;
    private readonly ILogger<ExchangeTradeTicksService> _logger;
    private readonly AggTradeTicksHelper _aggTradeTicksHelper;

    /// <summary>
    /// Initial count 1 makes this a mutex, so the socket handlers, the history mapping and Clear
    /// run one at a time. SemaphoreSlim is not reentrant, so code holding it must not wait on it
    /// again.
    /// </summary>
    private readonly SemaphoreSlim _tradeCacheSemaphore = new(1);
    /// <summary>
    /// Starts true, and Clear is the only place in this class that sets it, to false.
    /// </summary>
    private bool _seedCache = true;

    public MexcTradeTicksSubService(IMexcRestClient restClient, IMexcSocketClient socketClient, AggTradeClient aggTradeClient, ILogger<ExchangeTradeTicksService> logger) : base(restClient, socketClient)
    {
        _restClient = restClient;
        _socketClient = socketClient;
        // The helper is created per instance, so its cache belongs to this sub-service, and Clear
        // resets it.
        _aggTradeTicksHelper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        CallResult<UpdateSubscription> result;

        // Any market type other than Spot or Futures throws before a subscription is opened.
        switch (currencyPair.MarketType)
        {
            default:
                throw new NotImplementedException(InternalLocale.UnsupportedMarketTypeError);
            case MarketType.Spot:
                result = await _socketClient.SpotApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data =>
                {
                    HandleData(data.Data, refreshTradeTicks, currencyPair);
                }, token).ConfigureAwait(false);
                break;
            case MarketType.Futures:
                result = await _socketClient.FuturesApi.SubscribeToTradeUpdatesAsync(currencyPair.Symbol, data =>
                {
                    HandleData(data.Data, refreshTradeTicks, currencyPair);
                }, token).ConfigureAwait(false);
                break;
        }

        // A failed subscription raises instead of returning, so the caller never supervises a
        // missing subscription.
        if (!result.Success)
            throw new Exception($"{InternalLocale.SourceLock}: {result.Error}");

        // The base class's SupreviseSubscription receives the live subscription and token. Because
        // it is awaited, this method finishes only when that call does.
        await SupreviseSubscription(result.Data, currencyPair, token, _logger);
    }

    public override async Task<List<GenericTradeResponse>?> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrdes, CancellationToken cancellationToken)
    {
        // Spot aggregated trades carry IsBuyerMaker directly. A quantity of -2.5 becomes 2.5
        // before the multiplier is applied.
        GenericTradeResponse Mapper(MexcAggregatedTrade x) => new(
            new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
            x.IsBuyerMaker,
            x.Price,
            ExchangeUtils.GetQuantityWithMultiplier(Math.Abs(x.Quantity), currencyPair));

        // Futures trades have no maker flag, so a Sell side maps to true and a Buy side to false.
        GenericTradeResponse FuturesMapper(MexcFuturesTrade x) => new(
            new DateTimeOffset(x.Timestamp).ToUnixTimeMilliseconds(),
            x.Side == Mexc.Net.Enums.OrderSide.Sell,
            x.Price,
            ExchangeUtils.GetQuantityWithMultiplier(Math.Abs(x.Quantity), currencyPair));

        // A non-empty cached history wins. An empty cache, or useAggTrdes false, falls through to
        // the REST call.
        if (useAggTrdes)
        {
            var cachedHistory = await _aggTradeTicksHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _tradeCacheSemaphore, cancellationToken);
            if (cachedHistory.Count > 0)
                return cachedHistory;
        }

        switch (currencyPair.MarketType)
        {
            case MarketType.Spot:
                // This returns up to 1000 spot trades ending at earliestDataUtc. A failed call
                // returns null, which differs from an empty list.
                var spotResponse = await _restClient.SpotApi.ExchangeData.GetAggregatedTradeHistoryAsync(currencyPair.Symbol, endTime: earliestDataUtc, limit: 1000, ct: cancellationToken);
                if (!spotResponse.Success) return null;
                try
                {
                    // Mapping happens under the lock, so it cannot interleave with a socket
                    // handler or with Clear.
                    await _tradeCacheSemaphore.WaitAsync();
                    return spotResponse.Data.Select(Mapper).ToList();
                }
                finally
                {
                    _tradeCacheSemaphore.Release();
                }
            // Every non-Spot market type, Futures included, lands here.
            default:
                // This fetches only the 100 most recent futures trades and ignores
                // earliestDataUtc.
                var futuresResponse = await _restClient.FuturesApi.ExchangeData.GetRecentTradesAsync(currencyPair.Symbol, limit: 100, ct: cancellationToken);
                if (!futuresResponse.Success) return null;
                try
                {
                    await _tradeCacheSemaphore.WaitAsync();
                    return futuresResponse.Data.Select(FuturesMapper).ToList();
                }
                finally
                {
                    _tradeCacheSemaphore.Release();
                }
        }
    }

    /// <summary>
    /// The overload is chosen by the element type of the socket message data.
    /// </summary>
    private void HandleData(MexcStreamTrade[] data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            // A synchronous Wait blocks the socket callback until the history mapping or Clear
            // releases the lock.
            _tradeCacheSemaphore.Wait();

            var response = data.Select(e => new GenericTradeResponse(
                new DateTimeOffset(e.Timestamp).ToUnixTimeMilliseconds(),
                e.Side == Mexc.Net.Enums.OrderSide.Sell,
                e.Price,
                ExchangeUtils.GetQuantityWithMultiplier(Math.Abs(e.Quantity), currencyPair))
            );

            // The callback runs while the lock is held, so it must not call Clear or anything else
            // here that waits on this semaphore, or it deadlocks.
            refreshTradeTicks(response.ToList());
        }
        finally
        {
            _tradeCacheSemaphore.Release();
        }
    }

    /// <summary>
    /// Same mapping as the spot overload, applied to futures trades, with Sell mapped to true.
    /// </summary>
    private void HandleData(MexcFuturesTrade[] data, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        try
        {
            _tradeCacheSemaphore.Wait();

            var response = data.Select(e => new GenericTradeResponse(
                new DateTimeOffset(e.Timestamp).ToUnixTimeMilliseconds(),
                e.Side == Mexc.Net.Enums.OrderSide.Sell,
                e.Price,
                ExchangeUtils.GetQuantityWithMultiplier(Math.Abs(e.Quantity), currencyPair))
            );

            refreshTradeTicks(response.ToList());
        }
        finally
        {
            _tradeCacheSemaphore.Release();
        }
    }

    /// <summary>
    /// Resets the seed flag and the helper's cache as one step under the
    /// lock. A concurrent handler therefore never sees a half-cleared state.
    /// </summary>
    public override void Clear()
    {
        try
        {
            _tradeCacheSemaphore.Wait();
            _seedCache = false;
            _aggTradeTicksHelper.Clear();
        }
        finally
        {
            _tradeCacheSemaphore.Release();
        }
    }
}
