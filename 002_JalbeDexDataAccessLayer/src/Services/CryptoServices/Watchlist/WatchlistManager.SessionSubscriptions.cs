using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Extensions;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.DataAccessLayer;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Update;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Builder;
using JalbeDex.ApplicationCore.Utilities.Serializers;
using JalbeDex.DataAccessLayer.Services.Caching;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

/// <summary>
/// Manages the lifecycle of watchlists, including loading from and saving to the data access layer,
/// initializing subscriptions for refresh services, and handling user-driven changes to the watchlist contents.
/// </summary>
public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    #region Services

    private readonly IOrderBookRefreshingService _orderBookRefreshingService;
    private readonly ChartKlineWebSocketService _chartKlineWebSocketService;
    private readonly IChartingService           _chartingService;
    private readonly IChartPinningService       _chartPinningService;
    /// <summary>
    /// Kept in each watchlist's service list, so it is also sent filtered-pair refreshes.
    /// </summary>
    private readonly IWatchlistIndexService     _watchlistIndexService; // It refreshes info about pairs (icon url for example) automatically in background

    #endregion

    #region Singletons

    private readonly WatchlistSessionStore _watchlistStore = WatchlistSessionStore.Instance;

    private readonly NetConfigurationSpreadsheetSerializer _serializer;

    private readonly WatchlistSubscriptionCoordinator _subscriptionCoordinator;

    private readonly GlobalPaywall   _globalPaywall;
    private readonly ManagersPaywall _managersPaywall;

    /// <summary>
    /// A thread-safe collection of watchlist models whose currency pairs are currently indexed for chart data requests.
    /// </summary>
    /// <remarks>
    /// This dictionary tracks which watchlist filters are active and should receive updates when currency pair charting changes.
    /// The collection is initialized during the initialization phase and managed throughout the service's lifecycle.
    /// </remarks>
    private readonly ModelIndex<JalbeDex.ApplicationCore.Primitives.Models.Watchlist.WatchlistModel, List<IWatchlistRefreshService>> _chartRequestIndex = [];

    #endregion

    /// <summary>
    /// Stops tracking a pair on the chart if chart pinning is enabled for the currently active session.
    /// </summary>
    /// <param name="pair">The currency pair to remove from the chart.</param>
    public void RemovePairFromChart(CurrencyPair pair)
    {
        var activeWatchlist = _watchlistStore.ActiveSession?.ActiveWatchlist;
        // Pinned charts follow removals only for the active watchlist of the active session, and
        // only when pinning is on; in any other case nothing happens.
        if (activeWatchlist is not null && activeWatchlist.IsChartPinningEnabled)
            _chartPinningService.FollowChanges(activeWatchlist, CurrencyPairChangeInfo.Removed(pair));
    }

    /// <summary>
    /// Stops tracking multiple pairs on the chart if chart pinning is enabled for the currently active session.
    /// </summary>
    /// <param name="pairs">The currency pairs to remove from the chart.</param>
    public void RemovePairsFromChart(IReadOnlyList<CurrencyPair> pairs)
    {
        var activeWatchlist = _watchlistStore.ActiveSession?.ActiveWatchlist;
        // Pinning state is read once for the whole batch, and every pair is then sent as its own
        // removal change.
        if (activeWatchlist is null || !activeWatchlist.IsChartPinningEnabled) return;
        foreach (var pair in pairs)
            _chartPinningService.FollowChanges(activeWatchlist, CurrencyPairChangeInfo.Removed(pair));
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the WatchlistManager class with the required services and dependencies.
    /// </summary>
    /// <param name="orderBookRefreshingService">The service responsible for refreshing order book data.</param>
    /// <param name="watchlistIndexService">The service that indexes and manages watchlist information.</param>
    /// <param name="serializer">The serializer used for configuration spreadsheet operations.</param>
    /// <param name="chartKlineWebSocketService">The WebSocket service for chart kline data streaming.</param>
    /// <param name="chartingService">The service that handles chart data and updates.</param>
    /// <param name="chartPinningService">The service that manages pinned chart positions.</param>
    /// <param name="subscriptionCoordinator">The coordinator that manages watchlist subscriptions.</param>
    /// <param name="globalPaywaller">The global paywall service used to enforce USDT pair limits.</param>
    /// <param name="managersPaywaller">The per-feature paywall service used to gate the manager's capabilities.</param>
    public WatchlistManager(IOrderBookRefreshingService    orderBookRefreshingService
                          , IWatchlistIndexService         watchlistIndexService
                          , NetConfigurationSpreadsheetSerializer       serializer
                          , ChartKlineWebSocketService     chartKlineWebSocketService
                          , IChartingService               chartingService
                          , IChartPinningService           chartPinningService
                          , WatchlistSubscriptionCoordinator subscriptionCoordinator
                          , IGlobalPaywaller               globalPaywaller
                          , IManagersPaywaller             managersPaywaller)
    {
        _orderBookRefreshingService  = orderBookRefreshingService;
        _watchlistIndexService      = watchlistIndexService;
        _serializer                  = serializer;
        _chartKlineWebSocketService  = chartKlineWebSocketService;
        _chartingService             = chartingService;
        _chartPinningService         = chartPinningService;
        _subscriptionCoordinator     = subscriptionCoordinator;
        _globalPaywall               = globalPaywaller.Payload;
        _managersPaywall             = managersPaywaller.Payload;

        // Start each service enabled or disabled according to the current paywall state; later
        // changes arrive through the Changed handlers wired below.
        _orderBookRefreshingService.IsEnabled = _managersPaywall.OrderBooksRefreshingEnabled;
        _chartKlineWebSocketService.IsEnabled = _managersPaywall.PairProvidersEnabled;
        _chartingService.IsEnabled            = _managersPaywall.PairProvidersEnabled;

        // These handlers keep the paywall objects referring to this manager, so Dispose is
        // expected to detach them.
        _globalPaywall.Changed   += OnGlobalPaywallChanged;
        _managersPaywall.Changed += OnManagersPaywallChanged;
    }

    #endregion

    /// <summary>
    /// Initializes the service asynchronously in a background thread.
    /// </summary>
    protected override async Task Initialize()
        // Running in a background thread to avoid blocking the UI thread
        => await Task.Run(ExecuteSubscriptionLogicAsync);

    private async Task ExecuteSubscriptionLogicAsync()
    {
        // Wait for every refresh service and the session store to be ready, so that subscriptions
        // below do not run against services still initializing.
        await _orderBookRefreshingService.InitCompleted;
        await _chartKlineWebSocketService.InitCompleted;
        await _chartingService.InitCompleted;
        await _watchlistIndexService.InitCompleted;
        await _watchlistStore.InitCompleted;

        var sessions = _watchlistStore.Sessions;
        foreach (var session in sessions)
            foreach (var watchlist in session.Watchlists)
            {
                try
                {
                    // Subscribe globally before registering the watchlist in the index; if any
                    // step fails, the catch block undoes the global subscription.
                    await _subscriptionCoordinator.SubscribeGlobally(watchlist);

                    // Register the services that receive this watchlist's pairs. The charting
                    // service is not in this list, so it is not sent filtered refreshes from here.
                    _chartRequestIndex[watchlist]
                        = [ _orderBookRefreshingService
                          , _chartKlineWebSocketService
                          , _watchlistIndexService ];

                    await SubscribeAndRefreshFilteredAsync(watchlist);
                }
                catch (Exception ex)
                {
                    // Errors are logged and do not stop the loop, so one faulty watchlist never
                    // prevents the rest from loading.
                    Log.Error($"Error processing watchlist {watchlist.Id}: {ex.Message}" + Environment.NewLine
                              + ex.StackTrace + Environment.NewLine
                              + (ex.InnerException?.Message ?? ""));

                    // Roll back the global subscription so a watchlist that failed partway leaves
                    // no pairs subscribed for it.
                    await _subscriptionCoordinator.UnsubscribeGlobally(watchlist);
                }
            }
    }

    /// <summary>
    /// Called when a watchlist session has finished its initial population.
    /// </summary>
    /// <param name="sessionModel">The watchlist session that has finished initializing.</param>
    public override void CompleteSubscriptionsFor(WatchlistSessionModel? sessionModel)
    {
        base.CompleteSubscriptionsFor(sessionModel);
    }

    /// <summary>
    /// Updates the filter for the specified watchlist and re-subscribes to refresh services.
    /// </summary>
    /// <param name="watchlist">The watchlist to update the filter for.</param>
    public async Task UpdateFilter(WatchlistModel watchlist)
    {
        // Watchlists that are not in the index either failed setup or have not finished it, so
        // filter changes are ignored for them.
        if (!_chartRequestIndex.TryGetValue(watchlist, out var services))
            return;

        // The index snapshot is only requested while filtering is on; with filtering off a null
        // snapshot is passed to ApplyFiltering.
        var resolved = watchlist.IsFilteringEnabled
                           ? await _watchlistIndexService.SubscribeAndGetSnapshot(watchlist)
                           : null;

        var filteredCurrencyPairs = ApplyFiltering(watchlist, resolved);

        // Take a copy of the displayed pairs before ApplyFilteredPairs runs, so that the pairs
        // shown under the old filter can still be unsubscribed once the watchlist has changed.
        var currencyPairsToUnsubscribe = watchlist.DisplayedCurrencyPairs.ToList();
        ApplyFilteredPairs(watchlist, filteredCurrencyPairs);

        foreach (var service in services)
        {
            // For each service, unsubscribe the old displayed pairs before subscribing the new
            // ones, so a pair kept by both filters ends up subscribed rather than removed.
            await _chartPinningService.Unsubscribe(currencyPairsToUnsubscribe, service);
            await _chartPinningService.Subscribe(watchlist.DisplayedCurrencyPairs, service);
            // A copy of the filtered pairs is passed, so later edits to the watchlist collection
            // do not change the list the service received.
            service.RefreshFiltered(watchlist.FilteredCurrencyPairs.ToList());
        }
    }

    /// <summary>
    /// Subscribes to and refreshes all services registered for the given watchlist's filtered pairs.
    /// </summary>
    private async Task SubscribeAndRefreshFilteredAsync(WatchlistModel watchlist)
    {
        if (!_chartRequestIndex.TryGetValue(watchlist, out var services))
            return;

        // With filtering off, DisplaySource is used as it stands; with filtering on, the watchlist
        // is subscribed to the index service before its snapshot is filtered.
        var filteredCurrencyPairs = watchlist.IsFilteringEnabled
                                        ? ApplyFiltering(watchlist, await _watchlistIndexService.SubscribeAndGetSnapshot(watchlist))
                                        : watchlist.DisplaySource;

        ApplyFilteredPairs(watchlist, filteredCurrencyPairs);

        foreach (var service in services)
        {
            await _chartPinningService.Subscribe(watchlist.DisplayedCurrencyPairs, service);
            service.RefreshFiltered(watchlist.FilteredCurrencyPairs.ToList());
        }
    }

    /// <summary>
    /// Materializes <paramref name="filteredCurrencyPairs"/> into the watchlist's
    /// <see cref="JalbeDex.ApplicationCore.Primitives.Models.Watchlist.WatchlistModel.FilteredCurrencyPairs"/>
    /// collection (replaces existing contents) and raises the collection-changed event.
    /// </summary>
    private static void ApplyFilteredPairs(WatchlistModel watchlist, IReadOnlyList<CurrencyPair> filteredCurrencyPairs)
    {
        // The filtered pairs are replaced in place rather than swapped for a new collection, so
        // anything holding a reference to the collection sees the new contents.
        watchlist.FilteredCurrencyPairs.Clear();

        foreach (var pair in filteredCurrencyPairs)
            watchlist.FilteredCurrencyPairs.Add(pair);

        // Changes are raised once after the whole refill, so listeners see the final list and not
        // each intermediate step.
        watchlist.FilteredCurrencyPairs.RaiseCollectionChanged();
    }

    /// <summary>
    /// Handles the event when currency pairs are added to the watchlist source and subscribes them to refresh services if the manager is active.
    /// </summary>
    /// <param name="watchlist">The watchlist to which the pairs were added.</param>
    /// <param name="addedCurrencyPairs">The currency pairs that were added to the watchlist.</param>
    public async Task OnCurrencyPairsAdded(WatchlistModel watchlist, IReadOnlyList<CurrencyPair> addedCurrencyPairs)
    {
        await _subscriptionCoordinator.SubscribeGlobally(watchlist, [.. addedCurrencyPairs]);

        if (watchlist.IsChartPinningEnabled)
            foreach (var pair in addedCurrencyPairs)
                _chartPinningService.FollowChanges(watchlist, CurrencyPairChangeInfo.Added(pair));

        // Pairs are subscribed globally and pinned even when the watchlist is not indexed; only
        // the per-service subscribe and refresh steps need the index entry.
        if (!_chartRequestIndex.TryGetValue(watchlist, out var services)) return;

        // All services subscribe to the added pairs before any of them refreshes, so no refresh
        // runs ahead of its subscriptions.
        foreach (var service in services)
            await service.Subscribe(addedCurrencyPairs);

        foreach (var service in services)
            service.RefreshFiltered(watchlist.FilteredCurrencyPairs);
    }

    /// <summary>
    /// Handles the event in which rows were inserted into the watchlist.
    /// </summary>
    /// <param name="watchlist">The watchlist into which the rows were inserted.</param>
    /// <param name="insertedIndex">The index of the first inserted row (0-based).</param>
    /// <param name="insertedCount">The number of rows inserted.</param>
    /// <param name="filteredPairs">The filtered pairs for the watchlist span.</param>
    public async Task OnRowsInserted(WatchlistModel watchlist, int insertedIndex, int insertedCount, IReadOnlyList<CurrencyPair> filteredPairs)
    {
        if (!_chartRequestIndex.TryGetValue(watchlist, out var services)) return;

        if (watchlist.IsFilteringEnabled)
        {
            var newlyAdded  = new List<CurrencyPair>();
            // A set of the pairs already filtered, so each inserted pair is checked against it in
            // constant time and pairs already present are not subscribed a second time.
            var existingSet = new HashSet<CurrencyPair>(watchlist.FilteredCurrencyPairs);
            // Only pairs inside the inserted span and within filteredPairs are checked; the bound
            // on filteredPairs.Count stops an insert count that runs past the list from indexing
            // out of range.
            for (int i = insertedIndex; i < insertedIndex + insertedCount && i < filteredPairs.Count; i++)
                if (!existingSet.Contains(filteredPairs[i]))
                    newlyAdded.Add(filteredPairs[i]);

            if (newlyAdded.Count > 0)
            {
                // Services subscribe to the new pairs before the filtered collection changes, so
                // the collection-changed event never names a pair that a service has not yet
                // subscribed.
                foreach (var service in services)
                    await service.Subscribe(newlyAdded);

                // Only the newly added pairs are inserted at insertedIndex, so the filtered
                // collection grows by newlyAdded.Count entries.
                watchlist.FilteredCurrencyPairs.InsertRange(insertedIndex, newlyAdded);
                watchlist.FilteredCurrencyPairs.RaiseCollectionChanged();
            }

            var changedPairs = GetDisplaySource(watchlist, new ReadOnlyCollection<CurrencyPair>(filteredPairs.ToList()));

            foreach (var service in services)
                service.RefreshFiltered(new ReadOnlyCollection<CurrencyPair>(changedPairs.ToList()));
        }
        else
        {
            // With filtering off, each inserted pair is inserted at its index and subscribed one at a time
            // through the global coordinator; the index services are not called on this path.
            for (int i = insertedIndex; i < insertedIndex + insertedCount && i < filteredPairs.Count; i++)
            {
                watchlist.FilteredCurrencyPairs.Insert(i, filteredPairs[i]);
                await _subscriptionCoordinator.SubscribeGlobally(watchlist, filteredPairs[i]);
            }
            watchlist.FilteredCurrencyPairs.RaiseCollectionChanged();
        }
    }
}
