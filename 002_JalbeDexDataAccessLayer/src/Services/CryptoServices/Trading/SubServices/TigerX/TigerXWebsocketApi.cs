/*
 * Keeps one authenticated private WebSocket session open to a TigerX server. SetApiKey picks the
 * endpoint URI, credentials and proxy, and must run before StartAsync, which throws on a blank key
 * or secret. StartAsync connects, sends an HMAC-signed login, starts a 10-second keep-alive timer
 * and a background receive loop. The loop rebuilds frames into UTF-8 text for MessageReceived, and
 * on close or error waits two seconds and reconnects with a fresh login under the same token.
 * StopAsync cancels that token, drops the timer and socket, and waits up to one second for the
 * loop before raising Disconnected.
 */
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;
using SuppressDefaults = JalbeDex.DataAccessLayer.Settings.NECS.SuppressDefaults;
using System.Security.Cryptography;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

/// <summary>
///     TigerX 私有 WebSocket 客户端
/// </summary>
public sealed class TigerXWebsocketApi : IDisposable
{
    /// <summary>
    /// SetApiKey replaces this, so the constructor value applies only until that call.
    /// </summary>
    private Uri _uri;
    private readonly ILogger<TigerXWebsocketApi> _logger;
    /// <summary>
    /// Read by the receive loop, timer callbacks and EstablishConnectionAsync on other threads,
    /// while StartAsync and StopAsync write it under _connectLock.
    /// </summary>
    private volatile bool _isConnected;
    private ClientWebSocket? _webSocket;
    private CancellationTokenSource? _cts;
    private Task? _receiveTask;
    private Timer? _pingTimer;
    private ProxyConfigurationModel? _proxyConfiguration;

    /// <summary>
    /// Serializes StartAsync and StopAsync so setup and teardown of _cts, _webSocket, _pingTimer
    /// and _receiveTask never overlap.
    /// </summary>
    private readonly SemaphoreSlim _connectLock = new(1, 1);
    /// <summary>
    /// Serializes SendAsync callers so whole messages from the timer and from users never
    /// interleave on the socket.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    private string _apiKey = string.Empty;
    private string _apiSecret = string.Empty;

    /// <summary>普通 WebSocket 消息事件</summary>
    public event Action<string>? MessageReceived;

    /// <summary>连接成功事件</summary>
    public event Action? Connected;

    /// <summary>断开连接事件</summary>
    public event Action? Disconnected;

    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="uri">服务器地址</param>
    /// <param name="logger"></param>
    public TigerXWebsocketApi(Uri uri, ILogger<TigerXWebsocketApi> logger)
    {
        _uri = uri;
        _logger = logger;
    }

    /// <summary>
    ///     设置密钥
    /// </summary>
    /// <param name="apiKeyConfigurationModel">密钥</param>
    /// <param name="algo">是否算法间</param>
    public void SetApiKey(ApiKeyConfigurationModel? apiKeyConfigurationModel, bool algo)
    {
        if (apiKeyConfigurationModel is null)
        {
            // With no configuration, the first entry of Endpoints is used and the credentials are
            // cleared, so StartAsync throws until a key is set.
            var tigerXServer = TigerXServerConfig.Endpoints.Values.First();
            _uri = new Uri(algo ? tigerXServer.WsPrivateAlgo : tigerXServer.WsPrivate);
            _apiKey = string.Empty;
            _apiSecret = string.Empty;
            _proxyConfiguration = null;
            return;
        }

        // A server name missing from Endpoints makes this lookup fail before any field changes.
        var server = TigerXServerConfig.Endpoints[apiKeyConfigurationModel.TigerXServer];
        _uri = new Uri(algo ? server.WsPrivateAlgo : server.WsPrivate);
        _apiKey = apiKeyConfigurationModel.Key;
        _apiSecret = apiKeyConfigurationModel.Secret;
        _proxyConfiguration = apiKeyConfigurationModel.ProxyConfigurationModel;
    }

    /// <summary>
    ///     启动连接（建立 WebSocket → 登录）
    /// </summary>
    public async Task StartAsync()
    {
        await _connectLock.WaitAsync();
        try
        {
            // A second StartAsync while already connected does nothing.
            if (_isConnected) return;

            if (string.IsNullOrWhiteSpace(_apiKey) || string.IsNullOrWhiteSpace(_apiSecret))
                throw new InvalidOperationException(SuppressDefaults.TigerxApikeyNotSet);

            // Set before connecting because EstablishConnectionAsync throws away the new socket if
            // this flag has been cleared meanwhile.
            _isConnected = true;
            _cts = new CancellationTokenSource();
            try
            {
                await EstablishConnectionAsync(_cts.Token);
            }
            catch
            {
                _isConnected = false;
                _cts.Dispose();
                _cts = null;
                _webSocket?.Abort();
                _webSocket?.Dispose();
                _webSocket = null;
                throw;
            }

            // The keep-alive timer starts only after the first connect and login succeed. If
            // EstablishConnectionAsync throws, no timer or receive loop is started, and
            // _isConnected is cleared so that a later StartAsync tries again.
            StartLoginTimer();
            // The parameterless overload reads _cts.Token, which is still set because _connectLock
            // is held.
            _receiveTask = Task.Run(ReceiveLoopAsync);
        }
        finally
        {
            _connectLock.Release();
        }
    }

    /// <summary>
    ///     主动断开（幂等）
    /// </summary>
    public async Task StopAsync()
    {
        await _connectLock.WaitAsync().ConfigureAwait(false);
        Task? receiveTask = null;
        try
        {
            // Makes repeated calls harmless, and because this returns from the whole method,
            // Disconnected is raised only after a real stop.
            if (!_isConnected) return;

            _isConnected = false;
            // Cancelling ends a pending ReceiveAsync or the two-second reconnect delay, so the
            // receive loop exits.
            _cts?.Cancel();
            _cts = null;
            _pingTimer?.Dispose();
            _pingTimer = null;

            // The field is nulled before Abort so that SendAsync sees no socket rather than a
            // dying one.
            var webSocket = _webSocket;
            _webSocket = null;
            if (webSocket != null)
            {
                try
                {
                    webSocket.Abort();
                    webSocket.Dispose();
                }
                catch
                {
                    // ignored
                }
            }

            receiveTask = _receiveTask;
            _receiveTask = null;
        }
        finally
        {
            _connectLock.Release();
        }

        // Waits outside the lock and for at most one second; a slower loop is left to finish on
        // its own.
        if (receiveTask != null)
        {
            try
            {
                await Task.WhenAny(receiveTask, Task.Delay(TimeSpan.FromSeconds(1))).ConfigureAwait(false);
            }
            catch
            {
                // ignored
            }
        }

        Disconnected?.Invoke();
    }

    /// <summary>
    ///     重连
    /// </summary>
    private async Task RestartAsync()
    {
        await StopAsync();
        await StartAsync();
    }

    /// <summary>
    ///     发送消息（线程安全）
    /// </summary>
    public async Task SendAsync(string message)
    {
        await _sendLock.WaitAsync();
        try
        {
            // When the socket is null or not Open, the message is dropped without an exception or
            // a queue.
            if (_webSocket is { State: WebSocketState.Open })
                await SendCoreAsync(message, _cts?.Token ?? CancellationToken.None);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>
    ///     建立 WebSocket 连接
    /// </summary>
    private async Task EstablishConnectionAsync(CancellationToken ct)
    {
        var newWebSocket = new ClientWebSocket();
        // A null proxy configuration leaves the socket's default proxy setting.
        newWebSocket.Options.Proxy = _proxyConfiguration?.WebProxy;
        await newWebSocket.ConnectAsync(_uri, ct).ConfigureAwait(false);

        // StopAsync may have run while ConnectAsync was pending; then the new socket is discarded
        // and neither login nor Connected happens.
        if (!_isConnected || ct.IsCancellationRequested)
        {
            try
            {
                newWebSocket.Abort();
                newWebSocket.Dispose();
            }
            catch
            {
                // ignored
            }

            return;
        }

        // Published before the login because SendCoreAsync sends through _webSocket; the login
        // bypasses _sendLock.
        _webSocket = newWebSocket;
        await SendLoginAsync(ct).ConfigureAwait(false);
        Connected?.Invoke();
    }

    /// <summary>
    ///     登录间隔计时器
    /// </summary>
    private void StartLoginTimer()
    {
        _pingTimer?.Dispose();
        // The first tick comes 10 seconds after start, then every 10 seconds; ticks during a
        // reconnect are dropped by SendAsync.
        _pingTimer = new Timer(OnTimeCallback, null,
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(10));
    }

    /// <summary>
    ///     定时发送保持连接消息
    /// </summary>
    /// <param name="_"></param>
    private async void OnTimeCallback(object? _)
    {
        // The catch matters because an exception escaping an async void method is rethrown on the
        // thread pool.
        try
        {
            await SendAsync(TigerXDefaults.WsUploadLoginMsgAsync);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    ///     断线后等待并重新建立连接
    /// </summary>
    private async Task SuppressRestartAsync(CancellationToken ct)
    {
        // Skips reconnecting once StopAsync has cleared the flag or cancelled the token.
        if (!_isConnected || ct.IsCancellationRequested) return;

        // Raised on each reconnect attempt, before the delay.
        Disconnected?.Invoke();

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(2), ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        try
        {
            // If connecting fails, _webSocket still holds the old closed socket, so the next loop
            // pass comes back here, giving a retry every two seconds.
            await EstablishConnectionAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    ///     接收消息主循环
    /// </summary>
    private Task ReceiveLoopAsync()
    {
        return ReceiveLoopAsync(_cts!.Token);
    }

    /// <summary>
    ///     接收消息主循环
    /// </summary>
    private async Task ReceiveLoopAsync(CancellationToken ct)
    {
        // Messages longer than 8192 bytes arrive in several reads that are appended to the stream.
        var buffer = new byte[8192];
        do
        {
            try
            {
                if (_webSocket == null || _webSocket.State != WebSocketState.Open)
                {
                    if (!_isConnected || ct.IsCancellationRequested) break;
                    await SuppressRestartAsync(ct).ConfigureAwait(false);
                    continue;
                }

                // A fresh stream per message keeps data from a failed read out of the next
                // message.
                using var ms = new MemoryStream();
                var isClosed = false;

                while (true)
                {
                    var receiveResult = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        isClosed = true;
                        break;
                    }

                    ms.Write(buffer, 0, receiveResult.Count);
                    if (receiveResult.EndOfMessage) break;
                }

                if (isClosed)
                {
                    if (!_isConnected || ct.IsCancellationRequested) break;
                    await SuppressRestartAsync(ct).ConfigureAwait(false);
                    continue;
                }

                // For example, reads of 8192 and 100 bytes, the second with EndOfMessage, give one
                // 8292-byte string.
                var messageText = Encoding.UTF8.GetString(ms.ToArray());
                // A message equal to TigerxBroken, ignoring case, is swallowed rather than passed
                // on.
                if (!string.Equals(messageText, TigerXDefaults.TigerxBroken, StringComparison.OrdinalIgnoreCase))
                    MessageReceived?.Invoke(messageText);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Aborting the socket in StopAsync can raise a non-cancellation exception; the
                // flag check turns that into a quiet exit.
                if (!_isConnected || ct.IsCancellationRequested) break;

                _logger.LogWarning(SuppressDefaults.TigerxWsReceiveError, ex);
                await SuppressRestartAsync(ct).ConfigureAwait(false);
            }
        } while (!ct.IsCancellationRequested);
    }

    /// <summary>
    ///     发送登录消息
    /// </summary>
    private async Task SendLoginAsync(CancellationToken ct)
    {
        // Unix seconds shifted by TigerXApi.TimeOffsetS, so a clock reading of T seconds with an
        // offset of 3 signs as T+3.
        var ts = (DateTimeOffset.UtcNow.AddSeconds(TigerXApi.TimeOffsetS))
            .ToUnixTimeSeconds()
            .ToString(CultureInfo.InvariantCulture);
        // The signed text is the timestamp followed by TigerXDefaults.Timestamp, keyed with the
        // API secret.
        var sign = GenerateSign(ts + TigerXDefaults.Timestamp, _apiSecret);

        var login = new LoginRequest
        {
            Action = TigerXDefaults.Login,
            Args = new LoginRequestArgs
            {
                ApiKey = _apiKey,
                Timestamp = ts,
                Sign = sign
            }
        };

        await SendCoreAsync(JsonSerializer.Serialize(login), ct);
    }

    /// <summary>
    ///     发送消息
    /// </summary>
    private async Task SendCoreAsync(string message, CancellationToken ct)
    {
        var buf = Encoding.UTF8.GetBytes(message);
        // The whole payload goes out as one Text frame with endOfMessage true.
        await _webSocket!.SendAsync(
            new ArraySegment<byte>(buf),
            WebSocketMessageType.Text,
            true,
            ct);
    }

    /// <summary>
    ///     生成签名
    /// </summary>
    private static string GenerateSign(string str, string secret)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
        // The 32-byte HMAC-SHA256 becomes 64 lowercase hex characters.
        return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(str))).ToLowerInvariant();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Starts StopAsync without awaiting it, so Dispose returns before the socket and loop are
        // fully shut down.
        _ = StopAsync();
    }
}
