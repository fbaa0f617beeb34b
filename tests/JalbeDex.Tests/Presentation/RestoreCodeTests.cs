using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Tests.DataAccessLayer;
using JalbeDex.Tests.Server;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net;
using Xunit;

namespace JalbeDex.Tests.Presentation;

/// <summary>
/// The shared server fixture is used only by the unknown-email test; the others use the scripted
/// authenticator.
/// </summary>
public class RestoreCodeTests(ProductServerFixture server) : IClassFixture<ProductServerFixture>
{
    /// <summary>
    /// Both restore calls answer with the same scripted status and record what they were given.
    /// </summary>
    private sealed class ScriptedAuthenticator(HttpStatusCode status) : IAuthenticator
    {
        public string? SentTo;
        public string? VerifiedCode;
        public User User { get; init; } = null!;
        public bool ShouldRefreshFromRememberedRefreshToken => false;
        public Task<bool> TryRefreshFromRememberedRefreshToken() => Task.FromResult(false);
        public void ForgetRefreshToken() { }
        public Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false) => throw new NotSupportedException();
        public Task<LauncherResponse> Refresh() => throw new NotSupportedException();
        public Task<LauncherResponse> Register(string username, string email, string password) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyUser(string code) => throw new NotSupportedException();
        public Task<LauncherResponse> ChangePassword(string password) => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRegistrationEmail() => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRestoreCode() => throw new NotSupportedException();

        public Task<LauncherResponse> SendRestoreCode(string email)
        {
            SentTo = email;
            return Task.FromResult(new LauncherResponse { StatusCode = status });
        }

        public Task<LauncherResponse> VerifyRestoreCode(string verificationCode)
        {
            VerifiedCode = verificationCode;
            return Task.FromResult(new LauncherResponse { StatusCode = status });
        }
    }

    /// <summary>
    /// Polls every 20 ms for at most 500 tries (about 10 s). It returns quietly on timeout, leaving
    /// the following assertion to report the failure.
    /// </summary>
    private static async Task WaitForMessage(MessageStore store)
    {
        for (int i = 0; i < 500 && string.IsNullOrEmpty(store.Message); i++)
            await Task.Delay(20);
    }

    [Fact]
    public async Task Sending_the_code_goes_to_the_lower_cased_email_and_on_to_code_entry()
    {
        var authenticator = new ScriptedAuthenticator(HttpStatusCode.OK);
        var next = new SignalRenavigator();
        // A mixed-case email checks the lower-casing before sending.
        var vm = new SendRestoreCodeViewModel(new SendRestoreCodeValidator(), authenticator, next,
            NullLogger<SendRestoreCodeViewModel>.Instance, NullLogger<SendRestoreCodeCommand>.Instance)
        {
            Email = "Trader@Example.com"
        };

        vm.SendRestoreCodeCommand.Execute(null);

        await next.Renavigated.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("trader@example.com", authenticator.SentTo);
    }

    [Fact]
    public async Task An_unknown_email_is_told_back_by_the_server_and_the_form_stays()
    {
        var next = new SignalRenavigator();
        // This is a real authenticator against the server fixture, so the asserted message is what
        // the server's reply puts into ErrorStore.
        var vm = new SendRestoreCodeViewModel(new SendRestoreCodeValidator(), SessionTests.NewAuthenticator(server), next,
            NullLogger<SendRestoreCodeViewModel>.Instance, NullLogger<SendRestoreCodeCommand>.Instance)
        {
            Email = "nobody@example.test"
        };

        vm.SendRestoreCodeCommand.Execute(null);
        await WaitForMessage(vm.ErrorStore);

        Assert.Equal("No account with this email", vm.ErrorStore.Message);
        Assert.False(next.Renavigated.Task.IsCompleted);
    }

    [Fact]
    public async Task A_verified_code_moves_on_to_the_new_password_and_an_expired_one_is_refused()
    {
        // An OK answer moves the form on, and the code is passed through unchanged.
        var accepted = new ScriptedAuthenticator(HttpStatusCode.OK);
        var next = new SignalRenavigator();
        var vm = new VerifyRestoreCodeViewModel(new VerifyRestoreCodeValidator(), accepted, next,
            NullLogger<VerifyRestoreCodeViewModel>.Instance, NullLogger<ResendRestoreCodeCommand>.Instance,
            NullLogger<VerifyRestoreCodeCommand>.Instance)
        {
            VerificationCode = "123456"
        };

        vm.VerifyRestoreCodeCommand.Execute(null);

        await next.Renavigated.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("123456", accepted.VerifiedCode);

        var refusedNext = new SignalRenavigator();
        // This authenticator answers Unauthorized with no error text, so the message asserted
        // below must come from the view model's own handling of that status.
        var refused = new VerifyRestoreCodeViewModel(new VerifyRestoreCodeValidator(), new ScriptedAuthenticator(HttpStatusCode.Unauthorized), refusedNext,
            NullLogger<VerifyRestoreCodeViewModel>.Instance, NullLogger<ResendRestoreCodeCommand>.Instance,
            NullLogger<VerifyRestoreCodeCommand>.Instance)
        {
            VerificationCode = "000000"
        };

        refused.VerifyRestoreCodeCommand.Execute(null);
        await WaitForMessage(refused.ErrorStore);

        Assert.Equal("The code is invalid or has expired", refused.ErrorStore.Message);
        Assert.False(refusedNext.Renavigated.Task.IsCompleted);
    }
}
