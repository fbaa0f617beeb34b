using CryptoExchange.Net.Objects;
using System.Net.Http;

namespace JalbeDex.ApplicationCore.Retry;

/// <summary>
/// Generic bounded-retry helper for exchange calls that
/// *do* fail transiently - TimeoutException, HttpRequestException,
/// timed-out attempts, or results the caller does not yet accept.
///
/// Design rules:
///   * Hard caps on attempt count AND per-attempt timeout - no
///     unbounded waits anywhere.
///   * Capped linear backoff with jitter so multiple instances don't
///     all hammer the exchange at the same wallclock second.
///   * Results the caller flags as permanent failures are handed back
///     at once, without another attempt.
///   * Cancellation respected at every suspend point.
/// </summary>
public class Retry
{
    /// <summary>
    /// Error recorded inside the retry helper when the wrapped call
    /// returned a value that was neither accepted nor a permanent failure.
    /// </summary>
    private sealed class TransientFailure(string message) : Exception(message);

    /// <summary>
    /// True if the exception looks transient enough to bother retrying.
    /// </summary>
    private static bool IsTransient(Exception e)
    {
        // OperationCanceledException is listed here, so a cancellation of the caller's token that
        // surfaces as an exception will still be treated as transient and retried.
        return e is TimeoutException
            || e is HttpRequestException
            || e is TaskCanceledException
            || e is OperationCanceledException;
    }

    /// <summary>
    /// Returns true if <paramref name="err"/> describes an auth failure
    /// (permanent / non-retriable). Inspects err.Message, falling back
    /// to err.ToString() when there is no message.
    /// </summary>
    public static bool IsPermanentAuthError(Error? err)
    {
        // A null error is never classed as permanent, so callers fall back to the retry path.
        if (err is null) return false;
        // The text is lowercased with invariant culture, so every pattern must be lowercase to
        // match. If both Message and ToString are null, the text is empty and no pattern matches.
        string haystack = (err.Message ?? err.ToString() ?? string.Empty).ToLowerInvariant();
        // Two of the checks need both fragments to be present, which keeps a single generic word
        // from marking the error as permanent.
        return haystack.Contains(d.bs.겜걛())
            || (haystack.Contains(d.bs.겜겠()) && haystack.Contains(d.bs.겜겊()))
            || haystack.Contains(d.bs.겒겛())
            || haystack.Contains(d.bs.겒걚())
            || haystack.Contains(d.bs.겒겟())
            || haystack.Contains(d.bs.겒겜())
            || haystack.Contains(d.bs.겒겒())
            || haystack.Contains(d.bs.겒걝())
            || (haystack.Contains(d.bs.겒걘()) && haystack.Contains(d.bs.겒걌()));
    }

    /// <summary>
    /// Strings-only overload - for callers that only have the error
    /// text in hand.
    /// </summary>
    public static bool IsPermanentAuthError(string err)
    {
        // This overload has no null guard, so a null argument throws here instead of returning
        // false. The patterns must stay in step with the Error overload.
        string haystack = err.ToLowerInvariant();
        return haystack.Contains(d.bs.겜걛())
            || (haystack.Contains(d.bs.겜겠()) && haystack.Contains(d.bs.겜겊()))
            || haystack.Contains(d.bs.겒겛())
            || haystack.Contains(d.bs.겒걚())
            || haystack.Contains(d.bs.겒겟())
            || haystack.Contains(d.bs.겒겜())
            || haystack.Contains(d.bs.겒겒())
            || haystack.Contains(d.bs.겒걝())
            || (haystack.Contains(d.bs.겒걘()) && haystack.Contains(d.bs.겒걌()));
    }

    /// <summary>
    /// Capped backoff: 75ms * attempt (at most 1500ms) plus up to 150ms jitter.
    /// </summary>
    private static async Task BackoffAsync(int attempt, CancellationToken ct)
    {
        // With 75ms per attempt, the 1500ms cap is reached at attempt 20, so the default of five
        // attempts waits at most 375ms before jitter.
        int waitMs = System.Math.Min(1500, 75 * attempt);
        // The upper bound is exclusive, so the jitter ranges from 0 to 149ms.
        int jitter = System.Random.Shared.Next(0, 150);
        await Task.Delay(waitMs + jitter, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Run <paramref name="op"/> until <paramref name="until"/> returns
    /// true or the budget runs out.
    ///
    /// Each attempt gets a fresh resource from <paramref name="acquire"/>,
    /// which is disposed when the attempt ends, and its own
    /// <paramref name="perAttemptTimeout"/> - the WaitAsync timeout fires
    /// per attempt, NOT cumulatively.
    ///
    /// <paramref name="permanentFailure"/> marks a result that no further
    /// attempt can fix; it is returned as-is. Any other rejected result is
    /// retried, and on the last attempt returned as-is.
    /// </summary>
    public static async Task<T> Until<TResource, T>(
        string label,
        Func<TResource> acquire,
        Func<TResource, CancellationToken, Task<T>> op,
        Func<T, bool>? until,
        Func<T, bool>? permanentFailure,
        Func<T, string>? describe,
        Action<string, Exception?>? onFailure,
        int maxAttempts = 5,
        TimeSpan? perAttemptTimeout = null,
        CancellationToken ct = default)
        where TResource : IDisposable
    {
        // The five-second default applies to each attempt on its own, not to the whole run.
        var perTimeout = perAttemptTimeout ?? TimeSpan.FromSeconds(5);

        Exception? lastTransientError = null;

        // If maxAttempts is zero or negative, the loop body never runs and the final throw below
        // is reached.
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            // A new timeout source is created for each attempt, so one slow attempt does not
            // shorten the time allowed to the next.
            using var attemptCts = new CancellationTokenSource(perTimeout);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, attemptCts.Token);

            TResource? resource = default;
            try
            {
                onFailure?.Invoke($"{label}{d.bs.걝갿()}{attempt}{d.bs.걝겚()}{maxAttempts}{d.bs.걝겵()}{perTimeout.TotalSeconds.ToString(d.bs.걝걲())}{d.bs.걝걏()}", null);

                resource = acquire();
                // WaitAsync also bounds an op that ignores the linked token. It stops waiting for
                // that op, but the resource is still disposed in the finally block.
                T r = await op(resource, linked.Token).WaitAsync(linked.Token).ConfigureAwait(false);
                // Fast-path: accepted result.
                if (until is null || until(r))
                {
                    onFailure?.Invoke($"{label}{d.bs.걝겯()}{attempt}{d.bs.걝겚()}{maxAttempts}", null);
                    return r;
                }

                // Permanent failure => hand the value back, no further retry.
                if (permanentFailure is not null && permanentFailure(r))
                {
                    onFailure?.Invoke(label + d.bs.걝겳() + describe?.Invoke(r), null);
                    return r;
                }

                // The reason becomes the inner exception of the final throw only when a later
                // attempt ends in an exception. A rejected result on the last attempt is returned
                // instead.
                string reason = describe?.Invoke(r) ?? d.bs.걝겣();
                lastTransientError = new TransientFailure(reason);
                onFailure?.Invoke($"{label}{d.bs.걝걭()}{attempt}{d.bs.걝겚()}{maxAttempts}{d.bs.걝갼()}{reason}", lastTransientError);
                if (attempt == maxAttempts)
                    return r;           // last attempt => return as-is

                int waitMs = System.Math.Min(1500, 75 * attempt);
                int jitter = System.Random.Shared.Next(0, 150);
                // The delay uses the caller's token only, because the per-attempt timeout must not
                // cut the backoff short.
                await Task.Delay(waitMs + jitter, ct).ConfigureAwait(false);
                // The finally block disposes the resource before the next attempt starts.
                continue;
            }
            catch (OperationCanceledException ex) when (attemptCts.IsCancellationRequested && !ct.IsCancellationRequested)
            {
                lastTransientError = ex; // per-attempt timeout - retry
                onFailure?.Invoke($"{label}{d.bs.걝걜()}{attempt}{d.bs.걝겚()}{maxAttempts}", ex);
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                lastTransientError = ex;
                onFailure?.Invoke($"{label}{d.bs.걝거()}{attempt}{d.bs.걝겚()}{maxAttempts}", ex);
            }
            finally
            {
                // A failure while disposing is swallowed so it cannot hide the attempt's real
                // outcome.
                try { resource?.Dispose(); } catch { }
            }

            // capped backoff path: 75ms * attempt
            if (attempt == maxAttempts)
                throw new Exception($"{label}{d.bs.걝겧()}{maxAttempts}{d.bs.걝걼()}", lastTransientError);
            int backoffMs = System.Math.Min(1500, 75 * attempt);
            int backoffJitter = System.Random.Shared.Next(0, 150);
            await Task.Delay(backoffMs + backoffJitter, ct).ConfigureAwait(false);
        }

        // This is reached only when maxAttempts is less than one.
        throw new Exception(label + d.bs.걝겷(), lastTransientError);
    }
}
