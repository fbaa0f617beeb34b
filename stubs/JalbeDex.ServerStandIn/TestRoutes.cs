// Stand-in test hooks: the only way an account gets a licence ("license" claim of "lite" or "pro" in the
// tokens issued afterwards), the mailbox a test reads the codes from (they are also logged), and the way
// heatmap density records, screener densities and notifications, watchlist rows and aggregated trades get
// into the stand-in. Mapped only when a
// test builds the stand-in with withTestRoutes: true.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace JalbeDex.ServerStandIn;

public static class TestRoutes
{
    public static void MapTestRoutes(this WebApplication app)
    {
        app.MapPost("test/licence", (LicenceBody body, AccountStore accounts) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null)
                return AuthenticationRoutes.Error(StatusCodes.Status404NotFound, "account not found");
            lock (account.Lock)
                account.Licence = body.Licence;
            return Results.Json(new { });
        });

        app.MapGet("test/mail", (string email, AccountStore accounts) =>
            accounts.LastMailedCode(email) is { } code ? Results.Json(new { code }) : Results.NotFound());

        app.MapPost("test/heatmap/{segment}", (string segment, List<DensityRecord> records, HeatmapStore store) =>
        {
            if (!HeatmapStore.Segments.Contains(segment, StringComparer.OrdinalIgnoreCase))
                return Results.NotFound();
            store.Add(segment, records);
            return Results.Ok();
        });

        app.MapPost("test/screener/densities", (List<JsonObject> densities, MarketFeedStore store) =>
        {
            store.FeedDensities(densities);
            return Results.Ok();
        });
        app.MapPost("test/screener/notifications", (List<JsonObject> notifications, MarketFeedStore store) =>
        {
            store.FeedNotifications(notifications);
            return Results.Ok();
        });
        app.MapPost("test/watchlist", (List<JsonObject> rows, MarketFeedStore store) =>
        {
            store.FeedRows(rows);
            return Results.Ok();
        });

        // {exchange} as the client's x-exchange-type header names it (e.g. Binance), {market} spot or futures.
        app.MapPost("test/aggtrades/{exchange}/{market}/{symbol}", (string exchange, string market, string symbol, List<AggTrade> trades, AggTradeStore store) =>
        {
            if (!market.Equals("spot", StringComparison.OrdinalIgnoreCase) && !market.Equals("futures", StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            store.Add(exchange, market.Equals("futures", StringComparison.OrdinalIgnoreCase), symbol, trades);
            return Results.Ok();
        });
    }

    public sealed class LicenceBody
    {
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("licence")] public string? Licence { get; set; }
    }
}
