/*
 * The trade-ticks sub-services of Binance, Bybit, Gate, BitMart and Kraken are called for their
 * recent trade history with useAggTrades false, on real exchange clients reading StandInExchange
 * markets. The tests check the maker flag derived from the taker side, Gate's paging back from a
 * given end time, and that BitMart keeps trades sharing one timestamp. They also check that a
 * Kraken call cancelled before it starts leaves its private semaphore's count at 1.
 */
using Binance.Net.Clients;
using BitMart.Net.Clients;
using Bybit.Net.Clients;
using CryptoExchange.Net.StandIn;
using GateIo.Net.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;
using Kraken.Net.Clients;
using Lorvinor.Aggtrades;
using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>
/// The trade-ticks sub-services' recent trades (the history the tape shows first when the agg-trade feed is not used), read from the
/// exchanges' stand-ins.
/// </summary>
public class TradeTicksTests
{
    [Fact]
    public async Task The_same_taker_trades_read_with_the_same_maker_side_on_Bybit_as_on_Binance()
    {
        // The same two trades are added to both markets, so the two sub-services are compared on
        // identical input.
        foreach (var market in new[] { StandInExchange.Get("Binance").Market("UsdFutures"), StandInExchange.Get("Bybit").Market("Linear") })
        {
            market.AddInstrument(new StandInInstrument { Symbol = "TAPEUSDT", BaseAsset = "TAPE", QuoteAsset = "USDT" });
            market.AddTrade("TAPEUSDT", 10m, 1m, StandInSide.Sell);
            market.AddTrade("TAPEUSDT", 11m, 2m, StandInSide.Buy);
        }
        // The agg-trade client is built on an invoker that throws on any call; with useAggTrades
        // false, the history has to come from the REST clients.
        var aggTrades = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new JalbeDex.Tests.DataAccessLayer.Authenticator());
        var logger = NullLogger<ExchangeTradeTicksService>.Instance;

        // The null time argument asks for the latest trades, as the Gate test's first call below
        // also shows.
        var binance = await new BinanceTradeTicksSubService(new BinanceRestClient(), new BinanceSocketClient(), aggTrades, logger)
            .GetAggregatedTradeHistoryAsync(Pair(CommonExchangeType.Binance), null, useAggTrades: false, default);
        var bybit = await new BybitTradeTicksSubService(new BybitRestClient(), new BybitSocketClient(), aggTrades, logger)
            .GetAggregatedTradeHistoryAsync(Pair(CommonExchangeType.Bybit), null, useAggTrades: false, default);

        // A taker sell was made by the buyer's resting order.
        Assert.Equal([(10m, true), (11m, false)], binance.Select(t => (t.Price, t.IsMarketMaker)).Order());
        // Both lists are sorted by price and then flag, so the order of the exchange's response
        // does not matter.
        Assert.Equal([(10m, true), (11m, false)], bybit.Select(t => (t.Price, t.IsMarketMaker)).Order());
    }

    [Fact]
    public async Task Gate_futures_history_reads_back_from_now_and_each_page_ends_at_the_time_asked()
    {
        var market = StandInExchange.Get("GateIo").Market("PerpetualUSDT");
        market.AddInstrument(new StandInInstrument { Symbol = "TAPE_USDT", BaseAsset = "TAPE", QuoteAsset = "USDT" });
        var now = DateTime.UtcNow;
        // Trades at 3, 2 and 1 minutes before now.
        market.AddTrade("TAPE_USDT", 10m, 1m, StandInSide.Sell, now.AddMinutes(-3));
        market.AddTrade("TAPE_USDT", 11m, 1m, StandInSide.Buy, now.AddMinutes(-2));
        market.AddTrade("TAPE_USDT", 12m, 1m, StandInSide.Buy, now.AddMinutes(-1));
        var aggTrades = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new JalbeDex.Tests.DataAccessLayer.Authenticator());
        var pair = new CurrencyPair
        {
            Symbol = "TAPE_USDT", BaseAsset = "TAPE", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Gate, MarketType = MarketType.Futures,
            Status = CommonSymbolStatus.Trading,
        };
        // Each call gets a new sub-service, so nothing kept by the first call shapes the second.
        GateTradeTicksSubService Gate() => new(new GateIoRestClient(), new GateIoSocketClient(), aggTrades, NullLogger<ExchangeTradeTicksService>.Instance);

        var latest = await Gate().GetAggregatedTradeHistoryAsync(pair, null, useAggTrades: false, default);
        // An end time 90 seconds back keeps the trades at 180 and 120 seconds back and leaves out
        // the one at 60, giving prices 10 and 11.
        var older = await Gate().GetAggregatedTradeHistoryAsync(pair, now.AddSeconds(-90), useAggTrades: false, default);

        Assert.Equal([10m, 11m, 12m], latest.Select(t => t.Price).Order());
        Assert.Equal([10m, 11m], older.Select(t => t.Price).Order());
    }

    [Fact]
    public async Task Bitmart_futures_history_keeps_every_trade_of_one_millisecond()
    {
        var market = StandInExchange.Get("BitMart").Market("UsdFutures");
        market.AddInstrument(new StandInInstrument { Symbol = "TAPEUSDT", BaseAsset = "TAPE", QuoteAsset = "USDT" });
        // One taker order filling two makers.
        var time = DateTime.UtcNow.AddSeconds(-5);
        // Both trades carry the same time.
        market.AddTrade("TAPEUSDT", 10m, 1m, StandInSide.Buy, time);
        market.AddTrade("TAPEUSDT", 10.1m, 2m, StandInSide.Buy, time);

        var history = await new BitmartTradeTicksSubService(new BitMartRestClient(), new BitMartSocketClient(), NullLogger<ExchangeTradeTicksService>.Instance)
            .GetAggregatedTradeHistoryAsync(Pair(CommonExchangeType.Bitmart), null, useAggTrades: false, default);

        // Both prices come back, so trades sharing a millisecond are neither merged nor dropped as
        // duplicates.
        Assert.Equal([10m, 10.1m], history!.Select(t => t.Price).Order());
    }

    [Theory]
    [InlineData(MarketType.Futures)]
    [InlineData(MarketType.Spot)]
    public async Task A_Kraken_history_call_cancelled_before_its_turn_gives_back_no_permit_it_never_took(MarketType marketType)
    {
        // No instrument is added for this pair; the call is cancelled before it reaches the
        // exchange.
        var service = new KrakenTradeTicksSubService(new KrakenRestClient(), new KrakenSocketClient(), NullLogger<ExchangeTradeTicksService>.Instance);

        // The token is already cancelled when the call starts, so the call has to give up while
        // waiting its turn.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.GetAggregatedTradeHistoryAsync(
            Pair(CommonExchangeType.Kraken, marketType), null, useAggTrades: false, new CancellationToken(true)));

        // Reads the private semaphore that lets history calls through one permit at a time.
        var permits = (SemaphoreSlim)typeof(KrakenTradeTicksSubService)
            .GetField("_tradeTicksSemaphore", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(service)!;
        // A count of 1 after the cancelled call means no permit was released that was never taken.
        Assert.Equal(1, permits.CurrentCount);
    }

    private static CurrencyPair Pair(CommonExchangeType exchange, MarketType marketType = MarketType.Futures) => new()
    {
        Symbol = "TAPEUSDT", BaseAsset = "TAPE", QuoteAsset = "USDT", ExchangeType = exchange, MarketType = marketType,
        Status = CommonSymbolStatus.Trading,
    };
}
