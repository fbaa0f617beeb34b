// The per-exchange price starters built on ExchangeManager, which the built code lacks, so they stay out of the build.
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
    /// Each starter follows the same pattern. It reads the params registered by StartSubscription,
    /// opens the ticker stream, and wraps it in a RenewableSubscription. That wrapper restarts
    /// through StartSubscription, shares the ShouldRenew object, and closes by unsubscribing.
    /// </summary>
    private async Task<RenewableSubscription> StartGateIoTickerWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        // A pair reaches this starter only after its params were stored in subscriptionParams. A
        // missing entry throws here, before any client is fetched or any socket request is made.
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        // The handler lambda captures currencyPair, so every stored value is written under the
        // subscribed pair, whatever symbol the payload itself carries.
        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.GateIoClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // Updates with no tickers are dropped, and only the first ticker in a batch is
                    // used.
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    // The watchlist notifier is called before SetCipFields writes the new values,
                    // so on each accepted update the notification and the write happen in that
                    // order.
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent);
                }, cancellationToken);

        // The renew delegate calls StartSubscription for the same pair and passes no
        // cancellationToken. ShouldRenew is read from the same params entry that the guard above
        // found. Close receives the subscription as its argument sub and does not capture ss.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Binance is the only starter here that subscribes through SubscribeToTickerStreamAsync. The
    /// others use SubscribeToTickerUpdatesAsync.
    /// </summary>
    private async Task<RenewableSubscription> StartBinanceWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        // The guard matches the other starters. The params entry supplies ShouldRenew for the
        // wrapper, so the starter refuses to run without it.
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        // The cancellationToken goes only to this subscribe call. Neither the handler nor the
        // renew delegate captures it.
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
                        // On the typed path the volume comes from the payload's Volume field, and
                        // the change from PriceChangePercent.
                        SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume,
                            data.Data.PriceChangePercent);
                        // The early return stops the WatchedTicker conversion below from running
                        // once a typed payload has already been stored.
                        return;
                    }

                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    // Both paths call Modified once and SetCipFields once, so an update produces
                    // one notification whichever path it takes.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        // Renewal goes through StartSubscription rather than calling this method again, so any
        // setup done there repeats on each restart.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// BloFin delivers a single ticker per update, so there is no list to check or take the first
    /// item from.
    /// </summary>
    private async Task<RenewableSubscription> StartBloFinWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BloFinClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // The handler reads data.Data without a null check, so every update is
                    // expected to carry a ticker.
                    watchlistNotifier.Modified(currencyPair);
                    // For BloFin the volume is Volume24H and the change is PriceChangePercent24H.
                    SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume24H,
                        data.Data.PriceChangePercent24H);
                }, cancellationToken);

        // The wrapper is built the same way as in the other starters. Only the client type and the
        // handler differ between exchanges.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Bybit delivers its tickers as a list, and the handler treats that list the same way as the
    /// Gate.io handler does.
    /// </summary>
    private async Task<RenewableSubscription> StartBybitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BybitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // For example, an update with an empty ticker list returns here, and the pair
                    // is neither notified nor updated for it.
                    if (data.Data == null || !data.Data.Any()) return;

                    // With a batch of three tickers, only the first one is read, and the other two
                    // are discarded without being checked.
                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);

                    // For Bybit the volume is Volume24H and the change is PriceChangePercent24H.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// The CoinEX handler does no emptiness check, so every update is converted and stored.
    /// </summary>
    private async Task<RenewableSubscription> StartCoinEXWebSocketSubscriptionAsync(
        CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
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
                    // The three values come from the converted WatchedTicker, not from raw payload
                    // fields.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        // Close unsubscribes through the subscription handed to it when the wrapper is shut down.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Deribit sends one ticker per update, which is read directly from data.Data.
    /// </summary>
    private async Task<RenewableSubscription> StartDeribitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.DeribitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // As in the BloFin handler, data.Data is read here with no check before the
                    // pair is notified.
                    watchlistNotifier.Modified(currencyPair);

                    // The third value passed is PriceChange24H, where most other handlers pass a
                    // field named as a percentage.
                    SetCipFields(currencyPair, data.Data.LastPrice, data.Data.Volume24h,
                        data.Data.PriceChange24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Digifinex follows the conversion path, like CoinEX, Coinbase, Mexc and Toobit.
    /// </summary>
    private async Task<RenewableSubscription> StartDigifinexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.DigifinexClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // The conversion yields LastPrice, Volume and PriceChangePercent, the same
                    // three fields the other conversion handlers store.
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        // Renewal and closing behave as in every other starter in this class.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// HTX tickers carry nullable fields, so each of the three values is coalesced before it is
    /// stored.
    /// </summary>
    private async Task<RenewableSubscription> StartHtxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.HtxClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // A null or empty list ends the handler before any nullable field is read.
                    if (data.Data == null || !data.Data.Any()) return;

                    // For example, a ticker with LastPrice 64000, a null Volume and
                    // PriceChangePercent 1.2 is stored as 64000, 0 and 1.2.
                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    
                    // Missing values become zero, so a missing price is stored as a market price
                    // of 0.
                    SetCipFields(currencyPair, pair.LastPrice ?? 0, pair.Volume ?? 0,
                        pair.PriceChangePercent ?? 0);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Kucoin delivers a ticker list, and the handler guards it and takes its first item.
    /// </summary>
    private async Task<RenewableSubscription> StartKucoinWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.KucoinClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // A null list and an empty list are both skipped, so First below always has an
                    // item to return.
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // For Kucoin the volume is Volume and the change is PriceChangePercent.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// OKX uses the same list guard and takes the first ticker, as Kucoin does.
    /// </summary>
    private async Task<RenewableSubscription> StartOkxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        // The OKX client call is written on one line but takes the same pair name, handler and
        // token as the other starters.
        using var ss = await ExchangeManager.GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.OKXClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // For OKX the change is PriceChangePercent24H and the volume is the plain
                    // Volume field.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// BingX mirrors the OKX handler, down to the same three field names.
    /// </summary>
    private async Task<RenewableSubscription> StartBingxWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BingXClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // Without this guard, First would throw on an empty list inside the handler.
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // BingX stores Volume and PriceChangePercent24H alongside LastPrice.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Bitget uses the list guard and takes the first ticker, with its own 24-hour field names.
    /// </summary>
    private async Task<RenewableSubscription> StartBitgetWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitgetClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // For Bitget the volume is Volume24H and the change is PriceChangePercent24H.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChangePercent24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// BitMart tickers name their fields differently, so volume and change are read from BaseVolume
    /// and FluctuationRate.
    /// </summary>
    private async Task<RenewableSubscription> StartBitMartWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitMartClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // An empty BitMart batch is dropped before any field is read.
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // BitMart reports the change as FluctuationRate, which is passed on without
                    // scaling because BitMart is not listed in CalculateCip.
                    SetCipFields(currencyPair, pair.LastPrice, pair.BaseVolume, pair.FluctuationRate);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Bitmex is one of the list-based handlers, and it stores an absolute-named change field.
    /// </summary>
    private async Task<RenewableSubscription> StartBitmexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.BitmexClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // For Bitmex the third value is PriceChange24H, as with Deribit, rather than a
                    // percent-named field.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume24H, pair.PriceChange24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Coinbase updates take the conversion path, so no emptiness check runs before the values are
    /// stored.
    /// </summary>
    private async Task<RenewableSubscription> StartCoinbaseWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.CoinbaseClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    // The stored fields are LastPrice, Volume and PriceChangePercent from the
                    // converted WatchedTicker.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Crypto.com updates arrive as a list and are guarded before the first ticker is read.
    /// </summary>
    private async Task<RenewableSubscription> StartCryptoComWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.CryptoComClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    if (data.Data == null || !data.Data.Any()) return;

                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // For Crypto.com the change is PriceChangePercent24H and the volume is Volume.
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent24H);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Mexc uses the conversion path, with the pair name passed on its own line.
    /// </summary>
    private async Task<RenewableSubscription> StartMexcWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.MexcClient>()
            .SubscribeToTickerUpdatesAsync(
                currencyPair.PairName,
                data =>
                {
                    // The WatchedTicker given to As sets only Symbol, taken from the subscribed
                    // pair.
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Toobit follows the same conversion path as Mexc, with the same three stored fields.
    /// </summary>
    private async Task<RenewableSubscription> StartToobitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.ToobitClient>()
            .SubscribeToTickerUpdatesAsync(
                currencyPair.PairName,
                data =>
                {
                    // Every Toobit update is converted and stored, because nothing here filters
                    // out empty updates.
                    var pair = data.As(new WatchedTicker { Symbol = currencyPair.PairName });
                    watchlistNotifier.Modified(currencyPair);
                    SetCipFields(currencyPair, pair.LastPrice, pair.Volume, pair.PriceChangePercent);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Upbit tickers carry nullable values, and LastPrice is handled differently from the other
    /// two.
    /// </summary>
    private async Task<RenewableSubscription> StartUpbitWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
            throw new InvalidOperationException("Internal subscription params were not initialized");

        using var ss = await ExchangeManager
            .GetClient<DataAccessLayer.Services.CryptoServices.Exchanges.UpbitClient>()
            .SubscribeToTickerUpdatesAsync(currencyPair.PairName,
                data =>
                {
                    // A null or empty list returns before the Value unwrap below can run.
                    if (data.Data == null || !data.Data.Any()) return;

                    // For example, LastPrice 5 with a null Volume and a null PriceChangePercent is
                    // stored as 5, 0 and 0.
                    var pair = data.Data.First();
                    watchlistNotifier.Modified(currencyPair);
                    // LastPrice is unwrapped with Value, so an update without a last price throws
                    // inside the handler. A missing volume or change becomes zero.
                    SetCipFields(currencyPair, pair.LastPrice!.Value, pair.Volume ?? 0,
                        pair.PriceChangePercent ?? 0);
                }, cancellationToken);

        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }

    /// <summary>
    /// Weex replaces the two-step list guard with a single pattern match.
    /// </summary>
    private async Task<RenewableSubscription> StartWeexWebSocketSubscriptionAsync(CurrencyPair currencyPair,
        CancellationToken cancellationToken)
    {
        if (!subscriptionParams.TryGetValue(currencyPair, out var pairSubscriptionParams))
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
                   
                    // Here d is the ticker bound by the pattern, so the fields below are read from
                    // a non-null object.
                    watchlistNotifier.Modified(currencyPair);
                    // For Weex the volume is Volume24H and the change is PriceChangePercent24H.
                    SetCipFields(currencyPair, d.LastPrice, d.Volume24H, d.PriceChangePercent24H);
                }, cancellationToken);

        // As in the other starters, the wrapper pairs the stream with a restart through
        // StartSubscription and an unsubscribe on close.
        return new RenewableSubscription(ss, async () => await StartSubscription(currencyPair),
            pairSubscriptionParams.ShouldRenew)
        {
            Close = async sub => await sub.UnsubscribeAsync()
        };
    }
}
