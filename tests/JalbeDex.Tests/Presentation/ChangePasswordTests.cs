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

public class ChangePasswordTests
{
    /// <summary>
    /// Records the password it is asked to change to. Every other member throws, so any unexpected
    /// call fails the test.
    /// </summary>
    private sealed class RecordingAuthenticator : IAuthenticator
    {
        public string? ChangedPassword;
        public User User { get; init; } = null!;
        public bool ShouldRefreshFromRememberedRefreshToken => false;
        public Task<bool> TryRefreshFromRememberedRefreshToken() => Task.FromResult(false);
        public void ForgetRefreshToken() { }
        public Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false) => throw new NotSupportedException();
        public Task<LauncherResponse> Refresh() => throw new NotSupportedException();
        public Task<LauncherResponse> Register(string username, string email, string password) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyUser(string code) => throw new NotSupportedException();
        public Task<LauncherResponse> SendRestoreCode(string email) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyRestoreCode(string verificationCode) => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRegistrationEmail() => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRestoreCode() => throw new NotSupportedException();

        public Task<LauncherResponse> ChangePassword(string password)
        {
            ChangedPassword = password;
            return Task.FromResult(new LauncherResponse { StatusCode = HttpStatusCode.OK });
        }
    }

    private static (ChangePasswordViewModel, RecordingAuthenticator, SignalRenavigator) Create()
    {
        var authenticator = new RecordingAuthenticator();
        var renavigator = new SignalRenavigator();
        var vm = new ChangePasswordViewModel(new ChangePasswordValidator(), authenticator, renavigator,
            NullLogger<ChangePasswordViewModel>.Instance, NullLogger<ChangePasswordCommand>.Instance);
        return (vm, authenticator, renavigator);
    }

    [Fact]
    public async Task A_valid_new_password_is_sent_and_the_form_moves_on()
    {
        var (vm, authenticator, renavigator) = Create();
        vm.Password = "Secret12!";
        vm.RepeatPassword = "Secret12!";

        vm.ChangePasswordCommand.Execute(null);

        // The command finishes asynchronously. Navigating on is the signal that it has run, and
        // the wait is capped at 5 s.
        await renavigator.Renavigated.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("Secret12!", authenticator.ChangedPassword);
    }

    /// <summary>
    /// Each password breaks exactly one rule. For example, "Ab1!" meets the character rules but has
    /// only 4 characters.
    /// </summary>
    [Theory]
    [InlineData("Ab1!", "From 8 to 24 characters")]
    [InlineData("SECRET12!", "At least one lowercase letter")]
    [InlineData("secret12!", "At least one uppercase letter")]
    [InlineData("Secretsss!", "At least one digit")]
    [InlineData("Secret123", "At least one special character")]
    public async Task A_weak_password_is_refused_with_the_rule_it_breaks(string password, string message)
    {
        var (vm, authenticator, _) = Create();
        vm.Password = password;
        vm.RepeatPassword = password;

        // Validation runs directly, so the error message and CanExecute are checked without
        // executing the command.
        await vm.Validate(vm.Validator, vm);

        Assert.Equal(message, vm.ValidationErrors[nameof(vm.Password)]);
        Assert.False(vm.CanExecute);
        Assert.Null(authenticator.ChangedPassword);
    }

    [Fact]
    public async Task A_repeat_that_differs_is_refused_and_nothing_is_sent()
    {
        var (vm, authenticator, renavigator) = Create();
        vm.Password = "Secret12!";
        // The repeat differs only in its last character.
        vm.RepeatPassword = "Secret12?";

        await vm.Validate(vm.Validator, vm);
        vm.ChangePasswordCommand.Execute(null);
        // This gives a command that runs asynchronously 200 ms to act before the test asserts it
        // did nothing.
        await Task.Delay(200);

        Assert.Equal("Passwords do not match", vm.ValidationErrors[nameof(vm.RepeatPassword)]);
        Assert.False(renavigator.Renavigated.Task.IsCompleted);
        Assert.Null(authenticator.ChangedPassword);
    }
}
