/*
 * Adapts the HTX exchange to the shared chart sub-service base. It maps this service's interval
 * keys to HTX kline intervals, reports fixed kline limits and which market types allow historical
 * requests, and builds call specs over the REST and socket clients. For history it picks the spot
 * or USDT-M futures endpoint by the pair's market type and converts HTX klines into Kline records.
 * For live data it subscribes to the matching kline stream and turns each message into a
 * VolumedOHLC passed to the caller's handler. The only state is the read-only interval table,
 * which both builders use.
 */
using CryptoExchange.Net.Objects.Sockets;
using HTX.Net.Enums;
using KlineInterval = HTX.Net.Enums.KlineInterval;
using HTX.Net.Interfaces.Clients;
using HTX.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;

/// <summary>
/// Предоставляет методы для получения и подписки на данные о свечах для HTX.
/// </summary>
public class HtxChartSubService
    : ExchangeChartSubServiceBase
        <
        IHTXRestClient,
        IHTXSocketClient
    >
{
    #region Fields

    /// <summary>
    /// Maps each interval key this service accepts to an HTX kline interval. Only these keys are
    /// reported as supported, and both builders fall back to OneMinute for any key not listed here.
    /// </summary>
    private readonly Dictionary<string, KlineInterval> _intervals = new()
    {
        { "INTERVAL_PLACEHOLDER_1", KlineInterval.OneMinute },
        { "INTERVAL_PLACEHOLDER_2", KlineInterval.FiveMinutes },
        { "INTERVAL_PLACEHOLDER_3", KlineInterval.FifteenMinutes },
        { "INTERVAL_PLACEHOLDER_4", KlineInterval.ThirtyMinutes },
        { "INTERVAL_PLACEHOLDER_5", KlineInterval.OneHour },
        { "INTERVAL_PLACEHOLDER_6", KlineInterval.FourHours },
        { "INTERVAL_PLACEHOLDER_7", KlineInterval.OneDay },
        { "INTERVAL_PLACEHOLDER_8", KlineInterval.OneWeek },
        { "INTERVAL_PLACEHOLDER_9", KlineInterval.OneMonth },
    };

    #endregion

    #region Constructors

    public HtxChartSubService(
        IExchangeGateway
            <
            IHTXRestClient,
            IHTXSocketClient
        > gateway,
        ILogger<IExchangeChartSubService> logger
    )
        : base(gateway, logger)
    {
    }

    #endregion

    #region Protected methods


    /// <inheritdoc />
    protected override int GetMaxKlinesLimit(
        ChartServiceParams serviceParams
    )
    {
        // A fixed cap of 2000 for every market type and interval; the parameters are not
        // consulted.
        return 2000;
    }

    /// <inheritdoc />
    protected override int GetDefaultKlinesLimit(
        ChartServiceParams serviceParams
    )
    {
        // Spot defaults to the same 2000 as the maximum, while any other market type keeps the
        // base class default.
        if (serviceParams.CurrencyPair.MarketType == MarketType.Spot)
        {
            return 2000;
        }

        return base.GetDefaultKlinesLimit(serviceParams);
    }

    /// <inheritdoc />
    protected override bool GetIsHistoricalKlinesSupported(
        ChartServiceParams serviceParams
    )
    {
        // Only futures pairs report historical support, which matches the futures branch of
        // BuildKlinesSpec, the only branch that sends a start and end time; spot yields false.
        return serviceParams.CurrencyPair.MarketType == MarketType.Futures;
    }

    /// <inheritdoc />
    protected override List<string> GetSupportedIntervalsByApi(
        CurrencyPair currencyPair
    )
    {
        return _intervals
            .Select(kvp => kvp.Key)
            .ToList()
            ;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Исторические свечи запрашиваются от spot или USDT-M futures API в зависимости от типа рынка монеты.
    /// </remarks>
    protected override RetryCallSpec
        <
        IHTXRestClient,
        RetryCallResult<List<Kline>>
    >
        BuildKlinesSpec(
            DateTimeOffset utcEndTime,
            int klinesLimit,
            ChartServiceParams serviceParams
        )
    {
        // Resolved once, outside the local function, so every invocation of the call reuses the
        // same HTX interval; an unknown key silently becomes OneMinute.
        var htxKlineInterval = _intervals
            .GetValueOrDefault(
                serviceParams.Interval,
                KlineInterval.OneMinute
            );




        // Captures the interval, limit, end time and parameters, while the client and cancellation
        // token come from whoever invokes the spec. Because the function is async, the
        // ArgumentOutOfRangeException for unsupported market types ends up in the returned task
        // instead of being thrown when the spec is built.
        async Task<RetryCallResult<List<Kline>>> KlinesCall(
            IHTXRestClient client,
            CancellationToken spotCancellationToken)
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Spot:
                {
                    // Spot asks only for the latest klinesLimit candles and does not send
                    // utcEndTime, so the requested end time has no effect on this branch.
                    var spotKlinesApiCall = await client.SpotApi.ExchangeData
                        .GetKlinesAsync(
                            serviceParams.CurrencyPair.Symbol,
                            htxKlineInterval,
                            klinesLimit,
                            spotCancellationToken
                        )
                        .ConfigureAwait(false)
                        ;

                    if (!spotKlinesApiCall.Success)
                    {
                        // A failed call is reported as a failure with the error text (null when
                        // there is no error object) and an empty list, so the spec's IsSuccess
                        // selector sees false.
                        return RetryCallResult<List<Kline>>.Fail(
                            spotKlinesApiCall.Error?.ToString(),
                            data: []
                        );
                    }

                    var spotKlinesApiData = spotKlinesApiCall.Data;
                    // A successful call with no payload counts as a success with no candles, not
                    // as a failure.
                    if (spotKlinesApiData == null)
                    {
                        return RetryCallResult<List<Kline>>.Success([]);
                    }

                    var spotKlines = spotKlinesApiData
                        .Select((HTXKline klinesApiData) =>
                        {
                            // Each missing price or volume becomes the numeric default, zero, on
                            // its own, so a candle with only an open price gets high, low and
                            // close of zero; quote volume is never filled. SpecifyKind relabels
                            // OpenTime as UTC without shifting its value.
                            return new Kline(
                                open: klinesApiData.OpenPrice ?? default,
                                high: klinesApiData.HighPrice ?? default,
                                low: klinesApiData.LowPrice ?? default,
                                close: klinesApiData.ClosePrice ?? default,
                                start: DateTime.SpecifyKind(
                                    klinesApiData.OpenTime,
                                    DateTimeKind.Utc
                                ),
                                span: serviceParams.IntervalTimeSpan,
                                volume: klinesApiData.Volume ?? default,
                                quoteVolume: null
                            );
                        }
                        )
                        .ToList()
                        ;

                    return RetryCallResult<List<Kline>>.Success(spotKlines);
                }
                case MarketType.Futures:
                {
                    var usdtFuturesApiExchangeData = client.UsdtFuturesApi.ExchangeData;

                    // The window length is the limit times the interval length. For example, 100
                    // one-minute klines give 100 minutes, so an end of 12:00 gives a start of
                    // 10:20.
                    var timeSpan = (double)klinesLimit * serviceParams.IntervalTimeSpan;
                    var timeSpanSubOffset = (DateTimeOffset)(utcEndTime - timeSpan);

                    // Futures are requested by time range with the limit left null, so the number
                    // of candles depends on the window computed above.
                    var foresKlinesApiCall = await usdtFuturesApiExchangeData
                        .GetKlinesAsync(
                            symbol: serviceParams.CurrencyPair.Symbol,
                            interval: htxKlineInterval,
                            startTime: timeSpanSubOffset.UtcDateTime,
                            endTime: utcEndTime.UtcDateTime,
                            limit: null,
                            ct: spotCancellationToken
                        )
                        .ConfigureAwait(false)
                        ;

                    // The failure and empty-payload handling here is the same as in the spot
                    // branch.
                    if (!foresKlinesApiCall.Success)
                    {
                        return RetryCallResult<List<Kline>>.Fail(
                            foresKlinesApiCall.Error?.ToString(),
                            data: []
                        );
                    }

                    var foresKlinesApiData = foresKlinesApiCall.Data;
                    if (foresKlinesApiData == null)
                    {
                        return RetryCallResult<List<Kline>>.Success([]);
                    }

                    var foresKlines = foresKlinesApiData
                        .Select((HTXKline klinesApiData) =>
                        {
                            // Converted in exactly the same way as spot klines.
                            return new Kline(
                                open: klinesApiData.OpenPrice ?? default,
                                high: klinesApiData.HighPrice ?? default,
                                low: klinesApiData.LowPrice ?? default,
                                close: klinesApiData.ClosePrice ?? default,
                                start: DateTime.SpecifyKind(
                                    klinesApiData.OpenTime,
                                    DateTimeKind.Utc
                                ),
                                span: serviceParams.IntervalTimeSpan,
                                volume: klinesApiData.Volume ?? default,
                                quoteVolume: null
                            );
                        }
                        )
                        .ToList()
                        ;

                    return RetryCallResult<List<Kline>>.Success(foresKlines);
                }
                default:
                {
                    // Any market type other than spot or futures has no HTX endpoint here.
                    throw new ArgumentOutOfRangeException();

                }
            }
        }

        // The static selectors read only the mapped result's IsSuccess and Error, so success is
        // judged from the RetryCallResult and not from the raw HTX response.
        var spec = new RetryCallSpec<IHTXRestClient, RetryCallResult<List<Kline>>>(
            KlinesCall,
            IsSuccess: static klines => klines.IsSuccess,
            FailureReason: static klines => klines.Error
        );

        return spec;
    }

    /// <inheritdoc />
    /// <remarks>
    /// Kline-потоки открываются отдельно для spot и USDT-M futures; для остальных типов рынка запрос завершается исключением.
    /// </remarks>
    protected override SubscriptionSpec
        <
        IHTXSocketClient,
        Action<VolumedOHLC>
    >
        BuildKlineSubscriptionSpec(
            ChartServiceParams serviceParams
        )
    {
        // Uses the same lookup and OneMinute fallback as the REST builder.
        var htxKlineInterval = _intervals.GetValueOrDefault(
            serviceParams.Interval,
            KlineInterval.OneMinute
        );

        // Opens the stream on the supplied socket client and forwards each decoded update to the
        // handler. The returned CallResult carries the UpdateSubscription when the subscription
        // succeeds.
        async Task<CryptoExchange.Net.Objects.CallResult<UpdateSubscription>> Subscribe(
            IHTXSocketClient socketClient,
            Action<VolumedOHLC> handler)
        {
            switch (serviceParams.CurrencyPair.MarketType)
            {
                case MarketType.Futures:
                {
                    return await socketClient.UsdtFuturesApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        htxKlineInterval,
                        onMessage: (update) =>
                        {
                            var data = update.Data;

                            // Unlike the REST mapping, a missing high, low or close falls back to
                            // the open price before zero, so a partial update draws a flat candle
                            // at the open. OpenTime is passed through without changing its kind.
                            var volumedOHLC = new VolumedOHLC(
                                open: (double?)data.OpenPrice ?? default,
                                high: (double?)data.HighPrice ?? (double?)data.OpenPrice ?? default,
                                low: (double?)data.LowPrice ?? (double?)data.OpenPrice ?? default,
                                close: (double?)data.ClosePrice ?? (double?)data.OpenPrice ?? default,
                                start: data.OpenTime,
                                span: serviceParams.IntervalTimeSpan,
                                volume: (double?)data.Volume ?? default
                            );

                            // Invoked once for each update message.
                            handler(volumedOHLC);
                        }
                    )
                    .ConfigureAwait(false);
                }
                case MarketType.Spot:
                {
                    return await socketClient.SpotApi.SubscribeToKlineUpdatesAsync(
                        serviceParams.CurrencyPair.Symbol,
                        htxKlineInterval,
                        onMessage: (update) =>
                        {
                            var data = update.Data;

                            // Same conversion as the futures stream, including the fallback to the
                            // open price.
                            var volumedOHLC = new VolumedOHLC(
                                open: (double?)data.OpenPrice ?? default,
                                high: (double?)data.HighPrice ?? (double?)data.OpenPrice ?? default,
                                low: (double?)data.LowPrice ?? (double?)data.OpenPrice ?? default,
                                close: (double?)data.ClosePrice ?? (double?)data.OpenPrice ?? default,
                                start: data.OpenTime,
                                span: serviceParams.IntervalTimeSpan,
                                volume: (double?)data.Volume ?? default
                            );

                            handler(volumedOHLC);
                        }
                    )
                    .ConfigureAwait(false);
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        // Only the subscribe delegate is supplied; the interval it uses was resolved above and is
        // shared by both market branches.
        var spec = new SubscriptionSpec
            <
            IHTXSocketClient,
            Action<VolumedOHLC>
        >(Call: Subscribe);

        return spec;
    }

    #endregion



}
