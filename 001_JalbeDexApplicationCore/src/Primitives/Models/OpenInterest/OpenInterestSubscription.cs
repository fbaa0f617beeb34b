/*
 * A handle to a live open-interest feed for one currency pair and interval. Snapshot and Current
 * call the supplied delegates on every read, so each read returns whatever the provider holds at
 * that moment, not a stored copy. Disposing runs the unsubscribe delegate at most once.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;

public sealed class OpenInterestSubscription : IAsyncDisposable
{
    private readonly Func<IReadOnlyList<OpenInterestPoint>> _snapshotProvider;
    private readonly Func<OpenInterestPoint?> _currentProvider;
    private readonly Func<ValueTask> _unsubscribeAsync;
    /// <summary>
    /// Holds 0 while the subscription is live and 1 after the first DisposeAsync call.
    /// </summary>
    private int _disposed;

    public OpenInterestSubscription(
        CurrencyPair currencyPair,
        string interval,
        Func<IReadOnlyList<OpenInterestPoint>> snapshotProvider,
        Func<OpenInterestPoint?> currentProvider,
        Func<ValueTask> unsubscribeAsync)
    {
        CurrencyPair = currencyPair;
        Interval = interval;
        _snapshotProvider = snapshotProvider;
        _currentProvider = currentProvider;
        _unsubscribeAsync = unsubscribeAsync;
    }

    public CurrencyPair CurrencyPair { get; }
    public string Interval { get; }
    public IReadOnlyList<OpenInterestPoint> Snapshot => _snapshotProvider();
    public OpenInterestPoint? Current => _currentProvider();

    public ValueTask DisposeAsync()
    {
        // The atomic swap lets only the first DisposeAsync call, even among concurrent callers,
        // run the unsubscribe. Every later call returns an already completed task.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return ValueTask.CompletedTask;
        }

        return _unsubscribeAsync();
    }
}
