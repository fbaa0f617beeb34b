using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    /// <summary>
    /// Holds the open exchange stream for each pair. A pair is added only after its stream has
    /// started and survived the recheck in StartSubscription, and removed in StopSubscriptionAsync
    /// before the stream is closed.
    /// </summary>
    private readonly Dictionary<CurrencyPair, SubscriptionLifecycle<CurrencyPair>> _pairSubscriptions = new();

    /// <summary>
    /// Pairs are handled one after another and each start is awaited. A failing exchange stops the
    /// loop, and the pairs already handled stay subscribed.
    /// </summary>
    public async Task BeginUpdatingAsync(IList<CurrencyPair> allCurrencyPairs)
    {
        foreach (var currencyPair in allCurrencyPairs) 
            await BeginUpdatingAsync(currencyPair);
    }

    /// <summary>
    /// A pair counts as active while its subscriptionParams entry exists with a count above zero, or
    /// while a watchlist shows it (it is then followed in a watchlist batch).
    /// StopSubscription relies on this, so a pair with no entry or a zero count is never closed
    /// there.
    /// </summary>
    public bool HasActivePriceSubscription(
        CurrencyPair currencyPair)
    {
        return (subscriptionParams.TryGetValue(currencyPair, out var subscriptionsParam) &&
               subscriptionsParam.SubscriptionCount > 0) ||
               watchlistUpdatedPairs.Values.Any(x => x.Contains(currencyPair));
    }

    /// <summary>
    /// The first request for a pair opens the stream with a count of one. Later requests only raise
    /// the count on the shared params. The check looks at
    /// _pairSubscriptions and not subscriptionParams, so a pair whose stream is still being opened also goes to
    /// StartSubscription, where the failed TryAdd makes it return without counting.
    /// </summary>
    public async Task BeginUpdatingAsync(CurrencyPair currencyPair)
    {
        if (!_pairSubscriptions.ContainsKey(currencyPair))
        {
            await StartSubscription(currencyPair);
            return;
        }

        // AddOrUpdate mutates the existing params object in place.
        var subscriptionsParams = subscriptionParams
            .AddOrUpdate(currencyPair, _ => new MarketPriceSubscriptionParams(1),
                (key, oldValue) =>
                {
                    oldValue.SubscriptionCount++;
                    return oldValue;
                });
    }

    /// <summary>
    /// Same order and failure rule as BeginUpdatingAsync: pairs are processed in list order, and an
    /// exception leaves the earlier pairs already released.
    /// </summary>
    public async Task StopUpdatingAsync(IList<CurrencyPair> allCurrencyPairs)
    {
        foreach (var currencyPair in allCurrencyPairs) 
            await StopUpdatingAsync(currencyPair);
    }

    /// <summary>
    /// Each call undoes one BeginUpdatingAsync. An unknown pair does nothing, and a count of zero
    /// or below is left as it is.
    /// </summary>
    public async Task StopUpdatingAsync(CurrencyPair currencyPair)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var counter))
            return;

        // With a count of one, the subscriptionParams entry is not decremented to zero. The entry and the stream
        // are removed together in StopSubscription.
        if (counter.SubscriptionCount == 1)
            // if there is only one subscription, it removes the subscription completely.
            await StopSubscription(currencyPair);
        else if (counter.SubscriptionCount > 1)
            // if there is more than one subscription, it decreases the counter by one.
            counter.SubscriptionCount--;
    }

    /// <summary>
    /// Subscribes before it unsubscribes. If a pair is in both lists, its count goes up first, so
    /// the stream stays open instead of being closed and reopened.
    /// </summary>
    public async Task ChangeUpdatingAsync(IList<CurrencyPair> toSubscribeTo, IList<CurrencyPair> toUnsubscribeFrom)
    {
        foreach (var toSubscribe in toSubscribeTo) await BeginUpdatingAsync(toSubscribe);

        foreach (var toUnsubscribe in toUnsubscribeFrom) await StopUpdatingAsync(toUnsubscribe);
    }

    /// <summary>
    /// Opens the exchange stream for a pair and registers it. Both the subscriptionParams entry and the
    /// _pairSubscriptions entry must exist for the pair to be treated as running.
    /// </summary>
    private async Task StartSubscription(CurrencyPair currencyPair)
    {
        var pairSubscriptionParams = new MarketPriceSubscriptionParams(1);

        // The params must be in subscriptionParams before the starter runs, because every Start...Async method
        // reads them and throws InvalidOperationException if they are missing. A failed TryAdd
        // means another start for the pair already owns the entry, so this call does nothing.
        bool added = subscriptionParams.TryAdd(currencyPair, pairSubscriptionParams);
        if (!added) return;

        // Every supported exchange and market needs a factory in subscriptionFactories. A pair whose
        // key is not mapped throws here.
        if (!subscriptionFactories.TryGetValue(new(currencyPair.ExchangeType, currencyPair.MarketType), out var subscriptionFactory))
            // The subscriptionParams entry added above is not removed on this path, so a pair with an
            // unmapped exchange keeps a count of one and no stream.
            throw new ArgumentException("Invalid exchange type");
        var subscription = subscriptionFactory();
        try
        {
            // No cancellation token is passed, so the start can only end by completing or
            // throwing.
            await subscription.StartAsync(currencyPair);
        }
        catch
        {
            // Undo the registration so a later BeginUpdatingAsync can try again. The exception
            // still reaches the caller.
            subscriptionParams.TryRemove(currencyPair, out _);
            requireRefreshFromCurrentCrypto?.Invoke(currencyPair);
            throw;
        }

        if (subscriptionParams.TryGetValue(currencyPair, out var counterValue) && 
            counterValue.SubscriptionCount > 1)
        {
            // if received cancel command while awaiting the Subscription payload, then
            // unsubscribe and remove query immediately.
            await subscription.StopAsync();
            subscriptionParams.TryRemove(currencyPair, out _);
            return;
        }

        // Registration happens last, after the recheck, so a stream closed by that recheck is
        // never stored.
        watchlistNotifier.Modified(currencyPair);
        _pairSubscriptions.TryAdd(currencyPair, subscription);
    }


    /// <summary>
    /// All exchange handlers write through here. The price is stored unrounded, while volume and
    /// change are rounded to 3 decimals, for example 1234.56789 becomes 1234.568. The change is
    /// normalised per exchange before rounding, so Bybit 0.02534 becomes 2.534.
    /// </summary>
    private void SetCipFields(CurrencyPair currencyPair, decimal marketPrice, decimal volume24H, decimal priceChange24H)
    {
        currencyPair.MarketPrice = marketPrice;
        currencyPair.Volume24H = Math.Round(volume24H, 3);
        currencyPair.Change24H = Math.Round(CalculateCip(priceChange24H, currencyPair.ExchangeType), 3);
        watchlistNotifier.Modified(currencyPair);
    }

    /// <summary>
    /// The closePrice overload turns an open and a close price into a percentage first, then goes
    /// through the same scaling and rounding.
    /// </summary>
    private void SetCipFields(CurrencyPair currencyPair, decimal marketPrice, decimal volume24H,
        decimal priceChange24H, decimal closePrice)
    {
        SetCipFields(currencyPair, marketPrice, volume24H, CalculateCip(priceChange24H, closePrice));
    }

    /// <summary>
    /// Percent change from open to close. With open 100 and close 110 the result is 10. An open of
    /// 0 divides by 1 instead, so open 0 and close 5 gives 500 rather than throwing
    /// DivideByZeroException.
    /// </summary>
    private static decimal CalculateCip(decimal openPrice, decimal closePrice)
    {
        var denominator = openPrice == 0 ? 1 : openPrice;
        return ((closePrice - openPrice) / denominator) * 100;
    }

    /// <summary>
    /// Exchanges listed here report change as a fraction, so it is multiplied by 100, for example
    /// 0.025 becomes 2.5. All other exchanges are passed through as already being percentages.
    /// </summary>
    private static decimal CalculateCip(decimal priceChange24H, CommonExchangeType exchangeType)
    {
        return exchangeType switch
        {
            CommonExchangeType.Bybit => priceChange24H * 100,
            CommonExchangeType.Upbit => priceChange24H * 100,
            CommonExchangeType.HTX => priceChange24H * 100,
            _ => priceChange24H
        };
    }

    /// <summary>
    /// Each close gets its own 10-second limit, linked to the caller's token. A failing or
    /// timed-out close is swallowed so the remaining pairs are still closed.
    /// </summary>
    private async Task StopAllSubscriptions(CancellationToken cancellationToken)
    {
        foreach (var subscription in _pairSubscriptions)
        {
            try
            {
                var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(10));

                await subscription.Value.StopAsync().WaitAsync(cancellationTokenSource.Token);
                // The subscriptionParams entry is removed only after a successful close. If the close throws, the
                // entry stays.
                subscriptionParams.TryRemove(subscription.Key, out var _);
            }
            catch
            {
                // ignored
            }
        }
    }

    private Task StopSubscription(CurrencyPair currencyPair)
    {
        // Pairs that are not active return at once. The order matters: the active check comes
        // first, then the removal from subscriptionParams, so a pair whose stream is still starting has no stream
        // to close here.
        if (!HasActivePriceSubscription(currencyPair))
            return Task.CompletedTask;
        // If another caller removed the entry first, this one stops, so a stream is closed at most
        // once per removal.
        if (!subscriptionParams.TryRemove(currencyPair, out _))
            return Task.CompletedTask;

        return StopSubscriptionAsync(currencyPair);
    }

    private async Task StopSubscriptionAsync(CurrencyPair currencyPair)
    {
        var success = _pairSubscriptions.TryGetValue(currencyPair, out var subscription);
        if (!success)
            return;

        // The pair is removed from the map before the close is awaited, so a new
        // BeginUpdatingAsync during the close starts a fresh stream instead of counting onto the
        // closing one.
        _pairSubscriptions.Remove(currencyPair);

        // Closing waits up to 10 seconds, and any failure or timeout is swallowed, since the pair
        // is already unregistered.
        var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        try
        {
            await subscription.StopAsync().WaitAsync(cancellationTokenSource.Token);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Returns before the streams are closed, because the closing is awaited inside an async void
    /// method. Any exception is swallowed.
    /// </summary>
    public async void Dispose()
    {
        try
        {
            await StopAllSubscriptions(CancellationToken.None);
        }
        catch
        {
            // ignored
        }
    }
}
