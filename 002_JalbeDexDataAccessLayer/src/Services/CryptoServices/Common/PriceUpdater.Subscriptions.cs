using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// The subscription factories named in the constructor tables. Exchanges whose client has a ticker
/// stream are followed by ticker; the others by their daily kline, whose open and close give the
/// 24h change. A watchlist batch opens one stream for all its pairs where the client takes a list
/// of symbols.
/// </summary>
public partial class PriceUpdater
{
    // Aster socket client, for the Aster factories below.
    private readonly Aster.Net.Interfaces.Clients.IAsterSocketClient asterSocketClient;

    private Task Start(CancellationToken cancellationToken)
    {
        // Opens the batches for the symbols already on the watchlist, cut to each market's size.
        var tasks = new List<Task>();
        foreach (var group in watchlistSymbols.GroupBy(x => new ExchangeMarketKey(x.ExchangeType, x.MarketType)))
        {
            foreach (var chunk in group.Chunk(maxSymbolsPerEndpoint[group.Key]))
            {
                var set = new HashSet<CurrencyPair>(chunk);
                var lifecycle = watchlistSubscriptionFactories[group.Key]();
                watchlistBatches[group.Key].Add((set, lifecycle));
                tasks.Add(lifecycle.StartAsync(set));
            }
        }
        return Task.WhenAll(tasks).WaitAsync(cancellationToken);
    }

    private static async Task<RenewableSubscription> OpenAsync(Task<CallResult<UpdateSubscription>> subscribing)
    {
        var result = await subscribing;
        if (!result.Success)
            throw new InvalidOperationException(result.Error?.ToString());
        return new RenewableSubscription(result.Data);
    }

    private void Apply(CurrencyPair pair, decimal marketPrice, decimal volume24H, decimal priceChange24H)
    {
        SetCipFields(pair, marketPrice, volume24H, priceChange24H);
        MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
    }

    private void ApplyKline(CurrencyPair pair, decimal openPrice, decimal closePrice, decimal volume)
    {
        SetCipFields(pair, closePrice, volume, openPrice, closePrice);
        MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
    }

    private static SubscriptionLifecycle<CurrencyPair> SubscribePair<TData>(
        Func<string, Action<DataEvent<TData>>, CancellationToken, Task<CallResult<UpdateSubscription>>> subscribe,
        Action<CurrencyPair, TData> update)
        => new((pair, ct) => OpenAsync(subscribe(pair.Symbol, e => update(pair, e.Data), ct)), null!);

    private static SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBatch<TData>(
        Func<IEnumerable<string>, Action<DataEvent<TData>>, CancellationToken, Task<CallResult<UpdateSubscription>>> subscribe,
        Func<TData, string> symbolOf,
        Action<CurrencyPair, TData> update)
        => new((pairs, ct) =>
        {
            var bySymbol = pairs.ToDictionary(x => x.Symbol);
            return OpenAsync(subscribe(bySymbol.Keys, e =>
            {
                if (bySymbol.TryGetValue(symbolOf(e.Data), out var pair))
                    update(pair, e.Data);
            }, ct));
        }, null!);

    // Clients with single-symbol streams only: a batch can't be carried by one stream.
    private static SubscriptionLifecycle<HashSet<CurrencyPair>> NoBatchStream(string exchange)
        => new((_, _) => throw new NotSupportedException(exchange + " has no multi-symbol price stream"), null!);

    #region Binance

    private SubscriptionLifecycle<CurrencyPair> SubscribeBinanceSpot() => SubscribePair<Binance.Net.Interfaces.IBinanceTick>(
        (s, h, ct) => binanceSocketClient.SpotApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.LastPrice, t.Volume, t.PriceChangePercent));

    private SubscriptionLifecycle<CurrencyPair> SubscribeBinanceFutures() => SubscribePair<Binance.Net.Interfaces.IBinance24HPrice>(
        (s, h, ct) => binanceSocketClient.UsdFuturesApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.LastPrice, t.Volume, t.PriceChangePercent));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBinanceSpotWatchlist() => SubscribeBatch<Binance.Net.Interfaces.IBinanceTick>(
        (s, h, ct) => binanceSocketClient.SpotApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        (p, t) => Apply(p, t.LastPrice, t.Volume, t.PriceChangePercent));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBinanceFuturesWatchlist() => SubscribeBatch<Binance.Net.Interfaces.IBinance24HPrice>(
        (s, h, ct) => binanceSocketClient.UsdFuturesApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        (p, t) => Apply(p, t.LastPrice, t.Volume, t.PriceChangePercent));

    #endregion

    #region Bybit

    private SubscriptionLifecycle<CurrencyPair> SubscribeBybitSpot() => SubscribePair<Bybit.Net.Objects.Models.V5.BybitSpotTickerUpdate>(
        (s, h, ct) => bybitSocketClient.V5SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.LastPrice, t.Volume24h, t.PricePercentage24h));

    private SubscriptionLifecycle<CurrencyPair> SubscribeBybitFutures() => SubscribePair<Bybit.Net.Objects.Models.V5.BybitLinearTickerUpdate>(
        (s, h, ct) => bybitSocketClient.V5LinearApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        ApplyBybitLinear);

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBybitSpotWatchlist() => SubscribeBatch<Bybit.Net.Objects.Models.V5.BybitSpotTickerUpdate>(
        (s, h, ct) => bybitSocketClient.V5SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        (p, t) => Apply(p, t.LastPrice, t.Volume24h, t.PricePercentage24h));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBybitFuturesWatchlist() => SubscribeBatch<Bybit.Net.Objects.Models.V5.BybitLinearTickerUpdate>(
        (s, h, ct) => bybitSocketClient.V5LinearApi.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        ApplyBybitLinear);

    // Linear ticker updates are deltas: a field left out keeps the pair's stored value.
    private void ApplyBybitLinear(CurrencyPair pair, Bybit.Net.Objects.Models.V5.BybitLinearTickerUpdate t)
    {
        if (t.LastPrice is null)
            return;
        Apply(pair, t.LastPrice.Value, t.Volume24h ?? pair.Volume24H,
            t.PricePercentage24h ?? pair.Change24H / 100);
    }

    #endregion

    #region OKX

    private SubscriptionLifecycle<CurrencyPair> SubscribeOkxSpot() => SubscribePair<OKX.Net.Objects.Market.OKXTicker>(
        (s, h, ct) => okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), ApplyOkx);

    private SubscriptionLifecycle<CurrencyPair> SubscribeOkxFutures() => SubscribeOkxSpot();

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeOkxSpotWatchlist() => SubscribeBatch<OKX.Net.Objects.Market.OKXTicker>(
        (s, h, ct) => okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol, ApplyOkx);

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeOkxFuturesWatchlist() => SubscribeOkxSpotWatchlist();

    private void ApplyOkx(CurrencyPair pair, OKX.Net.Objects.Market.OKXTicker t)
    {
        if (t.LastPrice is null)
            return;
        ApplyKline(pair, t.OpenPrice ?? 0, t.LastPrice.Value, t.Volume);
    }

    #endregion

    #region Kucoin

    private SubscriptionLifecycle<CurrencyPair> SubscribeKucoinSpot() => SubscribePair<Kucoin.Net.Objects.Models.Spot.Socket.KucoinStreamCandle>(
        (s, h, ct) => kucoinSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Kucoin.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Candles.OpenPrice, k.Candles.ClosePrice, k.Candles.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeKucoinFutures() => SubscribePair<Kucoin.Net.Objects.Models.Futures.Socket.KucoinStreamFuturesKline>(
        (s, h, ct) => kucoinSocketClient.FuturesApi.SubscribeToKlineUpdatesAsync(s, Kucoin.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeKucoinSpotWatchlist() => NoBatchStream("Kucoin");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeKucoinFuturesWatchlist() => NoBatchStream("Kucoin");

    #endregion

    #region Gate

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateSpot() => SubscribePair<GateIo.Net.Objects.Models.GateIoTickerUpdate>(
        (s, h, ct) => gateIoSocketClient.SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage24h));

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateFutures() => SubscribePair<GateIo.Net.Objects.Models.GateIoPerpTickerUpdate[]>(
        (s, h, ct) => gateIoSocketClient.PerpetualFuturesApi.SubscribeToTickerUpdatesAsync("usdt", s, h, ct),
        (p, ts) =>
        {
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateSpotWatchlist() => SubscribeBatch<GateIo.Net.Objects.Models.GateIoTickerUpdate>(
        (s, h, ct) => gateIoSocketClient.SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        (p, t) => Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage24h));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateFuturesWatchlist() => NoBatchStream("Gate futures");

    #endregion

    #region Aster

    private SubscriptionLifecycle<CurrencyPair> SubscribeAsterSpot() => SubscribePair<Aster.Net.Objects.Models.AsterStreamKlineData>(
        (s, h, ct) => asterSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Aster.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Data.OpenPrice, k.Data.ClosePrice, k.Data.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeAsterFutures() => SubscribePair<Aster.Net.Objects.Models.AsterStreamKlineData>(
        (s, h, ct) => asterSocketClient.FuturesApi.SubscribeToKlineUpdatesAsync(s, Aster.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Data.OpenPrice, k.Data.ClosePrice, k.Data.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeAsterSpotWatchlist() => NoBatchStream("Aster");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeAsterFuturesWatchlist() => NoBatchStream("Aster");

    #endregion

    #region Bitget

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitgetSpot() => SubscribePair<Bitget.Net.Objects.Models.V2.BitgetTickerUpdate[]>(
        (s, h, ct) => bitgetSocketClient.SpotApiV2.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, ts) =>
        {
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitgetFutures() => SubscribePair<Bitget.Net.Objects.Models.V2.BitgetFuturesTickerUpdate[]>(
        (s, h, ct) => bitgetSocketClient.FuturesApiV2.SubscribeToTickerUpdatesAsync(Bitget.Net.Enums.BitgetProductTypeV2.UsdtFutures, s, h, ct),
        (p, ts) =>
        {
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBitgetSpotWatchlist() => SubscribeBatch<Bitget.Net.Objects.Models.V2.BitgetTickerUpdate[]>(
        (s, h, ct) => bitgetSocketClient.SpotApiV2.SubscribeToTickerUpdatesAsync(s, h, ct), ts => ts.FirstOrDefault()?.Symbol ?? string.Empty,
        (p, ts) =>
        {
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBitgetFuturesWatchlist() => NoBatchStream("Bitget futures");

    #endregion

    #region Mexc

    private SubscriptionLifecycle<CurrencyPair> SubscribeMexcSpot() => SubscribePair<Mexc.Net.Objects.Models.Spot.MexcStreamKline>(
        (s, h, ct) => mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Mexc.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeMexcFutures() => SubscribePair<Mexc.Net.Objects.Models.Futures.MexcFuturesTickerUpdate>(
        (s, h, ct) => mexcSocketClient.FuturesApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.MarkPrice, t.Volume24h, t.ChangePercentage));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeMexcSpotWatchlist() => SubscribeBatch<Mexc.Net.Objects.Models.Spot.MexcStreamKline>(
        (s, h, ct) => mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Mexc.Net.Enums.KlineInterval.OneDay, h, ct), k => k.Symbol,
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeMexcFuturesWatchlist() => NoBatchStream("Mexc futures");

    #endregion

    #region HTX

    private SubscriptionLifecycle<CurrencyPair> SubscribeHtxSpot() => SubscribePair<HTX.Net.Objects.Models.HTXKline>(
        (s, h, ct) => htxSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, HTX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice ?? 0, k.ClosePrice ?? 0, k.Volume ?? 0));

    private SubscriptionLifecycle<CurrencyPair> SubscribeHtxFutures() => SubscribePair<HTX.Net.Objects.Models.HTXKline>(
        (s, h, ct) => htxSocketClient.UsdtFuturesApi.SubscribeToKlineUpdatesAsync(s, HTX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice ?? 0, k.ClosePrice ?? 0, k.Volume ?? 0));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHtxSpotWatchlist() => NoBatchStream("HTX");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHtxFuturesWatchlist() => NoBatchStream("HTX");

    #endregion

    #region HyperLiquid

    private SubscriptionLifecycle<CurrencyPair> SubscribeHyperLiquidSpot() => SubscribePair<HyperLiquid.Net.Objects.Models.HyperLiquidKline>(
        (s, h, ct) => hyperLiquidSocketClient.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(s, HyperLiquid.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeHyperLiquidFutures() => SubscribePair<HyperLiquid.Net.Objects.Models.HyperLiquidKline>(
        (s, h, ct) => hyperLiquidSocketClient.FuturesApi.ExchangeData.SubscribeToKlineUpdatesAsync(s, HyperLiquid.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHyperLiquidSpotWatchlist() => NoBatchStream("HyperLiquid");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHyperLiquidFuturesWatchlist() => NoBatchStream("HyperLiquid");

    #endregion

    #region Upbit

    private SubscriptionLifecycle<CurrencyPair> SubscribeUpbitSpot() => SubscribePair<Upbit.Net.Objects.Models.UpbitKline>(
        (s, h, ct) => upbitSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Upbit.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeUpbitFutures() => SubscribeUpbitSpot();

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeUpbitSpotWatchlist() => NoBatchStream("Upbit");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeUpbitFuturesWatchlist() => NoBatchStream("Upbit");

    #endregion

    #region BingX

    private SubscriptionLifecycle<CurrencyPair> SubscribeBingXSpot() => SubscribePair<BingX.Net.Objects.Models.BingXKlineUpdate>(
        (s, h, ct) => bingXSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, BingX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Kline.OpenPrice, k.Kline.ClosePrice, k.Kline.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeBingXFutures() => SubscribePair<BingX.Net.Objects.Models.BingXFuturesKline[]>(
        (s, h, ct) => bingXSocketClient.PerpetualFuturesApi.SubscribeToKlineUpdatesAsync(s, BingX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, ks) =>
        {
            foreach (var k in ks)
                ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBingXSpotWatchlist() => NoBatchStream("BingX");

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBingXFuturesWatchlist() => NoBatchStream("BingX");

    #endregion
}
