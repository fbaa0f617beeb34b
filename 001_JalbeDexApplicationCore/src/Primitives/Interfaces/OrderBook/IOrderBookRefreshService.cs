/*
 * Feeds an order book view. It takes books, incremental bid and ask updates, orders, positions,
 * trade ticks and analytics objects, and it receives levels through both level subscriber
 * interfaces. It raises events for snapshots, trade batches and reactivation.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Responses;
using CryptoExchange.Net.Interfaces;
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;

public interface IOrderBookRefreshService : ILevelsSubscriber, IAutoLevelsSubscriber
{
    void AddOrderBook(ISymbolOrderBook book);
    void RefreshAnalyticsObjects(List<OrderBookMonitoredObject> orders);
    void RefreshOrders(List<Order> orders);
    void RefreshNotExecutedOrders(List<Order> orders);
    void RefreshPositions(List<Position> positions);
    void RefreshTradeTicks(List<GenericTradeResponse> tradeResponses);

    /// <summary>
    /// This method and SyncTradeTicks both take a first and a last minute timestamp that bound a
    /// range of trade ticks.
    /// </summary>
    void RefreshHistoricalTradeTicks(long firstMinTs, long lastMinTs);
    void SyncTradeTicks(long firstMinTs, long lastMinTs);
    
    void AddMinuteAggregator(IMinuteAggregator minuteAggregator);
    /// <summary>
    /// Bid and ask update sequences arrive together as one tuple, so both sides are applied in a
    /// single call.
    /// </summary>
    void RefreshOrderBook((IEnumerable<ISymbolOrderBookEntry> bidUpdates, IEnumerable<ISymbolOrderBookEntry> askUpdates) update);
    void ResynchronizeOrderBook();
    void RefreshFundingLevel(bool hasFundingLevel);
    event EventHandler<EventArgs> SnapshotAdded;
    event EventHandler<int>? TradeBatchReceived;
    event Action? Reactivated;
}
