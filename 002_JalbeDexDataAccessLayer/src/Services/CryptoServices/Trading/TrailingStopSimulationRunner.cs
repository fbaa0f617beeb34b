/*
 * Simulates trailing stops on the client side for qualifying trailing orders on each price tick.
 * The runner lazily creates one TrailingStopSimulator per order id and feeds it the price. Stop
 * moves are written back into the shared order collection with per-order throttling. Simulators
 * whose orders no longer qualify are unsubscribed and dropped, but only when a tick for their own
 * pair arrives.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Services.TrailingStop;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

public sealed class TrailingStopSimulationRunner
{
    /// <summary>
    /// Minimum gap between two stored updates of the same order's stop. Moves that fall in between
    /// change the order in memory only.
    /// </summary>
    private static readonly TimeSpan PersistThrottleInterval = TimeSpan.FromMilliseconds(200);

    private readonly TradingCollection<Order> _orders;
    private readonly OrderBookGenericConfiguration _config;
    private readonly ConcurrentDictionary<string, SimulatorSubscription> _simulators = new();
    private readonly ConcurrentDictionary<string, DateTime> _lastPersistedAt = new();

    public TrailingStopSimulationRunner(
        TradingCollection<Order> orders,
        OrderBookGenericConfiguration config)
    {
        _orders = orders;
        _config = config;
    }


    public void OnPriceUpdate(CurrencyPair currencyPair, decimal price)
    {
        // Only centralized-exchange trailing orders (not HyperLiquid or Lighter) with a positive
        // activation price qualify.
        var activeTrailingOrders = _orders.GetItems(
            currencyPair,
            predicate: o => o.Type is CommonOrderType.TrailingStopLimit or CommonOrderType.TrailingStopMarket
                         && o.CurrencyPair.ExchangeType is not (CommonExchangeType.HyperLiquid or CommonExchangeType.Lighter)
                         && o.ActivationPrice is > 0m);

        // Snapshot of the ids that still qualify on this tick. The cleanup loop below drops any
        // simulator outside it.
        var activeIds = activeTrailingOrders.Select(o => o.Id).ToHashSet();

        foreach (var order in activeTrailingOrders)
        {
            // Bounds the configured value to 0.1–10 percent, so a setting of 25 becomes 10 and a
            // setting of 0 becomes 0.1.
            var callbackRatio = Math.Clamp(
                _config.TrailingStopCallbackRatePercent,
                0.1m,
                10m);
            var tickSize = currencyPair.TickSize > 0m ? currencyPair.TickSize : 0.01m;

            // The factory runs only when no simulator exists for this id. Later ticks reuse that
            // simulator and its trailing state.
            _simulators.GetOrAdd(order.Id, _ =>
            {
                // An order with no price yet starts at its activation price. This also makes
                // PersistStopPrice treat the order as being at activation.
                if (order.Price == 0m && order.ActivationPrice is { } activationPrice)
                {
                    order.Price = activationPrice;
                    _orders.UpdateItem(order);
                }

                var simulator = new TrailingStopSimulator(
                    side: order.Side,
                    activationPrice: order.ActivationPrice!.Value,
                    callbackRatePercent: callbackRatio,
                    tickSize: tickSize);

                void OnActivated(decimal extremum) { }
                void OnTriggered(decimal triggeredPrice) { }

                void PersistStopPrice(decimal newStop)
                {
                    var atActivation = order.Price == order.ActivationPrice.GetValueOrDefault();
                    // A buy stop improves only downward and a sell stop only upward, except while
                    // the price still equals the activation price, when any change counts. For
                    // example, a buy at 100 with activation 100 accepts 101, after which 102 is
                    // rejected.
                    var improved = order.Side == TradingOperationType.Buy
                        ? newStop < order.Price || (atActivation && newStop > order.Price)
                        : newStop > order.Price || (atActivation && newStop < order.Price);

                    if (!improved)
                        return;

                    order.Price = newStop;

                    var now = DateTime.UtcNow;
                    // The first move away from activation is stored at once. Later moves within
                    // 200 ms of the last store stay in memory until an accepted move outside that
                    // window arrives.
                    if (!atActivation &&
                        _lastPersistedAt.TryGetValue(order.Id, out var lastTime) &&
                        now - lastTime < PersistThrottleInterval)
                        return;

                    _lastPersistedAt[order.Id] = now;
                    _orders.UpdateItem(order);
                }

                return new SimulatorSubscription(simulator, order, OnActivated, PersistStopPrice, OnTriggered);
            }).Simulator.OnPriceUpdate(price);
        }

        foreach (var orderId in _simulators.Keys.ToList())
        {
            // Keys were copied to a list so entries can be removed during the loop. This skips ids
            // that are still active, ids removed concurrently, and simulators of other pairs,
            // which are left for their own pair's ticks.
            if (activeIds.Contains(orderId) ||
                !_simulators.TryGetValue(orderId, out var existing) ||
                !Equals(existing.Order.CurrencyPair, currencyPair))
                continue;

            if (_simulators.TryRemove(orderId, out var sim))
            {
                _lastPersistedAt.TryRemove(orderId, out _);
                sim.Unsubscribe();
            }
        }
    }

    /// <summary>
    /// Keeps the exact delegate instances it attached, so that Unsubscribe can detach the same
    /// ones.
    /// </summary>
    private sealed class SimulatorSubscription
    {
        private readonly Action<decimal> _onActivated;
        private readonly Action<decimal> _onTrailingMoved;
        private readonly Action<decimal> _onTriggered;

        public SimulatorSubscription(
            TrailingStopSimulator simulator,
            Order order,
            Action<decimal> onActivated,
            Action<decimal> onTrailingMoved,
            Action<decimal> onTriggered)
        {
            Simulator = simulator;
            Order = order;
            _onActivated = onActivated;
            _onTrailingMoved = onTrailingMoved;
            _onTriggered = onTriggered;

            simulator.Activated += _onActivated;
            simulator.TrailingMoved += _onTrailingMoved;
            simulator.Triggered += _onTriggered;
        }

        public TrailingStopSimulator Simulator { get; }

        public Order Order { get; }

        public void Unsubscribe()
        {
            Simulator.Activated -= _onActivated;
            Simulator.TrailingMoved -= _onTrailingMoved;
            Simulator.Triggered -= _onTriggered;
        }
    }
}
