/*
 * Keeps one shared, authenticated websocket connection that several subscribers use to send
 * subscribe and unsubscribe messages and to receive every incoming message through OnMessage.
 * StartAsync and StopAsync keep a subscriber count and send their message while holding one
 * semaphore, and OnDisconnected takes the same semaphore. A start therefore never overlaps a token
 * refresh after a forbidden close. After each reconnection of the underlying client, all
 * OnReconnect handlers run concurrently, so subscribers can react to the new connection.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using System.Text.Json;
using Websocket.Client;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Common
{
    public class JalbeDexSharedWebsocketContainer : IDisposable
    {
        private readonly DomainManager _domainManager;
        private readonly IAuthenticator _authenticator;
        private readonly IHandlingNotificationManager _handlingNotificationManager;
        private readonly Uri _serverUrl;
        private readonly ILogger<JalbeDexSharedWebsocketContainer> _logger;
        private readonly WebsocketClient _websocketClient;
        private readonly SemaphoreSlim _reconnectGate = new(1, 1);
        /// <summary>
        /// The first eight characters of a new GUID, used only as a tag in log lines to tell
        /// instances apart.
        /// </summary>
        private readonly string _instanceId = Guid.NewGuid().ToString()[..8];

        /// <summary>
        /// Changed only while the semaphore is held: raised by a counted start, lowered by a stop
        /// or by a failed counted start, and never below zero.
        /// </summary>
        private int _subscribersCount;
        private bool _isReconnecting;
        private long _messageCount;
        /// <summary>
        /// Stays DateTime.MinValue until the first message arrives, which the reconnect and dispose
        /// logs show as the last-message time.
        /// </summary>
        private DateTime _lastMessageUtc = DateTime.MinValue;

        /// <summary>
        /// All handlers run concurrently after every reconnection and receive
        /// CancellationToken.None, so no caller can cancel them.
        /// </summary>
        public event Func<CancellationToken, Task>? OnReconnect;
        public event Action<ResponseMessage>? OnMessage;

        public JalbeDexSharedWebsocketContainer(
            DomainManager domainManager,
            IAuthenticator authenticator,
            IHandlingNotificationManager handlingNotificationManager,
            ILogger<JalbeDexSharedWebsocketContainer> logger)
        {
            _domainManager = domainManager;
            _authenticator = authenticator;
            _handlingNotificationManager = handlingNotificationManager;
            _logger = logger;

            _serverUrl = new Uri(domainManager.GetCurrentDomain(false), "/settings/links");
            // ReconnectTimeout null turns off the client's reconnect-on-silence timer, so only
            // errors or closes trigger reconnects, with a 5 second wait after an error.
            _websocketClient = new WebsocketClient(_serverUrl, ClientFactory)
            {
                ReconnectTimeout = null,
                ErrorReconnectTimeout = TimeSpan.FromSeconds(5),
            };

            _websocketClient.DisconnectionHappened.Subscribe(OnDisconnected);
            // The lambda drops the returned task, so OnReconnected catches all of its own
            // exceptions.
            _websocketClient.ReconnectionHappened.Subscribe(info => OnReconnected(info));
            _websocketClient.MessageReceived.Subscribe(OnMessageReceived);

            _logger.LogInformation("[{Id}] WebsocketClient created: {Base}{Path}", _instanceId, BaseHost(_serverUrl), _serverUrl.AbsolutePath);
        }

        // ---------- Event handlers ----------
        private void OnMessageReceived(ResponseMessage msg)
        {
            _messageCount++;
            _lastMessageUtc = DateTime.UtcNow; // activity marker
            OnMessage?.Invoke(msg);
        }

        /// <summary>
        /// Holding the semaphore makes any pending StartAsync or StopAsync wait until a token
        /// refresh finishes, so their sends use the refreshed state.
        /// </summary>
        private async void OnDisconnected(DisconnectionInfo info)
        {
            try
            {
                await _reconnectGate.WaitAsync();
                // Cleared only by a successful send in PerformReconnect. Until then the reconnect
                // and start logs report the connection as reconnecting.
                _isReconnecting = true;

                _logger.LogWarning("[{Id}] Disconnected: {Type} {Status} {Desc} (started={Started}, subs={Subs}, reconnecting={Recon}) {Ex}",
                    _instanceId, info.Type, info.CloseStatus, Trim(info.CloseStatusDescription, 120), _websocketClient.IsStarted, _subscribersCount, _isReconnecting, FormatEx(info.Exception));

                // Policy violation? Typically HTTP 403 from server.
                if (info.CloseStatus == System.Net.WebSockets.WebSocketCloseStatus.PolicyViolation ||
                    (info.Exception is System.Net.WebSockets.WebSocketException wex && IsForbidden(wex)))
                {
                    _logger.LogInformation("[{Id}] Forbidden – attempting token refresh", _instanceId);
                    try
                    {
                        // ClientFactory reads the token each time it builds a socket, so a
                        // refreshed token applies to sockets built afterwards.
                        await _authenticator.Refresh();
                        _logger.LogInformation("[{Id}] Token refreshed successfully", _instanceId);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("[{Id}] Token refresh failed{Ex}", _instanceId, FormatEx(ex));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[{Id}] Error in OnDisconnected{Ex}", _instanceId, FormatEx(ex));
            }
            finally
            {
                _reconnectGate.Release();
            }
        }

        private async Task OnReconnected(ReconnectionInfo info)
        {
            try
            {
                _logger.LogInformation("[{Id}] Reconnected: {Type} (started={Started}, subs={Subs}, reconnecting={Recon}, msgs={Msgs}, lastMsg={Last})",
                    _instanceId, info.Type, _websocketClient.IsStarted, _subscribersCount, _isReconnecting, _messageCount, _lastMessageUtc);

                // Invoking a multicast Func directly would return only the last handler's task, so
                // the invocation list is taken apart to await every handler.
                var handlers = OnReconnect?.GetInvocationList().Cast<Func<CancellationToken, Task>>().ToArray() ?? [];
                _logger.LogInformation("[{Id}] Subscribers to notify: {Count}", _instanceId, handlers.Length);
                if (handlers.Length == 0) return;

                // Local catches each handler's failure, so one failing subscriber neither stops
                // the others nor faults WhenAll.
                await Task.WhenAll(handlers.Select(Local));

                async Task Local(Func<CancellationToken, Task> h)
                {
                    try
                    {
                        await h(CancellationToken.None);
                        _logger.LogDebug("[{Id}] Subscriber notified", _instanceId);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("[{Id}] Subscriber reconnect handler failed{Ex}", _instanceId, FormatEx(ex));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[{Id}] Error notifying subscribers on reconnect{Ex}", _instanceId, FormatEx(ex));
            }
        }

        // ---------- Public API ----------
        /// <summary>
        /// Sends a subscribe message, starting the socket first if needed; a subscriber is counted only when
        /// <paramref name="countAsSubscriber"/> is set (a re-send after a reconnect is not a new subscriber).
        /// </summary>
        public Task StartAsync<T>(T msg, CancellationToken ct = default, bool countAsSubscriber = false)
            => PerformReconnect(msg, countAsSubscriber, ct);

        /// <summary>
        /// Sends an unsubscribe message and counts one subscriber less. With the socket not started there is
        /// nothing to unsubscribe from, so nothing is sent.
        /// </summary>
        public async Task StopAsync<T>(T msg, CancellationToken ct = default)
        {
            // Taking the same semaphore as a start keeps the count change and the send ordered
            // against concurrent starts and disconnect handling.
            await _reconnectGate.WaitAsync(ct);
            try
            {
                // A stop without a matching start leaves the count at 0 instead of going to -1.
                _subscribersCount = Math.Max(0, _subscribersCount - 1);
                _logger.LogDebug("[{Id}] Subscribers-- -> {Count}", _instanceId, _subscribersCount);
                // With the socket not started, only the count changes and no message is sent.
                if (_websocketClient.IsStarted)
                    await Send(msg, ct);
            }
            finally { _reconnectGate.Release(); }
        }

        public void Dispose()
        {
            _logger.LogInformation("[{Id}] Disposing (started={Started}, subs={Subs}, msgs={Msgs}, lastMsg={Last})",
                _instanceId, _websocketClient.IsStarted, _subscribersCount, _messageCount, _lastMessageUtc);
            // Disposes the client and then the semaphore. A call still waiting on the semaphore
            // afterwards would find it disposed.
            _websocketClient?.Dispose();
            _reconnectGate.Dispose();
        }

        // ---------- Helpers ----------
        private static string BaseHost(Uri uri) =>
            uri.IsDefaultPort ? $"{uri.Scheme}://{uri.Host}" : $"{uri.Scheme}://{uri.Host}:{uri.Port}";

        /// <summary>
        /// Builds a log tag from the runtime type name plus its Type property, if any. A class Foo
        /// whose Type is 3 gives "Foo(Type=3)", and a throwing getter gives just "Foo".
        /// </summary>
        private static string MsgType(object? msg)
        {
            if (msg is null) return "(null)";
            var t = msg.GetType();
            var name = t.Name;
            var prop = t.GetProperty("Type");
            if (prop is not null)
            {
                try
                {
                    var v = prop.GetValue(msg);
                    return $"{name}(Type={v})";
                }
                catch { return name; }
            }
            return name;
        }

        private static bool IsForbidden(System.Net.WebSockets.WebSocketException wex)
        {
            // Websocket.Client doesn't expose the status code directly
            return wex.Message.Contains("403", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The leading " | " lets the result be appended straight to templates ending in {Ex}. Null
        /// gives an empty string, so nothing is appended.
        /// </summary>
        private static string FormatEx(Exception? ex)
        {
            if (ex is null) return "";
            if (ex is System.Net.WebSockets.WebSocketException wex)
            {
                return $" | WSEx={wex.GetType().Name}:{wex.WebSocketErrorCode}:{Trim(wex.Message, 160)}";
            }
            return $" | Ex={ex.GetType().Name}:{Trim(ex.Message, 160)}";
        }

        /// <summary>
        /// Trims first and then cuts, so "  abcdef " with max 3 becomes "abc…". Null or whitespace
        /// gives "".
        /// </summary>
        private static string Trim(string? s, int max)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            s = s.Trim();
            return s.Length <= max ? s : s[..max] + "…";
        }

        /// <summary>
        /// Called by WebsocketClient to build each socket, so headers and options are set fresh for
        /// every connection attempt.
        /// </summary>
        private System.Net.WebSockets.ClientWebSocket ClientFactory()
        {
            var socket = new System.Net.WebSockets.ClientWebSocket();

            // Provide header to handler
            socket.Options.SetRequestHeader("Authorization", "Bearer " + _authenticator.User.AuthorizationToken);

            // Buffers and keepalive
            socket.Options.SetBuffer(128 * 1024, 8 * 1024);
            // Sends a keep-alive every 15 seconds and waits 10 seconds for the peer's answer
            // before the connection is treated as failed.
            socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(15);
            socket.Options.KeepAliveTimeout = TimeSpan.FromSeconds(10);

            return socket;
        }

        /// <summary>
        /// Under the semaphore it counts the subscriber, starts the client if needed, sends, and
        /// clears the reconnecting flag. Any failure undoes the count and rethrows to the caller.
        /// </summary>
        private async Task PerformReconnect<T>(T msg, bool countAsSubscriber, CancellationToken ct)
        {
            var msgType = MsgType(msg);
            _logger.LogInformation("[{Id}] SendInstant requested ({MsgType}) (started={Started}, subs={Subs}, reconnecting={Rec}, subscriber={Sub})",
                _instanceId, msgType, _websocketClient.IsStarted, _subscribersCount, _isReconnecting, countAsSubscriber);

            // Waiting here honours ct, while the earlier log line reads the state without the
            // lock.
            await _reconnectGate.WaitAsync(ct);
            try
            {
                if (countAsSubscriber)
                {
                    _subscribersCount++;
                    _logger.LogDebug("[{Id}] Subscribers++ -> {Count}", _instanceId, _subscribersCount);
                }
                else
                {
                    _logger.LogDebug("[{Id}] Subscribers unchanged -> {Count}", _instanceId, _subscribersCount);
                }

                if (!_websocketClient.IsStarted)
                {
                    _logger.LogInformation("[{Id}] Starting websocket client…", _instanceId);
                    // StartOrFail throws when the first connection fails, which reaches the catch
                    // below and undoes the count.
                    await _websocketClient.StartOrFail();
                    _logger.LogInformation("[{Id}] Websocket client started", _instanceId);
                }

                _logger.LogInformation("[{Id}] SendInstant({MsgType})", _instanceId, msgType);
                await Send(msg, ct);
                _isReconnecting = false;
                _logger.LogInformation("[{Id}] SendInstant queued ok (started={Started}, subs={Subs})", _instanceId, _websocketClient.IsStarted, _subscribersCount);
            }
            catch (Exception ex)
            {
                // roll back on failure to keep count sane
                if (countAsSubscriber) _subscribersCount = Math.Max(0, _subscribersCount - 1);
                _logger.LogError("[{Id}] SendInstant failed ({MsgType}){Ex}", _instanceId, msgType, FormatEx(ex));
                throw;
            }
            finally { _reconnectGate.Release(); }
        }

        /// <summary>
        /// Serializes the message to JSON once and retries the same payload until the client
        /// accepts it, polling every 100 ms for up to about 5 seconds.
        /// </summary>
        private async Task Send<T>(T msg, CancellationToken ct)
        {
            var tag = MsgType(msg);
            var payload = JsonSerializer.Serialize(msg);
            var t0 = DateTime.UtcNow;
            int attempt = 0;
            // Send returning false means the client did not accept the payload, typically while it
            // is not connected. The loop waits instead of dropping the message.
            while (!_websocketClient.Send(payload))
            {
                attempt++;
                // Cancellation is checked on every failed attempt, so a cancelled token stops the
                // wait before the next delay.
                ct.ThrowIfCancellationRequested();
                // Only the first deferral is logged as a warning, so a long wait writes one
                // warning instead of one line per poll.
                if (attempt == 1)
                {
                    _logger.LogWarning("[{Id}] Send deferred ({MsgType}) – awaiting connection (started={Started})", _instanceId, tag, _websocketClient.IsStarted);
                }
                // Waits of 100 ms give about 50 attempts before 5 seconds pass and the
                // TimeoutException ends the wait.
                if (DateTime.UtcNow - t0 > TimeSpan.FromSeconds(5))
                {
                    _logger.LogError("[{Id}] Send timed out waiting for connection ({MsgType}) after {Attempts} attempts (started={Started})", _instanceId, tag, attempt, _websocketClient.IsStarted);
                    throw new TimeoutException("Websocket not connected within timeout.");
                }
                await Task.Delay(100, ct);
            }
            // The waited time is logged only when at least one attempt failed, so a send that
            // succeeds at once stays silent.
            if (attempt > 0)
            {
                var ms = (int)(DateTime.UtcNow - t0).TotalMilliseconds;
                _logger.LogInformation("[{Id}] Send flushed ({MsgType}) after {Attempts} attempts (waited {Ms} ms)", _instanceId, tag, attempt, ms);
            }
        }
    }
}
