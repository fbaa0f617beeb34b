/*
 * Adapts the BingX REST and socket clients to the chart sub-service base. It fetches historical
 * candles for a time window and streams live candle updates to a callback. A string interval code
 * is first turned into BingX's interval enum through the shared read-only map. Spot and perpetual
 * futures pairs are routed to separate client APIs by the pair's market type. Every volume on both
 * paths is scaled with ExchangeUtils.GetQuantityWithMultiplier.
 */
using BingX.Net.Enums;
using KlineInterval = BingX.Net.Enums.KlineInterval;
using BingX.Net.Interfaces.Clients;
using BingX.Net.Objects.Models;

using CryptoExchange.Net.Objects.Sockets;

using Microsoft.Extensions.Logging;

using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class BingXChartSubService(
    IExchangeGateway<IBingXRestClient, IBingXSocketClient> gateway,
    ILogger<IExchangeChartSubService> logger)
    : ExchangeChartSubServiceBase<IBingXRestClient, IBingXSocketClient>(gateway, logger)
{
    /// <summary>
    /// Keys are matched case-sensitively by the default comparer, so "1m" is one minute and "1M" is
    /// one month. The same keys also form the list of supported intervals.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervalMap = new()
    {
        { "1m", KlineInterval.OneMinute },
        { "3m", KlineInterval.ThreeMinutes },
        { "5m", KlineInterval.FiveMinutes },
        { "15m", KlineInterval.FifteenMinutes },
        { "30m", KlineInterval.ThirtyMinutes },
        { "1h", KlineInterval.OneHour },
        { "2h", KlineInterval.TwoHours },
        { "4h", KlineInterval.FourHours },
        { "6h", KlineInterval.SixHours },
        { "8h", KlineInterval.EightHours },
        { "12h", KlineInterval.TwelveHours },
        { "1d", KlineInterval.OneDay },
        { "3d", KlineInterval.ThreeDays },
        { "1w", KlineInterval.OneWeek },
        { "1M", KlineInterval.OneMonth }
    };

    /// <summary>
    /// The cap is a fixed 500 candles per request, whatever the pair, market type or interval.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        return 500;
    }

    /// <summary>
    /// Builds a new list from the map's keys on each call, so a caller that changes the list does
    /// not touch the map.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        return _intervalMap.Keys.ToList();
    }

    protected override RetryCallSpec<IBingXRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // An interval code missing from the map quietly becomes one minute. The window below is
        // still sized from serviceParams.IntervalTimeSpan, not from the mapped enum.
        var interval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        // The window covers exactly klinesLimit intervals back from the end time. For example, a
        // limit of 500 at one hour gives a delta of 500 hours, so the start is 20 days 20 hours
        // before utcEndTime.
        var timeDelta = klinesLimit * serviceParams.IntervalTimeSpan;
        var utcStartTime = utcEndTime - timeDelta;

        // The spec pairs the call delegate with a success test and an error selector. The interval
        // and both window ends are captured once here, so every retry asks for the same range.
        return new RetryCallSpec<IBingXRestClient, RetryCallResult<List<Kline>>>(
            async (restClient, ct) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        var spotResult =
                            await restClient.SpotApi.ExchangeData.GetKlinesAsync(serviceParams.CurrencyPair.Symbol,
                                    interval,
                                    utcStartTime.UtcDateTime,
                                    utcEndTime.UtcDateTime,
                                    ct: ct)
                                .ConfigureAwait(false);

                        // A failed call yields a failure whose message is the error's text, or
                        // null when no error object is present, together with an empty list.
                        if (!spotResult.Success)
                            return RetryCallResult<List<Kline>>.Fail(spotResult.Error?.ToString(), []);

                        // A successful call that returns no data counts as success with zero
                        // candles, not as a failure.
                        if (spotResult.Data is null)
                            return RetryCallResult<List<Kline>>.Success([]);

                        // OpenTime is only re-tagged as UTC kind, not converted, so it must
                        // already hold a UTC value. Both base volume and quote volume go through
                        // the pair's multiplier.
                        var candles1 = spotResult.Data.Select(x => new Kline(
                                x.OpenPrice,
                                x.HighPrice,
                                x.LowPrice,
                                x.ClosePrice,
                                DateTime.SpecifyKind(x.OpenTime, DateTimeKind.Utc),
                                serviceParams.IntervalTimeSpan,
                                volume: ExchangeUtils.GetQuantityWithMultiplier(x.Volume, serviceParams.CurrencyPair),
                                quoteVolume: ExchangeUtils.GetQuantityWithMultiplier(x.QuoteVolume,
                                    serviceParams.CurrencyPair)))
                            .ToList();

                        return RetryCallResult<List<Kline>>.Success(candles1 ?? []);
                    case MarketType.Futures:
                        var futuresResult =
                            await restClient.PerpetualFuturesApi.ExchangeData.GetKlinesAsync(
                                    serviceParams.CurrencyPair.Symbol,
                                    interval,
                                    utcStartTime.UtcDateTime,
                                    utcEndTime.UtcDateTime,
                                    ct: ct)
                                .ConfigureAwait(false);

                        if (!futuresResult.Success)
                            return RetryCallResult<List<Kline>>.Fail(futuresResult.Error?.ToString(), []);

                        if (futuresResult.Data is null)
                            return RetryCallResult<List<Kline>>.Success([]);

                        // Futures candles take their open time from Timestamp and pass no quote
                        // volume, unlike the spot path.
                        var candles2 = futuresResult.Data.Select(x => new Kline(
                                x.OpenPrice,
                                x.HighPrice,
                                x.LowPrice,
                                x.ClosePrice,
                                DateTime.SpecifyKind(x.Timestamp, DateTimeKind.Utc),
                                serviceParams.IntervalTimeSpan,
                                volume: ExchangeUtils.GetQuantityWithMultiplier(x.Volume, serviceParams.CurrencyPair)))
                            .ToList();

                        return RetryCallResult<List<Kline>>.Success(candles2 ?? []);
                    default:
                        // A market type other than Spot or Futures throws only when the delegate
                        // runs, not when the spec is built.
                        throw new ArgumentOutOfRangeException();
                }
            },
            r => r.IsSuccess,
            r => r.Error);
    }

    protected override SubscriptionSpec<IBingXSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        var interval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        // The subscription delegate receives a socket client and the consumer's callback, and
        // returns the client's pending subscribe call for the caller to await.
        return new SubscriptionSpec<IBingXSocketClient, Action<VolumedOHLC>>(
            (socketClient, onKlineUpdate) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        return socketClient.SpotApi.SubscribeToKlineUpdatesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            interval,
                            data =>
                            {
                                // Each spot message carries one candle. Its prices and scaled
                                // volume are cast to double for VolumedOHLC, and OpenTime is
                                // passed on without the UTC re-tagging done on the REST path.
                                var k     = data.Data.Kline;
                                var ohlcv = new VolumedOHLC(
                                    (double)k.OpenPrice,
                                    (double)k.HighPrice,
                                    (double)k.LowPrice,
                                    (double)k.ClosePrice,
                                    k.OpenTime,
                                    serviceParams.IntervalTimeSpan,
                                    (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume,
                                        serviceParams.CurrencyPair));

                                onKlineUpdate(ohlcv);
                            });
                    case MarketType.Futures:
                        return socketClient.PerpetualFuturesApi.SubscribeToKlineUpdatesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            interval,
                            data =>
                            {
                                // A futures message can hold several candles. Each one fires the
                                // callback on its own, in the order the message lists them.
                                foreach (var k in data.Data)
                                {
                                    var ohlcv = new VolumedOHLC(
                                        (double)k.OpenPrice,
                                        (double)k.HighPrice,
                                        (double)k.LowPrice,
                                        (double)k.ClosePrice,
                                        k.Timestamp,
                                        serviceParams.IntervalTimeSpan,
                                        (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume,
                                            serviceParams.CurrencyPair));

                                    onKlineUpdate(ohlcv);
                                }
                            });

                    default:
                        // As on the REST path, an unsupported market type throws when the delegate
                        // runs, before any subscription is attempted.
                        throw new ArgumentOutOfRangeException();
                }
            });
    }
}
