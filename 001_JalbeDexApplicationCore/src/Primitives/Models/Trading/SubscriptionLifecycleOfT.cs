/*
 * Keeps one renewable subscription alive: StartAsync subscribes with a parameter, hooks the
 * connection-closed event to ResubscribeAsync and launches an optional keep-alive task, while
 * StopAsync closes the subscription and cancels the token source that task gets. A drop stops and
 * restarts with the first parameter and up to five subscribe attempts. _isActive and _running,
 * changed under _syncLock, keep drops during a stop or a running resubscribe from starting
 * another.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public partial class SubscriptionLifecycle<T>
{
    private readonly Func<T, CancellationToken, Task<RenewableSubscription>> _subscribeAsync;
    private readonly Func<RenewableSubscription, CancellationToken, Task> _keepAliveAsync;

    private RenewableSubscription? _subscription;
    private CancellationTokenSource? _cts;
    private bool _running;
    private bool _isActive;

    private readonly Lock _syncLock = new();
    private readonly Action<Exception>? _failedToSubscribeAfterReconnect;

    public SubscriptionLifecycle(
        Func<T, CancellationToken, Task<RenewableSubscription>> subscribeAsync,
        Func<RenewableSubscription, CancellationToken, Task> keepAliveAsync,
        Action<Exception>? failedToSubscribeAfterReconnect = null)
    {
        _subscribeAsync = subscribeAsync;
        _keepAliveAsync = keepAliveAsync;
        _failedToSubscribeAfterReconnect = failedToSubscribeAfterReconnect;
    }

    /// <summary>
    /// Stops any active subscription first; _isActive is set only after a subscribe succeeds, so a
    /// failed start leaves later drops ignored.
    /// </summary>
    public async Task StartAsync(T parameter, bool withRestart = false)
    {
        if (_isActive)
            await StopAsync();

        _cts = new CancellationTokenSource();

        if (withRestart)
        {
            const int maxAttempts = 5;
            var subscribed = false;
            var attempt = 0;

            while (!subscribed)
            {
                try
                {
                    _subscription = await _subscribeAsync(parameter, _cts.Token);
                    subscribed = true;
                }
                catch (Exception)
                {
                    // Failures are swallowed without delay until the fifth, which rethrows:
                    // attempts 1 to 4 fail and retry, attempt 5 fails and the exception escapes.
                    attempt++;
                    if (attempt >= maxAttempts)
                        throw;
                }
            }
        }
        else
        {
            _subscription = await _subscribeAsync(parameter, _cts.Token);
        }

        // The handler captures parameter, so every resubscribe reuses the value of this start.
        _subscription!.UpdateSubscription.ConnectionClosed += async () => await ResubscribeAsync(parameter);

        // The keep-alive runs unawaited on the thread pool; StopAsync ends it only through the
        // token.
        if (_keepAliveAsync is not null)
            _ = Task.Run(async () => await _keepAliveAsync(_subscription, _cts.Token));

        lock (_syncLock)
        {
            _isActive = true;
        }

        return;
    }

    public async Task StopAsync()
    {
        // Cleared before CloseAsync so the ConnectionClosed raised by closing is ignored by
        // ResubscribeAsync.
        lock (_syncLock)
        {
            _isActive = false;
        }

        if (_subscription?.UpdateSubscription is not null)
        {
            await _subscription.UpdateSubscription.CloseAsync();
            _subscription = null;
        }

        if (_cts is not null)
        {
            await _cts.CancelAsync();
            _cts?.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// Runs on a connection drop: stops and starts again with the parameter of the first start.
    /// Drops raised by StopAsync itself, or while a resubscribe is running, are ignored; a failure
    /// goes to the reconnect-failure callback.
    /// </summary>
    private async Task ResubscribeAsync(T parameter)
    {
        lock (_syncLock)
        {
            if (_running || !_isActive)
                return;

            _running = true;
        }

        try
        {
            await StopAsync();
            await StartAsync(parameter, true);
        }
        catch (Exception ex)
        {
            _failedToSubscribeAfterReconnect?.Invoke(ex);
        }
        finally
        {
            lock (_syncLock)
            {
                _running = false;
            }
        }
    }
}
