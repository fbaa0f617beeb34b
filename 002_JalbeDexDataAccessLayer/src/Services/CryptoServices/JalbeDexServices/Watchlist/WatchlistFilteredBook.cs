/*
 * Keeps the screener metrics of trading currency pairs as socket messages arrive, and tracks which
 * pairs pass the enabled thresholds of each subscribed watchlist. ProcessWatchlistUpdate applies a
 * batch through Update. Update writes metrics onto each pair and records it in the book. It starts
 * funding quotes for futures pairs when any subscriber filters by funding. It also moves each pair
 * into or out of every subscriber's current set, and the added and removed deltas are then raised
 * through OnUpdate. SubscribeAndGetSnapshot registers a watchlist and fills its set from pairs
 * already in the book, while the Clear overloads release funding subscriptions and drop pairs.
 * Every public path that reads or changes the book, the funding maps or the subscriber sets goes
 * through UpdateLock, so these calls run one at a time.
 */
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using System.Collections.Concurrent;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;

public class WatchlistFilteredBook(
    WatchlistGenericConfiguration watchlistGenericConfiguration,
    IHandlingNotificationManager handlingNotificationManager,
    IFundingService fundingService,
    WatchlistNotifier watchlistNotifier,
    JalbeDex.DataAccessLayer.Services.CryptoServices.Common.PriceUpdater priceUpdater)
{
    private readonly WatchlistGenericConfiguration WatchlistGenericConfiguration = watchlistGenericConfiguration;
    private readonly IHandlingNotificationManager HandlingNotificationManager = handlingNotificationManager;
    /// <summary>
    /// Supplies both the funding quote subscriptions and the current funding rate that IsCandidate
    /// reads.
    /// </summary>
    private readonly IFundingService FundingService = fundingService;
    /// <summary>
    /// Told about each pair whose metrics change or whose IsUpdating flag is reset.
    /// </summary>
    private readonly WatchlistNotifier WatchlistNotifier = watchlistNotifier;
    private readonly JalbeDex.DataAccessLayer.Services.CryptoServices.Common.PriceUpdater priceUpdater = priceUpdater;

    /// <summary>
    /// An initial count of 1 makes this an awaitable mutual-exclusion lock. It is not reentrant, so
    /// code holding it must not call another method of this class that takes it.
    /// </summary>
    private readonly SemaphoreSlim UpdateLock = new(1);

    /// <summary>
    /// Every trading pair that has received metrics. Snapshots, the group lookup and the flag
    /// resets in both Clear overloads all read from it.
    /// </summary>
    private readonly HashSet<CurrencyPair> modifiedCurrencyPair = [];
    /// <summary>
    /// Maps an account-mode exchange to the one futures pair whose funding quotes were subscribed
    /// on that exchange's behalf.
    /// </summary>
    private readonly Dictionary<CommonExchangeType, CurrencyPair> applyingFundingPerExchanges = [];
    /// <summary>
    /// Futures pairs of the other exchanges, whose funding quotes were subscribed one pair at a
    /// time.
    /// </summary>
    private readonly HashSet<CurrencyPair> applyingFunding = [];

    /// <summary>
    /// For each watchlist, current holds the pairs that pass its checks now. Added and removed
    /// collect changes to current until ProcessWatchlistUpdate dispatches and clears them.
    /// </summary>
    private readonly ConcurrentDictionary<WatchlistModel,
        (HashSet<CurrencyPair> current, HashSet<CurrencyPair> added, HashSet<CurrencyPair> removed)> subscribers = new();

    /// <summary>
    /// Each check passes when its flag is off or the metric meets its bound. All are lower bounds
    /// except BtcCorrelation, which must be at or below its threshold. ImpulsePercent is compared
    /// by absolute value, so an impulse of -4 passes a threshold of 3.
    /// </summary>
    private static readonly List<Func<ScreenerMetrics, IWatchlistMetricsConfigurable, IWatchlistEnabledMetricsConfigurable, bool>> ThresholdChecks =
    [
        (m, c, e) => !e.PriceThresholdEnabled || m.LatestCandlePrice >= c.PriceThreshold,
        (m, c, e) => !e.Volume24hThresholdEnabled || m.Volume24h >= c.Volume24hThreshold,
        (m, c, e) => !e.NatrThresholdEnabled || m.Natr >= c.NatrThreshold,
        (m, c, e) => !e.BtcCorrelationThresholdEnabled || m.BtcCorrelation <= c.BtcCorrelationThreshold,
        (m, c, e) => !e.RelativeVolumeThresholdEnabled || m.RelativeVolume >= c.RelativeVolumeThreshold,
        (m, c, e) => !e.MinChangePercent1hEnabled || m.ChangePercent1h >= c.MinChangePercent1h,
        (m, c, e) => !e.MinChangePercent4hEnabled || m.ChangePercent4h >= c.MinChangePercent4h,
        (m, c, e) => !e.MinChangePercent24hEnabled || m.ChangePercent24h >= c.MinChangePercent24h,
        (m, c, e) => !e.VolatilityThresholdEnabled || m.Volatility >= c.VolatilityThreshold,
        (m, c, e) => !e.VolatilityExpandThresholdEnabled || m.VolatilityExpand >= c.VolatilityExpandThreshold,
        (m, c, e) => !e.ImpulsePercentThresholdEnabled || Math.Abs(m.ImpulsePercent) >= c.ImpulsePercentThreshold,
        (m, c, e) => !e.Trades5mThresholdEnabled || m.Trades5m >= c.Trades5mThreshold,
        (m, c, e) => !e.Trades1hThresholdEnabled || m.Trades1h >= c.Trades1hThreshold,
        (m, c, e) => !e.Trades4hThresholdEnabled || m.Trades4h >= c.Trades4hThreshold,
        (m, c, e) => !e.Trades24hThresholdEnabled || m.Trades24h >= c.Trades24hThreshold,
        (m, c, e) => !e.VolumeExpandThresholdEnabled || m.VolumeExpand >= c.VolumeExpandThreshold
    ];
    /// <summary>
    /// Releases both the per-exchange and the per-pair funding subscriptions, then empties the
    /// book. Each pair with metrics has IsUpdating reset and is reported to WatchlistNotifier.
    /// Subscribers and their sets are left as they are.
    /// </summary>
    public async Task Clear()
    {
        await UpdateLock.WaitAsync();
        try
        {
            foreach (var kvp in applyingFundingPerExchanges.Values) // CurrencyPair
            {
                FundingService.UnsubscribeFundingQuotesOnly(kvp);
            }
            applyingFundingPerExchanges.Clear();

            foreach (var cp in applyingFunding) // HashSet<CurrencyPair>
            {
                FundingService.UnsubscribeFundingQuotesOnly(cp);
            }
            applyingFunding.Clear();

            foreach (var cp in modifiedCurrencyPair)
            {
                if (cp.ScreenerMetrics != null)
                {
                    cp.ScreenerMetrics.IsUpdating = false;
                    WatchlistNotifier.Modified(cp);
                }
            }
            modifiedCurrencyPair.Clear();
        }
        finally
        {
            UpdateLock.Release();
        }
    }
    /// <summary>
    /// Does the same clean-up as Clear(), but only for entries whose exchange and market type are
    /// absent from subscriptions; entries on listed markets keep their funding and stay in the
    /// book. An empty list clears everything. Example: with only Bitget futures listed, an OKX
    /// futures funding entry is unsubscribed and removed, while a Bitget futures pair stays.
    /// </summary>
    public async Task Clear(IReadOnlyList<ExchangeAndMarketTypeKey> subscriptions)
    {
        // Converted to a set so that each membership test in the three filters below is a hash
        // lookup.
        var subsHashSet = subscriptions.ToHashSet();

        await UpdateLock.WaitAsync();
        try
        {
            // 1. Очищаем applyingFundingPerExchanges точечно
            var exchangesToClear = applyingFundingPerExchanges
                .Where(kvp => !subsHashSet.Contains(new ExchangeAndMarketTypeKey(kvp.Value.ExchangeType, kvp.Value.MarketType)))
                .Select(kvp => kvp.Key)
                .ToList();

            // The keys are collected into a list first, because removing from the dictionary while
            // enumerating it would throw.
            foreach (var exKey in exchangesToClear)
            {
                var cp = applyingFundingPerExchanges[exKey];
                FundingService.UnsubscribeFundingQuotesOnly(cp);
                applyingFundingPerExchanges.Remove(exKey);
            }

            // 2. Очищаем applyingFunding точечно
            var fundingToClear = applyingFunding
                .Where(cp => !subsHashSet.Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)))
                .ToList();

            foreach (var cp in fundingToClear)
            {
                FundingService.UnsubscribeFundingQuotesOnly(cp);
                applyingFunding.Remove(cp);
            }

            // 3. Очищаем modifiedCurrencyPair точечно
            var modifiedToClear = modifiedCurrencyPair
                .Where(cp => !subsHashSet.Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)))
                .ToList();

            // A pair dropped from the book gets the same flag reset and notification as in
            // Clear(), though its metrics object stays attached to the pair.
            foreach (var cp in modifiedToClear)
            {
                if (cp.ScreenerMetrics != null)
                {
                    cp.ScreenerMetrics.IsUpdating = false;
                    WatchlistNotifier.Modified(cp);
                }
                modifiedCurrencyPair.Remove(cp);
            }
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    public PropertyChangedSignal PropertyChanged { get; } = new();

    /// <summary>
    /// True while a watchlist's filtered pairs are being rebuilt.
    /// </summary>
    public bool IsFiltering
    {
        get => isFiltering;
        // Raising with settled set to the inverse of value marks the end of filtering as the
        // settled state.
        set
        {
            isFiltering = value;
            PropertyChanged.Raise(nameof(IsFiltering), settled: !value);
        }
    }
    private bool isFiltering;

    /// <summary>
    /// Markets added to the watchlist's own ones by the side-panel adders.
    /// </summary>
    public List<ExchangeAndMarketTypeKey> AdditionalCryptoExchangeAndMarketKeys { get; } = [];

    /// <summary>
    /// Added pairs join the watchlist's filtered pairs once, removed pairs leave them.
    /// </summary>
    public async Task UpdateFilteredBook(WatchlistModel watchlistModel, IReadOnlyList<CurrencyPair>? added, IReadOnlyList<CurrencyPair>? removed)
    {
        await UpdateLock.WaitAsync();
        try
        {
            // A null added list counts as empty. The Contains check keeps each pair in the list
            // once, even if added repeats it.
            foreach (var cp in added ?? [])
            {
                if (!watchlistModel.FilteredCurrencyPairs.Contains(cp))
                    watchlistModel.FilteredCurrencyPairs.Add(cp);
            }

            // Matches only a non-null list with at least one item. RemoveAll drops every
            // occurrence of each listed pair.
            if (removed is { Count: > 0 })
                watchlistModel.FilteredCurrencyPairs.RemoveAll(removed.Contains);
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    /// <summary>
    /// True when the book holds a pair of the group's exchange on one of its enabled markets; the
    /// first such pair is handed out.
    /// </summary>
    public bool DoesGroupHaveAtLeastOneCryptoCurrencyPair(IGrouping<CommonExchangeType, ExchangeAndMarketTypeKey> group,
        HashSet<ExchangeAndMarketTypeKey> enabledKeys, out CurrencyPair? currencyPair)
    {
        // A synchronous Wait, so the calling thread is blocked until the lock is free.
        UpdateLock.Wait();
        try
        {
            // A pair matches only if its exchange equals the group key and its exchange-and-market
            // key is in both the group and enabledKeys. Example: for an OKX group and enabledKeys
            // holding OKX futures, an OKX spot pair is skipped and an OKX futures pair is
            // returned. The book is a HashSet, so which of several matches comes first is not
            // defined.
            currencyPair = modifiedCurrencyPair.FirstOrDefault(cp =>
            {
                var key = new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType);
                return cp.ExchangeType == group.Key && group.Contains(key) && enabledKeys.Contains(key);
            });
            return currencyPair != null;
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    /// <summary>
    /// When a watchlist's markets change, its filtered pairs are rebuilt from the book and cut to
    /// the markets still enabled.
    /// </summary>
    public async Task WatchlistModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any other sender or property name is ignored, so only changes to enabled or disabled
        // markets trigger a rebuild.
        if (sender is not WatchlistModel watchlistModel
            || e.PropertyName is not (nameof(WatchlistModel.DisabledMarketTypeKeys) or nameof(WatchlistModel.EnabledExchangeAndMarketTypeKeys)))
        {
            return;
        }

        // Resubscribing resets this watchlist's sets, so deltas raised afterwards are measured
        // against this fresh snapshot.
        var snapshot = await SubscribeAndGetSnapshot(watchlistModel);
        // Keeps only pairs whose exchange and market are enabled. This assignment happens after
        // SubscribeAndGetSnapshot has released the lock.
        watchlistModel.FilteredCurrencyPairs = snapshot
            .Where(cp => watchlistModel.EnabledExchangeAndMarketTypeKeys.Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)))
            .ToList();
    }

    public async Task<List<CurrencyPair>> SubscribeAndGetSnapshot(WatchlistModel subscriber)
    {
        await UpdateLock.WaitAsync();
        try
        {
            // The stored tuple references the three sets, so clearing them resets the entry in
            // subscribers without replacing it. Any pending added or removed pairs are discarded.
            if (subscribers.TryGetValue(subscriber, out var existing))
            {
                existing.current.Clear();
                existing.added.Clear();
                existing.removed.Clear();
            }
            else
            {
                existing = ([], [], []);
                subscribers.TryAdd(subscriber, existing);
            }

            // Hydrate from currently applying metrics
            foreach (var cp in modifiedCurrencyPair)
            {
                // The watchlist serves as both the threshold values and the enabled flags. Pairs
                // still without metrics are skipped.
                if (cp.ScreenerMetrics != null && IsCandidate(cp, cp.ScreenerMetrics, subscriber, subscriber))
                {
                    existing.current.Add(cp);
                }
            }

            // Returns a new list, so the caller never holds the live current set.
            return [.. existing.current];
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    public async Task Unsubscribe(WatchlistModel subscriber)
    {
        await UpdateLock.WaitAsync();
        try
        {
            // An unknown watchlist is ignored. A removed entry has its sets emptied.
            if (subscribers.TryRemove(subscriber, out var removed))
            {
                removed.current.Clear();
                removed.added.Clear();
                removed.removed.Clear();
            }
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    /// <summary>
    /// Added or Removed is null when that set was empty for the subscriber; otherwise the handler
    /// receives a copy.
    /// </summary>
    public event Func<(WatchlistModel Subscriber, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task>? OnUpdate;

    public async Task ProcessWatchlistUpdate(IReadOnlyList<MappedWatchlistSocketInternalMessage> updates)
    {
        await UpdateLock.WaitAsync();
        try
        {
            // Update only fills the pending sets, and they are dispatched below after the whole
            // batch is applied, so each subscriber gets at most one event per batch.
            Update(updates);
            foreach (var kvp in subscribers)
            {
                var sub = kvp.Value;
                if (sub.added.Count > 0 || sub.removed.Count > 0)
                {
                    // The handler is invoked while UpdateLock is held, and its returned task is
                    // not awaited here.
                    OnUpdate?.Invoke((kvp.Key, sub.added.Count > 0 ? [.. sub.added] : null, sub.removed.Count > 0 ? [.. sub.removed] : null));
                    // Clearing after dispatch reports each change once, while current keeps the
                    // membership for the next batch.
                    sub.added.Clear();
                    sub.removed.Clear();
                }
            }
        }
        finally
        {
            UpdateLock.Release();
        }
    }

    private void Update(IReadOnlyList<MappedWatchlistSocketInternalMessage> currencyPairs)
    {
        foreach (var filteredCurrencyPair in currencyPairs)
        {
            // A message for a pair that is not trading is skipped entirely: no metrics, no book
            // entry and no subscriber change.
            if (filteredCurrencyPair.CurrencyPair.IsTrading)
            {
                // Initialize and notify
                if (filteredCurrencyPair.CurrencyPair.ScreenerMetrics == null)
                {
                    // A pair seen for the first time gets a new metrics object. Later messages
                    // refresh that same object through Initialize with the same eighteen values.
                    filteredCurrencyPair.CurrencyPair.ScreenerMetrics = new ScreenerMetrics(
                        filteredCurrencyPair.Message.Natr, filteredCurrencyPair.Message.BtcCorrelation, filteredCurrencyPair.Message.RelativeVolume,
                        filteredCurrencyPair.Message.LatestCandleVolume, filteredCurrencyPair.Message.LatestCandlePrice, filteredCurrencyPair.Message.Volume24h,
                        filteredCurrencyPair.Message.AverageVolume, filteredCurrencyPair.Message.ChangePercent1h, filteredCurrencyPair.Message.ChangePercent4h,
                        filteredCurrencyPair.Message.ChangePercent24h, filteredCurrencyPair.Message.Volatility, filteredCurrencyPair.Message.VolatilityExpand,
                        filteredCurrencyPair.Message.ImpulsePercent, filteredCurrencyPair.Message.Trades5m, filteredCurrencyPair.Message.Trades1h,
                        filteredCurrencyPair.Message.Trades4h, filteredCurrencyPair.Message.Trades24h, filteredCurrencyPair.Message.VolumeExpand);
                }
                else
                {
                    filteredCurrencyPair.CurrencyPair.ScreenerMetrics.Initialize(
                        filteredCurrencyPair.Message.Natr, filteredCurrencyPair.Message.BtcCorrelation, filteredCurrencyPair.Message.RelativeVolume,
                        filteredCurrencyPair.Message.LatestCandleVolume, filteredCurrencyPair.Message.LatestCandlePrice, filteredCurrencyPair.Message.Volume24h,
                        filteredCurrencyPair.Message.AverageVolume, filteredCurrencyPair.Message.ChangePercent1h, filteredCurrencyPair.Message.ChangePercent4h,
                        filteredCurrencyPair.Message.ChangePercent24h, filteredCurrencyPair.Message.Volatility, filteredCurrencyPair.Message.VolatilityExpand,
                        filteredCurrencyPair.Message.ImpulsePercent, filteredCurrencyPair.Message.Trades5m, filteredCurrencyPair.Message.Trades1h,
                        filteredCurrencyPair.Message.Trades4h, filteredCurrencyPair.Message.Trades24h, filteredCurrencyPair.Message.VolumeExpand);
                }

                WatchlistNotifier.Modified(filteredCurrencyPair.CurrencyPair);
                modifiedCurrencyPair.Add(filteredCurrencyPair.CurrencyPair);
                // Funding quotes are needed only while some subscribed watchlist has its funding
                // threshold on. This is checked again for each message.
                bool hasSubscribers = subscribers.Any(s => s.Key.FundingThresholdEnabled);
                if (filteredCurrencyPair.CurrencyPair.MarketType == MarketType.Futures && hasSubscribers)
                {
                    TryUpdateFunding(filteredCurrencyPair.CurrencyPair);
                }

                // Evaluate candidacy for each subscriber
                foreach (var subscriberKvp in subscribers)
                {
                    var subscriber = subscriberKvp.Key;
                    var (allCurrent, addedBox, removedBox) = subscriberKvp.Value;

                    // Example: a pair already in a watchlist's current set that now fails is
                    // removed from current and queued in removedBox. A pair that passes and was
                    // already current changes nothing.
                    bool qualifies = IsCandidate(filteredCurrencyPair.CurrencyPair, filteredCurrencyPair.CurrencyPair.ScreenerMetrics, subscriber, subscriber);
                    if (qualifies)
                    {
                        if (allCurrent.Add(filteredCurrencyPair.CurrencyPair))
                        {
                            addedBox.Add(filteredCurrencyPair.CurrencyPair);
                        }
                    }
                    else
                    {
                        if (allCurrent.Remove(filteredCurrencyPair.CurrencyPair))
                        {
                            removedBox.Add(filteredCurrencyPair.CurrencyPair);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks run in list order and stop at the first failure. Example: with Natr enabled at
    /// threshold 2, a pair whose Natr is 1.5 fails the third check, so funding is never read.
    /// </summary>
    private bool IsCandidate(CurrencyPair cp, ScreenerMetrics m, IWatchlistMetricsConfigurable config, IWatchlistEnabledMetricsConfigurable enabled)
    {
        // Common thresholds via loop
        foreach (var check in ThresholdChecks)
        {
            if (!check(m, config, enabled))
            {
                return false;
            }
        }

        // Funding-dependent threshold (Futures-only)
        if (!enabled.FundingThresholdEnabled)
        {
            return true;
        }

        // While the funding threshold is on, non-futures pairs never qualify, and a futures pair
        // with no funding from FundingService also fails.
        if (cp.MarketType != MarketType.Futures)
        {
            return false;
        }

        var funding = FundingService.GetFunding(cp);
        if (funding is null)
        {
            return false;
        }

        // The rate is compared as a percentage and by magnitude. A rate of -0.0005 becomes 0.05,
        // which passes a threshold of 0.03 but not one of 0.1.
        return Math.Abs(funding.Rate) * 100m >= config.FundingThreshold;
    }

    /// <summary>
    /// OKX and Bitget get one funding subscription per exchange instead of one per pair.
    /// </summary>
    private static bool IsAccountMode(CommonExchangeType exchangeType)
    {
        return exchangeType is CommonExchangeType.OKX or CommonExchangeType.Bitget;
    }

    /// <summary>
    /// For account-mode exchanges, the first futures pair seen becomes the exchange's subscription
    /// and later pairs of that exchange add nothing. For other exchanges, each futures pair is
    /// subscribed once, since HashSet.Add returns false for a pair already present.
    /// </summary>
    private void TryUpdateFunding(CurrencyPair currencyPair)
    {
        if (IsAccountMode(currencyPair.ExchangeType))
        {
            if (applyingFundingPerExchanges.ContainsKey(currencyPair.ExchangeType))
            {
                return;
            }

            applyingFundingPerExchanges[currencyPair.ExchangeType] = currencyPair;
            FundingService.SubscribeFundingQuotesOnly(currencyPair);
        }
        else
        {
            if (applyingFunding.Add(currencyPair))
            {
                FundingService.SubscribeFundingQuotesOnly(currencyPair);
            }
        }
    }
}
