using System;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Sockets;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

/// <summary>
/// Base class that reconnects (and optionally resubscribes) WebSocket updates subscriptions.
/// </summary>
public class SubscriptionLifecycle
{
    private readonly Func<CancellationToken, Task<RenewableSubscription>> _subscribeAsync;
    private readonly Func<RenewableSubscription, CancellationToken, Task>? _keepAliveAsync;
    private RenewableSubscription? _subscription;
    private CancellationTokenSource? _loopCancellationTokenSource;
    private bool _restarting;
    private bool _started;

    private readonly Lock _lock = new Lock();
    private readonly Action<Exception>? _failedToSubscribeAfterReconnect;

    /// <summary>
    /// Base class that reconnects (and optionally resubscribes) WebSocket updates subscriptions.
    /// </summary>
    public SubscriptionLifecycle(
        Func<CancellationToken, Task<RenewableSubscription>> subscribeAsync,
        Func<RenewableSubscription, CancellationToken, Task>? keepAliveAsync,
        Action<Exception>? failedToSubscribeAfterReconnect = null
    )
    {
        _subscribeAsync = subscribeAsync;
        _keepAliveAsync = keepAliveAsync;
        _failedToSubscribeAfterReconnect = failedToSubscribeAfterReconnect;
    }

    /// <summary>
    /// Start the lifecycle, connecting and reconnecting as necessary.
    /// </summary>
    /// <param name="withRestart">
    /// Indicate if, if the start fails, we must retry.
    /// In the case we call `RestartAsync`, this is set to `true` as the first start threw, thus, the initial connection wasn't successful.
    /// Therefore, it's required to retry, where it won't in the case `RestartAsync` isn't called (thus, an error when the user explicitly starts the lifecycle).  
    /// </param>
    public async Task StartAsync(bool withRestart = false)
    {
        // Calling start twice closes the first subscription first, so only one connection and one
        // keep-alive loop stay live.
        if (_started)
            await StopAsync();

        // A fresh source per start, since StopAsync disposes the previous one.
        _loopCancellationTokenSource = new CancellationTokenSource();

        if (withRestart)
        {
            var success = false;
            int failures = 0;

            while (!success)
            {
                try
                {
                    _subscription = await _subscribeAsync(_loopCancellationTokenSource.Token);
                    success = true;
                }
                catch (Exception)
                {
                    failures++;

                    // Five attempts in all, run back to back with no delay; the fifth failure
                    // rethrows the last exception to the caller.
                    if (failures >= 5)
                        throw;
                }
            }
        }
        else
        {
            _subscription = await _subscribeAsync(_loopCancellationTokenSource.Token);
        }

        // Hooked only after a successful subscribe, so a close during the retries does not trigger
        // a restart.
        _subscription.UpdateSubscription.ConnectionClosed += OnConnectionClosed;

        if (_keepAliveAsync != null)
        {
            _ = Task.Run(RunKeepAliveAsync);
        }

        using (_lock.EnterScope())
        {
            // Set last, so a connection close seen before setup finishes is ignored by
            // OnConnectionClosed.
            _started = true;
        }
    }

    /// <summary>
    /// Stop the lifecycle, closing all connections and background tasks.
    /// </summary>
    /// <returns></returns>
    public async Task StopAsync()
    {
        using (_lock.EnterScope())
        {
            // Cleared first so the ConnectionClosed raised by the close below does not trigger a
            // restart.
            _started = false;
        }

        if (_subscription?.UpdateSubscription != null)
        {
            await _subscription.UpdateSubscription.CloseAsync();
            _subscription = null;
        }

        if (_loopCancellationTokenSource != null)
        {
            await _loopCancellationTokenSource.CancelAsync();
            _loopCancellationTokenSource?.Dispose();
            _loopCancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Restart the lifecycle, closing all connections and background tasks, then starting fresh again.
    /// If there was an error on the connection, this will NOT throw, rather call the specified error callback (`failedToSubscribeAfterReconnect`).
    /// </summary>
    /// <returns></returns>
    public async Task RestartAsync()
    {
        using (_lock.EnterScope())
        {
            // Ignores reconnects that arrive while a restart is already running or after a stop;
            // without this, a close raised by our own StopAsync would start a second restart.
            if (_restarting || !_started)
                return;

            _restarting = true;
        }

        try
        {
            // Stop must run before start so the old handler is unhooked by closing and the old
            // token source is cancelled before a new one replaces it.
            await StopAsync();
            await StartAsync(true);
        }
        catch (ObjectDisposedException)
        {
            // Expected when closing during restart
        }
        finally
        {
            if (_restarting)
            {
                _restarting = false;
            }
        }
    }

    /// <summary>
    /// async void because it is an event handler; any exception not caught here would escape to the
    /// thread pool, so all failures go to the callback.
    /// </summary>
    private async void OnConnectionClosed()
    {
        using (_lock.EnterScope())
        {
            if (!_started)
                return;
        }

        try
        {
            await RestartAsync();
        }
        catch (Exception ex)
        {
            _failedToSubscribeAfterReconnect?.Invoke(ex);
        }
    }

    /// <summary>
    /// Runs detached from StartAsync; every await re-reads the shared token source, so a stop or
    /// restart ends this loop by cancelling or disposing it, which lands in the break cases below.
    /// </summary>
    private async Task RunKeepAliveAsync()
    {
        // Wait 10 minutes
        // Keep alive the subscription
        // Repeat
        try
        {
            // Initial delay before first keep alive
            await Task.Delay(TimeSpan.FromMinutes(10), _loopCancellationTokenSource!.Token);

            while (!_loopCancellationTokenSource!.Token.IsCancellationRequested)
            {
                try
                {
                    // Receives the subscription current at this moment; after a restart it may
                    // already be a new one or null.
                    await _keepAliveAsync!(_subscription!, _loopCancellationTokenSource!.Token);

                    // Wait 10 minutes
                    await Task.Delay(TimeSpan.FromMinutes(10), _loopCancellationTokenSource!.Token);
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                    // Eg. the connection is closed
                    try
                    {
                        await RestartAsync();
                    }
                    catch (Exception ex)
                    {
                        _failedToSubscribeAfterReconnect?.Invoke(ex);
                    }
                    // The restart starts a fresh keep-alive loop of its own, so this one must end
                    // here rather than run beside it.
                    break;
                }
            }
        }
        catch (Exception)
        {
            // Swallow
        }
    }
}
