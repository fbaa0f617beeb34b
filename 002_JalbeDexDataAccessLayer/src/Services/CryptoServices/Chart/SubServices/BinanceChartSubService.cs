/*
 * Supplies the Binance-specific pieces of a chart service: a table from chart interval names to
 * Binance kline intervals, a page limit of 1000 klines, a REST spec that fetches historical
 * klines, and socket specs that stream kline updates and aggregated trades. Each Build method only
 * returns a spec wrapping a delegate; nothing contacts Binance until that delegate is run with a
 * client and, for subscriptions, a push callback. Every path sends spot pairs to the spot API and
 * futures pairs to the USD futures API, and any other market type throws
 * ArgumentOutOfRangeException when the delegate runs. Volumes and trade quantities all pass
 * through ExchangeUtils.GetQuantityWithMultiplier with the pair, so history and live streams get
 * the same per-pair adjustment.
 */
#region

using Binance.Net.Clients;
using Binance.Net.Enums;
using KlineInterval = Binance.Net.Enums.KlineInterval;
using Binance.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using CallResult = CryptoExchange.Net.Objects.CallResult<CryptoExchange.Net.Objects.Sockets.UpdateSubscription>;

#endregion

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public sealed class BinanceChartSubService : ExchangeChartAggTradeSubServiceBase<IBinanceRestClient, IBinanceSocketClient>
{
    /// <summary>
    /// Keys are the chart's interval strings and values are Binance's enum. This one table drives
    /// the supported-interval list and both kline specs, so adding an entry here both advertises
    /// the interval and maps it.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervalMap = new()
    {
        { ChartTimeIntervals.OneMinute, KlineInterval.OneMinute },
        { ChartTimeIntervals.ThreeMinutes, KlineInterval.ThreeMinutes },
        { ChartTimeIntervals.FiveMinutes, KlineInterval.FiveMinutes },
        { ChartTimeIntervals.FifteenMinutes, KlineInterval.FifteenMinutes },
        { ChartTimeIntervals.ThirtyMinutes, KlineInterval.ThirtyMinutes },
        { ChartTimeIntervals.OneHour, KlineInterval.OneHour },
        { ChartTimeIntervals.TwoHours, KlineInterval.TwoHour },
        { ChartTimeIntervals.FourHours, KlineInterval.FourHour },
        { ChartTimeIntervals.SixHours, KlineInterval.SixHour },
        { ChartTimeIntervals.EightHours, KlineInterval.EightHour },
        { ChartTimeIntervals.TwelveHours, KlineInterval.TwelveHour },
        { ChartTimeIntervals.OneDay, KlineInterval.OneDay },
        { ChartTimeIntervals.OneWeek, KlineInterval.OneWeek },
        { ChartTimeIntervals.OneMonth, KlineInterval.OneMonth }
    };

    /// <summary>
    /// Hands every dependency to the base constructor unchanged; the only Binance-specific state is
    /// the interval map.
    /// </summary>
    public BinanceChartSubService(
        IExchangeGateway<IBinanceRestClient, IBinanceSocketClient> gateway,
        AggTradeClient aggTradeClient,
        ILogger<IExchangeChartSubService> logger)
        : base(gateway, aggTradeClient, logger)
    {
    }

    /// <summary>
    /// Fixed at 1000 for every pair and interval; serviceParams is not consulted.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        return 1000;
    }

    /// <summary>
    /// Built from the map's keys alone, so the currency pair has no effect on the result.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        return _intervalMap.Select(static x => x.Key).ToList();
    }

    #region KlinesRequestLogic

    protected override RetryCallSpec<IBinanceRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // An interval string absent from the map falls back to one minute instead of failing,
        // while the Kline records below still take their duration from
        // serviceParams.IntervalTimeSpan.
        var binanceInterval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new RetryCallSpec<IBinanceRestClient, RetryCallResult<List<Kline>>>(
            Call: async (client, ct) =>
            {
                // Only an end time and a limit bound the request; no start time is passed. The
                // switch runs inside the delegate, so an unsupported market type throws only when
                // the call is made, not when the spec is built.
                var res = serviceParams.CurrencyPair.MarketType switch
                {
                    MarketType.Spot => await client.SpotApi.ExchangeData.GetKlinesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        binanceInterval,
                        endTime: utcEndTime.UtcDateTime,
                        limit: klinesLimit,
                        ct: ct
                    ).ConfigureAwait(false),
                    MarketType.Futures => await client.UsdFuturesApi.ExchangeData.GetKlinesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        binanceInterval,
                        endTime: utcEndTime.UtcDateTime,
                        limit: klinesLimit,
                        ct: ct
                    ).ConfigureAwait(false),
                    _ => throw new ArgumentOutOfRangeException()
                };

                // A failed call becomes Fail with the error text and an empty list, and a
                // successful call with null Data yields an empty list too. OpenTime is re-tagged
                // as UTC without conversion, so its clock value is kept exactly as received. Both
                // base and quote volume get the multiplier.
                return !res.Success
                    ? RetryCallResult<List<Kline>>.Fail(res.Error?.ToString(), [])
                    : RetryCallResult<List<Kline>>.Success(
                        (res.Data?.Select(x => new Kline(
                            x.OpenPrice,
                            x.HighPrice,
                            x.LowPrice,
                            x.ClosePrice,
                            DateTime.SpecifyKind(x.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            ExchangeUtils.GetQuantityWithMultiplier(x.Volume, serviceParams.CurrencyPair),
                            ExchangeUtils.GetQuantityWithMultiplier(x.QuoteVolume, serviceParams.CurrencyPair)
                        ))
                        ?? []).ToList());
            },
            IsSuccess: static x => x.IsSuccess,
            FailureReason: static x => x.Error
        );
    }

    #endregion

    #region KlineSubscriptionLogic

    /// <summary>
    /// Uses the same market routing and the same one-minute fallback as the REST spec; the delegate
    /// returns the library's subscribe task, which resolves to the update subscription result.
    /// </summary>
    protected override SubscriptionSpec<IBinanceSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
        ChartServiceParams serviceParams)
    {
        var binanceInterval = _intervalMap.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<IBinanceSocketClient, Action<VolumedOHLC>>((client, onPush) =>
        {
            return serviceParams.CurrencyPair.MarketType switch
            {
                MarketType.Spot => client.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    binanceInterval,
                    data =>
                    {
                        // data.Data is the stream event and its Data is the kline itself. Prices
                        // and volume are cast to double for VolumedOHLC, and quote volume is not
                        // carried into the live candle.
                        var k = data.Data.Data;
                        var ohlc = new VolumedOHLC(
                            (double)k.OpenPrice,
                            (double)k.HighPrice,
                            (double)k.LowPrice,
                            (double)k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                        );
                        // No filtering or deduplication happens here, so repeated updates for the
                        // same OpenTime each reach onPush.
                        onPush(ohlc);
                    }),
                MarketType.Futures => client.UsdFuturesApi.ExchangeData.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    binanceInterval,
                    data =>
                    {
                        // Mirrors the spot handler line for line; a change to the mapping has to
                        // be made in both branches.
                        var k = data.Data.Data;
                        var ohlc = new VolumedOHLC(
                            (double)k.OpenPrice,
                            (double)k.HighPrice,
                            (double)k.LowPrice,
                            (double)k.ClosePrice,
                            DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                            serviceParams.IntervalTimeSpan,
                            (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                        );
                        onPush(ohlc);
                    }),
                _ => throw new ArgumentOutOfRangeException()
            };
        });
    }

    #endregion

    #region AggTradeSubscription

    /// <summary>
    /// Streams individual aggregated trades rather than candles, so the interval map plays no part
    /// here.
    /// </summary>
    protected override SubscriptionSpec<IBinanceSocketClient, Action<AggTradeCandle>>
        BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        return new SubscriptionSpec<IBinanceSocketClient, Action<AggTradeCandle>>((client, onPush) =>
        {
            return serviceParams.CurrencyPair.MarketType switch
            {
                MarketType.Spot => client.SpotApi.ExchangeData.SubscribeToAggregatedTradeUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    data =>
                    {
                        // Price is copied as received and only the quantity is adjusted; TradeTime
                        // is passed on without the UTC re-tagging that the kline paths apply.
                        var tick = data.Data;

                        var aggTradeCandle = new AggTradeCandle
                        {
                            TradeTime = tick.TradeTime,
                            Price = tick.Price,
                            Qty = ExchangeUtils.GetQuantityWithMultiplier(tick.Quantity, serviceParams.CurrencyPair)
                        };

                        onPush(aggTradeCandle);
                    }),
                MarketType.Futures => client.UsdFuturesApi.ExchangeData.SubscribeToAggregatedTradeUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    data =>
                    {
                        var tick = data.Data;

                        var aggTradeCandle = new AggTradeCandle
                        {
                            TradeTime = tick.TradeTime,
                            Price = tick.Price,
                            Qty = ExchangeUtils.GetQuantityWithMultiplier(tick.Quantity, serviceParams.CurrencyPair)
                        };

                        onPush(aggTradeCandle);
                    }),
                _ => throw new ArgumentOutOfRangeException()
            };
        });
    }

    /// <summary>
    /// Reports no REST fallback for aggregated trades for any pair. The fallback builder below
    /// throws NotSupportedException, so the two must be changed together.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams)
    {
        return false;
    }

    protected override RetryCallSpec<IBinanceRestClient, RetryCallResult<AggTradeCandle[]>>
        BuildFallbackAggTradeCandlesSpec(
            DateTimeOffset from, DateTimeOffset to, ChartServiceParams serviceParams)
    {
        throw new NotSupportedException();
    }

    #endregion
}
