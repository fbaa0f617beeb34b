// Stand-in for the product server's settings sync ("cs/", 002's AppConfigurationManager) and key store
// ("kcs/", 002's RemoteEncryptionService): kept per account in memory.
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn;

public static class SettingsRoutes
{
    public static void MapSettingsRoutes(this WebApplication app)
    {
        // The synced settings; 404 while the account has none, so the client seeds them.
        app.MapGet("cs/Configuration/Get", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
                return account.Configuration is null ? Results.NotFound() : Results.Json(account.Configuration);
        });

        // An update: each section sent (not null) replaces the stored one; the others stay.
        app.MapPost("cs/Configuration/Post", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
            {
                account.Configuration ??= new JsonObject();
                foreach (var (name, section) in body)
                {
                    if (section is not null)
                        account.Configuration[name] = section.DeepClone();
                }
            }
            return Results.Ok();
        });

        // A whole configuration: replaces what is stored.
        app.MapPost("cs/Configuration/Load", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
                account.Configuration = (JsonObject)body.DeepClone();
            return Results.Ok();
        });

        // The client asks the server to keep what it holds before it resets its own copy; the stand-in
        // keeps everything already, so it only acknowledges a known account.
        app.MapPost("cs/Configuration/ForceSave", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
            AuthenticationRoutes.Caller(request, accounts, tokens) is null ? Results.Unauthorized() : Results.Ok());

        app.MapPost("kcs/Security/SetKey", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            if (!Guid.TryParse(body["device_id"]?.ToString(), out var deviceId) ||
                string.IsNullOrEmpty(body["ckey"]?.ToString()) || string.IsNullOrEmpty(body["init_vector"]?.ToString()))
                return Results.BadRequest();
            lock (account.Lock)
                account.DeviceKeys[deviceId] = (JsonObject)body.DeepClone();
            return Results.Ok();
        });

        app.MapGet("kcs/Security/GetKey", (Guid id, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Results.Unauthorized();
            lock (account.Lock)
                return account.DeviceKeys.TryGetValue(id, out var key) ? Results.Json(key) : Results.NotFound();
        });
    }
}
