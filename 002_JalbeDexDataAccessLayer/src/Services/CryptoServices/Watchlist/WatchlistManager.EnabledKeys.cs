/*
 * Reconciles a tracked watchlist with a new set of enabled exchange and market type keys. It diffs
 * the current and next keys and exchanges, gathers the currency pairs to drop and to add, and
 * records which exchanges report as unavailable. It then stores the new keys, syncs the streaming
 * monitors and adjusts price subscriptions before returning a snapshot. A selected exchange that
 * stays enabled is fully reloaded, being treated as both removed and re-added.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.CacheKeys;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Exchanges.Services.WatchlistPriceStreaming;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager :
    InitializableService,
    IPaywallAware,
    IDisposable 
{
    /// <summary>
    /// Applies a new set of enabled exchange and market type keys to a tracked watchlist
    /// and updates its price subscriptions accordingly.
    /// </summary>
    private async Task<string?> ApplyEnabledKeysAsync(WatchlistModel model, IEnumerable<ExchangeAndMarketTypeKey> enabledKeys, CommonExchangeType? selectedExchangeType) {
        // An untracked model is left unchanged and yields a null snapshot.
        if (!_watchlistRefreshServices.TryGetValue(model, out _)) return null;

        var currentKeys = model.EnabledExchangeAndMarketTypeKeys.ToHashSet();
        var nextKeys = enabledKeys.ToHashSet();
        var removedKeys = currentKeys.Except(nextKeys).ToHashSet();
        var addedKeys = nextKeys.Except(currentKeys).ToHashSet();
        var currentExchanges = currentKeys.Select(key => key.ExchangeType).Distinct().ToHashSet();
        var nextExchanges = nextKeys.Select(key => key.ExchangeType).Distinct().ToHashSet();
        var removedExchanges = currentExchanges.Except(nextExchanges).ToHashSet();
        // The selected exchange is reloaded only while it remains enabled; a selected exchange
        // that is being disabled is handled as an ordinary removal.
        CommonExchangeType? reloadedExchange = selectedExchangeType.HasValue && nextExchanges.Contains(selectedExchangeType.Value) ? selectedExchangeType.Value : null;

        // Example: current {A-spot, A-futures, B-spot}, next {A-spot, C-spot}, selected A gives
        // removed exchanges {B, A} and added keys {C-spot, A-spot}.
        if (reloadedExchange.HasValue) {
            removedExchanges.Add(reloadedExchange.Value);
            var reloadedKeys = nextKeys.Where(key => key.ExchangeType == reloadedExchange.Value);

            addedKeys.UnionWith(reloadedKeys);
        }

        List<CurrencyPair> removedPairs = [];

        // Pairs are gathered for whole exchanges first, including the reloaded one.
        foreach (var exchange in removedExchanges) {
            if (TryGetRemovedPairs(exchange, model, out var pairs)) removedPairs.AddRange(pairs);
        }

        // Keys whose exchange was already gathered above are skipped, so their pairs are not
        // collected twice; in the example, A-futures is skipped.
        var remainingRemovedKeys = removedKeys.Where(key => !removedExchanges.Contains(key.ExchangeType));

        foreach (var key in remainingRemovedKeys) {
            if (TryGetRemovedPairs(key, model, out var pairs)) removedPairs.AddRange(pairs);
        }

        List<CurrencyPair> addedPairs = [];

        // This holds every exchange that has at least one added key, so pairs are requested per
        // exchange.
        HashSet<CommonExchangeType> addedExchanges = [.. addedKeys
            .GroupBy(key => key.ExchangeType)
            .Select(group => group.Key)];

        foreach (var exchange in addedExchanges) {
            if (TryGetAddedPairs(exchange, model, out var pairs, out var available))
                addedPairs.AddRange(pairs);

            // The availability flag is applied even when no pairs are returned, keeping the
            // unavailable set current.
            if (available)
                model.UnavailableExchanges.Remove(exchange);
            else
                model.UnavailableExchanges.Add(exchange);
        }

        var remainingAddedKeys = addedKeys.Where(key => !addedExchanges.Contains(key.ExchangeType));

        foreach (var key in remainingAddedKeys) {
            if (TryGetAddedPairs(key, model, out var pairs, out var available))
                addedPairs.AddRange(pairs);

            if (available)
                model.UnavailableExchanges.Remove(key.ExchangeType);
            else
                model.UnavailableExchanges.Add(key.ExchangeType);
        }

        // The keys are stored before the monitors sync, so the sync works from the new
        // configuration.
        model.EnabledExchangeAndMarketTypeKeys = nextKeys;
        await SyncStreamingMonitorsAsync(model);

        // On a reload, pairs that are also re-added are not unsubscribed.
        if (reloadedExchange.HasValue && addedPairs.Count > 0 && removedPairs.Count > 0)
            removedPairs = [.. removedPairs.Where(pair => !addedPairs.Contains(pair))];

        // An empty removal list is passed as null.
        UpdatePriceSubscriptions(addedPairs, removedPairs.Count > 0 ? removedPairs : null);

        return CreateSnapshot(model);
    }

    /// <summary>
    /// Publishes the updated watchlist and returns the pending price stream synchronization.
    /// </summary>
    private Task PublishWatchlistChangeAsync(WatchlistModel model, string? snapshot) {
        // The change is published before the stream sync starts; the caller awaits that sync.
        PublishWatchlistChange(model, snapshot);
        return SyncPriceStreamsAsync();
    }
}
