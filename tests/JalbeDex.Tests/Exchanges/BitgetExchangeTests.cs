using System.Collections.Concurrent;
using Bitget.Net.Clients;
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle, built as BitgetSubscriptionManager builds its USDT futures order stream,
/// driving the Bitget clients, which answer from the "Bitget" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class BitgetExchangeTests
{
    [Fact]
    public async Task Usdt_futures_order_stream_closed_by_the_exchange_is_subscribed_again_and_fills_still_arrive()
    {
        var futures = StandInExchange.Get("Bitget").Market(BitgetProductTypeV2.UsdtFutures.ToString());
        futures.AddInstrument(new StandInInstrument { Symbol = "LIFEUSDT", BaseAsset = "LIFE", QuoteAsset = "USDT" });
        futures.SetBalance("USDT", 100m);
        futures.SetLastPrice("LIFEUSDT", 10m);
        var socket = new BitgetSocketClient();
        var updates = new ConcurrentQueue<BitgetFuturesOrderUpdate>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle(async ct =>
        {
            Interlocked.Increment(ref subscribes);
            var result = await socket.FuturesApiV2.SubscribeToOrderUpdatesAsync(BitgetProductTypeV2.UsdtFutures, e => { foreach (var u in e.Data) updates.Enqueue(u); }, ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new RenewableSubscription(result.Data);
        }, null);

        await lifecycle.StartAsync();
        await futures.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await new BitgetRestClient().FuturesApiV2.Trading.PlaceOrderAsync(BitgetProductTypeV2.UsdtFutures, "LIFEUSDT", "USDT",
            OrderSide.Buy, OrderType.Market, MarginMode.Crossed, 2m);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.OrderId == placed.Data.OrderId && u.Status == OrderStatus.Filled && u.QuantityFilled == 2m);
        Assert.Equal(2m, futures.Positions("LIFEUSDT").Single().Quantity);
    }
}
