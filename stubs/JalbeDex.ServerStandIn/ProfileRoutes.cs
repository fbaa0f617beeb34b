// Stand-in for the product server's profile service ("ps/"), with the fields of 001's Profile,
// EditUserProfileRequest, GetProfilesRequest/Response; kept per account in memory. Errors are a JSON
// string, which 002's ProfileService reads.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace JalbeDex.ServerStandIn;

public static class ProfileRoutes
{
    public static void MapProfileRoutes(this WebApplication app)
    {
        app.MapGet("ps/Accounts/GetCurrentUserProfile", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Unauthorized();
            lock (account.Lock)
                return Results.Json(Profile(account));
        });

        app.MapPost("ps/Accounts/EditUserProfile", (EditBody body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Unauthorized();
            lock (account.Lock)
            {
                account.Bio = body.Bio ?? string.Empty;
                if (!string.IsNullOrEmpty(body.ProfilePicture) && body.ProfilePicture != account.ProfilePicture)
                {
                    account.ProfilePicture = body.ProfilePicture;
                    account.ProfilePictureId = (account.ProfilePictureId ?? 0) + 1;
                }
                return Results.Json(Profile(account));
            }
        });

        app.MapPost("ps/Accounts/DeleteUserProfilePicture", (HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = AuthenticationRoutes.Caller(request, accounts, tokens);
            if (account is null)
                return Unauthorized();
            lock (account.Lock)
            {
                account.ProfilePicture = null;
                account.ProfilePictureId = null;
            }
            return Results.Json(new { });
        });

        // The profiles of the accounts named by user_id in the request; unknown ids are left out.
        app.MapPost("ps/CryptoService/GetProfiles", (JsonObject body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            if (AuthenticationRoutes.Caller(request, accounts, tokens) is null)
                return Unauthorized();
            var profiles = new List<JsonObject>();
            foreach (var item in body["profiles"] as JsonArray ?? [])
            {
                var account = accounts.FindById(item?["user_id"]?.GetValue<string>());
                if (account is null)
                    continue;
                lock (account.Lock)
                    profiles.Add(Profile(account));
            }
            return Results.Json(new { profiles });
        });
    }

    private static JsonObject Profile(Account account) => new()
    {
        ["user_id"] = account.Id,
        ["username"] = account.Username,
        ["bio"] = account.Bio,
        ["ProfilePictureId"] = account.ProfilePictureId,
        ["profile_picture"] = account.ProfilePicture
    };

    private static IResult Unauthorized() => Results.Json("unauthorized", statusCode: StatusCodes.Status401Unauthorized);

    public sealed class EditBody
    {
        [JsonPropertyName("bio")] public string? Bio { get; set; }
        [JsonPropertyName("profile_picture")] public string? ProfilePicture { get; set; }
    }
}
