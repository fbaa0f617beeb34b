using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook.SubServices;
using JalbeDex.Tests.MarketData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Exchanges;

/// <summary>002's LighterMarketDataClient, as the info and trade ticks sub-services use it, against the server stand-in.</summary>
public class LighterExchangeTests
{
    [Fact]
    public async Task A_fed_market_is_listed_and_its_trades_come_as_history_then_live()
    {
        await ExchangeStandIn.Feed("lighter", "markets", new[]
        {
            new { symbol = "LGT", baseAsset = "LGT", quoteAsset = "USDC", kind = "perp", status = "active", marketId = 71, priceDecimals = 2, sizeDecimals = 3 }
        });
        await ExchangeStandIn.Feed("lighter", "trades", new { symbol = "LGT", trades = new[] { new { time = 1_700_000_000_000L, buy = true, price = 12.5m, size = 4m } } });
        var ecc = MarketDataHost.Ecc();
        var availability = MarketDataHost.Availability(ecc);
        var client = new LighterMarketDataClient(NullLogger<LighterMarketDataClient>.Instance, availability, ecc);
        var info = new ExchangeInfoService(MarketDataHost.Configuration(), availability,
            [new LighterInfoSubService(availability, client, NullLogger<LighterInfoSubService>.Instance)], NullLogger<ExchangeInfoService>.Instance);

        await info.Initialize();
        // Lighter pairs are keyed by market id, so the fed marketId 71 becomes symbol "71".
        var pair = Assert.Single(info.GetAllCurrencyPairs(CommonExchangeType.Lighter), p => p.Symbol == "71");
        // "perp" maps to Futures, the base asset comes back lowercase, and priceDecimals 2 gives a
        // tick of 0.01.
        Assert.Equal((MarketType.Futures, "lgt", 0.01m), (pair.MarketType, pair.BaseAsset, pair.TickSize));

        var ticks = new LighterTradeTicksSubService(client, null!, NullLogger<ExchangeTradeTicksService>.Instance);
        var history = await ticks.GetAggregatedTradeHistoryAsync(pair, null, useAggTrades: false, CancellationToken.None);
        Assert.Equal((12.5m, 4m), (Assert.Single(history).Price, history[0].Quantity));

        // Continuations run asynchronously, so completing from the trade callback never runs the
        // test's awaits on the stream's thread.
        var subscribed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var live = new TaskCompletionSource<GenericTradeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var stop = new CancellationTokenSource();
        _ = ticks.BeginUpdatingTradeTicksAsync(pair, trades =>
        {
            // The first callback shows the stream is live. The second trade is fed only after
            // that, so it can't be missed.
            subscribed.TrySetResult();
            // Only the trade at 13 with a positive quantity counts, so the earlier 12.5 trade
            // can't complete the task.
            if (trades.FirstOrDefault(t => t.Price == 13m) is { Quantity: > 0 } trade)
                live.TrySetResult(trade);
        }, stop.Token);
        await subscribed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await ExchangeStandIn.Feed("lighter", "trades", new { symbol = "LGT", trades = new[] { new { time = 1_700_000_001_000L, buy = false, price = 13m, size = 1m } } });

        Assert.Equal(1m, (await live.Task.WaitAsync(TimeSpan.FromSeconds(10))).Quantity);
        // Cancelling and clearing end the stream, so it does not outlive the test.
        stop.Cancel();
        ticks.Clear();
    }
}
