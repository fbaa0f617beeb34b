/*
 * Bundles one shared order book with its subscriber count, keyed callback pairs and a handler
 * taking two OrderBookStatus values.
 */
using System;
using System.Collections.Concurrent;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Objects;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public class OrderBookParams
{
    public OrderBookParams(ISymbolOrderBook orderBook, ConcurrentDictionary<object, OrderBookActions> orderBookActions,
        Action<OrderBookStatus, OrderBookStatus> onOrderBookStatusChange)
    {
        // Starts at 1, so creating the object counts as its first subscription.
        SubscriptionCount = 1;
        OrderBook = orderBook;
        OrderBookActions = orderBookActions;
        OnOrderBookStatusChange = onOrderBookStatusChange;
    }

    public int SubscriptionCount { get; set; }

    public ISymbolOrderBook OrderBook { get; set; }

    /// <summary>
    /// Get-only, but concurrent, so keys can be added or removed from several threads.
    /// </summary>
    public ConcurrentDictionary<object, OrderBookActions> OrderBookActions { get; }

    public Action<OrderBookStatus, OrderBookStatus> OnOrderBookStatusChange { get; }
}
