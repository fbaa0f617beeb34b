// Stand-in test hook: the only way an account gets a licence ("license" claim of "lite" or "pro" in the
// tokens issued afterwards). Mapped only when a test builds the stand-in with withTestRoutes: true.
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
    }

    public sealed class LicenceBody
    {
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("licence")] public string? Licence { get; set; }
    }
}
