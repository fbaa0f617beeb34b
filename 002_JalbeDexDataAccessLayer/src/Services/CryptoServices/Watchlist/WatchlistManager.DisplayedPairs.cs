/*
 * Keeps a watchlist's pair lists in step with each other: the static list filled from exchange
 * info, the banned list, the filter results and the displayed list. The sync and remove overloads
 * either fetch pairs for a whole exchange or for one exchange and market type, or pick them from
 * the static list, then pass a fresh HashSet to a shared core that leaves banned pairs alone and
 * reports the changed pairs through an out list. The ban and unban handlers adjust single pairs,
 * while _rebuildDisplayedCurrencyPairs recomputes the displayed list from grouped, static and
 * filter-snapshot pairs according to WatchlistFilteringMode. _invokeFiltering and _revokeFiltering
 * apply filter changes incrementally. enabledMarketsHashSaves stores one key set per watchlist,
 * and the union of those sets is the filtering set.
 */
using JalbeDex.ApplicationCore.Primitives.Constants;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using System.Collections.Concurrent;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    /// <summary>
    /// Returns null when the watchlist has no filtering keys or when nothing matches. An exchange
    /// named by more than one key lets all of its pairs through, whatever their market type.
    /// Example: keys (A,Spot), (A,Futures) and (B,Spot) give exchanges = {A}, so every A pair
    /// passes, (B,Spot) passes and (B,Futures) is dropped.
    /// </summary>
    private List<CurrencyPair>? _syncDisplayedCurrencyPairs(WatchlistModel watchlist, List<CurrencyPair> currencyPairs)
    {
        var exchangeAndMarketTypeKeys = watchlist.FilteringExchangeAndMarketTypeKeys;

        if (exchangeAndMarketTypeKeys.Count == 0)
            return null;

        var filteringKeys = new HashSet<ExchangeAndMarketTypeKey>(exchangeAndMarketTypeKeys);

        var exchanges = exchangeAndMarketTypeKeys
            .GroupBy(x => x.ExchangeType)
            .Where(x => x.Count() > 1)
            .Select(x => x.Key)
            .ToHashSet();

        return currencyPairs.Where(x => exchanges.Contains(x.ExchangeType) || filteringKeys.Contains(new ExchangeAndMarketTypeKey(x.ExchangeType, x.MarketType))).ToList() is { Count: > 0 } filteredCurrencyPairs
            ? filteredCurrencyPairs
            : null; 
    }

    /// <summary>
    /// The spot flag is true only for a Spot key and the futures flag only for a Futures key, so
    /// the service is asked for that one market. isRestBased comes from the service even when no
    /// pairs come back.
    /// </summary>
    private bool _syncDisplayedCurrencyPairs(ExchangeAndMarketTypeKey key, WatchlistModel watchlist, out List<CurrencyPair> addedCurrencyPairs, out bool isRestBased)
    {
        var spotCurrencyPairs = exchangeInfoService.GetWatchlistCurrencyPairs(key.ExchangeType, key.MarketType == MarketType.Spot, key.MarketType == MarketType.Futures, out isRestBased);

        if (spotCurrencyPairs.Count == 0)
        {
            addedCurrencyPairs = [];
            return false;
        }

        return _syncDisplayedCurrencyPairs(spotCurrencyPairs.ToHashSet(), watchlist, out addedCurrencyPairs);
    }

    /// <summary>
    /// Both market flags are true here, so every market of the exchange is fetched, unlike the
    /// per-key overload above.
    /// </summary>
    private bool _syncDisplayedCurrencyPairs(CommonExchangeType exchangeType, WatchlistModel watchlist, out List<CurrencyPair> addedCurrencyPairs, out bool isRestBased)
    {
        var displayedCurrencyPairs = exchangeInfoService.GetWatchlistCurrencyPairs(exchangeType, true, true, out isRestBased);

        if (displayedCurrencyPairs.Count == 0)
        {
            addedCurrencyPairs = [];
            return false;
        }

        return _syncDisplayedCurrencyPairs(displayedCurrencyPairs.ToHashSet(), watchlist, out addedCurrencyPairs);
    }

    /// <summary>
    /// Mutates the set it is given, so callers hand in a new set built by ToHashSet. Banned pairs
    /// and pairs already static are skipped, the rest are appended to StaticCurrencyPairs, and the
    /// result is true only when at least one pair was added.
    /// </summary>
    private bool _syncDisplayedCurrencyPairs(HashSet<CurrencyPair> currencyPairs, WatchlistModel watchlist, out List<CurrencyPair> addedCurrencyPairs)
    {
        addedCurrencyPairs = [];

        if (watchlist.BannedCurrencyPairs is { Count: > 0 })
            currencyPairs.ExceptWith(watchlist.BannedCurrencyPairs);

        // A null or empty static list means every remaining pair is new.
        var pairsToAdd = watchlist.StaticCurrencyPairs is { Count: > 0 }
            ? currencyPairs.Except(watchlist.StaticCurrencyPairs).ToList()
            : currencyPairs.ToList();

        watchlist.StaticCurrencyPairs.AddRange(pairsToAdd);
        addedCurrencyPairs.AddRange(pairsToAdd);

        return addedCurrencyPairs.Count > 0;
    }

    /// <summary>
    /// The out list named addedCurrencyPairs receives the pairs that were removed from the static
    /// list, not added ones.
    /// </summary>
    private bool _removeDisplayedCurrencyPairs(ExchangeAndMarketTypeKey key, WatchlistModel watchlist, out List<CurrencyPair> addedCurrencyPairs)
    {
        var removedCurrencyPairs = watchlist.StaticCurrencyPairs
            .Where(x => x.ExchangeType == key.ExchangeType && x.MarketType == key.MarketType)
            .ToList();

        if (removedCurrencyPairs.Count == 0)
        {
            addedCurrencyPairs = [];
            return false;
        }

        return _removeDisplayedCurrencyPairs(removedCurrencyPairs.ToHashSet(), watchlist, out addedCurrencyPairs);
    }

    private bool _removeDisplayedCurrencyPairs(CommonExchangeType exchangeType, WatchlistModel watchlist, out List<CurrencyPair> currencyPairsForRemoval)
    {
        var removedCurrencyPairs = watchlist.StaticCurrencyPairs
            .Where(x => x.ExchangeType == exchangeType)
            .ToList();

        if (removedCurrencyPairs.Count == 0)
        {
            currencyPairsForRemoval = [];
            return false;
        }

        return _removeDisplayedCurrencyPairs(removedCurrencyPairs.ToHashSet(), watchlist, out currencyPairsForRemoval);
    }

    /// <summary>
    /// Banned pairs are dropped from the candidate set before intersecting, so a banned pair that
    /// is still static is left in place. Intersect yields in static-list order, so the out list
    /// keeps that order. Returns false when the static list or the candidates are empty or nothing
    /// overlaps.
    /// </summary>
    private bool _removeDisplayedCurrencyPairs(HashSet<CurrencyPair> currencyPairs, WatchlistModel watchlist, out List<CurrencyPair> currencyPairsForRemoval)
    {
        currencyPairsForRemoval = [];

        if (watchlist.StaticCurrencyPairs is not { Count: > 0 })
            return false;

        if (watchlist.BannedCurrencyPairs is { Count: > 0 })
            currencyPairs.ExceptWith(watchlist.BannedCurrencyPairs);

        if (currencyPairs.Count == 0)
            return false;

        var currencyPairsToRemove = watchlist.StaticCurrencyPairs.Intersect(currencyPairs).ToList();

        if (currencyPairsToRemove.Count == 0)
            return false;

        watchlist.StaticCurrencyPairs.RemoveAll(x => currencyPairsToRemove.Contains(x));
        currencyPairsForRemoval.AddRange(currencyPairsToRemove);

        return currencyPairsForRemoval.Count > 0;
    }

    /// <summary>
    /// Does nothing unless the pair is currently banned. A pair that is not trading is only
    /// unbanned and added to no list. Otherwise it goes back into the static list when its exchange
    /// and market key is enabled, and the mode decides whether it is shown again.
    /// </summary>
    private void _syncCurrencyPairAfterUnban(WatchlistModel watchlist, CurrencyPair currencyPair, out bool staticCurrencyPairsChanged, out bool displayedCurrencyPairsChanged)
    {
        staticCurrencyPairsChanged = false;
        displayedCurrencyPairsChanged = false;

        if (!watchlist.BannedCurrencyPairs.Contains(currencyPair))
            return;

        watchlist.BannedCurrencyPairs.Remove(currencyPair);

        // Unbanning has already taken effect at this point, so returning here leaves only the
        // banned list changed.
        if (!currencyPair.IsTrading)
            return;

        if (!watchlist.StaticCurrencyPairs.Contains(currencyPair) 
            && watchlist.EnabledExchangeAndMarketTypeKeys.Contains(new ExchangeAndMarketTypeKey(currencyPair.ExchangeType, currencyPair.MarketType)))
        {
            watchlist.StaticCurrencyPairs.Add(currencyPair);
            staticCurrencyPairsChanged = true;
        }

        // In these modes a pair is shown when it was just put back into the static list or, in
        // combined mode, when the last filter run matched it.
        if (watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Disabled or WatchlistFilteringMode.Combined)
        {
            if ((staticCurrencyPairsChanged || watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Combined && watchlist.FilteredCurrencyPairs.Contains(currencyPair))
                && !watchlist.DisplayedCurrencyPairs.Contains(currencyPair))
            {
                watchlist.DisplayedCurrencyPairs.Add(currencyPair);
                displayedCurrencyPairsChanged = true;
            }
        }
        else if (watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Active)
        {
            // In active mode a grouped pair returns to the static list even when its exchange and
            // market key is not enabled, because the check above alone would miss it.
            if (currencyPair.WatchlistGroup != WatchlistGroupType.None && !watchlist.StaticCurrencyPairs.Contains(currencyPair))
            {
                watchlist.StaticCurrencyPairs.Add(currencyPair);
                staticCurrencyPairsChanged = true;
            }

            if ((watchlist.FilteredCurrencyPairs.Contains(currencyPair) || currencyPair.WatchlistGroup != WatchlistGroupType.None)
                && !watchlist.DisplayedCurrencyPairs.Contains(currencyPair))
            {
                watchlist.DisplayedCurrencyPairs.Add(currencyPair);
                displayedCurrencyPairsChanged = true;
            }
        }
    }

    /// <summary>
    /// Does nothing when the pair is already banned. FilteredCurrencyPairs is left untouched.
    /// Rebuild and invoke then keep the pair hidden through their Except on BannedCurrencyPairs,
    /// and a later revoke can still find it.
    /// </summary>
    private void _syncCurrencyPairAfterBanned(WatchlistModel watchlist, CurrencyPair currencyPair, out bool staticCurrencyPairsChanged, out bool displayedCurrencyPairsChanged)
    {
        staticCurrencyPairsChanged = false;
        displayedCurrencyPairsChanged = false;

        if (watchlist.BannedCurrencyPairs.Contains(currencyPair))
            return;
        
        watchlist.BannedCurrencyPairs.Add(currencyPair);

        if (watchlist.StaticCurrencyPairs.Contains(currencyPair))
        {
            watchlist.StaticCurrencyPairs.Remove(currencyPair);
            staticCurrencyPairsChanged = true;
        }

        if (watchlist.DisplayedCurrencyPairs.Contains(currencyPair))
        {
            watchlist.DisplayedCurrencyPairs.Remove(currencyPair);
            displayedCurrencyPairsChanged = true;
        }
    }

    /// <summary>
    /// Grouped pairs always come first. The mode then appends static pairs, filter results, or
    /// both. A null snapshot leaves FilteredCurrencyPairs empty, so in Active mode only grouped
    /// pairs are shown. A mode not listed in the switch also shows only grouped pairs.
    /// </summary>
    private void _rebuildDisplayedCurrencyPairs(WatchlistModel watchlist, IReadOnlyList<CurrencyPair>? snapshot)
    {
        watchlist.DisplayedCurrencyPairs.Clear();
        watchlist.FilteredCurrencyPairs.Clear();

        watchlist.DisplayedCurrencyPairs.AddRange(GetGroupedCurrencyPairs());

        switch (watchlist.WatchlistFilteringMode)
        {
            case WatchlistFilteringMode.Disabled:
                watchlist.FilteredCurrencyPairs.Clear();
                // Except also drops duplicates and static pairs that are already shown as grouped
                // pairs.
                watchlist.DisplayedCurrencyPairs.AddRange(watchlist.StaticCurrencyPairs.Except(watchlist.DisplayedCurrencyPairs));
                break;
            case WatchlistFilteringMode.Combined:
                // The snapshot replaces the previous filter results, which were cleared above, and
                // is not merged with them.
                if (snapshot is not null)
                    watchlist.FilteredCurrencyPairs.AddRange(snapshot);

                watchlist.DisplayedCurrencyPairs.AddRange(watchlist.StaticCurrencyPairs.Except(watchlist.DisplayedCurrencyPairs));
                // Filter results are appended after the static pairs, minus those already shown
                // (grouped or static), to avoid showing a pair twice, and minus banned ones.
                watchlist.DisplayedCurrencyPairs.AddRange(watchlist.FilteredCurrencyPairs.Except(watchlist.DisplayedCurrencyPairs).Except(watchlist.BannedCurrencyPairs));
                break;
            case WatchlistFilteringMode.Active:
                if (snapshot is not null)
                    watchlist.FilteredCurrencyPairs.AddRange(snapshot);

                // Skips pairs already shown, including grouped pairs added above, and banned ones.
                watchlist.DisplayedCurrencyPairs.AddRange(watchlist.FilteredCurrencyPairs.Except(watchlist.DisplayedCurrencyPairs).Except(watchlist.BannedCurrencyPairs));
                break;
        }
    }

    /// <summary>
    /// Returns false with a null out list when filtering is disabled or the mode is Disabled. Every
    /// new result is recorded in FilteredCurrencyPairs, even a banned or already-shown one, so
    /// revoke can find it later. Only the rest are displayed and returned. Example: incoming
    /// {X,Y,Z}, with X already filtered and Y banned: Filtered gains Y and Z, Displayed gains Z,
    /// and the method returns true.
    /// </summary>
    private bool _invokeFiltering(WatchlistModel watchlist, IReadOnlyList<CurrencyPair> filteredCurrencyPairs, out IReadOnlyList<CurrencyPair>? addedCurrencyPairs)
    {
        var filteringResultChanged = false;
        addedCurrencyPairs = null;

        if (!watchlist.IsFilteringEnabled)
            return filteringResultChanged;

        if (watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Combined 
                                             or WatchlistFilteringMode.Active)
        {
            // Except also drops duplicates within the incoming list.
            addedCurrencyPairs = filteredCurrencyPairs.Except(watchlist.FilteredCurrencyPairs).ToList();

            watchlist.FilteredCurrencyPairs.AddRange(addedCurrencyPairs);

            addedCurrencyPairs = addedCurrencyPairs
                .Except(watchlist.BannedCurrencyPairs)
                .Except(watchlist.DisplayedCurrencyPairs)
                .ToList();

            watchlist.DisplayedCurrencyPairs.AddRange(addedCurrencyPairs);

            filteringResultChanged = addedCurrencyPairs.Count > 0;
        }

        return filteringResultChanged;
    }

    /// <summary>
    /// Unlike _invokeFiltering, this method does not check IsFilteringEnabled. In Combined mode
    /// pairs that are also static stay visible and are left out of the out list. In Active mode
    /// every revoked pair is hidden, including one shown because of its group. Disabled mode
    /// returns false with a null out list.
    /// </summary>
    private bool _revokeFiltering(WatchlistModel watchlist, IReadOnlyList<CurrencyPair> filteredCurrencyPairs, out IReadOnlyList<CurrencyPair>? removedCurrencyPairs)
    {
        var filteringResultChanged = false;
        removedCurrencyPairs = null;

        if (watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Combined)
        {
            var pairsToRemove = watchlist.FilteredCurrencyPairs.Intersect(filteredCurrencyPairs).ToList();

            watchlist.FilteredCurrencyPairs.RemoveAll(x => pairsToRemove.Contains(x));
            var pairsToHide = pairsToRemove.Where(x => !watchlist.StaticCurrencyPairs.Contains(x)).ToList();
            watchlist.DisplayedCurrencyPairs.RemoveAll(x => pairsToHide.Contains(x));

            removedCurrencyPairs = pairsToHide;

            filteringResultChanged = removedCurrencyPairs.Count > 0;
        }
        else if (watchlist.WatchlistFilteringMode is WatchlistFilteringMode.Active)
        {
            var pairsToRemove = watchlist.FilteredCurrencyPairs.Intersect(filteredCurrencyPairs).ToList();

            watchlist.FilteredCurrencyPairs.RemoveAll(x => pairsToRemove.Contains(x));
            watchlist.DisplayedCurrencyPairs.RemoveAll(x => pairsToRemove.Contains(x));

            removedCurrencyPairs = pairsToRemove;

            filteringResultChanged = removedCurrencyPairs.Count > 0;
        }

        return filteringResultChanged;
    }

    /// <summary>
    /// A copy is built so that the union leaves the watchlist's own key lists unchanged.
    /// </summary>
    private static HashSet<ExchangeAndMarketTypeKey> GetAllFilteringKeys(WatchlistModel watchlist)
    {
        var exchangeAndMarketTypeKeys = new HashSet<ExchangeAndMarketTypeKey>(watchlist.EnabledExchangeAndMarketTypeKeys);

        exchangeAndMarketTypeKeys.UnionWith(watchlist.FilteringExchangeAndMarketTypeKeys);

        return exchangeAndMarketTypeKeys;
    }

    /// <summary>
    /// A null key set unregisters the watchlist. Otherwise its entry is replaced. The caller's set
    /// instance is stored as it is, so changing that set later also changes what _getFilteringSet
    /// returns.
    /// </summary>
    private void _registerFilteringSetForWatchlist(WatchlistModel watchlist, HashSet<ExchangeAndMarketTypeKey>? keys = null)
    {
        if (keys is null)
        {
            enabledMarketsHashSaves.TryRemove(watchlist, out var _);
            return;
        }

        enabledMarketsHashSaves.AddOrUpdate(watchlist, keys, (_, _) => keys);
    }

    /// <summary>
    /// Merges the key sets of all registered watchlists into one list without duplicates. Its order
    /// is not defined because it comes from a HashSet.
    /// </summary>
    private IReadOnlyList<ExchangeAndMarketTypeKey> _getFilteringSet()
    {
        var allKeys = new HashSet<ExchangeAndMarketTypeKey>();

        foreach (var kvp in enabledMarketsHashSaves)
            allKeys.UnionWith(kvp.Value);

        return allKeys.ToList();
    }

    /// <summary>
    /// Keeps group order and each group's pair order. Only pairs that pass IsDisplayedCurrentlyPair
    /// are included.
    /// </summary>
    private List<CurrencyPair> GetGroupedCurrencyPairs()
    {
        var displayedCurrencyPairs = new List<CurrencyPair>();

        foreach (var watchlistGroupModel in WatchlistGroupModels)
        {
            displayedCurrencyPairs.AddRange(watchlistGroupModel.CurrencyPairs.Where(IsDisplayedCurrentlyPair));
        }

        return displayedCurrencyPairs;
    }
}
