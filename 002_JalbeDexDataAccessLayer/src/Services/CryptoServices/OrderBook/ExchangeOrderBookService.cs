/*
 * Connects one currency pair's order book, trade tick feed, funding feed and the trade and
 * analytics collections to a single refresh service. The constructor picks an update handler by
 * exchange, and BeginUpdating must run before any other call: it fills in the pair, registers with
 * the order book and tick factories, and subscribes to collection events that each push a fresh
 * list copy to the refresh service. Tick and minute callbacks are forwarded unchanged.
 * DisposeAsync undoes these steps and nulls the refresh service, so any later forwarding call does
 * nothing.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook
{
    public class ExchangeOrderBookService : IExchangeTradeTicksSubscriber, IDisposable
    {
        private readonly ExchangeTradeTicksServiceFactory _exchangeTradeTicksServiceFactory;
        private readonly OrderBookFactory _orderBookFactory;
        private readonly TradeService _tradeService;
        private readonly AnalyticsService _analyticsService;
        private readonly ExchangeOrderBookServiceInitializationHelper _exchangeOrderBookServiceInitializationHelper;

        /// <summary>
        /// Stays unassigned until BeginUpdating fetches the pair's collection from the trade
        /// service, so the handlers that read it must not run earlier.
        /// </summary>
        private ReadOnlyObservableCollection<Order> _orders;
        /// <summary>
        /// BeginUpdating replaces this with the collection held in the trade service's per-pair
        /// map, so the handlers and DisposeAsync work on that shared instance.
        /// </summary>
        private EnhancedObservableCollection<Order> _pendingOrders = new();

        private ReadOnlyObservableCollection<Position> _positions;

        private EnhancedObservableCollection<OrderBookMonitoredObject> _analyticsMonitoringObjects = new();

        private readonly CurrencyPair _currencyPair;
        private IOrderBookRefreshService? _refreshService;
        private ISymbolOrderBook? _orderBook;
        private readonly IOrderBookUpdateHandler _orderBookUpdateHandler;
        private readonly IFundingService _fundingService;
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public ExchangeOrderBookService(
            CurrencyPair currencyPair,
            IOrderBookRefreshService refreshService,
            TradeService tradeService,
            AnalyticsService analyticsService,
            ExchangeOrderBookServiceInitializationHelper exchangeOrderBookServiceInitializationHelper,
            OrderBookFactory orderBookFactory,
            ExchangeTradeTicksServiceFactory exchangeTradeTicksServiceFactory,
            IFundingService fundingService
            )
        {
            _currencyPair = currencyPair;
            _refreshService = refreshService;
            _fundingService = fundingService;

            _tradeService = tradeService;
            _analyticsService = analyticsService;
            _exchangeOrderBookServiceInitializationHelper = exchangeOrderBookServiceInitializationHelper;
            _exchangeTradeTicksServiceFactory = exchangeTradeTicksServiceFactory;
            _orderBookFactory = orderBookFactory;

            // Binance, Aster, Bybit, OKX and Mexc get the snapshot handler; any other exchange
            // type falls through to the generic handler. Both get the same refresh service, which
            // DisposeAsync later sets to null on the handler.
            _orderBookUpdateHandler = currencyPair.ExchangeType switch
            {
                CommonExchangeType.Binance => new OrderBookSnapshotUpdateHandler { RefreshService = _refreshService },
                CommonExchangeType.Aster => new OrderBookSnapshotUpdateHandler { RefreshService = _refreshService },
                CommonExchangeType.Bybit => new OrderBookSnapshotUpdateHandler { RefreshService = _refreshService },
                CommonExchangeType.OKX => new OrderBookSnapshotUpdateHandler { RefreshService = _refreshService },
                CommonExchangeType.Mexc => new OrderBookSnapshotUpdateHandler { RefreshService = _refreshService },
                _ => new GenericOrderBookUpdateHandler() { RefreshService = _refreshService },
            };
        }

        public void BeginUpdating()
        {
            // Runs before any registration, so the factories and the funding service receive the
            // already populated pair.
            _exchangeOrderBookServiceInitializationHelper.PopulateCurrencyPair(_currencyPair);

            if (_currencyPair.MarketType == MarketType.Futures)
            {
                _fundingService.Subscribe(_currencyPair);
                // Passing true here turns the funding level on; DisposeAsync passes false for the
                // same futures case.
                _refreshService?.RefreshFundingLevel(true);
            }

            // The increment is paired with RemoveOrDecrementAsync in DisposeAsync, which is
            // skipped when initializedFromProxyChange is true. The handler's synced and released
            // actions go to the book through OrderBookActions.
            _orderBook = _orderBookFactory.GetAndIncrementOrAdd(_currencyPair, this, new OrderBookActions(_orderBookUpdateHandler.AfterOrderBookSyncedAction, _orderBookUpdateHandler.AfterOrderBookReleasedAction));
            // Registers this instance with the tick factory for the pair; UnsubscribeAsync in
            // DisposeAsync removes it again.
            _exchangeTradeTicksServiceFactory.SubscribeAsync(_currencyPair, this);

            BeginNonUpdatedObjects_ObservableCollectionWatching();
            BeginAnalyticsObject_ObservableCollectionWatching();

            // Attached last, so by the time the reactivation handler can run, all four collection
            // fields are assigned and their ToList calls cannot hit a null field.
            if (_refreshService is not null)
                _refreshService.Reactivated += _OnRefreshServiceReactivated;
        }

        public void RefreshTradeTicks(List<GenericTradeResponse> tradeResponses)
        {
            _refreshService?.RefreshTradeTicks(tradeResponses);
        }

        public void OnHistoricalMinutesAdded(long firstMinTs, long lastMinTs)
        {
            _refreshService?.RefreshHistoricalTradeTicks(firstMinTs, lastMinTs);
        }
        public void OnCurrentMinutesSynced(long firstMinTs, long lastMinTs)
        {
            _refreshService?.SyncTradeTicks(firstMinTs, lastMinTs);
        }

        public void AddMinuteAggregator(IMinuteAggregator minuteAggregator)
        {
            _refreshService?.AddMinuteAggregator(minuteAggregator);
        }

        private void BeginNonUpdatedObjects_ObservableCollectionWatching()
        {
            // The callback is registered for this pair's key, and every change then resends the
            // whole list rather than the single changed item.
            _orders = _tradeService.Orders.SubscribeAndGetObservableCollectionForKey(_currencyPair, _OnOrdersChanged);
            _refreshService?.RefreshOrders(_orders.ToList());

            // GetOrAdd builds a new empty collection on each call, and it is only kept when no
            // collection exists yet for the pair.
            _pendingOrders = _tradeService.PendingOrders.GetOrAdd(_currencyPair, new EnhancedObservableCollection<Order>());
            _pendingOrders.CollectionChanged += _OnPendingOrdersChanged;
            _refreshService?.RefreshNotExecutedOrders(_pendingOrders.ToList());

            _positions = _tradeService.Positions.SubscribeAndGetObservableCollectionForKey(_currencyPair, _OnPositionsChanged);
            _refreshService?.RefreshPositions(_positions.ToList());
        }

        private void BeginAnalyticsObject_ObservableCollectionWatching()
        {
            _analyticsMonitoringObjects = _analyticsService.OrderBookMonitoredObjects.GetOrAdd(_currencyPair, new EnhancedObservableCollection<OrderBookMonitoredObject>());
            _analyticsMonitoringObjects.CollectionChanged += _OnAnalyticsMonitoringObjectsChanged;
            _refreshService?.RefreshAnalyticsObjects(_analyticsMonitoringObjects.ToList());
        }


        private void _OnOrdersChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            _refreshService?.RefreshOrders(_orders.ToList());
        }

        private void _OnPendingOrdersChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            _refreshService?.RefreshNotExecutedOrders(_pendingOrders.ToList());
        }

        private void _OnPositionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            _refreshService?.RefreshPositions(_positions.ToList());
        }

        private void _OnAnalyticsMonitoringObjectsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            _refreshService?.RefreshAnalyticsObjects(_analyticsMonitoringObjects.ToList());
        }

        private void _OnRefreshServiceReactivated()
        {
            // After DisposeAsync the field is null, so a late Reactivated event leaves here.
            if(_refreshService is null)
                return;

            if (_currencyPair.MarketType == MarketType.Futures)
                _refreshService.RefreshFundingLevel(true);

            // A reactivated refresh service receives all four lists again, because it may have
            // missed changes made while it was inactive.
            _refreshService.RefreshOrders(_orders.ToList());
            _refreshService.RefreshNotExecutedOrders(_pendingOrders.ToList());
            _refreshService.RefreshPositions(_positions.ToList());
            _refreshService.RefreshAnalyticsObjects(_analyticsMonitoringObjects.ToList());
        }

        /// <summary>
        /// With initializedFromProxyChange true, the shared order book is not decremented or
        /// removed; every other step still runs.
        /// </summary>
        public async ValueTask DisposeAsync(bool initializedFromProxyChange = false)
        {
            if (_currencyPair.MarketType == MarketType.Futures)
            {
                _refreshService?.RefreshFundingLevel(false);
                _fundingService.Unsubscribe(_currencyPair);
            }

            if (!initializedFromProxyChange)
                await _orderBookFactory.RemoveOrDecrementAsync(_currencyPair, this);

            if (_refreshService is not null)
                _refreshService.Reactivated -= _OnRefreshServiceReactivated;
            // Clearing the handler's reference first and then this field stops both the order book
            // actions and the forwarding methods from reaching the old refresh service.
            _orderBookUpdateHandler.RefreshService = null;
            _refreshService = null;

            // The tick subscription is removed before the collection handlers are detached, so no
            // tick callback reaches this instance during the rest of teardown.
            await _exchangeTradeTicksServiceFactory.UnsubscribeAsync(_currencyPair, this);

            // All four collection handlers are detached inside Executor.AvoidMainThread, and the
            // delegate returns a completed task because the work in it is synchronous.
            await Executor.AvoidMainThread(() =>
            {
                _tradeService.Orders.UnsubscribeObservableCollectionForKey(_currencyPair, _OnOrdersChanged);
                _pendingOrders.CollectionChanged -= _OnPendingOrdersChanged;

                _tradeService.Positions.UnsubscribeObservableCollectionForKey(_currencyPair, _OnPositionsChanged);

                _analyticsMonitoringObjects.CollectionChanged -= _OnAnalyticsMonitoringObjectsChanged;

                return Task.CompletedTask;
            });

            // Cancellation comes last, after every subscription has been removed.
            await _cancellationTokenSource.CancelAsync();
        }

        /// <summary>
        /// Starts DisposeAsync on the thread pool and returns without waiting, so teardown may
        /// still be running after Dispose returns. Dispose always uses the default
        /// initializedFromProxyChange of false, so the order book count is always decremented.
        /// </summary>
        public void Dispose() => Task.Run(() => DisposeAsync());
    }
}
