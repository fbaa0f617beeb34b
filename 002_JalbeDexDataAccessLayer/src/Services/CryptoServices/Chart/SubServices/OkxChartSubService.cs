/*
 * Adapts OKX market data to the shared chart pipeline by building call and subscription specs that
 * the base class runs through the exchange gateway. One interval table feeds both the list of
 * supported intervals and the interval passed to OKX. The REST spec fetches historical klines
 * ending at a given time. The socket specs stream kline updates and individual trades, converting
 * each into the application's own candle or trade record. Quantities pass through the
 * currency-pair multiplier, and exchange times are marked as UTC. No fallback source for
 * aggregated trades exists here.
 */
using CryptoExchange.Net;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using OKX.Net.Clients;
using OKX.Net.Enums;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Market;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// Adds no state beyond the interval table, so each spec built below depends only on its
/// ChartServiceParams and, for trades, on its own captured flag.
/// </summary>
public class OkxChartSubService(
    IExchangeGateway<IOKXRestClient, IOKXSocketClient> gateway,
    AggTradeClient aggTradeClient,
    ILogger<IExchangeChartSubService> logger)
    : ExchangeChartAggTradeSubServiceBase<IOKXRestClient, IOKXSocketClient>(gateway, aggTradeClient, logger)
{
    /// <summary>
    /// Maps the 13 application interval keys to OKX enum values; a key missing here is neither
    /// advertised nor requested under its own value.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervals = new()
    {
        { JalbeDexConst.Interval.m1, KlineInterval.OneMinute },
        { JalbeDexConst.Interval.m3, KlineInterval.ThreeMinutes },
        { JalbeDexConst.Interval.m5, KlineInterval.FiveMinutes },
        { JalbeDexConst.Interval.m15, KlineInterval.FifteenMinutes },
        { JalbeDexConst.Interval.m30, KlineInterval.ThirtyMinutes },
        { JalbeDexConst.Interval.h1, KlineInterval.OneHour },
        { JalbeDexConst.Interval.h2, KlineInterval.TwoHours },
        { JalbeDexConst.Interval.h4, KlineInterval.FourHours },
        { JalbeDexConst.Interval.h6, KlineInterval.SixHours },
        { JalbeDexConst.Interval.h12, KlineInterval.TwelveHours },
        { JalbeDexConst.Interval.d1, KlineInterval.OneDay },
        { JalbeDexConst.Interval.w1, KlineInterval.OneWeek },
        { JalbeDexConst.Interval.M1, KlineInterval.OneMonth }
    };

    /// <summary>
    /// Fixed at 300 per request, whatever the pair or interval in the params.
    /// </summary>
    protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams) => 300;

    /// <summary>
    /// Builds a new list on each call, so callers can change it without touching the table.
    /// </summary>
    protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
        => _intervals.Keys.ToList();

    protected override RetryCallSpec<IOKXRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
        DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
    {
        // An interval key not found in the table silently becomes OneMinute rather than failing.
        var internalInterval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new(
            Call: async (client, ct) =>
            {
                CallResult<OKXKline[]> result;

                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                    case MarketType.Futures:
                        // Spot and Futures share one endpoint. Passing DateTime.MinValue as the
                        // start leaves the range open, so klinesLimit and the end time alone bound
                        // the batch.
                        result = await client.UnifiedApi.ExchangeData.GetKlinesAsync(
                            symbol: serviceParams.CurrencyPair.Symbol,
                            interval: internalInterval,
                            startTime: DateTime.MinValue,
                            endTime: utcEndTime.UtcDateTime,
                            limit: klinesLimit,
                            ct: ct).ConfigureAwait(false);
                        break;

                    default:
                        // Thrown inside the delegate, so an unsupported market type surfaces only
                        // when the spec is executed, not when it is built.
                        throw new ArgumentOutOfRangeException();
                }

                // A failed call becomes a Fail result that carries the error text and an empty
                // list, which IsSuccess and FailureReason below then read.
                if(!result.Success)
                    return RetryCallResult<List<Kline>>.Fail(result.Error?.ToString(), new List<Kline>());

                var data = result.Data;
                // A successful call with no data counts as success with zero klines, not as a
                // failure.
                if(data is null)
                    return RetryCallResult<List<Kline>>.Success(new List<Kline>());

                // SpecifyKind only relabels the exchange time as UTC without shifting it. Both
                // base and quote volume are scaled by the pair's multiplier, and the candle length
                // comes from the params, not from OKX.
                var mappedData = data?.Select(k => new Kline(
                    k.OpenPrice,
                    k.HighPrice,
                    k.LowPrice,
                    k.ClosePrice,
                    DateTime.SpecifyKind(k.Time, DateTimeKind.Utc),
                    serviceParams.IntervalTimeSpan,
                    ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair),
                    ExchangeUtils.GetQuantityWithMultiplier(k.VolumeCurrencyQuote, serviceParams.CurrencyPair)
                )).ToList() ?? [];

                return RetryCallResult<List<Kline>>.Success(mappedData);
            },
            IsSuccess: result => result.IsSuccess,
            FailureReason: result => result.Error
        );
    }

    /// <summary>
    /// Streams live kline updates for the pair, turning each push into a VolumedOHLC and passing it
    /// straight to the handler.
    /// </summary>
    protected override SubscriptionSpec<IOKXSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // Resolves the interval the same way as the REST spec, so an unknown key again falls back
        // to OneMinute.
        var internalInterval = _intervals.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);

        return new(
            Call: (client, handler) =>
            {
                Task<CallResult<UpdateSubscription>> task;

                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                    case MarketType.Futures:
                        task = client.UnifiedApi.ExchangeData.SubscribeToKlineUpdatesAsync(
                            symbol: serviceParams.CurrencyPair.Symbol,
                            interval: internalInterval,
                            onMessage: data =>
                            {
                                var openTime = data.Data;
                                // Prices and the scaled base volume are cast from decimal to
                                // double, so very precise values can lose digits. Quote volume is
                                // not carried over in this record.
                                VolumedOHLC rawData = new(
                                    (double)openTime.OpenPrice, (double)openTime.HighPrice,
                                    (double)openTime.LowPrice, (double)openTime.ClosePrice,
                                    DateTime.SpecifyKind(openTime.Time, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    (double)ExchangeUtils.GetQuantityWithMultiplier(
                                        openTime.Volume,
                                        serviceParams.CurrencyPair));
                                handler(rawData);
                            });
                        break;
                    default:
                        // As in the REST spec, other market types throw when the subscription is
                        // started.
                        throw new ArgumentOutOfRangeException();
                }

                return task;
            });
    }

    /// <summary>
    /// Streams individual trades rather than klines. The handler receives one AggTradeCandle per
    /// trade.
    /// </summary>
    protected override SubscriptionSpec<IOKXSocketClient, Action<AggTradeCandle>> BuildAggTradeKlineSubscriptionSpec(ChartServiceParams serviceParams)
    {
        // Captured by the delegate and never reset, so only the first message across every
        // subscription made from this spec instance is dropped.
        var skippedFirstEmpty = false;

        return new(
            Call: (client, handler) =>
            {
                Task<CallResult<UpdateSubscription>> task;

                switch (serviceParams.CurrencyPair.MarketType)
                {
                    case MarketType.Spot:
                    case MarketType.Futures:
                        task = client.UnifiedApi.ExchangeData.SubscribeToTradeUpdatesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            (data) =>
                            {
                                // Drops the first delivered message, whatever it contains. Every
                                // later trade goes to the handler.
                                if(!skippedFirstEmpty)
                                {
                                    skippedFirstEmpty = true;
                                    return;
                                }

                                var binanceTrade = data.Data;

                                // Trade time is relabeled as UTC without conversion, and quantity
                                // is scaled by the pair multiplier, as in the kline mappings.
                                AggTradeCandle rawData = new()
                                {
                                    TradeTime = DateTime.SpecifyKind(binanceTrade.Time, DateTimeKind.Utc),
                                    Price = binanceTrade.Price,
                                    Qty = ExchangeUtils.GetQuantityWithMultiplier(
                                        binanceTrade.Quantity,
                                        serviceParams.CurrencyPair)
                                };
                                handler(rawData);
                            });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return task;
            });
    }

    protected override RetryCallSpec<IOKXRestClient, RetryCallResult<AggTradeCandle[]>> BuildFallbackAggTradeCandlesSpec(DateTimeOffset from, DateTimeOffset to, ChartServiceParams serviceParams)
    {
        // Any call to this builder throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns false for every pair, which matches the builder above that always throws.
    /// </summary>
    protected override bool IsFallbackAggTradeImplemented(ChartServiceParams serviceParams) => false;
}
