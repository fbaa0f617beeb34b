/*
 * Drives AggTradeClient's streaming subscription through a scripted CallInvoker that replays one
 * canned stream per call and records each request and its headers. The tests cover batch delivery
 * and the end-of-history callback, credential refresh and a capped number of resubscribes after an
 * Unauthenticated status, and resuming after the last delivered batch.
 */
using Grpc.Core;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using Lorvinor.Aggtrades;
using Xunit;

namespace JalbeDex.Tests.DataAccessLayer;

public class AggTradeClientTests
{
    /// <summary>Plays one scripted stream per call: envelopes, or an RPC status to fail with.</summary>
    private sealed class ScriptedInvoker(params Func<IEnumerable<StreamEnvelope>>[] calls) : CallInvoker
    {
        /// <summary>
        /// Index of the next script; each streaming call consumes one, so any call beyond the
        /// scripts given throws and fails the test.
        /// </summary>
        private int _call;
        public List<(SubscribeRequest Request, Metadata Headers)> Seen { get; } = [];

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
            Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request)
        {
            // The request is cloned so each entry keeps its fields as they were at that call, even
            // if the client reuses and changes the request object for a resubscribe.
            Seen.Add((((SubscribeRequest)(object)request!).Clone(), options.Headers!));
            var script = calls[_call++];
            // The enumerator is advanced only by MoveNext, so an exception thrown by a script
            // surfaces while the client reads the stream, after any envelopes that come before it.
            var reader = new Reader<TResponse>(script().Cast<TResponse>().GetEnumerator());
            return new AsyncServerStreamingCall<TResponse>(reader, Task.FromResult(new Metadata()), () => Status.DefaultSuccess, () => [], () => { });
        }

        private sealed class Reader<T>(IEnumerator<T> items) : IAsyncStreamReader<T>
        {
            public T Current => items.Current;
            public Task<bool> MoveNext(CancellationToken cancellationToken) => Task.FromResult(items.MoveNext());
        }

        /// <summary>
        /// Only server streaming is scripted; every other call kind throws, so a client that used
        /// one would fail the test.
        /// </summary>
        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string? host, CallOptions options) => throw new NotSupportedException();
    }

    private static StreamEnvelope Batch(long aggId)
    {
        var batch = new TradeBatch();
        batch.AggId.Add(aggId);
        batch.EventTimeMs.Add(1_700_000_000_000 + aggId);
        batch.Price.Add("100.5");
        batch.Qty.Add("2");
        batch.IsMaker.Add(true);
        return new StreamEnvelope { Batch = batch };
    }

    private static IEnumerable<StreamEnvelope> Rejected()
    {
        // Because this is an iterator, it throws on the first MoveNext rather than when called;
        // the unreachable yield break is what makes it an iterator, hence the suppressed warning.
        throw new RpcException(new Status(StatusCode.Unauthenticated, "expired"));
#pragma warning disable CS0162
        yield break;
#pragma warning restore CS0162
    }

    [Fact]
    public async Task Subscription_yields_batches_and_signals_the_end_of_history()
    {
        var invoker = new ScriptedInvoker(() =>
        [
            new StreamEnvelope { Heartbeat = new Heartbeat() },
            Batch(1),
            new StreamEnvelope { Eoh = new EndOfHistory() },
            Batch(2)
        ]);
        var client = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(invoker), new AggTradeGrpcOptions(), new Authenticator());
        var endOfHistory = new List<int>();
        var seen = new List<long>();

        await foreach (var batch in client.SubscribeAsync(CommonExchangeType.Binance, ["BTCUSDT"], 10, 20, batchSize: 500,
                           onEndOfHistory: () => endOfHistory.Add(seen.Count)))
            seen.AddRange(batch.AggId);

        Assert.Equal([1L, 2L], seen);
        // The callback records how many ids had been seen when it ran: a single entry of 1 means
        // it fired once, after batch 1 and before batch 2, and the heartbeat added nothing.
        Assert.Equal([1], endOfHistory);
        var (request, headers) = invoker.Seen.Single();
        Assert.Equal(["BTCUSDT"], request.Symbols);
        // The positional arguments 10 and 20 become the time range, and the request also carries
        // the batch size and a futures flag expected to be true.
        Assert.Equal((10L, 20L, 500u, true), (request.FromTsMs, request.ToTsMs, request.BatchSize, request.IsFutures));
        Assert.Equal("Binance", headers.GetValue("x-exchange-type"));
        Assert.Equal("token-1", headers.GetValue("authorization"));
    }

    [Fact]
    public async Task Rejected_credentials_refresh_and_resubscribe_at_most_three_times()
    {
        var authenticator = new Authenticator();
        var invoker = new ScriptedInvoker(Rejected, () => [Batch(7)]);
        var client = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(invoker), new AggTradeGrpcOptions(), authenticator);

        var seen = new List<long>();
        await foreach (var batch in client.SubscribeAsync(CommonExchangeType.Bybit, ["ETHUSDT"]))
            seen.AddRange(batch.AggId);

        Assert.Equal([7L], seen);
        Assert.Equal(1, authenticator.Refreshes);
        Assert.Equal("token-2", invoker.Seen[1].Headers.GetValue("authorization"));

        // Five rejecting scripts leave room for a fifth call, so seeing exactly four (the first
        // plus three resubscribes) shows the client stops by itself, and the loop ending without
        // an exception shows it does not rethrow.
        var alwaysRejected = new ScriptedInvoker(Rejected, Rejected, Rejected, Rejected, Rejected);
        var gaveUp = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(alwaysRejected), new AggTradeGrpcOptions(), new Authenticator());
        await foreach (var _ in gaveUp.SubscribeAsync(CommonExchangeType.Bybit, ["ETHUSDT"])) { }
        Assert.Equal(4, alwaysRejected.Seen.Count);
    }

    [Fact]
    public async Task A_resubscribe_resumes_after_the_last_batch_and_signals_the_end_of_history_once()
    {
        var endOfHistory = new StreamEnvelope { Eoh = new EndOfHistory() };
        var invoker = new ScriptedInvoker(() => new[] { Batch(1), endOfHistory }.Concat(Rejected()), () => [endOfHistory, Batch(2)]);
        var client = new AggTradeClient(new AggTradeFeed.AggTradeFeedClient(invoker), new AggTradeGrpcOptions(), new Authenticator());
        var signals = 0;

        await foreach (var _ in client.SubscribeAsync(CommonExchangeType.Binance, ["BTCUSDT"], onEndOfHistory: () => signals++)) { }

        // The first call starts from aggregate id 0 and the resubscribe from 2, one past batch 1,
        // the last id delivered before the rejection.
        Assert.Equal([0UL, 2UL], invoker.Seen.Select(s => s.Request.FromAggId));
        // The second stream repeats the end-of-history marker, yet the callback must fire only
        // once across resubscribes.
        Assert.Equal(1, signals);
    }
}
