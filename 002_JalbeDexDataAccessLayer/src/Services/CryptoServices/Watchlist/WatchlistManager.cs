using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
{
    private readonly WatchlistNotifier watchlistNotifier;

    /// <summary>
    /// Keys are watchlist models. Values are lists of services subscribed to receive updates from the said watchlist model.
    /// </summary>
    private readonly ConcurrentDictionary<WatchlistModel, List<IWatchlistRefreshService>>
        refreshServices = new();

    /// <summary>
    /// Holds locks for each watchlist model ANYTIME we add or remove them from any combination of refresh services and/or enabled exchange and market type keys.
    /// </summary>
    private readonly ConcurrentDictionary<WatchlistModel,SemaphoreSlim> refreshLocks = new();
    
    private readonly ConcurrentDictionary<WatchlistModel, HashSet<ExchangeAndMarketTypeKey>> enabledMarketsHashSaves = new();
    
    private readonly SemaphoreSlim updatingLock = new(initialCount: 1);

    private readonly IHandlingNotificationManager handlingNotificationManager;

    private bool handlersAttached;

    private bool initialRefreshDone;
    
    public EnhancedObservableCollection<WatchlistModel> WatchlistModels =>
        watchlistModelsConfiguration.WatchlistModels;

    public EnhancedObservableCollection<WatchlistGroupModel> WatchlistGroupModels =>
        watchlistModelsConfiguration.WatchlistGroupModels;

    public event Action<WatchlistModel>? DefaultWatchlistsCreated;

    public event Action<WatchlistModel>? WatchlistsRemoved;
    
    public event Action<WatchlistModel>? WatchlistsModelOnReset;
    
    private readonly AppConfiguration appConfiguration;
    
    private WatchlistFilteredBook WatchlistFilteredBook => watchlistFiltersService.WatchlistFilteredBook;
    
    private WatchlistModelsConfiguration watchlistModelsConfiguration => appConfiguration.WatchlistModelsConfiguration;

    private WatchlistGenericConfiguration watchlistGenericConfiguration =>
        appConfiguration.WatchlistGenericConfiguration;
    
    private readonly ExchangeInfoService exchangeInfoService;
    
    private readonly ExchangeAvailabilityService exchangeAvailabilityService;

    private readonly PriceUpdater priceUpdater;
    
    private readonly WatchlistFiltersService watchlistFiltersService;
    
    private readonly PaywallAccessCoordinator paywallAccessCoordinator;

    private readonly CreatePaywallAccessCoordinator createPaywallAccessCoordinator;
    
    public WatchlistManager(
        AppConfiguration appConfiguration, WatchlistNotifier watchlistNotifier,
        WatchlistFiltersService watchlistFiltersService,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator, PriceUpdater priceUpdater,
        IHandlingNotificationManager handlingNotificationManager, ExchangeInfoService exchangeInfoService,
        ExchangeAvailabilityService exchangeAvailabilityService)
    {
        this.appConfiguration = appConfiguration;
        this.watchlistNotifier = watchlistNotifier;
        this.watchlistFiltersService = watchlistFiltersService;
        this.exchangeInfoService = exchangeInfoService;
        this.exchangeAvailabilityService = exchangeAvailabilityService;
        this.priceUpdater = priceUpdater;
        this.handlingNotificationManager = handlingNotificationManager;
        this.createPaywallAccessCoordinator = createPaywallAccessCoordinator;
        
        paywallAccessCoordinator = createPaywallAccessCoordinator.Invoke(this, null);
    }

    private SemaphoreSlim GetRefreshLock(WatchlistModel watchlistModel)
    {
        return refreshLocks.GetOrAdd(watchlistModel, _ => new SemaphoreSlim(1));
    }
    
    /// <summary>
    /// Triggered from the <see cref="ExchangeAvailabilityService"/> to basically establish which trading pairs are trading now.
    /// </summary>
    private Task HandleTradingPairsUpdate(ExchangeAvailabilityModel? exchangeAvailabilityModel)
    {
        // The work is started and not awaited, so the event handler returns at once and exceptions
        // inside the loop never reach the caller.
        Task.Run(async () =>
        {
            foreach (var watchlistModel in 
                     WatchlistModels)
            {
                // Unavailable exchanges are set before filtering, so the filter already sees the
                // current list.
                UpdateWatchlistUnavailableExchange(watchlistModel);
                
                // This must happen first, because the refresh service relies on the filtered book workflow.
                watchlistFiltersService.Filter(watchlistModel);
                
                // While the above services run synchronously, the filtered book workflow ought to take an async turn
                // since it relies on the ExchangeInfoService which is an async notification.
                await WatchlistFilteredBook.PropertyChanged.AfterChangesSettled(
                    nameof(WatchlistFilteredBook.IsFiltering),  TimeSpan.FromSeconds(5));
                
                // Finally we call up the refresh service.
                await Task.Run(() => priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000));    
            }
        });
        
        return Task.CompletedTask; 
    }
    
    protected override async Task InitializeService(CancellationToken ct = default)
    {
        await paywallAccessCoordinator.HandleAccessChangedAsync();
        // Removing the handler before adding it means a second initialization does not attach it
        // twice.
        exchangeAvailabilityService.ExchangeReloadFinished -= HandleTradingPairsUpdate;
        exchangeAvailabilityService.ExchangeReloadFinished += HandleTradingPairsUpdate;
        // Dispose detaches this one; an exchange reload loads the saved groups and subscriptions again.
        exchangeAvailabilityService.ExchangeReloadFinished -= ReloadWatchlistModels;
        exchangeAvailabilityService.ExchangeReloadFinished += ReloadWatchlistModels;
        
        watchlistNotifier.SubscribeToInstanceSelected(OnDefaultWatchlistSelected);
        watchlistNotifier.SubscribeToInstanceSelected(OnWatchlistModelSelected);
        handlingNotificationManager.SubscribeToChangedExchangeSelectorSelection(OnExchangeTypeSelectorChanged);
        
        // With no watchlists, defaults are created and the last one created is selected, so the
        // first selection is never null.
        var firstWatchlistModel = WatchlistModels.FirstOrDefault();
        if (firstWatchlistModel == null)
        {
            CreateDefaultWatchlists();
            firstWatchlistModel = WatchlistModels.Last();
        }
        
        // Called only once when manager first initializes.
        priceUpdater.SubscribeToRequireRefreshFromCurrentCrypto(OnRequireRefreshFromCurrentCrypto);
        
        watchlistNotifier.SelectWatchlistModel(firstWatchlistModel);
        // The saved groups and the previous session's subscriptions are loaded once at start.
        await ReloadWatchlistModels();

        // Runs before the first exchange selector refresh, so updatingLock is settled before any
        // refresh is started.
        await allRefreshLocksHaveBeenRemovedWorkflow();
        // Call once to make sure we make the refresh calls.
        await InnerOnExchangeTypeSelectorChanged(handlingNotificationManager.ChangedExchangeTypeSelector);
    }

    public async Task SwapFilteringAdders(WatchlistModel watchlistModel, List<ExchangeAndMarketTypeKey> adders)
    {
        // Same lock as GetRefreshLock, so the swap is serialised against the other refresh work on
        // this watchlist.
        var semaphoreSlim = refreshLocks.GetOrAdd(watchlistModel, _ => new SemaphoreSlim(1));
        
        await UpdateMarketTypesWithAutoSave(semaphoreSlim, () =>
        {
            // Invalid keys are dropped before they reach the staging set.
            adders = adders.Where(x => x.IsValid).ToList();
            var stagingHashSet = WatchlistFilteredBook.AdditionalCryptoExchangeAndMarketKeys;
            
            // The staging set is cleared and refilled, so after this it holds only the valid
            // adders.
            stagingHashSet.Clear();
            stagingHashSet.AddRange(adders);
            priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000);
            watchlistFiltersService.NotifyFiltered();
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// The markets chosen in the watchlist's adders become its enabled markets: the pairs of markets
    /// no longer chosen leave it, and the refresh adds the pairs of the chosen ones.
    /// </summary>
    public async Task SwapAdders(WatchlistModel watchlistModel, List<ExchangeAndMarketTypeKey> adders)
    {
        await UpdateMarketTypesWithAutoSave(GetRefreshLock(watchlistModel), () =>
        {
            foreach (var key in watchlistModel.EnabledExchangeAndMarketTypeKeys.Except(adders).ToList())
                _removeDisplayedCurrencyPairs(key, watchlistModel, out _);

            watchlistModel.EnabledExchangeAndMarketTypeKeys = adders.ToHashSet();
            RefreshWatchlistModel(watchlistModel);
            return Task.CompletedTask;
        });
    }
    
    /// <summary>
    /// This workflow just aggregates all of the exchanges in use between one and many watchlist models, for the purposes
    /// of chart updates, refreshing, etc.
    /// </summary>
    public async Task StopUpdatingWatchlistIfNeeded(WatchlistModel? previousWatchlistModel, IWatchlistRefreshService refreshService)
    {
        if(previousWatchlistModel != null)
        {
            var semaphoreSlim = refreshLocks.GetOrAdd(previousWatchlistModel, _ => new SemaphoreSlim(1));
            
            await UpdateMarketTypesWithAutoSave(semaphoreSlim, () =>
            {
                // Unsubscribes before updating the service list, so no data update arrives for a
                // watchlist being taken out.
                refreshService.UnsubscribeToDataUpdate(OnDataUpdated);
                
                MaintainRefreshService(previousWatchlistModel, refreshService, wantsToBeSubscribed: false);
                return Task.CompletedTask;
            });

            // The view leaves, so its filtering session on the server socket ends.
            await watchlistFiltersService.StopAsync();
        }
    }
    
    /// <summary>
    /// This workflow just aggregates all of the exchanges in use between one and many watchlist models, for the purposes
    /// of chart updates, refreshing, etc.
    /// </summary>
    public async Task BeginUpdatingWatchlistIfNeeded(WatchlistModel newWatchlistModel, WatchlistModel? previousWatchlistModel, IWatchlistRefreshService refreshService)
    {
        // Mustn't wait for this, because the paywall acceptance is part of the same workflow that leads to this method call.
        _ = updatingLock.RunOnceAtATime(ct =>
        {
            // A view's first watchlist opens its filtering session on the server socket, and the
            // book's live filter hits reach the views; StopUpdatingWatchlistIfNeeded ends the session.
            if (previousWatchlistModel == null)
            {
                WatchlistFilteredBook.OnUpdate -= OnFilteredBookUpdated;
                WatchlistFilteredBook.OnUpdate += OnFilteredBookUpdated;
                _ = watchlistFiltersService.Initialize();
            }

            // The view leaves the previous watchlist first, so its pairs are subscribed afresh when
            // it comes back to it.
            if (previousWatchlistModel != null)
                MaintainRefreshService(previousWatchlistModel, refreshService, wantsToBeSubscribed: false);

            refreshService.SubscribeToDataUpdate(OnDataUpdated);
            
            MaintainRefreshService(newWatchlistModel, refreshService, wantsToBeSubscribed: true);
            
            // Clean up the old one
            if (previousWatchlistModel != null)
            {
                // The previous watchlist's saved market keys and its lock are dropped here, so the
                // next GetOrAdd for it makes a fresh semaphore.
                enabledMarketsHashSaves.TryRemove(previousWatchlistModel, out _);
                refreshLocks.TryRemove(previousWatchlistModel, out _);
            }
            
            // Not awaited, because this runs inside updatingLock and waiting on a release of that
            // same lock would deadlock.
            _ = allRefreshLocksHaveBeenRemovedWorkflow();

            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// A removed crypto currency pair was calling us to "refresh." To see which currency pairs were removed, we need to
    /// refresh our filtered currency pair proxy collection.
    /// </summary>
    private Task OnDataUpdated((WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed) arg)
    {
        // Updates that arrive while the watchlist is filtering are ignored, so the book is not
        // changed mid-filter.
        if (arg.WatchlistModel == null || arg.WatchlistModel.IsFiltering)
        {
            return Task.CompletedTask;
        }

        // Only removed pairs are passed; added pairs are left to the filter workflow.
        return WatchlistFilteredBook.UpdateFilteredBook(arg.WatchlistModel, default, arg.Removed);
    }

    public void UnbanCurrencyPair(WatchlistModel watchlistModel,
        IWatchlistRefreshService refreshService, CurrencyPair currencyPair)
    {
        Task.Run(async () =>
        {
            await watchlistModel.RemoveBannedCurrencyPair(currencyPair);
            await Task.Run(() => priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000));
        });
    }

    public void BanCurrencyPair(WatchlistModel watchlistModel,
        IWatchlistRefreshService refreshService, CurrencyPair currencyPair)
    {
        Task.Run(async () =>
        {
            await watchlistModel.AddBannedCurrencyPair(currencyPair);
            // The running refresh is cancelled before the next delayed update, so a refresh
            // started before the ban does not finish with the banned pair.
            var cancellation = priceUpdater.GetRefreshCancellationToken(watchlistModel);
            cancellation.Cancel();

            await Task.Run(() => priceUpdater.PerformDelayedManualPriceUpdate(watchlistModel, watchlistGenericConfiguration.TimerIntervalSeconds * 1000));
        });
    }

    public async Task AddCurrencyPairToGroup(CurrencyPair currencyPair, WatchlistGroupModel group)
    {
        // Remove from other groups first
        await group.Watchlist.RemoveCurrencyPairFromGroup(currencyPair);
        // The pair is removed from its watchlist's groups first, so it ends up in this group only.
        await group.AddFilterCurrencyPair(currencyPair);
    }

    public async Task ClearWatchlist(WatchlistModel watchlistModel)
    {
        await watchlistModel.ClearWatchlist();
        // A DisabledMarketTypeKeys change is raised by hand so the filtered book rebuilds after
        // the watchlist is cleared.
        await WatchlistFilteredBook.WatchlistModel_PropertyChanged(
            watchlistModel, 
            new PropertyChangedEventArgs(nameof(WatchlistModel.DisabledMarketTypeKeys)));
    }

    private Task allRefreshLocksHaveBeenRemovedWorkflow()
    {
        // With no refresh locks left there is nothing to wait for, so updatingLock is left as it
        // is and stays with whoever holds it.
        if (refreshLocks.IsEmpty)
        {
            return Task.CompletedTask;
        }
        
        var wasTaken = false;
        
        try
        {
            // The empty try with the wait inside finally means a thread abort cannot land between
            // taking the lock and setting wasTaken, so a taken lock is never left unrecorded.
            try { }
            finally
            {
                // Wait(0) never blocks: it returns false at once when another caller already holds
                // updatingLock, and only the caller that got it starts the polling loop below.
                wasTaken = updatingLock.Wait(0);
            }

            // If it's false, that means we called wait just now and it returned false.
            // So it's already taken by an async call OR we are not the absolute first one. 
            if (!wasTaken)
            {
                return Task.CompletedTask;
            }
        
            return Task.Run(async () =>
            {
                while (!refreshLocks.IsEmpty)
                {
                    // Task.Delay reads this value as milliseconds, so an interval of 5 polls every
                    // 5 ms, not every 5 seconds.
                    await Task.Delay(watchlistGenericConfiguration.TimerIntervalSeconds);            
                }
            
                // Released only once every watchlist's refresh lock has been removed, which lets
                // the next BeginUpdatingWatchlistIfNeeded run.
                updatingLock.Release();
            
            });
        }
        // From waiting.                                    
        catch(OperationCanceledException)
        {   
            return Task.CompletedTask;
        }
    }

    private void ResetWatchlistModel(WatchlistModel watchlistModel)
    {
        WatchlistsModelOnReset?.Invoke(watchlistModel);
        RefreshWatchlistModel(watchlistModel);
    }

    /// <summary>
    /// This method is to be called anytime we update DISABLED market types which means that it is probable that the
    /// required crypto currencies to support executing MAY have changed.
    /// </summary>
    private async Task UpdateMarketTypesWithAutoSave(SemaphoreSlim sem, Func<Task> SaveWatchlists)
    {
        await priceUpdater.RespectWorkflowLock(sem, async () =>
        {
            // The watchlist is read before saving so the reset event names the watchlist that was
            // selected when the work began.
            var watchlistModel = watchlistFiltersService.WatchlistModel;
            await SaveWatchlists();
        
            // While the above services run synchronously, the filtered book workflow ought to take an async turn
            // since it relies on the ExchangeInfoService which is an async notification.
            await WatchlistFilteredBook.PropertyChanged.AfterChangesSettled(
                nameof(WatchlistFilteredBook.IsFiltering),  TimeSpan.FromSeconds(5));
            
            // The reset event fires only after saving and settling, while the lock is still held.
            WatchlistsModelOnReset?.Invoke(watchlistModel);
        });
    }

    /// <summary>
    /// This method assesses what symbols are actually being traded in order
    /// to assess which exchanges ought to be flagged as "Paper" or "Offline"
    /// in the <see cref="WatchlistModel.UnavailableExchanges"/> list that, EFFECTIVELY,
    /// disables those exchanges when they are part of the sidebar "quote cryptocurrencies" list.
    /// </summary>
    private void UpdateWatchlistUnavailableExchange(WatchlistModel watchlist)
    {
        // Watchlists with no registered refresh service are skipped and their unavailable
        // exchanges are left as they are.
        if (!refreshServices.TryGetValue(watchlist, out _))
        {
            return;
        }

        // Exchanges where no enabled market has a pair, checked one exchange at a time.
        var exchangesThatNeedToBeTraded = watchlist.EnabledExchangeAndMarketTypeKeys
            .GroupBy(x => x.ExchangeType)
            .Where(group => !WatchlistFilteredBook.DoesGroupHaveAtLeastOneCryptoCurrencyPair(
                group, watchlist.EnabledExchangeAndMarketTypeKeys, out _))
            .Select(group => group.Key)
            .ToHashSet();

        // All keys of exchanges that do have a pair; the two sets never share an exchange.
        var exchangeAndMarketTypeKeysThatWeCanTrade = watchlist.EnabledExchangeAndMarketTypeKeys
            .GroupBy(x => x.ExchangeType)
            .Where(group => WatchlistFilteredBook.DoesGroupHaveAtLeastOneCryptoCurrencyPair(
                group, watchlist.EnabledExchangeAndMarketTypeKeys,  out _))
            .SelectMany(x => x)
            .ToList();
        
        foreach (var exchange in exchangesThatNeedToBeTraded)
        {
            DoesGroupHaveAtLeastOneCurrencyPairHelper(
                exchange, watchlist, out _, out var hasAtLeastOneAvailablePair);
            
            if (hasAtLeastOneAvailablePair)
            {
                watchlist.UnavailableExchanges.Remove(exchange);
            }
            else
            {
                watchlist.UnavailableExchanges.Add(exchange);
            }
        }

        // One exchange can have several keys, so it stays in UnavailableExchanges only when none
        // of its keys has an available pair.
        foreach (var exchangeGroup in exchangeAndMarketTypeKeysThatWeCanTrade.GroupBy(x => x.ExchangeType))
        {
            var hasAtLeastOneAvailablePair = exchangeGroup.Any(exchangeAndMarketTypeKey =>
            {
                DoesGroupHaveAtLeastOneCurrencyPairHelper(
                    exchangeAndMarketTypeKey, watchlist, out _, out var keyHasAvailablePair);
                return keyHasAvailablePair;
            });
            
            if (hasAtLeastOneAvailablePair)
            {
                watchlist.UnavailableExchanges.Remove(exchangeGroup.Key);
            }
            else
            {
                watchlist.UnavailableExchanges.Add(exchangeGroup.Key);
            }
        }
    }
}
