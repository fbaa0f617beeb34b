/*
 * Adapts the BloFin futures REST and socket clients to the chart sub-service base: it maps the
 * app's interval strings to BloFin kline intervals and builds two specs from ChartServiceParams,
 * one for a retryable historical candle request and one for a live candle subscription. Each spec
 * holds a delegate that receives its client when invoked, so the checks inside the delegates run
 * then, not at build time. Pairs that are not futures fail on both paths. Volumes on both paths
 * pass through GetQuantityWithMultiplier with the pair.
 */
using BloFin.Net.Enums;
using KlineInterval = BloFin.Net.Enums.KlineInterval;
using BloFin.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class BlofinChartSubService:
    ExchangeChartSubServiceBase<IBloFinRestClient, IBloFinSocketClient>
{
    public BlofinChartSubService(
        IExchangeGateway<IBloFinRestClient, IBloFinSocketClient> gateway,
        ILogger<IExchangeChartSubService> logger) : base(gateway, logger)
    {
    }

    private static class Error
    {
        public const string NotSupportedMarketType = "BloFin charts cover futures markets only";
    }

    /// <summary>
    /// Its keys double as the supported interval list, so an interval absent here is never
    /// advertised to callers. One key is taken from a different type than the rest.
    /// </summary>
    private static readonly Dictionary<string, KlineInterval> IntervalMap = new () {
        { ChartTimeIntervals.OneMinute, KlineInterval.OneMinute },
        { ChartTimeIntervals.ThreeMinutes, KlineInterval.ThreeMinutes },
        { ChartTimeIntervals.FiveMinutes, KlineInterval.FiveMinutes },
        { ChartTimeIntervals.FifteenMinutes, KlineInterval.FifteenMinutes },
        { ChartTimeIntervals.ThirtyMinutes, KlineInterval.ThirtyMinutes },
        { ChartTimeIntervals.OneHour, KlineInterval.OneHour },
        { ChartTimeIntervals.TwoHours, KlineInterval.TwoHours },
        { ChartTimeIntervals.FourHours, KlineInterval.FourHours },
        { ChartTimeIntervals.SixHours, KlineInterval.SixHours },
        { ChartTimeIntervals.EightHours, KlineInterval.EightHours },
        { ChartTimeIntervals.TwelveHours, KlineInterval.TwelveHours },
        { ChartTimeIntervals.OneDay, KlineInterval.OneDay },
        { JalbeDex.ApplicationCore.Primitives.Models.KlineInterval.ThreeDay, KlineInterval.ThreeDays },
        { ChartTimeIntervals.OneWeek, KlineInterval.OneWeek },
        { ChartTimeIntervals.OneMonth, KlineInterval.OneMonth }
    };
    /// <summary>
    /// Fixed cap for every pair and interval; the params are ignored.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => 500;
    /// <summary>
    /// Builds a new list on each call, so callers may modify it without touching the map.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair) =>
        IntervalMap.Keys.ToList();

    protected override RetryCallSpec<IBloFinRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // An interval missing from the map falls back to one minute instead of throwing.
        var intervalEnum = IntervalMap.GetValueOrDefault(
            serviceParams.Interval, KlineInterval.OneMinute);
        // The window reaches back exactly limit intervals from the end time, e.g. 500
        // fifteen-minute candles give a start 125 hours before utcEndTime.
        var utcStartTime = utcEndTime - (klinesLimit * serviceParams.IntervalTimeSpan);

        return new RetryCallSpec<IBloFinRestClient, RetryCallResult<List<Kline>>>(
            async (rest, ct) => {

                // Returning Fail here rather than throwing lets the retry predicate below treat it
                // as an ordinary failed attempt.
                if (serviceParams.CurrencyPair.MarketType != MarketType.Futures)
                {
                    return RetryCallResult<List<Kline>>.Fail(
                        Error.NotSupportedMarketType, []);
                }

                var webResult = 
                    await rest.FuturesApi.ExchangeData.GetKlinesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        intervalEnum,
                        utcStartTime.UtcDateTime,
                        utcEndTime.UtcDateTime,
                        klinesLimit,
                        ct).ConfigureAwait(false);
                if (!webResult.Success)
                {
                    // The API error is flattened to a string, and an empty list goes with it as
                    // the payload.
                    return RetryCallResult<List<Kline>>.Fail(webResult.Error?.ToString(), []);
                }

                var list = webResult.Data;
                // Missing data counts as a successful call with no candles, not as a failure.
                if(list == null)
                    return RetryCallResult<List<Kline>>.Success([]);
                
                // OpenTime is only relabelled as UTC, not converted, and each candle's duration
                // comes from the params rather than the response.
                var klines = list.Select(k => 
                    new Kline(
                        k.OpenPrice, k.HighPrice, k.LowPrice, k.ClosePrice,
                        DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                        serviceParams.IntervalTimeSpan,
                        k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                        k.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                    )).ToList();
                return RetryCallResult<List<Kline>>.Success(klines);
            },
            r => r.IsSuccess,
            r => r.Error
        );
    }

    protected override SubscriptionSpec<IBloFinSocketClient, Action<VolumedOHLC>> 
        BuildKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        var intervalEnum = IntervalMap.GetValueOrDefault(
            serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<IBloFinSocketClient, Action<VolumedOHLC>>(
            (socketClient, onData) =>
            {
                if (serviceParams.CurrencyPair.MarketType != MarketType.Futures)
                {
                    // Thrown when the subscription delegate runs, not when this spec is built.
                    throw new ArgumentOutOfRangeException(
                        nameof(serviceParams.CurrencyPair.MarketType), Error.NotSupportedMarketType);
                }

                return socketClient.FuturesApi.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol, intervalEnum, data =>
                    {
                        var k = data.Data;
                        // Prices are cast to double, and only base volume is kept; the update's
                        // quote volume is not carried over.
                        var vOhlc = new VolumedOHLC(
                            (double)k.OpenPrice,
                            (double)k.HighPrice,
                            (double)k.LowPrice,
                            (double)k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));
                        // Each socket update is forwarded on the same callback.
                        onData(vOhlc);
                    });
            });
    }
    
}
