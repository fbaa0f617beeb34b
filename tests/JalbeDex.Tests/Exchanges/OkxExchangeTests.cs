using System.Collections.Concurrent;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using OKX.Net.Clients;
using OKX.Net.Enums;
using OKX.Net.Objects.Trade;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle, built as OkxSubscriptionManager builds its swap order stream, driving the
/// OKX clients, which answer from the "OKX" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class OkxExchangeTests
{
    [Fact]
    public async Task Swap_order_stream_closed_by_the_exchange_is_subscribed_again_and_fills_still_arrive()
    {
        var swap = StandInExchange.Get("OKX").Market("Swap");
        swap.AddInstrument(new StandInInstrument { Symbol = "LIFE-USDT-SWAP", BaseAsset = "LIFE", QuoteAsset = "USDT", ContractSize = 0.1m });
        swap.SetBalance("USDT", 100m);
        swap.SetLastPrice("LIFE-USDT-SWAP", 10m);
        var socket = new OKXSocketClient();
        var updates = new ConcurrentQueue<OKXOrderUpdate>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle(async ct =>
        {
            Interlocked.Increment(ref subscribes);
            var result = await socket.UnifiedApi.Trading.SubscribeToOrderUpdatesAsync(InstrumentType.Swap, onUpdate: e => updates.Enqueue(e.Data), ct: ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new RenewableSubscription(result.Data);
        }, null);

        await lifecycle.StartAsync();
        await swap.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await new OKXRestClient().UnifiedApi.Trading.PlaceOrderAsync("LIFE-USDT-SWAP", OrderSide.Buy, OrderType.Market, 20m);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.OrderId == placed.Data.OrderId && u.OrderState == OrderStatus.Filled && u.QuantityFilled == 20m);
        Assert.Equal(20m, swap.Positions("LIFE-USDT-SWAP").Single().Quantity);
    }
}
