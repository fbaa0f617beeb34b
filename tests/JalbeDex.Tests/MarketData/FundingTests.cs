using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>FundingService on Binance's all-symbol mark-price stream, fed by the stand-in exchange's prices.</summary>
public class FundingTests
{
    [Fact]
    public async Task A_subscribed_perpetual_gets_its_mark_price_and_next_funding_time_from_the_stream()
    {
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        futures.AddInstrument(new StandInInstrument { Symbol = "FUNDUSDT", BaseAsset = "FUND", QuoteAsset = "USDT" });
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("FUNDUSDT", CommonExchangeType.Binance, MarketType.Futures)!;
        var service = new FundingService(ecc, exchangeInfo, new WatchlistNotifier(), NullLogger<FundingService>.Instance);

        service.Subscribe(pair);
        for (var i = 0; i < 200 && service.GetFunding(pair)?.MarkPrice != 7m; i++)
        {
            futures.SetLastPrice("FUNDUSDT", 7m);
            await Task.Delay(10);
        }
        var funding = service.GetFunding(pair);
        service.Unsubscribe(pair);

        Assert.NotNull(funding);
        Assert.Equal(7m, funding.MarkPrice);
        var now = DateTime.UtcNow;
        Assert.Equal(now.Date.AddHours((now.Hour / 8 + 1) * 8), funding.NextFundingTimeUtc);
    }
}
