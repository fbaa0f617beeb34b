/*
 * Runs exchange REST calls and socket subscriptions through a shared retry loop, and keeps
 * subscriptions open after the exchange closes them. Both protected entry points go through
 * SubscribeWithReconnect, which asks the factory for a client on every attempt, bounds each
 * attempt with a timeout and waits with jitter between attempts. SuperviseSubscriptionAsync files
 * a cancellation handle, the open subscriptions and a supervising task under a caller's guid.
 * StopSubscriptionsAsync later uses that same guid to cancel, forget the task and close the stored
 * subscriptions.
 */
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Helpers;
using System.Collections.Concurrent;
using System.Net.Http;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway
{
    public class ExchangeResilienceBase
    {
        /// <summary>
        /// The wait before retry n is Math.Min(1500, 75 * n) plus a jitter of 0 to 149 ms, because
        /// the upper bound of Random.Next is exclusive: attempt 1 waits 75–224 ms and attempt 2
        /// waits 150–299 ms. The 1500 cap applies only from attempt 20 on.
        /// </summary>
        private const int MaxDelayMs = 1500;
        private const int ExponentialDelayLimitMs = 75;
        private const int RandomDelayFrom = 0;
        private const int RandomDelayTo = 150;

        /// <summary>
        /// All three maps use the guid given to SuperviseSubscriptionAsync as their key. The bag
        /// holds every subscription made for that guid, including each one made again after a
        /// close.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentBag<UpdateSubscription>> _subscriptions = new();
        private readonly ConcurrentDictionary<Guid, SimpleCancellation> _cancels = new();
        private readonly ConcurrentDictionary<Guid, Task> _subscriptionTasks = new();

        /// <summary>
        /// The cancel step comes before the subscriptions are closed, so the IsCanceled checks in
        /// SuperviseSubscriptionAsync have the chance to see it after a close and not subscribe
        /// again.
        /// </summary>
        public async Task StopSubscriptionsAsync(Guid guid)
        {
            await Executor.AvoidMainThread(async ()=> {
            if (_cancels.TryGetValue(guid, out var simpleCancel))
            {
                try
                {
                // An exception from Cancel is swallowed so that the task and subscription cleanup
                // below still runs.
                simpleCancel.Last().Cancel();
                }
                catch
                {
                    //ignore
                }
            }

            // This only drops the stored task; it does not stop or await it.
            _subscriptionTasks.TryRemove(guid, out _);

            if (_subscriptions.TryRemove(guid, out var subscriptions))
            {
                foreach (var sub in subscriptions)
                {
                    try
                    {
                    await sub.CloseAsync().ConfigureAwait(false);
                    }
                    catch
                    {
                        //ignore                    
                    }
                }
            }

            // The handle is removed last, so any check made while the subscriptions are closing
            // still finds it.
            _cancels.TryRemove(guid, out _);
            });
        }

        /// <summary>
        /// A cancellation from the caller's token also matches here. The loop still ends in that
        /// case, because Task.Delay or ThrowIfCancellationRequested then throws for that token.
        /// </summary>
        private static bool IsRecoverable(Exception ex)
        {
            return ex is TimeoutException || ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException;
        }

        /// <summary>
        /// T is the client made by factory and U is the result of the action. The method returns
        /// the first result that passes isSuccess, or throws.
        /// </summary>
        private static async Task<U> SubscribeWithReconnect<T, U>(
        string message,
        Func<T> factory,
        Func<T, CancellationToken, Task<U>> uniqueActionAsync,
        Func<U, bool>? isSuccess,
        Func<U, string>? exceptionFoundLogInfo,
        int tryCount,
        Action<string, Exception?>? logCallback,
        Func<string>? stateInfo,
        TimeSpan? timeout,
        CancellationToken cancellationToken)
        {
            // If the caller gives no timeout, each attempt gets 5 seconds.
            timeout ??= TimeSpan.FromSeconds(5);

            Exception? lastException = null;

            for (int attempt = 1; attempt <= tryCount; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A fresh timeout source is made for each attempt and linked to the caller's
                // token, so either one can end the attempt.
                using var cts = new CancellationTokenSource(timeout.Value);
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);

                try
                {
                var state = stateInfo?.Invoke();
                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount}, timeout {timeout.Value.TotalSeconds:0.#} s{(state == null ? "" : " | " + state)}", null);

                // WaitAsync stops waiting at the timeout even when the action ignores the token it
                // is given.
                var getData = await uniqueActionAsync(factory(), linkedCts.Token).WaitAsync(linkedCts.Token).ConfigureAwait(false);

                // A result that fails isSuccess is retried like an exception. It is wrapped in
                // WSCloseException so that the final exception carries its reason.
                if (isSuccess != null && !isSuccess(getData))
                {
                var exceptionMessage = exceptionFoundLogInfo?.Invoke(getData) ?? "Unknown error";
                lastException = new WSCloseException(exceptionMessage);

                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount} returned an error result: {exceptionMessage}", lastException);

                if (attempt == tryCount)
                {
                        throw new Exception($"{message} failed after {tryCount} attempts", lastException);
                }

                int subTry = Math.Min(MaxDelayMs, ExponentialDelayLimitMs * attempt);
                var sleep = subTry + Random.Shared.Next(RandomDelayFrom, RandomDelayTo);

                await Task.Delay(sleep, cancellationToken).ConfigureAwait(false);
                continue;
                }

                var stateAfter = stateInfo?.Invoke();
                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount} succeeded{(stateAfter == null ? "" : " | " + stateAfter)}", null);

                return getData;
                }
                catch (OperationCanceledException ex) when (cts.IsCancellationRequested && cancellationToken.IsCancellationRequested == false)
                {
                // This branch is taken only when the attempt's own timeout fired and the caller
                // did not cancel. In that case the attempt is logged as timed out and retried.
                lastException = ex;
                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount} timed out", ex);
                }
                catch (Exception ex) when (IsRecoverable(ex))
                {
                lastException = ex;
                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount} failed, will retry", ex);
                }
                catch (Exception ex)
                {
                // Any other exception type stops the loop at once and keeps its original stack.
                logCallback?.Invoke($"{message}: attempt {attempt}/{tryCount} failed, not retrying", ex);
                throw;
                }

                if (attempt == tryCount)
                {
                // On the last attempt, a caller cancellation takes precedence over the generic
                // failure exception.
                cancellationToken.ThrowIfCancellationRequested();
                throw new Exception($"{message} failed after {tryCount} attempts", lastException);
                }

                int sub = Math.Min(MaxDelayMs, ExponentialDelayLimitMs * attempt);

                var sleepTime = sub + Random.Shared.Next(RandomDelayFrom, RandomDelayTo);

                await Task.Delay(sleepTime, cancellationToken).ConfigureAwait(false);
            }

            // Execution reaches this line only when tryCount is below 1. Otherwise every pass
            // returns, throws or continues before the last attempt ends.
            throw new Exception($"{message}" + " failed: no attempts left", lastException);
        }

        private const int RetryCount = 3;

        /// <summary>
        /// Runs a REST call through the retry loop; each attempt asks createRest for the client, so
        /// a refreshed client is picked up on the next attempt.
        /// </summary>
        protected Task<T> CallWithRetryAsync<TClient, T>(
            Func<TClient> createRest,
            Func<TClient, CancellationToken, Task<T>> call,
            string retryPrefix,
            Action<string, Exception?>? log,
            CancellationToken ct,
            Func<T, bool>? isSuccess,
            Func<T, string>? failureReason)
            => SubscribeWithReconnect(retryPrefix, createRest, call, isSuccess, failureReason, RetryCount, log, null, null, ct);

        /// <summary>
        /// Subscribes through the retry loop and keeps the subscription under guid: when the
        /// exchange closes it, it is subscribed again with a client from createSocket, until
        /// StopSubscriptionsAsync cancels the guid.
        /// </summary>
        protected async Task SuperviseSubscriptionAsync<TSocket>(
            Func<TSocket> createSocket,
            Func<TSocket, Task<CallResult<UpdateSubscription>>> call,
            Guid guid,
            Action<string, Exception?>? log)
        {
            // The handle taken here is the one that SubscribeOnce and Supervise later check with
            // IsCanceled.
            var cancel = _cancels.GetOrAdd(guid, _ => new SimpleCancellation()).Next();

            async Task<UpdateSubscription?> SubscribeOnce()
            {
                // The token passed in is None and the call ignores the per-attempt token, so only
                // the default 5 s timeout set through WaitAsync bounds each attempt. After three
                // failed attempts the exception leaves SubscribeOnce.
                var result = await SubscribeWithReconnect($"Subscription {guid}", createSocket, (client, _) => call(client),
                    r => r.Success, r => r.Error?.ToString() ?? "Unknown error", RetryCount, log, null, null,
                    CancellationToken.None).ConfigureAwait(false);
                // If the guid was canceled while subscribing, the new subscription is closed and
                // null is returned, which ends supervision.
                if (cancel.IsCanceled)
                {
                    await result.Data.CloseAsync().ConfigureAwait(false);
                    return null;
                }

                _subscriptions.GetOrAdd(guid, _ => new ConcurrentBag<UpdateSubscription>()).Add(result.Data);
                return result.Data;
            }

            async Task Supervise(UpdateSubscription? subscription)
            {
                while (subscription != null)
                {
                    // RunContinuationsAsynchronously keeps the resubscribe work off the thread
                    // that raises ConnectionClosed.
                    var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    subscription.ConnectionClosed += () => closed.TrySetResult();
                    await closed.Task.ConfigureAwait(false);
                    if (cancel.IsCanceled)
                        return;

                    log?.Invoke($"Subscription {guid}: closed by the exchange, subscribing again", null);
                    // A null result ends the loop. An exception here ends it as well and is
                    // carried by the task stored for the guid.
                    subscription = await SubscribeOnce().ConfigureAwait(false);
                }
            }

            // The first subscribe is awaited, so a failure reaches the caller; supervision then
            // runs in the stored task, which is not awaited.
            var first = await SubscribeOnce().ConfigureAwait(false);
            _subscriptionTasks[guid] = Supervise(first);
        }

        /// <summary>
        /// Marks a result that was rejected by isSuccess, as opposed to one that threw.
        /// </summary>
        private sealed class WSCloseException : Exception
        {
            public WSCloseException(string message) : base(message)
            {
            }
        }
    }
}
