using System.Collections.Concurrent;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Mexc.Net;
using Mexc.Net.Clients;
using Mexc.Net.Enums;
using Mexc.Net.Objects.Models.Spot;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle, built as MexcSubscriptionManager builds its spot order stream (a listen key
/// of its own per stream), driving the Mexc clients, which answer from the "Mexc" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class MexcExchangeTests
{
    [Fact]
    public async Task Spot_order_stream_closed_by_the_exchange_is_subscribed_again_with_a_new_listen_key_and_fills_still_arrive()
    {
        var spot = StandInExchange.Get("Mexc").Market("Spot");
        spot.AddInstrument(new StandInInstrument { Symbol = "LIFEUSDT", BaseAsset = "LIFE", QuoteAsset = "USDT" });
        spot.SetBalance("USDT", 100m);
        spot.SetLastPrice("LIFEUSDT", 10m);
        var rest = new MexcRestClient();
        rest.SetApiCredentials(new MexcCredentials("key", "secret"));
        var socket = new MexcSocketClient();
        var updates = new ConcurrentQueue<MexcUserOrderUpdate>();
        var listenKeys = new ConcurrentQueue<string>();
        var lifecycle = new SubscriptionLifecycle(
            async ct =>
            {
                var listenKey = await rest.SpotApi.Account.StartUserStreamAsync(ct);
                ExchangeException.ThrowIfNotSuccess(listenKey);
                listenKeys.Enqueue(listenKey.Data);
                var result = await socket.SpotApi.SubscribeToOrderUpdatesAsync(listenKey.Data, e => updates.Enqueue(e.Data), ct);
                ExchangeException.ThrowIfNotSuccess(result);
                return new RenewableSubscription(result.Data, listenKey.Data);
            },
            async (subscription, ct) => ExchangeException.ThrowIfNotSuccess(
                await rest.SpotApi.Account.KeepAliveUserStreamAsync(subscription.ListenKey!, ct)));

        await lifecycle.StartAsync();
        await spot.CloseAllAsync();
        for (var i = 0; i < 500 && listenKeys.Count < 2; i++)
            await Task.Delay(20);
        var placed = await rest.SpotApi.Trading.PlaceOrderAsync("LIFEUSDT", OrderSide.Buy, OrderType.Market, 2m);
        await lifecycle.StopAsync();

        Assert.Equal(2, listenKeys.Distinct().Count());
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.OrderId == placed.Data.OrderId && u.Status == OrderStatus.Filled && u.QuantityRemaining == 0m);
        Assert.Equal(80m, spot.Balance("USDT").Total);
    }
}
