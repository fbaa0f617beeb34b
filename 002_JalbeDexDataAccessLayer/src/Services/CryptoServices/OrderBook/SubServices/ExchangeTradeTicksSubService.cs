using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Responses;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;

public abstract class ExchangeTradeTicksSubService : IDisposable
{
    private readonly IRestClient _commonRestClient;
    private readonly ISocketClient _commonSocketClient;

    protected ExchangeTradeTicksSubService(IRestClient restClient, ISocketClient socketClient)
    {
        _commonRestClient = restClient;
        _commonSocketClient = socketClient;
    }

    /// <summary>
    /// Begins collecting trade ticks
    /// </summary>
    /// <param name="currencyPair">The currency pair the ticks are from</param>
    /// <param name="refreshTradeTicks">New trade ticks list producer</param>
    /// <param name="token">Stop updating signal</param>
    /// <returns></returns>
    public abstract Task BeginUpdatingTradeTicksAsync(CurrencyPair currencyPair,
        Action<List<GenericTradeResponse>> refreshTradeTicks, CancellationToken token);

    /// <summary>
    /// Begins collecting trade ticks beginning from the latest available data
    /// </summary>
    /// <param name="currencyPair">The currency pair the ticks are from</param>
    /// <param name="earliestDataUtc">Earliest available data</param>
    /// <param name="useAggTrades">Use aggregated trades or individual trades</param>
    /// <param name="cancellationToken">Abortion token</param>
    /// <returns></returns>
    public abstract Task<List<GenericTradeResponse>> GetAggregatedTradeHistoryAsync(CurrencyPair currencyPair,
        DateTime? earliestDataUtc, bool useAggTrades, CancellationToken cancellationToken);

    /// <summary>
    /// Gets back-pace sensitive and optimized to the exchange/environment backfill constants
    /// </summary>
    /// <returns></returns>
    public virtual BackfillPacing GetBackfillPacing()
        => BackfillPacing.Default;

    public async Task UnsubscribeAllAsync()
    {
    }

    public void Dispose()
    => Clear();


    /// <summary>
    /// Handlers are attached here and always detached in finally, so one subscription can be
    /// supervised again without duplicated handlers.
    /// </summary>
    protected async Task SupreviseSubscription(UpdateSubscription sub, CurrencyPair currencyPair, CancellationToken token,
        ILogger<ExchangeTradeTicksService> logger)
    {
        // Continuations run asynchronously so completing tcs from a socket event thread does not
        // run the rest of this method on that thread.
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var reconnecting = 0;

        void OnConnectionClosed() => tcs.TrySetResult();
        void OnException(Exception ex) => tcs.TrySetException(ex);

        sub.ConnectionClosed += OnConnectionClosed;

        // Wrap reconnect to avoid exceptions escaping the socket thread
        void Reconnect()
        {
            // Only one reconnect runs at a time: a ConnectionLost raised while a reconnect is in
            // flight is dropped, not queued.
            if (Interlocked.Exchange(ref reconnecting, 1) == 1)
                return;
            _ = Task.Run(async () =>
            {
                try
                {
                    logger.LogWarning($"[{currencyPair.ExchangeType}] [{currencyPair.MarketType}] {currencyPair.Symbol} connection lost, attempting re-connection...");
                    await sub.ReconnectAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.LogError($"[{currencyPair.ExchangeType}] [{currencyPair.MarketType}] {currencyPair.Symbol} connection exception\r\n{ex}");
                    // A failed reconnect ends supervision with that exception, so the awaiting
                    // caller sees it rethrown.
                    tcs.TrySetException(ex);
                }
                finally
                {
                    // Clearing the flag in finally lets a later drop start a new reconnect even
                    // after this attempt failed.
                    Interlocked.Exchange(ref reconnecting, 0);
                }
            });
        }

        sub.ConnectionLost += Reconnect;
        sub.Exception += OnException;

        // Cancelling the token closes the subscription, which can also raise ConnectionClosed;
        // whichever completion reaches tcs first wins and later ones are ignored.
        using var tokenStopReg = token.Register(() => _ = sub.CloseAsync());

        using var cancelReg = token.Register(() => tcs.TrySetCanceled());
        try
        {
            // Ends on close (normal), on a subscription or reconnect exception (rethrown), or on
            // cancellation (TaskCanceledException).
            await tcs.Task.ConfigureAwait(false);
        }
        finally
        {
            // Detach events
            sub.ConnectionClosed -= OnConnectionClosed;
            sub.ConnectionLost -= Reconnect;
            sub.Exception -= OnException;

            // Final unsubscribe attempt
            try
            {
                // Runs on every exit path, so the subscription is closed even when it already
                // closed itself or the token already started a close; failures here are swallowed.
                await sub.CloseAsync().ConfigureAwait(false);
            }
            catch
            {
                // Best effort: if already closed, ignore.
            }
        }
    }

    public abstract void Clear();
}
