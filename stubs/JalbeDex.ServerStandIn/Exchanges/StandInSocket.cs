// Stand-in exchanges' websocket plumbing: one accepted socket, text frames in, text frames out (one
// sender at a time), until the client closes it or the server stops.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn.Exchanges;

public sealed class StandInSocket(WebSocket socket, CancellationToken stopping)
{
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    public async Task SendAsync(JsonNode message)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
        await _sendLock.WaitAsync(stopping);
        try
        {
            if (socket.State == WebSocketState.Open)
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, stopping);
        }
        catch (WebSocketException)
        {
            // The client went away; the receive loop ends the session.
        }
        finally
        {
            _sendLock.Release();
        }
    }

    /// <summary>Fire-and-forget send from a market watcher: the store's feed never waits on a client.</summary>
    public void Post(JsonNode message) => _ = SendAsync(message);

    /// <summary>Hands each text message to <paramref name="onMessage"/> until the socket closes.</summary>
    public async Task ReceiveAsync(Func<string, Task> onMessage)
    {
        var buffer = new byte[8192];
        try
        {
            while (socket.State == WebSocketState.Open && !stopping.IsCancellationRequested)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                await onMessage(Encoding.UTF8.GetString(message.ToArray()));
            }
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException)
        {
            // Server stopping or client gone.
        }
    }

    /// <summary>Accepts the websocket of <paramref name="context"/> and runs <paramref name="session"/> on it; 400 for a plain request.</summary>
    public static async Task Accept(HttpContext context, Func<StandInSocket, Task> session)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var stopping = context.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(stopping, context.RequestAborted);
        await session(new StandInSocket(socket, linked.Token));
    }
}
