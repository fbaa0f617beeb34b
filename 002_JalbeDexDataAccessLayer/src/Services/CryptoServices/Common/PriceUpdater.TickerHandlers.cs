/*
 * Keeps a per-pair count of active subscriptions and turns ticker messages from several exchange
 * libraries into market price updates. RegisterPairs and RegisterPairsSecondary raise counts in
 * the shared subscriptionParams and drop the pairs from pendingRemovals. UnregisterPairs and
 * UnregisterPairsSecondary lower those counts and return the pairs whose count fell to zero or
 * below. Each OnTickerUpdate overload handles one exchange and market message type. It checks the
 * fields it needs, resolves the CurrencyPair through exchangeInfoService by symbol, exchange and
 * market type, writes the values with SetCipFields, and then raises MarketPriceUpdated.
 */
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common
{
    public partial class PriceUpdater : IDisposable
    {
        #region SubscriptionLifecycle

        /// <summary>
        /// Each factory builds a SubscriptionLifecycle over a HashSet of CurrencyPair with only its
        /// first argument set and the other two null; factories G through P all pass 겥, so the
        /// lifecycles they return differ only as separate instances.
        /// </summary>
        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleA() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(걅, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleB() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(걯, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleC() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겝, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleD() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겔, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleE() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(걞, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleF() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleG() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleH() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleI() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleJ() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleK() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleL() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleM() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleN() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleO() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        private SubscriptionLifecycle<HashSet<CurrencyPair>> CreatePriceLifecycleP() => new SubscriptionLifecycle<HashSet<CurrencyPair>>(겥, null, null);

        #endregion

        #region Building

        /// <summary>
        /// Reference-counts every pair in the group and returns the distinct pairs, so one pair can
        /// be requested by several callers and still be tracked once.
        /// </summary>
        private HashSet<CurrencyPair> RegisterPairs(IGrouping<ExchangeMarketKey, CurrencyPair> request)
        {
            // The grouping is materialized once because it is walked again to build the returned
            // set.
            var pairs = request.ToList();

            foreach (var item in pairs)
            {
                // A pair seen for the first time starts at count 1; an existing entry is
                // incremented in place, so a pair at 2 becomes 3 after another registration.
                subscriptionParams.AddOrUpdate(item,
                    key => new MarketPriceSubscriptionParams { SubscriptionCount = 1 },
                    (key, existing) =>
                    {
                        existing.SubscriptionCount++;
                        return existing;
                    });

                // The pair is removed from pendingRemovals once it is registered again, whatever pendingRemovals holds.
                pendingRemovals.Remove(item);
            }

            // A pair listed twice in the request is counted twice above but appears once here.
            return pairs.ToHashSet();
        }

        /// <summary>
        /// Lowers the count of every pair in the group and collects the ones that now have no
        /// subscribers; pairs with no entry in subscriptionParams are skipped without error.
        /// </summary>
        private HashSet<CurrencyPair> UnregisterPairs(IGrouping<ExchangeMarketKey, CurrencyPair> request)
        {
            HashSet<CurrencyPair> released = new HashSet<CurrencyPair>();

            foreach (var item in request)
            {
                // TryGetValue returns the stored object, so the decrement below changes the entry
                // held in the dictionary.
                if (subscriptionParams.TryGetValue(item, out var subscription))
                {
                    subscription.SubscriptionCount--;
                    // The entry stays in subscriptionParams after its count reaches zero; only the returned set
                    // tells the caller which pairs have no subscribers left. Using <= rather than
                    // == still releases a pair if its count is already at or below zero.
                    if (subscription.SubscriptionCount <= 0)
                    {
                        released.Add(item);
                    }
                }
            }

            // Example: a pair at count 1 drops to 0 and is returned here, while a pair at 2 drops
            // to 1 and is left out.
            return released;
        }

        /// <summary>
        /// This has the same counting rules as RegisterPairs and writes to the same subscriptionParams and pendingRemovals, so
        /// a pair registered through both methods is counted twice.
        /// </summary>
        private HashSet<CurrencyPair> RegisterPairsSecondary(IGrouping<ExchangeMarketKey, CurrencyPair> request)
        {
            var pairs = request.ToList();

            foreach (var item in pairs)
            {
                subscriptionParams.AddOrUpdate(item,
                    key => new MarketPriceSubscriptionParams { SubscriptionCount = 1 },
                    (key, existing) =>
                    {
                        existing.SubscriptionCount++;
                        return existing;
                    });

                pendingRemovals.Remove(item);
            }

            return pairs.ToHashSet();
        }

        /// <summary>
        /// This mirrors UnregisterPairs against the same subscriptionParams.
        /// </summary>
        private HashSet<CurrencyPair> UnregisterPairsSecondary(IGrouping<ExchangeMarketKey, CurrencyPair> request)
        {
            HashSet<CurrencyPair> released = new HashSet<CurrencyPair>();

            foreach (var item in request)
            {
                if (subscriptionParams.TryGetValue(item, out var subscription))
                {
                    subscription.SubscriptionCount--;
                    if (subscription.SubscriptionCount <= 0)
                    {
                        released.Add(item);
                    }
                }
            }

            return released;
        }

        #endregion

        #region Binance

        /// <summary>
        /// Binance IBinanceTick messages are resolved as Spot pairs.
        /// </summary>
        private void OnTickerUpdate(DataEvent<Binance.Net.Interfaces.IBinanceTick> message)
        {
            var ticker = message.Data;
            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Binance, MarketType.Spot);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
            // The announcement carries the market price after SetCipFields has run, so subscribers see the
            // updated value; a null MarketPriceUpdated skips it.
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        /// <summary>
        /// Binance IBinance24HPrice messages are resolved as Futures pairs, unlike the IBinanceTick
        /// overload above.
        /// </summary>
        private void OnTickerUpdate(DataEvent<Binance.Net.Interfaces.IBinance24HPrice> message)
        {
            var ticker = message.Data;
            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Binance, MarketType.Futures);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercent);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion

        #region ByBit

        private void OnTickerUpdate(DataEvent<Bybit.Net.Objects.Models.V5.BybitSpotTickerUpdate> message)
        {
            var ticker = message.Data;

            // A last price of zero is dropped before the lookup, so such a message never
            // overwrites the stored price.
            if (message.Data.LastPrice == 0)
            {
                return;
            }

            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bybit, MarketType.Spot);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice, ticker.Volume24h, ticker.PricePercentage24h);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        private void OnTickerUpdate(DataEvent<Bybit.Net.Objects.Models.V5.BybitLinearTickerUpdate> message)
        {
            var ticker = message.Data;

            // All three nullable values must be present, because their Value properties are read
            // unconditionally below.
            if (ticker is null || ticker.MarkPrice is null || ticker.Volume24h is null || ticker.PricePercentage24h is null)
            {
                return;
            }

            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bybit, MarketType.Futures);

            if (pair is null)
            {
                return;
            }

            // The Bybit linear handler passes the mark price as the price rather than a last-trade
            // price.
            SetCipFields(pair, ticker.MarkPrice.Value, ticker.Volume24h.Value, ticker.PricePercentage24h.Value);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion

        #region OKX

        private void OnTickerUpdate(DataEvent<OKX.Net.Objects.Market.OKXTicker> message)
        {
            var ticker = message.Data;

            // Volume is not checked here because it is passed without reading a Value property.
            if (ticker is null || ticker.LastPrice is null || ticker.OpenPrice is null)
            {
                return;
            }

            // A symbol containing "SWAP" is looked up as Futures, and any other symbol as Spot,
            // with the symbol unchanged in both cases.
            var market = ticker.Symbol.Contains("SWAP")
                ? (symbol: ticker.Symbol, type: MarketType.Futures)
                : (symbol: ticker.Symbol, type: MarketType.Spot);

            var pair = exchangeInfoService.GetCurrencyPair(market.symbol, CommonExchangeType.OKX, market.type);

            if (pair is null)
            {
                return;
            }

            // This calls the five-argument SetCipFields with the open price and the last price in
            // place of a change percentage.
            SetCipFields(pair, ticker.LastPrice.Value, ticker.Volume, ticker.OpenPrice.Value, ticker.LastPrice.Value);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion

        #region KuCoin

        private void OnTickerUpdate(DataEvent<Kucoin.Net.Objects.Models.Spot.Socket.KucoinStreamSnapshot> message)
        {
            var ticker = message.Data;

            // Only LastPrice is null-checked, while MarketChange24h is read directly for the
            // volume and the change rate.
            if (ticker is null || ticker.LastPrice is null)
            {
                return;
            }

            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Kucoin, MarketType.Spot);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice.Value, ticker.MarketChange24h.VolumeValue, ticker.MarketChange24h.ChangeRate);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        private void OnTickerUpdate(DataEvent<Kucoin.Net.Objects.Models.Futures.Socket.KucoinStreamTransactionStatisticsUpdate> message)
        {
            var ticker = message.Data;

            // The symbol comes from the event envelope rather than from the data object, so it is
            // the value checked here.
            if (message.Symbol is null)
            {
                return;
            }

            var pair = exchangeInfoService.GetCurrencyPair(message.Symbol, CommonExchangeType.Kucoin, MarketType.Futures);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice, ticker.Volume, ticker.PriceChangePercentage);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion

        #region Gate.io

        /// <summary>
        /// Gate.io messages carry no guard before the lookup, so only an unknown symbol stops the
        /// update.
        /// </summary>
        private void OnTickerUpdate(DataEvent<GateIo.Net.Objects.Models.GateIoTickerUpdate> message)
        {
            var ticker = message.Data;
            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Gate, MarketType.Spot);

            if (pair is null)
            {
                return;
            }

            // Base volume is passed as the volume.
            SetCipFields(pair, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage24h);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion

        #region Bitget

        private void OnTickerUpdate(DataEvent<Bitget.Net.Objects.Models.V2.BitgetTickerUpdate[]> message)
        {
            // Only the first ticker in the array is applied; an empty array yields null and the
            // message is ignored.
            var ticker = message.Data.FirstOrDefault();

            if (ticker is null)
            {
                return;
            }

            // Bitget tickers are always looked up as Spot pairs.
            var pair = exchangeInfoService.GetCurrencyPair(ticker.Symbol, CommonExchangeType.Bitget, MarketType.Spot);

            if (pair is null)
            {
                return;
            }

            SetCipFields(pair, ticker.LastPrice, ticker.BaseVolume, ticker.ChangePercentage);
            MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
        }

        #endregion
    }
}
