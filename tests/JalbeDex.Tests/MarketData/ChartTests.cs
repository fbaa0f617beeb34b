/*
 * Chart sub-services are checked against trades added to StandInExchange markets. The Binance test
 * reads closed minute candles through GetKlinesAsync and a live candle through BeginUpdating. The
 * Coinbase test opens a 5m chart and a 1h chart side by side and checks that a single trade
 * reaches only the 5m one. Each sub-service runs on real exchange clients behind DirectGateway,
 * which runs each call once and records the subscriptions it opens per guid. The steps go in this
 * order: Initialize; then history or BeginUpdating; then polling until the gateway counts a
 * subscription before a trade is added; then DisposeAsync, after which the gateway's Open count
 * shows that every opened subscription was closed.
 */
using System.Collections.Concurrent;
using Binance.Net.Clients;
using Grpc.Core;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using Lorvinor.Aggtrades;
using Binance.Net.Interfaces.Clients;
using Coinbase.Net.Clients;
using Coinbase.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>
/// A chart sub-service's candles: history from the exchange's klines and live candles from its stream. The program's gateway
/// (retries, proxies, API keys) waits for the connections service, so calls here go straight to the clients.
/// </summary>
public class ChartTests
{
    [Fact]
    public async Task Binance_minute_candles_come_from_the_exchange_history_and_then_from_its_stream()
    {
        var spot = StandInExchange.Get("Binance").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "CHARTUSDT", BaseAsset = "CHART", QuoteAsset = "USDT" });
        // Three minutes back, so the candle being checked and the one after it are both closed and
        // fall inside the ten klines read below.
        var minute = DateTime.UtcNow.AddMinutes(-3);
        // Drops everything below a whole minute: 12:34:56.789 becomes 12:34:00. The trades at +5,
        // +30 and +50 seconds then share one candle, and the one at +1 minute +1 second opens the
        // next.
        minute = new DateTime(minute.Ticks - minute.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
        spot.AddTrade("CHARTUSDT", 10m, 1m, StandInSide.Buy, minute.AddSeconds(5));
        spot.AddTrade("CHARTUSDT", 12m, 2m, StandInSide.Sell, minute.AddSeconds(30));
        spot.AddTrade("CHARTUSDT", 11m, 1m, StandInSide.Buy, minute.AddSeconds(50));
        spot.AddTrade("CHARTUSDT", 9m, 4m, StandInSide.Sell, minute.AddMinutes(1).AddSeconds(1));

        var gateway = new DirectGateway<IBinanceRestClient, IBinanceSocketClient>(new BinanceRestClient(), new BinanceSocketClient());
        // Minute candles do not read the agg-trade feed (it serves second intervals only), so its channel is never opened.
        var aggTrades = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new JalbeDex.Tests.DataAccessLayer.Authenticator());
        var chart = new BinanceChartSubService(gateway, aggTrades, NullLogger<IExchangeChartSubService>.Instance);
        chart.Initialize(Pair("CHARTUSDT"), "1m");

        // Asks for ten klines ending now, which reaches well past the minute three minutes back.
        var history = await chart.GetKlinesAsync(DateTimeOffset.UtcNow, 10);
        var live = new ConcurrentQueue<VolumedOHLC>();
        chart.BeginUpdating(live.Enqueue);
        // Polls every 10 ms, for up to about 10 seconds, until the gateway has recorded a
        // subscription, so the trade below is added once the stream is open.
        for (var i = 0; i < 1000 && gateway.Subscriptions == 0; i++)
            await Task.Delay(10);
        spot.AddTrade("CHARTUSDT", 15m, 3m, StandInSide.Buy);
        // Disposal has to close what BeginUpdating opened; Open only goes down in
        // StopSubscriptionsAsync, so the last assertion checks exactly that.
        await chart.DisposeAsync();

        var first = Assert.Single(history, k => k.DateTime == minute);
        // Open is 10 from the trade at +5 s, high 12, low 10, close 11 from the trade at +50 s,
        // and volume 1 + 2 + 1 = 4.
        Assert.Equal((10m, 12m, 10m, 11m, 4m), (first.Open, first.High, first.Low, first.Close, first.Volume));
        // The next minute holds only the trade at +1 minute +1 second, so its close is 9 and its
        // volume 4.
        Assert.Contains(history, k => k.DateTime == minute.AddMinutes(1) && k.Close == 9m && k.Volume == 4m);
        // Live candles carry double prices, hence 15d where the history assertions compare
        // decimals.
        Assert.Contains(live, c => c.Close == 15d);
        Assert.Equal(0, gateway.Open);
    }

    [Fact]
    public async Task Coinbase_five_minute_stream_candles_reach_a_five_minute_chart_and_not_an_hour_chart()
    {
        var spot = StandInExchange.Get("Coinbase").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "CBCH-USD", BaseAsset = "CBCH", QuoteAsset = "USD" });
        var pair = new CurrencyPair
        {
            Symbol = "CBCH-USD", BaseAsset = "CBCH", QuoteAsset = "USD", ExchangeType = CommonExchangeType.Coinbase, MarketType = MarketType.Spot,
            Status = CommonSymbolStatus.Trading,
        };
        var live = new Dictionary<string, ConcurrentQueue<VolumedOHLC>>();
        var charts = new List<CoinbaseChartSubService>();
        // Each interval gets its own gateway and sub-service, and each waits for its own
        // subscription before the next one is built.
        foreach (var interval in new[] { "5m", "1h" })
        {
            var gateway = new DirectGateway<ICoinbaseRestClient, ICoinbaseSocketClient>(new CoinbaseRestClient(), new CoinbaseSocketClient());
            charts.Add(new CoinbaseChartSubService(gateway, NullLogger<IExchangeChartSubService>.Instance));
            charts[^1].Initialize(pair, interval);
            // The assignment stores a new queue under the interval and hands that queue's Enqueue
            // to the sub-service in one expression.
            charts[^1].BeginUpdating((live[interval] = new()).Enqueue);
            for (var i = 0; i < 1000 && gateway.Subscriptions == 0; i++)
                await Task.Delay(10);
        }
        var hour = DateTime.UtcNow.AddHours(-1);
        // A trade at minute 7 of the previous hour; a 5-minute chart puts it in the candle
        // starting at minute 5, which the first assertion looks for, while the hour chart is
        // expected to receive nothing.
        spot.AddTrade("CBCH-USD", 5m, 1m, StandInSide.Buy, new DateTime(hour.Year, hour.Month, hour.Day, hour.Hour, 7, 0, DateTimeKind.Utc));
        foreach (var chart in charts)
            await chart.DisposeAsync();

        Assert.Contains(live["5m"], c => c.DateTime.Minute == 5 && c.TimeSpan == TimeSpan.FromMinutes(5));
        Assert.Empty(live["1h"]);
    }

    /// <summary>
    /// Takes the base asset as the symbol minus its last four characters ("CHARTUSDT" gives
    /// "CHART"), so it suits only symbols ending in a four-letter quote such as USDT.
    /// </summary>
    private static CurrencyPair Pair(string symbol) => new()
    {
        Symbol = symbol, BaseAsset = symbol[..^4], QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Spot,
        Status = CommonSymbolStatus.Trading,
    };
}

/// <summary>Runs each call once on the given clients and keeps the subscriptions it opened per guid.</summary>
internal sealed class DirectGateway<TRest, TSocket>(TRest rest, TSocket socket) : IExchangeGateway<TRest, TSocket>
{
    /// <summary>
    /// Keyed by the guid a caller passes to SuperviseSubscriptionAsync, so StopSubscriptionsAsync
    /// closes just that caller's subscriptions.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ConcurrentBag<UpdateSubscription>> _subscriptions = new();

    /// <summary>
    /// Counts every subscription ever recorded; bags are not removed on stop, so unlike Open this
    /// count only rises.
    /// </summary>
    public int Subscriptions => _subscriptions.Values.Sum(b => b.Count);
    /// <summary>
    /// Subscriptions opened minus subscriptions closed, so it is zero after every opened one has
    /// been stopped.
    /// </summary>
    public int Open { get; private set; }

    /// <summary>
    /// Runs the call once on the REST client with the given token, whatever retry, log, success or
    /// failure-reason arguments are passed.
    /// </summary>
    public async Task<T> CallWithRetryAsync<T>(Func<TRest, CancellationToken, Task<T>> call, CancellationToken ct = default,
        Action<string, Exception?>? log = null, Func<T, bool>? isSuccess = null, Func<T, string>? failureReason = null)
        => await call(rest, ct);

    /// <summary>
    /// A failed subscribe result is dropped: nothing is recorded, Open stays as it was, and no
    /// retry follows.
    /// </summary>
    public async Task SuperviseSubscriptionAsync(Func<TSocket, Task<CallResult<UpdateSubscription>>> call, Guid guid, Action<string, Exception?>? log = null)
    {
        var result = await call(socket);
        if (!result.Success)
            return;
        _subscriptions.GetOrAdd(guid, _ => []).Add(result.Data);
        Open++;
    }

    /// <summary>
    /// An unknown guid does nothing; otherwise each subscription recorded under it is closed and
    /// Open is lowered once per subscription.
    /// </summary>
    public async Task StopSubscriptionsAsync(Guid guid)
    {
        if (!_subscriptions.TryGetValue(guid, out var subscriptions))
            return;
        foreach (var subscription in subscriptions)
        {
            await subscription.CloseAsync();
            Open--;
        }
    }
}

/// <summary>A gRPC channel that is never called.</summary>
internal sealed class UnopenedChannel : CallInvoker
{
    /// <summary>
    /// Every call kind throws NotSupportedException, so any call through the agg-trade client built
    /// on this invoker fails at once.
    /// </summary>
    public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
    public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
    public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
    public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
    public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
}
