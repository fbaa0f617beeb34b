/*
 * Opens live ticker streams on exchange websocket clients and sends each incoming update to
 * ApplyMarketPrices or ApplyMarketPrice, along with a local selector that reads the update's
 * symbol. Every subscribe method that calls a client throws with the client's error message on
 * failure. On success it wraps the returned subscription in a RenewableSubscription whose second
 * argument is null. UnsubscribeAsync and UpdateMonitoredListAsync both hold the same semaphore
 * while they run. This keeps the reference counts in priceSubscriptions, the queuing into
 * pendingRemovals and the reshaping of marketSubscriptions from interleaving between these two
 * methods.
 */
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public partial class PriceUpdater : IDisposable
{
    // Binance V5 USD-M Futures
    public async Task<RenewableSubscription> BinanceV5UsdtFuturesPublicPriceUpdatingAsync(
        HashSet<CurrencyPair> currencyPairs,
        CancellationToken ct)
    {
        // The selector tells ApplyMarketPrices which symbol each ticker update belongs to.
        string sub(Binance.Net.Interfaces.IBinance24HPrice d) => d.Symbol;
        void action(DataEvent<Binance.Net.Interfaces.IBinance24HPrice> d) => ApplyMarketPrices(d, sub);

        var invoke = await binanceSocketClient.UsdFuturesApi.ExchangeData
            .SubscribeToTickerUpdatesAsync(currencyPairs.Select(x => x.Symbol), action, ct);

        // If the result carries no Error, the thrown exception gets a null message.
        if (!invoke.Success)
            throw new(invoke.Error?.Message);

        return new(invoke.Data, null);
    }

    /// <summary>
    /// This overload subscribes a single pair instead of the symbols of a set.
    /// </summary>
    public async Task<RenewableSubscription> BinanceV5UsdtFuturesPublicPriceUpdatingAsync(
        CurrencyPair currencyPair,
        CancellationToken ct)
    {
        string refine(Binance.Net.Interfaces.IBinance24HPrice d) => d.Symbol;
        void action(DataEvent<Binance.Net.Interfaces.IBinance24HPrice> d) => ApplyMarketPrices(d, refine);

        var invoke = await binanceSocketClient.UsdFuturesApi.ExchangeData
            .SubscribeToTickerUpdatesAsync(currencyPair.Symbol, action, ct);

        if (!invoke.Success)
            throw new(invoke.Error?.Message);

        return new(invoke.Data, null);
    }
    // Binance V5 USD-M Futures

    // Binance V5 Spot
    public async Task<RenewableSubscription> BinanceV5SpotPublicPriceUpdatingAsync(
        HashSet<CurrencyPair> currencyPairs,
        CancellationToken ct)
    {
        string refine(Binance.Net.Interfaces.IBinanceTick d) => d.Symbol;
        void action(DataEvent<Binance.Net.Interfaces.IBinanceTick> d) => ApplyMarketPrices(d, refine);

        var invoke = await binanceSocketClient.SpotApi.ExchangeData
            .SubscribeToTickerUpdatesAsync(currencyPairs.Select(x => x.Symbol), action, ct);

        if (!invoke.Success)
            throw new(invoke.Error?.Message);

        return new(invoke.Data, null);
    }

    public async Task<RenewableSubscription> BinanceV5SpotPublicPriceUpdatingAsync(
        CurrencyPair currencyPair,
        CancellationToken ct)
    {
        string refine(Binance.Net.Interfaces.IBinanceTick d) => d.Symbol;
        void action(DataEvent<Binance.Net.Interfaces.IBinanceTick> d) => ApplyMarketPrices(d, refine);

        var invoke = await binanceSocketClient.SpotApi.ExchangeData
            .SubscribeToTickerUpdatesAsync(currencyPair.Symbol, action, ct);

        if (!invoke.Success)
            throw new(invoke.Error?.Message);

        return new(invoke.Data, null);
    }
    // Binance V5 Spot

    // Bitget V2 Futures
    public async Task<RenewableSubscription> BitgetV2FuturesPublicPriceUpdatingAsync(
        CurrencyPair currencyPair,
        CancellationToken ct)
    {
        string sub(BitgetFuturesTickerUpdate d) => d.Symbol;
        // Bitget delivers a batch of tickers per event, so each element is applied on its own
        // through the single-update ApplyMarketPrice.
        void action(DataEvent<BitgetFuturesTickerUpdate[]> ds)
        {
            foreach (var data in ds.Data)
                ApplyMarketPrice(data, sub);
        }

        // Bitget needs a product type as well as the symbol, and ExchangeUtils derives it from the
        // pair.
        var invoke = await bitgetSocketClient.FuturesApiV2.SubscribeToTickerUpdatesAsync(
            ExchangeUtils.GetBitgetProductType(currencyPair),
            currencyPair.Symbol, action, ct);

        if (!invoke.Success)
            throw new(invoke.Error?.Message);

        return new(invoke.Data, null);
    }
    
    // Bitget V2 Futures

    // Coinbase Futures
    public async Task<RenewableSubscription> CoinbaseFuturesPublicPriceUpdatingAsync(
        CurrencyPair currencyPair,
        CancellationToken ct)
    {
        return new(null, null);
    }

    // Coinbase Futures

    public async Task UnsubscribeAsync(CurrencyPair cryptocurrency)
    {
        await semaphore.WaitAsync();

        try
        {
            // A pair with no entry in priceSubscriptions is silently ignored.
            if (priceSubscriptions.TryGetValue(cryptocurrency, out var t))
            {
                // Subscriptions are reference counted, so one release does not end the stream
                // while other users remain; for example, a count of 2 only drops to 1.
                t.SubscriptionCount--;

                // At zero the pair is queued in pendingRemovals rather than torn down here, so the
                // stream itself is not touched inside this method.
                if (t.SubscriptionCount <= 0)
                    pendingRemovals.Add(cryptocurrency);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// 실시간 가격을 업데이트할 코인 목록 갱신
    /// </summary>
    public async Task UpdateMonitoredListAsync(IList<CurrencyPair> updatingCryptocurrencyList)
    {
        await semaphore.WaitAsync();

        try
        {
            // Pairs are grouped per exchange, platform and market type, and each group becomes a
            // set so it can be intersected below.
            var marketGroups = updatingCryptocurrencyList.GroupBy(x => new ExchangeMarketKey(
                x.Exchange, x.PlatformType, x.MarketType))
                .ToDictionary(k => k.Key, v => v.ToHashSet());

            var tasks = new List<Task>();

            foreach (var (marketKey, currencyPairs) in marketGroups)
            {
                var terminations = marketSubscriptions[marketKey];

                // Each entry pairs the set of pairs a running subscription covers with the
                // lifecycle object that controls that subscription.
                foreach (var (cp, lifecycle) in terminations)
                {
                    // Keeps only the newly requested pairs in each existing subscription's set, so
                    // any pair dropped from cp is one that is no longer requested.
                    cp.IntersectWith(currencyPairs);

                    // An emptied set stops the subscription, and any other set triggers a
                    // reconnect on the thread pool. For example, with {BTC, ETH} running and {ETH,
                    // SOL} requested, the set shrinks to {ETH} and the subscription reconnects.
                    // SOL is not added, because IntersectWith only removes pairs.
                    tasks.Add(cp.Count == 0 ? lifecycle.StopAsync(): Task.Run(lifecycle.ReconnectAsync));
                }
            }

            // All stops and reconnects finish before the semaphore is released; if any of them
            // fails, WhenAll rethrows and the finally block still releases.
            await Task.WhenAll(tasks);
        }
        finally
        {
            semaphore.Release();
        }
    }
}
