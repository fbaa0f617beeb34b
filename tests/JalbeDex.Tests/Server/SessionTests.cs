using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.ProfileServices;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using JalbeDex.Presentation.State.Authenticators;
using ProductServerFixture = JalbeDex.Tests.DataAccessLayer.ProductServerFixture;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Server;

/// <summary>
/// The app's sign-in chain as 004 joins it (Authenticator over ServerAuthenticationService over
/// ServerHttpClient) against the server stand-in.
/// </summary>
public class SessionTests(ProductServerFixture server) : IClassFixture<ProductServerFixture>
{
    /// <summary>Sign-in is not remembered in these tests, so nothing is ever protected.</summary>
    private sealed class NoProtection : IProtectionService
    {
        public string Protect(string data) => throw new NotSupportedException();
        public string Unprotect(string base64String) => throw new NotSupportedException();
    }

    internal static Authenticator NewAuthenticator(ProductServerFixture server) =>
        new(new ServerAuthenticationService(new ServerHttpClient(server.Client("as/"), NullLogger<ServerHttpClient>.Instance),
                                            NullLogger<ServerAuthenticationService>.Instance),
            new User(), new NoProtection(), NullLogger<Authenticator>.Instance);

    private static async Task<string> MailedCode(ProductServerFixture server, string email)
    {
        var mail = await server.Client("").GetFromJsonAsync<Dictionary<string, string>>($"test/mail?email={Uri.EscapeDataString(email)}");
        return mail!["code"];
    }

    internal static async Task<Authenticator> SignedIn(ProductServerFixture server, string email)
    {
        var authenticator = NewAuthenticator(server);
        Assert.True((await authenticator.Register(email, "trader", "secret-1")).IsSuccess());
        Assert.True((await authenticator.VerifyUser(await MailedCode(server, email))).IsSuccess());
        Assert.True((await authenticator.Login(email, "secret-1")).IsSuccess());
        return authenticator;
    }

    [Fact]
    public async Task A_refresh_renews_the_session_and_the_replaced_refresh_token_is_refused()
    {
        var authenticator = await SignedIn(server, "refresh@example.test");
        var (accessBefore, refreshBefore) = (authenticator.User.AuthorizationToken, authenticator.User.RefreshToken);

        Assert.True((await authenticator.Refresh()).IsSuccess());

        Assert.NotEqual(accessBefore, authenticator.User.AuthorizationToken);
        var client = server.Client("ps/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticator.User.AuthorizationToken);
        Assert.Equal("trader", (await new ProfileService(client).GetCurrentUserProfile()).AsT0.Username);
        authenticator.User.RefreshToken = refreshBefore;
        Assert.Equal(HttpStatusCode.Unauthorized, (await authenticator.Refresh()).StatusCode);
    }

    [Fact]
    public async Task A_restored_password_replaces_the_old_one_and_ends_the_old_session()
    {
        const string email = "restore@example.test";
        var session = await SignedIn(server, email);
        var authenticator = NewAuthenticator(server);

        Assert.True((await authenticator.SendRestoreCode(email)).IsSuccess());
        Assert.False((await authenticator.VerifyRestoreCode("000000x")).IsSuccess());
        Assert.True((await authenticator.VerifyRestoreCode(await MailedCode(server, email))).IsSuccess());
        Assert.True((await authenticator.ChangePassword("secret-2")).IsSuccess());

        Assert.Equal(HttpStatusCode.Unauthorized, (await NewAuthenticator(server).Login(email, "secret-1")).StatusCode);
        Assert.True((await NewAuthenticator(server).Login(email, "secret-2")).IsSuccess());
        Assert.False((await session.Refresh()).IsSuccess());
    }
}
