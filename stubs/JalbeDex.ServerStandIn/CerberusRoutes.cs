// Stand-in for the product server's level protection service ("lcs/", 002's CerberusService), with the
// fields of 001's Cerberus models; levels kept per account in memory. A level's cerberus_id names its
// pair, exchange and market; its level_id is its own.
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn;

public static class CerberusRoutes
{
    public const string Prefix = "lcs/Cerberus/";

    public static void MapCerberusRoutes(this WebApplication app)
    {
        app.MapPost(Prefix + "AddCerberusLevel", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            if (string.IsNullOrEmpty(body["pair"]?.ToString()) || body["trigger_params"] is not JsonObject)
                return Results.BadRequest();

            var level = new JsonObject
            {
                ["cerberus_id"] = CerberusId(body),
                ["level_id"] = Guid.NewGuid().ToString("N"),
                ["price_level"] = body["price_level"]?.DeepClone(),
                ["price_volume"] = body["price_volume"]?.DeepClone(),
                ["trigger_params"] = body["trigger_params"]!.DeepClone()
            };
            lock (account.Lock)
                account.CerberusLevels.Add(level);
            return Results.Json(level);
        });

        app.MapPost(Prefix + "RemoveCerberusLevel", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            var cerberusId = body["cerberus_id"]?.ToString();
            var levelId = body["level_id"]?.ToString();
            lock (account.Lock)
            {
                var removed = account.CerberusLevels.RemoveAll(l => l["cerberus_id"]?.ToString() == cerberusId &&
                                                                    l["level_id"]?.ToString() == levelId);
                return removed == 0 ? Results.NotFound() : Results.Ok();
            }
        });

        app.MapPost(Prefix + "RemoveAllCerberus", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            var cerberusId = CerberusId(body);
            lock (account.Lock)
                account.CerberusLevels.RemoveAll(l => l["cerberus_id"]?.ToString() == cerberusId);
            return Results.Ok();
        });

        app.MapGet(Prefix + "AllLevels", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
                return Results.Json(new JsonArray(account.CerberusLevels.Select(l => (JsonNode)l.DeepClone()).ToArray()));
        });

        app.MapPost(Prefix + "ConnectAccounts", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            var registrationToken = body["registration_token"]?.ToString();
            if (string.IsNullOrWhiteSpace(registrationToken))
                return Results.BadRequest();
            lock (account.Lock)
            {
                account.CerberusRegistrationToken = registrationToken;
                account.CerberusConnectedAt = DateTime.UtcNow;
            }
            return Results.Ok();
        });

        // 404 until the account has been connected.
        app.MapGet(Prefix + "GetStatus", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
            {
                if (account.CerberusRegistrationToken is null)
                    return Results.NotFound();
                return Results.Json(new JsonObject
                {
                    ["user_id"] = account.Id,
                    ["telegram_user_id"] = string.Empty,
                    ["status"] = "connected",
                    ["created_at"] = account.CerberusConnectedAt
                });
            }
        });
    }

    private static string CerberusId(JsonObject body) =>
        $"{body["pair"]}:{body["exchange_type"]?.ToJsonString()}:{body["market_type"]?.ToJsonString()}";
}
