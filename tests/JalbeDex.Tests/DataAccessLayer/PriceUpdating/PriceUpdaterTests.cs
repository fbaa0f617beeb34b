using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.Tests.MarketData;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer.PriceUpdating;

/// <summary>PriceUpdater following a pair's price from the stand-in exchange's ticker stream.</summary>
public class PriceUpdaterTests
{
    [Fact]
    public async Task A_followed_pair_takes_the_exchange_price_until_it_is_released()
    {
        var spot = StandInExchange.Get("Binance").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "PUPUSDT", BaseAsset = "PUP", QuoteAsset = "USDT" });
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("PUPUSDT", CommonExchangeType.Binance, MarketType.Spot)!;
        var updater = new PriceUpdater(exchangeInfo, Inert<IHandlingNotificationManager>.Create(), new WatchlistNotifier(), ecc);
        var announced = 0m;
        updater.MarketPriceUpdated += (p, price) => { if (p == pair) announced = price; };

        await updater.BeginUpdatingAsync(pair);
        for (var i = 0; i < 200 && pair.MarketPrice != 12m; i++)
        {
            spot.SetLastPrice("PUPUSDT", 12m);
            await Task.Delay(10);
        }
        await updater.StopUpdatingAsync(pair);
        spot.SetLastPrice("PUPUSDT", 15m);
        await Task.Delay(50);

        Assert.Equal(12m, pair.MarketPrice);
        Assert.Equal(12m, announced);
        Assert.False(updater.HasActivePriceSubscription(pair));
    }
}
