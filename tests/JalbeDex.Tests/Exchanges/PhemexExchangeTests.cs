using System.Runtime.CompilerServices;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>002's PhemexMarketDataClient, as the info sub-service and the order book factory use it, against the server stand-in.</summary>
public class PhemexExchangeTests
{
    [Fact]
    public async Task A_fed_perpetual_is_listed_and_its_book_follows_the_exchange()
    {
        await ExchangeStandIn.Feed("phemex", "markets", new[]
        {
            new { symbol = "PHXUSDT", baseAsset = "PHX", quoteAsset = "USDT", kind = "perp", status = "Listed", tickSize = 0.1m, lotSize = 0.01m, priceDecimals = 1, sizeDecimals = 2 }
        });
        // Book entries are [price, size]. The best bid is 100 and the best ask is 101.
        await ExchangeStandIn.Feed("phemex", "book", new { symbol = "PHXUSDT", bids = new[] { new[] { 100m, 2m }, new[] { 99.5m, 1m } }, asks = new[] { new[] { 101m, 3m } } });
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var client = new PhemexMarketDataClient(NullLogger<PhemexMarketDataClient>.Instance, availability, ecc);
        var info = new ExchangeInfoService(MarketDataHost.Configuration(), availability,
            [new PhemexInfoSubService(availability, client, NullLogger<PhemexInfoSubService>.Instance)], NullLogger<ExchangeInfoService>.Instance);

        await info.Initialize();
        var pair = Assert.Single(info.GetAllCurrencyPairs(CommonExchangeType.Phemex), p => p.Symbol == "PHXUSDT");
        // The fed tickSize 0.1 is kept, and the base asset comes back lowercase.
        Assert.Equal((MarketType.Futures, "phx", 0.1m), (pair.MarketType, pair.BaseAsset, pair.TickSize));

        // No constructor of ConnectionsConfigurationService runs, so none of its fields are set.
        // These books must sync without it.
        var factory = new OrderBookFactory(
            (ConnectionsConfigurationService)RuntimeHelpers.GetUninitializedObject(typeof(ConnectionsConfigurationService)),
            NullLoggerFactory.Instance, ecc, new LighterMarketDataClient(NullLogger<LighterMarketDataClient>.Instance, availability, ecc), client);
        var synced = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The book is counted per owner, so this test is the owner. The first action completes
        // synced once the book has its first state.
        var book = factory.GetAndIncrementOrAdd(pair, this, new OrderBookActions(_ => synced.TrySetResult(), _ => { }));
        await synced.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((100m, 101m), (book.BestBid.Price, book.BestAsk.Price));

        // A zero size removes the 100 bid, so the best bid falls to 99.5. An empty asks list
        // leaves 101 in place.
        await ExchangeStandIn.Feed("phemex", "book", new { symbol = "PHXUSDT", bids = new[] { new[] { 100m, 0m } }, asks = Array.Empty<decimal[]>() });
        // The update arrives asynchronously, so this polls for up to 100 × 50 ms = 5 s.
        for (var i = 0; i < 100 && book.BestBid.Price != 99.5m; i++)
            await Task.Delay(50);
        Assert.Equal(99.5m, book.BestBid.Price);
        // Releases this owner's count, so the book's subscription can close.
        await factory.RemoveOrDecrementAsync(pair, this);
    }

    [Fact]
    public async Task A_book_crossed_by_an_update_is_subscribed_again_and_follows_the_exchange()
    {
        await ExchangeStandIn.Feed("phemex", "markets", new[]
        {
            new { symbol = "PHZUSDT", baseAsset = "PHZ", quoteAsset = "USDT", kind = "perp", status = "Listed", tickSize = 0.1m, lotSize = 0.01m, priceDecimals = 1, sizeDecimals = 2 }
        });
        await ExchangeStandIn.Feed("phemex", "book", new { symbol = "PHZUSDT", bids = new[] { new[] { 100m, 2m } }, asks = new[] { new[] { 101m, 3m } } });
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var client = new PhemexMarketDataClient(NullLogger<PhemexMarketDataClient>.Instance, availability, ecc);
        // Built by hand: the factory needs only the pair, not a listing from the info service.
        var pair = new CurrencyPair
        {
            Symbol = "PHZUSDT", BaseAsset = "PHZ", QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Phemex, MarketType = MarketType.Futures,
            Status = CommonSymbolStatus.Trading, TickSize = 0.1m
        };
        var factory = new OrderBookFactory(
            (ConnectionsConfigurationService)RuntimeHelpers.GetUninitializedObject(typeof(ConnectionsConfigurationService)),
            NullLoggerFactory.Instance, ecc, new LighterMarketDataClient(NullLogger<LighterMarketDataClient>.Instance, availability, ecc), client);
        var synced = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var book = factory.GetAndIncrementOrAdd(pair, this, new OrderBookActions(_ => synced.TrySetResult(), _ => { }));
        await synced.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // A bid above the best ask crosses the book, which is wiped; the bid is then taken back.
        await ExchangeStandIn.Feed("phemex", "book", new { symbol = "PHZUSDT", bids = new[] { new[] { 102m, 1m } }, asks = Array.Empty<decimal[]>() });
        await ExchangeStandIn.Feed("phemex", "book", new { symbol = "PHZUSDT", bids = new[] { new[] { 102m, 0m } }, asks = Array.Empty<decimal[]>() });
        // Polls for up to 5 s while the book is wiped and subscribed again.
        for (var i = 0; i < 100 && (book.BestBid.Price, book.BestAsk.Price) != (100m, 101m); i++)
            await Task.Delay(50);
        Assert.Equal((100m, 101m), (book.BestBid.Price, book.BestAsk.Price));
        await factory.RemoveOrDecrementAsync(pair, this);
    }
}
