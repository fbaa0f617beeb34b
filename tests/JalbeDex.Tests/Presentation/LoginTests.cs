using JalbeDex.ApplicationCore.Entities;
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net;
using Xunit;

namespace JalbeDex.Tests.Presentation;

public class LoginTests
{
    /// <summary>
    /// A null loginError answers OK; otherwise it answers BadRequest carrying that error. Every
    /// member the login form should not reach throws, so reaching one fails the test.
    /// </summary>
    private sealed class ScriptedAuthenticator(string? loginError) : IAuthenticator
    {
        public (string Email, string Password, bool Remember)? LoginCall;
        public User User { get; init; } = new();
        public bool ShouldRefreshFromRememberedRefreshToken => false;
        public Task<bool> TryRefreshFromRememberedRefreshToken() => Task.FromResult(false);
        public void ForgetRefreshToken() { }
        public Task<LauncherResponse> Refresh() => throw new NotSupportedException();
        public Task<LauncherResponse> Register(string username, string email, string password) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyUser(string code) => throw new NotSupportedException();
        public Task<LauncherResponse> SendRestoreCode(string email) => throw new NotSupportedException();
        public Task<LauncherResponse> VerifyRestoreCode(string verificationCode) => throw new NotSupportedException();
        public Task<LauncherResponse> ChangePassword(string password) => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRestoreCode() => throw new NotSupportedException();
        public Task<LauncherResponse> ResendRegistrationEmail() => throw new NotSupportedException();

        public Task<LauncherResponse> Login(string email, string password, bool shouldRemember = false)
        {
            // Only the most recent call is kept.
            LoginCall = (email, password, shouldRemember);
            return Task.FromResult(loginError is null
                ? new LauncherResponse { StatusCode = HttpStatusCode.OK }
                : new LauncherResponse { StatusCode = HttpStatusCode.BadRequest, Error = loginError });
        }
    }

    private sealed record Form(LoginViewModel Vm, ScriptedAuthenticator Authenticator, Navigator Navigator,
        SignalRenavigator Preload, SignalRenavigator TryLogin);

    private static Form Create(string? loginError)
    {
        var authenticator = new ScriptedAuthenticator(loginError);
        var navigator = new Navigator(NullLogger<Navigator>.Instance);
        // Only these two renavigators are observed; the others passed to the view model are never
        // awaited.
        SignalRenavigator preload = new(), tryLogin = new();
        // The email is given in mixed case so the test can check that it is lower-cased before it
        // is sent.
        var vm = new LoginViewModel(new LoginValidator(), navigator, new SignalRenavigator(), authenticator,
            new SignalRenavigator(), new SignalRenavigator(), preload, tryLogin, NullLogger<LoginViewModel>.Instance,
            NullLogger<LoginCommand>.Instance, NullLogger<RenavigateCommand>.Instance)
        {
            Email = "Trader@Example.com",
            Password = "Secret12!"
        };
        return new Form(vm, authenticator, navigator, preload, tryLogin);
    }

    [Fact]
    public async Task Signing_in_sends_the_credentials_and_goes_on_to_the_preload()
    {
        var form = Create(loginError: null);
        form.Vm.IsRemembered = true;

        // The command can finish after Execute returns, so the test waits on the renavigator with
        // a 5 s bound instead of asserting at once.
        form.Vm.LoginCommand.Execute(null);

        await form.Preload.Renavigated.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // TryLogin must already be signalled by the time the preload fires.
        Assert.True(form.TryLogin.Renavigated.Task.IsCompleted);
        // Only the email is lower-cased; the password and the remember flag pass through
        // unchanged.
        Assert.Equal(("trader@example.com", "Secret12!", true), form.Authenticator.LoginCall);
    }

    [Fact]
    public async Task Wrong_credentials_return_to_the_same_form_with_the_error()
    {
        var form = Create("Invalid email or password");
        var returned = new TaskCompletionSource();
        // The handler is attached before Execute so the navigation back to the form cannot be
        // missed.
        form.Navigator.StateChanged += () => returned.TrySetResult();

        form.Vm.LoginCommand.Execute(null);

        await returned.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // The navigator shows the same view model instance again, so the typed form and its error
        // survive.
        Assert.Same(form.Vm, form.Navigator.CurrentViewModel);
        Assert.Equal("Invalid email or password", form.Vm.ErrorStore.Message);
        Assert.False(form.Preload.Renavigated.Task.IsCompleted);
    }
}
