/*
 * Keeps an in-memory collection of executed orders and raises an event each time one is recorded
 * and each time a pair's history is cleared. Clearing a pair removes only its filled orders and
 * keeps unfilled orders and other pairs' orders. Weekly queries return one pair's orders filled at
 * or after Monday 00:00 UTC of the current week.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

public class OrderHistoryService
{
    private readonly ConcurrentBag<Order> _executedOrders = [];

    public event Action<Order>? ExecutedOrderAdded;
    public event Action<CurrencyPair>? OrdersCleared;

    public void RecordExecutedOrder(Order order)
    {
        _executedOrders.Add(order);
        ExecutedOrderAdded?.Invoke(order);
    }

    public void ClearExecutedOrdersForPair(CurrencyPair pair)
    {
        // Keeps every order that is unfilled or has a different symbol. The bag cannot remove
        // chosen items, so it is drained completely and then refilled with these survivors.
        var remaining = _executedOrders.Where(o => o.FilledTime is null || o.CurrencyPair.Symbol != pair.Symbol).ToList();
        while (_executedOrders.TryTake(out _)) { }
        foreach (var order in remaining)
            _executedOrders.Add(order);
        OrdersCleared?.Invoke(pair);
    }

    private DateTime GetCurrentBaseTime()
    {
        var nowUtc = DateTime.UtcNow.Date; // 00:00:00 of today
        // Example: on a Sunday, DayOfWeek is 0, so 0 - 1 = -1; adding 7 gives 6, which steps back
        // to the previous Monday.
        var daysSinceMonday = (int)nowUtc.DayOfWeek - (int)DayOfWeek.Monday;
        if (daysSinceMonday < 0) daysSinceMonday += 7;

        return nowUtc.AddDays(-daysSinceMonday);
    }

    public List<Order> GetExecutedOrdersForCurrentWeek(CurrencyPair pair)
    {
        var weekStart = GetCurrentBaseTime();
        // Orders with a null FilledTime compare false against weekStart, so unfilled orders are
        // never returned.
        return _executedOrders
            .Where(o => o.FilledTime >= weekStart && o.CurrencyPair.Symbol == pair.Symbol)
            .ToList();
    }
}
