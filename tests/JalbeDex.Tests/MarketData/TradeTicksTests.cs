using Binance.Net.Clients;
using Bybit.Net.Clients;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;
using Lorvinor.Aggtrades;
using Microsoft.Extensions.Logging.Abstractions;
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
        foreach (var market in new[] { StandInExchange.Get("Binance").Market("UsdFutures"), StandInExchange.Get("Bybit").Market("Linear") })
        {
            market.AddInstrument(new StandInInstrument { Symbol = "TAPEUSDT", BaseAsset = "TAPE", QuoteAsset = "USDT" });
            market.AddTrade("TAPEUSDT", 10m, 1m, StandInSide.Sell);
            market.AddTrade("TAPEUSDT", 11m, 2m, StandInSide.Buy);
        }
        var aggTrades = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new JalbeDex.Tests.DataAccessLayer.Authenticator());
        var logger = NullLogger<ExchangeTradeTicksService>.Instance;

        var binance = await new BinanceTradeTicksSubService(new BinanceRestClient(), new BinanceSocketClient(), aggTrades, logger)
            .GetAggregatedTradeHistoryAsync(Pair(CommonExchangeType.Binance), null, useAggTrades: false, default);
        var bybit = await new BybitTradeTicksSubService(new BybitRestClient(), new BybitSocketClient(), aggTrades, logger)
            .GetAggregatedTradeHistoryAsync(Pair(CommonExchangeType.Bybit), null, useAggTrades: false, default);

        // A taker sell was made by the buyer's resting order.
        Assert.Equal([(10m, true), (11m, false)], binance.Select(t => (t.Price, t.IsMarketMaker)).Order());
        Assert.Equal([(10m, true), (11m, false)], bybit.Select(t => (t.Price, t.IsMarketMaker)).Order());
    }

    private static CurrencyPair Pair(CommonExchangeType exchange) => new()
    {
        Symbol = "TAPEUSDT", BaseAsset = "TAPE", QuoteAsset = "USDT", ExchangeType = exchange, MarketType = MarketType.Futures,
        Status = CommonSymbolStatus.Trading,
    };
}
