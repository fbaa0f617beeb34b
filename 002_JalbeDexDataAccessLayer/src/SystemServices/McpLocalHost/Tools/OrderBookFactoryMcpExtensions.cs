using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public static class OrderBookFactoryMcpExtensions
{
    /// <summary>
    /// Takes the shared book of the pair under a subscription of its own (a book already open in the workspace is reused,
    /// otherwise it is started), waits until it is synced, reads it, then releases only this subscription.
    /// Throws <see cref="TimeoutException"/> when the book does not sync within <paramref name="syncTimeout"/>.
    /// </summary>
    public static async Task<T> WithRentedOrderBookAsync<T>(
        this OrderBookFactory orderBookFactory,
        CurrencyPair currencyPair,
        Func<ISymbolOrderBook, Task<T>> read,
        TimeSpan syncTimeout,
        CancellationToken cancellationToken = default)
    {
        var requester = new object();
        var synced = new TaskCompletionSource<ISymbolOrderBook>(TaskCreationOptions.RunContinuationsAsynchronously);
        orderBookFactory.GetAndIncrementOrAdd(currencyPair, requester,
            new OrderBookActions(book => synced.TrySetResult(book), _ => synced.TrySetCanceled()));
        try
        {
            var book = await synced.Task.WaitAsync(syncTimeout, cancellationToken).ConfigureAwait(false);
            return await read(book).ConfigureAwait(false);
        }
        finally
        {
            await orderBookFactory.RemoveOrDecrementAsync(currencyPair, requester).ConfigureAwait(false);
        }
    }
}
