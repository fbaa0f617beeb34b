// Stand-in for the product server's shared market websocket at /settings/links (002's
// JalbeDexSharedWebsocketContainer): the screener stream of 002's ScreenerService and the watchlist
// spreadsheet methods of 002's WatchlistFiltersService, in 001's ScreenerSocketMessage /
// WatchlistSocketMessage shapes ({"method": n, "status", "message", "params": {...}}, methods as the
// numbers of 001's ScreenerMethod and SpreadsheetMethod). It answers from the densities and watchlist rows
// it holds, which are none until a test feeds some (TestRoutes); there is no fixed data.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalbeDex.ServerStandIn.Exchanges;

namespace JalbeDex.ServerStandIn;

public static class MarketFeedMethods
{
    // 001's ScreenerMethod
    public const int ScreenerSubscription = 30;
    public const int ScreenerNewDensity = 31;
    public const int ScreenerNewNotification = 32;
    public const int ScreenerAbortSession = 39;

    // 001's SpreadsheetMethod
    public const int SpreadsheetSubscription = 70;
    public const int SpreadsheetNewUpdate = 71;
    public const int SpreadsheetAbortSession = 79;
}

/// <summary>One connected client: whether it streams the screener, and the (exchange, market type) pairs its watchlist asked for.</summary>
public sealed class MarketFeedSession(StandInSocket socket)
{
    public StandInSocket Socket { get; } = socket;
    public volatile bool Screener;
    public volatile HashSet<(int Exchange, int MarketType)> Markets = [];

    public bool Wants(JsonObject row) =>
        Markets.Contains((row["exchange"]?.GetValue<int>() ?? -1, row["is_futures"]?.GetValue<bool>() == true ? 1 : 0));
}

/// <summary>
/// The densities (one per exchange, pair, market, side and price level) and watchlist rows (one per
/// exchange, pair and market) the stand-in holds, and the open sessions a feed is pushed to.
/// </summary>
public sealed class MarketFeedStore
{
    private readonly ConcurrentDictionary<string, JsonObject> _densities = new();
    private readonly ConcurrentDictionary<string, JsonObject> _rows = new();
    private readonly ConcurrentDictionary<MarketFeedSession, byte> _sessions = new();

    private static string Key(JsonObject item, params string[] fields) =>
        string.Join('|', fields.Select(f => item[f]?.ToJsonString() ?? string.Empty));

    public void Open(MarketFeedSession session) => _sessions[session] = 0;
    public void Close(MarketFeedSession session) => _sessions.TryRemove(session, out _);

    public List<JsonObject> Densities() => _densities.Values.Select(d => (JsonObject)d.DeepClone()).ToList();

    public List<JsonObject> Rows(MarketFeedSession session) =>
        _rows.Values.Where(session.Wants).Select(r => (JsonObject)r.DeepClone()).ToList();

    public void FeedDensities(List<JsonObject> densities)
    {
        foreach (var density in densities)
            _densities[Key(density, "exchange", "trading_pair", "is_futures", "is_buyer", "price_level")] = density;
        foreach (var session in _sessions.Keys.Where(s => s.Screener))
            session.Socket.Post(MarketFeedSocket.Screener(MarketFeedMethods.ScreenerNewDensity, "screener_messages", densities));
    }

    public void FeedNotifications(List<JsonObject> notifications)
    {
        foreach (var session in _sessions.Keys.Where(s => s.Screener))
            session.Socket.Post(MarketFeedSocket.Screener(MarketFeedMethods.ScreenerNewNotification, "screener_notification", notifications));
    }

    public void FeedRows(List<JsonObject> rows)
    {
        foreach (var row in rows)
            _rows[Key(row, "exchange", "trading_pair", "is_futures")] = row;
        foreach (var session in _sessions.Keys)
        {
            var wanted = rows.Where(session.Wants).ToList();
            if (wanted.Count > 0)
                session.Socket.Post(MarketFeedSocket.Watchlist(MarketFeedMethods.SpreadsheetNewUpdate, wanted));
        }
    }
}

public static class MarketFeedSocket
{
    /// <summary>
    /// The socket needs an access token signed here ("Authorization: Bearer ..."); without one the
    /// upgrade is refused with 403, on which the client refreshes its token and reconnects.
    /// </summary>
    public static void MapMarketFeedSocket(this WebApplication app)
    {
        app.Map("settings/links", async (HttpContext context, AccountStore accounts, TokenIssuer tokens, MarketFeedStore store) =>
        {
            if (AuthenticationRoutes.Caller(context.Request, accounts, tokens) is null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            await StandInSocket.Accept(context, async socket =>
            {
                var session = new MarketFeedSession(socket);
                store.Open(session);
                try
                {
                    await socket.ReceiveAsync(text => socket.SendAsync(Answer(text, session, store)));
                }
                finally
                {
                    store.Close(session);
                }
            });
        });
    }

    private static JsonNode Answer(string text, MarketFeedSession session, MarketFeedStore store)
    {
        JsonObject? message;
        try
        {
            message = JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            message = null;
        }
        var method = message?["method"] is JsonValue value && value.TryGetValue<int>(out var m) ? m : -1;
        switch (method)
        {
            case MarketFeedMethods.ScreenerSubscription:
                session.Screener = true;
                return Screener(method, "screener_messages", store.Densities());
            case MarketFeedMethods.ScreenerAbortSession:
                session.Screener = false;
                return Status(method, StatusCodes.Status200OK, null);
            case MarketFeedMethods.SpreadsheetSubscription:
                if (message?["params"]?["watchlist_params"]?["market_subscriptions"] is not JsonArray subscriptions)
                    return Status(method, StatusCodes.Status400BadRequest, "market_subscriptions are required");
                session.Markets = subscriptions.OfType<JsonObject>()
                                               .Select(s => (s["exchange"]?.GetValue<int>() ?? -1, s["market_type"]?.GetValue<int>() ?? -1))
                                               .ToHashSet();
                return Watchlist(method, store.Rows(session));
            case MarketFeedMethods.SpreadsheetAbortSession:
                session.Markets = [];
                return Status(method, StatusCodes.Status200OK, null);
            default:
                return Status(method, StatusCodes.Status400BadRequest, "unknown method");
        }
    }

    private static JsonObject Status(int method, int status, string? text) =>
        new() { ["method"] = method, ["status"] = status, ["message"] = text };

    public static JsonObject Screener(int method, string list, IEnumerable<JsonObject> items)
    {
        var message = Status(method, StatusCodes.Status200OK, null);
        message["params"] = new JsonObject
        {
            ["recipients"] = new JsonArray(),
            ["screener_params"] = new JsonObject { [list] = new JsonArray(items.Select(i => (JsonNode)i.DeepClone()).ToArray()) }
        };
        return message;
    }

    public static JsonObject Watchlist(int method, IEnumerable<JsonObject> rows)
    {
        var message = Status(method, StatusCodes.Status200OK, null);
        message["params"] = new JsonObject
        {
            ["recipients"] = new JsonArray(),
            ["watchlist_params"] = new JsonObject { ["watchlist_updates"] = new JsonArray(rows.Select(r => (JsonNode)r.DeepClone()).ToArray()) }
        };
        return message;
    }
}
