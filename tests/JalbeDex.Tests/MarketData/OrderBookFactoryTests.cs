using System.Runtime.CompilerServices;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

public class OrderBookFactoryTests
{
    [Fact]
    public async Task Book_follows_the_exchange_is_shared_and_released_with_its_last_holder()
    {
        var market = StandInExchange.Get("Binance").Market("Spot");
        // Bids are 100 and 99, and the ask is 101, so the best prices are 100 and 101.
        market.SetBook("OBFUSDT", [(100m, 2m), (99m, 1m)], [(101m, 3m)]);
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        // The connections configuration is made without its constructor, so all its fields are
        // defaults.
        var factory = new OrderBookFactory(
            (ConnectionsConfigurationService)RuntimeHelpers.GetUninitializedObject(typeof(ConnectionsConfigurationService)),
            NullLoggerFactory.Instance, ecc,
            new LighterMarketDataClient(NullLogger<LighterMarketDataClient>.Instance, availability, ecc),
            new PhemexMarketDataClient(NullLogger<PhemexMarketDataClient>.Instance, availability, ecc));
        var pair = new CurrencyPair
        {
            Symbol = "OBFUSDT", BaseAsset = "OBF", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance, MarketType = MarketType.Spot,
            Status = CommonSymbolStatus.Trading,
        };
        // Continuations run asynchronously so the factory's callback does not run the test's code
        // inline.
        var synced = new TaskCompletionSource<ISymbolOrderBook>(TaskCreationOptions.RunContinuationsAsynchronously);
        var released = new TaskCompletionSource<ISymbolOrderBook>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The factory counts holders by these two distinct objects.
        object first = new(), second = new();

        var book = factory.GetAndIncrementOrAdd(pair, first, new OrderBookActions(b => synced.TrySetResult(b), b => released.TrySetResult(b)));
        Assert.Same(book, await synced.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // A second holder gets the same book instance. Its own callbacks do nothing.
        Assert.Same(book, factory.GetAndIncrementOrAdd(pair, second, new OrderBookActions(_ => { }, _ => { })));
        Assert.Equal((100m, 101m), (book.BestBid.Price, book.BestAsk.Price));

        // A bid at 100.5 is above 100, so it must become the best bid.
        market.UpdateBook("OBFUSDT", StandInSide.Buy, 100.5m, 1m);
        await WaitUntil(() => book.BestBid.Price == 100.5m);

        // Releasing one of two holders keeps the book active. Only the last release removes it and
        // drops the pair from the opened list.
        await factory.RemoveOrDecrementAsync(pair, first);
        Assert.True(factory.TryGetActiveOrderBook(pair, out _));
        await factory.RemoveOrDecrementAsync(pair, second);
        Assert.False(factory.TryGetActiveOrderBook(pair, out _));
        Assert.DoesNotContain(pair, factory.GetOpenedCurrencyPairs(CommonExchangeType.Binance));
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // This waits at most 200 × 50 ms, 10 s.
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}
