/*
 * Adapts Bybit's REST and socket clients to the chart sub-service base. Each override returns a
 * spec holding a delegate that is run later against a client supplied to it. The interval table
 * drives both the supported-interval list and the Bybit interval chosen for history and live
 * klines. Futures pairs use Bybit's linear category or linear socket API, and spot pairs use the
 * spot ones. Live trades arrive through a trade subscription, while the fallback trade-candle path
 * is declared unavailable.
 */
using Bybit.Net.Enums;
using KlineInterval = Bybit.Net.Enums.KlineInterval;
using Bybit.Net.Interfaces.Clients;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

public class BybitChartSubService : ExchangeChartAggTradeSubServiceBase<IBybitRestClient, IBybitSocketClient>
{
    /// <summary>
    /// Keys are the application's interval strings and values are Bybit intervals. The same keys
    /// are reported as the supported intervals, so adding an entry here makes it both listed and
    /// requestable.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervals = new Dictionary<string, KlineInterval>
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
        { ChartTimeIntervals.TwelveHours, KlineInterval.TwelveHours },
        { ChartTimeIntervals.OneDay, KlineInterval.OneDay },
        { ChartTimeIntervals.OneWeek, KlineInterval.OneWeek },
        { ChartTimeIntervals.OneMonth, KlineInterval.OneMonth }
    };

    public BybitChartSubService(IExchangeGateway<IBybitRestClient, IBybitSocketClient> gateway, AggTradeClient aggTradeClient, ILogger<IExchangeChartSubService> logger) : base(gateway, aggTradeClient, logger)
    {
    }

    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
    {
        // Fixed cap on klines per request; serviceParams is not consulted.
        return 1000;
    }

    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
    {
        // Lists the interval keys only, so every pair gets the same set whatever its symbol or
        // market type.
        return _intervals.Select(b => b.Key).ToList();
    }

    protected override RetryCallSpec<IBybitRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // An interval string missing from the table is sent as OneMinute, while the kline span
        // below still comes from serviceParams.IntervalTimeSpan.
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        // Evaluated when the spec is built, so a market type other than Futures or Spot throws
        // here rather than inside the delegate.
        var category = serviceParams.CurrencyPair.MarketType switch
        {
            MarketType.Futures => Category.Linear,
            MarketType.Spot => Category.Spot,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        // The delegate captures interval, category, utcEndTime and klinesLimit. IsSuccess and
        // FailureReason let the spec's consumer read the outcome from the returned
        // RetryCallResult.
        return new RetryCallSpec<IBybitRestClient, RetryCallResult<List<Kline>>>(
            async (client, ct) =>
            {
                var restApiResult = await client.V5Api.ExchangeData.GetKlinesAsync(
                    category,
                    serviceParams.CurrencyPair.Symbol,
                    interval,
                    DateTime.MinValue,
                    utcEndTime.UtcDateTime,
                    klinesLimit,
                    ct
                ).ConfigureAwait(false);

                // A failed call yields Fail carrying the error text, which is null when Error is
                // null, plus an empty list rather than null.
                if (!restApiResult.Success)
                    return RetryCallResult<List<Kline>>.Fail(restApiResult.Error?.ToString(), new List<Kline>());

                var rawKlines = restApiResult.Data;

                // Missing data counts as success with no klines, not as a failure.
                if (rawKlines == null)
                    return RetryCallResult<List<Kline>>.Success(new List<Kline>());

                // Prices and start time are copied as returned. Both volumes go through
                // GetQuantityWithMultiplier with the pair, and every kline gets the span from
                // serviceParams. A null List makes klines null, which the return replaces with an
                // empty list.
                var klines = rawKlines.List?.Select(b => new Kline(
                    open: b.OpenPrice,
                    high: b.HighPrice,
                    low: b.LowPrice,
                    close: b.ClosePrice,
                    start: b.StartTime,
                    span: serviceParams.IntervalTimeSpan,
                    volume: b.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair),
                    quoteVolume: b.QuoteVolume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                )).ToList();
                
                return RetryCallResult<List<Kline>>.Success(klines ?? new List<Kline>());
            },
            IsSuccess: b => b.IsSuccess,
            FailureReason: b => b.Error);
    }
    
    protected override SubscriptionSpec<IBybitSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        var interval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new SubscriptionSpec<IBybitSocketClient, Action<VolumedOHLC>>(
            (socket, onData) => serviceParams.CurrencyPair.MarketType switch
            {
                MarketType.Spot => socket.V5SpotApi.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    interval,
                    data =>
                    {
                        // Only the first kline in each socket message is forwarded; any others in
                        // the same message are ignored.
                        var update = data.Data.First();
                        
                        // Decimal prices and volume are cast to double. Unlike the REST path, no
                        // quote volume is carried.
                        var klineItem = new VolumedOHLC(
                            open: (double)update.OpenPrice,
                            high: (double)update.HighPrice,
                            low: (double)update.LowPrice,
                            close: (double)update.ClosePrice,
                            start: update.StartTime,
                            span: serviceParams.IntervalTimeSpan,
                            volume: (double)update.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        );
                        
                        onData(klineItem);
                    }),
                MarketType.Futures => socket.V5LinearApi.SubscribeToKlineUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    interval,
                    data =>
                    {
                        var update = data.Data.First();
                        
                        var klineItem = new VolumedOHLC(
                            open: (double)update.OpenPrice,
                            high: (double)update.HighPrice,
                            low: (double)update.LowPrice,
                            close: (double)update.ClosePrice,
                            start: update.StartTime,
                            span: serviceParams.IntervalTimeSpan,
                            volume: (double)update.Volume.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                        );
                        
                        onData(klineItem);
                    }),
                _ => throw new ArgumentOutOfRangeException()
            }
        );
    }

    protected override RetryCallSpec<IBybitRestClient, RetryCallResult<AggTradeCandle[]>> BuildFallbackAggTradeCandlesSpec(
        DateTimeOffset from, DateTimeOffset to, ChartServiceParams p)
    {
        // Matches IsFallbackAggTradeImplemented returning false for every pair.
        throw new NotSupportedException();
    }

    protected override SubscriptionSpec<IBybitSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // Captured once per call of this method and shared by both branches' handlers. It starts
        // false, so the first message received is skipped in full. Only later messages are
        // forwarded, for example trades in messages two and three but none from message one.
        var isFirst = false;
        
        return new SubscriptionSpec<IBybitSocketClient, Action<AggTradeCandle>>(
            (socket, onData) => serviceParams.CurrencyPair.MarketType switch
            {
                MarketType.Spot => socket.V5SpotApi.SubscribeToTradeUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    data =>
                    {
                        if (!isFirst)
                        {
                            isFirst = true;
                            return;
                        }
                        
                        // Each trade in a message becomes its own AggTradeCandle, in the order the
                        // message lists them. Quantity is passed through GetQuantityWithMultiplier
                        // and price is kept as given.
                        foreach (var trade in data.Data)
                        {
                            onData(new AggTradeCandle
                            {
                                TradeTime = trade.Timestamp,
                                Price = trade.Price,
                                Qty = trade.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            });
                        }
                    }),
                MarketType.Futures => socket.V5LinearApi.SubscribeToTradeUpdatesAsync(
                    serviceParams.CurrencyPair.Symbol,
                    data =>
                    {
                        // Same first-message skip as the spot branch. Only one branch runs per
                        // subscription, so the flag flips once.
                        if (!isFirst)
                        {
                            isFirst = true;
                            return;
                        }
                        
                        foreach (var trade in data.Data)
                        {
                            onData(new AggTradeCandle
                            {
                                TradeTime = trade.Timestamp,
                                Price = trade.Price,
                                Qty = trade.Quantity.GetQuantityWithMultiplier(serviceParams.CurrencyPair)
                            });
                        }
                    }),
                _ => throw new ArgumentOutOfRangeException()
            }
        );
    }

    /// <summary>
    /// Reported false regardless of serviceParams, consistent with the fallback spec builder
    /// throwing NotSupportedException.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams)
    {
        return false;
    }
}
