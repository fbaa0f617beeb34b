/*
 * Supplies Gate.io chart data for spot and perpetual futures pairs to the shared aggregated-trade
 * chart base class by building delegate specs rather than calling the exchange itself. One
 * timeframe table sets both the intervals offered and the interval used by the REST kline fetch
 * and the live kline stream. REST results and socket updates become Kline, VolumedOHLC or
 * AggTradeCandle values, with volumes and quantities scaled by
 * ExchangeUtils.GetQuantityWithMultiplier for the pair. The pair's market type picks the spot or
 * perpetual futures API, and any other market type throws. The fallback trade-candle path is
 * reported as not implemented.
 */
using CryptoExchange.Net.Sockets;
using GateIo.Net.Enums;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// Adds only Gate.io specifics; the gateway, trade client and logger go straight to the base
/// constructor, which runs the specs built here.
/// </summary>
public class GateChartSubService(
    IExchangeGateway<GateIo.Net.Interfaces.Clients.IGateIoRestClient, GateIo.Net.Interfaces.Clients.IGateIoSocketClient> gateway,
    AggTradeClient aggTradeClient,
    ILogger<IExchangeChartSubService> logger) : ExchangeChartAggTradeSubServiceBase<GateIo.Net.Interfaces.Clients.IGateIoRestClient, GateIo.Net.Interfaces.Clients.IGateIoSocketClient>(gateway, aggTradeClient, logger)
{
    /// <summary>
    /// Timeframe strings accepted from ChartServiceParams.Interval, mapped to the library's
    /// interval enum; both spec builders and the supported-interval list read this one table, so
    /// adding an entry here enables it everywhere.
    /// </summary>
    private readonly Dictionary<string, KlineInterval>
        _timeFrameToKlineInterval = new()
        {
            { "10s", KlineInterval.TenSeconds },
            { "1m", KlineInterval.OneMinute },
            { "5m", KlineInterval.FiveMinutes },
            { "15m", KlineInterval.FifteenMinutes },
            { "30m", KlineInterval.ThirtyMinutes },
            { "1h", KlineInterval.OneHour },
            { "4h", KlineInterval.FourHours },
            { "1d", KlineInterval.OneDay }
        };

    /// <summary>
    /// The same cap of 1000 for every pair and interval; spot sends it as the request limit,
    /// futures uses it to size the time window.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        return 1000;
    }

    /// <summary>
    /// Ignores the pair and returns a new list of the table's keys on each call, so spot and
    /// futures advertise the same intervals.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        return [.. _timeFrameToKlineInterval.Select(kvp => kvp.Key)];
    }

    protected override RetryCallSpec<GateIo.Net.Interfaces.Clients.IGateIoRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // An interval missing from the table falls back to one minute, but the resulting candles
        // still take their span from serviceParams.IntervalTimeSpan, e.g. "2h" requests one-minute
        // klines labelled with the two-hour span.
        var interval = _timeFrameToKlineInterval.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
        // The second and third delegates receive each call result: one reads IsSuccess, the other
        // returns its Error text.
        return new RetryCallSpec<GateIo.Net.Interfaces.Clients.IGateIoRestClient, RetryCallResult<List<Kline>>>
        (
            async (client, ct) =>
            {
                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                        // Spot klines are requested by end time plus a count, so the exchange
                        // returns at most klinesLimit candles ending at utcEndTime.
                        var spotKlines = await client.SpotApi.ExchangeData
                                .GetKlinesAsync
                                (
                                    serviceParams.CurrencyPair.Symbol,
                                    interval,
                                    endTime: utcEndTime.UtcDateTime,
                                    limit: klinesLimit,
                                    ct: ct
                                )
                                .ConfigureAwait(false)
                            ;
                        if (!spotKlines.Success)
                        {
                            // A failed call yields a failure carrying the error text, which is
                            // null when Error is null, and an empty list instead of null data.
                            return RetryCallResult<List<Kline>>.Fail(spotKlines.Error?.ToString(), []);
                        }

                        // Null Data becomes an empty list rather than null; open times are marked
                        // UTC without shifting their value.
                        var spotKlineResult = spotKlines.Data?.Select
                            (k => new Kline
                                (
                                    k.OpenPrice,
                                    k.HighPrice,
                                    k.LowPrice,
                                    k.ClosePrice,
                                    DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    ExchangeUtils.GetQuantityWithMultiplier(k.BaseVolume, serviceParams.CurrencyPair),
                                    ExchangeUtils.GetQuantityWithMultiplier(k.QuoteVolume, serviceParams.CurrencyPair)
                                )
                            ).ToList()
                            ?? new();
                        // A successful call with no candles still counts as success with an empty
                        // list.
                        return RetryCallResult<List<Kline>>.Success(spotKlineResult);
                    case MarketType.Futures:
                        // For futures, the pair's quote asset goes in as the first argument of the
                        // perpetual call, ahead of the symbol.
                        var perpSymbol = serviceParams.CurrencyPair.QuoteAsset;
                        // Futures klines are requested by a time window rather than a count: with
                        // utcEndTime 12:00, klinesLimit 1000 and a one-minute span, startTime is
                        // 12:00 minus 1000 minutes.
                        var perpKlines = await client.PerpetualFuturesApi.ExchangeData
                                .GetKlinesAsync
                                (
                                    perpSymbol,
                                    serviceParams.CurrencyPair.Symbol,
                                    interval,
                                    startTime: (utcEndTime - klinesLimit * serviceParams.IntervalTimeSpan).UtcDateTime,
                                    endTime: utcEndTime.UtcDateTime,
                                    ct: ct
                                )
                                .ConfigureAwait(false)
                            ;
                        if (!perpKlines.Success)
                        {
                            return RetryCallResult<List<Kline>>.Fail(perpKlines.Error?.ToString(), []);
                        }

                        // The same mapping as spot, except that futures volume comes from Volume,
                        // and a null QuoteVolume counts as 0 before the multiplier.
                        var perpKlineResult = perpKlines.Data?.Select
                            (k => new Kline
                                (
                                    k.OpenPrice,
                                    k.HighPrice,
                                    k.LowPrice,
                                    k.ClosePrice,
                                    DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair),
                                    ExchangeUtils.GetQuantityWithMultiplier(k.QuoteVolume ?? 0, serviceParams.CurrencyPair)
                                )
                            ).ToList()
                            ?? new();
                        return RetryCallResult<List<Kline>>.Success(perpKlineResult);
                    default:
                        // Reached for any market type other than Spot or Futures; the exception is
                        // thrown inside the call delegate, not while the spec is built.
                        throw new ArgumentOutOfRangeException();
                }
            },
            r => r.IsSuccess,
            r => r.Error
        );
    }

    protected override SubscriptionSpec<GateIo.Net.Interfaces.Clients.IGateIoSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // Uses the same one-minute fallback as the REST spec, so history and live updates agree on
        // the interval for unknown timeframes.
        var interval = _timeFrameToKlineInterval.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<GateIo.Net.Interfaces.Clients.IGateIoSocketClient, Action<VolumedOHLC>>
        (
            (socket, onDataReceived) =>
            {
                // The subscription call is picked when the delegate runs, not when the spec is
                // built; other market types throw at that point.
                return serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => socket.SpotApi.SubscribeToKlineUpdatesAsync
                    (
                        serviceParams.CurrencyPair.Symbol,
                        interval,
                        x =>
                        {
                            // Prices and the scaled base volume are cast from decimal to double;
                            // quote volume does not appear in live updates.
                            var volumedOhlc = new VolumedOHLC(
                                (double)x.Data.OpenPrice,
                                (double)x.Data.HighPrice,
                                (double)x.Data.LowPrice,
                                (double)x.Data.ClosePrice,
                                x.Data.OpenTime,
                                serviceParams.IntervalTimeSpan,
                                (double)ExchangeUtils.GetQuantityWithMultiplier(x.Data.BaseVolume, serviceParams.CurrencyPair)
                            );
                            onDataReceived(volumedOhlc);
                        }
                    ),
                    MarketType.Futures => socket.PerpetualFuturesApi.SubscribeToKlineUpdatesAsync
                    (
                        serviceParams.CurrencyPair.QuoteAsset,
                        serviceParams.CurrencyPair.Symbol,
                        interval,
                        x =>
                        {
                            // A futures update can hold several klines, and each is forwarded as
                            // its own VolumedOHLC in the order received.
                            foreach (var x1 in x.Data)
                            {
                                var volumedOhlc = new VolumedOHLC(
                                    (double)x1.OpenPrice,
                                    (double)x1.HighPrice,
                                    (double)x1.LowPrice,
                                    (double)x1.ClosePrice,
                                    x1.OpenTime,
                                    serviceParams.IntervalTimeSpan,
                                    (double)ExchangeUtils.GetQuantityWithMultiplier((decimal)x1.Volume, serviceParams.CurrencyPair)
                                );
                                onDataReceived(volumedOhlc);
                            }
                        }
                    ),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
        );
    }

    // Используется подход с агрегацией (AggTrade) из ExchangeChartAggTradeSubServiceBase
    protected override SubscriptionSpec<GateIo.Net.Interfaces.Clients.IGateIoSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // The flag lives in this spec's closure, so it is set once per built spec and shared by
        // every subscription that spec's delegate creates.
        var isFirstSkip = false;

        return new SubscriptionSpec<GateIo.Net.Interfaces.Clients.IGateIoSocketClient, Action<AggTradeCandle>>
        (
            (socket, onDataReceived) =>
            {
                return serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => socket.SpotApi.SubscribeToTradeUpdatesAsync
                    (
                        serviceParams.CurrencyPair.Symbol, x =>
                        {
                            // The first update delivered is dropped and only flips the flag; every
                            // later update is turned into a candle.
                            if (!isFirstSkip)
                            {
                                isFirstSkip = true;
                                return;
                            }

                            // Each trade becomes one AggTradeCandle with a UTC trade time;
                            // Math.Abs keeps only the size of the scaled quantity, e.g. -5 becomes
                            // 5.
                            var tradeCandle = new AggTradeCandle
                            {
                                TradeTime = DateTime.SpecifyKind(x.Data.CreateTime, DateTimeKind.Utc),
                                Price = x.Data.Price,
                                Qty = Math.Abs(ExchangeUtils.GetQuantityWithMultiplier(x.Data.Quantity, serviceParams.CurrencyPair))
                            };

                            onDataReceived(tradeCandle);
                        }
                    ),
                    MarketType.Futures => socket.PerpetualFuturesApi.SubscribeToTradeUpdatesAsync
                    (
                        serviceParams.CurrencyPair.QuoteAsset,
                        serviceParams.CurrencyPair.Symbol, x =>
                        {
                            // Same first-update skip as spot; when skipped, the whole first batch
                            // is dropped, not just its first trade.
                            if (!isFirstSkip)
                            {
                                isFirstSkip = true;
                                return;
                            }

                            // Each trade in a futures batch is forwarded as its own candle, in
                            // batch order.
                            foreach (var x1 in x.Data)
                            {
                                var tradeCandle = new AggTradeCandle
                                {
                                    TradeTime = DateTime.SpecifyKind(x1.CreateTime, DateTimeKind.Utc),
                                    Price = x1.Price,
                                    Qty = Math.Abs(ExchangeUtils.GetQuantityWithMultiplier((decimal)x1.Quantity, serviceParams.CurrencyPair))
                                };
                                onDataReceived(tradeCandle);
                            }
                        }
                    ),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
        );
    }

    /// <summary>
    /// Building this spec always throws, for every pair.
    /// </summary>
    protected override RetryCallSpec<GateIo.Net.Interfaces.Clients.IGateIoRestClient, RetryCallResult<AggTradeCandle[]>>BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams serviceParams) =>
        throw new NotSupportedException();

    /// <summary>
    /// Returns false for every pair, matching the throwing builder above.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams) =>
        false;
}
