// Stand-in for the product server's sign-in service ("as/"), with the routes, verbs and JSON fields of
// 002's ServerAuthenticationService / ServerHttpClient and 001's Requests.Authentication DTOs: a JSON
// body in, {"error": ...} or {"refreshToken": ...} out, the access token in the "Authorization:
// Bearer ..." response header.
using System.Text.Json.Serialization;

namespace JalbeDex.ServerStandIn;

public static class AuthenticationRoutes
{
    public const string Prefix = "as/Authentication/";

    public static void MapAuthenticationRoutes(this WebApplication app)
    {
        app.MapPost(Prefix + "Register", (AuthBody body, AccountStore accounts) =>
        {
            if (string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrWhiteSpace(body.Password))
                return Error(StatusCodes.Status400BadRequest, "email and password are required");

            var account = accounts.Create(body.Email.Trim(), body.Username ?? string.Empty, body.Password);
            if (account is null)
                return Error(StatusCodes.Status400BadRequest, "email already in use");

            lock (account.Lock)
                account.VerificationCode = accounts.MailCode(account.Email, "verification");
            return Results.Json(new { });
        });

        app.MapPost(Prefix + "VerifyUser", (AuthBody body, AccountStore accounts) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null)
                return Error(StatusCodes.Status404NotFound, "account not found");
            lock (account.Lock)
            {
                if (account.VerificationCode is null || account.VerificationCode != body.Code)
                    return Error(StatusCodes.Status400BadRequest, "invalid code");
                account.Verified = true;
                account.VerificationCode = null;
            }
            return Results.Json(new { });
        });

        app.MapPost(Prefix + "ResendRegistrationEmail", (AuthBody body, AccountStore accounts) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null)
                return Error(StatusCodes.Status404NotFound, "account not found");
            lock (account.Lock)
            {
                if (account.Verified)
                    return Error(StatusCodes.Status400BadRequest, "account already verified");
                account.VerificationCode = accounts.MailCode(account.Email, "verification");
            }
            return Results.Json(new { });
        });

        app.MapPost(Prefix + "Login", (AuthBody body, AccountStore accounts, TokenIssuer tokens, HttpResponse response) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null || body.Password is null || !AccountStore.CheckPassword(account, body.Password))
                return Error(StatusCodes.Status401Unauthorized, "invalid email or password");
            if (!account.Verified)
                return Error(StatusCodes.Status403Forbidden, "user not active");
            return SignIn(account, tokens, response);
        });

        // The refresh token comes as the Authorization header (the client sends "Bearer <refreshToken>");
        // it is used once and replaced.
        app.MapPost(Prefix + "Refresh", (HttpRequest request, AccountStore accounts, TokenIssuer tokens, HttpResponse response) =>
        {
            var refreshToken = TokenIssuer.FromHeader(request);
            var account = refreshToken is null ? null : accounts.FindByRefreshToken(refreshToken);
            if (account is null)
                return Error(StatusCodes.Status401Unauthorized, "invalid refresh token");
            return SignIn(account, tokens, response);
        });

        // An unknown e-mail is a 400, which 004's SendRestoreCodeCommand reads as "e-mail not found".
        app.MapPost(Prefix + "SendRestoreCode", (AuthBody body, AccountStore accounts) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null)
                return Error(StatusCodes.Status400BadRequest, "account not found");
            lock (account.Lock)
            {
                account.RestoreCode = accounts.MailCode(account.Email, "restore");
                account.RestoreCodeVerified = false;
            }
            return Results.Json(new { });
        });

        // On success the client gets an access token in the header, which ChangePassword sends back.
        app.MapPost(Prefix + "VerifyRestoreCode", (AuthBody body, AccountStore accounts, TokenIssuer tokens, HttpResponse response) =>
        {
            var account = accounts.Find(body.Email);
            if (account is null)
                return Error(StatusCodes.Status404NotFound, "account not found");
            lock (account.Lock)
            {
                if (account.RestoreCode is null || account.RestoreCode != body.Token)
                    return Error(StatusCodes.Status400BadRequest, "invalid code");
                account.RestoreCodeVerified = true;
            }
            response.Headers.Authorization = "Bearer " + tokens.CreateAccessToken(account);
            return Results.Json(new { });
        });

        // Needs the access token of VerifyRestoreCode (Authorization header) and the verified code
        // ("token"); signs every session of the account out.
        app.MapPost(Prefix + "ChangePassword", (AuthBody body, HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        {
            var account = accounts.FindById(tokens.Validate(TokenIssuer.FromHeader(request)));
            if (account is null)
                return Error(StatusCodes.Status401Unauthorized, "unauthorized");
            if (string.IsNullOrWhiteSpace(body.Password))
                return Error(StatusCodes.Status400BadRequest, "password is required");
            lock (account.Lock)
            {
                if (!account.RestoreCodeVerified || account.RestoreCode is null || account.RestoreCode != body.Token)
                    return Error(StatusCodes.Status400BadRequest, "invalid code");
                AccountStore.SetPassword(account, body.Password);
                account.RestoreCode = null;
                account.RestoreCodeVerified = false;
                account.RefreshToken = null;
            }
            return Results.Json(new { });
        });
    }

    /// <summary>
    /// The account whose access token the request carries, or null.
    /// </summary>
    public static Account? Caller(HttpRequest request, AccountStore accounts, TokenIssuer tokens) =>
        accounts.FindById(tokens.Validate(TokenIssuer.FromHeader(request)));

    public static IResult Error(int statusCode, string error) =>
        Results.Json(new { error }, statusCode: statusCode);

    private static IResult SignIn(Account account, TokenIssuer tokens, HttpResponse response)
    {
        string refreshToken;
        lock (account.Lock)
            account.RefreshToken = refreshToken = TokenIssuer.CreateRefreshToken();
        response.Headers.Authorization = "Bearer " + tokens.CreateAccessToken(account);
        return Results.Json(new { refreshToken });
    }

    /// <summary>
    /// The fields of 001's authentication requests (email, username, password, OS, code, token).
    /// </summary>
    public sealed class AuthBody
    {
        [JsonPropertyName("email")] public string? Email { get; set; }
        [JsonPropertyName("username")] public string? Username { get; set; }
        [JsonPropertyName("password")] public string? Password { get; set; }
        [JsonPropertyName("OS")] public string? OperatingSystem { get; set; }
        [JsonPropertyName("code")] public string? Code { get; set; }
        [JsonPropertyName("token")] public string? Token { get; set; }
    }
}
