using System.Collections.Concurrent;
using Bybit.Net.Clients;
using Bybit.Net.Enums;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle, built as BybitSubscriptionManager builds its order stream, driving the
/// Bybit clients, which answer from the "Bybit" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class BybitExchangeTests
{
    [Fact]
    public async Task Order_stream_closed_by_the_exchange_is_subscribed_again_and_linear_fills_still_arrive()
    {
        var linear = StandInExchange.Get("Bybit").Market("Linear");
        linear.AddInstrument(new StandInInstrument { Symbol = "LIFEUSDT", BaseAsset = "LIFE", QuoteAsset = "USDT" });
        linear.SetBalance("USDT", 100m);
        linear.SetLastPrice("LIFEUSDT", 10m);
        var socket = new BybitSocketClient();
        socket.SetApiCredentials(new ApiCredentials("key", "secret"));
        var updates = new ConcurrentQueue<BybitOrderUpdate>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle(async ct =>
        {
            Interlocked.Increment(ref subscribes);
            var result = await socket.V5PrivateApi.SubscribeToOrderUpdatesAsync(e => { foreach (var u in e.Data) updates.Enqueue(u); }, ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new RenewableSubscription(result.Data);
        }, null);

        await lifecycle.StartAsync();
        await linear.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await new BybitRestClient().V5Api.Trading.PlaceOrderAsync(Category.Linear, "LIFEUSDT", OrderSide.Buy, NewOrderType.Market, 2m);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.OrderId == placed.Data.OrderId && u.Status == OrderStatus.Filled && u.QuantityFilled == 2m);
        Assert.Equal(2m, linear.Positions("LIFEUSDT").Single().Quantity);
    }
}
