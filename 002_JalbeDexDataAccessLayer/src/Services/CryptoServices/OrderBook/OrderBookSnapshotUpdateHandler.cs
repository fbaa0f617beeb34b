/*
 * Treats every update as a full snapshot: both branches call ResynchronizeOrderBook and never
 * RefreshOrderBook, while sync and release handling is inherited unchanged.
 */
using CryptoExchange.Net.Interfaces;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public class OrderBookSnapshotUpdateHandler : GenericOrderBookUpdateHandler, IOrderBookUpdateHandler
{
    public override void HandleOrderBookUpdate(
        (ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) update)
    {
        if (IsSnapshotAdded)
        {
            RefreshService?.ResynchronizeOrderBook();
        }
        else
        {
            RefreshService?.ResynchronizeOrderBook();
            IsSnapshotAdded = true;
        }
    }
}
