/*
 * Connects the chart sub-service base to HyperLiquid's REST and socket clients for both spot and
 * futures markets. It builds a retryable REST call that fetches a window of historical klines, and
 * socket subscriptions for live kline updates and for individual trades. Each spec wraps a
 * delegate that the base class runs later with a client from the gateway, so the closures capture
 * serviceParams and the resolved interval when the spec is built. Spot or futures is chosen by
 * market type when a delegate runs, and any other market type throws there. Volumes and trade
 * quantities are scaled through ExchangeUtils.GetQuantityWithMultiplier before they leave this
 * class.
 */
using HyperLiquid.Net.Enums;
using KlineInterval = HyperLiquid.Net.Enums.KlineInterval;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class HyperLiquidChartSubService(
    IExchangeGateway<IHyperLiquidRestClient, IHyperLiquidSocketClient> gateway,
    AggTradeClient aggTradeClient,
    ILogger<IExchangeChartSubService> logger)
    : ExchangeChartAggTradeSubServiceBase<IHyperLiquidRestClient, IHyperLiquidSocketClient>(
        gateway,
        aggTradeClient,
        logger)
{
    /// <summary>
    /// Keys use the default case-sensitive string comparison, so "1m" resolves to one minute and
    /// "1M" to one month.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervals = new()
    {
        { "1m", KlineInterval.OneMinute },
        { "3m", KlineInterval.ThreeMinutes },
        { "5m", KlineInterval.FiveMinutes },
        { "15m", KlineInterval.FifteenMinutes },
        { "30m", KlineInterval.ThirtyMinutes },
        { "1h", KlineInterval.OneHour },
        { "2h", KlineInterval.TwoHours },
        { "4h", KlineInterval.FourHours },
        { "8h", KlineInterval.EightHours },
        { "12h", KlineInterval.TwelveHours },
        { "1d", KlineInterval.OneDay },
        { "3d", KlineInterval.ThreeDays },
        { "1w", KlineInterval.OneWeek },
        { "1M", KlineInterval.OneMonth }
    };

    /// <summary>
    /// Returns 1000 whatever the params hold.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        return 1000;
    }

    /// <summary>
    /// The advertised intervals are exactly this dictionary's keys, so any interval taken from this
    /// list also resolves in the lookups below.
    /// </summary>
    protected override List<string>? GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        return _intervals.Select(i => i.Key).ToList();
    }

    protected override RetryCallSpec<IHyperLiquidRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // An interval string missing from the map resolves to OneMinute instead of failing, while
        // IntervalTimeSpan below still comes from serviceParams.
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        // The window reaches back klinesLimit intervals from the end time; for example, 1000
        // one-hour klines span 1000 hours, so startTime is 41 days 16 hours before utcEndTime.
        var totalDuration = klinesLimit * serviceParams.IntervalTimeSpan;
        var startTime = utcEndTime - totalDuration;

        return new RetryCallSpec<IHyperLiquidRestClient, RetryCallResult<List<Kline>>>(
            async (client, ct) =>
            {
                // The switch is evaluated each time the delegate runs; an unsupported market type
                // throws ArgumentOutOfRangeException out of the delegate rather than producing a
                // Fail result.
                var response = serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => await client.SpotApi.ExchangeData
                        .GetKlinesAsync(serviceParams.CurrencyPair.Symbol, interval, 
                            startTime.UtcDateTime, 
                            utcEndTime.UtcDateTime, ct: ct)
                        .ConfigureAwait(false),

                    MarketType.Futures => await client.FuturesApi.ExchangeData
                        .GetKlinesAsync(serviceParams.CurrencyPair.Symbol, interval, 
                            startTime.UtcDateTime, 
                            utcEndTime.UtcDateTime, ct: ct)
                        .ConfigureAwait(false),

                    _ => throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType))
                };

                // A failed response becomes a Fail result carrying the error text and an empty
                // list, so the success predicate below reports false and callers never get a null
                // list.
                if (!response.Success)
                    return RetryCallResult<List<Kline>>.Fail(
                        response.Error?.ToString(),
                        new List<Kline>());

                // OpenTime is only relabelled as UTC with SpecifyKind, not converted. The candle
                // duration comes from the params rather than the response, and volume is scaled by
                // the pair's multiplier.
                var updates = response.Data?
                    .Select(k => new Kline(
                        k.OpenPrice,
                        k.HighPrice,
                        k.LowPrice,
                        k.ClosePrice,
                        DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                        serviceParams.IntervalTimeSpan,
                        ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                    ))
                    .ToList();

                // A successful response with no data still counts as success, with an empty list.
                return RetryCallResult<List<Kline>>.Success(updates ?? []);
            },
            res => res.IsSuccess,
            res => res.Error);
    }

    protected override SubscriptionSpec<IHyperLiquidSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        // Resolved once when the spec is built, with the same OneMinute fallback as the REST path.
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<IHyperLiquidSocketClient, Action<VolumedOHLC>>(
            (client, handler) =>
            {
                // The library's subscribe call is returned as is, so the delegate's result is that
                // call's result.
                return serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => client.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        interval,
                        x =>
                        {
                            // Prices and volume are cast from decimal to double for VolumedOHLC.
                            // OpenTime is passed as received, without the SpecifyKind step used in
                            // the REST path.
                            var k = x.Data;
                            var ohlc = new VolumedOHLC(
                                (double)k.OpenPrice,
                                (double)k.HighPrice,
                                (double)k.LowPrice,
                                (double)k.ClosePrice,
                                k.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume,
                                    serviceParams.CurrencyPair));

                            // The handler runs once for each kline update, inside the socket
                            // callback.
                            handler(ohlc);
                        }),

                    MarketType.Futures => client.FuturesApi.ExchangeData.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        interval,
                        x =>
                        {
                            // Same conversion as the spot branch, applied to futures kline
                            // updates.
                            var k = x.Data;
                            var ohlc = new VolumedOHLC(
                                (double)k.OpenPrice,
                                (double)k.HighPrice,
                                (double)k.LowPrice,
                                (double)k.ClosePrice,
                                k.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume,
                                    serviceParams.CurrencyPair));

                            // Runs once for each futures kline update, inside the socket callback.
                            handler(ohlc);
                        }),

                    _ => throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType))
                };
            });
    }

    /// <summary>
    /// Subscribes to individual trades, so no interval lookup is needed here.
    /// </summary>
    protected override SubscriptionSpec<IHyperLiquidSocketClient, Action<AggTradeCandle>>?
        BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        return new SubscriptionSpec<IHyperLiquidSocketClient, Action<AggTradeCandle>>(
            (client, handler) =>
            {
                return serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => client.SpotApi.ExchangeData.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        x =>
                        {
                            // One socket message can carry several trades, and each one is passed
                            // to the handler as a separate AggTradeCandle, in the order they
                            // appear in the message.
                            foreach (var trade in x.Data)
                            {
                                handler(new AggTradeCandle
                                {
                                    TradeTime = DateTime.SpecifyKind(trade.Timestamp, DateTimeKind.Utc),
                                    Price = trade.Price,
                                    Qty = ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity,
                                        serviceParams.CurrencyPair)
                                });
                            }
                        }),

                    MarketType.Futures => client.FuturesApi.ExchangeData.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        x =>
                        {
                            // Same per-trade loop as the spot branch, with quantities scaled by
                            // the pair's multiplier.
                            foreach (var trade in x.Data)
                            {
                                handler(new AggTradeCandle
                                {
                                    TradeTime = DateTime.SpecifyKind(trade.Timestamp, DateTimeKind.Utc),
                                    Price = trade.Price,
                                    Qty = ExchangeUtils.GetQuantityWithMultiplier(trade.Quantity,
                                        serviceParams.CurrencyPair)
                                });
                            }
                        }),

                    _ => throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType))
                };
            });
    }

    /// <summary>
    /// Returns false for every params value, consistent with BuildFallbackAggTradeCandlesSpec below
    /// throwing whenever it is called.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams)
    {
        return false;
    }

    protected override RetryCallSpec<IHyperLiquidRestClient, RetryCallResult<AggTradeCandle[]>>
        BuildFallbackAggTradeCandlesSpec(
            DateTimeOffset from,
            DateTimeOffset to,
            ChartServiceParams serviceParams)
    {
        // Throws for every input, so no fallback spec is ever produced.
        throw new NotSupportedException();
    }
}
