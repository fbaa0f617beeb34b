/*
 * Handles order book changes that arrive as bid and ask entry arrays. Separate hooks run once a
 * book is synced or released, and RefreshService is settable and may be null.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public interface IOrderBookUpdateHandler
{
    IOrderBookRefreshService? RefreshService  { get; set; }

    void HandleOrderBookUpdate((ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) update);
    
    void AfterOrderBookSyncedAction(ISymbolOrderBook orderBook);
    void AfterOrderBookReleasedAction(ISymbolOrderBook orderBook);
}
