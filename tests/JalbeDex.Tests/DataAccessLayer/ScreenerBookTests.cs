using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class ScreenerBookTests
{
    private static readonly CurrencyPair Pair = new()
    {
        Status = CommonSymbolStatus.Trading,
        Symbol = "BTCUSDT",
        BaseAsset = "BTC",
        QuoteAsset = "USDT",
        ExchangeType = CommonExchangeType.Binance,
        MarketType = MarketType.Futures,
        TickSize = 0.1m
    };

    /// <summary>
    /// The fourth argument is volume divided by price, so 250_000 at 90_000 gives about 2.78. The
    /// time is five minutes back, so every density is already older than any live-time setting of
    /// zero.
    /// </summary>
    private static ScreenerUpdate Density(decimal price, decimal volume)
        => new(Pair, price, volume, volume / price, 0.01m, DateTime.UtcNow.AddMinutes(-5), true, 0, 0, 0, 0, 0);

    [Fact]
    public async Task DensitiesBelowTheMinimalVolumeStayOutAndAZeroVolumeRemovesALevel()
    {
        var configuration = new ScreenerGenericConfiguration();
        var market = configuration.GetMarketConfiguration(CommonExchangeType.Binance, MarketType.Futures)!;
        market.IsEnabled = true;
        market.IsNotificationsEnabled = false;
        market.UseHardcodedVolume = false;
        // With hardcoded volumes off, this threshold decides: 250_000 clears 100_000 and 50_000
        // does not, so only the 90_000 level may appear.
        market.MinimalVolume = 100_000;
        market.MaxDistanceFromSpread = 0;
        market.DensityErosionTime = 0;
        market.VolumeLiveTime = 0;
        var book = new ScreenerBook(configuration, null!);
        var updates = new List<(List<ScreenerUpdate> forceList, List<ScreenerUpdate> normalList)>();
        book.OnUpdate += update => { updates.Add(update); return Task.CompletedTask; };

        await book.ProcessScreenerUpdate(([Density(90_000, 250_000), Density(89_000, 50_000)], []));

        var (bids, asks) = book.GetSnapshot();
        Assert.Equal(90_000, Assert.Single(bids).PriceLevel);
        Assert.Empty(asks);

        // A zero volume at a listed level removes it, and the removal is still sent in the force
        // list with volume 0.
        await book.ProcessScreenerUpdate(([Density(90_000, 0)], []));

        Assert.Empty(book.GetSnapshot().Item1);
        Assert.Equal(0, Assert.Single(updates[^1].forceList).PriceLevelVolume);
    }
}
