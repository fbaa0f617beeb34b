/*
 * FundingService is tested on Binance and Bybit futures pairs over StandInExchange markets. The
 * first test subscribes a pair, feeds a funding rate until the service reports it, and compares
 * the whole FundingData. The second holds the service's private socket gate through reflection, so
 * that Subscribe starts opening a socket and Unsubscribe runs before the open can go on. After the
 * gate is let go, it waits until the service has finished with the gate and checks that no
 * subscription is kept.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Primitives.Records;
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
        // A fixed next funding time, compared exactly in the assertion.
        var next = new DateTime(2030, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("FUNDUSDT", CommonExchangeType.Binance, MarketType.Futures)!;
        var service = new FundingService(ecc, exchangeInfo, new WatchlistNotifier(), NullLogger<FundingService>.Instance);

        service.Subscribe(pair);
        // Up to 200 passes of 10 ms. The funding is set again on each pass because the stream may
        // not be open yet when the first value is fed.
        for (var i = 0; i < 200 && service.GetFunding(pair)?.Rate != 0.0003m; i++)
        {
            futures.SetFunding("FUNDUSDT", 0.0003m, next);
            await Task.Delay(10);
        }
        var funding = service.GetFunding(pair);
        service.Unsubscribe(pair);

        // Both 7m values come from the last price set above.
        Assert.Equal(new FundingData(0.0003m, next, 7m, 7m), funding);
    }

    [Theory]
    [InlineData(CommonExchangeType.Bybit, "Bybit", "Linear")]
    [InlineData(CommonExchangeType.Binance, "Binance", "UsdFutures")]
    public async Task A_pair_unsubscribed_while_its_socket_is_still_being_opened_keeps_no_socket(CommonExchangeType exchange, string standIn, string market)
    {
        StandInExchange.Get(standIn).Market(market).AddInstrument(new StandInInstrument { Symbol = "OPENUSDT", BaseAsset = "OPEN", QuoteAsset = "USDT" });
        var ecc = MarketDataHost.Ecc();
        var exchangeInfo = await MarketDataHost.ExchangeInfoAsync(ecc);
        var pair = exchangeInfo.GetCurrencyPair("OPENUSDT", exchange, MarketType.Futures)!;
        var service = new FundingService(ecc, exchangeInfo, new WatchlistNotifier(), NullLogger<FundingService>.Instance);
        // Reads a private instance field of the service by name; the null-forgiving operators make
        // a renamed or missing field throw here.
        object Field(string name) => typeof(FundingService).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(service)!;
        // The socket's gate (per pair, or Binance's shared stream) is held as while the socket is being opened.
        var perPair = exchange == CommonExchangeType.Bybit;
        // GetOrAdd returns the semaphore already stored under the key, or stores this one for the
        // service to find. Either way, the test holds the same gate the service waits on.
        var gate = perPair
            ? ((ConcurrentDictionary<CurrencyPairKey, SemaphoreSlim>)Field("_pairLocks")).GetOrAdd(pair.ToCurrencyPairKey, _ => new SemaphoreSlim(1))
            : ((ConcurrentDictionary<CommonExchangeType, SemaphoreSlim>)Field("_multiTopicLocks")).GetOrAdd(exchange, _ => new SemaphoreSlim(1));
        // Takes the gate's only permit, so the service's open attempt started by Subscribe has to
        // wait.
        await gate.WaitAsync();

        service.Subscribe(pair);
        service.Unsubscribe(pair);
        gate.Release();
        // After Release, the service's pending open takes the permit and the count stays at 0; it
        // returns to 1 once the service lets the permit go. This loop waits out the open attempt,
        // for up to about 2 seconds.
        for (var i = 0; i < 200 && gate.CurrentCount == 0; i++)
            await Task.Delay(10);

        Assert.Empty((IDictionary)Field(perPair ? "_pairSubscriptions" : "_multiTopicSubscriptions"));
    }
}
