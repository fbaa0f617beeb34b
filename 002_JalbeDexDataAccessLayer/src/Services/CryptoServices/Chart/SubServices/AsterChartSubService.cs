/*
 * Adapts Aster's spot and futures APIs to the chart base class. It maps chart interval strings to
 * Aster kline intervals, builds a retryable REST call for historical klines, and builds socket
 * subscriptions for live klines and aggregated trades. Each builder returns a spec holding a
 * delegate that takes a client. The pair's market type is checked only when that delegate runs,
 * and it picks the spot or futures API. All volumes and trade quantities are scaled by
 * GetQuantityWithMultiplier with the currency pair, while the fallback agg-trade path reports
 * itself as not implemented.
 */
using Aster.Net.Clients.FuturesApi;
using Aster.Net.Clients.SpotApi;
using Aster.Net.Enums;
using KlineInterval = Aster.Net.Enums.KlineInterval;
using Aster.Net.Interfaces.Clients;
using Aster.Net.Objects;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using Kline = JalbeDex.ApplicationCore.Primitives.Models.Chart.Kline;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// The gateway, agg-trade client and logger go straight to the base class, so the only state this
/// class keeps is the interval map.
/// </summary>
public class
    AsterChartSubService(
        IExchangeGateway<IAsterRestClient, IAsterSocketClient> gateway,
        AggTradeClient aggTradeClient,
        ILogger<IExchangeChartSubService> logger)
    : ExchangeChartAggTradeSubServiceBase<IAsterRestClient, IAsterSocketClient>(gateway, aggTradeClient, logger)
{
    /// <summary>
    /// Keys are chart interval strings, and one of them comes from the ApplicationCore
    /// KlineInterval type instead of ChartTimeIntervals. The collection initializer calls Add, so
    /// two equal keys would throw when the service is constructed.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervalMap = new()
    {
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

    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        // This is a fixed cap on candles per request, and it is the same whatever the params hold.
        return 1000;
    }

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        // Only the keys are returned, so any interval missing from the map is never offered as
        // supported.
        return [.. _intervalMap.Select(x => x.Key)];
    }

    protected override RetryCallSpec<IAsterRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // An interval that is not in the map falls back to one minute without an error, but the
        // window and the candle duration below still come from serviceParams.IntervalTimeSpan.
        var interval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        // The window is the limit multiplied by the candle length. For example, a limit of 1000
        // with a 5-minute span gives 5000 minutes, so the start is 83 hours 20 minutes before
        // utcEndTime.
        var intervalTimeSpan = klinesLimit * serviceParams.IntervalTimeSpan;
        var utcStartTime = utcEndTime - intervalTimeSpan;

        // After the call, the second argument marks a result as succeeded and the third pulls its
        // error text.
        return new RetryCallSpec<IAsterRestClient, RetryCallResult<List<Kline>>>(
            async (client, ct) =>
            {
                var symbol = serviceParams.CurrencyPair.Symbol;
                WebCallResult<AsterKline[]> response;

                // Any market type other than spot or futures throws. The message is the enum name,
                // or the property name when the value has no defined name.
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        response = await client.SpotApi.ExchangeData
                            .GetKlinesAsync(symbol, interval, utcStartTime.UtcDateTime, utcEndTime.UtcDateTime,
                                klinesLimit, ct).ConfigureAwait(false);
                        break;
                    case MarketType.Futures:
                        response = await client.FuturesApi.ExchangeData
                            .GetKlinesAsync(symbol, interval, utcStartTime.UtcDateTime, utcEndTime.UtcDateTime,
                                klinesLimit, ct).ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(Enum.GetName(typeof(MarketType),
                            serviceParams.CurrencyPair.MarketType) ?? nameof(serviceParams.CurrencyPair.MarketType));
                }

                // A failed response becomes a Fail result holding the error text and an empty
                // list, so the IsSuccess predicate sees the failure.
                if (!response.Success)
                    return RetryCallResult<List<Kline>>.Fail(response.Error?.ToString(),
                        new List<Kline>());

                // Null data counts as a success with no candles rather than as an error.
                if (response.Data == null) return RetryCallResult<List<Kline>>.Success([]);

                // SpecifyKind only relabels OpenTime as UTC and does not shift the clock value.
                // Each candle's duration comes from the params, and both base and quote volume are
                // scaled for the pair.
                var klines = response.Data
                    .Select(aster => new Kline(
                        aster.OpenPrice,
                        aster.HighPrice,
                        aster.LowPrice,
                        aster.ClosePrice,
                        DateTime.SpecifyKind(aster.OpenTime, DateTimeKind.Utc),
                        serviceParams.IntervalTimeSpan,
                        aster.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                        aster.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                    ))
                    .ToList();

                return RetryCallResult<List<Kline>>.Success(klines);
            },
            r => r.IsSuccess,
            r => r.Error);
    }

    protected override SubscriptionSpec<IAsterSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        // Unknown intervals fall back to one minute here too, matching the REST path.
        var interval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        // This delegate returns the subscribe task for the chosen market, and the handler is
        // called once for each kline update.
        return new SubscriptionSpec<IAsterSocketClient, Action<VolumedOHLC>>(
            (client, handler) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        return client.SpotApi.SubscribeToKlineUpdatesAsync(serviceParams.CurrencyPair.Symbol,
                            interval, d =>
                            {
                                // The kline payload is nested one level deeper than the agg-trade
                                // payload. Prices are converted from decimal to double, and
                                // OpenTime is passed on as received, without the UTC relabelling
                                // used for REST candles.
                                var data = d.Data.Data;
                                // Only base volume is carried into the live candle, and the quote
                                // volume is not passed on.
                                var candle = new VolumedOHLC(
                                    (double)data.OpenPrice,
                                    (double)data.HighPrice,
                                    (double)data.LowPrice,
                                    (double)data.ClosePrice,
                                    data.OpenTime,
                                    serviceParams.IntervalTimeSpan,
                                    (double)data.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                                handler(candle);
                            }, CancellationToken.None);
                    case MarketType.Futures:
                        // The futures branch builds the same VolumedOHLC as spot, with identical
                        // conversions and scaling.
                        return client.FuturesApi.SubscribeToKlineUpdatesAsync(serviceParams.CurrencyPair.Symbol,
                            interval, d =>
                            {
                                var data = d.Data.Data;
                                var candle = new VolumedOHLC(
                                    (double)data.OpenPrice,
                                    (double)data.HighPrice,
                                    (double)data.LowPrice,
                                    (double)data.ClosePrice,
                                    data.OpenTime,
                                    serviceParams.IntervalTimeSpan,
                                    (double)data.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                                handler(candle);
                            }, CancellationToken.None);
                    default:
                        throw new ArgumentOutOfRangeException(Enum.GetName(typeof(MarketType),
                            serviceParams.CurrencyPair.MarketType) ?? nameof(serviceParams.CurrencyPair.MarketType));
                }
            });
    }

    /// <summary>
    /// No interval is sent to Aster here. Each trade is handed on as a single AggTradeCandle
    /// holding its time, price and scaled quantity.
    /// </summary>
    protected override SubscriptionSpec<IAsterSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        return new SubscriptionSpec<IAsterSocketClient, Action<AggTradeCandle>>(
            (client, handler) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        // Trade time is relabelled as UTC without conversion, price stays decimal,
                        // and quantity is scaled for the pair.
                        return client.SpotApi.SubscribeToAggregatedTradeUpdatesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            d =>
                            {
                                var data = d.Data;
                                handler(new AggTradeCandle
                                {
                                    TradeTime = DateTime.SpecifyKind(data.TradeTime, DateTimeKind.Utc),
                                    Price = data.Price,
                                    Qty = data.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                                });
                            }, CancellationToken.None);
                    case MarketType.Futures:
                        // The futures branch mirrors spot, differing only in which API it
                        // subscribes through.
                        return client.FuturesApi.SubscribeToAggregatedTradeUpdatesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            d =>
                            {
                                var data = d.Data;
                                handler(new AggTradeCandle
                                {
                                    TradeTime = DateTime.SpecifyKind(data.TradeTime, DateTimeKind.Utc),
                                    Price = data.Price,
                                    Qty = data.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                                });
                            }, CancellationToken.None);
                    default:
                        throw new ArgumentOutOfRangeException(Enum.GetName(typeof(MarketType),
                            serviceParams.CurrencyPair.MarketType) ?? nameof(serviceParams.CurrencyPair.MarketType));
                }
            });
    }

    protected override RetryCallSpec<IAsterRestClient, RetryCallResult<AggTradeCandle[]>>
        BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams p)
    {
        // Calling this always throws, which fits the false returned below for every params value.
        throw new NotSupportedException();
    }

    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams)
    {
        // This returns false for every params value, so it never reports the fallback as available
        // for Aster.
        return false;
    }
}
