// Stand-in for CryptoExchange.Net (not served here): the order book contract. The project implements it too
// (LighterSymbolOrderBook, PhemexSymbolOrderBook), which pins the member list.
using CryptoExchange.Net.Objects;

namespace CryptoExchange.Net.Interfaces
{
    public interface ISymbolOrderBookEntry
    {
        decimal Price { get; set; }
        decimal Quantity { get; set; }
    }

    public interface ISymbolOrderBook
    {
        string Exchange { get; }
        string Api { get; }
        long LastSequenceNumber { get; }
        string Symbol { get; }
        DateTime UpdateTime { get; }
        DateTime? UpdateServerTime { get; }
        DateTime? UpdateLocalTime { get; }
        TimeSpan? DataAge { get; }
        int AskCount { get; }
        int BidCount { get; }
        (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) Book { get; }
        ISymbolOrderBookEntry[] Asks { get; }
        ISymbolOrderBookEntry[] Bids { get; }
        ISymbolOrderBookEntry BestBid { get; }
        ISymbolOrderBookEntry BestAsk { get; }
        (ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk) BestOffers { get; }
        OrderBookStatus Status { get; }

        event Action<OrderBookStatus, OrderBookStatus>? OnStatusChange;
        event Action<(ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks)>? OnOrderBookUpdate;
        event Action<(ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk)>? OnBestOffersChanged;

        Task<CallResult<bool>> StartAsync(CancellationToken? ct = null);
        Task StopAsync();
        CallResult<decimal> CalculateAverageFillPrice(decimal quantity, OrderBookEntryType type);
        CallResult<decimal> CalculateTradableAmount(decimal quoteQuantity, OrderBookEntryType type);
        string ToString(int rows);
        Task OutputToConsoleAsync(int numberOfEntries, TimeSpan refreshInterval, CancellationToken token = default);
    }
}
