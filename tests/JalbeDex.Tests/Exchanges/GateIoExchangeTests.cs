using System.Collections.Concurrent;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.StandIn;
using GateIo.Net.Clients;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>
/// The project's SubscriptionLifecycle&lt;GateIoFuturesAccount&gt;, built as GateSubscriptionManager builds its USDT
/// perpetual order stream, driving the GateIo clients, which answer from the "GateIo" stand-in exchange.
/// </summary>
[Collection(ConnectionDropTests.Name)]
public class GateIoExchangeTests
{
    [Fact]
    public async Task Usdt_perpetual_order_stream_closed_by_the_exchange_is_subscribed_again_for_the_account_and_fills_still_arrive()
    {
        var perpetual = StandInExchange.Get("GateIo").Market("PerpetualUSDT");
        perpetual.AddInstrument(new StandInInstrument { Symbol = "LIFE_USDT", BaseAsset = "LIFE", QuoteAsset = "USDT", ContractSize = 0.1m });
        perpetual.SetBalance("USDT", 100m);
        perpetual.SetLastPrice("LIFE_USDT", 10m);
        var rest = new GateIoRestClient();
        rest.SetApiCredentials(new ApiCredentials("key", "secret"));
        var socket = new GateIoSocketClient();
        var account = await rest.PerpetualFuturesApi.Account.GetAccountAsync("usdt");
        var updates = new ConcurrentQueue<GateIoPerpOrder>();
        var subscribes = 0;
        var lifecycle = new SubscriptionLifecycle<GateIoFuturesAccount>(async (acc, ct) =>
        {
            Interlocked.Increment(ref subscribes);
            var result = await socket.PerpetualFuturesApi.SubscribeToOrderUpdatesAsync(acc.UserId, "usdt", e => { foreach (var o in e.Data) updates.Enqueue(o); }, ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }, null!);

        Assert.True(account.Success);
        await lifecycle.StartAsync(account.Data);
        await perpetual.CloseAllAsync();
        for (var i = 0; i < 500 && Volatile.Read(ref subscribes) < 2; i++)
            await Task.Delay(20);
        var placed = await rest.PerpetualFuturesApi.Trading.PlaceOrderAsync("usdt", "LIFE_USDT", OrderSide.Buy, 20);
        await lifecycle.StopAsync();

        Assert.Equal(2, subscribes);
        Assert.True(placed.Success);
        Assert.Contains(updates, u => u.Id == placed.Data.Id && u.FinishedAs == OrderFinishType.Filled && u.QuantityRemaining == 0m);
        Assert.Equal(20m, perpetual.Positions("LIFE_USDT").Single().Quantity);
    }
}
