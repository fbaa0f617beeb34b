/*
 * Adapts MEXC spot and futures market data to the chart pipeline of the base class. It supplies
 * per-market kline limits and supported intervals, builds retryable REST calls for historical
 * klines, and builds socket subscriptions for live klines and trade-level candles. Two interval
 * maps translate the shared chart interval keys into MEXC enum values, and an unknown key falls
 * back to one minute. The kline and trade builders only describe calls and branch on the pair's
 * market type when the call runs. Fallback agg-trade candles are reported as not implemented.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;


using Microsoft.Extensions.Logging;

using Mexc.Net.Enums;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Models.Spot;
using Mexc.Net.Objects.Models.Futures;

using CryptoExchange.Net.Objects;

using ApplicationCore.Primitives.Enums.Trade;
using ApplicationCore.Primitives.Exceptions;
using ApplicationCore.Primitives.Models.Chart;
using ApplicationCore.Primitives.Records;
using ApplicationCore.Utilities;

using SocketObjects = CryptoExchange.Net.Objects.Sockets;


using Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;


using JalbeDexServices.AggTradeService;

/// <summary>
/// The gateway, agg-trade client and logger are only forwarded to the base constructor; this class
/// keeps no other injected state.
/// </summary>
public class MexcChartSubService(    
    IExchangeGateway<IMexcRestClient, IMexcSocketClient> gateway,
    AggTradeClient aggTradeClient,
    ILogger<IExchangeChartSubService> logger
) : ExchangeChartAggTradeSubServiceBase<IMexcRestClient, IMexcSocketClient>(gateway, aggTradeClient, logger)
{
    /// <summary>
    /// Keys are the shared chart interval strings, and this key set is also what
    /// GetSupportedIntervalsByApi reports for spot pairs.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _spotIntervalMap = new()
    {
        [ChartTimeIntervals.OneMinute] = KlineInterval.OneMinute,
        [ChartTimeIntervals.FiveMinutes] = KlineInterval.FiveMinutes,
        [ChartTimeIntervals.FifteenMinutes] = KlineInterval.FifteenMinutes,
        [ChartTimeIntervals.ThirtyMinutes] = KlineInterval.ThirtyMinutes,
        [ChartTimeIntervals.OneHour] = KlineInterval.OneHour,
        [ChartTimeIntervals.FourHours] = KlineInterval.FourHour,
        [ChartTimeIntervals.OneDay] = KlineInterval.OneDay,
    };

    /// <summary>
    /// Futures counterpart of the spot map, with the same seven keys mapped to the futures enum.
    /// </summary>
    private readonly Dictionary<string, FuturesKlineInterval> _futuresIntervalMap = new()
    {
        [ChartTimeIntervals.OneMinute] = FuturesKlineInterval.OneMinute,
        [ChartTimeIntervals.FiveMinutes] = FuturesKlineInterval.FiveMinutes,
        [ChartTimeIntervals.FifteenMinutes] = FuturesKlineInterval.FifteenMinutes,
        [ChartTimeIntervals.ThirtyMinutes] = FuturesKlineInterval.ThirtyMinutes,
        [ChartTimeIntervals.OneHour] = FuturesKlineInterval.OneHour,
        [ChartTimeIntervals.FourHours] = FuturesKlineInterval.FourHours,
        [ChartTimeIntervals.OneDay] = FuturesKlineInterval.OneDay,
    };

    /// <summary>
    /// The value caps one REST request and also sizes its time window in BuildKlinesSpec. Spot
    /// pairs get 500; futures and any other market type get 1000.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        switch (serviceParams.CurrencyPair.MarketType)
        {
            case MarketType.Spot:
                return 500;
            default:
                return 1000;
        }
    }

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        switch (currencyPair.MarketType)
        {
            case MarketType.Spot:
                return     _spotIntervalMap.Select(x => x.Key).ToList();
            // Any market type other than spot, not only futures, reports the futures interval set.
            default: 
                return     _futuresIntervalMap.Select(x => x.Key).ToList();
        }
    }

    protected override RetryCallSpec<IMexcRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // The window is the interval length times the limit. For example, a five-minute interval
        // with the spot limit of 500 gives 2500 minutes, so the request starts 41 hours 40 minutes
        // before utcEndTime.
        var timeSpan = serviceParams.IntervalTimeSpan * klinesLimit;
        var utcStartTime = utcEndTime - timeSpan;

        // The lambda captures the window and limit computed above, so every invocation of the spec
        // requests the same range.
        var call = async (IMexcRestClient rest, CancellationToken cancellationToken) =>
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                    // Only the spot request passes klinesLimit; the futures request below is
                    // bounded by the start and end times alone.
                    var spot = await rest.SpotApi.ExchangeData.GetKlinesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            _spotIntervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute),
                            utcStartTime.UtcDateTime,
                            utcEndTime.UtcDateTime,
                            klinesLimit,
                            cancellationToken)
                        .ConfigureAwait(false);

                    // A failed response becomes a failed result carrying the error text and an
                    // empty list, never null data. The spec's IsSuccess check then reports it as
                    // unsuccessful.
                    if (!spot.Success)
                    {
                        return RetryCallResult<List<Kline>>.Fail(
                            spot.Error?.ToString(),
                            new List<Kline>());
                    }

                    // OpenTime is marked as UTC without shifting its value, and both volumes are
                    // scaled by the pair's quantity multiplier. If Data is null, the result is an
                    // empty successful list.
                    var spotKlines = spot.Data?
                        .Select(x => new Kline(
                            x.OpenPrice,
                            x.HighPrice,
                            x.LowPrice,
                            x.ClosePrice,
                            DateTime.SpecifyKind(x.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            x.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                            x.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                        .ToList();

                    return RetryCallResult<List<Kline>>.Success(spotKlines ?? new List<Kline>());

                case MarketType.Futures:
                    // Unmapped interval keys silently become one-minute klines here, just as in
                    // the spot branch.
                    var futures = await rest.FuturesApi.ExchangeData.GetKlinesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            _futuresIntervalMap.GetValueOrDefault(serviceParams.Interval, FuturesKlineInterval.OneMinute),
                            utcStartTime.UtcDateTime,
                            utcEndTime.UtcDateTime,
                            cancellationToken)
                        .ConfigureAwait(false);

                    if (!futures.Success)
                    {
                        return RetryCallResult<List<Kline>>.Fail(
                            futures.Error?.ToString(),
                            new List<Kline>());
                    }

                    var futuresKlines = futures.Data?
                        .Select(x => new Kline(
                            x.OpenPrice,
                            x.HighPrice,
                            x.LowPrice,
                            x.ClosePrice,
                            DateTime.SpecifyKind(x.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            x.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                            x.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                        .ToList();

                    return RetryCallResult<List<Kline>>.Success(futuresKlines ?? new List<Kline>());

                default:
                    // This throw happens when the spec's call runs, not when the spec is built.
                    throw new ArgumentOutOfRangeException(nameof(CurrencyPair.MarketType));
            }
        };

        // The predicates read the result's own success flag and error, so transport failures and
        // API errors are judged the same way.
        return new RetryCallSpec<
            IMexcRestClient,
            RetryCallResult<List<Kline>>>(
            call,
            IsSuccess: callResult => callResult.IsSuccess,
            FailureReason: callResult => callResult.Error);
    }

    protected override SubscriptionSpec<IMexcSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        // Both intervals are resolved once, before subscribing, even though only the one for the
        // pair's market type is used.
        var spotInterval = _spotIntervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        var futuresInterval = _futuresIntervalMap.GetValueOrDefault(serviceParams.Interval, FuturesKlineInterval.OneMinute);

        Task<CallResult<SocketObjects.UpdateSubscription>> call(
            IMexcSocketClient socket,
            Action<VolumedOHLC> handler)
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                    return socket.SpotApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        spotInterval,
                        message =>
                        {
                            var data = message.Data;
                            // Updates for any interval other than the subscribed one are dropped,
                            // so the handler only sees candles of the requested size.
                            if (data.Interval != spotInterval)
                                return;

                            // Decimal prices and volume are converted to double. The spot update's
                            // StartTime serves as the candle time, and no DateTimeKind is forced
                            // here, unlike the REST mapping.
                            var candle = new VolumedOHLC(
                                (double)data.OpenPrice,
                                (double)data.HighPrice,
                                (double)data.LowPrice,
                                (double)data.ClosePrice,
                                data.StartTime,
                                serviceParams.IntervalTimeSpan,
                                (double)data.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                            handler(candle);
                        });

                case MarketType.Futures:                    
                    return socket.FuturesApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        futuresInterval,
                        message =>
                        {
                            var data = message.Data;
                            // Same interval filter as the spot branch, compared against the
                            // futures enum value.
                            if (data.Interval != futuresInterval)
                                return;

                            // Futures updates supply OpenTime rather than StartTime; otherwise the
                            // mapping matches the spot branch.
                            var candle = new VolumedOHLC(
                                (double)data.OpenPrice,
                                (double)data.HighPrice,
                                (double)data.LowPrice,
                                (double)data.ClosePrice,
                                data.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)data.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                            handler(candle);
                        });

                default:
                    throw new ArgumentOutOfRangeException(nameof(CurrencyPair.MarketType));
            }
        }

        return new SubscriptionSpec<IMexcSocketClient, Action<VolumedOHLC>>(
            call);
    }

    protected override SubscriptionSpec<IMexcSocketClient, Action<AggTradeCandle>>
        BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // One flag is captured by both branches' handlers and lives as long as this spec. After
        // the first message sets it, later subscriptions made through the same spec skip nothing.
        var isFirstMessageSkipped = false;

        Task<CallResult<SocketObjects.UpdateSubscription>> call(
            IMexcSocketClient socket,
            Action<AggTradeCandle> handler)
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                    return socket.SpotApi.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        message =>
                        {
                            // The entire first message is discarded regardless of how many trades
                            // it holds; only later messages produce candles.
                            if (!isFirstMessageSkipped)
                            {
                                isFirstMessageSkipped = true;
                                return;
                            }

                            // A message can carry several trades, and each one is passed to the
                            // handler as its own candle, in message order.
                            foreach (var deal in message.Data)
                            {
                                // Quantity is made non-negative before the multiplier is applied,
                                // so the candle holds only size and not trade direction.
                                handler(new AggTradeCandle()
                                {
                                    TradeTime = DateTime.SpecifyKind(deal.Timestamp, DateTimeKind.Utc),
                                    Price = deal.Price,
                                    Qty = Math.Abs(deal.Quantity)
                                        .GetQuantityWithMultiplier(serviceParams.CurrencyPair)                                       
                                });
                            }
                        });

                case MarketType.Futures:
                    return socket.FuturesApi.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        message =>
                        {
                            // Same one-time skip as the spot branch, sharing the same flag.
                            if (!isFirstMessageSkipped)
                            {
                                isFirstMessageSkipped = true;
                                return;
                            }

                            foreach (var deal in message.Data)
                            {
                                // Timestamp is marked as UTC without conversion, as in the spot
                                // trade mapping.
                                handler(new AggTradeCandle()
                                {
                                    TradeTime = DateTime.SpecifyKind(deal.Timestamp, DateTimeKind.Utc),
                                    Price = deal.Price,
                                    Qty = Math.Abs(deal.Quantity)
                                        .GetQuantityWithMultiplier(serviceParams.CurrencyPair)                                          
                                });
                            }
                        });

                default:
                    throw new ArgumentOutOfRangeException(nameof(CurrencyPair.MarketType));
            }
        }

        return new SubscriptionSpec<IMexcSocketClient, Action<AggTradeCandle>>(
            call);
    }

    /// <summary>
    /// Building this spec always throws; IsFallbackAggTradeImplemented reports false so that the
    /// fallback path is marked unavailable.
    /// </summary>
    protected override RetryCallSpec<IMexcRestClient, RetryCallResult<AggTradeCandle[]>> BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams serviceParams) =>
        throw new NotSupportedException();

    /// <summary>
    /// Returns false for every market type, including spot and futures.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams) => false;    
}
