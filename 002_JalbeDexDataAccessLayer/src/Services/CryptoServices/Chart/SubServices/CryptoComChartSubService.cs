/*
 * Adapts the Crypto.com REST and socket clients to the shared chart sub-service. It maps the app's
 * interval keys to the library's KlineInterval values and caps history requests at 300 candles. It
 * builds two specs: a retryable REST call that fetches a window of historical klines, and a socket
 * subscription that streams live candle updates. Both convert exchange candles into app types with
 * UTC-labelled open times, the requested interval's time span, and volume adjusted by the currency
 * pair's multiplier. Each spec captures serviceParams and the resolved interval when it is built,
 * and receives the client only when it runs.
 */
using CryptoCom.Net.Clients;
using CryptoCom.Net.Enums;
using KlineInterval = CryptoCom.Net.Enums.KlineInterval;
using CryptoCom.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class CryptoComChartSubService : ExchangeChartSubServiceBase<ICryptoComRestClient, ICryptoComSocketClient>
{
    /// <summary>
    /// The keys of this map are also the list of supported intervals. Lookups for an interval that
    /// is not in the map fall back to OneMinute.
    /// </summary>
    private static readonly Dictionary<string, KlineInterval> CryptoIntervalMap = new()
    {
        { SupportedKlineIntervals.Min1, KlineInterval.OneMinute },
        { SupportedKlineIntervals.Min5, KlineInterval.FiveMinutes },
        { SupportedKlineIntervals.Min15, KlineInterval.FifteenMinutes },
        { SupportedKlineIntervals.Min30, KlineInterval.ThirtyMinutes },
        { SupportedKlineIntervals.Hour1, KlineInterval.OneHour },
        { SupportedKlineIntervals.Hour2, KlineInterval.TwoHours },
        { SupportedKlineIntervals.Hour4, KlineInterval.FourHours },
        { SupportedKlineIntervals.Hour12, KlineInterval.TwelveHours },
        { SupportedKlineIntervals.Hour24, KlineInterval.OneDay },
        { SupportedKlineIntervals.Week1, KlineInterval.SevenDays },
        { SupportedKlineIntervals.Week2, KlineInterval.FourteenDays },
        { SupportedKlineIntervals.Month1, KlineInterval.OneMonth } 
    };
    
    public CryptoComChartSubService(
        IExchangeGateway<ICryptoComRestClient, ICryptoComSocketClient> gateway,
        ILogger<IExchangeChartSubService> logger)
        : base(gateway, logger)
    {
    }

    /// <summary>
    /// The same cap is used for every request; serviceParams is not consulted.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => 300;

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        // Every mapped key is reported, whatever the currency pair.
        return CryptoIntervalMap.Keys.ToList();
    }

    protected override RetryCallSpec<ICryptoComRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // An unmapped interval silently becomes OneMinute, while the window and candle span below
        // still use serviceParams.IntervalTimeSpan, so the two can disagree.
        var interval = CryptoIntervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        // The window is sized to fit exactly klinesLimit candles; for example, 300 candles of 5
        // minutes give 1500 minutes, so the start is 25 hours before utcEndTime.
        var timeSpan = klinesLimit * serviceParams.IntervalTimeSpan;
        var utcStartTime = utcEndTime - timeSpan;

        return new RetryCallSpec<ICryptoComRestClient, RetryCallResult<List<Kline>>>(
            Call: async (client, ct) =>
            {
                var response = await client.ExchangeApi.ExchangeData
                    .GetKlinesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        interval,
                        utcStartTime.UtcDateTime,
                        utcEndTime.UtcDateTime,
                        klinesLimit,
                        ct)
                    .ConfigureAwait(false);

                // The error text may be null; an empty list is still returned so the caller always
                // gets a non-null payload.
                if (!response.Success)
                {
                    var error = response.Error?.ToString();
                    return RetryCallResult<List<Kline>>.Fail(error, new List<Kline>());
                }

                var data = response.Data;
                // A successful response without data counts as success with zero candles, so it is
                // not retried.
                if (data == null)
                    return RetryCallResult<List<Kline>>.Success(new List<Kline>());

                // SpecifyKind only relabels OpenTime as UTC and does not shift its value.
                var klines = data.Select(k => new Kline(
                            k.OpenPrice,
                            k.HighPrice,
                            k.LowPrice,
                            k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                    .ToList();

                return RetryCallResult<List<Kline>>.Success(klines);
            },
            IsSuccess: b => b.IsSuccess,
            FailureReason: b => b.Error);
    }

    protected override SubscriptionSpec<ICryptoComSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        var interval = CryptoIntervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<ICryptoComSocketClient, Action<VolumedOHLC>>(
            Call: async (client, onUpdate) =>
            {
                return await client.ExchangeApi.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    interval,
                    (data) =>
                    {
                        // A single socket message may carry several candles; each one is forwarded
                        // separately, in the order received.
                        foreach (var k in data.Data)
                        {
                            // The library's decimal values are cast to double, which may lose
                            // precision.
                            var volumedOHLC = new VolumedOHLC(
                                (double)k.OpenPrice,
                                (double)k.HighPrice,
                                (double)k.LowPrice,
                                (double)k.ClosePrice,
                                DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                serviceParams.IntervalTimeSpan,
                                (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                            onUpdate(volumedOHLC);
                        }
                    });
            });
    }
}
