using System.Collections.Concurrent;
using Binance.Net.Clients;
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Spot.Socket;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's exchange plumbing (SubscriptionLifecycle, Retry) driving the Binance clients, which answer from the stand-in exchange.
/// One class, so its tests never run at the same time on the shared "Binance" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class BinanceExchangeTests
{
    [Fact]
    public async Task User_stream_closed_by_the_exchange_is_subscribed_again_and_fills_still_arrive()
    {
        var spot = StandInExchange.Get("Binance").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "LIFEUSDT", BaseAsset = "LIFE", QuoteAsset = "USDT" });
        spot.SetBalance("USDT", 100m);
        spot.SetLastPrice("LIFEUSDT", 10m);
        var socket = new BinanceSocketClient();
        var updates = new ConcurrentQueue<BinanceStreamOrderUpdate>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle(async ct =>
        {
            Interlocked.Increment(ref subscribes);
            var result = await socket.SpotApi.Account.SubscribeToUserDataUpdatesAsync(onOrderUpdate: e => updates.Enqueue(e.Data), ct: ct);
            return new RenewableSubscription(result.Data);
        }, null);

        await lifecycle.StartAsync();
        await spot.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await new BinanceRestClient().SpotApi.Trading.PlaceOrderAsync("LIFEUSDT", OrderSide.Buy, SpotOrderType.Market, 2m);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.Id == placed.Data.Id && u.Status == OrderStatus.Filled && u.QuantityFilled == 2m);
        Assert.Equal(80m, spot.Balance("USDT").Total);
    }

    [Fact]
    public async Task Ticker_unknown_to_the_exchange_is_retried_until_the_exchange_has_it()
    {
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        var attempts = 0;

        var result = await JalbeDex.ApplicationCore.Retry.Retry.Until(
            "ticker",
            () =>
            {
                if (++attempts == 2)
                    futures.SetLastPrice("RETRYUSDT", 42m);
                return new BinanceRestClient();
            },
            (client, ct) => client.UsdFuturesApi.ExchangeData.GetTickerAsync("RETRYUSDT", ct),
            r => r.Success,
            null,
            r => r.Error?.ToString() ?? string.Empty,
            null,
            maxAttempts: 3);

        Assert.Equal(2, attempts);
        Assert.True(result.Success);
        Assert.Equal(42m, result.Data.LastPrice);
    }
}
