using System.Collections.Concurrent;
using Binance.Net.Clients;
using Binance.Net.Interfaces.Clients;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.Tests.MarketData;
using Lorvinor.Aggtrades;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

/// <summary>The program's exchange gateway under a chart: it keeps the chart's stream while the chart runs.</summary>
[Collection(Exchanges.ConnectionDropTests.Name)]
public class ExchangeGatewayTests
{
    [Fact]
    public async Task A_chart_stream_the_exchange_closes_is_subscribed_again_until_the_chart_stops()
    {
        var spot = StandInExchange.Get("Binance").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "GWAYUSDT", BaseAsset = "GWAY", QuoteAsset = "USDT" });
        spot.AddTrade("GWAYUSDT", 10m, 1m, StandInSide.Buy);
        var gateway = new ExchangeGateway<IBinanceRestClient, IBinanceSocketClient>(null!, CommonExchangeType.Binance,
            () => new BinanceRestClient(), () => new BinanceSocketClient());
        var aggTrades = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(new UnopenedChannel()), new AggTradeGrpcOptions(), new Authenticator());
        var chart = new BinanceChartSubService(gateway, aggTrades, NullLogger<IExchangeChartSubService>.Instance);
        chart.Initialize(new CurrencyPair
        {
            Symbol = "GWAYUSDT", BaseAsset = "GWAY", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Spot,
            Status = CommonSymbolStatus.Trading,
        }, "1m");
        var live = new ConcurrentQueue<VolumedOHLC>();

        chart.BeginUpdating(live.Enqueue);
        // Wait for a first candle, up to 200 × 10 ms, so the stream is known to be live before the
        // exchange closes it.
        for (var i = 0; i < 200 && live.IsEmpty; i++)
        {
            spot.AddTrade("GWAYUSDT", 10m, 1m, StandInSide.Buy);
            await Task.Delay(10);
        }
        // Closing every connection of the market drops the chart's stream. Only a new subscription
        // by the gateway brings candles back.
        await spot.CloseAllAsync();
        // Trades sent before the stream is back are lost, as on the exchange: send until one arrives.
        for (var i = 0; i < 200 && !live.Any(c => c.Close == 15d); i++)
        {
            spot.AddTrade("GWAYUSDT", 15m, 3m, StandInSide.Buy);
            await Task.Delay(10);
        }
        // After the chart is disposed, the gateway must not subscribe again. A trade at 21 must
        // then never reach the chart.
        await chart.DisposeAsync();
        spot.AddTrade("GWAYUSDT", 21m, 1m, StandInSide.Buy);

        // A candle closing at 15 can only come from a stream subscribed after the close.
        Assert.Contains(live, c => c.Close == 15d);
        Assert.DoesNotContain(live, c => c.Close == 21d);
    }
}
