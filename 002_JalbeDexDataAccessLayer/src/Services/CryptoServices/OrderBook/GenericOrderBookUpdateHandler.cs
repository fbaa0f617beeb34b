/*
 * Forwards order-book updates to RefreshService. After each sync, the first update triggers a full
 * ResynchronizeOrderBook, and later updates are applied through RefreshOrderBook.
 * AfterOrderBookSyncedAction resets that state and re-subscribes. It passes the book to
 * AddOrderBook only on the first sync or when the book instance has changed.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public class GenericOrderBookUpdateHandler : IOrderBookUpdateHandler
{
    /// <summary>
    /// Reset by every sync; set once the first update after that sync has requested a
    /// resynchronization.
    /// </summary>
    protected bool IsSnapshotAdded;
    protected bool FirstSynced;
    private ISymbolOrderBook? _currentOrderBook;

    public required IOrderBookRefreshService? RefreshService { get; set; }

    public virtual void HandleOrderBookUpdate(
        (ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks) update)
    {
        if (IsSnapshotAdded)
        {
            RefreshService?.RefreshOrderBook(update);
        }
        else
        {
            RefreshService?.ResynchronizeOrderBook();
            IsSnapshotAdded = true;
        }
    }

    public virtual void AfterOrderBookSyncedAction(ISymbolOrderBook orderBook)
    {
        // Removing before adding leaves exactly one subscription when the same book syncs
        // repeatedly.
        orderBook.OnOrderBookUpdate -= HandleOrderBookUpdate;
        orderBook.OnOrderBookUpdate += HandleOrderBookUpdate;

        var orderbookChanged = _currentOrderBook != orderBook;

        // A repeat sync of the same book only re-arms the resynchronization on the next update.
        if (FirstSynced && !orderbookChanged)
        {
            IsSnapshotAdded = false;
            return;
        }
        FirstSynced = true;
        IsSnapshotAdded = false;

        _currentOrderBook = orderBook;
        RefreshService?.AddOrderBook(orderBook);
    }

    public virtual void AfterOrderBookReleasedAction(ISymbolOrderBook orderBook)
    {
        orderBook.OnOrderBookUpdate -= HandleOrderBookUpdate;

        // Clearing only for the current book means a later sync of it counts as a change and is
        // registered again.
        if (_currentOrderBook == orderBook) 
            _currentOrderBook = null;
    }
}
