/*
 * Creates, restores and removes watchlists, and starts or stops kline updating for currency pairs.
 * Changes to the watchlist collection run through GateAsync on WatchlistModelLocker. Kline calls
 * run under CryptoExchangeManager.Gate, and their pairs are first intersected with the exchange
 * pairs available under HasAccess. InitializeAsync fills each restored watchlist, runs the
 * exchange-name handler for it, and subscribes a reconnect handler that RemoveWatchlist later
 * unsubscribes. SwitchDisplayedCurrencyPairAsync changes whether one pair is displayed in every
 * watchlist and mirrors that change on each watchlist's enabled exchange joins.
 */
using System.Collections.ObjectModel;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Exchange;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    public int MaxCountOfCurrencyPairWatchlists => GlobalParameters.Watchlist.MaxCountOfCurrencyPairWatchlists;

    /// <summary>
    /// Works through every watchlist. For a Standard group it can only remove the pair from the
    /// displayed list, and for any other group type it can only add it, so each watchlist gets at
    /// most one exchange-side action.
    /// </summary>
    public async Task SwitchDisplayedCurrencyPairAsync(CurrencyPair currencyPair, WatchlistGroupModel group)
    {
        await GateAsync(WatchlistModelLocker, async () =>
        {
            var list = WatchlistModels.ToList();
            var staticCurrencyPairs = list.SelectMany(k => k.StaticCurrencyPairs).ToList();
            var displayedCurrencyPairs = list.Where(k => !IsConsideredEmpty(k)).SelectMany(k => k.DisplayedCurrencyPairs).ToList();

        foreach (WatchlistModel watchlistModel in WatchlistModels)
        {
            bool isRemoved = false;
            bool isAdded = false;

            // The filtering mode decides which lists protect a displayed pair from removal. Hidden
            // keeps it only if it is static, Never keeps it if it is static or filtered, and
            // Always keeps it only if it is filtered. For example, in Always mode a pair that is
            // displayed and static but not filtered is removed.
            if (group.Type == WatchlistGroupType.Standard)
            {
                if (watchlistModel.WatchlistFilteringMode == WatchlistFilteringMode.Hidden)
                {
                    if (!watchlistModel.StaticCurrencyPairs.Contains(currencyPair) && watchlistModel.DisplayedCurrencyPairs.Contains(currencyPair))
                    {
                        isRemoved = true;
                        watchlistModel.DisplayedCurrencyPairs.Remove(currencyPair);
                    }
                }
                else if (watchlistModel.WatchlistFilteringMode == WatchlistFilteringMode.Never)
                {
                    if (!watchlistModel.StaticCurrencyPairs.Contains(currencyPair) && !watchlistModel.FilteredCurrencyPairs.Contains(currencyPair) && watchlistModel.DisplayedCurrencyPairs.Contains(currencyPair))
                    {
                        isRemoved = true;
                        watchlistModel.DisplayedCurrencyPairs.Remove(currencyPair);
                    }
                }
                else if (watchlistModel.WatchlistFilteringMode == WatchlistFilteringMode.Always)
                {
                    if (!watchlistModel.FilteredCurrencyPairs.Contains(currencyPair) && watchlistModel.DisplayedCurrencyPairs.Contains(currencyPair))
                    {
                        isRemoved = true;
                        watchlistModel.DisplayedCurrencyPairs.Remove(currencyPair);
                    }
                }
            }
            else if (group.Type != WatchlistGroupType.Standard)
            {
                // Adding only when the pair is absent keeps DisplayedCurrencyPairs free of
                // duplicates and leaves isAdded false for watchlists that already show it.
                if (!watchlistModel.DisplayedCurrencyPairs.Contains(currencyPair))
                {
                    isAdded = true;
                    watchlistModel.DisplayedCurrencyPairs.Add(currencyPair);
                }
            }

            // Locks the single watchlist while its exchange joins change, nested inside the
            // collection lock already held.
            await GateAsync(watchlistModel, async () =>
            {
                // Takes a snapshot of the enabled joins with ToList and skips any exchange whose
                // name is not in the pair's ExchangeNames, so a join is only given pairs that its
                // exchange lists.
                foreach (var exchange in watchlistModel.ExchangeJoins.Where(k => !k.Value.IsDisabled).ToList())
                {
                    if (!currencyPair.ExchangeNames.Contains(exchange.Key))
                        continue;

                    if (isAdded)
                        exchange.Value.Add(new[] { currencyPair }, watchlistModel.WatchlistEditingMode, watchlistModel.WatchlistMarketType);

                    if (isRemoved)
                        exchange.Value.Remove(new[] { currencyPair });
                }
            });
        }
        });
    }

    public ObservableCollection<string> KeysOfVisibilitySubGroups => ["Visible", "Hidden"];

    public delegate Task WatchlistRefreshingHandler(WatchlistModel watchlist, CurrencyPair pair);
    public event WatchlistRefreshingHandler? WatchlistRefreshed;

    public delegate Task WatchlistHandler(WatchlistModel watchlist);
    public event WatchlistHandler? WatchlistCreated;
    public event WatchlistHandler? WatchlistUpdated;
    public event WatchlistHandler? WatchlistRemoved;

    public event WatchlistDateTimeChangeHandler WatchlistDateTimeChanged;

    // The reconnect handler of each restored watchlist, kept so removing the watchlist can unsubscribe it.
    private readonly Dictionary<WatchlistModel, Func<Task>> _connectionRestoredHandlers = new();

    /// <summary>
    /// The watchlist is validated before it is added. It also takes the manager's current
    /// TerminateKlinesUpdatingWhenEdit setting, and WatchlistCreated is raised while the collection
    /// lock is still held.
    /// </summary>
    public async Task CreateWatchlist(WatchlistModel watchlist)
    {
        await GateAsync(WatchlistModelLocker, () =>
        {
            ValidateWatchlist(watchlist);
            watchlist.TerminateKlinesUpdatingWhenEdit = TerminateKlinesUpdatingWhenEdit;
            WatchlistModels.Add(watchlist);
            WatchlistCreated?.Invoke(watchlist);
        });

    }

    /// <summary>
    /// The order matters: the watchlist is detached and its reconnect handler unsubscribed before
    /// it leaves the collection, and it is disposed only after WatchlistRemoved has been raised.
    /// The method returns true once the gated work has completed.
    /// </summary>
    public async Task<bool> RemoveWatchlist(WatchlistModel watchlist)
    {
        await GateAsync(WatchlistModelLocker, () =>
        {
            DetachWatchlist(watchlist);
            if (_connectionRestoredHandlers.Remove(watchlist, out var connectionRestored))
                WatchlistRefreshService.ConnectionRestored -= connectionRestored;
            WatchlistModels.Remove(watchlist);
            WatchlistRemoved?.Invoke(watchlist);
            watchlist.Dispose();
        });
        return true;
    }

    /// <summary>
    /// Restores saved watchlists one by one. Each is filled before it joins WatchlistModels, then
    /// the exchange-name handler runs for each of its exchanges. InitializationState becomes
    /// Initialized only after every watchlist has been processed.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await GateAsync(WatchlistModelLocker, async () =>
        {
            var watchlists = RecentlyCurrencyPairWatchlistsCollection.ToList();
            foreach (var watchlistModel in watchlists)
            {
                await FillGroupAsync(watchlistModel);
                WatchlistModels.Add(watchlistModel);
                foreach (var exchangeName in watchlistModel.ExchangeNames)
                    await ExchangeNameChangeHandler((watchlistModel, exchangeName));
                
                // The same delegate instance is stored and subscribed, because the later `-=` in
                // RemoveWatchlist only removes a handler that is equal to the one added, and a
                // newly written lambda would not be.
                Func<Task> connectionRestored = () => TryToFillGroupAsync(watchlistModel);
                _connectionRestoredHandlers[watchlistModel] = connectionRestored;
                WatchlistRefreshService.ConnectionRestored += connectionRestored;
            }

            InitializationState = InitializationState.Initialized;
        });
    }

    /// <summary>
    /// Both lists are intersected with the pairs available under HasAccess, but only the
    /// intersected displayed pairs are handed to BeginUpdatingAsync.
    /// </summary>
    public async Task UpdatePairListForNewWatchlist(IReadOnlyList<CurrencyPair> displayedCurrencyPairs, IReadOnlyList<CurrencyPair> staticCurrencyPairs)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            var dispCurrs = CryptoExchangeManager.IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(displayedCurrencyPairs, HasAccess);
            var statCurrs = CryptoExchangeManager.IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(staticCurrencyPairs, HasAccess);

            await KlinesUpdatingManager.BeginUpdatingAsync(dispCurrs);
        });
    }

    /// <summary>
    /// For a single pair the intersection gives a bool, and updating starts only when the pair is
    /// available.
    /// </summary>
    public async Task StartUpdatingKlines(CurrencyPair pair)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            if (IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pair, CryptoExchangeManager.HasAccess))
                await KlinesUpdatingManager.BeginUpdatingAsync(pair);
        });
    }

    public async Task StartUpdatingKlinesAync(IList<CurrencyPair> pairs)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            var dispCurrs = IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pairs, CryptoExchangeManager.HasAccess);
            await KlinesUpdatingManager.BeginUpdatingAsync(dispCurrs);
        });
    }

    /// <summary>
    /// The mirror of StartUpdatingKlines: a pair that is not available is left alone instead of
    /// being stopped.
    /// </summary>
    public async Task StopUpdatingKlinesAsync(CurrencyPair pair)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            if (IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pair, CryptoExchangeManager.HasAccess))
                await KlinesUpdatingManager.StopUpdatingAsync(pair);
        });
    }

    public async Task StopUpdatingKlinesAsync(IList<CurrencyPair> pairs)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            var dispCurrs = IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pairs, CryptoExchangeManager.HasAccess);
            await KlinesUpdatingManager.StopUpdatingAsync(dispCurrs);
        });
    }

    /// <summary>
    /// A null pairsToRemove is passed on as null rather than intersected, so a caller can add pairs
    /// without removing any.
    /// </summary>
    public async Task ChangeUpdatingKlinesAsync(IList<CurrencyPair> pairsToAdd, IList<CurrencyPair>? pairsToRemove)
    {
        await GateAsync(CryptoExchangeManager.Gate, async () =>
        {
            var intersectedAdd = IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pairsToAdd, CryptoExchangeManager.HasAccess);
            var intersectedRemove = pairsToRemove is null ? null : IntersectCurrencyPairsWithAvailableExchangeCurrencyPairs(pairsToRemove, CryptoExchangeManager.HasAccess);
            await KlinesUpdatingManager.ChangeUpdatingAsync(intersectedAdd, intersectedRemove);
        });
    }

    /// <summary>
    /// Does not lock the watchlist itself. InitializeAsync calls it while already holding
    /// WatchlistModelLocker.
    /// </summary>
    public async Task FillGroupAsync(WatchlistModel watchlist) => await UpdatePairListForNewWatchlist(watchlist.DisplayedCurrencyPairs, watchlist.StaticCurrencyPairs);
    /// <summary>
    /// The reconnect path, which locks the watchlist before refilling it so that a refill does not
    /// overlap other gated work on the same model.
    /// </summary>
    public async Task TryToFillGroupAsync(WatchlistModel watchlist) => await GateAsync(watchlist, async () => await UpdatePairListForNewWatchlist(watchlist.DisplayedCurrencyPairs, watchlist.StaticCurrencyPairs));

    /// <summary>
    /// TerminateKlinesUpdatingWhenEdit is bound two-way with a default value, and CreateWatchlist
    /// copies it into each new watchlist.
    /// </summary>
    public override AvailableSetting[] AvailableSettings =>
    [
        new AvailableSetting(nameof(TerminateKlinesUpdatingWhenEdit), typeof(bool), DefaultSettingValue.TerminateKlinesUpdatingWhenEdit, BindingMode.TwoWay),
        new AvailableSetting(nameof(ShowOnlyUsdt), typeof(bool))
    ];
}
