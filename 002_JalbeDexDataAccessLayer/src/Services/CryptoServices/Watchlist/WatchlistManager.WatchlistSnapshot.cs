/*
 * Moves a requester from one watchlist to another and keeps the shared market socket subscriptions
 * in step. The work runs in four locked phases. A global phase starts the socket if it is not
 * already running. A phase on the current watchlist drops the requester and clears the lists once
 * the watchlist is released. A phase on the new watchlist adds the requester and populates the
 * lists for a first requester. A final global phase builds buffers, updates exchange keys and
 * combines subscriptions. Copies taken inside the locks carry state between phases.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    public async Task ModifyWatchlistSnapshot(WatchlistModel currentWatchlist, WatchlistModel newWatchlist,  IWatchlistRefreshService requester)
    {
        var currentReleased = false;
        List<CurrencyPair>? previousStaticCurrencyPairCopy = null;
        List<CurrencyPair>? newStaticCurrencyPairCopy = null;
        HashSet<ExchangeAndMarketTypeKey>? newExchangeKeys = null;
        IReadOnlyList<ExchangeAndMarketTypeKey>? resultantSubscriptions = null;

        await _RunLockedAsync(_globalLockKey, async () =>
        {
            // The socket is started only when no watchlist has requesters and it is not already
            // running.
            if (_watchlistRequesters.Count != 0 || _isSocketRunning) return;

            _isSocketRunning = true;
            // Detaching before attaching leaves a single handler, even if this block runs again.
            _GetWatchlistSocket().OnUpdate -= The_WatchlistSocket_OnUpdate;
            _GetWatchlistSocket().OnUpdate += The_WatchlistSocket_OnUpdate;
            await _marketSocketClient.Initialize(default);
        });

        if (currentWatchlist != null)
        {
            await _RunLockedAsync(currentWatchlist, async () =>
            {
                // The copy is taken before removal because the lists may be cleared below, and
                // billing still needs the old displayed pairs.
                var previousDisplayedCurrencyPairCopy = currentWatchlist.DisplayedCurrencyPairs.ToList();
                _RemoveRequester(currentWatchlist, requester, out currentReleased);
                if (currentReleased)
                {
                    await _GetWatchlistSocket().Unsubscribe(currentWatchlist);
                    previousStaticCurrencyPairCopy = currentWatchlist.StaticCurrencyPairs.ToList();
                    currentWatchlist.StaticCurrencyPairs.Clear();
                    currentWatchlist.DisplayedCurrencyPairs.Clear();
                    currentWatchlist.FilteredCurrencyPairs.Clear();
                }

                // Billing is unsubscribed whether or not the watchlist was released.
                await _billingHandler.Unsubscribe(previousDisplayedCurrencyPairCopy, requester);
            });
        }

        await _RunLockedAsync(newWatchlist, async () =>
        {
            _AddRequester(newWatchlist, requester, out var isFirstRequester);
            // Only the first requester populates the watchlist; later ones register billing for
            // the pairs it already displays.
            if (isFirstRequester)
            {
                _PrepareWatchlist(newWatchlist);
                await _PopulateWatchlistAsync(newWatchlist);
                newStaticCurrencyPairCopy = newWatchlist.StaticCurrencyPairs.ToList();
                newExchangeKeys = _BuildExchangeKeys(newWatchlist);
            }
            else
            {
                await _billingHandler.Subscribe(newWatchlist.DisplayedCurrencyPairs, requester);
            }
        });

        await _RunLockedAsync(_globalLockKey, async () =>
        {
            if (newStaticCurrencyPairCopy != null)
            {
                // The previous static pairs are null unless the current watchlist was released.
                _ConstructCircularBuffers(newStaticCurrencyPairCopy, previousStaticCurrencyPairCopy);
            }

            // The flag makes the default pairs get buffered once per manager.
            if (!_defaultPairsBuffered)
            {
                var displayedCurrencyPairs = _GetDefaultCurrencyPairs();
                _ConstructCircularBuffers(displayedCurrencyPairs);
                _defaultPairsBuffered = true;
            }

            if (currentReleased && currentWatchlist != null)
            {
                _SetWatchlistExchangeKeys(currentWatchlist, null);
            }

            if (newExchangeKeys != null)
            {
                _SetWatchlistExchangeKeys(newWatchlist, newExchangeKeys);
            }

            resultantSubscriptions = _CreateCombinedSubscriptionKeys();
        });

        // The sync runs outside every lock, using the keys combined above.
        if (_isSocketRunning && resultantSubscriptions != null)
        {
            await _marketSocketClient.SyncMarketSubscriptionsAsync(resultantSubscriptions, default);
        }
    }
}
