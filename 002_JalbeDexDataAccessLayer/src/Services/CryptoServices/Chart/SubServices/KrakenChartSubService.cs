/*
 * Adapts Kraken spot and futures market data to the shared chart sub-service base. It maps the
 * app's interval strings to Kraken interval enums, builds a retryable REST call that fetches
 * candles for a time window, and builds a socket subscription for live spot candles. Futures have
 * no socket subscription here, so SubscribeInternal sends them to a polling loop instead; it
 * repeatedly asks the base GetKlinesAsync for the latest two candles and pushes them to the
 * callback. The loop's token source sits in a field that DisposeAsyncCore takes and cancels to
 * stop polling before base disposal.
 */
using Kraken.Net.Clients;
using Kraken.Net.Enums;
using KlineInterval = Kraken.Net.Enums.KlineInterval;
using Kraken.Net.Interfaces.Clients;
using Kraken.Net.Interfaces.Clients.SpotApi;
using Kraken.Net.Objects.Models;
using Kraken.Net.Objects.Models.Futures;
using Kraken.Net.Objects.Models.Socket;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices
{
    public class KrakenChartSubService : ExchangeChartSubServiceBase<IKrakenRestClient, IKrakenSocketClient>
    {
        /// <summary>
        /// Set only on the futures polling path; DisposeAsyncCore swaps it out and cancels it.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Keys are the interval strings that arrive as serviceParams.Interval. For spot they are
        /// also the list GetSupportedIntervalsByApi reports. Unlike the futures map, there is no
        /// "12h" entry.
        /// </summary>
        private readonly Dictionary<string, KlineInterval> _intervalMappingSpot = new()
        {
            { "1m",  KlineInterval.OneMinute },
            { "5m",  KlineInterval.FiveMinutes },
            { "15m", KlineInterval.FifteenMinutes },
            { "30m", KlineInterval.ThirtyMinutes },
            { "1h",  KlineInterval.OneHour },
            { "4h",  KlineInterval.FourHours },
            { "1D",  KlineInterval.OneDay },
            { "1W",  KlineInterval.OneWeek }
        };

        /// <summary>
        /// Futures mapping; it matches the spot keys plus "12h".
        /// </summary>
        private readonly Dictionary<string, FuturesKlineInterval> _intervalMappingFutures = new()
        {
            { "1m",  FuturesKlineInterval.OneMinute },
            { "5m",  FuturesKlineInterval.FiveMinutes },
            { "15m", FuturesKlineInterval.FifteenMinutes },
            { "30m", FuturesKlineInterval.ThirtyMinutes },
            { "1h",  FuturesKlineInterval.OneHour },
            { "4h",  FuturesKlineInterval.FourHours },
            { "12h", FuturesKlineInterval.TwelveHours },
            { "1D",  FuturesKlineInterval.OneDay },
            { "1W",  FuturesKlineInterval.OneWeek }
        };

        public KrakenChartSubService(
            IExchangeGateway<IKrakenRestClient, IKrakenSocketClient> gateway,
            ILogger<IExchangeChartSubService> logger)
            : base(gateway, logger)
        {
        }

        /// <summary>
        /// Returns the same cap of 500 candles for every market type and interval.
        /// </summary>
        protected override int GetMaxKlinesLimit(ChartServiceParams serviceParams)
        {
            return 500;
        }

        protected override List<string> GetSupportedIntervalsByApi(CurrencyPair currencyPair)
        {
            // Market types other than Spot and Futures report no supported intervals.
            return currencyPair.MarketType switch
            {
                MarketType.Spot => [.. _intervalMappingSpot.Keys],
                MarketType.Futures => [.. _intervalMappingFutures.Keys],
                _ => []
            };
        }

        protected override RetryCallSpec<IKrakenRestClient, RetryCallResult<List<Kline>>> BuildKlinesSpec(
            DateTimeOffset utcEndTime, int klinesLimit, ChartServiceParams serviceParams)
        {
            // The window is derived backwards from the end time. For example, 500 candles of 1h
            // give 500 hours, so utcStartTime is about 20.8 days before utcEndTime.
            var totalDuration = klinesLimit * serviceParams.IntervalTimeSpan;
            var utcStartTime = utcEndTime - totalDuration;

            return new RetryCallSpec<IKrakenRestClient, RetryCallResult<List<Kline>>>(
                Call: async (client, ct) =>
                {
                    switch (serviceParams.CurrencyPair.MarketType)
                    {
                        case MarketType.Spot:
                            // An interval string missing from the map falls back to one minute.
                            var intervalSpot = _intervalMappingSpot.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
                            // The spot request sends only the symbol, interval and start time.
                            // Neither the end time nor klinesLimit is passed, so the upper bound
                            // is applied by the filter below.
                            var dataSpot = await client.SpotApi.ExchangeData.GetKlinesAsync(
                                serviceParams.CurrencyPair.Symbol, intervalSpot, utcStartTime.UtcDateTime, ct: ct).ConfigureAwait(false);

                            // An API failure becomes a Fail result with an empty list instead of
                            // an exception, so the spec's IsSuccess check sees it.
                            if (!dataSpot.Success)
                                return RetryCallResult<List<Kline>>.Fail(dataSpot.Error?.ToString(), []);

                            // Drops candles that open after utcEndTime and marks open times as
                            // UTC. A null payload at either level yields an empty list.
                            var klinesSpot = dataSpot.Data?.Data?
                                .Where(k => k.OpenTime <= utcEndTime.UtcDateTime)
                                .Select(k => new Kline(
                                    k.OpenPrice,
                                    k.HighPrice,
                                    k.LowPrice,
                                    k.ClosePrice,
                                    DateTime.SpecifyKind(k.OpenTime, DateTimeKind.Utc),
                                    serviceParams.IntervalTimeSpan,
                                    ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                                ))
                                .ToList() ?? [];

                            return RetryCallResult<List<Kline>>.Success(klinesSpot);

                        case MarketType.Futures:
                            // Unlike spot, the futures request passes trade ticks, both window
                            // bounds and the limit, so no extra filtering is done.
                            var intervalFutures = _intervalMappingFutures.GetValueOrDefault(serviceParams.Interval, FuturesKlineInterval.OneMinute);
                            var dataFutures = await client.FuturesApi.ExchangeData.GetKlinesAsync(TickType.Trade, serviceParams.CurrencyPair.Symbol,
                                intervalFutures, utcStartTime.UtcDateTime, utcEndTime.UtcDateTime, klinesLimit, ct).ConfigureAwait(false);

                            if (!dataFutures.Success)
                                return RetryCallResult<List<Kline>>.Fail(dataFutures.Error?.ToString(), []);

                            // Futures candles use Timestamp as the open time; it is forced to UTC
                            // kind like the spot path.
                            var klinesFutures = dataFutures.Data?.Klines?.Select(k => new Kline(
                                k.OpenPrice,
                                k.HighPrice,
                                k.LowPrice,
                                k.ClosePrice,
                                DateTime.SpecifyKind(k.Timestamp, DateTimeKind.Utc),
                                serviceParams.IntervalTimeSpan,
                                ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                            )).ToList() ?? [];

                            return RetryCallResult<List<Kline>>.Success(klinesFutures);

                        default:
                            // Thrown rather than returned as Fail, so an unexpected market type
                            // does not go through the IsSuccess/FailureReason path.
                            throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType));
                    }
                },
                IsSuccess: r => r.IsSuccess,
                FailureReason: r => r.Error
            );
        }

        protected override SubscriptionSpec<IKrakenSocketClient, Action<VolumedOHLC>> BuildKlineSubscriptionSpec(
            ChartServiceParams serviceParams)
        {
            return new SubscriptionSpec<IKrakenSocketClient, Action<VolumedOHLC>>(
                Call: (client, onUpdate) =>
                {
                    switch (serviceParams.CurrencyPair.MarketType)
                    {
                        case MarketType.Spot:
                            var intervalSpot = _intervalMappingSpot.GetValueOrDefault(serviceParams.Interval, KlineInterval.OneMinute);
                            // A single socket update can carry several candles. Each one is
                            // converted from decimal to double and passed to onUpdate separately,
                            // in the order received.
                            return client.SpotApi.SubscribeToKlineUpdatesAsync(
                                serviceParams.CurrencyPair.Symbol,
                                intervalSpot,
                                data =>
                                {
                                    foreach (var k in data.Data)
                                    {
                                        var v = new VolumedOHLC(
                                            (double)k.OpenPrice,
                                            (double)k.HighPrice,
                                            (double)k.LowPrice,
                                            (double)k.ClosePrice,
                                            k.OpenTime,
                                            serviceParams.IntervalTimeSpan,
                                            (double)ExchangeUtils.GetQuantityWithMultiplier(k.Volume, serviceParams.CurrencyPair)
                                        );

                                        onUpdate(v);
                                    }
                                }
                            );

                        case MarketType.Futures:
                            // SubscribeInternal sends futures to REST polling before the base
                            // would reach this spec, so this throw marks a path that the override
                            // avoids.
                            throw new NotSupportedException("Futures kline subscription is not supported by this exchange");

                        default:
                            throw new ArgumentOutOfRangeException(nameof(serviceParams.CurrencyPair.MarketType));
                    }
                }
            );
        }

        protected override async Task SubscribeInternal(Action<VolumedOHLC> onUpdate)
        {
            // EnsureInitialized supplies the params used to pick between socket and polling.
            var serviceParams = EnsureInitialized();

            // Every market type except Futures uses the base socket subscription built from
            // BuildKlineSubscriptionSpec.
            if (serviceParams.CurrencyPair.MarketType != MarketType.Futures)
            {
                await base.SubscribeInternal(onUpdate).ConfigureAwait(false);
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            var restLogger = CreateRestLog(serviceParams, "Kraken futures");

            // The poll period scales with the candle length; see CalculateOptimalInterval for the
            // clamping.
            var interval = CalculateOptimalInterval(serviceParams.IntervalTimeSpan);

            restLogger?.Invoke($"[REST] Opening high-frequency loop (interval: {interval.TotalSeconds:N1} sec)", null);

            // Polling stops when the base reports it is no longer running or when disposal cancels
            // the token.
            while (IsRunning && !token.IsCancellationRequested)
            {
                try
                {
                    // Asking for two candles ending now covers the current candle and the one
                    // before it. Each poll resends both, so the callback receives the same open
                    // times repeatedly with updated values.
                    var recentKlines = await GetKlinesAsync(DateTimeOffset.UtcNow, klinesLimit: 2, token).ConfigureAwait(false);

                    if (recentKlines != null && recentKlines.Count > 0)
                    {
                        foreach (var k in recentKlines)
                        {
                            // Rechecked per candle so a stop requested mid-batch delivers no
                            // further updates.
                            if (!IsRunning || token.IsCancellationRequested)
                                break;

                            onUpdate(new VolumedOHLC(k));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the loop quietly. Any other error is only logged, and
                    // polling resumes after the normal delay.
                    break;
                }
                catch (Exception ex)
                {
                    restLogger?.Invoke("REST polling error", ex);
                }

                try
                {
                    // The delay observes the token, so disposal interrupts the wait instead of
                    // letting it run to the end.
                    await Task.Delay(interval, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private static TimeSpan CalculateOptimalInterval(TimeSpan candleInterval)
        {
            // Aims for about twelve polls per candle. For example, 1h gives 3600 / 12 = 300 s,
            // clamped to 60 s. 5m gives 25 s. 1m gives 5 s, which is exactly the lower bound.
            var optimalDivider = 12.0;
            var calculated = TimeSpan.FromSeconds(candleInterval.TotalSeconds / optimalDivider);

            if (calculated < TimeSpan.FromSeconds(5)) calculated = TimeSpan.FromSeconds(5);
            if (calculated > TimeSpan.FromSeconds(60)) calculated = TimeSpan.FromSeconds(60);

            return calculated;
        }

        protected override async Task DisposeAsyncCore()
        {
            // Interlocked.Exchange lets only one caller obtain the source. A repeated or
            // concurrent dispose then finds null and skips cancelling and disposing it again.
            var cts = Interlocked.Exchange(ref _cancellationTokenSource, null);

            if (cts is not null)
            {
                // Exceptions from cancelling are swallowed so disposal always goes on to dispose
                // the source and the base.
                try { await cts.CancelAsync().ConfigureAwait(false); } catch { }
                cts.Dispose();
            }

            // Base disposal runs only after the polling token has been cancelled.
            await base.DisposeAsyncCore().ConfigureAwait(false);
        }
    }
}
