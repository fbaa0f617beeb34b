/*
 * Tracks open interest for currency pairs by pairing a one-time history fetch per interval with
 * periodic polling of the current value, and pushes live points to subscribers. Each pair gets a
 * RuntimeState in a concurrent dictionary, holding one IntervalState per interval; the pair's
 * semaphore guards that map, the subscriber count and the poll-loop fields. History and subscribe
 * calls both validate the gateway, get or create state, seed history, and tear state down once
 * nothing uses it. The first subscriber for a pair starts one shared poll loop, and the last
 * unsubscribe cancels it and removes the pair's state. Because teardown can remove an entry at any
 * time, each step taken under the gate first checks that the dictionary still holds the same
 * instance.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.ApplicationCore.Primitives.Records;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

public sealed class OpenInterestService : IOpenInterestService
{
    /// <summary>
    /// Entries are removed on teardown, and a later call then creates a fresh instance, so code
    /// holding an old reference detects this with ReferenceEquals and gives up or retries.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPairKey, RuntimeState> _states = new();
    /// <summary>
    /// ToDictionary throws at construction if two gateways report the same exchange type.
    /// </summary>
    private readonly IReadOnlyDictionary<CommonExchangeType, IExchangeOpenInterestGateway> _gateways;
    private readonly ILogger<OpenInterestService> _logger;
    /// <summary>
    /// The loop waits this long before each poll, so after the immediate poll in SubscribeAsync the
    /// next one comes one interval later.
    /// </summary>
    private readonly TimeSpan _pollInterval;

    public OpenInterestService(IEnumerable<IExchangeOpenInterestGateway> gateways, ILogger<OpenInterestService> logger)
        : this(gateways, logger, TimeSpan.FromMinutes(1))
    {
    }

    public OpenInterestService(
        IEnumerable<IExchangeOpenInterestGateway> gateways,
        ILogger<OpenInterestService> logger,
        TimeSpan pollInterval)
    {
        _gateways = gateways.ToDictionary(static gateway => gateway.ExchangeType);
        _logger = logger;
        _pollInterval = pollInterval;
    }

    /// <summary>
    /// Registers the interval state only for the call, seeds it, copies its points and releases it;
    /// with no subscribers on that interval, both the interval and pair state are dropped again, so
    /// repeated one-shot calls fetch history from the gateway each time.
    /// </summary>
    public async Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(
        CurrencyPair currencyPair,
        string interval,
        CancellationToken cancellationToken = default)
    {
        // Throws NotSupportedException before any state exists when no gateway is registered or
        // the gateway rejects the pair.
        interval = NormalizeInterval(currencyPair, interval);
        var key = currencyPair.ToCurrencyPairKey;
        var state = _states.GetOrAdd(key, _ => new RuntimeState(currencyPair));
        var stateKey = new IntervalStateKey(key, interval);
        var intervalState = await GetOrCreateIntervalStateAsync(state, stateKey, cancellationToken).ConfigureAwait(false);
        await EnsureSeededAsync(state, intervalState, cancellationToken).ConfigureAwait(false);
        var points = intervalState.GetPoints();
        await ReleaseIntervalStateAsync(key, stateKey, state).ConfigureAwait(false);

        return points;
    }

    public async Task<OpenInterestSubscription> SubscribeAsync(
        CurrencyPair currencyPair,
        string interval,
        Action<OpenInterestPoint>? onUpdate = null,
        CancellationToken cancellationToken = default)
    {
        interval = NormalizeInterval(currencyPair, interval);
        var key = currencyPair.ToCurrencyPairKey;
        var state = _states.GetOrAdd(key, _ => new RuntimeState(currencyPair));
        var stateKey = new IntervalStateKey(key, interval);

        IntervalState intervalState;
        Guid subscriptionId;
        var shouldStartPolling = false;

        // After getting the gate, check the instance is still registered; if a teardown removed it
        // between GetOrAdd and WaitAsync, release and retry on the newly added instance, so the
        // subscription never lands on an orphaned state.
        await state.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        while (!_states.TryGetValue(key, out var registeredState) || !ReferenceEquals(registeredState, state))
        {
            state.Gate.Release();
            state = _states.GetOrAdd(key, _ => new RuntimeState(currencyPair));
            await state.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        }

        try
        {
            intervalState = GetOrCreateIntervalState(state, stateKey);
            subscriptionId = intervalState.Subscribe(onUpdate);
            // Pair-wide count across all intervals; it decides when the poll loop stops.
            state.SubscriberCount++;
            // Only the caller that finds no loop token creates one, and the decision is made under
            // the gate, so exactly one caller starts polling per loop lifetime.
            if (state.LoopCancellation is null)
            {
                state.LoopCancellation = new CancellationTokenSource();
                shouldStartPolling = true;
            }
        }
        finally
        {
            state.Gate.Release();
        }

        try
        {
            // Seeding runs outside the pair gate, so a slow history fetch does not block other
            // intervals or polling for the same pair.
            await EnsureSeededAsync(state, intervalState, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Other subscribers that arrived meanwhile saw the token and skipped starting the
            // loop, so it is started here before this subscription is removed; if this was the
            // only subscriber, the unsubscribe cancels it at once.
            if (shouldStartPolling)
            {
                StartPolling(key, state);
            }

            await UnsubscribeAsync(key, stateKey, subscriptionId).ConfigureAwait(false);
            throw;
        }

        // The last polled value, rebucketed to this interval, is stored with isLive false: it
        // enters the point set but no callbacks run.
        var initialPoint = state.GetCurrent();
        if (initialPoint is not null)
        {
            intervalState.PublishUpdate(OpenInterestIntervals.WithBucket(initialPoint, interval), false);
        }

        if (shouldStartPolling)
        {
            // The first subscriber polls right away with its own token instead of waiting one
            // interval; PollCurrentAsync logs and swallows gateway errors, so the loop still
            // starts.
            await PollCurrentAsync(key, state, cancellationToken).ConfigureAwait(false);
            StartPolling(key, state);
        }

        // The delegates capture the key and subscription id; the unsubscribe delegate does nothing
        // if the subscription is already gone.
        return new OpenInterestSubscription(
            currencyPair,
            interval,
            () => intervalState.GetPoints(),
            () => GetCurrent(currencyPair),
            () => UnsubscribeAsync(key, stateKey, subscriptionId));
    }

    /// <summary>
    /// Validates the gateway (throwing if unsupported) and returns the last polled value, or null
    /// when the pair has no state or nothing was polled yet.
    /// </summary>
    public OpenInterestPoint? GetCurrent(CurrencyPair currencyPair)
    {
        _ = GetGateway(currencyPair);

        return _states.TryGetValue(
            currencyPair.ToCurrencyPairKey,
            out var state)
            ? state.GetCurrent()
            : null;
    }

    private IExchangeOpenInterestGateway GetGateway(CurrencyPair currencyPair)
    {
        if (!_gateways.TryGetValue(currencyPair.ExchangeType, out var gateway))
        {
            throw new NotSupportedException($"Open interest gateway is not registered for {currencyPair.ExchangeType}.");
        }

        if (!gateway.Supports(currencyPair))
        {
            throw new NotSupportedException($"Open interest is not supported for {currencyPair.ExchangeType}/{currencyPair.MarketType}/{currencyPair.Symbol}.");
        }

        return gateway;
    }

    private string NormalizeInterval(CurrencyPair currencyPair, string interval)
    {
        GetGateway(currencyPair);
        return OpenInterestIntervals.Normalize(interval);
    }

    /// <summary>
    /// If an unsubscribe already cleared the token, no loop starts; a token that is already
    /// cancelled keeps Task.Run from running the loop.
    /// </summary>
    private void StartPolling(CurrencyPairKey key, RuntimeState state)
    {
        var loopCancellation = state.LoopCancellation;
        if (loopCancellation is null)
        {
            return;
        }

        state.PollLoop = Task.Run(() => PollLoopAsync(key, state, loopCancellation.Token), loopCancellation.Token);
    }

    /// <summary>
    /// Waits first and then polls, until cancelled; cancellation ends the loop quietly, and any
    /// other exception is logged and ends it.
    /// </summary>
    private async Task PollLoopAsync(
        CurrencyPairKey key,
        RuntimeState state,
        CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(_pollInterval, cancellationToken).ConfigureAwait(false);
                await PollCurrentAsync(key, state, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Open interest polling failed for {Symbol}.", state.CurrencyPair.Symbol);
        }
    }

    /// <summary>
    /// The gateway call runs outside the gate; under the gate the value is stored and the interval
    /// map copied, and callbacks run after release, so they never run while the pair semaphore is
    /// held.
    /// </summary>
    private async Task PollCurrentAsync(
        CurrencyPairKey key,
        RuntimeState state,
        CancellationToken cancellationToken)
    {
        try
        {
            var current = await GetGateway(state.CurrencyPair)
                .GetCurrentAsync(state.CurrencyPair, cancellationToken)
                .ConfigureAwait(false);
            // A null reading leaves the last value and every interval untouched.
            if (current is null)
            {
                return;
            }

            IntervalState[] intervalStates;

            await state.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // A state torn down while the request was in flight is not updated, so late
                // results do not reach a removed pair.
                if (!_states.TryGetValue(key, out var currentState) || !ReferenceEquals(currentState, state))
                {
                    return;
                }

                state.LatestPoint = current;
                intervalStates = state.IntervalStates.Values.ToArray();
            }
            finally
            {
                state.Gate.Release();
            }

            foreach (var intervalState in intervalStates)
            {
                // Each interval gets the same reading placed in its own bucket, and isLive true
                // makes PublishUpdate invoke the callbacks.
                var intervalPoint = OpenInterestIntervals.WithBucket(current, intervalState.Interval);
                intervalState.PublishUpdate(intervalPoint, true);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Open interest polling failed for {ExchangeType} {Symbol}.", state.CurrencyPair.ExchangeType, state.CurrencyPair.Symbol);
        }
    }

    /// <summary>
    /// Checked once without and once with the interval's gate, so concurrent callers trigger one
    /// history fetch. If the gateway throws, HasSeed stays false and the next call retries.
    /// </summary>
    private async Task EnsureSeededAsync(
        RuntimeState state,
        IntervalState intervalState,
        CancellationToken cancellationToken)
    {
        if (intervalState.HasSeed)
        {
            return;
        }

        await intervalState.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (intervalState.HasSeed)
            {
                return;
            }

            // Intervals that fail SupportsBinancePeriod are marked seeded with no history and fill
            // only from polling.
            if (!OpenInterestIntervals.SupportsBinancePeriod(intervalState.Interval))
            {
                intervalState.MarkSeeded();
                return;
            }

            var history = await GetGateway(state.CurrencyPair)
                .GetHistoryAsync(state.CurrencyPair, intervalState.Interval, cancellationToken)
                .ConfigureAwait(false);
            intervalState.Merge(history);
        }
        finally
        {
            intervalState.Gate.Release();
        }
    }

    /// <summary>
    /// Unknown or already removed subscription ids return early, so calling this twice is harmless.
    /// </summary>
    private async ValueTask UnsubscribeAsync(CurrencyPairKey key, IntervalStateKey stateKey, Guid subscriptionId)
    {
        if (!_states.TryGetValue(key, out var state))
        {
            return;
        }

        // CancellationToken.None lets teardown finish once started, regardless of the caller's
        // token.
        await state.Gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        CancellationTokenSource? cancellationTokenSource = null;
        Task? pollLoop = null;
        var removed = false;

        try
        {
            if (!_states.TryGetValue(key, out var currentState) || !ReferenceEquals(currentState, state))
            {
                return;
            }

            if (!state.IntervalStates.TryGetValue(stateKey, out var currentIntervalState)
                || !currentIntervalState.TryRemove(subscriptionId))
            {
                return;
            }

            // Decrements only after TryRemove succeeded, so a duplicate unsubscribe cannot lower
            // the pair count twice.
            state.SubscriberCount = Math.Max(0, state.SubscriberCount - 1);
            if (currentIntervalState.SubscriberCount == 0)
            {
                state.IntervalStates.Remove(stateKey);
            }

            // Last subscriber across all intervals: the loop fields are detached under the gate
            // and the pair is removed, so a later subscriber builds new state and a new loop.
            if (state.SubscriberCount == 0)
            {
                cancellationTokenSource = state.LoopCancellation;
                pollLoop = state.PollLoop;
                state.LoopCancellation = null;
                state.PollLoop = null;
                state.IntervalStates.Clear();
                removed = _states.TryRemove(key, out _);
            }
        }
        finally
        {
            state.Gate.Release();
        }

        // Cancelling and awaiting the loop happen after the gate is released, because the loop's
        // PollCurrentAsync takes the same gate and could not finish otherwise.
        if (cancellationTokenSource is not null)
        {
            try
            {
                await cancellationTokenSource.CancelAsync().ConfigureAwait(false);
            }
            catch
            {
            }

            if (pollLoop is not null)
            {
                try
                {
                    await pollLoop.ConfigureAwait(false);
                }
                catch
                {
                }
            }

            // Disposed only after the loop has completed, so the loop never observes a disposed
            // source.
            cancellationTokenSource.Dispose();
        }

        if (!removed)
        {
            // When the pair stayed registered, this runs the same idle cleanup as a history
            // request.
            await ReleaseIntervalStateAsync(key, stateKey, state).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Removes the interval if it has no subscribers, and the pair only when it has no subscribers,
    /// no loop token and no intervals. For example, a history request on an idle pair leaves an
    /// interval with count 0 and no token, so both are removed.
    /// </summary>
    private async Task ReleaseIntervalStateAsync(
        CurrencyPairKey key,
        IntervalStateKey stateKey,
        RuntimeState state)
    {
        await state.Gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!_states.TryGetValue(key, out var currentState) || !ReferenceEquals(currentState, state))
            {
                return;
            }

            if (state.IntervalStates.TryGetValue(stateKey, out var intervalState) && intervalState.SubscriberCount == 0)
            {
                state.IntervalStates.Remove(stateKey);
            }

            if (state.SubscriberCount == 0 && state.LoopCancellation is null && state.IntervalStates.Count == 0)
            {
                _states.TryRemove(key, out _);
            }
        }
        finally
        {
            state.Gate.Release();
        }
    }

    private async Task<IntervalState> GetOrCreateIntervalStateAsync(
        RuntimeState state,
        IntervalStateKey key,
        CancellationToken cancellationToken)
    {
        await state.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return GetOrCreateIntervalState(state, key);
        }
        finally
        {
            state.Gate.Release();
        }
    }

    /// <summary>
    /// Must be called with state.Gate held, since the interval map is a plain Dictionary.
    /// </summary>
    private static IntervalState GetOrCreateIntervalState(RuntimeState state, IntervalStateKey key)
    {
        if (!state.IntervalStates.TryGetValue(key, out var intervalState))
        {
            intervalState = new IntervalState(key.Interval);
            state.IntervalStates[key] = intervalState;
        }

        return intervalState;
    }

    /// <summary>
    /// Points are keyed by bucket ticks in a SortedDictionary, so GetPoints returns them in
    /// ascending bucket order. _sync guards points, subscribers and counts; Gate only serializes
    /// seeding.
    /// </summary>
    private sealed class IntervalState
    {
        private readonly object _sync = new();
        private readonly SortedDictionary<long, OpenInterestPoint> _points = [];
        private readonly Dictionary<Guid, Action<OpenInterestPoint>?> _subscribers = [];
        private readonly SemaphoreSlim _gate = new(1, 1);
        private OpenInterestPoint? _last;
        private readonly string _interval;
        private bool _hasSeed;
        private int _subscriberCount;

        public IntervalState(string interval)
        {
            _interval = interval;
        }

        public string Interval => _interval;

        public SemaphoreSlim Gate => _gate;

        public bool HasSeed
        {
            get => _hasSeed;
            private set => _hasSeed = value;
        }

        public int SubscriberCount
        {
            get => _subscriberCount;
            private set => _subscriberCount = value;
        }

        /// <summary>
        /// A null callback is allowed and counted as a subscriber, but PublishUpdate never invokes
        /// it.
        /// </summary>
        public Guid Subscribe(Action<OpenInterestPoint>? onUpdate)
        {
            var subscriptionId = Guid.NewGuid();
            lock (_sync)
            {
                _subscribers[subscriptionId] = onUpdate;
                SubscriberCount++;
            }

            return subscriptionId;
        }

        public bool TryRemove(Guid subscriptionId)
        {
            lock (_sync)
            {
                if (!_subscribers.Remove(subscriptionId))
                {
                    return false;
                }

                SubscriberCount = Math.Max(0, SubscriberCount - 1);
                return true;
            }
        }

        public void MarkSeeded()
        {
            lock (_sync)
            {
                HasSeed = true;
            }
        }

        /// <summary>
        /// HasSeed is set even when the history is empty, so an empty result is not fetched again.
        /// </summary>
        public void Merge(IEnumerable<OpenInterestPoint> points)
        {
            lock (_sync)
            {
                foreach (var point in points.OrderBy(static point => point.BucketTimestampUtc))
                {
                    StorePoint(point);
                }

                HasSeed = true;
            }
        }

        /// <summary>
        /// Returns the point actually kept, which is the existing one when the incoming point is
        /// older. Callbacks are copied under the lock and run outside it, and the catch around each
        /// one lets one failing callback leave the others and the polling unaffected.
        /// </summary>
        public OpenInterestPoint PublishUpdate(OpenInterestPoint point, bool isLive)
        {
            Action<OpenInterestPoint>[] subscribers;
            OpenInterestPoint current;

            lock (_sync)
            {
                current = StorePoint(point);
                subscribers = isLive ? _subscribers.Values.Where(static subscriber => subscriber is not null).Cast<Action<OpenInterestPoint>>().ToArray() : [];
            }

            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber(current);
                }
                catch
                {
                    // Subscribers are independent and must not break polling.
                }
            }

            return current;
        }

        public IReadOnlyList<OpenInterestPoint> GetPoints()
        {
            lock (_sync)
            {
                return _points.Values.ToArray();
            }
        }

        /// <summary>
        /// A later bucket always wins; within the same bucket the later or equal TimestampUtc wins.
        /// </summary>
        private void UpdateLatest(OpenInterestPoint point)
        {
            if (_last is null
                || point.BucketTimestampUtc > _last.BucketTimestampUtc
                || (point.BucketTimestampUtc == _last.BucketTimestampUtc && point.TimestampUtc >= _last.TimestampUtc))
            {
                _last = point;
            }
        }

        /// <summary>
        /// One point per bucket: the incoming point replaces an existing one unless the existing
        /// TimestampUtc is newer. For a bucket holding 10:05:30, an incoming 10:05:10 is dropped
        /// and the existing point returned, while 10:05:40 replaces it.
        /// </summary>
        private OpenInterestPoint StorePoint(OpenInterestPoint point)
        {
            var bucket = point.BucketTimestampUtc.Ticks;
            if (_points.TryGetValue(bucket, out var existing) && existing.TimestampUtc > point.TimestampUtc)
            {
                return existing;
            }

            _points[bucket] = point;
            UpdateLatest(point);
            return point;
        }
    }

    /// <summary>
    /// All fields except LatestPoint and the loop token reads in StartPolling and GetCurrent are
    /// read and written only while holding Gate.
    /// </summary>
    private sealed class RuntimeState
    {
        public RuntimeState(CurrencyPair currencyPair)
        {
            CurrencyPair = currencyPair;
        }

        public CurrencyPair CurrencyPair { get; }

        public SemaphoreSlim Gate { get; } = new(1, 1);

        public Dictionary<IntervalStateKey, IntervalState> IntervalStates { get; } = [];

        public CancellationTokenSource? LoopCancellation { get; set; }

        public Task? PollLoop { get; set; }

        public int SubscriberCount { get; set; }

        public OpenInterestPoint? LatestPoint { get; set; }

        public OpenInterestPoint? GetCurrent() => LatestPoint;
    }
}
