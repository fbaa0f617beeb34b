using System.Net.Http.Json;
using Grpc.Net.Client;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.Tests.DataAccessLayer;
using Lorvinor.Aggtrades;
using Xunit;

namespace JalbeDex.Tests.Server;

/// <summary>002's AggTradeClient over a gRPC channel (as 004 builds it) against the server stand-in's feed.</summary>
public class AggTradeFeedTests(ProductServerFixture server) : IClassFixture<ProductServerFixture>
{
    private async Task Feed(string market, string symbol, params long[] aggIds)
    {
        // Each trade's time is offset by its id, and the maker flag alternates with the id's
        // parity.
        var trades = aggIds.Select(id => new { aggId = id, timeMs = 1_700_000_000_000 + id, price = "100.5", qty = "2", isMaker = id % 2 == 0 });
        (await server.Client("").PostAsJsonAsync($"test/aggtrades/Binance/{market}/{symbol}", trades)).EnsureSuccessStatusCode();
    }

    private AggTradeClient Client(JalbeDex.ApplicationCore.Services.IAuthenticator authenticator) =>
        new(new AggTradeFeed.AggTradeFeedClient(GrpcChannel.ForAddress(server.Address)), new AggTradeGrpcOptions(), authenticator);

    [Fact]
    public async Task History_comes_in_batches_then_the_end_of_history_then_the_live_tail()
    {
        var authenticator = await SessionTests.SignedIn(server, "aggtrades@example.test");
        await Feed("futures", "BTCUSDT", 1, 2, 3);
        await Feed("spot", "BTCUSDT", 4);
        var batches = new List<long[]>();
        // -1 stays if the end of history is never signalled.
        var endOfHistoryAfter = -1;
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        // fromAggId 2 skips trade 1, and batchSize 1 puts one history trade in each batch. The
        // spot trade 4 must never appear.
        await foreach (var batch in Client(authenticator).SubscribeAsync(CommonExchangeType.Binance, ["BTCUSDT"], fromAggId: 2, batchSize: 1,
                           includeLive: true, onEndOfHistory: () => endOfHistoryAfter = batches.Count, ct: stop.Token))
        {
            batches.Add(batch.AggId.ToArray());
            if (batches.Count == 2)
                await Feed("futures", "BTCUSDT", 5, 6);
            if (batches.Count == 3)
                break;
        }

        Assert.Equal([[2L], [3L], [5L, 6L]], batches);
        // The end of history is signalled after the two history batches and before the live one.
        Assert.Equal(2, endOfHistoryAfter);
    }

    [Fact]
    public async Task A_rejected_token_is_refreshed_and_the_subscription_reopened()
    {
        var authenticator = await SessionTests.SignedIn(server, "aggtrades-refresh@example.test");
        await Feed("spot", "ETHUSDT", 10);
        // This token is replaced with one the server rejects; the client has to refresh it and
        // reopen the subscription to get trade 10.
        authenticator.User.AuthorizationToken = "expired";

        var seen = new List<long>();
        // With includeLive false the stream ends after the history, so the loop needs no
        // cancellation.
        await foreach (var batch in Client(authenticator).SubscribeAsync(CommonExchangeType.Binance, ["ETHUSDT"], includeLive: false, isFutures: false))
            seen.AddRange(batch.AggId);

        Assert.Equal([10L], seen);
        Assert.NotEqual("expired", authenticator.User.AuthorizationToken);
    }
}
