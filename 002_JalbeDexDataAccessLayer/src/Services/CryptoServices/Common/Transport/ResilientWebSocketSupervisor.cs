/*
 * Keeps one client WebSocket to a fixed URI connected while any subscription exists. Each connect
 * replays every subscription's subscribe payload, and every received JSON message goes to all
 * subscription handlers. Start runs RunAsync in the background: it waits for a subscription,
 * connects, runs the receive loop, then reconnects after an exponential backoff with jitter.
 * During the receive loop, a periodic heartbeat sends the stored ping message once the link has
 * been idle long enough. Incoming messages whose op is ping get the stored pong message. All sends
 * share one semaphore, and StopAsync or Dispose cancel the shared token source and tear the socket
 * down.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common.Transport;
public sealed partial class ResilientWebSocketSupervisor : IDisposable
{
    /// <summary>
    /// Both texts are parsed once into the JsonDocuments below and serialized again on every send.
    /// </summary>
    private static readonly string PingJson = Encoding.UTF8.GetString(new byte[] { 123, 34, 112, 111, 110, 103, 34, 58, 34, 112, 105, 110, 103, 34, 125 });
    private static readonly string PongJson = Encoding.UTF8.GetString(new byte[] { 123, 34, 112, 111, 110, 103, 34, 58, 34, 112, 111, 110, 103, 34, 125 });
    private readonly Uri _uri;
    private readonly ILogger _logger;
    /// <summary>
    /// Ids compare case-insensitively, so ids differing only in case replace each other; the values
    /// are walked on every connect and every dispatched message.
    /// </summary>
    private readonly ConcurrentDictionary<string, WsSubscriptionDefinition> _subscriptions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// ClientWebSocket allows one outstanding send at a time, and sends come at once from pong
    /// replies, the heartbeat task and public callers.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Each receive is cancelled after this long without a complete message, which makes RunAsync
    /// reconnect; it exceeds the heartbeat interval, so at least one heartbeat tick happens first.
    /// </summary>
    private readonly TimeSpan _receiveTimeout = TimeSpan.FromSeconds(40);
    private readonly TimeSpan _heartbeatInterval = TimeSpan.FromSeconds(15);
    private readonly TimeSpan _idleTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Example: 250 ms doubled per attempt gives 500, 1000, 2000 and 4000 ms, then 8000 capped to
    /// 6000 ms, plus 0 to 249 ms of jitter.
    /// </summary>
    private readonly TimeSpan _baseBackoff = TimeSpan.FromMilliseconds(250);
    private readonly TimeSpan _maxBackoff = TimeSpan.FromSeconds(6);
    /// <summary>
    /// Used both as the socket buffer size and as the receive array; longer messages are assembled
    /// across several reads.
    /// </summary>
    private readonly int _bufferSize = 1024 * 256;
    private readonly JsonDocument _pingMessage = JsonDocument.Parse(PingJson);
    private readonly JsonDocument _pongMessage = JsonDocument.Parse(PongJson);
    private IWebProxy? _proxy;
    private ClientWebSocket? _socket;
    private CancellationTokenSource? _cts;
    private Task? _runTask;
    private long _lastConnectedAt;
    /// <summary>
    /// Unix milliseconds, read and written through Interlocked because the heartbeat task reads it
    /// while the receive loop writes it.
    /// </summary>
    private long _lastMessageAt;
    /// <summary>
    /// Counts consecutive failed cycles for the backoff; reset when a receive loop ends normally or
    /// no subscriptions remain.
    /// </summary>
    private int _reconnectAttempt;
    /// <summary>
    /// Lets ReportConnectionError log a repeat of the same failure at debug level instead of as a
    /// warning.
    /// </summary>
    private string? _lastErrorSignature;
    /// <summary>
    /// Completed when a subscription is added, which wakes WaitForSubscriptionsAsync; asynchronous
    /// continuations keep that loop from running inline on the caller's thread.
    /// </summary>
    private TaskCompletionSource _subscriptionSignal = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public ResilientWebSocketSupervisor(Uri uri, ILogger logger, IWebProxy? proxy = null)
    {
        _uri = uri;
        _logger = logger;
        _proxy = proxy;
    }

    /// <summary>
    /// Takes effect only at the next ConnectAsync, which copies the proxy into a new socket's
    /// options.
    /// </summary>
    public void SetProxy(IWebProxy? proxy)
    {
        _proxy = proxy;
    }

    /// <summary>
    /// Stores, signals a waiting run loop, and sends the subscribe payload now if a socket is open;
    /// otherwise ConnectAsync sends it on the next connect. The send is not awaited, and its faults
    /// are only logged.
    /// </summary>
    public void AddOrUpdateSubscription(WsSubscriptionDefinition definition)
    {
        _subscriptions[definition.Id] = definition;
        // Read volatilely because WaitForSubscriptionsAsync may swap in a new signal.
        Volatile.Read(ref _subscriptionSignal).TrySetResult();
        ObserveFault(SubscribeAsync(definition, CancellationToken.None), "Subscribe " + definition.Id);
    }

    /// <summary>
    /// The unsubscribe payload is sent only when a socket is open; removing the last subscription
    /// leaves the current connection up until it ends.
    /// </summary>
    public async Task RemoveSubscriptionAsync(string id, CancellationToken ct = default(CancellationToken))
    {
        if (_subscriptions.TryRemove(id, out WsSubscriptionDefinition? removed) && !string.IsNullOrWhiteSpace(removed.UnsubscribePayload))
        {
            await SendTextAsync(removed.UnsubscribePayload, ct).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// A new run starts only when none exists or the previous one has finished, and it gets a fresh
    /// token source.
    /// </summary>
    public void Start()
    {
        Task? task = _runTask;
        if (task == null || task.IsCompleted)
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            _runTask = Task.Run(RunWithCurrentToken);
        }
    }

    /// <summary>
    /// The socket is closed whether or not the run loop ended by cancellation.
    /// </summary>
    public async Task StopAsync()
    {
        try
        {
            _cts?.Cancel();
            if (_runTask != null)
            {
                await _runTask.ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            await CloseSocketAsync().ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// The signature is the base exception's type plus its message. A new signature logs a warning;
    /// a repeat logs at debug with the failure count including this one. For example, the second
    /// identical failure logs attempt 2.
    /// </summary>
    private void ReportConnectionError(Exception error)
    {
        Exception baseException = error.GetBaseException();
        string signature = baseException.GetType().FullName + ": " + baseException.Message;
        if (signature == _lastErrorSignature)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(_logger, error, "WebSocket connection to {Uri} failed again (attempt {Attempt})", _uri, _reconnectAttempt + 1);
            return;
        }
        _lastErrorSignature = signature;
        Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, error, "WebSocket connection to {Uri} failed", _uri);
    }

    /// <summary>
    /// Exchange detaches the socket, so only one caller closes and disposes it; the close handshake
    /// is limited to 2 seconds, its errors are ignored, and disposal always happens.
    /// </summary>
    private async Task CloseSocketAsync()
    {
        ClientWebSocket? ws = Interlocked.Exchange(ref _socket, null);
        if (ws == null)
        {
            return;
        }
        try
        {
            if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
            {
                using CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(2.0));
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", cts.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        catch
        {
        }
        finally
        {
            ws.Dispose();
        }
    }

    /// <summary>
    /// A new socket is built for every connection. It is published only after ConnectAsync
    /// succeeds, so sends made earlier are dropped by SendTextAsync.
    /// </summary>
    private async Task ConnectAsync(CancellationToken ct)
    {
        await CloseSocketAsync().ConfigureAwait(continueOnCapturedContext: false);
        ClientWebSocket ws = new ClientWebSocket();
        ws.Options.SetBuffer(_bufferSize, _bufferSize);
        ws.Options.Proxy = _proxy;
        await ws.ConnectAsync(_uri, ct).ConfigureAwait(continueOnCapturedContext: false);
        _socket = ws;
        // Both timestamps start at connect time, so the heartbeat's idle time is measured from the
        // connect.
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Interlocked.Exchange(ref _lastConnectedAt, now);
        Interlocked.Exchange(ref _lastMessageAt, now);
        foreach (WsSubscriptionDefinition subscription in _subscriptions.Values)
        {
            await SendTextAsync(subscription.SubscribePayload, ct).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Each cycle either ends in cancellation or closes the socket and, while subscriptions remain,
    /// waits a backoff delay before reconnecting.
    /// </summary>
    private async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await WaitForSubscriptionsAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                await ConnectAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                // Clearing the signature makes the next failure after a good connect log as a
                // warning again.
                _lastErrorSignature = null;
                await ReceiveLoopAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                // Reached when the peer closed normally; the delay below still runs, and with the
                // count back at zero it is about 500 ms.
                _reconnectAttempt = 0;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception exception)
            {
                ReportConnectionError(exception);
            }
            await CloseSocketAsync().ConfigureAwait(continueOnCapturedContext: false);
            // With no subscriptions left, the loop skips the delay and goes back to waiting in
            // WaitForSubscriptionsAsync.
            if (_subscriptions.IsEmpty)
            {
                _reconnectAttempt = 0;
                continue;
            }
            try
            {
                await Task.Delay(GetReconnectDelay(), ct).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The heartbeat task is tied to this connection; the finally block cancels it and awaits it,
    /// so no heartbeat outlives the loop.
    /// </summary>
    private async Task ReceiveLoopAsync(CancellationToken ct)
    {
        byte[] buffer = new byte[_bufferSize];
        using CancellationTokenSource heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        Task heartbeat = Task.Run(async () =>
        {
            using PeriodicTimer timer = new PeriodicTimer(_heartbeatInterval);
            while (await timer.WaitForNextTickAsync(heartbeatCts.Token).ConfigureAwait(continueOnCapturedContext: false))
            {
                await SendHeartbeatIfIdleAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }, CancellationToken.None);
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // A socket that stays silent past the receive timeout throws here, and RunAsync
                // reconnects.
                using CancellationTokenSource receiveCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // A fresh linked source per message restarts the timeout for each receive.
                receiveCts.CancelAfter(_receiveTimeout);
                string? content = await ReceiveMessageAsync(buffer, receiveCts.Token).ConfigureAwait(continueOnCapturedContext: false);
                // Null means a close frame arrived or the socket is no longer open, so the loop
                // returns normally.
                if (content == null)
                {
                    return;
                }
                // Every message, including pings, refreshes the idle timestamp that the heartbeat
                // checks.
                Interlocked.Exchange(ref _lastMessageAt, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                if (TryHandlePing(content))
                {
                    continue;
                }
                DispatchMessage(content);
            }
        }
        finally
        {
            heartbeatCts.Cancel();
            try
            {
                await heartbeat.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Returns true only when the root has a string op equal to ping, ignoring case. Invalid JSON,
    /// a non-object root or a non-string op throws inside, returns false and lets the message be
    /// dispatched. The pong is sent without awaiting, so the send lock never holds up receiving.
    /// </summary>
    private bool TryHandlePing(string content)
    {
        try
        {
            using JsonDocument jsonDocument = JsonDocument.Parse(content);
            if (!jsonDocument.RootElement.TryGetProperty("op", out JsonElement property))
            {
                return false;
            }
            if (!string.Equals(property.GetString(), "ping", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            ObserveFault(SendTextAsync(_pongMessage.RootElement.GetRawText(), CancellationToken.None), "Pong reply");
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Parses once and passes the same root to every handler. A handler's exception is logged for
    /// that subscription only, and invalid JSON is logged and dropped. The document is disposed
    /// afterwards, so handlers must copy any JsonElement they keep, for example with Clone.
    /// </summary>
    private void DispatchMessage(string content)
    {
        try
        {
            using JsonDocument jsonDocument = JsonDocument.Parse(content);
            JsonElement root = jsonDocument.RootElement;
            foreach (WsSubscriptionDefinition subscription in _subscriptions.Values)
            {
                try
                {
                    subscription.OnMessage(root);
                }
                catch (Exception ex)
                {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(_logger, ex, "Subscription handler {SubscriptionId} failed", subscription.Id);
                }
            }
        }
        catch (Exception exception)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(_logger, exception, "Failed to process WebSocket message");
        }
    }

    /// <summary>
    /// Works on a snapshot of the current socket. Fragments are appended until EndOfMessage; for
    /// example, a 600 KiB message takes at least three 256 KiB reads. Binary frames are decoded as
    /// UTF-8 too.
    /// </summary>
    private async Task<string?> ReceiveMessageAsync(byte[] buffer, CancellationToken ct)
    {
        ClientWebSocket? ws = _socket;
        if (ws == null || ws.State != WebSocketState.Open)
        {
            return null;
        }
        using MemoryStream ms = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(continueOnCapturedContext: false);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }
            ms.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                break;
            }
        }
        return Encoding.UTF8.GetString(ms.ToArray());
    }

    /// <summary>
    /// Silently does nothing without an open socket or with a blank payload. The socket is captured
    /// before the lock, so the send goes to the one that was open at call time.
    /// </summary>
    private async Task SendTextAsync(string payload, CancellationToken ct)
    {
        ClientWebSocket? ws = _socket;
        if (ws == null || ws.State != WebSocketState.Open || string.IsNullOrWhiteSpace(payload))
        {
            return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(payload);
        await _sendLock.WaitAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
        try
        {
            await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, endOfMessage: true, ct).ConfigureAwait(continueOnCapturedContext: false);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private async Task SubscribeAsync(WsSubscriptionDefinition subscription, CancellationToken ct)
    {
        ClientWebSocket? ws = _socket;
        if (ws != null && ws.State == WebSocketState.Open)
        {
            await SendTextAsync(subscription.SubscribePayload, ct).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Example: a tick 12 s after the last message passes the 10 s idle check and sends a ping; 8 s
    /// does not. The timestamp is stamped before sending, so each idle period gets one ping per
    /// tick.
    /// </summary>
    private async Task SendHeartbeatIfIdleAsync()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        long lastMessage = Interlocked.Read(ref _lastMessageAt);
        if (now - lastMessage < _idleTimeout.TotalMilliseconds)
        {
            return;
        }
        ClientWebSocket? ws = _socket;
        if (ws == null || ws.State != WebSocketState.Open)
        {
            return;
        }
        Interlocked.Exchange(ref _lastMessageAt, now);
        try
        {
            await SendTextAsync(_pingMessage.RootElement.GetRawText(), CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception exception)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(_logger, exception, "Failed to send heartbeat");
        }
    }

    /// <summary>
    /// If the current signal is already completed, for instance by an add whose subscription was
    /// later removed, the loop swaps in a fresh one with CompareExchange and checks again.
    /// Otherwise it awaits the signal, and cancellation throws to RunAsync.
    /// </summary>
    private async Task WaitForSubscriptionsAsync(CancellationToken ct)
    {
        while (_subscriptions.IsEmpty)
        {
            TaskCompletionSource signal = Volatile.Read(ref _subscriptionSignal);
            if (signal.Task.IsCompleted)
            {
                Interlocked.CompareExchange(ref _subscriptionSignal, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously), signal);
            }
            else
            {
                await signal.Task.WaitAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    private TimeSpan GetReconnectDelay()
    {
        // The counter is incremented before use and capped at 8, so the power of two stays small
        // even after long outages.
        int attempt = Math.Min(Interlocked.Increment(ref _reconnectAttempt), 8);
        double backoffMs = Math.Min(_baseBackoff.TotalMilliseconds * Math.Pow(2.0, attempt), _maxBackoff.TotalMilliseconds);
        int jitterMs = Random.Shared.Next(0, 250);
        return TimeSpan.FromMilliseconds(backoffMs + jitterMs);
    }

    /// <summary>
    /// Aborting the socket ends any pending receive, so the run loop can finish within the 2-second
    /// wait before the shared objects are disposed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _cts?.Cancel();
        }
        catch
        {
        }
        ClientWebSocket? clientWebSocket = _socket;
        if (clientWebSocket != null)
        {
            try
            {
                clientWebSocket.Abort();
            }
            catch
            {
            }
        }
        try
        {
            _runTask?.Wait(TimeSpan.FromSeconds(2.0));
        }
        catch
        {
        }
        if (clientWebSocket != null)
        {
            try
            {
                clientWebSocket.Dispose();
            }
            catch
            {
            }
        }
        _sendLock.Dispose();
        _cts?.Dispose();
        _pingMessage.Dispose();
        _pongMessage.Dispose();
    }

    /// <summary>
    /// Runs only on fault and logs the base exception at debug level, which also observes the
    /// task's exception.
    /// </summary>
    private void ObserveFault(Task task, string operation)
    {
        task.ContinueWith(completed =>
        {
            Exception? error = completed.Exception?.GetBaseException();
            if (error != null)
            {
                Microsoft.Extensions.Logging.LoggerExtensions.LogDebug(_logger, error, "Background WebSocket operation failed: {Operation}", operation);
            }
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }

    private Task RunWithCurrentToken()
    {
        // Reads _cts when the task starts; Start assigns it before calling Task.Run.
        return RunAsync(_cts!.Token);
    }
}
