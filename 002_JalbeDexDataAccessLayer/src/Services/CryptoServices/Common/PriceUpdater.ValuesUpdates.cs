/*
 * Opens live exchange streams for single pairs, sets of pairs or a whole market, and writes the
 * incoming tickers, snapshots or daily klines into the shared tickersValuesSource._data map keyed
 * by CurrencyPair. Each method awaits its library subscribe call, turns a failed result into an
 * exception, and hands the live subscription back wrapped in a RenewableSubscription. The map may
 * still be null when a first update arrives, so every callback creates it on demand before
 * writing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common
{
    public partial class PriceUpdater : IDisposable
    {
        /// <summary>
        /// Gate.io spot ticker stream for one pair. The caller's pair is the map key, not a key
        /// built from the update, so each tick overwrites that pair's entry and the map only ever
        /// holds the latest ticker.
        /// </summary>
        public async Task<RenewableSubscription> GetGateIoSpotValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await gateIo.SpotApi.SubscribeToTickerUpdatesAsync(symbol.Symbol, (update) =>
            {
                tickersValuesSource._data ??= new();
                // For a new key the tick is added and then assigned again with the same data.
                // Later ticks skip the add and only hit the indexer, so either way the key ends up
                // holding this update.
                if (!tickersValuesSource._data.ContainsKey(symbol))
                    tickersValuesSource._data.TryAdd(symbol, update.Data);
                tickersValuesSource._data[symbol] = update.Data;
            }, cancellationToken);

            // A failed subscribe throws with the library's error message, so callers get no
            // RenewableSubscription and must catch the exception.
            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            // Only the underlying subscription is wrapped, so renewing or closing it goes through
            // RenewableSubscription rather than through this class.
            return new RenewableSubscription(subResult.Data);
        }

        /// <summary>
        /// KuCoin spot snapshot stream for one pair, stored the same way as the Gate.io ticker.
        /// </summary>
        public async Task<RenewableSubscription> GetKucoinSpotValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await kucoin.SpotApi.SubscribeToSnapshotUpdatesAsync(symbol.Symbol, (update) =>
            {
                {
                    tickersValuesSource._data ??= new();
                    if (!tickersValuesSource._data.ContainsKey(symbol))
                        tickersValuesSource._data.TryAdd(symbol, update.Data);
                    tickersValuesSource._data[symbol] = update.Data;
                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }

        /// <summary>
        /// Subscribes all pairs of the set in one call, passing only each pair's Symbol string.
        /// </summary>
        public async Task<RenewableSubscription> GetKucoinSpotValuesUpdatesAsync(HashSet<CurrencyPair> symbols, CancellationToken cancellationToken = default)
        {
            var subResult = await kucoin.SpotApi.SubscribeToSnapshotUpdatesAsync(symbols.Select(x => x.Symbol), (update) =>
            {
                {
                    {
                        // The callback only makes sure the map exists.
                        tickersValuesSource._data ??= new();
                    }
                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }

        /// <summary>
        /// KuCoin futures 24-hour snapshot stream for a set of pairs, subscribed in a single call
        /// by Symbol string.
        /// </summary>
        public async Task<RenewableSubscription> GetKucoinFuturesValuesUpdatesAsync(HashSet<CurrencyPair> symbols, CancellationToken cancellationToken = default)
        {
            var subResult = await kucoin.FuturesApi.SubscribeTo24HourSnapshotUpdatesAsync(symbols.Select(x => x.Symbol), (update) =>
            {
                {
                    {
                        tickersValuesSource._data ??= new();
                    }
                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }


        /// <summary>
        /// Single-pair KuCoin futures stream over the 24-hour ticker channel, stored under the
        /// caller's pair.
        /// </summary>
        public async Task<RenewableSubscription> GetKucoinFuturesValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await kucoin.FuturesApi.SubscribeTo24HTickerUpdatesAsync(symbol.Symbol, (update) =>
            {
                {
                    tickersValuesSource._data ??= new();
                    if (!tickersValuesSource._data.ContainsKey(symbol))
                        tickersValuesSource._data.TryAdd(symbol, update.Data);
                    tickersValuesSource._data[symbol] = update.Data;
                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }

        /// <summary>
        /// Takes no pair, because Mexc sends tickers for the whole futures market on this stream.
        /// </summary>
        public async Task<RenewableSubscription> GetMexcFuturesValuesUpdatesAsync(CancellationToken cancellationToken = default)
        {
            var subResult = await mexc.FuturesApi.SubscribeToTickersUpdatesAsync((update) =>
            {
                // One update can carry many tickers, and each one is written separately.
                foreach (var ticker in update.Data)
                {
                    tickersValuesSource._data ??= new();
                    // One stream carries every futures ticker. Each tick is stored under its
                    // Mexc futures pair, so the latest tick always wins.
                    // New keys are created here with the Mexc futures origin, so callers never
                    // have to register these pairs first.
                    tickersValuesSource._data[new CurrencyPair(ticker.Symbol, OriginExchange.Mexc, PairType.Futures)] = ticker;

                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }

        /// <summary>
        /// Single-pair Mexc futures ticker stream, keyed by the caller's pair rather than by a key
        /// built from the tick.
        /// </summary>
        public async Task<RenewableSubscription> GetMexcFuturesValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await mexc.FuturesApi.SubscribeToTickerUpdatesAsync(symbol.Symbol, (update) =>
            {
                {
                    tickersValuesSource._data ??= new();
                    if (!tickersValuesSource._data.ContainsKey(symbol))
                        tickersValuesSource._data.TryAdd(symbol, update.Data);
                    tickersValuesSource._data[symbol] = update.Data;
                }
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }


        /// <summary>
        /// HyperLiquid futures is fed from the one-day kline stream, so the value stored for this
        /// pair is the current daily kline, not a ticker.
        /// </summary>
        public async Task<RenewableSubscription> GetHyperLiquidFuturesValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await hyperLiquid.FuturesApi.ExchangeData.SubscribeToKlineUpdatesAsync(symbol.Symbol, HyperLiquid.Net.Enums.KlineInterval.OneDay, update =>
            {
                tickersValuesSource._data ??= new();

                if (!tickersValuesSource._data.ContainsKey(symbol))
                    tickersValuesSource._data.TryAdd(symbol, update.Data);
                tickersValuesSource._data[symbol] = update.Data;
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }
        /// <summary>
        /// HyperLiquid spot also uses the one-day kline stream, but it never stores under the
        /// caller's pair.
        /// </summary>
        public async Task<RenewableSubscription> GetHyperLiquidSpotValuesUpdatesAsync(CurrencyPair symbol, CancellationToken cancellationToken = default)
        {
            var subResult = await hyperLiquid.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(symbol.Symbol, HyperLiquid.Net.Enums.KlineInterval.OneDay, update =>
            {
                tickersValuesSource._data ??= new();

                // Searches only HyperLiquid keys for one whose OriginalSymbol equals the caller's
                // DefaultName. The first such key is used, so with two matches the later one is
                // never updated.
                var spotSymbol = tickersValuesSource._data?.Where(x => x.Key.ExchangeWorker == OriginExchange.HyperLiquid).FirstOrDefault(x => x.Key.OriginalSymbol == symbol.DefaultName);
                // Only a matching entry that already holds a non-null value gets overwritten. If
                // no pair was registered beforehand, the kline is dropped and no entry is created.
                if (spotSymbol?.Value != null)
                    tickersValuesSource._data[spotSymbol.Value.Key] = update.Data;
            }, cancellationToken);

            if (!subResult.Success)
                throw new(subResult.Error?.Message);

            return new RenewableSubscription(subResult.Data);
        }
    }
}
