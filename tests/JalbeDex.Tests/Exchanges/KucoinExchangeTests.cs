using System.Collections.Concurrent;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle, built as KucoinSubscriptionManager builds its futures order stream (all
/// symbols), driving the Kucoin clients, which answer from the "Kucoin" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class KucoinExchangeTests
{
    [Fact]
    public async Task Futures_order_stream_closed_by_the_exchange_is_subscribed_again_and_fills_still_arrive()
    {
        var futures = StandInExchange.Get("Kucoin").Market("Futures");
        futures.AddInstrument(new StandInInstrument { Symbol = "LIFEUSDTM", BaseAsset = "LIFE", QuoteAsset = "USDT", ContractSize = 0.1m });
        futures.SetBalance("USDT", 100m);
        futures.SetLastPrice("LIFEUSDTM", 10m);
        var socket = new KucoinSocketClient();
        var updates = new ConcurrentQueue<KucoinStreamFuturesOrderUpdate>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle(
            async ct =>
            {
                Interlocked.Increment(ref subscribes);
                var result = await socket.FuturesApi.SubscribeToOrderUpdatesAsync(null, data => updates.Enqueue(data.Data), ct);
                ExchangeException.ThrowIfNotSuccess(result);
                return new RenewableSubscription(result.Data);
            },
            null);

        await lifecycle.StartAsync();
        await futures.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await new KucoinRestClient().FuturesApi.Trading.PlaceOrderAsync("LIFEUSDTM", OrderSide.Buy, NewOrderType.Market, 5m, 20);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.OrderId == placed.Data.Id && u.Status == ExtendedOrderStatus.Done && u.QuantityFilled == 20m);
        Assert.Equal(20m, futures.Positions("LIFEUSDTM").Single().Quantity);
    }
}
