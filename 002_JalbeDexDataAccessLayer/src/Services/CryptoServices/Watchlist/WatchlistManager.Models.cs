/*
 * Keeps the set of watchlist models and their supporting work in step with each other. It tracks
 * refresh services per model, creates, resets and removes watchlists, attaches filter event
 * handlers, and subscribes or unsubscribes socket streams for currency pairs when access changes.
 * Changes to WatchlistModels are marshalled through Executor.UseMainThread, while socket and
 * refresh teardown run asynchronously. On reload, the previous session is loaded under
 * loadingLock. OnWatchlistModelsChanged then makes sure a model exists, subscribes each model,
 * starts the refresh services and finally runs LoadWatchlist.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using System.Collections.Concurrent;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    /// <summary>
    /// canStart is true only when the model had no service list yet, so the caller starts
    /// refreshing once per model. Adding the same service again changes nothing.
    /// </summary>
    void AddActiveRefreshService(WatchlistModel model, IWatchlistRefreshService service, out bool canStart)
    {
        canStart = false;

        if (!refreshServices.TryGetValue(model, out var list))
        {
            list = [];
            refreshServices.TryAdd(model, list);
            canStart = true;
        }

        if (list.Contains(service)) return;
        list.Add(service);
    }

    /// <summary>
    /// shouldStop is true only when this removal empties the model's list. The entry is then
    /// dropped, so the next add reports canStart again. An unknown model leaves shouldStop false.
    /// </summary>
    void RemoveActiveRefreshService(WatchlistModel model, IWatchlistRefreshService service, out bool shouldStop)
    {
        shouldStop = false;

        if (!refreshServices.TryGetValue(model, out var list)) return;
        list.Remove(service);

        if (list.Count != 0) return;
        refreshServices.TryRemove(model, out _);
        shouldStop = true;
    }

    // Preferences has event handler subscriptions, so it needs a reset here as well
    public void ResetWatchlists()
    {
        // Handlers are detached before the collection is swapped so the old models stop reaching
        // this manager.
        Executor.UseMainThread(() => UnsubscribePreferenceChanged(WatchlistModels));
        // This snapshot is needed because the old models are removed below but still need their
        // sockets and refresh services torn down.
        var currentModels = WatchlistModels.ToList();

        var defaultModel = WatchlistModel.CreateEmpty(watchlistGenericConfiguration, createPaywallAccessCoordinator);
        Executor.UseMainThread(() =>
        {
            // Adding the default before removing the old models means the collection never passes
            // through zero items.
            WatchlistModels.Add(defaultModel);
            foreach (var oldModel in currentModels) WatchlistModels.Remove(oldModel);
        });
        DefaultWatchlistsCreated?.Invoke(defaultModel);

        foreach (var model in currentModels)
        {
            // Teardown is not awaited, so ResetWatchlists returns before sockets and refresh
            // services are stopped.
            _ = Task.Run(async () =>
            {
                await UnsubscribeSocket(model);
                await StopRefreshServices(model);
            });
        }
    }

    private void CreateEmptyDefaultModel()
    {
        var model = AddNewEmptyWatchlist();
        DefaultWatchlistsCreated?.Invoke(model);
    }

    public WatchlistModel AddNewEmptyWatchlist()
    {
        var newModel = WatchlistModel.CreateEmpty(watchlistGenericConfiguration, createPaywallAccessCoordinator);
        // The suffix uses the count before the add. For example, with two existing watchlists, 2
        // is passed.
        if (WatchlistModels.Count > 0)
            newModel.Title += TextFormat.NewWatchlistIndexedTitleSuffix(WatchlistModels.Count);

        Executor.UseMainThread(() => WatchlistModels.Add(newModel));
        return newModel;
    }

    public async Task<bool> RemoveWatchlist(WatchlistModel watchlistModel)
    {
        // The last remaining watchlist is never removed, and the method reports false.
        if (WatchlistModels.Count <= 1) return false;

        await StopRefreshServices(watchlistModel);
        Executor.UseMainThread(() => WatchlistModels.Remove(watchlistModel));
        WatchlistsRemoved?.Invoke(watchlistModel);
        await UnsubscribeSocket(watchlistModel);
        UnsubscribePreferenceChanged(watchlistModel);

        return true;
    }

    // Subscription

    void UnsubscribePreferenceChanged(IList<WatchlistModel> watchlistModels)
    {
        foreach (var watchlistModel in watchlistModels) UnsubscribePreferenceChanged(watchlistModel);
    }

    void UnsubscribePreferenceChanged(WatchlistModel watchlistModel)
    {
        watchlistModel.WatchlistModelFiltersChanged -= OnWatchlistTableFilterChanged;
        watchlistModel.WatchlistModelFiltersOnReset -= OnLimitChanged;
    }

    void SubscribePreferenceChanged(IList<WatchlistModel> watchlistModels)
    {
        foreach (var watchlistModel in watchlistModels) SubscribePreferenceChanged(watchlistModel);
    }

    void SubscribePreferenceChanged(WatchlistModel watchlistModel)
    {
        // Detaching first keeps repeated subscribe calls from attaching each handler twice.
        UnsubscribePreferenceChanged(watchlistModel);

        watchlistModel!.WatchlistModelFiltersChanged += OnWatchlistTableFilterChanged;
        watchlistModel.WatchlistModelFiltersOnReset += OnLimitChanged;
    }

    // Utility

    static decimal? MinOrNull(Func<WatchlistModel, bool> predicate, Func<WatchlistModel, decimal> selector, IList<WatchlistModel> models)
    {
        // This returns null instead of letting Min throw when no model matches the predicate.
        var values = models.Where(predicate).Select(selector).ToList();
        return values.Count > 0 ? values.Min() : null;
    }

    static decimal? MaxOrNull(Func<WatchlistModel, bool> predicate, Func<WatchlistModel, decimal> selector, IList<WatchlistModel> models)
    {
        var values = models.Where(predicate).Select(selector).ToList();
        return values.Count > 0 ? values.Max() : null;
    }

    IList<CurrencyPair> GetPairsByAccessType(IList<CurrencyPair> pairsToFilter, bool grantAccess)
    {
        // Without access, every pair is returned as a new list. With access, only pairs on
        // supported exchanges are kept.
        if (!grantAccess) return pairsToFilter.ToList();
        return pairsToFilter.Where(currencyPair => IsSupported(currencyPair, grantAccess)).ToList();
    }

    /// <summary>
    /// This is always false when grantAccess is false.
    /// </summary>
    bool IsSupported(CurrencyPair pair, bool grantAccess) => grantAccess && ExchangeUtils.JalbeDexWatchlistSupportedExchanges.Contains(pair.ExchangeType);

    async Task SubscribeSocket(CurrencyPair pair)
    {
        await SubscriptionOperation(pair, SubscriptionOperations.Subscribe);
    }

    async Task SubscribeSocket(IList<CurrencyPair> pairs)
    {
        await SubscriptionOperation(pairs, SubscriptionOperations.Subscribe);
    }

    async Task UnsubscribeSocket(IList<CurrencyPair> pairs)
    {
        await SubscriptionOperation(pairs, SubscriptionOperations.Unsubscribe);
    }

    async Task UnsubscribeSocket(CurrencyPair pair)
    {
        await SubscriptionOperation(pair, SubscriptionOperations.Unsubscribe);
    }

    async Task UnsubscribeSocket(IList<CurrencyPair> pairs, IList<CurrencyPair> toUnsubscribeFrom)
    {
        // The keys GetSharedPairKeys returns for the second list go in as exceptPairKeys to the
        // unsubscribe operation.
        await SubscriptionOperation(pairs, SubscriptionOperations.Unsubscribe, exceptPairKeys: JalbeDexSocketManager.Instance.GetSharedPairKeys(toUnsubscribeFrom));
    }

    public async Task SetAccessAsync(bool currentAccess, bool previousAccess)
    {
        // Both lists are built from LoadedCurrencyPairs. If previous access was true and current
        // is false, loaded pairs are unsubscribed and nothing is resubscribed. If previous was
        // false and current is true, only supported pairs are subscribed. If both are true, an
        // unsubscribe is followed by a resubscribe.
        var previousUnavailable = GetPairsByAccessType(LoadedCurrencyPairs, previousAccess);
        var currentAvailable = GetPairsByAccessType(LoadedCurrencyPairs, currentAccess);

        if (previousAccess)
        {
            if (previousUnavailable.Count != 0)
                await UnsubscribeSocket(LoadedCurrencyPairs, previousUnavailable);
        }

        if (currentAccess)
        {
            if (currentAvailable.Count != 0)
                await SubscribeSocket(currentAvailable);
        }
    }

    public void Dispose()
    {
        // Only the exchange-reload handler is detached here.
        exchangeAvailabilityService.ExchangeReloadFinished -= ReloadWatchlistModels;
    }

    // Event handler

    async Task OnWatchlistModelsChanged()
    {
        if (WatchlistModels.Count == 0)
        {
            // This raises DefaultWatchlistsCreated through CreateEmptyDefaultModel.
            CreateEmptyDefaultModel();
        }
        else
        {
            foreach (var model in WatchlistModels)
                await SubscriptionOperation(model, () => SubscribeSocket(model));
        }

        // Refresh services are started on the thread pool and awaited before watchlist loading
        // begins.
        await Task.Run(async () => await StartRefreshServices());
        await SubscriptionOperation(loadingLock, LoadWatchlist);
    }

    // Loading

    async Task ReloadWatchlistModels(ExchangeAvailabilityModel? exchangeAvailabilityModel = null)
    {
        await SubscriptionOperation(loadingLock, async () =>
        {
            await LoadSubscriptionOfPreviousSession();
            // The result is discarded, so this operation finishes without waiting for
            // subscription, refresh start, or the LoadWatchlist step that goes through loadingLock
            // again.
            _ = OnWatchlistModelsChanged();
        });
    }

    async Task LoadWatchlist()
    {
        foreach (var watchlistGroupModel in WatchlistGroupModels)
        {
            // Groups with no saved pairs are skipped.
            if (watchlistGroupModel.LoadedCurrencyPairs is null) continue;

            // FromSaved splits the saved pairs. Available ones are added to the group, and the
            // rest are stored as unavailable.
            watchlistGroupModel.Add(exchangeInfoService.FromSaved(watchlistGroupModel.LoadedCurrencyPairs, out var unavailablePairs));
            watchlistGroupModel.UnavailableCurrencyPairs = unavailablePairs;

            foreach (var pair in watchlistGroupModel.CurrencyPairs)
            {
                // Every pair in the group is stamped with the group type, including pairs that
                // were already present.
                pair.WatchlistGroup = watchlistGroupModel.Type;
            }
        }
    }
}
