/*
 * Streams and backfills aggregated trade ticks for a currency pair from Binance spot or USD
 * futures markets. BeginUpdatingTradeTicksAsync subscribes to the live aggregated-trade socket and
 * forwards each accepted trade to a caller callback. GetAggregatedTradeHistoryAsync first tries
 * the AggTradeTicksHelper history and falls back to one REST page when that yields nothing. Both
 * paths, and Clear, pass trade ids through the helper's AcceptId under one shared semaphore, so
 * live and historical ticks are filtered against the same helper state.
 */
using Binance.Net.Clients;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Spot.Socket;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using System.Linq;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public class BinanceTradeTicksSubService : ExchangeTradeTicksSubService
{
    private readonly IBinanceRestClient _restClient;

    private readonly IBinanceSocketClient _socketClient;

    private readonly ILogger<ExchangeTradeTicksService> _logger;

    private readonly AggTradeTicksHelper _aggTradeTicksHelper;

    /// <summary>
    /// Reported to callers so they can choose how fast to request backfill for this exchange.
    /// </summary>
    public override BackfillPacing GetBackfillPacing() => BackfillPacing.Aggressive;

    /// <summary>
    /// Initial count 1 lets only one holder at a time touch the helper's id state; the semaphore is
    /// not reentrant.
    /// </summary>
    private readonly SemaphoreSlim _tradeLock = new SemaphoreSlim(1);

    public BinanceTradeTicksSubService(IBinanceRestClient restClient, IBinanceSocketClient socketClient, AggTradeClient aggTradeClient, ILogger<ExchangeTradeTicksService> logger)
        : base(restClient, socketClient)
    {
        _socketClient = socketClient;
        _restClient = restClient;
        _aggTradeTicksHelper = new AggTradeTicksHelper(aggTradeClient);
        _logger = logger;
    }

    public override async Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair, Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token)
    {
        // Only the event payload is used; the currencyPair captured here is later passed to the
        // quantity multiplier.
        Action<DataEvent<BinanceStreamAggregatedTrade>> action = delegate (DataEvent<BinanceStreamAggregatedTrade> b)
        {
            OnAggregatedTradeUpdate(b.Data, refreshTradeTicks, currencyPair);
        };
        CallResult<UpdateSubscription> val3;
        // Spot and Futures pick different socket APIs; any other market type throws before
        // subscribing.
        switch (currencyPair.MarketType)
        {
            case JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Spot:
                {
                    CallResult<UpdateSubscription> b3 = await _socketClient.SpotApi.ExchangeData.SubscribeToAggregatedTradeUpdatesAsync(currencyPair.Symbol, action, token).ConfigureAwait(continueOnCapturedContext: false);
                    val3 = b3;
                    break;
                }
            case JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Futures:
                {
                    CallResult<UpdateSubscription> b = await _socketClient.UsdFuturesApi.ExchangeData.SubscribeToAggregatedTradeUpdatesAsync(currencyPair.Symbol, action, token).ConfigureAwait(continueOnCapturedContext: false);
                    val3 = b;
                    break;
                }
            default:
                throw new NotImplementedException(ExchangeServiceErrorResource.MKvUu());
        }

        CallResult<UpdateSubscription> val = val3;
        if (!val.Success)
        {
            // The failure message is the resource text followed by the library's error, so the
            // cause stays visible.
            throw new Exception($"{ExchangeServiceErrorResource.MQJYs()}{val.Error}");
        }

        // Hands the live subscription, pair, token and logger to the base supervision call and
        // does not return until that await completes.
        await SupreviseSubscription(val.Data, currencyPair, token, _logger);
    }

    public override async Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair, DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken)
    {
        // With useAggTrades false the list starts empty, so the REST fallback below always runs.
        // The helper receives the same lock used below.
        List<GenericTradeResponse> list = ((!useAggTrades) ? new List<GenericTradeResponse>() : (await _aggTradeTicksHelper.LoadHistoryAsync(currencyPair, earliestDataUtc, _tradeLock, cancellationToken)));
        if (list.Count > 0)
        {
            return list;
        }

        WebCallResult<Binance.Net.Objects.Models.Spot.BinanceAggregatedTrade[]> val2;
        switch (currencyPair.MarketType)
        {
            case JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Spot:
                {
                    // Asks for at most 1000 aggregated trades, passing earliestDataUtc as the time
                    // argument, so a single call returns one page.
                    WebCallResult<Binance.Net.Objects.Models.Spot.BinanceAggregatedTrade[]> b2 = await _restClient.SpotApi.ExchangeData.GetAggregatedTradeHistoryAsync(currencyPair.Symbol, null, null, earliestDataUtc, 1000, cancellationToken);
                    val2 = b2;
                    break;
                }
            case JalbeDex.ApplicationCore.Primitives.Enums.Trade.MarketType.Futures:
                {
                    WebCallResult<Binance.Net.Objects.Models.Spot.BinanceAggregatedTrade[]> b = await _restClient.UsdFuturesApi.ExchangeData.GetAggregatedTradeHistoryAsync(currencyPair.Symbol, null, null, earliestDataUtc, 1000, cancellationToken);
                    val2 = b;
                    break;
                }
            default:
                throw new NotImplementedException(ExchangeServiceErrorResource.MRCPs());
        }

        WebCallResult<Binance.Net.Objects.Models.Spot.BinanceAggregatedTrade[]> val = val2;
        // A failed or empty REST call is not an error here; the possibly empty list is returned as
        // is.
        if (val.Success && val.Data != null)
        {
            await _tradeLock.WaitAsync();
            try
            {
                // Trades whose id AcceptId rejects are dropped. Trade time becomes Unix
                // milliseconds, so two trades 1.5 s apart get values 1500 apart. Quantity is
                // scaled per pair.
                list.AddRange(from x in val.Data.Where((Binance.Net.Objects.Models.Spot.BinanceAggregatedTrade b) => _aggTradeTicksHelper.AcceptId(b.Id))
                              select new GenericTradeResponse(new DateTimeOffset(x.TradeTime).ToUnixTimeMilliseconds(), x.BuyerIsMaker, x.Price, JalbeDex.ApplicationCore.Utilities.ExchangeUtils.GetQuantityWithMultiplier(x.Quantity, currencyPair)));
            }
            finally
            {
                _tradeLock.Release();
            }
        }

        return list;
    }

    public override void Clear()
    {
        // Blocks synchronously until any running update or history merge releases the lock, so the
        // helper reset never interleaves with them.
        _tradeLock.Wait();
        try
        {
            _aggTradeTicksHelper.Clear();
        }
        finally
        {
            _tradeLock.Release();
        }
    }

    private void OnAggregatedTradeUpdate(Binance.Net.Objects.Models.Spot.Socket.BinanceStreamAggregatedTrade trade, Action<List<GenericTradeResponse>> refreshTradeTicks, CurrencyPair currencyPair)
    {
        // The callback below runs while the lock is held. If it calls Clear or anything else that
        // waits on this lock, it would block forever.
        _tradeLock.Wait();
        try
        {
            if (_aggTradeTicksHelper.AcceptId(trade.Id))
            {
                // Live ticks are stamped with EventTime. Each accepted trade is delivered as its
                // own one-element list.
                GenericTradeResponse valueAsList = new GenericTradeResponse(new DateTimeOffset(trade.EventTime).ToUnixTimeMilliseconds(), trade.BuyerIsMaker, trade.Price, JalbeDex.ApplicationCore.Utilities.ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity, currencyPair));
                refreshTradeTicks(new List<GenericTradeResponse>(1) { valueAsList });
            }
        }
        finally
        {
            _tradeLock.Release();
        }
    }
}
