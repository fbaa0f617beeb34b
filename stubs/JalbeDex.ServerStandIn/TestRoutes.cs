// Stand-in test hooks: the only way an account gets a licence ("license" claim of "lite" or "pro" in the
// tokens issued afterwards), the mailbox a test reads the codes from (they are also logged), and the way
// heatmap density records get into the stand-in. Mapped only when a
// test builds the stand-in with withTestRoutes: true.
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
    }

    public sealed class LicenceBody
    {
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("licence")] public string? Licence { get; set; }
    }
}
