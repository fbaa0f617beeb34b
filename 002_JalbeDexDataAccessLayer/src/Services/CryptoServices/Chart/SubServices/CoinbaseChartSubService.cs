/*
 * Overrides the shared chart sub-service's hooks for Coinbase: the supported chart intervals, the
 * per-request candle cap, how to fetch historical candles over REST, and how to subscribe to live
 * candles over a socket. Historical fetches are wrapped in a retry spec whose outcome is read back
 * from a RetryCallResult. Live candles are converted and handed to a callback supplied when the
 * subscription spec is invoked. Both paths mark candle open times as UTC and scale volume by the
 * currency pair's multiplier.
 */
using Coinbase.Net.Enums;
using KlineInterval = Coinbase.Net.Enums.KlineInterval;
using Coinbase.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class CoinbaseChartSubService(IExchangeGateway<ICoinbaseRestClient, ICoinbaseSocketClient> gateway,
    ILogger<IExchangeChartSubService> logger)
    : ExchangeChartSubServiceBase<ICoinbaseRestClient, ICoinbaseSocketClient>(gateway, logger)
{
    /// <summary>
    /// Maps the app's interval strings to Coinbase values; its keys double as the
    /// supported-interval list, so one entry both enables and maps an interval.
    /// </summary>
    private static readonly Dictionary<string, KlineInterval> IntervalMap = new()
    {
        { ChartTimeIntervals.OneMinute, KlineInterval.OneMinute },
        { ChartTimeIntervals.FiveMinutes, KlineInterval.FiveMinutes },
        { ChartTimeIntervals.FifteenMinutes, KlineInterval.FifteenMinutes },
        { ChartTimeIntervals.ThirtyMinutes, KlineInterval.ThirtyMinutes },
        { ChartTimeIntervals.OneHour, KlineInterval.OneHour },
        { ChartTimeIntervals.TwoHours, KlineInterval.TwoHour },
        { ChartTimeIntervals.SixHours, KlineInterval.SixHour },
        { ChartTimeIntervals.OneDay, KlineInterval.OneDay },
    };

    /// <summary>
    /// Fixed cap of 300 candles per request, whatever the params.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => 300;

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair) => IntervalMap.Keys.ToList();

    protected override RetryCallSpec<ICoinbaseRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // The window ends at utcEndTime and reaches klinesLimit intervals back, e.g. 300 × 5
        // minutes puts the start 25 hours earlier.
        var timeSpan = klinesLimit * serviceParams.IntervalTimeSpan;
        var startTime = utcEndTime - timeSpan;
        // Interval strings missing from the map fall back to one-minute candles instead of
        // throwing.
        var interval = IntervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        // The lambda runs once per attempt with a client and token; the next two arguments let the
        // retry logic judge success and read the error.
        return new RetryCallSpec<ICoinbaseRestClient, RetryCallResult<List<Kline>>>(async (client, token) =>
        {
            var result = await client.AdvancedTradeApi.ExchangeData.GetKlinesAsync(
                    serviceParams.CurrencyPair.Symbol, interval,
                    startTime.UtcDateTime, utcEndTime.UtcDateTime, klinesLimit, token)
                .ConfigureAwait(false);

            // A failed call yields Fail with an empty list, and its error text is null when the
            // result carries no error object.
            if (!result.Success)
                return RetryCallResult<List<Kline>>.Fail(result.Error?.ToString(), new List<Kline>());

            var data = result.Data;
            // Missing data counts as success with no candles, so it is not retried.
            if (data is null) return RetryCallResult<List<Kline>>.Success([]);

            // Open times are only relabelled as UTC, not shifted.
            return RetryCallResult<List<Kline>>.Success(data.Select(x => new Kline(
                    x.OpenPrice,
                    x.HighPrice,
                    x.LowPrice,
                    x.ClosePrice,
                    DateTime.SpecifyKind(x.OpenTime, DateTimeKind.Utc),
                    serviceParams.IntervalTimeSpan,
                    x.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                    0m)
            ).ToList());
        }, r => r.IsSuccess, r => r.Error);
    }

    protected override SubscriptionSpec<ICoinbaseSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        return new SubscriptionSpec<ICoinbaseSocketClient, Action<VolumedOHLC>>(
            (client, onKline) => client.AdvancedTradeApi.SubscribeToKlineUpdatesAsync(
                serviceParams.CurrencyPair.Symbol,
                updates =>
                {
                    // The stream's candles are five minutes long whatever the chart's interval, so
                    // only a five-minute chart takes them.
                    if (serviceParams.IntervalTimeSpan != TimeSpan.FromMinutes(5)) return;

                    // Each candle in a batch is forwarded on its own, in received order, with
                    // decimal prices and volume cast to double.
                    foreach (var k in updates.Data)
                    {
                        var data = new VolumedOHLC(
                            (double)k.OpenPrice,
                            (double)k.HighPrice,
                            (double)k.LowPrice,
                            (double)k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        );
                        // The chart interval's span, not the stream's, is stamped on each candle,
                        // and these are equal given the five-minute check above.
                        onKline(data);
                    }
                }));
    }
}
