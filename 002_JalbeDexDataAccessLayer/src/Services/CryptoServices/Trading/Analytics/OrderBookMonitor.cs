/*
 * Watches one currency pair's order book and runs each monitored object's condition and action
 * against every book update. The book is taken from the factory when the monitored collection goes
 * from empty to non-empty, and handed back once the last object leaves. Each update is handled on
 * a pool task that evaluates untriggered objects, starts the actions of those that match, then
 * marks or removes them. Adding, removing and update handling all share one semaphore, so they run
 * one at a time, and collection changes go through the application dispatcher.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics
{
    public class OrderBookMonitor
    {
        private readonly OrderBookFactory _orderBookFactory;
        private readonly AppConfiguration _appConfiguration;
        private readonly CurrencyPair _currencyPair;
        private readonly EnhancedObservableCollection<OrderBookMonitoredObject> _monitoredObjects;
        /// <summary>
        /// Replaced by the book passed to the synced callback; update handling returns early while
        /// it is null.
        /// </summary>
        private ISymbolOrderBook? _orderBook;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Starts with one slot, so it guards the monitored collection and the triggered list as a
        /// lock.
        /// </summary>
        private readonly SemaphoreSlim _sync = new(1);

        private readonly List<OrderBookMonitoredObject> _triggeredMonitoredObjects = [];

        public OrderBookMonitor(OrderBookFactory orderBookFactory, AppConfiguration appConfiguration,
            CurrencyPair currencyPair, EnhancedObservableCollection<OrderBookMonitoredObject> monitoredObjects)
        {
            _orderBookFactory = orderBookFactory;
            _appConfiguration = appConfiguration;
            _currencyPair = currencyPair;
            _monitoredObjects = monitoredObjects;

            // A monitor built with existing objects starts watching at once, using the same
            // acquisition as the first add.
            if (_monitoredObjects.Count > 0)
            {
                _cts = new CancellationTokenSource();
                _orderBook = _orderBookFactory.GetAndIncrementOrAdd(_currencyPair, this,
                    new OrderBookActions(
                        AfterOrderBookSyncedAction: book =>
                        {
                            _orderBook = book;
                            // Unsubscribing first keeps the handler attached only once if the
                            // synced callback runs more than once for the same book.
                            book.OnOrderBookUpdate -= OnOrderBookUpdation;
                            book.OnOrderBookUpdate += OnOrderBookUpdation;
                        },
                        AfterOrderBookReleasedAction: book => { book.OnOrderBookUpdate -= OnOrderBookUpdation; }));
            }
        }

        public async Task AddMonitoredObject(OrderBookMonitoredObject orderBookMonitoredObject)
            => await Task.Run(async () =>
            {
                await _sync.WaitAsync();
                try
                {
                    Application.Current.Dispatcher.Invoke(() => { _monitoredObjects.Add(orderBookMonitoredObject); });
                    // Only the add that takes the count from zero to one acquires the book; later
                    // adds reuse the existing subscription. A new token source replaces the one
                    // canceled when the collection last emptied.
                    if (_monitoredObjects.Count == 1)
                    {
                        _cts = new CancellationTokenSource();
                        _orderBook = _orderBookFactory.GetAndIncrementOrAdd(_currencyPair, this,
                            new OrderBookActions(
                                AfterOrderBookSyncedAction: book =>
                                {
                                    _orderBook = book;
                                    book.OnOrderBookUpdate -= OnOrderBookUpdation;
                                    book.OnOrderBookUpdate += OnOrderBookUpdation;
                                },
                                AfterOrderBookReleasedAction: book => { book.OnOrderBookUpdate -= OnOrderBookUpdation; }));
                    }
                }
                finally
                {
                    _sync.Release();
                }
            });

        private void OnOrderBookUpdation((ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) update)
        {
            if (_orderBook == null) return;
            _ = Task.Run(async () =>
            {
                await _sync.WaitAsync();
                try
                {
                    // Matches are gathered first and handled after the loop, because TriggerAsync
                    // can remove items from the collection being enumerated.
                    _triggeredMonitoredObjects.Clear();
                    var unTriggered = _monitoredObjects.Where(o => !o.IsTriggered);
                    foreach (var obj in unTriggered)
                    {
                        var condition = obj.OrderBookMonitoringActions.Condition;
                        if (condition((update.Bids, update.Asks)))
                        {
                            // The action is started without being awaited, so a slow action does
                            // not hold the semaphore.
                            _ = obj.OrderBookMonitoringActions.ActionAsync(_orderBook);
                            _triggeredMonitoredObjects.Add(obj);
                        }
                    }

                    // For example, if two of three untriggered objects match, both are marked
                    // triggered; a density-change signal stays listed and the collection is
                    // refreshed, while any other type is removed.
                    foreach (var obj in _triggeredMonitoredObjects) await TriggerAsync(obj, triggered: true);
                }
                finally
                {
                    _sync.Release();
                }
            }, _cts!.Token);
        }

        public async Task RemoveMonitoredObject(OrderBookMonitoredObject orderBookMonitoredObject)
            => await Task.Run(async () =>
            {
                await _sync.WaitAsync();
                try
                {
                    // The default triggered value is false, so the object always takes the removal
                    // branch.
                    await TriggerAsync(orderBookMonitoredObject);
                }
                finally
                {
                    _sync.Release();
                }
            });

        private async Task TriggerAsync(OrderBookMonitoredObject obj, bool triggered = false)
        {
            obj.IsTriggered = triggered;
            if (obj is { IsTriggered: true, Type: MonitoredObjectType.OnDensityChangeSignal })
                Application.Current.Dispatcher.Invoke(() => { _monitoredObjects.Refresh(); });
            else
                Application.Current.Dispatcher.Invoke(() => { _monitoredObjects.Remove(obj); });

            // The book is released only once the collection is empty; the cancel then keeps update
            // tasks that are queued but not yet started from running.
            if (_monitoredObjects.Count > 0) return;
            await _orderBookFactory.RemoveOrDecrementAsync(_currencyPair, this);
            _cts!.Cancel();
        }
    }
}
