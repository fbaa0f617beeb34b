using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>FundingService on Binance's all-symbol mark-price stream, fed by the stand-in exchange's prices and funding rates.</summary>
public class FundingTests
{
    [Fact]
    public async Task A_subscribed_perpetual_gets_the_fed_funding_rate_next_funding_time_and_mark_price_from_the_stream()
    {
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        futures.AddInstrument(new StandInInstrument { Symbol = "FUNDUSDT", BaseAsset = "FUND", QuoteAsset = "USDT" });
        futures.SetLastPrice("FUNDUSDT", 7m);
        var next = new DateTime(2030, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("FUNDUSDT", CommonExchangeType.Binance, MarketType.Futures)!;
        var service = new FundingService(ecc, exchangeInfo, new WatchlistNotifier(), NullLogger<FundingService>.Instance);

        service.Subscribe(pair);
        // The funding rate is set again on every pass, so a value pushed before the stream is
        // connected is not the only one sent. The wait is at most 200 × 10 ms, about 2 s.
        for (var i = 0; i < 200 && service.GetFunding(pair)?.Rate != 0.0003m; i++)
        {
            futures.SetFunding("FUNDUSDT", 0.0003m, next);
            await Task.Delay(10);
        }
        var funding = service.GetFunding(pair);
        service.Unsubscribe(pair);

        Assert.Equal(new FundingData(0.0003m, next, 7m, 7m), funding);
    }
}
