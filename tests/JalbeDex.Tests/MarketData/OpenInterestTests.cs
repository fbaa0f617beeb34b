using System.Collections.Concurrent;
using Binance.Net.Clients;
using Binance.Net.Enums;
using CryptoExchange.Net.StandIn;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;
using JalbeDex.Presentation.HostBuilders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.MarketData;

/// <summary>OpenInterestService over the Binance gateway: the open positions the stand-in exchange holds are the open interest, recorded as they change.</summary>
public class OpenInterestTests
{
    [Fact]
    public async Task A_subscription_has_the_current_open_interest_at_once_and_polls_its_changes_until_disposed()
    {
        await TradeAsync("OIUSDT", 3m);
        // The service polls every 20 ms, so a change shows within the test's wait.
        var service = new OpenInterestService([new BinanceOpenInterestGateway(MarketDataHost.Ecc())], NullLogger<OpenInterestService>.Instance, TimeSpan.FromMilliseconds(20));
        var updates = new ConcurrentQueue<OpenInterestPoint>();

        // Current is filled when SubscribeAsync returns, before any poll.
        var subscription = await service.SubscribeAsync(Pair("OIUSDT", MarketType.Futures), "5m", updates.Enqueue);
        var first = subscription.Current?.OpenInterest;
        // Buying 2 more on top of the 3 raises the open interest to 5.
        await TradeAsync("OIUSDT", 2m);
        // This waits at most 200 × 10 ms.
        for (var i = 0; i < 200 && !updates.Any(u => u.OpenInterest == 5m); i++)
            await Task.Delay(10);
        await subscription.DisposeAsync();

        Assert.Equal(3m, first);
        // Exactly one update carries 5, and it must be the last one queued.
        var latest = Assert.Single(updates, u => u.OpenInterest == 5m && u == updates.Last());
        // The bucket starts on a five-minute boundary, e.g. 12:35:00, never 12:37:00.
        Assert.Equal(0, latest.BucketTimestampUtc.Ticks % TimeSpan.FromMinutes(5).Ticks);
        // The point's own time lies within the five minutes its bucket starts.
        Assert.InRange(latest.TimestampUtc - latest.BucketTimestampUtc, TimeSpan.Zero, TimeSpan.FromMinutes(5));
        // Disposing the subscription drops the pair's current value.
        Assert.Null(service.GetCurrent(Pair("OIUSDT", MarketType.Futures)));
    }

    [Fact]
    public async Task A_subscription_left_while_its_history_loads_does_not_keep_the_next_one_from_polling()
    {
        await TradeAsync("OILUSDT", 3m);
        var gateway = new SlowFirstHistory(new BinanceOpenInterestGateway(MarketDataHost.Ecc()));
        var service = new OpenInterestService([gateway], NullLogger<OpenInterestService>.Instance, TimeSpan.FromMilliseconds(20));
        using var leaving = new CancellationTokenSource();

        var first = service.SubscribeAsync(Pair("OILUSDT", MarketType.Futures), "5m", cancellationToken: leaving.Token);
        // Cancelling only after the history request has started makes the cancel land while the
        // history is loading.
        await gateway.HistoryRequested.Task.WaitAsync(TimeSpan.FromSeconds(10));
        leaving.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => first);

        // The second subscription must still load and poll after the first was abandoned mid-load.
        // SlowFirstHistory stalls only the first request.
        await using var second = await service.SubscribeAsync(Pair("OILUSDT", MarketType.Futures), "5m");
        Assert.Equal(3m, second.Current?.OpenInterest);
    }

    [Fact]
    public async Task History_has_a_point_a_period_with_the_open_interest_and_its_value_as_the_period_ends()
    {
        // Buying 3 and selling 1 at 5 leaves 2 open, worth 2 × 5 = 10.
        await TradeAsync("OIHUSDT", 3m, -1m);
        var service = new OpenInterestService([new BinanceOpenInterestGateway(MarketDataHost.Ecc())], NullLogger<OpenInterestService>.Instance);

        var history = await service.GetHistoryAsync(Pair("OIHUSDT", MarketType.Futures), "1d");

        var point = Assert.Single(history);
        // A daily bucket starts at today's UTC midnight.
        Assert.Equal((DateTime.UtcNow.Date, 2m, 10m), (point.BucketTimestampUtc, point.OpenInterest, point.OpenInterestValue));
    }

    [Fact]
    public async Task The_programs_container_gives_an_open_interest_service_that_answers_for_Binance()
    {
        await TradeAsync("OIAPPUSDT", 4m);
        using var host = Host.CreateDefaultBuilder().AddServices().Build();

        var service = host.Services.GetRequiredService<IOpenInterestService>();
        await using var subscription = await service.SubscribeAsync(Pair("OIAPPUSDT", MarketType.Futures), "5m");

        Assert.Equal(4m, subscription.Current?.OpenInterest);
    }

    [Fact]
    public async Task Spot_pairs_and_unknown_intervals_are_refused_and_one_minute_has_no_history()
    {
        var service = new OpenInterestService([new BinanceOpenInterestGateway(MarketDataHost.Ecc())], NullLogger<OpenInterestService>.Instance);

        // Spot pairs throw NotSupportedException, "3m" throws ArgumentOutOfRangeException, and
        // "1m" is accepted but returns no history.
        await Assert.ThrowsAsync<NotSupportedException>(() => service.GetHistoryAsync(Pair("OIUSDT", MarketType.Spot), "5m"));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.GetHistoryAsync(Pair("OIUSDT", MarketType.Futures), "3m"));
        Assert.Empty(await service.GetHistoryAsync(Pair("OIUSDT", MarketType.Futures), "1m"));
    }

    /// <summary>Market orders of the stand-in account on a Binance futures symbol last traded at 5 (a negative quantity sells).</summary>
    private static async Task TradeAsync(string symbol, params decimal[] quantities)
    {
        var futures = StandInExchange.Get("Binance").Market("UsdFutures");
        // The base asset is the symbol minus its last four characters: "OIUSDT" gives "OI".
        futures.AddInstrument(new StandInInstrument { Symbol = symbol, BaseAsset = symbol[..^4], QuoteAsset = "USDT" });
        futures.SetLastPrice(symbol, 5m);
        foreach (var quantity in quantities)
            await new BinanceRestClient().UsdFuturesApi.Trading.PlaceOrderAsync(symbol, quantity > 0 ? OrderSide.Buy : OrderSide.Sell, FuturesOrderType.Market,
                Math.Abs(quantity));
    }

    /// <summary>The gateway given, whose first history request waits until its caller gives up.</summary>
    private sealed class SlowFirstHistory(IExchangeOpenInterestGateway gateway) : IExchangeOpenInterestGateway
    {
        /// <summary>
        /// Continuations run asynchronously, so the test's await does not resume inline inside
        /// TrySetResult in GetHistoryAsync.
        /// </summary>
        public TaskCompletionSource HistoryRequested { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public CommonExchangeType ExchangeType => gateway.ExchangeType;

        public bool Supports(CurrencyPair currencyPair) => gateway.Supports(currencyPair);

        public async Task<IReadOnlyList<OpenInterestPoint>> GetHistoryAsync(CurrencyPair currencyPair, string interval, CancellationToken cancellationToken = default)
        {
            // TrySetResult succeeds only once, so only the first call waits. An infinite delay
            // ends only when the token is cancelled, and then it throws.
            if (HistoryRequested.TrySetResult())
                await Task.Delay(Timeout.Infinite, cancellationToken);
            return await gateway.GetHistoryAsync(currencyPair, interval, cancellationToken);
        }

        public Task<OpenInterestPoint?> GetCurrentAsync(CurrencyPair currencyPair, CancellationToken cancellationToken = default)
            => gateway.GetCurrentAsync(currencyPair, cancellationToken);
    }

    private static CurrencyPair Pair(string symbol, MarketType marketType) => new()
    {
        Symbol = symbol, BaseAsset = symbol[..^4], QuoteAsset = "USDT", ExchangeType = CommonExchangeType.Binance, MarketType = marketType,
        Status = CommonSymbolStatus.Trading,
    };
}
