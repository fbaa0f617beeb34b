/*
 * Keeps a rolling window of up to 100 BTCUSDT candles for each Binance kline interval in the table
 * below, loading it over REST and then keeping it current through one socket kline subscription.
 * Each interval has its own list guarded by its own single-slot semaphore, and readers receive a
 * copy. Initialization loads and subscribes when Binance is available, and otherwise stops the
 * subscription and empties every list. It runs again whenever the exchange availability service
 * finishes a reload.
 */
using Binance.Net.Clients;
using Binance.Net.Enums;
using KlineInterval = Binance.Net.Enums.KlineInterval;
using Binance.Net.Interfaces;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Spot.Socket;
using CryptoExchange.Net.Enums;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using Polly;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using System.Collections.Frozen;
using Primitives = JalbeDex.ApplicationCore.Primitives;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;

public class BinanceBTCUSDTCorrelationService : InitializableService, IDisposable
{
    private readonly ExchangeAvailabilityService exchangeAvailabilityService;

    private readonly IBinanceRestClient binanceRestClient;
    private readonly IBinanceSocketClient binanceSocketClient;
    private readonly IHandlingNotificationManager handlingNotificationManager;
    private readonly ILogger<BinanceBTCUSDTCorrelationService> logger;

    private readonly SubscriptionLifecycle subLifecycle;

    /// <summary>
    /// The keys never change after construction. Each list is read or written only while its paired
    /// semaphore is held.
    /// </summary>
    private readonly IReadOnlyDictionary<KlineInterval, (List<VolumedOHLC>, SemaphoreSlim)> ohlcsCollection;

    /// <summary>
    /// Used both as the REST fetch limit and as the maximum length of each rolling list.
    /// </summary>
    private const int dataAmountPerTimeframe = 100;
    /// <summary>
    /// The keys decide which intervals are fetched, subscribed and stored. The values become the
    /// duration carried by each candle; a month is taken as 30 days.
    /// </summary>
    private readonly IReadOnlyDictionary<KlineInterval, TimeSpan> intervalsTimeSpans = new Dictionary<KlineInterval, TimeSpan>
    {
        { KlineInterval.OneSecond, TimeSpan.FromSeconds(1) },
        { KlineInterval.OneMinute, TimeSpan.FromMinutes(1) },
        { KlineInterval.ThreeMinutes, TimeSpan.FromMinutes(3) },
        { KlineInterval.FiveMinutes, TimeSpan.FromMinutes(5) },
        { KlineInterval.FifteenMinutes, TimeSpan.FromMinutes(15) },
        { KlineInterval.ThirtyMinutes, TimeSpan.FromMinutes(30) },
        { KlineInterval.OneHour, TimeSpan.FromHours(1) },
        { KlineInterval.TwoHour, TimeSpan.FromHours(2) },
        { KlineInterval.FourHour, TimeSpan.FromHours(4) },
        { KlineInterval.SixHour, TimeSpan.FromHours(6) },
        { KlineInterval.EightHour, TimeSpan.FromHours(8) },
        { KlineInterval.TwelveHour, TimeSpan.FromHours(12) },
        { KlineInterval.OneDay, TimeSpan.FromDays(1) },
        { KlineInterval.ThreeDay, TimeSpan.FromDays(3) },
        { KlineInterval.OneWeek, TimeSpan.FromDays(7) },
        { KlineInterval.OneMonth, TimeSpan.FromDays(30) }
    };

    public BinanceBTCUSDTCorrelationService(
        ExchangeAvailabilityService exchangeAvailabilityService,
        ECC ecc,
        IHandlingNotificationManager handlingNotificationManager,
        ILogger<BinanceBTCUSDTCorrelationService> logger)
    {
        (binanceRestClient, binanceSocketClient) = ecc.Binance(ExchangeClientVariant.StatelessMisc);
        this.exchangeAvailabilityService = exchangeAvailabilityService;
        this.handlingNotificationManager = handlingNotificationManager;
        this.logger = logger;
        // SubscribeAsync is the factory the lifecycle calls to open the socket subscription.
        subLifecycle = new SubscriptionLifecycle(SubscribeAsync, null);
        // One empty list and one SemaphoreSlim(1) per interval, so updates for different intervals
        // do not block each other.
        ohlcsCollection = intervalsTimeSpans.Keys.Select((interval) => new KeyValuePair<KlineInterval, (List<VolumedOHLC>, SemaphoreSlim)>(interval, ([], new SemaphoreSlim(1)))).ToFrozenDictionary();
        // Every finished exchange reload triggers a fresh Initialize.
        exchangeAvailabilityService.ExchangeReloadFinished += OnExchangeAvailabilityServiceExchangeReinitializingFinished;
    }

    public List<VolumedOHLC> GetLastBTCUSDTOhlcs(
        KlineInterval interval)
    {
        // An interval missing from the table makes the dictionary indexer throw
        // KeyNotFoundException.
        var (ohlccol, semaphore) = ohlcsCollection[interval];
        // Blocks the calling thread while a REST load or socket update holds this interval.
        semaphore.Wait();
        try
        {
            // Returns a copy, so the caller can enumerate it while socket updates keep changing
            // the held list.
            return ohlccol.ToList();
        }
        finally
        {
            semaphore.Release();
        }
    }

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        // With Binance unavailable, readers get empty lists instead of stale candles.
        if (!exchangeAvailabilityService.IsAvailable(CommonExchangeType.Binance))
        {
            await ClearOhlcs();
            return;
        }

        // Incremented by the retry callback on each failure; the continuation reads it to decide
        // whether to announce recovery.
        var attempt = 0;

        // The resulting task is discarded, so InitializeService returns before the load and
        // subscription finish.
        _ = ResilienceManager.CreateInfiniteRetryPolicyForExchangeException(
            TimeSpan.FromMinutes(5),
            (ex, delay, elapsed) =>
            {
                attempt++;
                handlingNotificationManager.ShowNotification(Primitives.Resources.Errors.ReinitializationIteration, $"Reinitializing failed. Next try in {elapsed.TotalSeconds}s", NotificationType.Error);
                logger.LogError(ex, "Reinitializing failed. Next try in {backoffDuration}s", elapsed.TotalSeconds);
            })
        .ExecuteAsync(async () =>
        {
            await InitializeOHLCData();
            // The subscription starts only after the REST load, so live updates land on lists that
            // already hold history.
            await subLifecycle.StartAsync(withRestart: false);
        }).ContinueWith((t) =>
        {
            if (attempt > 0)
            {
                handlingNotificationManager.ShowNotification(Primitives.Resources.Errors.ReinitializationIteration, Primitives.Resources.Errors.ReinitializationSuccessful, NotificationType.Information);
            }

            return Task.CompletedTask;
        }, ct);
    }

    public void Dispose()
    {
        // Stopping is started but not awaited.
        _ = subLifecycle.StopAsync();
    }

    private async Task InitializeOHLCData()
    {
        // All intervals are fetched concurrently. One failed request faults the combined task, so
        // the retry policy repeats the whole load.
        await Task.WhenAll(ohlcsCollection.Keys.Select(InitializeOHLCDataTask));
    }

    private Task InitializeOHLCDataTask(KlineInterval interval)
    {
        return Task.Run(async () =>
        {
            var response = await binanceRestClient.SpotApi.ExchangeData.GetKlinesAsync(
                Primitives.Resources.BTCUSDT,
                interval,
                limit: dataAmountPerTimeframe);

            // Throws before the semaphore is taken, so a failed request leaves the held list
            // unchanged.
            ExchangeException.ThrowIfNotSuccess(response);

            var (ohlccol, semaphore) = ohlcsCollection[interval];
            await semaphore.WaitAsync();
            try
            {
                // The list is emptied first, so a reload replaces the held candles instead of
                // appending to them.
                ohlccol.Clear();
                foreach (var kline in response.Data)
                {
                    ohlccol.Add(new VolumedOHLC(
                        (double)kline.OpenPrice,
                        (double)kline.HighPrice,
                        (double)kline.LowPrice,
                        (double)kline.ClosePrice,
                        kline.OpenTime,
                        intervalsTimeSpans[interval],
                        (double)kline.Volume));
                }
            }
            finally
            {
                semaphore.Release();
            }
        });
    }

    /// <summary>
    /// One subscription covers every interval in the table; each update is routed by its own
    /// interval.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeAsync(
        CancellationToken ct)
    {
        var response = await binanceSocketClient.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(
            Primitives.Resources.BTCUSDT,
            intervalsTimeSpans.Keys,
            (data) =>
            {
                var kline = data.Data.Data;
                var (ohlccol, semaphore) = ohlcsCollection[kline.Interval];
                var ohlc = new VolumedOHLC(
                    (double)kline.OpenPrice,
                    (double)kline.HighPrice,
                    (double)kline.LowPrice,
                    (double)kline.ClosePrice,
                    kline.OpenTime,
                    intervalsTimeSpans[kline.Interval],
                    (double)kline.Volume);
                // Throws OperationCanceledException if ct is cancelled while waiting.
                semaphore.Wait(ct);
                try
                {
                    // A matching open time means this is an update to the still-open candle, so it
                    // replaces the last entry. For example, every update to the 1-minute candle
                    // opened at 12:00 overwrites the last entry. The first update with open time
                    // 12:01 falls through and is appended.
                    if (ohlccol.Count > 0 && ohlccol[^1].DateTime == ohlc.DateTime)
                    {
                        ohlccol[^1] = ohlc;
                        return;
                    }
                    // With 100 candles held, the oldest is removed once, so the list stays at 100
                    // after the add.
                    while (ohlccol.Count >= dataAmountPerTimeframe)
                    {
                        ohlccol.RemoveAt(0);
                    }
                    ohlccol.Add(ohlc);
                }
                finally
                {
                    semaphore.Release();
                }
            },
            ct);

        ExchangeException.ThrowIfNotSuccess(response);

        // Wraps the socket subscription for SubscriptionLifecycle to manage.
        return new RenewableSubscription(response.Data);
    }

    private async Task OnExchangeAvailabilityServiceExchangeReinitializingFinished(ExchangeAvailabilityModel e)
    {
        // The model argument is not used; every reload re-runs the whole initialization.
        await Initialize();
    }

    private async Task ClearOhlcs()
    {
        // The subscription is stopped before clearing, so no socket update refills a list after it
        // has been emptied.
        await subLifecycle.StopAsync();
        foreach (var interval in ohlcsCollection.Keys)
        {
            var (ohlccol, semaphore) = ohlcsCollection[interval];
            await semaphore.WaitAsync();
            try
            {
                ohlccol.Clear();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
