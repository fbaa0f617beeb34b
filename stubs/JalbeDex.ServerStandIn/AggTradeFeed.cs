// Stand-in for the product server's aggregated-trades feed: the gRPC service lorvinor.aggtrades.AggTradeFeed
// with its one server-streaming call Subscribe, as 002's AggTradeFeed.AggTradeFeedClient calls it (same
// method path, protobuf wire format of 002's SubscribeRequest and StreamEnvelope/TradeBatch/EndOfHistory).
// It streams the trades it holds, which are none until a test feeds some (TestRoutes); no fixed data.
using System.Collections.Concurrent;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Grpc.AspNetCore.Server.Model;
using Grpc.Core;

namespace JalbeDex.ServerStandIn;

public sealed class AggTrade
{
    public required long AggId { get; init; }
    public required long TimeMs { get; init; }
    public required string Price { get; init; }
    public required string Qty { get; init; }
    public bool IsMaker { get; init; }
}

/// <summary>
/// Trades per (exchange, market, symbol), kept in aggregate-id order; a feed also reaches the open
/// subscriptions that asked for the live tail.
/// </summary>
public sealed class AggTradeStore
{
    private readonly ConcurrentDictionary<(string Exchange, bool IsFutures, string Symbol), List<AggTrade>> _trades = new();

    public event Action<(string Exchange, bool IsFutures, string Symbol), IReadOnlyList<AggTrade>>? Fed;

    private static (string, bool, string) Key(string exchange, bool isFutures, string symbol) =>
        (exchange.ToUpperInvariant(), isFutures, symbol.ToUpperInvariant());

    public void Add(string exchange, bool isFutures, string symbol, IReadOnlyList<AggTrade> trades)
    {
        var key = Key(exchange, isFutures, symbol);
        var list = _trades.GetOrAdd(key, _ => new List<AggTrade>());
        lock (list)
        {
            list.AddRange(trades);
            list.Sort((a, b) => a.AggId.CompareTo(b.AggId));
        }
        Fed?.Invoke(key, trades);
    }

    public List<AggTrade> Snapshot(string exchange, bool isFutures, string symbol)
    {
        if (!_trades.TryGetValue(Key(exchange, isFutures, symbol), out var list))
            return [];
        lock (list)
            return list.ToList();
    }

    public static bool Matches((string Exchange, bool IsFutures, string Symbol) key, string exchange, bool isFutures, string symbol) =>
        key == Key(exchange, isFutures, symbol);
}

/// <summary>The fields of 002's SubscribeRequest (field numbers 1-7).</summary>
public sealed class AggTradeSubscription
{
    public List<string> Symbols { get; } = [];
    public long FromTsMs { get; private set; }
    public long ToTsMs { get; private set; }
    public ulong FromAggId { get; private set; }
    public uint BatchSize { get; private set; }
    public bool IncludeLive { get; private set; }
    public bool IsFutures { get; private set; }

    public static AggTradeSubscription Parse(byte[] data)
    {
        var request = new AggTradeSubscription();
        var input = new CodedInputStream(data);
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            switch (tag)
            {
                case 10: request.Symbols.Add(input.ReadString()); break;
                case 16: request.FromTsMs = input.ReadInt64(); break;
                case 24: request.ToTsMs = input.ReadInt64(); break;
                case 32: request.FromAggId = input.ReadUInt64(); break;
                case 40: request.BatchSize = input.ReadUInt32(); break;
                case 48: request.IncludeLive = input.ReadBool(); break;
                case 56: request.IsFutures = input.ReadBool(); break;
                default: input.SkipLastField(); break;
            }
        }
        return request;
    }

    public bool Wants(AggTrade trade) =>
        (FromTsMs == 0 || trade.TimeMs >= FromTsMs) && (ToTsMs == 0 || trade.TimeMs <= ToTsMs) &&
        (FromAggId == 0 || trade.AggId >= (long)FromAggId);
}

/// <summary>
/// One StreamEnvelope on the wire: a TradeBatch (field 1, repeated agg_id, event_time_ms, price, qty,
/// is_maker) or an EndOfHistory marker (field 3).
/// </summary>
public sealed class AggTradeEnvelope
{
    private readonly IReadOnlyList<AggTrade>? _batch;

    private AggTradeEnvelope(IReadOnlyList<AggTrade>? batch) => _batch = batch;

    public static AggTradeEnvelope Batch(IReadOnlyList<AggTrade> trades) => new(trades);
    public static readonly AggTradeEnvelope EndOfHistory = new(null);

    public byte[] ToByteArray()
    {
        using var stream = new MemoryStream();
        var output = new CodedOutputStream(stream);
        if (_batch is null)
        {
            output.WriteTag(3, WireFormat.WireType.LengthDelimited);
            output.WriteLength(0);
        }
        else
        {
            RepeatedField<long> aggIds = [.. _batch.Select(t => t.AggId)], times = [.. _batch.Select(t => t.TimeMs)];
            RepeatedField<string> prices = [.. _batch.Select(t => t.Price)], qtys = [.. _batch.Select(t => t.Qty)];
            RepeatedField<bool> makers = [.. _batch.Select(t => t.IsMaker)];
            var (idCodec, timeCodec, priceCodec, qtyCodec, makerCodec) =
                (FieldCodec.ForInt64(10), FieldCodec.ForInt64(18), FieldCodec.ForString(26), FieldCodec.ForString(34), FieldCodec.ForBool(42));
            output.WriteTag(1, WireFormat.WireType.LengthDelimited);
            output.WriteLength(aggIds.CalculateSize(idCodec) + times.CalculateSize(timeCodec) + prices.CalculateSize(priceCodec) +
                               qtys.CalculateSize(qtyCodec) + makers.CalculateSize(makerCodec));
            aggIds.WriteTo(output, idCodec);
            times.WriteTo(output, timeCodec);
            prices.WriteTo(output, priceCodec);
            qtys.WriteTo(output, qtyCodec);
            makers.WriteTo(output, makerCodec);
        }
        output.Flush();
        return stream.ToArray();
    }
}

/// <summary>
/// Subscribe: needs an access token signed here in the "authorization" header (else Unauthenticated) and
/// the exchange in "x-exchange-type"; sends the held trades of the asked symbols and market within the
/// bounds (0 = unbounded) in batches of batch_size (0 = one batch), then EndOfHistory; with include_live
/// it goes on with the trades fed afterwards until the client cancels, otherwise the stream ends.
/// </summary>
[BindServiceMethod(typeof(AggTradeFeedService), nameof(BindService))]
public class AggTradeFeedService(AggTradeStore store, AccountStore accounts, TokenIssuer tokens)
{
    private static readonly Method<AggTradeSubscription, AggTradeEnvelope> SubscribeMethod = new(
        MethodType.ServerStreaming, "lorvinor.aggtrades.AggTradeFeed", "Subscribe",
        Marshallers.Create<AggTradeSubscription>(_ => throw new NotSupportedException(), AggTradeSubscription.Parse),
        Marshallers.Create<AggTradeEnvelope>(envelope => envelope.ToByteArray(), _ => throw new NotSupportedException()));

    public static void BindService(ServiceBinderBase binder, AggTradeFeedService? service) =>
        binder.AddMethod(SubscribeMethod, (ServerStreamingServerMethod<AggTradeSubscription, AggTradeEnvelope>?)null);

    // Virtual: the gRPC binder takes a handler whose base definition is on the bound type.
    public virtual async Task Subscribe(AggTradeSubscription request, IServerStreamWriter<AggTradeEnvelope> responses, ServerCallContext context)
    {
        var token = context.RequestHeaders.GetValue("authorization");
        if (token is not null && token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            token = token[7..];
        if (accounts.FindById(tokens.Validate(token)) is null)
            throw new RpcException(new Status(StatusCode.Unauthenticated, "invalid or expired token"));
        var exchange = context.RequestHeaders.GetValue("x-exchange-type");
        if (string.IsNullOrEmpty(exchange))
            throw new RpcException(new Status(StatusCode.InvalidArgument, "x-exchange-type header is required"));

        // Live trades fed while the history is sent wait here; the last aggregate id sent per symbol keeps
        // any trade from going out twice.
        var live = System.Threading.Channels.Channel.CreateUnbounded<(string Symbol, IReadOnlyList<AggTrade> Trades)>();
        var lastSent = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        void OnFed((string Exchange, bool IsFutures, string Symbol) key, IReadOnlyList<AggTrade> trades)
        {
            if (request.Symbols.Any(symbol => AggTradeStore.Matches(key, exchange, request.IsFutures, symbol)))
                live.Writer.TryWrite((key.Symbol, trades));
        }
        if (request.IncludeLive)
            store.Fed += OnFed;
        try
        {
            var history = request.Symbols.SelectMany(symbol => store.Snapshot(exchange, request.IsFutures, symbol).Select(t => (Symbol: symbol, Trade: t)))
                                 .Where(x => request.Wants(x.Trade)).OrderBy(x => x.Trade.TimeMs).ThenBy(x => x.Trade.AggId).ToList();
            var batchSize = request.BatchSize == 0 ? Math.Max(history.Count, 1) : (int)Math.Min(request.BatchSize, int.MaxValue);
            foreach (var batch in history.Chunk(batchSize))
                await responses.WriteAsync(AggTradeEnvelope.Batch(batch.Select(x => x.Trade).ToList()));
            foreach (var (symbol, trade) in history)
                lastSent[symbol] = Math.Max(lastSent.GetValueOrDefault(symbol, long.MinValue), trade.AggId);
            await responses.WriteAsync(AggTradeEnvelope.EndOfHistory);
            if (!request.IncludeLive)
                return;

            await foreach (var (symbol, trades) in live.Reader.ReadAllAsync(context.CancellationToken))
            {
                var last = lastSent.GetValueOrDefault(symbol, long.MinValue);
                var fresh = trades.Where(t => t.AggId > last && request.Wants(t)).OrderBy(t => t.AggId).ToList();
                if (fresh.Count == 0)
                    continue;
                await responses.WriteAsync(AggTradeEnvelope.Batch(fresh));
                lastSent[symbol] = fresh[^1].AggId;
            }
        }
        catch (OperationCanceledException) when (context.CancellationToken.IsCancellationRequested)
        {
            // The client ended the subscription.
        }
        finally
        {
            store.Fed -= OnFed;
        }
    }
}
