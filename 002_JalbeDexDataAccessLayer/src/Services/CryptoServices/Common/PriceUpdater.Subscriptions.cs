using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using PairStream = System.Func<JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair, System.Threading.CancellationToken,
    System.Threading.Tasks.Task<JalbeDex.ApplicationCore.Primitives.Models.Trading.RenewableSubscription>>;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// The subscription factories named in the constructor tables. Exchanges whose client has a ticker
/// stream are followed by ticker; the others by their daily kline, whose open and close give the
/// 24h change. A watchlist batch opens one stream for all its pairs where the client takes a list
/// of symbols, and holds one pair on that pair's own stream where the client takes one symbol.
/// </summary>
public partial class PriceUpdater
{
    // Aster socket client, for the Aster factories below.
    private readonly Aster.Net.Interfaces.Clients.IAsterSocketClient asterSocketClient;

    // Markets whose client takes one symbol a stream: each of their watchlist batches holds one pair.
    private static readonly FrozenSet<ExchangeMarketKey> singleSymbolStreams =
        new[] { CommonExchangeType.Kucoin, CommonExchangeType.Aster, CommonExchangeType.HTX, CommonExchangeType.HyperLiquid, CommonExchangeType.Upbit, CommonExchangeType.BingX }
            .SelectMany(x => new ExchangeMarketKey[] { new(x, MarketType.Spot), new(x, MarketType.Futures) })
            .Concat([new(CommonExchangeType.Gate, MarketType.Futures), new(CommonExchangeType.Bitget, MarketType.Futures), new(CommonExchangeType.Mexc, MarketType.Futures)])
            .ToFrozenSet();

    /// <summary>
    /// WaitAsync only stops the waiting on cancellation. The batches that were started keep
    /// opening.
    /// </summary>
    private Task Start(CancellationToken cancellationToken) => OpenBatches(watchlistSymbols).WaitAsync(cancellationToken);

    /// <summary>
    /// Opens batches for the pairs, cut to each market's size.
    /// </summary>
    private Task OpenBatches(IEnumerable<CurrencyPair> pairs)
    {
        var tasks = new List<Task>();
        foreach (var group in pairs.GroupBy(x => new ExchangeMarketKey(x.ExchangeType, x.MarketType)))
        {
            // Single-symbol markets get chunks of one; the rest use the market's limit. For
            // example, 45 pairs with a limit of 20 give chunks of 20, 20 and 5, which is three
            // streams.
            foreach (var chunk in group.Chunk(singleSymbolStreams.Contains(group.Key) ? 1 : maxSymbolsPerEndpoint[group.Key]))
            {
                var set = new HashSet<CurrencyPair>(chunk);
                // Each chunk gets a fresh lifecycle from the factory, so no stream is shared
                // between batches.
                var lifecycle = watchlistSubscriptionFactories[group.Key]();
                // The batch is recorded before its start completes, so it is listed even while
                // StartAsync is still running or if it faults.
                watchlistBatches[group.Key].Add((set, lifecycle));
                tasks.Add(lifecycle.StartAsync(set));
            }
        }
        // Starts run in parallel. The returned task faults if any start fails, but the other
        // batches still open.
        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// The watchlists' shown pairs are the batch symbols: a batch that loses pairs reopens its
    /// stream with the pairs left, or closes when none are left; new pairs open new batches.
    /// Runs under subscriptionLock.
    /// </summary>
    private Task UpdateWatchlistBatchesAsync()
    {
        // This is the union of every watchlist's pairs, so a pair shown in two watchlists counts
        // once.
        var symbols = watchlistUpdatedPairs.Values.SelectMany(x => x).ToHashSet();
        // This must be computed before watchlistSymbols is changed below; otherwise every pair
        // would look already present.
        var added = symbols.Except(watchlistSymbols).ToList();
        var tasks = new List<Task>();
        foreach (var batches in watchlistBatches.Values)
        {
            foreach (var (set, lifecycle) in batches)
            {
                // RemoveWhere returns how many pairs were removed, so only batches that lost pairs
                // are touched. The others keep their open stream.
                if (set.RemoveWhere(x => !symbols.Contains(x)) > 0)
                    tasks.Add(set.Count == 0 ? lifecycle.StopAsync() : lifecycle.StartAsync(set));
            }
            // Item1 is the batch's set. Emptied batches are dropped from the list after their
            // StopAsync has been queued.
            batches.RemoveAll(x => x.Item1.Count == 0);
        }

        // After these two steps watchlistSymbols equals symbols. For example, a current {A, B} and
        // new {B, C} give added {C}, then {B}, then {B, C}.
        watchlistSymbols.IntersectWith(symbols);
        watchlistSymbols.UnionWith(added);
        // New pairs always open new batches and never fill space freed in existing ones. A batch
        // left with 5 of 20 slots gets no more pairs.
        tasks.Add(OpenBatches(added));
        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// A failed subscribe becomes an InvalidOperationException carrying the client's error text, so
    /// the start task faults instead of holding a subscription that never opened.
    /// </summary>
    private static async Task<RenewableSubscription> OpenAsync(Task<CallResult<UpdateSubscription>> subscribing)
    {
        var result = await subscribing;
        if (!result.Success)
            throw new InvalidOperationException(result.Error?.ToString());
        return new RenewableSubscription(result.Data);
    }

    /// <summary>
    /// Takes a ready change figure. The event reports pair.MarketPrice after SetCipFields has set
    /// it.
    /// </summary>
    private void Apply(CurrencyPair pair, decimal marketPrice, decimal volume24H, decimal priceChange24H)
    {
        SetCipFields(pair, marketPrice, volume24H, priceChange24H);
        MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
    }

    /// <summary>
    /// Takes open and close instead. Close is the market price, and open and close go to the
    /// five-argument SetCipFields to derive the change.
    /// </summary>
    private void ApplyKline(CurrencyPair pair, decimal openPrice, decimal closePrice, decimal volume)
    {
        SetCipFields(pair, closePrice, volume, openPrice, closePrice);
        MarketPriceUpdated?.Invoke(pair, pair.MarketPrice);
    }

    /// <summary>
    /// The handler captures the pair, so every event on this stream updates that pair whatever
    /// symbol the data carries. This is why it is used only for one-symbol streams.
    /// </summary>
    private static PairStream OpenPair<TData>(
        Func<string, Action<DataEvent<TData>>, CancellationToken, Task<CallResult<UpdateSubscription>>> subscribe,
        Action<CurrencyPair, TData> update)
        => (pair, ct) => OpenAsync(subscribe(pair.Symbol, e => update(pair, e.Data), ct));

    private static SubscriptionLifecycle<CurrencyPair> SubscribePair<TData>(
        Func<string, Action<DataEvent<TData>>, CancellationToken, Task<CallResult<UpdateSubscription>>> subscribe,
        Action<CurrencyPair, TData> update)
        => new(OpenPair(subscribe, update), null!);

    private static SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBatch<TData>(
        Func<IEnumerable<string>, Action<DataEvent<TData>>, CancellationToken, Task<CallResult<UpdateSubscription>>> subscribe,
        Func<TData, string> symbolOf,
        Action<CurrencyPair, TData> update)
        => new((pairs, ct) =>
        {
            // ToDictionary throws if two pairs in one batch share a Symbol, so a batch must hold
            // distinct symbols.
            var bySymbol = pairs.ToDictionary(x => x.Symbol);
            return OpenAsync(subscribe(bySymbol.Keys, e =>
            {
                // Events for symbols not in this batch are ignored.
                if (bySymbol.TryGetValue(symbolOf(e.Data), out var pair))
                    update(pair, e.Data);
            }, ct));
        }, null!);

    // Clients with single-symbol streams only: the batch holds one pair (singleSymbolStreams), on its own stream.
    private static SubscriptionLifecycle<HashSet<CurrencyPair>> OnePairBatch(PairStream open)
        => new((pairs, ct) => open(pairs.Single(), ct), null!);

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
        // An update without a last price is dropped whole, even if it carries volume or change.
        if (t.LastPrice is null)
            return;
        // The stored Change24H is divided by 100 to match the fraction the update sends. For
        // example, a stored 2.5 becomes 0.025.
        Apply(pair, t.LastPrice.Value, t.Volume24h ?? pair.Volume24H,
            t.PricePercentage24h ?? pair.Change24H / 100);
    }

    #endregion

    #region OKX

    private SubscriptionLifecycle<CurrencyPair> SubscribeOkxSpot() => SubscribePair<OKX.Net.Objects.Market.OKXTicker>(
        (s, h, ct) => okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), ApplyOkx);

    /// <summary>
    /// Futures reuse the spot factory, because the unified ticker stream takes the instrument id
    /// whatever its type.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeOkxFutures() => SubscribeOkxSpot();

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeOkxSpotWatchlist() => SubscribeBatch<OKX.Net.Objects.Market.OKXTicker>(
        (s, h, ct) => okxSocketClient.UnifiedApi.ExchangeData.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol, ApplyOkx);

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeOkxFuturesWatchlist() => SubscribeOkxSpotWatchlist();

    private void ApplyOkx(CurrencyPair pair, OKX.Net.Objects.Market.OKXTicker t)
    {
        if (t.LastPrice is null)
            return;
        // A missing open price is passed as 0 rather than skipping the update.
        ApplyKline(pair, t.OpenPrice ?? 0, t.LastPrice.Value, t.Volume);
    }

    #endregion

    #region Kucoin

    private SubscriptionLifecycle<CurrencyPair> SubscribeKucoinSpot() => new(KucoinSpotStream(), null!);

    private PairStream KucoinSpotStream() => OpenPair<Kucoin.Net.Objects.Models.Spot.Socket.KucoinStreamCandle>(
        (s, h, ct) => kucoinSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Kucoin.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Candles.OpenPrice, k.Candles.ClosePrice, k.Candles.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeKucoinFutures() => new(KucoinFuturesStream(), null!);

    private PairStream KucoinFuturesStream() => OpenPair<Kucoin.Net.Objects.Models.Futures.Socket.KucoinStreamFuturesKline>(
        (s, h, ct) => kucoinSocketClient.FuturesApi.SubscribeToKlineUpdatesAsync(s, Kucoin.Net.Enums.FuturesKlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeKucoinSpotWatchlist() => OnePairBatch(KucoinSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeKucoinFuturesWatchlist() => OnePairBatch(KucoinFuturesStream());

    #endregion

    #region Gate

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateSpot() => SubscribePair<GateIo.Net.Objects.Models.GateIoTickerUpdate>(
        (s, h, ct) => gateIoSocketClient.SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage24h));

    private SubscriptionLifecycle<CurrencyPair> SubscribeGateFutures() => new(GateFuturesStream(), null!);

    /// <summary>
    /// Only the usdt settlement stream is joined, so contracts settled in anything else get no
    /// stream updates here.
    /// </summary>
    private PairStream GateFuturesStream() => OpenPair<GateIo.Net.Objects.Models.GateIoPerpTickerUpdate[]>(
        (s, h, ct) => gateIoSocketClient.PerpetualFuturesApi.SubscribeToTickerUpdatesAsync("usdt", s, h, ct),
        (p, ts) =>
        {
            // Every ticker in one message is applied to the same pair, so the last one wins.
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateSpotWatchlist() => SubscribeBatch<GateIo.Net.Objects.Models.GateIoTickerUpdate>(
        (s, h, ct) => gateIoSocketClient.SpotApi.SubscribeToTickerUpdatesAsync(s, h, ct), t => t.Symbol,
        (p, t) => Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage24h));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeGateFuturesWatchlist() => OnePairBatch(GateFuturesStream());

    #endregion

    #region Aster

    private SubscriptionLifecycle<CurrencyPair> SubscribeAsterSpot() => new(AsterSpotStream(), null!);

    private PairStream AsterSpotStream() => OpenPair<Aster.Net.Objects.Models.AsterStreamKlineData>(
        (s, h, ct) => asterSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Aster.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Data.OpenPrice, k.Data.ClosePrice, k.Data.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeAsterFutures() => new(AsterFuturesStream(), null!);

    private PairStream AsterFuturesStream() => OpenPair<Aster.Net.Objects.Models.AsterStreamKlineData>(
        (s, h, ct) => asterSocketClient.FuturesApi.SubscribeToKlineUpdatesAsync(s, Aster.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Data.OpenPrice, k.Data.ClosePrice, k.Data.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeAsterSpotWatchlist() => OnePairBatch(AsterSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeAsterFuturesWatchlist() => OnePairBatch(AsterFuturesStream());

    #endregion

    #region Bitget

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitgetSpot() => SubscribePair<Bitget.Net.Objects.Models.V2.BitgetTickerUpdate[]>(
        (s, h, ct) => bitgetSocketClient.SpotApiV2.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, ts) =>
        {
            foreach (var t in ts)
                Apply(p, t.LastPrice, t.BaseVolume, t.ChangePercentage);
        });

    private SubscriptionLifecycle<CurrencyPair> SubscribeBitgetFutures() => new(BitgetFuturesStream(), null!);

    private PairStream BitgetFuturesStream() => OpenPair<Bitget.Net.Objects.Models.V2.BitgetFuturesTickerUpdate[]>(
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

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBitgetFuturesWatchlist() => OnePairBatch(BitgetFuturesStream());

    #endregion

    #region Mexc

    private SubscriptionLifecycle<CurrencyPair> SubscribeMexcSpot() => SubscribePair<Mexc.Net.Objects.Models.Spot.MexcStreamKline>(
        (s, h, ct) => mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Mexc.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeMexcFutures() => new(MexcFuturesStream(), null!);

    /// <summary>
    /// Mexc futures stream the mark price, while Mexc spot follows the daily kline close.
    /// </summary>
    private PairStream MexcFuturesStream() => OpenPair<Mexc.Net.Objects.Models.Futures.MexcFuturesTickerUpdate>(
        (s, h, ct) => mexcSocketClient.FuturesApi.SubscribeToTickerUpdatesAsync(s, h, ct),
        (p, t) => Apply(p, t.MarkPrice, t.Volume24h, t.ChangePercentage));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeMexcSpotWatchlist() => SubscribeBatch<Mexc.Net.Objects.Models.Spot.MexcStreamKline>(
        (s, h, ct) => mexcSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Mexc.Net.Enums.KlineInterval.OneDay, h, ct), k => k.Symbol,
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeMexcFuturesWatchlist() => OnePairBatch(MexcFuturesStream());

    #endregion

    #region HTX

    private SubscriptionLifecycle<CurrencyPair> SubscribeHtxSpot() => new(HtxSpotStream(), null!);

    // HTX's change goes as a fraction, as its ticker sends it and CalculateCip takes it.
    private PairStream HtxSpotStream() => OpenPair<HTX.Net.Objects.Models.HTXKline>(
        (s, h, ct) => htxSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, HTX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => Apply(p, k.ClosePrice ?? 0, k.Volume ?? 0, CalculateCip(k.OpenPrice ?? 0, k.ClosePrice ?? 0) / 100));

    private SubscriptionLifecycle<CurrencyPair> SubscribeHtxFutures() => new(HtxFuturesStream(), null!);

    /// <summary>
    /// The same fraction conversion as spot applies. A missing open, close or volume is passed as
    /// 0.
    /// </summary>
    private PairStream HtxFuturesStream() => OpenPair<HTX.Net.Objects.Models.HTXKline>(
        (s, h, ct) => htxSocketClient.UsdtFuturesApi.SubscribeToKlineUpdatesAsync(s, HTX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => Apply(p, k.ClosePrice ?? 0, k.Volume ?? 0, CalculateCip(k.OpenPrice ?? 0, k.ClosePrice ?? 0) / 100));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHtxSpotWatchlist() => OnePairBatch(HtxSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHtxFuturesWatchlist() => OnePairBatch(HtxFuturesStream());

    #endregion

    #region HyperLiquid

    private SubscriptionLifecycle<CurrencyPair> SubscribeHyperLiquidSpot() => new(HyperLiquidSpotStream(), null!);

    private PairStream HyperLiquidSpotStream() => OpenPair<HyperLiquid.Net.Objects.Models.HyperLiquidKline>(
        (s, h, ct) => hyperLiquidSocketClient.SpotApi.ExchangeData.SubscribeToKlineUpdatesAsync(s, HyperLiquid.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeHyperLiquidFutures() => new(HyperLiquidFuturesStream(), null!);

    private PairStream HyperLiquidFuturesStream() => OpenPair<HyperLiquid.Net.Objects.Models.HyperLiquidKline>(
        (s, h, ct) => hyperLiquidSocketClient.FuturesApi.ExchangeData.SubscribeToKlineUpdatesAsync(s, HyperLiquid.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume));

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHyperLiquidSpotWatchlist() => OnePairBatch(HyperLiquidSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeHyperLiquidFuturesWatchlist() => OnePairBatch(HyperLiquidFuturesStream());

    #endregion

    #region Upbit

    private SubscriptionLifecycle<CurrencyPair> SubscribeUpbitSpot() => new(UpbitSpotStream(), null!);

    // Upbit's change goes as a fraction, as its ticker sends it and CalculateCip takes it.
    private PairStream UpbitSpotStream() => OpenPair<Upbit.Net.Objects.Models.UpbitKline>(
        (s, h, ct) => upbitSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, Upbit.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => Apply(p, k.ClosePrice, k.Volume, CalculateCip(k.OpenPrice, k.ClosePrice) / 100));

    /// <summary>
    /// Upbit futures use the spot kline stream; both watchlist factories below also open the spot
    /// stream.
    /// </summary>
    private SubscriptionLifecycle<CurrencyPair> SubscribeUpbitFutures() => SubscribeUpbitSpot();

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeUpbitSpotWatchlist() => OnePairBatch(UpbitSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeUpbitFuturesWatchlist() => OnePairBatch(UpbitSpotStream());

    #endregion

    #region BingX

    private SubscriptionLifecycle<CurrencyPair> SubscribeBingXSpot() => new(BingXSpotStream(), null!);

    private PairStream BingXSpotStream() => OpenPair<BingX.Net.Objects.Models.BingXKlineUpdate>(
        (s, h, ct) => bingXSocketClient.SpotApi.SubscribeToKlineUpdatesAsync(s, BingX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, k) => ApplyKline(p, k.Kline.OpenPrice, k.Kline.ClosePrice, k.Kline.Volume));

    private SubscriptionLifecycle<CurrencyPair> SubscribeBingXFutures() => new(BingXFuturesStream(), null!);

    /// <summary>
    /// Each kline in the array is applied to the one pair in turn, so the last one in the message
    /// wins.
    /// </summary>
    private PairStream BingXFuturesStream() => OpenPair<BingX.Net.Objects.Models.BingXFuturesKline[]>(
        (s, h, ct) => bingXSocketClient.PerpetualFuturesApi.SubscribeToKlineUpdatesAsync(s, BingX.Net.Enums.KlineInterval.OneDay, h, ct),
        (p, ks) =>
        {
            foreach (var k in ks)
                ApplyKline(p, k.OpenPrice, k.ClosePrice, k.Volume);
        });

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBingXSpotWatchlist() => OnePairBatch(BingXSpotStream());

    private SubscriptionLifecycle<HashSet<CurrencyPair>> SubscribeBingXFuturesWatchlist() => OnePairBatch(BingXFuturesStream());

    #endregion
}
