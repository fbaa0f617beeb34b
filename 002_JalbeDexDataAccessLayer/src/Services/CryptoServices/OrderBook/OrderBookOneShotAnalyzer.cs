/*
 * Takes one snapshot of a currency pair's order book and returns the notional value (quantity
 * times price) of the largest single level among the top bids and asks. It gets a shared book from
 * OrderBookFactory with this instance as the holder, waits up to four seconds for it to sync,
 * measures it, then hands its hold back to the factory.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using CryptoExchange.Net.Interfaces;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

public class OrderBookOneShotAnalyzer
{
    private readonly OrderBookFactory _orderBookFactory;

    public OrderBookOneShotAnalyzer(OrderBookFactory orderBookFactory)
    {
        _orderBookFactory = orderBookFactory;
    }

    public async Task<decimal> AnalyzeOnceAsync(CurrencyPair currencyPair, int depth = 100)
    {
        ISymbolOrderBook? orderBook = null;
        CancellationTokenSource? cancellationTokenSource = null;
        
        try
        {
            // RunContinuationsAsynchronously keeps the code after the await from running inline on
            // the thread that raises the sync callback.
            TaskCompletionSource<ISymbolOrderBook> tsc = new(TaskCreationOptions.RunContinuationsAsynchronously);
    
            orderBook = _orderBookFactory.GetAndIncrementOrAdd(currencyPair, this, new OrderBookActions(
                AfterOrderBookSyncedAction: s => tsc.TrySetResult(s),
                AfterOrderBookReleasedAction: b => { }
            ));
            
            // A book that is already synced, disconnected or disposed may never raise the sync
            // callback, so the task is completed here; TrySetResult ignores any later second
            // completion.
            if (orderBook.Status == CryptoExchange.Net.Objects.OrderBookStatus.Synced)
            {
                tsc.TrySetResult(orderBook);
            }
            else if (orderBook.Status == CryptoExchange.Net.Objects.OrderBookStatus.Disconnected ||
                     orderBook.Status == CryptoExchange.Net.Objects.OrderBookStatus.Disposed)
            {
                tsc.TrySetResult(orderBook);
            }
            
            cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(4));
    
            ISymbolOrderBook book;
            try
            {
                book = await tsc.Task.WaitAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // On timeout the book is read in whatever state it is in, which may be empty and
                // then yields 0.
                book = orderBook;
            }
            
            var bidsForDepth = book.Bids.Take(depth);
            var asksForDepth = book.Asks.Take(depth);
            
            var topBid = bidsForDepth.OrderByDescending(b => b.Quantity * b.Price).FirstOrDefault();
            var topAsk = asksForDepth.OrderByDescending(a => a.Quantity * a.Price).FirstOrDefault();
            
            // Example: best bid 2 at 100 gives 200 and best ask 1 at 300 gives 300, so the ask is
            // chosen.
            var mostDominant = new[] { topBid, topAsk }
                .Where(x => x != null)
                .OrderByDescending(x => x!.Quantity * x.Price)
                .FirstOrDefault();
            
            await _orderBookFactory.RemoveOrDecrementAsync(currencyPair, this);
        
            return mostDominant != null 
                ? mostDominant.Quantity.GetQuantityWithMultiplier(currencyPair) * mostDominant.Price 
                : 0m;
        }
        finally
        {
            // The timer-based token source is disposed on every exit, including when reading the
            // book throws.
            if (cancellationTokenSource != null)
                cancellationTokenSource.Dispose();
        }
    }
}
