/*
 * Tracks which refresh services watch each currency pair and calls their Refresh with Added,
 * Removed or Modified events. It also passes the selected watchlist on to handlers registered for
 * that event. A pair with one subscriber is kept in _single. A second subscriber moves the pair
 * into _multi, where it stays until its list is empty. Every change to a pair, and every Modified
 * broadcast for it, runs under that pair's own lock. The lock is discarded once the pair's last
 * subscriber leaves.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public class WatchlistNotifier
{
    private readonly ConcurrentDictionary<CurrencyPair, IWatchlistRefreshService>  _single = [];
    /// <summary>
    /// A list can shrink to a single subscriber here without the pair moving back to _single.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, IReadOnlyList<IWatchlistRefreshService>> _multi = [];

    // Per-pair lock objects - allows independent pair locking
    private readonly ConcurrentDictionary<CurrencyPair, Lock> _pairLocks = [];

    private event Action<WatchlistModel>? instanceSelected;

    public void SubscribeToInstanceSelected(Action<WatchlistModel> handler) => instanceSelected += handler;

    /// <summary>
    /// Tells every subscriber which watchlist is now the selected one.
    /// </summary>
    public void SelectWatchlistModel(WatchlistModel watchlistModel) => instanceSelected?.Invoke(watchlistModel);

    public async Task Subscribe(CurrencyPair currencyPair, IWatchlistRefreshService subscriber)
    {
        if (TryAddSubscriber(currencyPair, subscriber))
        {
            // Only a subscriber that was newly added is refreshed, so subscribing twice gives no
            // second callback.
            Refresh(currencyPair, subscriber, CollectionEventType.Added);
        }
    }
    
    public async Task Unsubscribe(CurrencyPair currencyPair, IWatchlistRefreshService subscriber)
    {
        if (TryRemoveSubscriber(currencyPair, subscriber))
        {
            Refresh(currencyPair, subscriber, CollectionEventType.Removed);
        }
    }
    
    public async Task Subscribe(IReadOnlyList<CurrencyPair> currencyPairs, IWatchlistRefreshService subscriber)
    {
        var newlyAdded = new List<CurrencyPair>();
        foreach (var currencyPair in currencyPairs)
        {
            if (TryAddSubscriber(currencyPair, subscriber))
            {
                newlyAdded.Add(currencyPair);
            }
        }
        
        // This call is made even when newlyAdded is empty, so the subscriber then receives a
        // Refresh with an empty list.
        Refresh(newlyAdded, subscriber, CollectionEventType.Added);
    }

    public async Task Unsubscribe(IReadOnlyList<CurrencyPair> currencyPairs, IWatchlistRefreshService subscriber)
    {
        // Despite its name, this list collects the pairs that were actually removed.
        var newlyAdded = new List<CurrencyPair>();
        foreach (var currencyPair in currencyPairs)
        {
            if (TryRemoveSubscriber(currencyPair, subscriber))
            {
                newlyAdded.Add(currencyPair);
            }
        }
        
        Refresh(newlyAdded, subscriber, CollectionEventType.Removed);
    }
    
    public async Task Modified(CurrencyPair currencyPair)
    {
        // Lock only this specific pair
        using (EnterPairLock(currencyPair))
        {
            // A pair is never in both maps at once, so at most one branch sends the notifications.
            if (_multi.TryGetValue(currencyPair, out var multi))
            {
                // Refresh callbacks run while the pair lock is held, so adds, removes or other
                // Modified calls for this pair wait until every subscriber has been refreshed.
                foreach (var m in multi)
                {
                    Refresh(currencyPair, m, CollectionEventType.Modified);
                }
            }
            else if (_single.TryGetValue(currencyPair, out var single))
            {
                Refresh(currencyPair, single, CollectionEventType.Modified);
            }
        }
    }

    bool TryAddSubscriber(CurrencyPair currencyPair, IWatchlistRefreshService subscriber)
    {
        // Lock only this specific pair instead of entire notifier
        using (EnterPairLock(currencyPair))
        {
            if (_multi.TryGetValue(currencyPair, out var multi))
            {
                if (multi.Contains(subscriber))
                    return false;
                
                // The stored list can be the read-only list created on promotion, so a mutable
                // copy is built and stored in its place.
                var list = multi.ToList();
                list.Add(subscriber);
                _multi[currencyPair] = list;
                return true;
            }

            if (!_single.TryGetValue(currencyPair, out var single))
            {
                _single.TryAdd(currencyPair, subscriber);
                return true;
            }

            if (single == subscriber)
                return false;
            
            // Example: A sits alone in _single; when B subscribes, the pair moves to _multi as [B,
            // A] and is removed from _single.
            _multi.TryAdd(currencyPair, [subscriber, single]);
            _single.TryRemove(currencyPair, out _);

            return true;
        }
    }
    
    bool TryRemoveSubscriber(CurrencyPair currencyPair, IWatchlistRefreshService subscriber)
    {
        // Lock only this specific pair instead of entire notifier
        using (EnterPairLock(currencyPair))
        {
            if (_multi.TryGetValue(currencyPair, out var multi))
            {
                if (!multi.Contains(subscriber))
                    return false;

                var list = multi.ToList();
                list.Remove(subscriber);

                if (list.Count > 0)
                {
                    _multi[currencyPair] = list;
                }
                else
                {
                    // The lock is removed while it is still held, which is why EnterPairLock
                    // checks that the lock it entered is still the stored one.
                    _multi.TryRemove(currencyPair, out _);
                    _pairLocks.TryRemove(currencyPair, out _);
                }
                
                return true;
            }

            // TryRemove runs only when the stored subscriber is the one being removed; any other
            // subscriber returns false.
            var removed = _single.TryGetValue(currencyPair, out var single)
                && single == subscriber
                && _single.TryRemove(currencyPair, out _);
            if (removed)
            {
                _pairLocks.TryRemove(currencyPair, out _);
            }
            return removed;
        }
    }

    /// <summary>
    /// Enters the pair's current lock. A lock dropped by an Unsubscribe while this caller waited on it
    /// is left for the one now stored, so a waiter and a later caller never run at once.
    /// </summary>
    Lock.Scope EnterPairLock(CurrencyPair currencyPair)
    {
        while (true)
        {
            var pairLock = _pairLocks.GetOrAdd(currencyPair, _ => new Lock());
            var scope = pairLock.EnterScope();
            // Example: X waits on lock L while Y removes the last subscriber and discards L. When
            // X gets L, the map holds no lock or a new one, so X releases L and retries with the
            // stored lock.
            if (_pairLocks.TryGetValue(currencyPair, out var current) && current == pairLock)
                return scope;
            scope.Dispose();
        }
    }

    static void Refresh(CurrencyPair currencyPair, IWatchlistRefreshService subscriber, CollectionEventType eventType)
    {
        // Wraps the single pair in a one-element list, so subscribers always receive a list of
        // pairs.
        subscriber.Refresh([currencyPair], eventType);
    }
    
    static void Refresh(IReadOnlyList<CurrencyPair> currencyPairs, IWatchlistRefreshService subscriber, CollectionEventType eventType)
    {
        subscriber.Refresh(currencyPairs, eventType);
    }
}
