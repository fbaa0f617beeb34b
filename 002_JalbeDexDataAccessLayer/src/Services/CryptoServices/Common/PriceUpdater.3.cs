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
    private readonly Dictionary<CurrencyPair, RenewableSubscription> _pairSubscriptions = new();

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
    /// A pair counts as active only while its subscriptionParams entry exists with a count above zero.
    /// StopSubscription relies on this, so a pair with no entry or a zero count is never closed
    /// there.
    /// </summary>
    public bool HasActivePriceSubscription(
        CurrencyPair currencyPair)
    {
        return subscriptionParams.TryGetValue(currencyPair, out var subscriptionsParam) &&
               subscriptionsParam.SubscriptionCount > 0;
    }

    /// <summary>
    /// The first request for a pair opens the stream with a count of one. Later requests only raise
    /// the count and set ShouldRenew.TryCancel on the shared params. The check looks at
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

        // AddOrUpdate mutates the existing params object in place, so the RenewableSubscription
        // created with the same ShouldRenew instance sees the change.
        var subscriptionsParams = subscriptionParams
            .AddOrUpdate(currencyPair, _ => new MarketPriceSubscriptionParams { SubscriptionCount = 1 },
                (key, oldValue) =>
                {
                    oldValue.SubscriptionCount++;
                    return oldValue;
                });
        subscriptionsParams.ShouldRenew.TryCancel = true;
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
        var pairSubscriptionParams = new MarketPriceSubscriptionParams { SubscriptionCount = 1 };

        // The params must be in subscriptionParams before the starter runs, because every Start...Async method
        // reads them and throws InvalidOperationException if they are missing. A failed TryAdd
        // means another start for the pair already owns the entry, so this call does nothing.
        bool added = subscriptionParams.TryAdd(currencyPair, pairSubscriptionParams);
        if (!added) return;

        // Every supported CommonExchangeType needs a case here. A new enum value that is not
        // mapped falls to the default case.
        Func<CurrencyPair, CancellationToken, Task<RenewableSubscription>> subscriptionStarter;
        switch (currencyPair.ExchangeType)
        {
            case CommonExchangeType.Gate:
                subscriptionStarter = StartGateIoTickerWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Bybit:
                subscriptionStarter = StartBybitWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Binance:
                subscriptionStarter = StartBinanceWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Blofin:
                subscriptionStarter = StartBloFinWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.CoinEx:
                subscriptionStarter = StartCoinEXWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Deribit:
                subscriptionStarter = StartDeribitWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.DigiFinex:
                subscriptionStarter = StartDigifinexWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.HTX:
                subscriptionStarter = StartHtxWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Kucoin:
                subscriptionStarter = StartKucoinWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.OKX:
                subscriptionStarter = StartOkxWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.BingX:
                subscriptionStarter = StartBingxWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Bitget:
                subscriptionStarter = StartBitgetWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Bitmart:
                subscriptionStarter = StartBitMartWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Bitmex:
                subscriptionStarter = StartBitmexWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Coinbase:
                subscriptionStarter = StartCoinbaseWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.CryptoCom:
                subscriptionStarter = StartCryptoComWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Mexc:
                subscriptionStarter = StartMexcWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Toobit:
                subscriptionStarter = StartToobitWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Upbit:
                subscriptionStarter = StartUpbitWebSocketSubscriptionAsync;
                break;
            case CommonExchangeType.Weex:
                subscriptionStarter = StartWeexWebSocketSubscriptionAsync;
                break;
            default:
                // The subscriptionParams entry added above is not removed on this path, so a pair with an
                // unmapped exchange keeps a count of one and no stream.
                throw new ArgumentException("Invalid exchange type");
        }
        RenewableSubscription subscription;
        try
        {
            // No cancellation token is passed, so the start can only end by completing or
            // throwing.
            subscription = await subscriptionStarter(currencyPair, default);
        }
        catch
        {
            // Undo the registration so a later BeginUpdatingAsync can try again. The exception
            // still reaches the caller.
            subscriptionParams.TryRemove(currencyPair, out _);
            throw;
        }

        if (subscriptionParams.TryGetValue(currencyPair, out var counterValue) && 
            counterValue.SubscriptionCount > 1)
        {
            // if received cancel command while awaiting the Subscription payload, then
            // unsubscribe and remove query immediately.
            await subscription.CloseAsync();
            subscriptionParams.TryRemove(currencyPair, out _);
            return;
        }

        // Registration happens last, after the recheck, so a stream closed by that recheck is
        // never stored.
        watchlistNotifier.Modified(currencyPair);
        _pairSubscriptions.TryAdd(currencyPair, subscription);
    }

    /// <summary>
    /// Each starter follows the same pattern. It reads the params registered by StartSubscription,
    /// opens the ticker stream, and wraps it in a RenewableSubscription. That wrapper restarts
    /// through StartSubscription, shares the ShouldRenew object, and closes by unsubscribing.
    /// </summary>
    private async Task<RenewableSubscription> StartGateIoTickerWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.GateIoClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // Updates with no tickers are dropped, and only the first ticker in a batch is
                    // used.
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBinanceWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BinanceClient>()
            .SubscribeToTickerStreamAsync(currencyPair.PairName,
                data =>
                {
                    // A typed payload is used directly. Otherwise the update is converted into a
                    // WatchedTicker for the pair's name and its fields are used.
                    if (data.Data != null)
                    {
                        watchlistNotifier.Modified(currencyPair);
                        SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume,
                            data.Data.PriceChangePercent);
                        return;
                    }

                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBloFinWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BloFinClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // The handler reads data.Data without a null check, so every update is
                    // expected to carry a ticker.
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume24H,
                        data.Data.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBybitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BybitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);

                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartCoinEXWebSocketSubscriptionAsync(
        CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.CoinEXClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // The update is read through the WatchedTicker conversion, with the symbol
                    // taken from the pair and not from the payload.
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartDeribitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.DeribitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    watchlistNotifier.Modified(currencyPair);

                    SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume24h,
                        data.Data.PriceChange24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartDigifinexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.DigifinexClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartHtxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.HtxClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    
                    // Missing values become zero, so a missing price is stored as a market price
                    // of 0.
                    SetCipFields(currencyPair, pair.LastPrice ?? 0, pair.Volume ?? 0,
                        pair.PriceChangePercent ?? 0);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartKucoinWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.KucoinClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartOkxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager.GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.OKXClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBingxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.OKXClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBitgetWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitgetClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBitMartWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitMartClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // BitMart reports the change as FluctuationRate, which is passed on without
                    // scaling because BitMart is not listed in CalculateCip.
                    SetCipFields(currencyPair, pair.LastPrice, pair.BaseVolume, pair.FluctuationRate);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartBitmexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitmexClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChange24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartCoinbaseWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.CoinbaseClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartCryptoComWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.CryptoComClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartMexcWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.MexcClient>()
            .SubscribeToTickerUpdatesAsync(
                currencyPair.PairName,
                data =>
                {
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartToobitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.ToobitClient>()
            .SubscribeToTickerUpdatesAsync(
                currencyPair.PairName,
                data =>
                {
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartUpbitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.UpbitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // LastPrice is unwrapped with Value, so an update without a last price throws
                    // inside the handler. A missing volume or change becomes zero.
                    SetCipFields(currencyPair, pair.LastPrice!.Value, pair.Volume ?? 0,
                        pair.PriceChangePercent ?? 0);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
    }

    private async Task<RenewableSubscription> StartWeexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var subscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.WeexClient>()
            .SubscribeToTickerUpdatesAsync(
                currencyPair.PairName,
                data =>
                {
                    // The pattern covers a null update, null data and an empty list in one check,
                    // and then binds the first ticker.
                    if (data?.Data?.FirstOrDefault() is not { } d) return;
                   
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, d.LastPrice, d.Volume24H, d.PriceChangePercent24H);
                }, cancellationToken);

        var renewableSubscription = new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            subscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };

        return renewableSubscription;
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
            CommonExchangeType.Deribit => priceChange24H * 100,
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

                await subscription.Value.CloseAsync(cancellationTokenSource.Token);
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
            await subscription.CloseAsync(cancellationTokenSource.Token);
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
