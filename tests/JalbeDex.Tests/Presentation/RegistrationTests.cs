using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net;
using Xunit;

namespace JalbeDex.Tests.Presentation;

public class RegistrationTests
{
    private sealed class RecordingAuthenticator : IAuthenticator
    {
        public (string Email, string Username, string Password)? RegisterCall;
        public User User { get; init; } = null!;
        public bool ShouldRefreshFromRememberedRefreshToken => false;
        public Task<bool> TryRefreshFromRememberedRefreshToken() => Task.FromResult(false);
        public void ForgetRefreshToken() { }
        public Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false) => throw new NotSupportedException();
        public Task<LauncherResponse> Refresh() => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyUser(string code) => throw new NotSupportedException();
        public Task<LauncherResponse> SendRestoreCode(string email) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyRestoreCode(string verificationCode) => throw new NotSupportedException();
        public Task<LauncherResponse> ChangePassword(string password) => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRegistrationEmail() => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRestoreCode() => throw new NotSupportedException();

        /// <summary>
        /// The first argument is recorded as Email, and the assertion expects the email in that
        /// position, whatever the parameter names say.
        /// </summary>
        public Task<LauncherResponse> Register(string email, string username, string password)
        {
            RegisterCall = (email, username, password);
            return Task.FromResult(new LauncherResponse { StatusCode = HttpStatusCode.OK });
        }
    }

    private static (RegistrationViewModel, RecordingAuthenticator, SignalRenavigator) Create()
    {
        var authenticator = new RecordingAuthenticator();
        var renavigator = new SignalRenavigator();
        // RepeatPassword matches Password so the only thing left to block sending is the policy
        // flag.
        var vm = new RegistrationViewModel(new RegistrationValidator(), authenticator, renavigator,
            NullLogger<RegistrationViewModel>.Instance, NullLogger<RegisterCommand>.Instance)
        {
            Email = "Trader@Example.com",
            Username = "trader7",
            Password = "Secret12!",
            RepeatPassword = "Secret12!"
        };
        return (vm, authenticator, renavigator);
    }

    [Fact]
    public async Task A_valid_sign_up_sends_the_lower_cased_email_and_moves_on()
    {
        var (vm, authenticator, renavigator) = Create();
        // Without this, nothing is sent (see the next test).
        vm.IsPolicyAccepted = true;

        vm.RegisterCommand.Execute(null);

        await renavigator.Renavigated.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // The email arrives lower-cased; the username and password arrive unchanged.
        Assert.Equal(("trader@example.com", "trader7", "Secret12!"), authenticator.RegisterCall);
    }

    [Fact]
    public async Task Without_the_policy_accepted_nothing_is_sent()
    {
        var (vm, authenticator, renavigator) = Create();

        vm.RegisterCommand.Execute(null);
        // A refusal signals nothing, so the test waits a fixed 200 ms before checking that nothing
        // happened.
        await Task.Delay(200);

        Assert.Equal("Accept the privacy policy and the terms of use", vm.ErrorStore.Message);
        Assert.False(renavigator.Renavigated.Task.IsCompleted);
        Assert.Null(authenticator.RegisterCall);
    }

    /// <summary>
    /// The rules: 4 to 24 characters, Latin letters and digits only, and at least one letter. "abc"
    /// is too short, "trader_7" has an underscore, and "12345" has no letter.
    /// </summary>
    [Theory]
    [InlineData("abc", "From 4 to 24 characters")]
    [InlineData("trader_7", "Latin letters and digits only")]
    [InlineData("12345", "At least one Latin letter")]
    public async Task A_username_breaking_a_rule_is_refused_with_that_rule(string username, string message)
    {
        var (vm, authenticator, _) = Create();
        vm.IsPolicyAccepted = true;
        vm.Username = username;

        // Validate is called directly, so this checks the validator and CanRegister without
        // running the command.
        await vm.Validate(vm.Validator, vm);

        Assert.Equal(message, vm.ValidationErrors[nameof(vm.Username)]);
        Assert.False(vm.CanRegister);
        Assert.Null(authenticator.RegisterCall);
    }
}
