using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Configurations.Watchlist;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.Tests.MarketData;
using Xunit;
using Pair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;

namespace JalbeDex.Tests.DataAccessLayer.PriceUpdating;

/// <summary>PriceUpdater following prices from the stand-in exchange's streams: a pair on its own, and a watchlist's shown pairs in batches.</summary>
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
        // Only announcements for this pair count, so a price for another pair cannot pass the
        // check.
        updater.MarketPriceUpdated += (p, price) => { if (p == pair) announced = price; };

        await updater.BeginUpdatingAsync(pair);
        // A price set before the stream is live is lost, so it is set again every 10 ms, up to
        // about 2 s, until the pair takes it.
        for (var i = 0; i < 200 && pair.MarketPrice != 12m; i++)
        {
            spot.SetLastPrice("PUPUSDT", 12m);
            await Task.Delay(10);
        }
        // After release, the 15 set next must not reach the pair. The 50 ms delay gives a
        // still-open stream time to deliver it.
        await updater.StopUpdatingAsync(pair);
        spot.SetLastPrice("PUPUSDT", 15m);
        await Task.Delay(50);

        Assert.Equal(12m, pair.MarketPrice);
        Assert.Equal(12m, announced);
        Assert.False(updater.HasActivePriceSubscription(pair));
    }

    [Fact]
    public async Task A_watchlists_pairs_take_prices_through_batches_on_a_many_symbol_stream_and_on_a_one_symbol_stream()
    {
        var (updater, watchlist) = await WatchlistOf(Pair("WBAUSDT", CommonExchangeType.Binance, MarketType.Spot),
            Pair("WBM_USDT", CommonExchangeType.Mexc, MarketType.Futures));

        await updater.PerformDelayedManualPriceUpdate(watchlist, 0);

        // Binance spot prices come through a batch on a many-symbol stream and Mexc futures
        // through a one-symbol stream. Both pairs must end at their fed price.
        Assert.Equal(7m, await Feed(Spot, watchlist.DisplayedCurrencyPairs[0], 7m));
        Assert.Equal(9m, await Feed(StandInExchange.Get("Mexc").Market("Futures"), watchlist.DisplayedCurrencyPairs[1], 9m));
    }

    [Fact]
    public async Task A_watchlist_pair_followed_by_its_daily_kline_shows_the_change_in_percent_where_the_ticker_sends_a_fraction()
    {
        var (updater, watchlist) = await WatchlistOf(Pair("WHXUSDT", CommonExchangeType.HTX, MarketType.Spot));
        var (market, pair) = (StandInExchange.Get("HTX").Market("Spot"), watchlist.DisplayedCurrencyPairs[0]);
        // A first trade at 95 sets the daily kline's open before the watchlist starts following
        // the pair.
        market.AddTrade(pair.Symbol, 95m, 1m, StandInSide.Buy);
        await updater.PerformDelayedManualPriceUpdate(watchlist, 0);

        // Up to 1000 × 10 ms, since the daily kline stream may take longer to come up than a
        // ticker.
        for (var i = 0; i < 1000 && pair.MarketPrice != 100m; i++)
        {
            market.AddTrade(pair.Symbol, 100m, 1m, StandInSide.Buy);
            await Task.Delay(10);
        }

        // Open 95, last 100: (100 − 95) / 95 = 0.05263 as a fraction, shown as 5.263 percent.
        Assert.Equal(5.263m, pair.Change24H);
    }

    [Fact]
    public async Task A_watchlist_pair_of_an_exchange_with_no_batch_stream_is_left_out_and_the_other_exchanges_pairs_take_prices()
    {
        var (updater, watchlist) = await WatchlistOf(Pair("WNBUSDT", CommonExchangeType.Blofin, MarketType.Futures),
            Pair("WNAUSDT", CommonExchangeType.Binance, MarketType.Futures));

        await updater.PerformDelayedManualPriceUpdate(watchlist, 0);

        // Binance futures still take prices even though the Blofin pair in the same watchlist has
        // no batch stream.
        Assert.Equal(4m, await Feed(StandInExchange.Get("Binance").Market("UsdFutures"), watchlist.DisplayedCurrencyPairs[1], 4m));
        // The Blofin pair is left out entirely rather than given a subscription of its own.
        Assert.False(updater.HasActivePriceSubscription(watchlist.DisplayedCurrencyPairs[0]));
    }

    [Fact]
    public async Task A_pair_the_watchlist_no_longer_shows_leaves_its_batch_and_the_pairs_left_keep_taking_prices()
    {
        var (updater, watchlist) = await WatchlistOf(Pair("WLAUSDT", CommonExchangeType.Binance, MarketType.Spot),
            Pair("WLBUSDT", CommonExchangeType.Binance, MarketType.Spot));
        var (left, kept) = (watchlist.DisplayedCurrencyPairs[0], watchlist.DisplayedCurrencyPairs[1]);
        await updater.PerformDelayedManualPriceUpdate(watchlist, 0);
        // Feeding the pair first proves it was in a live batch before it is removed.
        await Feed(Spot, left, 1m);

        watchlist.DisplayedCurrencyPairs.Remove(left);
        // The second update must drop the removed pair from its batch while keeping the other
        // pair's subscription.
        await updater.PerformDelayedManualPriceUpdate(watchlist, 0);
        // This price is set on the exchange while the kept pair is fed below. If the removed pair
        // were still subscribed, it would have taken 2 by the time the kept one does.
        Spot.SetLastPrice(left.Symbol, 2m);

        Assert.Equal(2m, await Feed(Spot, kept, 2m));
        Assert.Equal(1m, left.MarketPrice);
    }

    private static StandInMarket Spot => StandInExchange.Get("Binance").Market("Spot");

    /// <summary>
    /// The base asset is the symbol's first three characters. Every symbol here has a three-letter
    /// base before "USDT" or "_USDT".
    /// </summary>
    private static Pair Pair(string symbol, CommonExchangeType exchange, MarketType market) => new()
    {
        Symbol = symbol, BaseAsset = symbol[..3], QuoteAsset = "USDT", ExchangeType = exchange, MarketType = market, Status = CommonSymbolStatus.Trading
    };

    /// <summary>A price updater and a watchlist showing the pairs, which the stand-in exchange lists.</summary>
    private static async Task<(PriceUpdater, WatchlistModel)> WatchlistOf(params Pair[] pairs)
    {
        // Each pair is listed on its exchange's "Spot" or "Futures" market before exchange info is
        // loaded, so the updater can find it.
        foreach (var pair in pairs)
            StandInExchange.Get(pair.ExchangeType.ToString()).Market(pair.MarketType == MarketType.Spot ? "Spot" : "Futures")
                .AddInstrument(new StandInInstrument { Symbol = pair.Symbol, BaseAsset = pair.BaseAsset, QuoteAsset = pair.QuoteAsset });
        var ecc = MarketDataHost.Ecc();
        var updater = new PriceUpdater(await MarketDataHost.ExchangeInfoAsync(ecc), Inert<IHandlingNotificationManager>.Create(), new WatchlistNotifier(), ecc);
        return (updater, new WatchlistModel(new WatchlistGenericConfiguration(), WatchlistFilteringMode.Disabled, null,
            (aware, gate) => new PaywallAccessCoordinator(Inert<IPaywall>.Create(), aware, gate))
        {
            Title = "p", EnabledExchangeAndMarketTypeKeys = [], FilteringExchangeAndMarketTypeKeys = [], DisplayedCurrencyPairs = [.. pairs]
        });
    }

    /// <summary>Sets the pair's last price on the exchange until the pair takes it (or a loaded machine's 10 s pass); the pair's price.</summary>
    private static async Task<decimal> Feed(StandInMarket market, Pair pair, decimal price)
    {
        // Up to 1000 × 10 ms, about 10 s. Returns the pair's price even when it never arrived, so
        // the caller's assertion shows the value actually held.
        for (var i = 0; i < 1000 && pair.MarketPrice != price; i++)
        {
            market.SetLastPrice(pair.Symbol, price);
            await Task.Delay(10);
        }
        return pair.MarketPrice;
    }
}
