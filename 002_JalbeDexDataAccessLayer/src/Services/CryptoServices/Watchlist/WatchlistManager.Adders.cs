/*
 * Moves currency pairs between watchlist groups and keeps each watchlist's market-data websocket
 * subscriptions in step with that membership, one swappable adder at a time.
 * AddCurrencyPairToWatchlistAsync changes which group a pair belongs to and raises an added or
 * removed event only when the pair enters or leaves the Unknown group. The adder methods then look
 * up the watchlist's adders in WatchlistsAndSwappableAdders and subscribe or unsubscribe pairs for
 * each one. The Protected wrappers run these in order, membership first and subscriptions second.
 * Paywall features decide which watchlist type may keep its pairs, and Dispose detaches the
 * entitlement handler, shuts down the websocket service and schedules a JSON save of the models.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Constants.AppPaths;
using JalbeDex.ApplicationCore.Constants.Logging;
using JalbeDex.ApplicationCore.Extensions.String;
using JalbeDex.ApplicationCore.Models.DataBase.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.DataBase;
using JalbeDex.ApplicationCore.Primitives.Interfaces.ExchangeApi.PublicApis.MarketData;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Paywall;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Services.Paywall;
using JalbeDex.ApplicationCore.Services.Validation.DataBaseProtection;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangePool.Spot.MarketData;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager :  InitializableService, IPaywallAware , IDisposable
{
    #region [Paywall]
 
    /// <summary>
    /// A Global group needs the WATCHLIST_GLOBAL feature, and every other type, Unknown included,
    /// needs WATCHLIST. The result depends only on the feature set passed in, so the caller decides
    /// which entitlements are checked.
    /// </summary>
    private static bool IsAllowedInternal(WatchlistGroupType type, HashSet<string> features, WatchlistModel? model = null)
    {
        return type switch
        {
            WatchlistGroupType.Global =>
                features.Contains(PaywallFeatures.WATCHLIST_GLOBAL),
            _ => features.Contains(PaywallFeatures.WATCHLIST) 
        };
    }

    #endregion
 
    public WatchlistManager(
        IWatchlistDataBaseService watchlistDataBaseService,
        IMarketDataWebsocketService marketDataService,
        ICurrencyPairsProvider currencyPairsProvider,
        IWatchlistAdderStorageService watchlistAdderStorageService,
        IWatchlistPreferencesService watchlistPreferencesService,
        IWatchlistEventService watchlistEventService,
        IPaywallContextAccessor paywallContextAccessor,
        IPaywallTransitionService paywallTransitionService,
        INotificationEventManager<IWatchlistEventListener> notificationManager)
        : base(nameof(WatchlistManager))
    {
        _watchlistDataBaseService = watchlistDataBaseService;
        _marketDataService = marketDataService;
        _currencyPairsProvider = currencyPairsProvider;
        _watchlistAdderStorageService = watchlistAdderStorageService;
        _watchlistPreferencesService = watchlistPreferencesService;
        _watchlistEventService = watchlistEventService;
        _paywallContextAccessor = paywallContextAccessor;
        _paywallTransitionService = paywallTransitionService;
        _notificationManager = notificationManager;
    }
    
    /// <summary>
    /// The pair is first taken out of the first group that contains it, so it never sits in two
    /// groups at once. A null group stops there, which leaves the pair's WatchlistGroup value
    /// unchanged. Example: a pair marked Unknown that is added to a Regular group raises
    /// NotifyAdded and is then marked Regular.
    /// </summary>
    public async Task AddCurrencyPairToWatchlistAsync(CurrencyPair cp, WatchlistGroupModel? watchlistGroup)
    {
        WatchlistGroupModels.FirstOrDefault(x => x.CurrencyPairs.Contains(cp))?.Remove(cp);
        
        if (watchlistGroup != null && watchlistGroup.Type != WatchlistGroupType.Unknown)
        {
            if(cp.WatchlistGroup == WatchlistGroupType.Unknown)
                NotifyAdded(cp);
            
            watchlistGroup.Add(cp);
            cp.WatchlistGroup = watchlistGroup.Type;
        }
        
        // An Unknown target group never receives the pair. The pair is only marked Unknown, and
        // the removed event fires only if it had been in a real group.
        if (watchlistGroup != null && watchlistGroup.Type == WatchlistGroupType.Unknown)
        {
            if(cp.WatchlistGroup != WatchlistGroupType.Unknown)
                NotifyRemoved(cp);
            
            cp.WatchlistGroup = WatchlistGroupType.Unknown;
        }
    }
    
    
    
    /// <summary>
    /// Acts only when exactly one of the two features is held. Example: WATCHLIST_GLOBAL held and
    /// WATCHLIST not held empties the first Regular watchlist, while holding both or neither
    /// returns at once.
    /// </summary>
    private async Task EnforceRestrictionsOnUserWatchlistsInternal()
    {
        var hasGlobalWatchlist = _paywallContextAccessor.HasFeature(PaywallFeatures.WATCHLIST_GLOBAL);
        var hasWatchlist = _paywallContextAccessor.HasFeature(PaywallFeatures.WATCHLIST);
        
        if (hasGlobalWatchlist == hasWatchlist)
            return;
        var blockedWatchlist = WatchlistModels.FirstOrDefault(x => x.Type == (hasGlobalWatchlist ? WatchlistGroupType.Regular : WatchlistGroupType.Global));
        if (blockedWatchlist == null)
            return;
        
        // Iterating over a ToList snapshot lets each removal change blockedWatchlist without
        // breaking the enumeration.
        foreach (var cp in blockedWatchlist.ToList())
        {
            await RemoveCurrencyPairFromWatchlistAsync(blockedWatchlist, cp);
        }
    }

    /// <summary>
    /// Does nothing for a watchlist with no adders registered; otherwise every filtered pair is
    /// subscribed to each adder.
    /// </summary>
    public async Task SubscribeEntireWatchlistToMarketDataAsync(WatchlistModel watchlistModel)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        foreach (var adder in adders)
        {
            await _marketDataService.Subscribe(watchlistModel.FilteredCurrencyPairs, adder);
        }
    }

    public async Task SubscribeEntireWatchlistToMarketDataAsync(WatchlistModel watchlistModel, HashSet<CommonExchangeType> exchangeType)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            var adderExchange = adder.SupportedExchangeTypes;
            // A pair is kept only if its exchange is both requested and supported by this adder.
            // Example: a request for {A, B} sent to an adder that supports {B, C} subscribes only
            // the B pairs.
            var query = watchlistModel.FilteredCurrencyPairs.Where(x => exchangeType.Contains(x.ExchangeType) && adderExchange.Contains(x.ExchangeType));
            var currencyPairs = query.ToList();
            await _marketDataService.Subscribe(currencyPairs, adder);
        }
    }

    public async Task SubscribeEntireWatchlistToMarketDataAsync(WatchlistModel watchlistModel, ExchangeAndMarketTypeKey key)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            // The adder check does not depend on the pair, so an adder without this key ends up
            // with an empty list, and Subscribe is still called with it.
            var query = watchlistModel.FilteredCurrencyPairs.Where(x => x.ExchangeType == key.ExchangeType && x.MarketType == key.MarketType && adder.GetAdderExchangeAndMarketTypeKeys().Contains(key));
            var currencyPairs = query.ToList();
            await _marketDataService.Subscribe(currencyPairs, adder);
        }
    }

    /// <summary>
    /// Mirrors the first subscribe overload: every filtered pair is unsubscribed from each
    /// registered adder.
    /// </summary>
    public async Task UnsubscribeEntireWatchlistFromMarketDataAsync(WatchlistModel watchlistModel)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        foreach (var adder in adders)
        {
            await _marketDataService.Unsubscribe(watchlistModel.FilteredCurrencyPairs, adder);
        }
    }
    
    public async Task UnsubscribeEntireWatchlistFromMarketDataAsync(WatchlistModel watchlistModel, HashSet<CommonExchangeType> exchangeType)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            var adderExchange = adder.SupportedExchangeTypes;
            // Uses the same intersection of requested and adder-supported exchanges as the
            // matching subscribe overload.
            var query = watchlistModel.FilteredCurrencyPairs.Where(x => exchangeType.Contains(x.ExchangeType) && adderExchange.Contains(x.ExchangeType));
            var currencyPairs = query.ToList();
            await _marketDataService.Unsubscribe(currencyPairs, adder);
        }
    }
    public async Task UnsubscribeEntireWatchlistFromMarketDataAsync(WatchlistModel watchlistModel, ExchangeAndMarketTypeKey key)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            // Same filter as the keyed subscribe overload, so an adder that lacks the key receives
            // an empty list.
            var query = watchlistModel.FilteredCurrencyPairs.Where(x => x.ExchangeType == key.ExchangeType && x.MarketType == key.MarketType && adder.GetAdderExchangeAndMarketTypeKeys().Contains(key));
            var currencyPairs = query.ToList();
            await _marketDataService.Unsubscribe(currencyPairs, adder);
        }
    }
    
    
    /// <summary>
    /// For Regular watchlists each adder first drops the pair and then may take it back. The key
    /// check and the exchange check are independent, so an adder that passes both gets Subscribe
    /// twice for the same pair.
    /// </summary>
    public async Task AddCurrencyPairToAdderAsync(WatchlistModel watchlistModel, CurrencyPair cp)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            if(watchlistModel.Type == WatchlistGroupType.Regular)
                await _marketDataService.Unsubscribe(cp, adder);
            
            if(adder.GetAdderExchangeAndMarketTypeKeys().Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)))
                await _marketDataService.Subscribe(cp, adder);
            
            if(adder.SupportedExchangeTypes.Contains(cp.ExchangeType))
                await _marketDataService.Subscribe(cp, adder);
        }
    }
    
    /// <summary>
    /// Adders that do not cover the pair's exchange and market are left alone. A covering adder
    /// unsubscribes the pair unless that key is soft-locked, and in that case the pair is
    /// subscribed instead of dropped. The child watchlist is refreshed afterwards.
    /// </summary>
    public async Task RemoveCurrencyPairFromAdderAsync(WatchlistModel watchlistModel, CurrencyPair cp)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            if(adder.GetAdderExchangeAndMarketTypeKeys().Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)) 
               && adder.GetSoftLockedAdderExchangeAndMarketTypeKeys().Any(x => x.ExchangeType == cp.ExchangeType && x.MarketType == cp.MarketType))
            {
                await _marketDataService.Subscribe(cp, adder);
            }
            else if(adder.GetAdderExchangeAndMarketTypeKeys().Contains(new ExchangeAndMarketTypeKey(cp.ExchangeType, cp.MarketType)))
            {
                await _marketDataService.Unsubscribe(cp, adder);
            }
        }

        UpdateChildWatchlist(watchlistModel);
    }


    /// <summary>
    /// Subscribes the watchlist's entire filtered list to every one of its adders. Unlike the
    /// removal counterpart, it leaves the child watchlist alone.
    /// </summary>
    public async Task AddCurrencyPairsToWatchlistAsync(WatchlistModel watchlistModel)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            await _marketDataService.Subscribe(watchlistModel.FilteredCurrencyPairs, adder);
        }
    }

    /// <summary>
    /// Unsubscribes first and only then updates the child watchlist, so the child is rebuilt after
    /// the subscriptions are gone.
    /// </summary>
    public async Task RemoveCurrencyPairsFromWatchlistAsync(WatchlistModel watchlistModel)
    {
        if (!WatchlistsAndSwappableAdders.TryGetValue(watchlistModel, out var adders))
            return;
        
        foreach (var adder in adders)
        {
            await _marketDataService.Unsubscribe(watchlistModel.FilteredCurrencyPairs, adder);
        }
        UpdateChildWatchlist(watchlistModel);
    }

    /// <summary>
    /// Group membership is settled before subscriptions, and then the pair is offered to the adders
    /// of every watchlist, not only the one it joined.
    /// </summary>
    public async Task AddCurrencyPairToWatchlistProtectedAsync(CurrencyPair cp, WatchlistGroupModel? watchlistGroup = null)
    {
        await AddCurrencyPairToWatchlistAsync(cp, watchlistGroup);
        foreach (var watchlistModel in WatchlistModels)
        {
            await AddCurrencyPairToAdderAsync(watchlistModel, cp);
        }
    }

    /// <summary>
    /// The pair leaves the watchlist before the adder subscriptions are adjusted, so
    /// RemoveCurrencyPairFromAdderAsync and its UpdateChildWatchlist call run after the membership
    /// change.
    /// </summary>
    public async Task RemoveCurrencyPairFromWatchlistProtectedAsync(WatchlistModel watchlistModel, CurrencyPair cp)
    {
        await RemoveCurrencyPairFromWatchlistAsync(watchlistModel, cp);
        await RemoveCurrencyPairFromAdderAsync(watchlistModel, cp);
    }

    public async Task RemoveCurrencyPairFromAdderProtectedAsync(WatchlistModel watchlistModel, CurrencyPair cp)
    {
        await RemoveCurrencyPairFromAdderAsync(watchlistModel, cp);
    }

    public async Task AddCurrencyPairToAdderProtectedAsync(WatchlistModel watchlistModel, CurrencyPair cp)
    {
        await AddCurrencyPairToAdderAsync(watchlistModel, cp);
    }
    
    /// <summary>
    /// Only group membership changes here. The pair's WatchlistGroup value, its events and its
    /// subscriptions are left as they were.
    /// </summary>
    public async Task RemoveCurrencyPairFromWatchlistAsync(CurrencyPair cp)
    {
        WatchlistGroupModels.FirstOrDefault(x=>x.CurrencyPairs.Contains(cp))?.Remove(cp);
    }
    
    public async Task UpdatePreferencesAsync(WatchlistModel watchlistModel)
    {
        // The existing list is cleared first, then rebuilt from the current filtered pairs.
        watchlistModel.FilteredCurrencyPairs.Clear();
        // Sorting after every insert keeps the list ordered by CurrencyPair's own comparison the
        // whole time. An empty preference result leaves the list empty.
        foreach (var cp in _watchlistPreferencesService.GetFilteredCurrencyPairs(watchlistModel))
        {
            watchlistModel.FilteredCurrencyPairs.Add(cp);
            watchlistModel.FilteredCurrencyPairs.Sort();
        }
    }

    /// <summary>
    /// Both notifications clear _24HourStats before the event is raised, so the cache is emptied
    /// every time a pair enters or leaves the Unknown group.
    /// </summary>
    private void NotifyAdded(CurrencyPair cp)
    {
        _24HourStats.Clear();
        _watchlistEventService.NotifyWatchlistAdded(this, cp);
    }

    private void NotifyRemoved(CurrencyPair cp)
    {
        _24HourStats.Clear();
        _watchlistEventService.NotifyWatchlistRemoved(this, cp);
    }
    
    /// <summary>
    /// Reads CurrentFeatures at the moment of the call, so a decision follows the latest
    /// entitlements.
    /// </summary>
    private bool IsAllowed(WatchlistGroupType type, WatchlistModel? model = null)
    {
        return IsAllowedInternal(type, _paywallContextAccessor.CurrentFeatures, model);
    }
    
    #region Disposed 

    public void Dispose()
    {
        // Detaching the handler first keeps entitlement callbacks from reaching the manager after
        // its semaphore and market-data service are disposed.
        _paywallContextAccessor.EntitlementsInvalidated -= OnEntitlementsInvalidated;
        
        _semaphore.Dispose();
        _marketDataService.UnsubscribeFromEntireWebsocket();
        _marketDataService.Dispose();

        // Registers a one-time serialization of WatchlistModels to JSON under the Ticks144 timer
        // value. The registration uses the ApplicationData folder path as its key, while the file
        // is written through FFPathNew.WatchlistManager.
        OneTimeExecutionRegister.RegisterAndExecuteFor(
            MinuteTimer.Ticks144,
            $"{nameof(WatchlistManager)}<{nameof(Dispose)}>",
            $"{ApplicationData.FolderWatchlistManager}/WatchlistModels.json",
            () => WatchlistModels.ToJsonFile(FFPathNew.WatchlistManager("WatchlistModels.json")));
    }

    #endregion
}
