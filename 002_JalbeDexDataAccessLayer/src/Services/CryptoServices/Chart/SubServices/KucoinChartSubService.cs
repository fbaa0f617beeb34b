/*
 * Supplies the KuCoin-specific parts of chart loading: which intervals each market supports, how
 * many klines one request may return, and specs for fetching historical candles over REST and
 * streaming live candles and trades over sockets. Spot and futures pairs go to separate API
 * sections and separate interval maps, so a chart interval string is translated through the map
 * for the pair's market type. The specs are only descriptions: their delegates run later, when a
 * caller supplies a REST client and cancellation token, or a socket client and a data callback.
 * Volumes and trade quantities are scaled with GetQuantityWithMultiplier before they reach the
 * caller. Fallback aggregated-trade candles are not provided for any pair.
 */
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class KucoinChartSubService : ExchangeChartAggTradeSubServiceBase<IKucoinRestClient, IKucoinSocketClient>
{
    /// <summary>
    /// Maps the shared chart interval strings to KuCoin spot kline intervals. Its keys are also the
    /// intervals reported as supported for spot pairs, and a string missing from it is requested as
    /// one-minute klines.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _spotKlinesIntervalsMap = new()
    {
        { Constants.ChartIntervals.OneMinute, KlineInterval.OneMinute },
        { Constants.ChartIntervals.ThreeMinutes, KlineInterval.ThreeMinutes },
        { Constants.ChartIntervals.FiveMinutes, KlineInterval.FiveMinutes },
        { Constants.ChartIntervals.FifteenMinutes, KlineInterval.FifteenMinutes },
        { Constants.ChartIntervals.ThirtyMinutes, KlineInterval.ThirtyMinutes },
        { Constants.ChartIntervals.OneHour, KlineInterval.OneHour },
        { Constants.ChartIntervals.TwoHours, KlineInterval.TwoHours },
        { Constants.ChartIntervals.FourHours, KlineInterval.FourHours },
        { Constants.ChartIntervals.SixHours, KlineInterval.SixHours },
        { Constants.ChartIntervals.EightHours, KlineInterval.EightHours },
        { Constants.ChartIntervals.TwelveHours, KlineInterval.TwelveHours },
        { Constants.ChartIntervals.OneDay, KlineInterval.OneDay },
        { Constants.ChartIntervals.OneWeek, KlineInterval.OneWeek }
    };

    /// <summary>
    /// Futures counterpart of the spot map, with no three-minute or six-hour entries. Those
    /// intervals are therefore not reported as supported for futures, and if one is requested
    /// anyway the lookups below send one-minute klines.
    /// </summary>
    private readonly Dictionary<string, FuturesKlineInterval> _futuresKlinesIntervalsMap = new()
    {
        { Constants.ChartIntervals.OneMinute, FuturesKlineInterval.OneMinute },
        { Constants.ChartIntervals.FiveMinutes, FuturesKlineInterval.FiveMinutes },
        { Constants.ChartIntervals.FifteenMinutes, FuturesKlineInterval.FifteenMinutes },
        { Constants.ChartIntervals.ThirtyMinutes, FuturesKlineInterval.ThirtyMinutes },
        { Constants.ChartIntervals.OneHour, FuturesKlineInterval.OneHour },
        { Constants.ChartIntervals.TwoHours, FuturesKlineInterval.TwoHours },
        { Constants.ChartIntervals.FourHours, FuturesKlineInterval.FourHours },
        { Constants.ChartIntervals.EightHours, FuturesKlineInterval.EightHours },
        { Constants.ChartIntervals.TwelveHours, FuturesKlineInterval.TwelveHours },
        { Constants.ChartIntervals.OneDay, FuturesKlineInterval.OneDay },
        { Constants.ChartIntervals.OneWeek, FuturesKlineInterval.OneWeek }
    };

    public KucoinChartSubService(IExchangeGateway<IKucoinRestClient, IKucoinSocketClient> gateway, AggTradeClient aggTradeClient, ILogger<IExchangeChartSubService> logger)
        : base(gateway, aggTradeClient, logger)
    {
    }

    #region Overrides

    /// <summary>
    /// Spot pairs allow 1000 klines per request; every other market type, futures included, gets
    /// 200.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
        => serviceParams.CurrencyPair.MarketType is MarketType.Spot ? 1000 : 200;

    /// <summary>
    /// Any market type other than Spot is answered from the futures map, so the two lists differ by
    /// the three-minute and six-hour entries.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
        => currencyPair.MarketType is MarketType.Spot
            ? _spotKlinesIntervalsMap.Select(i => i.Key).ToList()
            : _futuresKlinesIntervalsMap.Select(i => i.Key).ToList();

    protected override RetryCallSpec<IKucoinRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime,
        int klinesLimit,
        ChartServiceParams serviceParams)
    {
        // Steps back klinesLimit whole intervals from the end time. For example, an end of 12:00,
        // a limit of 200 and a five-minute interval give 1000 minutes, so the start is 19:20 on
        // the previous day.
        var utcFrom = utcEndTime - klinesLimit * serviceParams.IntervalTimeSpan;

        // The window is captured once, so every retry of this spec requests the same start and end
        // times.
        return new RetryCallSpec<IKucoinRestClient, RetryCallResult<List<Kline>>>(
            Call: async (client, ct) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        {
                            // The interval falls back to one minute when the chart interval has no
                            // spot mapping, and the times are passed as UTC DateTime values.
                            var klines = await client.SpotApi.ExchangeData.GetKlinesAsync(
                                serviceParams.CurrencyPair.Symbol,
                                _spotKlinesIntervalsMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute),
                                startTime: utcFrom.UtcDateTime,
                                endTime: utcEndTime.UtcDateTime,
                                ct: ct).ConfigureAwait(false);

                            // A failed call is turned into a failure result that carries the error
                            // text and an empty list, not an exception, so IsSuccess and
                            // FailureReason below can read it.
                            if (!klines.Success)
                                return RetryCallResult<List<Kline>>.Fail(klines.Error?.ToString(), []);

                            // Missing Data becomes a successful empty list. SpecifyKind only
                            // relabels OpenTime as UTC without shifting its clock value, and both
                            // base and quote volumes are scaled by the pair's multiplier.
                            return RetryCallResult<List<Kline>>.Success(
                                klines.Data?.Select(k => new Kline(
                                    k.OpenPrice,
                                    k.HighPrice,
                                    k.LowPrice,
                                    k.ClosePrice,
                                    DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                                    k.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                                .ToList() ?? []);
                        }
                    case MarketType.Futures:
                        {
                            // Same request and mapping as the spot branch, but it goes through
                            // FuturesApi and the futures interval map.
                            var klines = await client.FuturesApi.ExchangeData.GetKlinesAsync(
                                serviceParams.CurrencyPair.Symbol,
                                _futuresKlinesIntervalsMap.GetValueOrDefault(serviceParams.Interval, FuturesKlineInterval.OneMinute),
                                startTime: utcFrom.UtcDateTime,
                                endTime: utcEndTime.UtcDateTime,
                                ct: ct).ConfigureAwait(false);

                            if (!klines.Success)
                                return RetryCallResult<List<Kline>>.Fail(klines.Error?.ToString(), []);

                            return RetryCallResult<List<Kline>>.Success(
                                klines.Data?.Select(k => new Kline(
                                    k.OpenPrice,
                                    k.HighPrice,
                                    k.LowPrice,
                                    k.ClosePrice,
                                    DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                                    k.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)))
                                .ToList() ?? []);
                        }
                    default:
                        // A market type other than Spot or Futures throws only when the delegate
                        // runs, not when the spec is built.
                        throw new ArgumentOutOfRangeException();
                }
            },
            IsSuccess: r => r.IsSuccess,
            FailureReason: r => r.Error);
    }

    /// <summary>
    /// Builds the live candle stream; the delegate returns whatever subscription result the library
    /// call produces for the chosen market.
    /// </summary>
    protected override SubscriptionSpec<IKucoinSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        return new SubscriptionSpec<IKucoinSocketClient, Action<VolumedOHLC>>(async (c, onData) =>
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                    // Spot updates carry the candle under Data.Candles, while futures updates
                    // carry it directly in Data.
                    return await c.SpotApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        _spotKlinesIntervalsMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute),
                        data =>
                        {
                            var k = data.Data.Candles;
                            // Prices and volume are cast to double. Only base volume is included,
                            // and OpenTime is passed through as received, without the UTC
                            // relabelling used on the REST path.
                            var volumedOhlc = new VolumedOHLC(
                                (double)k.OpenPrice,
                                (double)k.HighPrice,
                                (double)k.LowPrice,
                                (double)k.ClosePrice,
                                k.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                            // Each socket message produces one VolumedOHLC and forwards it to the
                            // callback supplied when the subscription was made.
                            onData(volumedOhlc);
                        }).ConfigureAwait(false);
                case MarketType.Futures:
                    // Mirrors the spot subscription through FuturesApi and the futures interval
                    // map, so the same one-minute fallback applies.
                    return await c.FuturesApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        _futuresKlinesIntervalsMap.GetValueOrDefault(serviceParams.Interval, FuturesKlineInterval.OneMinute),
                        data =>
                        {
                            var k = data.Data;
                            var volumedOhlc = new VolumedOHLC(
                                (double)k.OpenPrice,
                                (double)k.HighPrice,
                                (double)k.LowPrice,
                                (double)k.ClosePrice,
                                k.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)k.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair));

                            onData(volumedOhlc);
                        }).ConfigureAwait(false);
                default:
                    // As with the REST spec, an unknown market type only throws once the
                    // subscription delegate runs.
                    throw new ArgumentOutOfRangeException();
            }
        });
    }

    /// <summary>
    /// Always throws. IsFallbackAggTradeImplemented returns false for every pair, which marks this
    /// builder as unavailable.
    /// </summary>
    protected override RetryCallSpec<IKucoinRestClient, RetryCallResult<AggTradeCandle[]>> BuildFallbackAggTradeCandlesSpec(
        DateTimeOffset from,
        DateTimeOffset to,
        ChartServiceParams p)
            => throw new NotSupportedException();

    protected override SubscriptionSpec<IKucoinSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // This flag is captured by the closures below and shared by every run of this spec's
        // delegate. Only the first trade message after the spec is built is dropped; a second
        // subscription made from the same spec drops nothing.
        var isFirstCallSkipped = false;

        // Unlike the kline spec, this delegate is not async and returns the library's subscription
        // task directly.
        return new SubscriptionSpec<IKucoinSocketClient, Action<AggTradeCandle>>((c, onData) =>
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                    return c.SpotApi.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        data =>
                        {
                            // It is necessary to skip the first incorrect match.
                            if (!isFirstCallSkipped)
                            {
                                // The flag is set before returning, so every later message for
                                // this spec passes through.
                                isFirstCallSkipped = true;
                                return;
                            }

                            var trade = data.Data;
                            // Each trade message becomes its own AggTradeCandle, with its
                            // timestamp relabelled as UTC and its quantity scaled by the pair's
                            // multiplier; no aggregation happens here.
                            onData(new AggTradeCandle
                            {
                                TradeTime = DateTime.SpecifyKind(trade.Timestamp, DateTimeKind.Utc),
                                Price = trade.Price,
                                Qty = trade.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            });
                        });
                case MarketType.Futures:
                    // Same handling as the spot branch, through FuturesApi, and it shares the same
                    // skip flag.
                    return c.FuturesApi.SubscribeToTradeUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        data =>
                        {
                            // It is necessary to skip the first incorrect match.
                            if (!isFirstCallSkipped)
                            {
                                isFirstCallSkipped = true;
                                return;
                            }

                            var trade = data.Data;
                            onData(new AggTradeCandle
                            {
                                TradeTime = DateTime.SpecifyKind(trade.Timestamp, DateTimeKind.Utc),
                                Price = trade.Price,
                                Qty = trade.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            });
                        });
                default:
                    throw new ArgumentOutOfRangeException();
            }
        });
    }

    /// <summary>
    /// Returns false for every pair, which matches the throwing fallback builder above.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams)
        => false;

    #endregion
}
