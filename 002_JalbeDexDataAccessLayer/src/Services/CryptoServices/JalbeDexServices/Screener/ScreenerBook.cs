/*
 * Keeps an order-book density screener as two keyed copies, a raw one holding every live price
 * level and a filtered one holding only levels that pass the per-market configuration, each split
 * into bids and asks. Incoming batches go through ProcessUpdate-style side processing that updates
 * raw, then filtered, collects the changed filtered entries and raises OnUpdate with them and may
 * fire notification alerts. When the filter settings change, the filtered copy is rebuilt from raw
 * and OnNewSnapshot tells listeners to re-read GetSnapshot. One semaphore serializes every read
 * and write of both copies, and events are raised only after it is released.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Globalization;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class ScreenerBook : IScreenerBook
{
    /// <summary>
    /// Supplies per-exchange and per-market settings and raises the filters-changed event this book
    /// subscribes to in its constructor.
    /// </summary>
    private readonly ScreenerGenericConfiguration _screenerGenericConfiguration;
    private readonly IHandlingNotificationManager _handlingNotificationManager;

    public event Action? OnNewSnapshot;
    public event Func<(List<ScreenerUpdate> forceList, List<ScreenerUpdate> normalList), Task>? OnUpdate;

    /// <summary>
    /// Count of one makes this a mutex over all four dictionaries; SemaphoreSlim is not reentrant,
    /// so code holding it must not call another method here that also takes it.
    /// </summary>
    private readonly SemaphoreSlim _locker = new(1);

    /// <summary>
    /// Raw keeps every non-zero level regardless of filters, which is what lets a filter change
    /// rebuild the filtered copy without waiting for new market data.
    /// </summary>
    private readonly ScreenerBidsAsks _rawScreener = new(new(), new());
    private readonly ScreenerBidsAsks _filteredScreener = new(new(), new());

    public ScreenerBook(
        ScreenerGenericConfiguration screenerGenericConfiguration,
        IHandlingNotificationManager handlingNotificationManager)
    {
        _screenerGenericConfiguration = screenerGenericConfiguration;
        _handlingNotificationManager = handlingNotificationManager;
        _screenerGenericConfiguration.ScreenerFiltersAreaChanged += ApplyFiltersAndNotify;
    }

    public (List<ScreenerUpdate>, List<ScreenerUpdate>) GetSnapshot()
    {
        // Blocks the calling thread, unlike the async waits elsewhere; the values are copied into
        // new lists so callers can enumerate them after the lock is released.
        _locker.Wait();
        try
        {
            (var bidsDict, var asksDict) = _filteredScreener;
            return (bidsDict.Values.ToList(), asksDict.Values.ToList());
        }
        finally
        {
            _locker.Release();
        }
    }

    public async Task ProcessScreenerUpdate((List<ScreenerUpdate> Bids, List<ScreenerUpdate> Asks) update)
    {
        var updatedBids = new List<ScreenerUpdate>();
        var updatedAsks = new List<ScreenerUpdate>();

        await _locker.WaitAsync();
        try
        {
            ProcessSide(update.Bids, _rawScreener.Bids, _filteredScreener.Bids, in updatedBids);
            ProcessSide(update.Asks, _rawScreener.Asks, _filteredScreener.Asks, in updatedAsks);
        }
        finally
        {
            _locker.Release();
        }

        // Subscribers are invoked outside the lock, so a handler that calls GetSnapshot does not
        // wait on the semaphore held by this method.
        if (updatedBids.Count != 0 || updatedAsks.Count != 0)
        {
            await (OnUpdate?.Invoke((updatedBids, updatedAsks)) ?? Task.CompletedTask);
        }
    }

    private void ProcessSide(
        List<ScreenerUpdate> updates,
        ConcurrentDictionary<ScreenerKey, ScreenerUpdate> rawDict,
        ConcurrentDictionary<ScreenerKey, ScreenerUpdate> filteredDict,
        in List<ScreenerUpdate> filteredResult)
    {
        foreach (var update in updates)
        {
            // Zero volume means the level is gone: it is dropped from both copies and forwarded
            // unchanged so clients drop it too, even if it never passed the filters.
            if (update.PriceLevelVolume == 0)
            {
                rawDict.TryRemove(update.ScreenerKey, out _);
                filteredDict.TryRemove(update.ScreenerKey, out _);
                filteredResult.Add(update);
                continue;
            }

            // Raw is written before filtering so later filter changes still see this level.
            rawDict[update.ScreenerKey] = update;

            var config = _screenerGenericConfiguration.GetMarketConfiguration(
                update.CurrencyPair.ExchangeType,
                update.CurrencyPair.MarketType);

            if (config != null && PassesFilters(update, config))
            {
                // Checked before the write below, so it is true only the first time this key
                // passes the filters.
                var isNew = !filteredDict.ContainsKey(update.ScreenerKey);
                filteredDict[update.ScreenerKey] = update;
                filteredResult.Add(update);

                if (config.IsNotificationsEnabled)
                {
                    // Distance appears to be a fraction and is scaled to percent, e.g. 0.004
                    // becomes 0.4, below a threshold of 0.5, so a nearby alert fires; that alert
                    // takes precedence, and at most one alert is raised per update.
                    if (config is {DensityNearbyThreshold: > 0, DensityNearbyThresholdEnabled: true} && update.DistanceFromSpread * 100 < config.DensityNearbyThreshold)
                    {
                        ShowScreenerAlert(update);
                    }
                    else if (isNew && config.NewDensityEnabled)
                    {
                        ShowScreenerNewDensityAlert(update);
                    }
                }
            }
            else
            {
                // A removal is emitted only when the key was actually in the filtered copy, so
                // levels that never passed produce no traffic.
                if (filteredDict.TryRemove(update.ScreenerKey, out _))
                {
                    // ? для ключа есть значение 0, чтобы на клиенте ключ удалился 
                    var remove = new ScreenerUpdate(
                        currencyPair: update.CurrencyPair,
                        priceLevel: update.PriceLevel,
                        priceLevelVolume: 0,
                        baseVolume: update.BaseVolume,
                        distanceFromSpread: update.DistanceFromSpread,
                        foundTimestamp: update.FoundTimestamp,
                        isBuyer: update.IsBuyer,
                        volatility: update.Volatility,
                        delta: update.Delta,
                        deltaTime: update.DeltaTime,
                        densityErosionTime: update.DensityErosionTime,
                        percentageDelta: update.PercentageDelta);

                    filteredResult.Add(remove);
                }
            }
        }
    }

    private void ShowScreenerAlert(in ScreenerUpdate screenerUpdate)
    {
        _handlingNotificationManager.ShowAndAddScreenerAlert(
            currencyPair: screenerUpdate.CurrencyPair,
            distance: (100m * screenerUpdate.DistanceFromSpread)
                .ToString(CultureInfo.InvariantCulture)
                .TrimEnd('0')
                .TrimEnd('.'),
            filters: _screenerGenericConfiguration.FilteredCurrencyPairs,
            notificationType: NotificationType.Screener);
    }

    private void ShowScreenerNewDensityAlert(in ScreenerUpdate screenerUpdate)
    {
        _handlingNotificationManager.ShowAndAddScreenerNewDensityAlert(
            update: screenerUpdate,
            filters: _screenerGenericConfiguration.FilteredCurrencyPairs,
            notificationType: NotificationType.Screener);
    }

    /// <summary>
    /// Empties both copies under the lock; listeners are then told to take a fresh, now empty,
    /// snapshot.
    /// </summary>
    public async Task Clear()
    {
        await _locker.WaitAsync();
        try
        {
            (var rawBids, var rawAsks) = _rawScreener;
            rawBids.Clear();
            rawAsks.Clear();

            (var filteredBids, var filteredAsks) = _filteredScreener;
            filteredBids.Clear();
            filteredAsks.Clear();
        }
        finally
        {
            _locker.Release();
        }

        OnNewSnapshot?.Invoke();
    }

    /// <summary>
    /// Generate new snapshot values from the current raw snapshot by applying current filters.
    /// </summary>
    private void ApplyFiltersAndNotify()
    {
        // The returned task is discarded, so the configuration event returns before the rebuild
        // finishes.
        _ = ApplyFiltersAndNotifyAsync();
    }

    /// <summary>
    /// Asynchronously filters and updates the data snapshots based on the applied filter criteria.
    /// </summary>
    private async Task ApplyFiltersAndNotifyAsync()
    {
        await _locker.WaitAsync();
        try
        {
            FilterSnapshot(_rawScreener.Bids, _filteredScreener.Bids);
            FilterSnapshot(_rawScreener.Asks, _filteredScreener.Asks);
        }
        finally
        {
            _locker.Release();
        }

        OnNewSnapshot?.Invoke();
    }

    /// <summary>
    /// Filters the screener raw dictionary based on predefined criteria and appends the results to the filtered dictionary.
    /// </summary>
    private void FilterSnapshot(
        ConcurrentDictionary<ScreenerKey, ScreenerUpdate> rawDict,
        ConcurrentDictionary<ScreenerKey, ScreenerUpdate> filteredDict)
    {
        // The rebuild raises no OnUpdate entries and no alerts; listeners learn of the change only
        // through OnNewSnapshot afterwards.
        filteredDict.Clear();
        foreach (var kvp in rawDict)
        {
            var update = kvp.Value;
            var config = _screenerGenericConfiguration.GetMarketConfiguration(
                update.CurrencyPair.ExchangeType,
                update.CurrencyPair.MarketType);

            if (PassesFilters(update, config))
            {
                filteredDict[kvp.Key] = update;
            }
        }
    }

    /// <summary>
    /// Evaluates whether the given update satisfies the filter conditions.
    /// </summary>
    private static bool PassesFilters(in ScreenerUpdate update, ScreenerMarketConfiguration? configuration)
    {
        if (configuration == null)
        {
            return false;
        }

        if (!configuration.IsEnabled)
        {
            return false;
        }

        // Either threshold is inclusive, e.g. a volume of 50000 passes a minimum of 50000.
        var volumeFilter = configuration.UseHardcodedVolume
            ? (update.PriceLevelVolume >= (decimal)configuration.HardcodedVolume)
            : (update.PriceLevelVolume >= configuration.MinimalVolume);

        if (!volumeFilter)
        {
            return false;
        }

        // A non-positive limit turns this criterion off, as for the erosion and live-time checks
        // below.
        bool spreadFilter = configuration.MaxDistanceFromSpread <= 0
                            || update.DistanceFromSpread <= configuration.MaxDistanceFromSpread;

        // Passes when the level's erosion time is at least the configured value.
        bool erosionFilter = configuration.DensityErosionTime <= 0
                             || !(update.DensityErosionTime <
                                  configuration.DensityErosionTime);

        // A level becomes visible only after it has existed the configured number of seconds, e.g.
        // found at T with 30 passes once UtcNow reaches T plus 30 seconds.
        bool visibility = configuration.VolumeLiveTime <= 0
                          || update.FoundTimestamp
                              .AddSeconds(
                                  configuration.VolumeLiveTime) <=
                          DateTime.UtcNow;

        // Only the volume check returns early; the other three are all evaluated and combined
        // here.
        return spreadFilter && erosionFilter && visibility;
    }
}
