/*
 * Signs a user in from a LoginViewModel. After clearing the old error and re-validating, it
 * navigates through the try-login renavigator. It then calls the authenticator with the
 * lower-cased email, the password and the remember flag. Exactly one final destination is chosen:
 * preload on success, verify when the account is reported inactive and a registration email was
 * resent, and otherwise back to login with a message in the error store. The finally block makes
 * that final navigation happen even when a call throws.
 */
using System.Windows;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using System.ComponentModel;

namespace JalbeDex.Presentation.Commands;

public class LoginCommand : AsyncCommandBase
{
    private readonly LoginViewModel _loginViewModel;
    private readonly IAuthenticator _authenticator;
    private readonly IRenavigator _verifyRenavigator;
    private readonly IRenavigator _preloadRenavigator;
    private readonly IRenavigator _tryLoginRenavigator;
    private readonly IRenavigator _loginRenavigator;
    
    /// <summary>
    /// The four renavigators share one type and are told apart only by position, so callers must
    /// pass them in this order.
    /// </summary>
    public LoginCommand(LoginViewModel loginViewModel,
        IAuthenticator authenticator, ILogger<LoginCommand> logger,
        IRenavigator verifyRenavigator, IRenavigator preloadRenavigator,
        IRenavigator tryLoginRenavigator, IRenavigator loginRenavigator) : base(logger)
    {
        _loginViewModel = loginViewModel;
        _authenticator = authenticator;
        _verifyRenavigator = verifyRenavigator;
        _preloadRenavigator = preloadRenavigator;
        _tryLoginRenavigator = tryLoginRenavigator;
        _loginRenavigator = loginRenavigator;

        _loginViewModel.PropertyChanged += LoginViewModel_PropertyChanged;
        Logger.LogInformation("Initialized LoginCommand");
    }

    protected override async Task ExecuteAsync(object? parameter)
    {
        _loginViewModel.ErrorStore.Message = string.Empty;

        Logger.LogInformation("Location: LoginCommand - Started general validation");
        await _loginViewModel.Validate(_loginViewModel.Validator, _loginViewModel);
        Logger.LogInformation("Location: LoginCommand - Finished general validation");
        
        if (!_loginViewModel.CanExecute)
        {
            Logger.LogInformation("Location: LoginCommand - Validation wasn't passed");
            return;
        }
        // Reached only after validation passes, so a failed validation never leaves the login
        // view.
        _tryLoginRenavigator.Renavigate();

        // This default means every path that sets no other target, including exceptions and
        // unrecognized errors, ends on the login view.
        IRenavigator finalRenavigator = _loginRenavigator;

        try
        {
            Logger.LogInformation("Location: LoginCommand - Calling Login of Authenticator: {Email}",
                _loginViewModel.Email);
            // Only the email sent here is lower-cased; the logged value and the one copied to
            // User.Email keep the typed casing.
            var response = await _authenticator.Login(_loginViewModel.Email.ToLower(), 
                _loginViewModel.Password, _loginViewModel.IsRemembered);
            Logger.LogInformation("Location: LoginCommand - Got response of Authenticator");
            
            
            if (response.IsSuccess())
            {
                finalRenavigator = _preloadRenavigator;
                // Returning inside try still runs the finally block, which performs the navigation
                // to preload.
                return;
            }

            // Error strings are matched exactly, so any other wording or casing falls to the
            // default branch.
            switch (response.Error)
            {
                case "user not active":
                    // ResendRegistrationEmail takes no email argument, so the address is put on
                    // the authenticator's User before the call.
                    _authenticator.User.Email = _loginViewModel.Email;
                    var resendResponse = await _authenticator.ResendRegistrationEmail();
                    if(resendResponse.IsSuccess())
                        finalRenavigator = _verifyRenavigator;
                    else
                        _loginViewModel.ErrorStore.Message = AuthStrings.LoginErrorServerNotResponding;
                    break;
                case "invalid email or password":
                    _loginViewModel.ErrorStore.Message = AuthStrings.LoginErrorInvalidCredentials;
                    break;
                default:
                    // Example: an Error of "timeout" gives LoginErrorUnknown; a failed response
                    // with a null or empty Error gives LoginErrorInvalidCredentials.
                    _loginViewModel.ErrorStore.Message = !string.IsNullOrEmpty(response.Error)? 
                        AuthStrings.LoginErrorUnknown: AuthStrings.LoginErrorInvalidCredentials;
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("Location: LoginCommand - Got exception during execution: {Ex}",ex);
            _loginViewModel.ErrorStore.Message = AuthStrings.LoginErrorServerNotResponding;
        }
        finally
        {
            // Runs after every outcome of the authentication call; the earlier validation return
            // happens before this try, so it skips this navigation.
            finalRenavigator.Renavigate();
        }
    }
    
    private void LoginViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LoginViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
