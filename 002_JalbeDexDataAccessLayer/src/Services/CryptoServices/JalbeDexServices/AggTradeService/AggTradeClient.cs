#nullable disable
using System.Net.Http;
using System.Runtime.CompilerServices;
using Grpc.Core;
using Lorvinor.Aggtrades;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using VkHeaders = JalbeDex.ApplicationCore.Primitives.Constants.VkHeaders;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;

/// <summary>
/// Reconnecting client around the auto-generated <c>AggTradeFeed</c> gRPC stub.
/// Yields every <see cref="TradeBatch"/> on the stream and restarts the RPC
/// after refreshing the session when the server rejects the credentials.
/// </summary>
public sealed class AggTradeClient
{
    #region fields

    private readonly Lorvinor.Aggtrades.AggTradeFeed.AggTradeFeedClient _client;
    private readonly AggTradeGrpcOptions _opts;
    private readonly ApplicationCore.Services.IAuthenticator _authenticator;

    /// <summary>
    /// The exchanges the feed is expected to serve.
    /// </summary>
    private static readonly List<CommonExchangeType> _supported =
    [
        CommonExchangeType.Binance, CommonExchangeType.Bybit, CommonExchangeType.OKX,
        CommonExchangeType.Mexc, CommonExchangeType.HTX, CommonExchangeType.CryptoCom,
        CommonExchangeType.Gate, CommonExchangeType.Aster,
        CommonExchangeType.Coinbase, CommonExchangeType.Upbit
    ];

    #endregion


    #region properties

    public bool IsExchangeSupported(CommonExchangeType exchangeType) => _supported.Contains(exchangeType);

    #endregion

    #region constructor

    public AggTradeClient(Lorvinor.Aggtrades.AggTradeFeed.AggTradeFeedClient client,
                          AggTradeGrpcOptions opts,
                          ApplicationCore.Services.IAuthenticator authenticator)
    {
        _client = client;
        _opts = opts;
        _authenticator = authenticator;
    }

    #endregion

    /// <summary>
    /// Subscribes to the feed, yielding decoded <see cref="TradeBatch"/> messages
    /// until <paramref name="ct"/> fires or the stream ends. Intended as a low-level
    /// building block — consumers map the protobuf rows onto their own types.
    ///
    /// Lifecycle:
    ///  - envelopes without a batch (unset or heartbeat) are dropped and never
    ///    reach the caller;
    ///  - the first <see cref="EndOfHistory"/> envelope invokes
    ///    <paramref name="onEndOfHistory"/> (if any) at that boundary;
    ///  - when the server answers <c>Unauthenticated</c> or <c>PermissionDenied</c>,
    ///    the session is refreshed and the subscription reopened after the last batch
    ///    yielded, at most three times;
    ///  - a clean end of stream, any other RPC or I/O failure, or a disposed channel
    ///    ends the sequence.
    /// </summary>
    public async IAsyncEnumerable<TradeBatch> SubscribeAsync(
        CommonExchangeType exchangeType,
        IEnumerable<string> symbols,
        long fromTsMs = 0,
        long toTsMs = 0,
        ulong fromAggId = 0,
        int? batchSize = null,
        bool? includeLive = null,
        Action onEndOfHistory = null,
        bool isFutures = true,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Zero for fromTsMs, toTsMs and fromAggId is passed through unchanged, so the server
        // decides what an unset bound means. A negative batchSize wraps in the uint cast, so -1
        // becomes 4294967295.
        var req = new SubscribeRequest
        {
            FromTsMs = fromTsMs,
            ToTsMs = toTsMs,
            FromAggId = fromAggId,
            BatchSize = (uint)(batchSize ?? _opts.DefaultBatchSize),
            IncludeLive = includeLive ?? _opts.IncludeLiveByDefault,
            IsFutures = isFutures
        };
        // The request is built once and reused by every reconnect; each batch yielded moves its
        // FromAggId past that batch, so a retry resumes after the last batch yielded.
        req.Symbols.AddRange(symbols);

        var aggregateTradesType = exchangeType.ToString();

        // Counts credential rejections across reconnects. It is never reset, so at most three
        // refresh-and-resubscribe rounds happen over the whole enumeration, and the fourth
        // rejection ends it.
        var streamErrorCount = 0;
        while (!ct.IsCancellationRequested)
        {
            bool reconnectableError = false;
            AsyncServerStreamingCall<StreamEnvelope> call = null;
            IAsyncEnumerator<StreamEnvelope> stream = null;
            try
            {
                // Headers are rebuilt on each attempt so the token read after Refresh is the one
                // sent on the next subscription.
                var headers = new Grpc.Core.Metadata();
                headers.Add(VkHeaders.AggTradeExchangeType, aggregateTradesType);
                headers.Add(VkHeaders.AuthorizationHeader, _authenticator.User.AuthorizationToken);

                try
                {
                    call = _client.Subscribe(req, headers, cancellationToken: ct);
                }
                // The channel behind the stub is gone: nothing left to subscribe on.
                catch (ObjectDisposedException)
                {
                    yield break;
                }

                stream = call.ResponseStream.ReadAllAsync(ct).GetAsyncEnumerator(ct);
                while (!ct.IsCancellationRequested)
                {
                    StreamEnvelope envelope;
                    try
                    {
                        // Clean end of stream: everything has been yielded.
                        if (!await stream.MoveNextAsync().ConfigureAwait(false))
                            yield break;

                        envelope = stream.Current;
                    }
                    // Our own cancellation token fired (app/process shutdown): stop yielding.
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        yield break;
                    }
                    // Rejected credentials: refresh the session and reconnect.
                    catch (Grpc.Core.RpcException ex) when (ex.StatusCode == Grpc.Core.StatusCode.Unauthenticated ||
                                                            ex.StatusCode == Grpc.Core.StatusCode.PermissionDenied)
                    {
                        reconnectableError = true;
                        // The break leaves only the read loop. The finally block disposes the
                        // stream and call before the outer loop decides whether to reconnect.
                        break;
                    }
                    catch (Grpc.Core.RpcException)
                    {
                        yield break;
                    }
                    catch (System.IO.IOException)
                    {
                        yield break;
                    }

                    switch (envelope.PayloadCase)
                    {
                        case StreamEnvelope.PayloadOneofCase.Batch:
                            if (envelope.Batch.AggId.Count > 0)
                                req.FromAggId = (ulong)envelope.Batch.AggId[^1] + 1;
                            yield return envelope.Batch;
                            break;

                        // The handover is only signalled once the server sends this marker, and
                        // the callback runs on the enumerating thread before the next read.
                        case StreamEnvelope.PayloadOneofCase.Eoh:
                            // History range drained: everything after this is
                            // the live tail. Let the consumer hand over to live
                            // ingestion at this boundary.
                            onEndOfHistory?.Invoke();
                            // A resubscribe sends the marker again; the boundary is signalled once.
                            onEndOfHistory = null;
                            break;

                        // The continue goes straight to the next read. The break in the other
                        // cases has the same effect, since the switch is the last statement.
                        default:
                            // Unset or heartbeat — nothing to yield.
                            continue;
                    }
                }
            }
            finally
            {
                // Disposal failures are swallowed so a broken stream cannot replace the exception
                // or early exit that is already unwinding.
                if (stream != null)
                {
                    try
                    {
                        await stream.DisposeAsync().ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    call?.Dispose();
                }
                catch
                {
                }
            }

            // Reached only after the read loop exits, either through the credential break or
            // because ct was cancelled. Cancellation leaves reconnectableError false, so it ends
            // here.
            if (!reconnectableError)
                yield break;

            // With the three-retry cap, four failed attempts mean: attempt 1 rejected (count 1,
            // refresh), 2 (2), 3 (3), 4 (4 > 3, stop).
            streamErrorCount++;
            if (streamErrorCount > 3)
                yield break;

            // Refresh is awaited without ct, so a shutdown during the refresh is noticed only at
            // the next loop check.
            await _authenticator.Refresh();
        }
    }

    /// <summary>
    /// Advances <paramref name="stream"/>, returning false instead of throwing when the
    /// stream ends or fails. An <c>Unauthenticated</c> status refreshes the session first.
    /// </summary>
    private async ValueTask<bool> TryMoveNextAsync(IAsyncEnumerator<StreamEnvelope> stream, CancellationToken ct)
    {
        try
        {
            return await stream.MoveNextAsync().ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return false;
        }
        catch (Grpc.Core.RpcException ex)
        {
            if (ex.StatusCode == Grpc.Core.StatusCode.Unauthenticated)
                await _authenticator.Refresh();

            return false;
        }
        catch (System.IO.IOException)
        {
            return false;
        }
        catch
        {
            return false;
        }
    }
}
