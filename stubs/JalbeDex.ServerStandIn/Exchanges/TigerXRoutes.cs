// Stand-in for TigerX's private websockets, as 002's TigerXWebsocketApi uses them: /wss/private and
// /wss/private-algo take {"action":"login","args":{"apiKey","timestamp","sign"}} (sign: HMAC-SHA256 of the
// timestamp under the key's secret, lowercase hex; the timestamp within 30 s of now), answer it as
// TigerXSubscriptionManager reads a command reply ({"code":"login","data":0 on success, else an error
// code}, no channel), and answer the keep-alive "ping" with "pong". Keys are those a test adds
// (TigerXAccounts); there are none otherwise. TigerX's REST calls aren't served: every path and field name
// TigerXApi sends comes from the hidden string table Constants.vk, which holds no text here.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace JalbeDex.ServerStandIn.Exchanges;

public sealed class TigerXAccounts
{
    private readonly ConcurrentDictionary<string, string> _secrets = new(StringComparer.Ordinal);

    public void AddKey(string key, string secret) => _secrets[key] = secret;

    public string? Secret(string key) => _secrets.TryGetValue(key, out var secret) ? secret : null;

    public sealed class KeyBody
    {
        [JsonPropertyName("key")] public string? Key { get; set; }
        [JsonPropertyName("secret")] public string? Secret { get; set; }
    }
}

public static class TigerXRoutes
{
    public const string KeepAlive = "ping";
    public const string KeepAliveAnswer = "pong";
    private static readonly TimeSpan TimestampWindow = TimeSpan.FromSeconds(30);

    public static void MapTigerXRoutes(this WebApplication app)
    {
        app.Map("wss/private", (HttpContext context, TigerXAccounts accounts) => StandInSocket.Accept(context, socket => Session(socket, accounts)));
        app.Map("wss/private-algo", (HttpContext context, TigerXAccounts accounts) => StandInSocket.Accept(context, socket => Session(socket, accounts)));
    }

    private static async Task Session(StandInSocket socket, TigerXAccounts accounts)
    {
        await socket.ReceiveAsync(async text =>
        {
            if (text == KeepAlive)
            {
                await socket.SendAsync(JsonValue.Create(KeepAliveAnswer));
                return;
            }

            JsonNode? request;
            try { request = JsonNode.Parse(text); }
            catch (JsonException) { return; }
            if (request?["action"]?.GetValue<string>() != "login")
                return;
            var args = request["args"];
            var key = args?["apiKey"]?.GetValue<string>() ?? string.Empty;
            var timestamp = args?["timestamp"]?.GetValue<string>() ?? string.Empty;
            var sign = args?["sign"]?.GetValue<string>() ?? string.Empty;
            var error = Verify(accounts.Secret(key), timestamp, sign);
            await socket.SendAsync(new JsonObject { ["code"] = "login", ["data"] = error ?? 0 });
        });
    }

    /// <summary>Null when the login holds; else 401 for an unknown key or wrong sign, 408 for a stale timestamp.</summary>
    private static int? Verify(string? secret, string timestamp, string sign)
    {
        if (secret is null)
            return StatusCodes.Status401Unauthorized;
        if (!long.TryParse(timestamp, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds) ||
            (DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeSeconds(seconds)).Duration() > TimestampWindow)
            return StatusCodes.Status408RequestTimeout;
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
        var expected = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp))).ToLowerInvariant();
        return expected == sign ? null : StatusCodes.Status401Unauthorized;
    }
}
