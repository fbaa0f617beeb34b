using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

/// <summary>
/// The handlers and private steps WatchlistManager.cs and .Models.cs call: selection, refresh services,
/// socket subscriptions of pairs and the shown pairs of a watchlist.
/// </summary>
public partial class WatchlistManager
{
    // Serialises loading the saved groups and reloading the models.
    private readonly SemaphoreSlim loadingLock = new(1);

    /// <summary>
    /// The pairs the watchlist groups hold.
    /// </summary>
    private IList<CurrencyPair> LoadedCurrencyPairs =>
        WatchlistGroupModels.SelectMany(x => x.CurrencyPairs).Distinct().ToList();

    private void OnDefaultWatchlistSelected(WatchlistModel watchlistModel)
    {
        // The first selection attaches the preference handlers of every watchlist once.
        if (handlersAttached)
            return;

        SubscribePreferenceChanged(WatchlistModels);
        handlersAttached = true;
    }

    private void OnWatchlistModelSelected(WatchlistModel watchlistModel)
    {
        RefreshWatchlistModel(watchlistModel);
    }

    private Task OnExchangeTypeSelectorChanged(IReadOnlyList<ExchangeAndMarketTypeKey> selection)
    {
        return InnerOnExchangeTypeSelectorChanged(selection);
    }

    /// <summary>
    /// The markets chosen in the exchange selector become the adders of the filtered watchlist;
    /// the first call also starts the refresh of every watchlist that has a refresh service.
    /// </summary>
    private async Task InnerOnExchangeTypeSelectorChanged(IReadOnlyList<ExchangeAndMarketTypeKey> selection)
    {
        if (watchlistFiltersService.WatchlistModel is { } watchlistModel)
            await SwapFilteringAdders(watchlistModel, selection.ToList());

        if (initialRefreshDone)
            return;

        initialRefreshDone = true;
        await StartRefreshServices();
    }

    /// <summary>
    /// Pairs the filters newly match join the watchlist's shown pairs and unmatched ones leave them;
    /// each view of the watchlist hears the change, gets the filtered pairs and sorts again.
    /// </summary>
    private Task OnFilteredBookUpdated((WatchlistModel Subscriber, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed) arg)
    {
        if (arg.Subscriber.IsFiltering || !refreshServices.ContainsKey(arg.Subscriber))
            return Task.CompletedTask;

        _invokeFiltering(arg.Subscriber, arg.Added ?? [], out var added);
        _revokeFiltering(arg.Subscriber, arg.Removed ?? [], out var removed);

        foreach (var refreshService in TellViews(arg.Subscriber, added, removed))
        {
            refreshService.RefreshFiltered(arg.Subscriber.FilteredCurrencyPairs.ToList());
            refreshService.Sort();
        }

        return priceUpdater.PerformDelayedManualPriceUpdate(arg.Subscriber, watchlistGenericConfiguration.TimerIntervalSeconds * 1000);
    }

    /// <summary>
    /// Each view of the watchlist hears of the pairs that joined and left its shown pairs; returns the views.
    /// </summary>
    private List<IWatchlistRefreshService> TellViews(WatchlistModel watchlistModel, IReadOnlyList<CurrencyPair>? added, IReadOnlyList<CurrencyPair>? removed)
    {
        var services = refreshServices.TryGetValue(watchlistModel, out var list) ? list.ToList() : [];
        foreach (var refreshService in services)
        {
            if (added is { Count: > 0 })
                _ = watchlistNotifier.Subscribe(added, refreshService);
            if (removed is { Count: > 0 })
                _ = watchlistNotifier.Unsubscribe(removed, refreshService);
        }

        return services;
    }

    private void CreateDefaultWatchlists()
    {
        CreateEmptyDefaultModel();
    }

    /// <summary>
    /// A pair whose price stream failed refreshes every watchlist that shows it.
    /// </summary>
    private void OnRequireRefreshFromCurrentCrypto(CurrencyPair currencyPair)
    {
        foreach (var watchlistModel in WatchlistModels.Where(x => x.DisplayedCurrencyPairs.Contains(currencyPair)).ToList())
            RefreshWatchlistModel(watchlistModel);
    }

    /// <summary>
    /// Registers or drops a refresh service of a watchlist; the service hears about the shown
    /// pairs, the first service starts the watchlist's refresh and the last one stops it.
    /// </summary>
    private void MaintainRefreshService(WatchlistModel watchlistModel, IWatchlistRefreshService refreshService, bool wantsToBeSubscribed)
    {
        if (wantsToBeSubscribed)
        {
            AddActiveRefreshService(watchlistModel, refreshService, out var canStart);
            _ = watchlistNotifier.Subscribe(watchlistModel.DisplayedCurrencyPairs.ToList(), refreshService);

            if (canStart)
                RefreshWatchlistModel(watchlistModel);
            return;
        }

        RemoveActiveRefreshService(watchlistModel, refreshService, out var shouldStop);
        _ = watchlistNotifier.Unsubscribe(watchlistModel.DisplayedCurrencyPairs.ToList(), refreshService);

        if (shouldStop)
            priceUpdater.GetRefreshCancellationToken(watchlistModel).Cancel();
    }

    /// <summary>
    /// Static pairs follow the enabled markets, the shown pairs are rebuilt for the filtering mode
    /// and the views hear of the change, the filters run again and the prices follow the shown
    /// pairs after the timer interval.
    /// </summary>
    private void RefreshWatchlistModel(WatchlistModel watchlistModel)
    {
        var shown = watchlistModel.DisplayedCurrencyPairs.ToList();
        foreach (var key in watchlistModel.EnabledExchangeAndMarketTypeKeys.ToList())
            _syncDisplayedCurrencyPairs(key, watchlistModel, out _, out _);

        foreach (var key in watchlistModel.DisabledMarketTypeKeys)
            _removeDisplayedCurrencyPairs(key, watchlistModel, out _);

        _registerFilteringSetForWatchlist(watchlistModel, GetAllFilteringKeys(watchlistModel));
        _rebuildDisplayedCurrencyPairs(watchlistModel, watchlistModel.FilteredCurrencyPairs.ToList());
        TellViews(watchlistModel, watchlistModel.DisplayedCurrencyPairs.Except(shown).ToList(),
            shown.Except(watchlistModel.DisplayedCurrencyPairs).ToList());

        watchlistFiltersService.Filter(watchlistModel);
        _ = priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000);
    }

    /// <summary>
    /// An exchange has an available pair when it is reachable and lists a pair on one of the
    /// watchlist's enabled markets.
    /// </summary>
    private void DoesGroupHaveAtLeastOneCurrencyPairHelper(CommonExchangeType exchangeType, WatchlistModel watchlist,
        out List<CurrencyPair> currencyPairs, out bool hasAtLeastOneAvailablePair)
    {
        var enabledMarkets = watchlist.EnabledExchangeAndMarketTypeKeys.Where(x => x.ExchangeType == exchangeType).ToList();
        currencyPairs = exchangeInfoService.GetWatchlistCurrencyPairs(exchangeType,
            enabledMarkets.Any(x => x.MarketType == MarketType.Spot),
            enabledMarkets.Any(x => x.MarketType == MarketType.Futures), out _);

        hasAtLeastOneAvailablePair = exchangeAvailabilityService.IsAvailable(exchangeType) && currencyPairs.Any(x => x.IsTrading);
    }

    private void DoesGroupHaveAtLeastOneCurrencyPairHelper(ExchangeAndMarketTypeKey key, WatchlistModel watchlist,
        out List<CurrencyPair> currencyPairs, out bool hasAtLeastOneAvailablePair)
    {
        currencyPairs = exchangeInfoService.GetWatchlistCurrencyPairs(key.ExchangeType,
            key.MarketType == MarketType.Spot, key.MarketType == MarketType.Futures, out _);

        hasAtLeastOneAvailablePair = exchangeAvailabilityService.IsAvailable(key.ExchangeType) && currencyPairs.Any(x => x.IsTrading);
    }

    private async Task StartRefreshServices()
    {
        foreach (var watchlistModel in refreshServices.Keys.ToList())
            await priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000);
    }

    /// <summary>
    /// Drops every refresh service of the watchlist.
    /// </summary>
    private Task StopRefreshServices(WatchlistModel watchlistModel)
    {
        if (!refreshServices.TryGetValue(watchlistModel, out var services))
            return Task.CompletedTask;

        foreach (var refreshService in services.ToList())
        {
            refreshService.UnsubscribeToDataUpdate(OnDataUpdated);
            MaintainRefreshService(watchlistModel, refreshService, wantsToBeSubscribed: false);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Subscriptions of the previous session are the preference handlers of the loaded watchlists.
    /// </summary>
    private Task LoadSubscriptionOfPreviousSession()
    {
        SubscribePreferenceChanged(WatchlistModels);
        return Task.CompletedTask;
    }

    private void OnWatchlistTableFilterChanged(WatchlistModel watchlistModel)
    {
        RefreshWatchlistModel(watchlistModel);
    }

    private void OnLimitChanged(WatchlistModel watchlistModel)
    {
        ResetWatchlistModel(watchlistModel);
    }

    private Task SubscribeSocket(WatchlistModel watchlistModel) => SubscribeSocket(watchlistModel.DisplayedCurrencyPairs.ToList());

    private Task UnsubscribeSocket(WatchlistModel watchlistModel) => UnsubscribeSocket(watchlistModel.DisplayedCurrencyPairs.ToList());

    private Task SubscriptionOperation(WatchlistModel watchlistModel, Func<Task> operation) =>
        SubscriptionOperation(GetRefreshLock(watchlistModel), operation);

    private async Task SubscriptionOperation(SemaphoreSlim semaphore, Func<Task> operation)
    {
        await semaphore.WaitAsync();
        try
        {
            await operation();
        }
        finally
        {
            semaphore.Release();
        }
    }

    private Task SubscriptionOperation(CurrencyPair currencyPair, SubscriptionOperations operation) =>
        SubscriptionOperation([currencyPair], operation);

    /// <summary>
    /// Opens or closes the price streams of the pairs; pairs whose keys are excepted are left as
    /// they are.
    /// </summary>
    private async Task SubscriptionOperation(IList<CurrencyPair> currencyPairs, SubscriptionOperations operation,
        IReadOnlySet<CurrencyPairKey>? exceptPairKeys = null)
    {
        var pairs = exceptPairKeys is { Count: > 0 }
            ? currencyPairs.Where(x => !exceptPairKeys.Contains(x.ToCurrencyPairKey)).ToList()
            : currencyPairs.ToList();

        if (pairs.Count == 0)
            return;

        if (operation == SubscriptionOperations.Subscribe)
        {
            JalbeDexSocketManager.Instance.Subscribed(pairs);
            await priceUpdater.BeginUpdatingAsync(pairs);
        }
        else
        {
            JalbeDexSocketManager.Instance.Unsubscribed(pairs);
            await priceUpdater.StopUpdatingAsync(pairs);
        }
    }

    private static bool IsDisplayedCurrentlyPair(CurrencyPair currencyPair) => currencyPair.IsTrading;
}

public enum SubscriptionOperations
{
    Subscribe,
    Unsubscribe
}

/// <summary>
/// Counts the watchlist socket subscriptions of each pair, so a pair held by more than one
/// subscriber is known as shared.
/// </summary>
public sealed class JalbeDexSocketManager
{
    public static JalbeDexSocketManager Instance { get; } = new();

    private readonly ConcurrentDictionary<CurrencyPairKey, int> subscriptionCounts = new();

    internal void Subscribed(IEnumerable<CurrencyPair> currencyPairs)
    {
        foreach (var currencyPair in currencyPairs)
            subscriptionCounts.AddOrUpdate(currencyPair.ToCurrencyPairKey, 1, (_, count) => count + 1);
    }

    internal void Unsubscribed(IEnumerable<CurrencyPair> currencyPairs)
    {
        foreach (var currencyPair in currencyPairs)
        {
            var key = currencyPair.ToCurrencyPairKey;
            if (subscriptionCounts.AddOrUpdate(key, 0, (_, count) => count - 1) <= 0)
                subscriptionCounts.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// The keys of the given pairs that more than one subscriber holds.
    /// </summary>
    public IReadOnlySet<CurrencyPairKey> GetSharedPairKeys(IList<CurrencyPair> currencyPairs) =>
        currencyPairs
            .Select(x => x.ToCurrencyPairKey)
            .Where(key => subscriptionCounts.TryGetValue(key, out var count) && count > 1)
            .ToHashSet();
}
