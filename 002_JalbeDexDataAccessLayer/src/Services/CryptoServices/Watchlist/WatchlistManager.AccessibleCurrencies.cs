/*
 * Keeps each watchlist's currency pairs in step with the feeds and registrations that update them.
 * The public add and remove methods change a watchlist's pair set under a semaphore and register
 * or drop order, position, chart and market-detail updates for each pair. When the changed
 * watchlist is the selected one, they also raise UpdatingChanged. Each watchlist maps to a list of
 * refresh services, keyed by exchange, endpoint and request parameters. UpdateTickersAsync builds
 * that list, starts it and sends incoming tickers through a shared callback that fills the
 * information storage and registers position updates. Paywall plan changes rerun this for the
 * selected watchlist, and an obsolete plan resets it to BtcUsdt alone.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.CryptoExchange.Endpoint;
using JalbeDex.ApplicationCore.Primitives.Enums.CryptoExchange.Event;
using JalbeDex.ApplicationCore.Primitives.Enums.CryptoExchange.Request;
using JalbeDex.ApplicationCore.Primitives.Enums.Paywall;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.CryptoExchange;
using JalbeDex.ApplicationCore.Primitives.Interfaces.CryptoExchange.REST.Endpoint;
using JalbeDex.ApplicationCore.Primitives.Interfaces.GlobalMarket;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Repository;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Services.CryptoExchange;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Services.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.CryptoExchange.Balance;
using JalbeDex.ApplicationCore.Primitives.Models.CryptoExchange.Order;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.TradeOperations.ComplexOrders;
using System.Runtime.CompilerServices;
using CryptoBalanceEntriesEvent = JalbeDex.ApplicationCore.Primitives.Models.CryptoExchange.Event.CryptoBalanceEntriesEvent;
using Balance = JalbeDex.ApplicationCore.Primitives.Models.CryptoExchange.Balance.Balance;
using CryptoOrder = JalbeDex.ApplicationCore.Primitives.Models.CryptoExchange.Order.CryptoOrder;
using Candle = JalbeDex.ApplicationCore.Primitives.Models.Chart.Candle;
using CurrencyPair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;
using Enum = System.Enum;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using static JalbeDex.ApplicationCore.Localization.Localization.Strings;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist
{
    public partial class WatchlistManager : InitializableService, IPaywallAware, IDisposable
    {
        /// <summary>
        /// Resolves a pair's exchange and, through it, the market settings that decide which order,
        /// position and ticker features a pair may use.
        /// </summary>
        private readonly IExchangeService _exchangeService;
        private readonly ITradeService _tradeService;
        private readonly IPaywallController _paywallController;
        private readonly INotificationManager _notificationManager;
        private readonly IOptionStorage _optionStorage;
        private readonly IInformationStorage _informationStorage;
        private readonly IChartStorage _chartStorage;
        private readonly IOrderBookStorage _orderBookStorage;
        private readonly IRecentTradeStorage _recentTradeStorage;
        private readonly IBalanceStorage _balanceStorage;
        private readonly ICurrencyConverterService _currencyConverterService;
        private readonly IMarketCapService _marketCapService;
        private readonly ICustomCurrencyService _customCurrencyService;
        private readonly IUpdateTracker _updateTracker;
        private readonly IUserOrderUpdateController _userOrderUpdateController;
        private readonly IPositionUpdateController _positionUpdateController;
        private readonly IMarketDetailsUpdateController _marketDetailsUpdateController;
        private readonly IChartUpdateController _chartUpdateController;
        /// <summary>
        /// Refresh services for each watchlist, keyed by the model instance.
        /// StopUpdatingWatchlistIfNeeded replaces a value with a filtered copy instead of changing
        /// it in place, so code that is already enumerating the old list keeps a stable list.
        /// </summary>
        private readonly Dictionary<WatchlistModel, List<IWatchlistRefreshService>> _watchlistRefreshServices = new();
        /// <summary>
        /// Each semaphore below is created with a count of 1 and acts as a mutex. This one
        /// serializes RemoveCurrencyFromWatchlistAsync.
        /// </summary>
        private readonly SemaphoreSlim _setWatchlistCurrencyLocker = new(1, 1);
        /// <summary>
        /// Serializes ClearWatchlist, so two clears cannot interleave their unregister calls.
        /// </summary>
        private readonly SemaphoreSlim _clearWatchlistLocker = new(1, 1);
        /// <summary>
        /// Taken synchronously inside the ticker callback while it reads the pairs of all
        /// watchlists.
        /// </summary>
        private readonly SemaphoreSlim _watchlistModelsLocker = new(1, 1);
        /// <summary>
        /// Held for the whole of UpdateTickersAsync, including its 500 ms wait, so ticker setups
        /// for different watchlists run one after another.
        /// </summary>
        private readonly SemaphoreSlim _updateTickersLocker = new(1, 1);
        /// <summary>
        /// Shared by RemoveAccessibleCurrencyAsync and every Add*AccessibleCurrencyAsync method, so
        /// adding and removing pairs never overlap.
        /// </summary>
        private readonly SemaphoreSlim _addWatchlistRefreshServiceLocker = new(1, 1);
        /// <summary>
        /// Serializes GetNeedCommonOrdersAsync, which the ticker callback calls for each batch it
        /// receives.
        /// </summary>
        private readonly SemaphoreSlim _getNeedCommonOrdersGateLocker = new(1, 1);
        /// <summary>
        /// Subscription obtained in the constructor and disposed in Dispose.
        /// </summary>
        private readonly IDisposable? _paywallSubscription;

        /// <summary>
        /// Most methods compare their watchlist argument with this property to decide whether to
        /// raise UpdatingChanged. HandlePlanChanged does nothing while it is null.
        /// </summary>
        public WatchlistModel? SelectedWatchlistModel { get; private set; }

        public event Func<Task>? SelectedWatchlistModelChanged;
        public event Func<(List<ExchangeAndMarketTypeKey> toAdd, List<ExchangeAndMarketTypeKey> toRemove), Task>? MarketDetailsUpdatingChanged;
        /// <summary>
        /// Raised through ChangeUpdatingAsync with the pairs that began or stopped updating on the
        /// selected watchlist.
        /// </summary>
        public event Func<(List<CurrencyPair> toAdd, List<CurrencyPair> toRemove), Task>? UpdatingChanged;
        /// <summary>
        /// Awaited at the end of UpdateTickersAsync, after every refresh service has been told to
        /// start refreshing.
        /// </summary>
        public event Func<Task>? WatchlistLoaded;
        public event Func<Task>? WatchlistChanged;

        /// <summary>
        /// Stores the dependencies and subscribes to paywall changes. Both paywall callbacks go to
        /// HandlePlanChanged, and isObsolete tells an updated plan apart from an obsolete one.
        /// </summary>
        public WatchlistManager(
            IExchangeService exchangeService, 
            ITradeService tradeService, 
            IPaywallController paywallController,
            INotificationManager notificationManager,
            IOptionStorage optionStorage,
            IInformationStorage informationStorage,
            IChartStorage chartStorage,
            IOrderBookStorage orderBookStorage,
            IRecentTradeStorage recentTradeStorage,
            IBalanceStorage balanceStorage,
            ICurrencyConverterService currencyConverterService,
            IMarketCapService marketCapService,
            ICustomCurrencyService customCurrencyService,
            IUpdateTracker updateTracker,
            IUserOrderUpdateController userOrderUpdateController,
            IPositionUpdateController positionUpdateController,
            IMarketDetailsUpdateController marketDetailsUpdateController,
            IChartUpdateController chartUpdateController)
        {
            _exchangeService = exchangeService;
            _tradeService = tradeService;
            _paywallController = paywallController;
            _notificationManager = notificationManager;
            _optionStorage = optionStorage;
            _informationStorage = informationStorage;
            _chartStorage = chartStorage;
            _orderBookStorage = orderBookStorage;
            _recentTradeStorage = recentTradeStorage;
            _balanceStorage = balanceStorage;
            _currencyConverterService = currencyConverterService;
            _marketCapService = marketCapService;
            _customCurrencyService = customCurrencyService;
            _updateTracker = updateTracker;
            _userOrderUpdateController = userOrderUpdateController;
            _positionUpdateController = positionUpdateController;
            _marketDetailsUpdateController = marketDetailsUpdateController;
            _chartUpdateController = chartUpdateController;
            // The subscription starts here, so plan notifications can arrive before any watchlist
            // is selected. HandlePlanChanged returns early in that case.
            _paywallSubscription = _paywallController.SubscribePaywall(updating: () => HandlePlanChanged(isObsolete: false), obsolete: () => HandlePlanChanged(isObsolete: true), this);
        }

        /// <summary>
        /// Returns without any side effects when the pair is not in the watchlist. Once the pair is
        /// removed, the watchlist is deactivated only if every refresh service reports that it
        /// stopped. A watchlist with no entry in _watchlistRefreshServices keeps stopUpdating true
        /// and is therefore deactivated.
        /// </summary>
        public async Task RemoveCurrencyFromWatchlistAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            await _setWatchlistCurrencyLocker.WaitAsync();

            try
            {
                // 1. Попытаться удалить из локальной модели
                if (watchlistModel.CurrencyPairs.Remove(currencyPair) == false)
                    return; // Если пары нет, выходим

                // Если мы дошли сюда — пара была и удалена.
                UnregisterUserOrderUpdateAsync(watchlistModel, currencyPair);
                // These helpers return void, so the removal goes on without waiting for the order,
                // position or order-book updates they start.
                UnregisterPositionUpdateAsync(watchlistModel, currencyPair);
                DeactivateAccessibleCurrencyPairAsync(watchlistModel, currencyPair);

                // 2. Обновить UI, если это текущий список
                if (watchlistModel == SelectedWatchlistModel)
                    await ChangeUpdatingAsync(toAdd: new List<CurrencyPair>(), toRemove: new List<CurrencyPair>(1) { currencyPair });

                // 3. Сохранение в БД
                await _optionStorage.SaveOptionAsync(watchlistModel);

                // 4. Рекурсивная проверка зависимостей
                bool stopUpdating = true;
                // StopUpdatingWatchlistIfNeeded replaces the dictionary entry with a new list.
                // This foreach therefore keeps walking the list it began with, and services
                // already removed from the map are still visited.
                if (_watchlistRefreshServices.TryGetValue(watchlistModel, out var serviceRefreshes))
                {
                    foreach (var serviceRefresh in serviceRefreshes)
                        stopUpdating &= StopUpdatingWatchlistIfNeeded(watchlistModel, serviceRefresh);
                }

                // The &= fold lets any single service that still has symbols keep the watchlist
                // active. For example, with services returning true, false and true, stopUpdating
                // ends false and nothing is deactivated.
                if (stopUpdating)
                    await DeactivateWatchlistAsync(watchlistModel);
            }
            finally
            {
                _setWatchlistCurrencyLocker.Release();
            }
        }

        /// <summary>
        /// Refuses to delete the last watchlist: with one or zero watchlists it shows an error
        /// notification and returns false. Otherwise it clears the model, which leaves BtcUsdt,
        /// stops refresh services that have no symbols, removes the model and returns true.
        /// </summary>
        public async Task<bool> ClearWatchlistAsync(WatchlistModel watchlistModel)
        {
            List<IWatchlistRefreshService>? watchlistRefreshServices;

            if (WatchlistModels.Count <= 1)
            {
                _notificationManager.ShowNotification(LastWatchlistDeletionError, ErrorText, NotificationType.Error, null);

                return false;
            }

            await ClearWatchlist(watchlistModel);
            
            // The results of StopUpdatingWatchlistIfNeeded are ignored here, because the model is
            // removed from WatchlistModels whatever they return.
            if (_watchlistRefreshServices.TryGetValue(watchlistModel, out watchlistRefreshServices))
            {
                foreach (var watchlistRefreshService in watchlistRefreshServices)
                    StopUpdatingWatchlistIfNeeded(watchlistModel, watchlistRefreshService);
            }
            
            // WatchlistModels is changed through Executor.UseMainThread at this point, whereas
            // StopUpdatingWatchlistIfNeeded removes from it directly.
            Executor.UseMainThread(() => WatchlistModels.Remove(watchlistModel), CancellationToken.None);
            
            return true;
        }
        
        /// <summary>
        /// A lighter removal than RemoveCurrencyFromWatchlistAsync: it does not save options, check
        /// refresh services or deactivate the watchlist. An absent pair leaves everything
        /// untouched.
        /// </summary>
        public async Task RemoveAccessibleCurrencyAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            await _addWatchlistRefreshServiceLocker.WaitAsync();

            try
            {
                if (watchlistModel.CurrencyPairs.Remove(currencyPair) == true)
                {
                    UnregisterUserOrderUpdateAsync(watchlistModel, currencyPair);
                    UnregisterPositionUpdateAsync(watchlistModel, currencyPair);
                    DeactivateAccessibleCurrencyPairAsync(watchlistModel, currencyPair);
                    if (watchlistModel == SelectedWatchlistModel)
                        await ChangeUpdatingAsync(new List<CurrencyPair>(), new List<CurrencyPair>(1) { currencyPair });
                }
            }
            finally
            {
                _addWatchlistRefreshServiceLocker.Release();
            }
        }

        /// <summary>
        /// The pair is appended even when RegisterUserOrderUpdateAsync skips registration, for
        /// example when the pair has no exchange or its market lacks SdkAndApi user-order support.
        /// </summary>
        public async Task AddLimitOrdersAccessibleCurrencyAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            await _addWatchlistRefreshServiceLocker.WaitAsync();

            try
            {
                RegisterUserOrderUpdateAsync(watchlistModel, currencyPair);
                AppendCurrencyToWatchlist(watchlistModel, currencyPair);
            }
            finally
            {
                _addWatchlistRefreshServiceLocker.Release();
            }
        }
        
        /// <summary>
        /// A pair without an exchange or market type, or whose exchange cannot be resolved, returns
        /// before the lock is taken and is not added at all. This differs from
        /// AddLimitOrdersAccessibleCurrencyAsync.
        /// </summary>
        public async Task AddPositionDetailsAccessibleCurrencyAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            if (currencyPair.ExchangeType == null || currencyPair.MarketType == null)
                return;

            var exchange = currencyPair.GetExchange(_exchangeService);

            if (_exchangeService.TryGetExchange(exchange, out var crossPlatformExchange) == false || crossPlatformExchange == null)
                return;

            await _addWatchlistRefreshServiceLocker.WaitAsync();

            try
            {
                RegisterPositionUpdateAsync(watchlistModel, currencyPair, crossPlatformExchange);
                AppendCurrencyToWatchlist(watchlistModel, currencyPair);
            }
            finally
            {
                _addWatchlistRefreshServiceLocker.Release();
            }
        }
        
        public async Task AddMarketDetailsAccessibleCurrencyAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            await _addWatchlistRefreshServiceLocker.WaitAsync();

            try
            {
                // Prefers the pair stored in the information storage under the same exchange,
                // market and symbol, and falls back to the argument otherwise. For example, a
                // stored "ETHUSDT" entry for that exchange and market replaces the argument for
                // the chart and balance calls.
                CurrencyPair cachedSymbol = currencyPair.ExchangeType == null || currencyPair.MarketType == default
                    ? currencyPair
                    : (_informationStorage.CurrencyPairs.TryGetValue((currencyPair.ExchangeType, currencyPair.MarketType), out var currencyPairs) == true
                        ? (currencyPairs.TryGetValue(currencyPair.Symbol, out var _currencyPair) == true ? _currencyPair : currencyPair)
                        : currencyPair);

                // Runs the three registrations at once. Market details use the original pair,
                // while the chart and the synthetic balance use the cached pair and its base
                // asset.
                await Task.WhenAll(
                    _marketDetailsUpdateController.RegisterIfNeedAsync(currencyPair),
                    _chartUpdateController.RegisterIfNeedAsync(watchlistModel.SelectedTimeFrame, cachedSymbol),
                    _balanceStorage.InitializeSyntheticBalanceAsync(cachedSymbol.BaseAsset));

                // The append, and any UpdatingChanged it raises for the selected watchlist, runs
                // on a thread-pool thread.
                await Task.Run(() => AppendCurrencyToWatchlist(watchlistModel, currencyPair));
            }
            finally
            {
                _addWatchlistRefreshServiceLocker.Release();
            }
        }

        /// <summary>
        /// Detaching before attaching keeps OnExchangeReloadFinished attached only once, even if
        /// this method runs again. Watchlists are then loaded on the thread pool, and the method
        /// waits for that load.
        /// </summary>
        private async Task SubscribeExchangeReloadAsync()
        {
            _exchangeService.ExchangeReloadFinished -= OnExchangeReloadFinished;
            _exchangeService.ExchangeReloadFinished += OnExchangeReloadFinished;

            await Task.Run(() => LoadWatchlistsAsync());
        }

        /// <summary>
        /// Runs the action under the semaphore that GetWatchlistLocker returns for this watchlist.
        /// </summary>
        private async Task ExecuteWithLockAsync(WatchlistModel watchlistModel, Func<Task> action)
        {
            var locker = GetWatchlistLocker(watchlistModel);

            await ExecuteWithLockAsync(locker, action);
        }

        /// <summary>
        /// The semaphore is released in finally, so an action that throws does not leave the lock
        /// held. ConfigureAwait(false) lets the action resume without the captured context.
        /// </summary>
        private async Task ExecuteWithLockAsync(SemaphoreSlim locker, Func<Task> action)
        {
            await locker.WaitAsync().ConfigureAwait(false);

            try
            {
                await action();
            }
            finally
            {
                locker.Release();
            }
        }

        /// <summary>
        /// Refreshes the selected watchlist's ticker setup whenever the plan changes. For an
        /// obsolete plan it also clears the watchlist to BtcUsdt, saves it, stops refresh services
        /// that have no symbols and reports the swap.
        /// </summary>
        private async Task HandlePlanChanged(bool isObsolete)
        {
            var watchlistModel = SelectedWatchlistModel;

            if (watchlistModel == null)
                return;

            // A snapshot taken before any clearing. It serves as the allowed pairs for both ticker
            // updates and as the removal list sent to UpdatingChanged.
            var allowedCurrencyPairs = watchlistModel.CurrencyPairs.ToArray();

            // The TryGetValue result doubles as stopUpdating: true when the watchlist already has
            // an entry in the services map.
            await UpdateTickersAsync(watchlistModel, _watchlistRefreshServices.TryGetValue(watchlistModel, out var watchlistRefreshServices), allowedCurrencyPairs);
            
            if (isObsolete == false)
                return;

            await ClearWatchlist(watchlistModel);

            // ClearWatchlist already appended BtcUsdt, and CurrencyPairs.Add reports duplicates by
            // returning false, so this Add does not create a second entry.
            watchlistModel.CurrencyPairs.Add(BtcUsdt);
            await _optionStorage.SaveOptionAsync(watchlistModel);

            // This is the list fetched before clearing. StopUpdatingWatchlistIfNeeded may replace
            // the dictionary entry while the loop walks the old list.
            if (watchlistRefreshServices != null)
            {
                foreach (var refreshService in watchlistRefreshServices)
                    StopUpdatingWatchlistIfNeeded(watchlistModel, refreshService);
            }

            // With stopUpdating false, UpdateTickersAsync waits 500 ms and returns without
            // starting refresh if any pair still lacks a stored ticker item.
            await UpdateTickersAsync(watchlistModel, stopUpdating: false, allowedCurrencyPairs);
            
            // The UI is told BtcUsdt was added and every old pair was removed. If the old set
            // already held BtcUsdt, it appears in both lists.
            if (SelectedWatchlistModel == watchlistModel)
                await ChangeUpdatingAsync([BtcUsdt], allowedCurrencyPairs.ToList());
        }

        private async Task InitializeWatchlistAsync(WatchlistModel watchlistModel)
        {
            // Detaching before attaching keeps one OnPropertyChanged handler per model across
            // repeated initialization.
            watchlistModel.PropertyChanged -= OnPropertyChanged;
            watchlistModel.PropertyChanged += OnPropertyChanged;

            // Charts are registered only for the first N pairs, where N is the plan's
            // CurrencyPairAvailabilityCount. For example, with N = 3 and pairs A, B, C, D, only A,
            // B and C are registered, in the set's enumeration order.
            var watchlistCommonCurrencies = watchlistModel.CurrencyPairs.Take(_paywallController.CurrencyPairAvailabilityCount).ToHashSet();
            
            foreach (var currencyPair in watchlistCommonCurrencies)
                await _chartUpdateController.RegisterIfNeedAsync(watchlistModel.SelectedTimeFrame, currencyPair);
            
             // stopUpdating is true when the watchlist has no entry, an empty list, or only
             // services that are not yet initialized.
             bool stopUpdating = _watchlistRefreshServices.TryGetValue(watchlistModel, out var refreshServices) == false || refreshServices.Count == 0 || refreshServices.All(rs => rs.Initialized == false);

             // TryAdd keeps an existing list, so services built earlier survive reinitialization.
             _watchlistRefreshServices.TryAdd(watchlistModel, new List<IWatchlistRefreshService>());

             await UpdateTickersAsync(watchlistModel, stopUpdating, watchlistModel.CurrencyPairs.ToArray());
        }

        /// <summary>
        /// Creates the watchlist's list on first use. It skips adding a service when one already
        /// exists with the same exchange instance, endpoint and parameters, where the parameter
        /// match relies on that type's Equals.
        /// </summary>
        private void AddWatchlistRefreshService<TIn>(WatchlistModel watchlistModel, ICrossPlatformExchange exchange, TIn parameter,
            EndpointType endpointType, Func<UpdateData<Ticker[]>, Task> tickersAction)
        {
            if (_watchlistRefreshServices.TryGetValue(watchlistModel, out var watchlistRefreshServices) == false)
            {
                watchlistRefreshServices = new List<IWatchlistRefreshService>();
                _watchlistRefreshServices.Add(watchlistModel, watchlistRefreshServices);
            }

            foreach (var r in watchlistRefreshServices)
            {
                if (r.Exchange.Target == exchange && r.EndpointType == endpointType && Equals(r.RequestParameters, parameter))
                {
                    return;
                }
            }


            var watchlistRefreshService = new WatchlistRefreshService<TIn>(exchange, parameter, endpointType, tickersAction);

            watchlistRefreshServices.Add(watchlistRefreshService);
        }

        /// <summary>
        /// Returns false at once for a service that still has symbols. Otherwise it stops the
        /// exchange refresh if the exchange reference is alive, drops the service from the map,
        /// recurses over the remaining services and returns true only if all of them stopped. For
        /// example, with two empty services, both are stopped and the list ends empty.
        /// </summary>
        private bool StopUpdatingWatchlistIfNeeded(WatchlistModel watchlistModel, IWatchlistRefreshService watchlistRefreshService)
        {
            if (watchlistRefreshService.HasSymbols)
                return false;

            bool stopUpdating = true;

            if (watchlistRefreshService.Exchange.IsAlive)
                watchlistRefreshService.Exchange.Target.StopRefreshingData(watchlistRefreshService.RequestParameters, watchlistRefreshService.EndpointType);

            if (_watchlistRefreshServices.TryGetValue(watchlistModel, out var watchlistRefreshServices))
            {
                // The entry is replaced with a filtered copy, not edited in place, so callers
                // iterating the previous list are unaffected.
                watchlistRefreshServices = watchlistRefreshServices.Where(rs => rs != watchlistRefreshService).ToList();
                _watchlistRefreshServices[watchlistModel] = watchlistRefreshServices;

                foreach (var refreshService in watchlistRefreshServices)
                    stopUpdating &= StopUpdatingWatchlistIfNeeded(watchlistModel, refreshService);
            }

            // This counts watchlists that have an entry in the map, not the services in this list.
            if (_watchlistRefreshServices.Count == 0)
                WatchlistModels.Remove(watchlistModel);

            return stopUpdating;
        }

        /// <summary>
        /// When no handler is attached, nothing happens. With several handlers, invoking a
        /// Func&lt;Task&gt; event returns only the last handler's task, so only that handler is
        /// awaited.
        /// </summary>
        private async Task ChangeUpdatingAsync(List<CurrencyPair> toAdd, List<CurrencyPair> toRemove)
        {
            if (UpdatingChanged != null)
                await UpdatingChanged((toAdd, toRemove));
        }
        
        private async Task ClearWatchlist(WatchlistModel watchlistModel)
        {
            await _clearWatchlistLocker.WaitAsync();
            
            try
            {
                // Clearing always leaves BtcUsdt as the only pair, then tears down the feeds and
                // the registrations. The chart and market-detail ones are dropped whole, so only
                // clearing the selected watchlist drops them; another one's deletion keeps the
                // selected watchlist updating.
                watchlistModel.CurrencyPairs.Clear();
                AppendCurrencyToWatchlist(watchlistModel, BtcUsdt);
                await DeactivateWatchlistAsync(watchlistModel);
                await _tradeService.OrderUpdateController.UnregisterAsync(nameof(UnregisterUserOrderUpdateAsync));
                await _tradeService.PositionUpdateController.UnregisterAsync(nameof(UnregisterPositionUpdateAsync));
                if (watchlistModel == SelectedWatchlistModel)
                {
                    await _chartUpdateController.UnregisterAllAsync();
                    await _marketDetailsUpdateController.UnregisterAllAsync();
                }
            }
            finally
            {
                _clearWatchlistLocker.Release();
            }
        }
        
        /// <summary>
        /// Adds the pair and returns if it was already present. When another pair in the watchlist
        /// shares the exchange and market, its candle and order book are copied under the new
        /// symbol so the pair shows data before its own feed arrives. Chart updates are registered
        /// at the end in every case.
        /// </summary>
        private async Task ActivateAccessibleCurrencyPairAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            if (watchlistModel.CurrencyPairs.Add(currencyPair) == false)
                return;
            
            CurrencyPair watchlistModelCurrencyPair;

            // A pair without exchange or market becomes a synthetic USDT pair whose data is copied
            // from the watchlist's first pair that has an exchange and market, on that pair's
            // exchange and market. Example: base ETH gives symbol ETHUSDT.
            if (currencyPair.MarketType == null || currencyPair.ExchangeType == null)
            {
                // When no pair has both an exchange and a market, this is null. The synthetic pair
                // then gets null exchange and market, and the copying branch is skipped.
                watchlistModelCurrencyPair = watchlistModel.CurrencyPairs.FirstOrDefault(item => item.ExchangeType != null && item.MarketType != null)!;

                currencyPair = new CurrencyPair(watchlistModelCurrencyPair?.ExchangeType, watchlistModelCurrencyPair?.MarketType, $"{currencyPair.BaseAsset}USDT", currencyPair.BaseAsset, "USDT");
            }
            else
            {
                // The pair was added just above, so this search finds at least one match, which
                // may be the pair itself.
                watchlistModelCurrencyPair = watchlistModel.CurrencyPairs.FirstOrDefault(item =>
                                                                                 item.ExchangeType ==
                                                                                 currencyPair.ExchangeType &&
                                                                                 item.MarketType == currencyPair.MarketType)!;
            }

            string currencyPairSymbol = currencyPair.Symbol;

            if (watchlistModelCurrencyPair != null)
            {
                Candle? candle = null;
                OrderBook? orderBook = null;

                // The synthetic pair takes the source pair's exchange and market, so both are set
                // when this branch runs for it.
                if (_chartStorage.Candles.TryGetValue((currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value, watchlistModel.SelectedTimeFrame), out var candles))
                {
                    if (candles.TryGetValue(watchlistModelCurrencyPair.Symbol, out var candle1))
                    {
                        // The copied candle is stored under the new symbol in the same exchange,
                        // market and time-frame dictionary that the source candle came from.
                        candle = new Candle(candle1, currencyPairSymbol);

                        candles[currencyPairSymbol] = candle;
                    }
                }

                if (_orderBookStorage.OrderBooks.TryGetValue((currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value), out var orderBooks))
                {
                    if (orderBooks.TryGetValue(watchlistModelCurrencyPair.Symbol, out var orderBook1))
                    {
                        // Asks and Bids are copied with Array.Clone, so the new book does not
                        // share the source's array instances.
                        orderBook = new OrderBook((OrderBookLine[])orderBook1.Asks.Clone(), (OrderBookLine[])orderBook1.Bids.Clone(), currencyPair.Symbol);
                        
                        orderBooks[currencyPair.Symbol] = orderBook;
                    }
                }

                // The storage update tasks are discarded, so this method does not wait for them to
                // finish.
                if (candle != null)
                    _ = _chartStorage.UpdateCandleAsync(currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value, watchlistModel.SelectedTimeFrame, candle);

                if (orderBook != null)
                    _ = _orderBookStorage.UpdateOrderBookAsync(currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value, orderBook);

                if (watchlistModel == SelectedWatchlistModel)
                    await ChangeUpdatingAsync(new List<CurrencyPair>(1) { currencyPair }, new List<CurrencyPair>());
            }
           
            await _chartUpdateController.RegisterIfNeedAsync(watchlistModel.SelectedTimeFrame, currencyPair);
        }

        /// <summary>
        /// Removes the pair from chart updates and from every refresh service of the watchlist. For
        /// pairs with an exchange and market, it also drops the pair's order book and pushes a null
        /// order-book update. The watchlist must have an entry in _watchlistRefreshServices,
        /// because RemoveWatchingSymbol uses the dictionary indexer, which throws
        /// KeyNotFoundException on a missing key.
        /// </summary>
        private void DeactivateAccessibleCurrencyPairAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            RemoveWatchingSymbol(watchlistModel, currencyPair);

            if (currencyPair.ExchangeType != null && currencyPair.MarketType != null)
            {
                // Removes the order book for the pair, then pushes a null update for its exchange
                // and market. This runs only when the pair has both an exchange and a market type.
                if (_orderBookStorage.OrderBooks.TryGetValue((currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value), out var orderBooks))
                    orderBooks.Remove(currencyPair.Symbol);

                _ = _orderBookStorage.UpdateOrderBookAsync(currencyPair.ExchangeType!.Value, currencyPair.MarketType!.Value, null);
            }
        }

        private void RemoveWatchingSymbol(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            _chartUpdateController.Unregister(watchlistModel.SelectedTimeFrame, currencyPair);

            foreach (var watchlistRefreshService in _watchlistRefreshServices[watchlistModel])
                watchlistRefreshService.RemoveSymbol(currencyPair);
        }

        /// <summary>
        /// Works on a snapshot of WatchlistModels. It collects the (exchange, market) key of every
        /// pair that has both values across all watchlists. When PriceUpdateController.HasAny is
        /// true, it also collects the keys whose market supports the Position endpoint in any form
        /// and passes them to SetPositionsAsync.
        /// </summary>
        private async Task<HashSet<ExchangeAndMarketTypeKey>> GetNeedCommonOrdersAsync()
        {
            await _getNeedCommonOrdersGateLocker.WaitAsync();

            try
            {
                var modelsSnapshot = WatchlistModels.ToList();
                var watchlistsCurrencyPairs = new List<ExchangeAndMarketTypeKey>();

                var needPositions = new List<ExchangeAndMarketTypeKey>();

                foreach (var watchlistModel in modelsSnapshot)
                {
                    foreach (var currencyPair in watchlistModel.CurrencyPairs)
                    {
                        if (currencyPair.ExchangeType == null || currencyPair.MarketType == null)
                            continue;

                        var key = new ExchangeAndMarketTypeKey(currencyPair.ExchangeType.Value, currencyPair.MarketType.Value);
                        watchlistsCurrencyPairs.Add(key);

                        // When HasAny is false, needPositions stays empty, and SetPositionsAsync
                        // is still called with that empty list.
                        if (PriceUpdateController.HasAny() == false)
                            continue;

                        var exchange = currencyPair.GetExchange(_exchangeService);
                        if (_exchangeService.TryGetExchange(exchange, out var crossPlatformExchange) && crossPlatformExchange != null)
                        {
                            if (crossPlatformExchange.ExchangeSettings.TryGetValue(currencyPair.MarketType!.Value,
                                out var marketSettings))
                            {
                                if (marketSettings.API.Endpoints[EndpointType.Position] != EndpointSupportType.None)
                                    needPositions.Add(key);
                            }
                        }
                    }
                }

                await PriceUpdateController.SetPositionsAsync(needPositions);
                // The set collapses repeated keys according to the key type's equality. For
                // example, two watchlists holding pairs on the same exchange and market contribute
                // one key each to the list before it becomes a set.
                return new HashSet<ExchangeAndMarketTypeKey>(watchlistsCurrencyPairs);
            }
            finally
            {
                _getNeedCommonOrdersGateLocker.Release();
            }
        }

        /// <summary>
        /// Registers only when the pair has an exchange and market, the exchange resolves, its
        /// market settings exist and the UserOrder endpoint is SdkAndApi. The registration task is
        /// not awaited.
        /// </summary>
        private void RegisterUserOrderUpdateAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            if (currencyPair.ExchangeType == null || currencyPair.MarketType == null)
                return;

            var exchange = currencyPair.GetExchange(_exchangeService);

            if (_exchangeService.TryGetExchange(exchange, out var crossPlatformExchange) != true || crossPlatformExchange == null)
                return;

            if (crossPlatformExchange.ExchangeSettings.TryGetValue(currencyPair.MarketType.Value, out var parameters) != true)
                return;

            if (parameters.API.Endpoints[EndpointType.UserOrder] != EndpointSupportType.SdkAndApi)
                return;

            _tradeService.OrderUpdateController.RegisterAsync(currencyPair);
        }
        
        /// <summary>
        /// Unregisters unconditionally, including pairs that were never registered.
        /// </summary>
        private void UnregisterUserOrderUpdateAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            _tradeService.OrderUpdateController.UnregisterAsync(currencyPair);
        }

        /// <summary>
        /// Unlike user orders, position updates accept both SdkAndApi and Api support for the
        /// Position endpoint.
        /// </summary>
        private void RegisterPositionUpdateAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair, ICrossPlatformExchange exchange)
        {
            if (currencyPair.ExchangeType == null || currencyPair.MarketType == null)
                return;

            if (exchange.ExchangeSettings.TryGetValue(currencyPair.MarketType.Value, out var parameters) != true)
                return;

            if (parameters.API.Endpoints[EndpointType.Position] != EndpointSupportType.SdkAndApi &&
                parameters.API.Endpoints[EndpointType.Position] != EndpointSupportType.Api)
                return;

            _tradeService.PositionUpdateController.RegisterAsync(currencyPair);
        }
        
        private void UnregisterPositionUpdateAsync(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            _tradeService.PositionUpdateController.UnregisterAsync(currencyPair);
        }

        /// <summary>
        /// Builds the watchlist's ticker refresh services and starts them. It first computes which
        /// base assets have a USD stablecoin and defines tickersAction. It then adds a Spot service
        /// for the map's USDT ticker topic and one topmost service per distinct exchange of the
        /// allowed pairs. If stopUpdating is false and some pair lacks a stored ticker item, it
        /// waits 500 ms and returns. Otherwise it syncs services that are not initialized, begins
        /// refreshing every service and raises WatchlistLoaded.
        /// </summary>
        private async Task UpdateTickersAsync(WatchlistModel watchlistModel, bool stopUpdating, CurrencyPair[] allowedCurrencyPairs)
        {
            await _updateTickersLocker.WaitAsync();

            try
            {
                // Handles every ticker batch: it stores ticker items and stablecoin quote maps,
                // then registers position updates for matching watchlist pairs. The returned task
                // covers only those registrations.
                Task UpdateTickers(UpdateData<Ticker[]> tickersData)
                {
                    // Blocks the callback thread until the gate lock is taken and positions are
                    // set.
                    var needCommonOrders = GetNeedCommonOrdersAsync().GetAwaiter().GetResult();

                    {
                        Dictionary<(MarketType marketType, string? baseAsset), string>? usdQuotesCurrenciesBySource;
                        Dictionary<string, string>? usdQuotesCurrencies;
                        Dictionary<string, string>? availableExchanges;
                        
                        // The current stored maps are read here and passed by ref to the storage
                        // update, together with the new maps built below.
                        _informationStorage.UsdQuotesCurrenciesBySource.TryGetValue((tickersData.ExchangeType, tickersData.MarketType), out usdQuotesCurrenciesBySource);
                        _informationStorage.UsdQuotesCurrencies.TryGetValue((tickersData.ExchangeType, tickersData.MarketType), out usdQuotesCurrencies);
                        _informationStorage.AvailableExchanges.TryGetValue((tickersData.ExchangeType, tickersData.MarketType), out availableExchanges);
                        
                        var updatedUsdtSymbolsBySource = new Dictionary<(MarketType, string?), string>();
                        
                        var updatedUsdQuotesCurrencies = new Dictionary<string, string>();
                        var updatedUsdQuotesCurrenciesBySource = new Dictionary<(MarketType, string?), string>();
                        
                        var updatedAvailableExchanges = new Dictionary<string, string>();
                        
                        foreach (var ticker in tickersData.Data)
                        {
                            // Lifted decimal multiplication gives null when either value is null.
                            // For example, a volume of 2 and a last price of 1500 give 3000.
                            decimal? volumeInUsd = ticker.Volume * (decimal?)ticker.LastPrice;

                            var tickerItem = new TickerItem(ticker.BaseAsset, ticker.LastPrice, ticker.OpenPrice, ticker.Volume,
                                ticker.HighPrice, ticker.LowPrice,
                                ticker.PriceChange,
                                ticker.PriceChangePercent,
                                volumeInUsd,
                                default,
                                default,
                                default,
                                default,
                                ticker.LastPrice,
                                false,
                                ticker.TimeFrameChanges,
                                null,
                                ticker.MarketAddress);

                            _informationStorage.UpdateTickerItem(tickersData.ExchangeType, tickersData.MarketType, tickerItem);

                            // Определяем, является ли котируемый актив стейблкоином
                            var isStablecoin = _customCurrencyService.GetStablecoin("usd",[ticker.QuoteAsset]) != null;

                            if (isStablecoin)
                            {
                                // Для записей с источником (из CoinBase), ключ = (MarketType, QuoteAsset)
                                if (ticker.Source.HasValue)
                                {
                                    var sourceKey = (ticker.MarketType, ticker.QuoteAsset);
                                    updatedUsdQuotesCurrenciesBySource[sourceKey] = ticker.QuoteAsset;
                                }
                                // Для записей без источника (детектированных на бирже), ключ = (MarketType, null)
                                else
                                {
                                    var nullKey = (tickersData.MarketType, (string?)null);
                                    updatedUsdtSymbolsBySource[nullKey] = ticker.QuoteAsset;
                                }
                                // Keyed by base asset, so a later stablecoin-quoted ticker with
                                // the same base overwrites an earlier one in the same batch.
                                updatedUsdQuotesCurrencies[tickerItem.BaseAsset] = ticker.QuoteAsset;
                            }
                        }

                        // The storage update task is discarded, so ticker handling does not wait
                        // for it.
                        _ = _informationStorage.UpdateUsdQuotesCurrenciesBySourceAsync(tickersData.ExchangeType, tickersData.MarketType,
                            updatedUsdtSymbolsBySource,
                            updatedUsdQuotesCurrenciesBySource,
                            updatedUsdQuotesCurrencies,
                            updatedAvailableExchanges,
                            ref usdQuotesCurrenciesBySource,
                            ref usdQuotesCurrencies,
                            ref availableExchanges);

                        _ = _updateTracker.TrySetModeAsync(tickersData.ExchangeType, tickersData.MarketType);
                    }

                    CurrencyPair[] watchlistCurrencyPairs;

                    _watchlistModelsLocker.Wait();
                    try
                    {
                        // Collects Common pairs from every watchlist that match the batch's
                        // exchange and market. A pair held by two watchlists appears twice.
                        watchlistCurrencyPairs = WatchlistModels.Select(watchlist => watchlist.CurrencyPairs).SelectMany(x => x)
                            .Where(currencyPair => currencyPair.ExchangeType == tickersData.ExchangeType && currencyPair.MarketType == tickersData.MarketType &&
                                                   currencyPair.CurrencyPairType == CurrencyPairType.Common)
                            .ToArray();
                    }
                    finally
                    {
                        _watchlistModelsLocker.Release();
                    }

                    // The count is bounded by both the matching pairs and the matching keys. For
                    // example, 4 matching pairs and 1 matching key register position updates only
                    // for the first pair.
                    var dline = Math.Min(watchlistCurrencyPairs.Length, needCommonOrders.Count(x => x.ExchangeType == tickersData.ExchangeType && x.MarketType == tickersData.MarketType));
                    List<Task> tasks = new List<Task>(dline);

                    for (int i = 0; i < dline; i++)
                    {
                        var currencyPair = watchlistCurrencyPairs.ElementAt(i);

                        Task task = _tradeService.PositionUpdateController.RegisterAsync(currencyPair);
                        tasks.Add(task);
                    }

                    return Task.WhenAll(tasks);
                }

                // Keeps the distinct base assets of the allowed pairs for which the custom
                // currency service finds a USD stablecoin. The concatenated symbol serves only as
                // a non-null marker and is then dropped.
                var usdtSymbols = allowedCurrencyPairs.Select(x => x.BaseAsset)
                    .Distinct()
                    .Select(x =>
                    {
                        var cached = _customCurrencyService.GetStablecoin("usd", [x]);
                        return new KeyValuePair<string, string>(x, cached != null ? $"{x}{cached}" : default);
                    })
                    .Where(x => x.Value != null)
                    .Select(x => x.Key)
                    .ToArray();

                // These parameters are the ones passed to SyncTickersAsync for services that are
                // not yet initialized.
                var requestParameters = new TickerRequestParameters(watchlistModel.CurrencyPairs.Select(x => x.Symbol).ToArray());

                // Entries registered under the UserController name are removed from every existing
                // service before the setup is rebuilt.
                foreach (var service in _watchlistRefreshServices[watchlistModel])
                    service.RemoveById(nameof(UserController));

                // Socket support is judged from the first pair that has both an exchange and a
                // market, and that answer applies to every service this call handles.
                var currencyPair = watchlistModel.CurrencyPairs.FirstOrDefault(pair => pair.ExchangeType != null && pair.MarketType != null);
                var currencyPairMarketSettings = currencyPair?.GetMarketSettings(this._exchangeService);
                var supportsTickerSocket = currencyPairMarketSettings != null
                                           && currencyPairMarketSettings.Value.API.Sockets[SocketType.Ticker].HasFlag(SocketSupportType.SdkMethod);

                // Shared by every service this call adds. It reads the watchlist's current service
                // list each time it runs, not the list that existed when it was created.
                var tickersAction = new Func<UpdateData<Ticker[]>, Task>(data =>
                {
                    foreach (var service in _watchlistRefreshServices[watchlistModel])
                    {
                        if (service.EndpointType == EndpointType.Ticker)
                        {
                            // On the socket path, the batch is forwarded again only when it lacks
                            // at least one watchlist symbol. For example, with symbols A and B and
                            // a batch holding A and C, C is flagged unsupported and the copy is
                            // triggered.
                            if (supportsTickerSocket)
                            {
                                var symbols = watchlistModel.CurrencyPairs.Select(x => x.Symbol).ToArray();
                                bool all = true;

                                for (int i = 0; i < symbols.Length; i++)
                                {
                                    all &= data.Data.Any(x => x.ExchangeType == data.ExchangeType && x.MarketType == data.MarketType && x.Symbol == symbols[i]);
                                }

                                if (all == false)
                                {
                                    // Tickers are cloned so that changing IsSupportTradeSocket
                                    // does not touch the batch other services receive.
                                    UpdateData<Ticker[]> newData = new UpdateData<Ticker[]>(data.Data.Select(x => (Ticker)x.Clone()).ToArray())
                                    {
                                        ExchangeType = data.ExchangeType,
                                        MarketType = data.MarketType,
                                        MarketTypes = data.MarketTypes,
                                        DataRequestType = data.DataRequestType,
                                        IsTopmost = data.IsTopmost,
                                    };
                                    
                                    for (var i = newData.Data.Length - 1; i >= 0; i--)
                                    {
                                        if (symbols.Contains(newData.Data[i].Symbol) == false)
                                        {
                                            newData.Data[i].IsSupportTradeSocket = false;
                                        }
                                    }

                                    service.TriggerNetworkAction(newData);
                                }
                            }
                            else if (service.HasById(nameof(UserController)) == false)
                            {
                                UpdateData<Ticker[]> newData = new UpdateData<Ticker[]>(data.Data.Where(ticker => usdtSymbols.Contains(ticker.BaseAsset)).Select(ticker => (Ticker)ticker.Clone()).ToArray())
                                {
                                    ExchangeType = data.ExchangeType,
                                    MarketType = data.MarketType,
                                    MarketTypes = data.MarketTypes,
                                    DataRequestType = data.DataRequestType,
                                    IsTopmost = data.IsTopmost,
                                };

                                for (var i = newData.Data.Length - 1; i >= 0; i--)
                                {
                                    newData.Data[i].IsSupportTradeSocket = false;
                                }
                                
                                service.TriggerNetworkAction(newData);
                            }
                        }
                    }

                    // Every batch, forwarded or not, then goes through UpdateTickers, whose task
                    // becomes the callback's result.
                    return UpdateTickers(data);
                });

                // This query is deferred and runs in the foreach below, giving each resolvable
                // exchange among the allowed pairs once.
                var pairsToProcess = allowedCurrencyPairs.Select(x => x.GetExchange(this._exchangeService)).Distinct()
                    .Where(pair =>
                        this._exchangeService.TryGetExchange(pair, out _));

                // One parameter object, marked topmost, is shared by the services added for each
                // exchange.
                var parameter = new TickerRequestParameters(watchlistModel.CurrencyPairs.Select(x => x.Symbol).ToArray())
                {
                    IsTopmost = true
                };

                ExchangeWatchlistMap watchlistMap =
                    ExchangeWatchlistMap.CreateExchangeWatchlistMap(watchlistModel.CurrencyPairs.Where(x => x.ExchangeType != null).Select(x => x.ExchangeType!.Value), this._exchangeService);

                // When the exchange map names a USDT ticker topic, a Spot, non-topmost ticker
                // service on that exchange is added if missing. Adding it shows a one-second info
                // notification.
                if (watchlistMap.UsdtTickerTopic?.ExchangeType != null)
                {
                    var parameters = new TickerRequestParameters { MarketType = MarketType.Spot, IsTopmost = false };

                    var service = _watchlistRefreshServices[watchlistModel]
                        .Where(x => x.EndpointType == EndpointType.Ticker)
                        .Where(x => x.Exchange.Target == this._exchangeService.Exchanges[watchlistMap.UsdtTickerTopic.ExchangeType.Value])
                        .Where(x => x.RequestParameters is TickerRequestParameters tickerRequestParameters &&
                                    tickerRequestParameters.MarketType == MarketType.Spot &&
                                    tickerRequestParameters.IsTopmost == false)
                        .FirstOrDefault();

                    if (service == null)
                    {
                        var exchangeName = _exchangeService.Exchanges[watchlistMap.UsdtTickerTopic.ExchangeType.Value].ShortName;
                        
                        this.AddWatchlistRefreshService(watchlistModel,
                            this._exchangeService.Exchanges[watchlistMap.UsdtTickerTopic.ExchangeType.Value],
                            parameters, EndpointType.Ticker, tickersAction);

                        _notificationManager.ShowNotification(string.Format(AddingDataSource, exchangeName),
                            string.Format(AddingDataSourceMessage, exchangeName), NotificationType.Info, TimeSpan.FromSeconds(1));
                    }
                }

                foreach (var pairGroup in pairsToProcess)
                {
                    if (this._exchangeService.TryGetExchange(pairGroup, out var exchange) && exchange != null)
                    {
                        this.AddWatchlistRefreshService(watchlistModel, exchange,
                            parameter, EndpointType.Ticker, tickersAction);
                    }
                }
                
                // True only when every pair has an exchange, a market, a base and a quote asset
                // and already has a stored ticker item. An empty watchlist counts as true.
                bool areAllPaired = watchlistModel.CurrencyPairs.All(x =>
                {
                    if (x.ExchangeType == null || x.MarketType == null || x.BaseAsset == null || x.QuoteAsset == null)
                        return false;

                    return _informationStorage.GetTickerItem(x.ExchangeType!.Value, x.MarketType!.Value, x.Symbol) != null;
                });

                // The services stay added but not started, and the ticker lock stays held through
                // the 500 ms delay.
                if (stopUpdating == false && areAllPaired == false)
                {
                    await Task.Delay(500);
                    return;
                }

                foreach (var watchlistRefreshService in _watchlistRefreshServices[watchlistModel])
                {
                    var exchange = watchlistRefreshService.Exchange.Target;

                    // Only Ticker services can be synced; any other endpoint throws
                    // ArgumentOutOfRangeException, which leaves the method after the lock is
                    // released.
                    if (watchlistRefreshService.Initialized == false)
                    {
                        await (watchlistRefreshService.EndpointType switch
                        {
                            EndpointType.Ticker => exchange.SyncTickersAsync(requestParameters, supportsTickerSocket),
                            _ => throw new ArgumentOutOfRangeException(nameof(watchlistRefreshService.EndpointType),
                                $"{watchlistRefreshService.EndpointType} not supported or invalid request parameters")
                        });
                    }

                    // Refreshing begins for every service of the watchlist, including services
                    // already initialized by an earlier call.
                    exchange.BeginRefreshingData(watchlistRefreshService.RequestParameters, watchlistRefreshService.EndpointType);
                }

                if (WatchlistLoaded != null)
                    await WatchlistLoaded();
            }
            finally
            {
                _updateTickersLocker.Release();
            }
        }

        /// <summary>
        /// Adding an existing pair does nothing. For the selected watchlist, the UpdatingChanged
        /// task is started but not awaited here.
        /// </summary>
        private void AppendCurrencyToWatchlist(WatchlistModel watchlistModel, CurrencyPair currencyPair)
        {
            if (watchlistModel.CurrencyPairs.Add(currencyPair) == false)
                return;

            if (watchlistModel == SelectedWatchlistModel)
                ChangeUpdatingAsync(new List<CurrencyPair>(1) { currencyPair }, new List<CurrencyPair>());
        }

        public void Dispose()
        {
            _paywallSubscription?.Dispose();
        }

        /// <summary>
        /// True only when the current plan equals the requested feature value.
        /// </summary>
        public async Task<bool> HasFeatureAsync(PaywallFeature feature)
        {
            var plan = await _paywallController.GetCurrentPlanAsync();
            return plan == feature;
        }
    }
}
