/*
 * Fetches historical candles for a currency pair from the Bitget spot or futures REST API and
 * streams live candles and individual trades over its sockets. Every builder returns a spec of
 * delegates rather than calling the exchange itself, and the base class runs them through the
 * gateway. Each spec branches on the pair's market type. Three lookup tables turn the app's
 * interval strings, such as "15m", into the library's enums for REST spot, REST futures and
 * streaming. Prices and timestamps are copied across, and volumes are scaled with the pair's
 * quantity multiplier.
 */
using Bitget.Net.Clients;
using Bitget.Net.Enums;
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using KlineIntervalV2 = Bitget.Net.Enums.V2.KlineInterval;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// Bitget-specific subclass of the aggregate-trade chart base; it only supplies call specs and
/// limits, and all gateway, trade-client and logging work stays in the base.
/// </summary>
public class BitgetChartSubService(IExchangeGateway<IBitgetRestClient, IBitgetSocketClient> gateway, AggTradeClient aggTradeClient, ILogger<IExchangeChartSubService> logger)
    : ExchangeChartAggTradeSubServiceBase<IBitgetRestClient, IBitgetSocketClient>(gateway, aggTradeClient, logger)
{
    /// <summary>
    /// Caps one history request at 1000 klines whatever the pair or interval.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => 1000;
    /// <summary>
    /// Offers exactly the keys of the streaming table. The spot and futures REST tables have the
    /// same eleven keys, so any interval listed here also resolves for history requests.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair) => streamKlineIntervals.Select(x => x.Key).ToList();

    /// <summary>
    /// Maps interval strings to the socket kline enum. Both spot and futures subscriptions use this
    /// one table, while REST calls use the separate spot and futures tables below.
    /// </summary>
    private readonly Dictionary<string, BitgetStreamKlineIntervalV2> streamKlineIntervals = new()
    {
        { "1m", BitgetStreamKlineIntervalV2.OneMinute },
        { "5m", BitgetStreamKlineIntervalV2.FiveMinutes },
        { "15m", BitgetStreamKlineIntervalV2.FifteenMinutes },
        { "30m", BitgetStreamKlineIntervalV2.ThirtyMinutes },
        { "1h", BitgetStreamKlineIntervalV2.OneHour },
        { "4h", BitgetStreamKlineIntervalV2.FourHours },
        { "6h", BitgetStreamKlineIntervalV2.SixHours },
        { "12h", BitgetStreamKlineIntervalV2.TwelveHours },
        { "1d", BitgetStreamKlineIntervalV2.OneDay },
        { "1w", BitgetStreamKlineIntervalV2.OneWeek },
        { "1M", BitgetStreamKlineIntervalV2.OneMonth }
    };

    /// <summary>
    /// Builds one history request ending at utcEndTime for at most klinesLimit candles. The
    /// delegate returns a failed result with an empty list instead of throwing on an API error. The
    /// last two arguments tell the spec how to judge success and how to read the error.
    /// </summary>
    protected override RetryCallSpec<IBitgetRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams) => new
    (
        async (client, ct) =>
        {
            var marketType = serviceParams.CurrencyPair.MarketType;
            switch (marketType)
            {
                case MarketType.Spot:
                {
                    // An interval missing from the table silently becomes one minute. For example,
                    // "2h" asks Bitget for 1-minute candles, yet each Kline below still gets the
                    // two-hour IntervalTimeSpan from the params.
                    var interval = spotKlineIntervals.GetValueOrDefault(serviceParams.Interval, KlineIntervalV2.OneMinute);
                    var result = await client.SpotApiV2.ExchangeData.GetKlinesAsync(serviceParams.CurrencyPair.Symbol, interval, endTime: utcEndTime.UtcDateTime, limit: klinesLimit, ct: ct).ConfigureAwait(false);
                    // Converts the library error to text; if Error is null the message passed on
                    // is null.
                    if (!result.Success)
                        return RetryCallResult<List<Kline>>.Fail(result.Error?.ToString(), []);
                    
                    // A successful call with no data yields an empty success rather than a
                    // failure. OpenTime is only marked as UTC, not shifted, so the exchange value
                    // must already be UTC.
                    return result.Data == null ? RetryCallResult<List<Kline>>.Success([]) : RetryCallResult<List<Kline>>.Success(result.Data.Select
                    (
                        spotKline => new Kline
                        (
                            spotKline.OpenPrice,
                            spotKline.HighPrice,
                            spotKline.LowPrice,
                            spotKline.ClosePrice,
                            DateTime.SpecifyKind(spotKline.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            spotKline.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                            spotKline.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        )
                    ).ToList());
                }
                case MarketType.Futures:
                {
                    // Futures calls also need the product type derived from the pair, and unknown
                    // intervals again fall back to one minute.
                    var result = await client.FuturesApiV2.ExchangeData.GetKlinesAsync(serviceParams.CurrencyPair.GetBitgetProductType(), serviceParams.CurrencyPair.Symbol, futuresKlineIntervals.GetValueOrDefault(serviceParams.Interval, BitgetFuturesKlineInterval.OneMinute), endTime: utcEndTime.UtcDateTime, limit: klinesLimit, ct: ct).ConfigureAwait(false);
                    if (!result.Success)
                        return RetryCallResult<List<Kline>>.Fail(result.Error?.ToString(), []);
                    
                    // Same mapping as the spot branch, including the multiplier applied to base
                    // and quote volume.
                    return result.Data == null ? RetryCallResult<List<Kline>>.Success([]) : RetryCallResult<List<Kline>>.Success(result.Data.Select
                    (
                        futuresKline => new Kline
                        (
                            futuresKline.OpenPrice,
                            futuresKline.HighPrice,
                            futuresKline.LowPrice,
                            futuresKline.ClosePrice,
                            DateTime.SpecifyKind(futuresKline.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            futuresKline.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                            futuresKline.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        )
                    ).ToList());
                }
                // Any market type other than spot or futures fails here, inside the delegate, so
                // the exception surfaces when the spec is run.
                default: throw new ArgumentOutOfRangeException(nameof(marketType));
            }
        },
        call => call.IsSuccess,
        call => call.Error
    );

    /// <summary>
    /// Builds a live kline subscription whose socket callback converts each update and pushes it to
    /// the handler the base supplies.
    /// </summary>
    protected override SubscriptionSpec<IBitgetSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams) => new((socketClient, handler) =>
    {
        var marketType = serviceParams.CurrencyPair.MarketType;
        switch (marketType)
        {
            case MarketType.Spot:
            {
                return socketClient.SpotApiV2.SubscribeToKlineUpdatesAsync
                (
                    serviceParams.CurrencyPair.Symbol,
                    streamKlineIntervals.GetValueOrDefault(serviceParams.Interval, BitgetStreamKlineIntervalV2.OneMinute),
                    dataEvent =>
                    {
                        // One socket message can carry several klines, and each is forwarded
                        // separately in the order received.
                        foreach (var kline in dataEvent.Data)
                        {
                            // VolumedOHLC takes doubles, so decimal prices and the scaled base
                            // volume are cast, and quote volume is not passed on. OpenTime is used
                            // as delivered, without the UTC marking applied in the REST path.
                            var volumedOhlc = new VolumedOHLC
                            (
                                (double)kline.OpenPrice,
                                (double)kline.HighPrice,
                                (double)kline.LowPrice,
                                (double)kline.ClosePrice,
                                kline.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)kline.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            );
                            handler(volumedOhlc);
                        }
                    }
                );
            }
            case MarketType.Futures:
            {
                // The futures socket subscription also takes the product type, but the interval
                // comes from the shared streaming table.
                return socketClient.FuturesApiV2.SubscribeToKlineUpdatesAsync
                (
                    serviceParams.CurrencyPair.GetBitgetProductType(),
                    serviceParams.CurrencyPair.Symbol,
                    streamKlineIntervals.GetValueOrDefault(serviceParams.Interval, BitgetStreamKlineIntervalV2.OneMinute),
                    dataEvent =>
                    {
                        foreach (var kline in dataEvent.Data)
                        {
                            var volumedOhlc = new VolumedOHLC
                            (
                                (double)kline.OpenPrice,
                                (double)kline.HighPrice,
                                (double)kline.LowPrice,
                                (double)kline.ClosePrice,
                                kline.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)kline.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            );
                            handler(volumedOhlc);
                        }
                    }
                );
            }
            default: throw new ArgumentOutOfRangeException(nameof(marketType));
        }
    });
    /// <summary>
    /// Throws whenever called. IsFallbackAggTradeImplemented below returns false for every pair.
    /// </summary>
    protected override RetryCallSpec<IBitgetRestClient, RetryCallResult<AggTradeCandle[]?>> BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams p) => throw new NotSupportedException();
    protected override SubscriptionSpec<IBitgetSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // Captured by both branch callbacks, so the flag is shared by every subscription started
        // from this spec, not reset per socket.
        var isFirst = false;
        return new SubscriptionSpec<IBitgetSocketClient, Action<AggTradeCandle>>((socketClient, handler) =>
        {
            var marketType = serviceParams.CurrencyPair.MarketType;
            switch (marketType)
            {
                case MarketType.Spot:
                {
                    return socketClient.SpotApiV2.SubscribeToTradeUpdatesAsync
                    (
                        serviceParams.CurrencyPair.Symbol,
                        dataEvent =>
                        {
                            // Drops the whole first trade message received and flips the flag, so
                            // only later messages reach the handler. For example, if messages A, B
                            // and C arrive, A's trades are discarded while B and C are forwarded.
                            if(!isFirst)
                            {
                                isFirst = true;
                                return;
                            }
                            
                            foreach (var t in dataEvent.Data)
                            {
                                // Each trade becomes one candle input holding its timestamp, price
                                // and quantity scaled by the pair's multiplier. Trade side and id
                                // are not carried over.
                                var aggTradeCandle = new AggTradeCandle
                                {
                                    TradeTime = t.Timestamp,
                                    Price = t.Price,
                                    Qty = t.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                                };
                                handler(aggTradeCandle);
                            }
                        }
                    );
                }
                case MarketType.Futures:
                {
                    return socketClient.FuturesApiV2.SubscribeToTradeUpdatesAsync
                    (
                        serviceParams.CurrencyPair.GetBitgetProductType(),
                        serviceParams.CurrencyPair.Symbol,
                        dataEvent =>
                        {
                            // Same first-message skip as the spot branch, using the same captured
                            // flag.
                            if(!isFirst)
                            {
                                isFirst = true;
                                return;
                            }
                            
                            foreach (var t in dataEvent.Data)
                            {
                                var aggTradeCandle = new AggTradeCandle
                                {
                                    TradeTime = t.Timestamp,
                                    Price = t.Price,
                                    Qty = t.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                                };
                                handler(aggTradeCandle);
                            }
                        }
                    );
                }
                default: throw new ArgumentOutOfRangeException(nameof(marketType));
            }
        });
    }

    /// <summary>
    /// Reports for every pair that no REST fallback for aggregate trades exists.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams) => false;

    /// <summary>
    /// Spot REST interval table; keys are case-sensitive, so "1M" means one month while "1m" means
    /// one minute.
    /// </summary>
    private readonly Dictionary<string, KlineIntervalV2> spotKlineIntervals = new()
    {
        { "1m", KlineIntervalV2.OneMinute },
        { "5m", KlineIntervalV2.FiveMinutes },
        { "15m", KlineIntervalV2.FifteenMinutes },
        { "30m", KlineIntervalV2.ThirtyMinutes },
        { "1h", KlineIntervalV2.OneHour },
        { "4h", KlineIntervalV2.FourHours },
        { "6h", KlineIntervalV2.SixHours },
        { "12h", KlineIntervalV2.TwelveHours },
        { "1d", KlineIntervalV2.OneDay },
        { "1w", KlineIntervalV2.OneWeek },
        { "1M", KlineIntervalV2.OneMonth }
    };
    
    /// <summary>
    /// Futures REST interval table with the same keys as the spot table, typed to the futures kline
    /// enum that the futures history call requires.
    /// </summary>
    private readonly Dictionary<string, BitgetFuturesKlineInterval> futuresKlineIntervals = new()
    {
        { "1m", BitgetFuturesKlineInterval.OneMinute },
        { "5m", BitgetFuturesKlineInterval.FiveMinutes },
        { "15m", BitgetFuturesKlineInterval.FifteenMinutes },
        { "30m", BitgetFuturesKlineInterval.ThirtyMinutes },
        { "1h", BitgetFuturesKlineInterval.OneHour },
        { "4h", BitgetFuturesKlineInterval.FourHours },
        { "6h", BitgetFuturesKlineInterval.SixHours },
        { "12h", BitgetFuturesKlineInterval.TwelveHours },
        { "1d", BitgetFuturesKlineInterval.OneDay },
        { "1w", BitgetFuturesKlineInterval.OneWeek },
        { "1M", BitgetFuturesKlineInterval.OneMonth }
    };
}
