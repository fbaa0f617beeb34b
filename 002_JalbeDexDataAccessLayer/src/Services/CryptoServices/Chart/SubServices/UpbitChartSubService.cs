/*
 * Adapts the Upbit REST and socket clients to the shared chart sub-service base. It maps chart
 * interval strings to Upbit KlineInterval values, reports a 200-kline request cap and no
 * historical kline support, and supplies two specs that the base class runs. The REST spec fetches
 * spot klines and turns them into Kline records with UTC start times. The socket spec subscribes
 * to spot kline updates and forwards each one as a VolumedOHLC. Both specs resolve the interval
 * once when built and throw for any market type other than spot.
 */
using Upbit.Net.Interfaces.Clients;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using Microsoft.Extensions.Logging;
using Upbit.Net.Enums;
using KlineInterval = Upbit.Net.Enums.KlineInterval;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class UpbitChartSubService(
    IExchangeGateway<IUpbitRestClient, IUpbitSocketClient> gateway,
    ILogger<IExchangeChartSubService> logger)
    : ExchangeChartSubServiceBase<IUpbitRestClient, IUpbitSocketClient>(gateway, logger)
{
    /// <summary>
    /// Message passed to the exception thrown when a non-spot pair is requested.
    /// </summary>
    private static class KlineErrors
    {
        public const string FetchingNotSupportedForMarketType = "Upbit candles cover spot markets only";
    }

    /// <summary>
    /// Keys are the chart's interval strings, and this key set is also what
    /// GetSupportedIntervalsByApi reports, so one entry both exposes and maps an interval.
    /// </summary>
    readonly Dictionary<string, KlineInterval> _intervals = new()
    {
        { ChartConstants.Interval1s, KlineInterval.OneSecond },
        { ChartConstants.Interval1m, KlineInterval.OneMinute },
        { ChartConstants.Interval3m, KlineInterval.ThreeMinutes },
        { ChartConstants.Interval5m, KlineInterval.FiveMinutes },
        { ChartConstants.Interval15m, KlineInterval.FifteenMinutes },
        { ChartConstants.Interval30m, KlineInterval.ThirtyMinutes },
        { ChartConstants.Interval60m, KlineInterval.OneHour },
        { ChartConstants.Interval4h, KlineInterval.FourHours },
        { ChartConstants.Interval1d, KlineInterval.OneDay },
        { ChartConstants.Interval1w, KlineInterval.OneWeek },
        { ChartConstants.Interval1M, KlineInterval.OneMonth }
    };

    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        // Fixed cap on klines per request, whatever the parameters.
        return 200;
    }

    protected override bool GetIsHistoricalKlinesSupported(ChartServiceParams serviceParams)
    {
        // Historical kline fetching is reported as unsupported for every request.
        return false;
    }

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        return _intervals.Select(k => k.Key).ToList();
    }

    protected override RetryCallSpec<IUpbitRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // An interval missing from _intervals falls back to KlineInterval.OneMinute instead of
        // failing.
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        return new RetryCallSpec<IUpbitRestClient, RetryCallResult<List<Kline>>>(
            Call: async (client, ct) =>
            {
                var marketType = serviceParams.CurrencyPair.MarketType;

                WebCallResult<Upbit.Net.Objects.Models.UpbitKline[]> callResult;
                switch (marketType)
                {
                    case MarketType.Spot:
                        // Only symbol, interval and limit are sent to the spot endpoint.
                        callResult = await client.SpotApi.ExchangeData.GetKlinesAsync(
                            symbol: serviceParams.CurrencyPair.Symbol,
                            interval: interval,
                            limit: klinesLimit,
                            ct: ct).ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(KlineErrors.FetchingNotSupportedForMarketType);
                }

                // A failed call becomes a failed result carrying an empty list, and the spec's
                // IsSuccess delegate below reads that result's IsSuccess.
                if (!callResult.Success)
                    return RetryCallResult<List<Kline>>.Fail(callResult.Error?.ToString(), new List<Kline>());

                // Each Upbit kline gets its OpenTime marked UTC and the span of the requested
                // interval, and its base and quote volumes go through GetQuantityWithMultiplier
                // for the pair. A null Data yields an empty list.
                var klines = callResult.Data?
                    .Select(k => new Kline(
                        open: k.OpenPrice,
                        high: k.HighPrice,
                        low: k.LowPrice,
                        close: k.ClosePrice,
                        start: DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                        span: serviceParams.IntervalTimeSpan,
                        volume: k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                        quoteVolume: k.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                    .ToList();

                return RetryCallResult<List<Kline>>.Success(klines ?? new List<Kline>());
            },
            IsSuccess: r => r.IsSuccess,
            FailureReason: r => r.Error);
    }

    protected override SubscriptionSpec<IUpbitSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        // The interval is resolved once when the spec is built, with the same one-minute fallback
        // as the REST spec.
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        return new SubscriptionSpec<IUpbitSocketClient, Action<VolumedOHLC>>(
            Call: (socket, onUpdate) =>
            {
                var marketType = serviceParams.CurrencyPair.MarketType;

                Task<CallResult<UpdateSubscription>> subscription;
                switch (marketType)
                {
                    case MarketType.Spot:
                        subscription = socket.SpotApi.SubscribeToKlineUpdatesAsync(
                            symbol: serviceParams.CurrencyPair.Symbol,
                            interval: interval,
                            onMessage: (data) =>
                            {
                                var update = data.Data;
                                // Each socket update becomes one VolumedOHLC with its prices cast
                                // to double, and its span comes from the requested interval rather
                                // than from the message; volume goes through the same multiplier
                                // helper as the REST path.
                                var candle = new VolumedOHLC(
                                    open: (double)update.OpenPrice,
                                    high: (double)update.HighPrice,
                                    low: (double)update.LowPrice,
                                    close: (double)update.ClosePrice,
                                    start: update.OpenTime,
                                    span: serviceParams.IntervalTimeSpan,
                                    volume: (double)update.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                                );
                                onUpdate(candle);
                            }
                        );
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(KlineErrors.FetchingNotSupportedForMarketType);
                }
                // The pending subscribe task is handed back unawaited, so the caller receives the
                // CallResult<UpdateSubscription> when the socket call completes.
                return subscription;
            });
    }
}
