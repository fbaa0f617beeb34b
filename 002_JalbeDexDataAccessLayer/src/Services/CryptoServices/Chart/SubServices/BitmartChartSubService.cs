/*
 * Adapts BitMart spot and USD futures market data to the shared chart sub-service base. It
 * supplies per-market kline caps and interval keys, builds a retryable REST call for historical
 * klines, and builds a websocket subscription for live candles. Both paths branch on the pair's
 * market type and look up the string interval key in one of four static tables, falling back to
 * one minute when the key is absent. Candle open times are stamped as UTC, and volumes are scaled
 * through GetQuantityWithMultiplier for the pair.
 */
using BitMart.Net.Enums;
using KlineInterval = BitMart.Net.Enums.KlineInterval;
using BitMart.Net.Interfaces.Clients;
using BitMart.Net.Interfaces.Clients.FuturesApi;
using BitMart.Net.Interfaces.Clients.SpotApi;
using BitMart.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// Passes the gateway and logger straight to the base class and only overrides the
/// exchange-specific hooks, keeping no per-instance state of its own.
/// </summary>
public class BitmartChartSubService(
    IExchangeGateway<IBitMartRestClient, IBitMartSocketClient> gateway,
    ILogger<IExchangeChartSubService> logger
) : ExchangeChartSubServiceBase<IBitMartRestClient, IBitMartSocketClient>(gateway, logger)
{
    /// <summary>
    /// Spot pairs are capped at 200 klines per request, and every other market type at 500.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => serviceParams.CurrencyPair.MarketType is MarketType.Spot ? 200 : 500;

    /// <summary>
    /// Any pair that is not Futures, Spot included, reports the spot table's keys, which include
    /// "1M". Futures pairs get the futures keys, which do not.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair) =>
    currencyPair.MarketType != MarketType.Futures
        ? SpotKlineIntervals.Keys.ToList()
        : FuturesKlineIntervals.Keys.ToList();

    protected override RetryCallSpec<IBitMartRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // The request window is as wide as the cap times one interval. For example, a spot pair on
        // 5m gives 200 × 5 min = 1000 min, so the start is 16 h 40 min before utcEndTime.
        var timeSpan = klinesLimit * serviceParams.IntervalTimeSpan;
        var startTime = utcEndTime - timeSpan;

        // The delegate picks the REST API by market type at call time. Only the spot call forwards
        // klinesLimit; the futures call is bounded by startTime and utcEndTime alone. Success and
        // error text are read back from the RetryCallResult for the retry logic.
        return new RetryCallSpec<IBitMartRestClient, RetryCallResult<List<Kline>>>(
            async (api, ct) => serviceParams.CurrencyPair.MarketType switch
            {
                MarketType.Spot => await GetSpotKlinesAsync(
                    api.SpotApi,
                    serviceParams,
                    startTime,
                    utcEndTime,
                    klinesLimit,
                    ct),
                MarketType.Futures => await GetFuturesKlinesAsync(
                    api.UsdFuturesApi,
                    serviceParams,
                    startTime,
                    utcEndTime,
                    ct),
                _ => throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType))
            },
            r => r.IsSuccess,
            r => r.Error
        );
    }

    /// <summary>
    /// The handlers convert exchange decimals to double and push each candle to onData as soon as
    /// it is built. Intervals missing from the stream tables subscribe at one minute, while
    /// IntervalTimeSpan is still stamped on every candle.
    /// </summary>
    protected override SubscriptionSpec<IBitMartSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams) =>
        new(async (api, onData) => serviceParams.CurrencyPair.MarketType switch
        {
            MarketType.Spot => await api.SpotApi.SubscribeToKlineUpdatesAsync(
                serviceParams.CurrencyPair.Symbol,
                SpotStreamKlineIntervals.GetValueOrDefault(
                    serviceParams.Interval,
                    KlineStreamInterval.OneMinute),
                data =>
                {
                    // One spot update can carry several items, and each is forwarded on its own in
                    // arrival order.
                    foreach (var item in data.Data)
                    {
                        var k = item.Kline;
                        var agg = new VolumedOHLC(
                            (double)k.OpenPrice,
                            (double)k.HighPrice,
                            (double)k.LowPrice,
                            (double)k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        );
                        onData(agg);
                    }
                }),
            MarketType.Futures => await api.UsdFuturesApi.SubscribeToKlineUpdatesAsync(
                serviceParams.CurrencyPair.Symbol,
                FuturesStreamKlineIntervals.GetValueOrDefault(
                    serviceParams.Interval,
                    FuturesStreamKlineInterval.OneMinute),
                data =>
                {
                    // A futures update holds a list of klines rather than one candle, and a null
                    // list means nothing is forwarded.
                    var u = data.Data;
                    if (u.Klines is null)
                        return;

                    foreach (var item in u.Klines)
                    {
                        // Skip klines without a timestamp
                        if (item.Timestamp is null)
                            continue;

                        // The futures timestamp serves as the candle's open time, as OpenTime does
                        // on the spot path.
                        var agg = new VolumedOHLC(
                            (double)item.OpenPrice,
                            (double)item.HighPrice,
                            (double)item.LowPrice,
                            (double)item.ClosePrice,
                            DateTime.SpecifyKind(item.Timestamp.Value, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)item.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        );

                        onData(agg);
                    }
                }),
            _ => throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType))
        });

    /// <summary>
    /// Fetches spot klines over the given window with the cap applied. A failed call becomes Fail
    /// carrying the error text and an empty list, and a successful call with null Data becomes
    /// Success with an empty list.
    /// </summary>
    private static async Task<RetryCallResult<List<Kline>>> GetSpotKlinesAsync(
        IBitMartRestClientSpotApi spotApi,
        ChartServiceParams serviceParams,
        DateTimeOffset startTime,
        DateTimeOffset endTime,
        int klinesLimit,
        CancellationToken ct)
    {
        // Keys missing from SpotKlineIntervals silently request one-minute klines, so the returned
        // candles would not match IntervalTimeSpan.
        var spotInterval = SpotKlineIntervals.GetValueOrDefault(
            serviceParams.Interval,
            KlineInterval.OneMinute);

        var r = await spotApi.ExchangeData.GetKlinesAsync(
            serviceParams.CurrencyPair.Symbol,
            spotInterval,
            startTime.UtcDateTime,
            endTime.UtcDateTime,
            klinesLimit,
            ct).ConfigureAwait(false);

        if (!r.Success)
            return RetryCallResult<List<Kline>>.Fail(r.Error?.ToString(), []);

        if (r.Data == null)
            return RetryCallResult<List<Kline>>.Success([]);

        // Quote volume is scaled the same way as base volume when present and set to zero when
        // absent.
        var klines = r.Data.Select(k => new Kline(
            k.OpenPrice,
            k.HighPrice,
            k.LowPrice,
            k.ClosePrice,
            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
            serviceParams.IntervalTimeSpan,
            k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
            k.QuoteVolume.HasValue ? k.QuoteVolume!.Value.GetQuantityWithMultiplier(serviceParams.CurrencyPair) : decimal.Zero)
        ).ToList();

        return RetryCallResult<List<Kline>>.Success(klines);
    }

    /// <summary>
    /// Fetches USD futures klines by time range only, since no count limit is sent. The failure and
    /// null-Data handling match the spot fetch.
    /// </summary>
    private static async Task<RetryCallResult<List<Kline>>> GetFuturesKlinesAsync(
        IBitMartRestClientUsdFuturesApi futuresApi,
        ChartServiceParams serviceParams,
        DateTimeOffset startTime,
        DateTimeOffset endTime,
        CancellationToken ct)
    {
        // "1M" is not in FuturesKlineIntervals, so a futures pair asking for it falls back to
        // one-minute klines.
        var futuresInterval = FuturesKlineIntervals.GetValueOrDefault(
            serviceParams.Interval,
            FuturesKlineInterval.OneMinute);

        var r = await futuresApi.ExchangeData.GetKlinesAsync(
            serviceParams.CurrencyPair.Symbol,
            futuresInterval,
            startTime.UtcDateTime,
            endTime.UtcDateTime,
            ct).ConfigureAwait(false);

        if (!r.Success)
            return RetryCallResult<List<Kline>>.Fail(r.Error?.ToString(), []);

        if (r.Data == null)
            return RetryCallResult<List<Kline>>.Success([]);

        // Klines without a timestamp are dropped, so the list can be shorter than the response.
        // Quote volume is passed as null here, whereas the spot path uses zero.
        var klines = r.Data
            .Where(k => k.Timestamp.HasValue)
            .Select(k => new Kline(
                k.OpenPrice,
                k.HighPrice,
                k.LowPrice,
                k.ClosePrice,
                DateTime.SpecifyKind(k.Timestamp!.Value, DateTimeKind.Utc),
                serviceParams.IntervalTimeSpan,
                k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                null
            )).ToList();

        return RetryCallResult<List<Kline>>.Success(klines);
    }

    /// <summary>
    /// Maps chart interval keys to spot REST intervals. Its key set is also what
    /// GetSupportedIntervalsByApi reports for non-futures pairs.
    /// </summary>
    private static readonly Dictionary<string, KlineInterval> SpotKlineIntervals = new()
    {
        { "1m", KlineInterval.OneMinute },
        { "5m", KlineInterval.FiveMinutes },
        { "15m", KlineInterval.FifteenMinutes },
        { "30m", KlineInterval.ThirtyMinutes },
        { "1h", KlineInterval.OneHour },
        { "2h", KlineInterval.TwoHours },
        { "4h", KlineInterval.FourHours },
        { "1d", KlineInterval.OneDay },
        { "1w", KlineInterval.OneWeek },
        { "1M", KlineInterval.OneMonth }
    };

    /// <summary>
    /// Maps futures REST intervals and has no "1M" entry. Its keys are the ones reported for
    /// futures pairs.
    /// </summary>
    private static readonly Dictionary<string, FuturesKlineInterval> FuturesKlineIntervals = new()
    {
        { "1m", FuturesKlineInterval.OneMinute },
        { "5m", FuturesKlineInterval.FiveMinutes },
        { "15m", FuturesKlineInterval.FifteenMinutes },
        { "30m", FuturesKlineInterval.ThirtyMinutes },
        { "1h", FuturesKlineInterval.OneHour },
        { "2h", FuturesKlineInterval.TwoHours },
        { "4h", FuturesKlineInterval.FourHours },
        { "1d", FuturesKlineInterval.OneDay },
        { "1w", FuturesKlineInterval.OneWeek }
    };

    /// <summary>
    /// Maps spot stream intervals with the same keys as SpotKlineIntervals, so history and live
    /// updates resolve to the same resolution.
    /// </summary>
    private static readonly Dictionary<string, KlineStreamInterval> SpotStreamKlineIntervals = new()
    {
        { "1m", KlineStreamInterval.OneMinute },
        { "5m", KlineStreamInterval.FiveMinutes },
        { "15m", KlineStreamInterval.FifteenMinutes },
        { "30m", KlineStreamInterval.ThirtyMinutes },
        { "1h", KlineStreamInterval.OneHour },
        { "2h", KlineStreamInterval.TwoHours },
        { "4h", KlineStreamInterval.FourHours },
        { "1d", KlineStreamInterval.OneDay },
        { "1w", KlineStreamInterval.OneWeek },
        { "1M", KlineStreamInterval.OneMonth }
    };
    /// <summary>
    /// Maps futures stream intervals with the same keys as FuturesKlineIntervals, so a key added to
    /// one futures table needs a matching entry here.
    /// </summary>
    private static readonly Dictionary<string, FuturesStreamKlineInterval> FuturesStreamKlineIntervals = new()
    {
        { "1m", FuturesStreamKlineInterval.OneMinute },
        { "5m", FuturesStreamKlineInterval.FiveMinutes },
        { "15m", FuturesStreamKlineInterval.FifteenMinutes },
        { "30m", FuturesStreamKlineInterval.ThirtyMinutes },
        { "1h", FuturesStreamKlineInterval.OneHour },
        { "2h", FuturesStreamKlineInterval.TwoHours },
        { "4h", FuturesStreamKlineInterval.FourHours },
        { "1d", FuturesStreamKlineInterval.OneDay },
        { "1w", FuturesStreamKlineInterval.OneWeek }
    };
}
