using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.ProfileServices;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State.Authenticators;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Tests.Presentation;
using ProductServerFixture = JalbeDex.Tests.DataAccessLayer.ProductServerFixture;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JalbeDex.Tests.Server;

/// <summary>
/// The app's sign-in chain as 004 joins it (Authenticator over ServerAuthenticationService over
/// ServerHttpClient, the Paywall reading the tokens it gets) against the server stand-in.
/// </summary>
public class SessionTests(ProductServerFixture server) : IClassFixture<ProductServerFixture>
{
    /// <summary>Sign-in is not remembered in these tests, so nothing is ever protected.</summary>
    private sealed class NoProtection : IProtectionService
    {
        /// <summary>
        /// Any call throws, so a test that ever reaches protection fails instead of passing
        /// unnoticed.
        /// </summary>
        public string Protect(string data) => throw new NotSupportedException();
        public string Unprotect(string base64String) => throw new NotSupportedException();
    }

    /// <summary>
    /// Each call builds a new chain with its own empty User. Two authenticators for one email
    /// therefore hold separate sessions.
    /// </summary>
    internal static Authenticator NewAuthenticator(ProductServerFixture server) =>
        new(new ServerAuthenticationService(new ServerHttpClient(server.Client("as/"), NullLogger<ServerHttpClient>.Instance),
                                            NullLogger<ServerAuthenticationService>.Instance),
            new User(), new NoProtection(), NullLogger<Authenticator>.Instance);

    /// <summary>
    /// Reads the code the server mailed to the address through its test endpoint. The email is
    /// escaped so characters such as '@' survive in the query.
    /// </summary>
    private static async Task<string> MailedCode(ProductServerFixture server, string email)
    {
        var mail = await server.Client("").GetFromJsonAsync<Dictionary<string, string>>($"test/mail?email={Uri.EscapeDataString(email)}");
        // A mail without a code throws here, which fails the calling test.
        return mail!["code"];
    }

    /// <summary>
    /// The order is register, verify, then log in. A login before verification is answered with the
    /// verification form instead. Each email registers only once per fixture, so every test uses
    /// its own address.
    /// </summary>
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
        // Both tokens are kept before the refresh so the old refresh token can be replayed
        // afterwards.
        var (accessBefore, refreshBefore) = (authenticator.User.AuthorizationToken, authenticator.User.RefreshToken);

        Assert.True((await authenticator.Refresh()).IsSuccess());

        Assert.NotEqual(accessBefore, authenticator.User.AuthorizationToken);
        // The new access token must also be accepted by the profile service, not just differ from
        // the old one.
        var client = server.Client("ps/");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authenticator.User.AuthorizationToken);
        Assert.Equal("trader", (await new ProfileService(client).GetCurrentUserProfile()).AsT0.Username);
        // Puts the replaced refresh token back. A refresh with it must now be refused with 401.
        authenticator.User.RefreshToken = refreshBefore;
        Assert.Equal(HttpStatusCode.Unauthorized, (await authenticator.Refresh()).StatusCode);
    }

    [Fact]
    public async Task A_restored_password_replaces_the_old_one_and_ends_the_old_session()
    {
        const string email = "restore@example.test";
        var session = await SignedIn(server, email);
        // A second authenticator without a session restores the password. The signed-in session is
        // kept to check that it ends.
        var authenticator = NewAuthenticator(server);

        Assert.True((await authenticator.SendRestoreCode(email)).IsSuccess());
        // A wrong code is refused first, and the mailed code must still work after it.
        Assert.False((await authenticator.VerifyRestoreCode("000000x")).IsSuccess());
        Assert.True((await authenticator.VerifyRestoreCode(await MailedCode(server, email))).IsSuccess());
        Assert.True((await authenticator.ChangePassword("secret-2")).IsSuccess());

        // Fresh authenticators, so neither login reuses the state of an earlier one.
        Assert.Equal(HttpStatusCode.Unauthorized, (await NewAuthenticator(server).Login(email, "secret-1")).StatusCode);
        Assert.True((await NewAuthenticator(server).Login(email, "secret-2")).IsSuccess());
        // The refresh token from before the change no longer renews the session.
        Assert.False((await session.Refresh()).IsSuccess());
    }

    [Fact]
    public async Task Signing_in_before_verifying_mails_a_new_code_and_shows_the_verification_form()
    {
        const string email = "unverified@example.test";
        var authenticator = NewAuthenticator(server);
        Assert.True((await authenticator.Register(email, "trader", "secret-1")).IsSuccess());
        // verify fires if the login goes to the verification form. back fires on any change of the
        // navigator. Whichever fires first decides the test.
        SignalRenavigator verify = new(), back = new();
        var navigator = new Navigator(NullLogger<Navigator>.Instance);
        var login = new LoginViewModel(new LoginValidator(), navigator, new SignalRenavigator(),
            authenticator, new SignalRenavigator(), verify, new SignalRenavigator(), new SignalRenavigator(),
            NullLogger<LoginViewModel>.Instance, NullLogger<LoginCommand>.Instance, NullLogger<RenavigateCommand>.Instance)
        { Email = email, Password = "secret-1" };
        navigator.StateChanged += () => back.Renavigated.TrySetResult();

        // Execute returns before the command finishes, so the outcome is awaited through the two
        // signals with a 10 s limit.
        login.LoginCommand.Execute(null);

        Assert.Same(verify.Renavigated.Task, await Task.WhenAny(verify.Renavigated.Task, back.Renavigated.Task).WaitAsync(TimeSpan.FromSeconds(10)));
        // The code mailed after the refused sign-in must verify the user.
        Assert.True((await authenticator.VerifyUser(await MailedCode(server, email))).IsSuccess());
    }

    [Fact]
    public async Task Signing_up_again_with_a_registered_email_is_told_back_on_the_form()
    {
        const string email = "taken@example.test";
        // Registered first through another authenticator, so the form's attempt is the second with
        // this email.
        Assert.True((await NewAuthenticator(server).Register(email, "trader", "secret-1")).IsSuccess());
        var form = new RegistrationViewModel(new RegistrationValidator(), NewAuthenticator(server), new SignalRenavigator(),
            NullLogger<RegistrationViewModel>.Instance, NullLogger<RegisterCommand>.Instance)
        { Email = email, Username = "trader8", Password = "Secret12!", RepeatPassword = "Secret12!", IsPolicyAccepted = true };

        form.RegisterCommand.Execute(null);
        // Polls up to 250 × 20 ms = 5 s for the command to post its error.
        for (var i = 0; i < 250 && string.IsNullOrEmpty(form.ErrorStore.Message); i++)
            await Task.Delay(20);

        Assert.Equal("This email is already in use", form.ErrorStore.Message);
    }

    [Fact]
    public async Task The_paywall_stays_locked_without_a_licence_and_opens_once_the_account_has_one()
    {
        const string email = "paywall@example.test";
        var authenticator = await SignedIn(server, email);
        var logger = new JalbeDex.Tests.DataAccessLayer.RecordingLogger<IPaywall>();
        // The configuration is read only when access is denied to a user (AccessDeniedAction), not by the licence check.
        var paywall = new Paywall(authenticator.User, logger, null!, new GeoLocationService(new HttpClient(), NullLogger<GeoLocationService>.Instance));
        // RunContinuationsAsynchronously keeps the awaiting test from running inside the paywall's
        // event call.
        var opened = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        paywall.PermissionChanged += access => opened.TrySetResult(access);

        await paywall.Initialize();
        // Waits up to 100 × 50 ms = 5 s for the critical entry the paywall logs while no licence
        // is found.
        for (var waited = 0; !logger.Entries.ToArray().Any(e => e.Level == LogLevel.Critical) && waited < 100; waited++)
            await Task.Delay(50);
        Assert.Contains(logger.Entries.ToArray(), e => e.Level == LogLevel.Critical);
        Assert.False(paywall.HasAccess);

        (await server.Client("").PostAsJsonAsync("test/licence", new { email, licence = "pro" })).EnsureSuccessStatusCode();
        // The licence reaches the paywall only through new tokens, so a refresh is needed after
        // granting it.
        Assert.True((await authenticator.Refresh()).IsSuccess());

        // A 5 s limit, so a missing PermissionChanged fails the test instead of hanging it.
        Assert.True(await opened.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.True(paywall.HasAccess);
    }
}
