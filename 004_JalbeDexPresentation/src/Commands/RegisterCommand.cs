/*
 * Runs the sign-up action for the registration form. It clears the previous error, validates the
 * view model and checks the privacy-policy flag. It then sends the lowercased email, the username
 * and the password to the authenticator. A successful response moves on through the renavigator,
 * while a failed response or any exception becomes a localized message in the view model's
 * ErrorStore. The constructor also listens to the view model, so changes to its CanExecute
 * property reach OnCanExecuteChanged.
 */
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Security.RightsManagement;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class RegisterCommand : AsyncCommandBase
{
    private readonly RegistrationViewModel _registrationViewModel;
    private readonly IAuthenticator _authenticator;
    private readonly IRenavigator _renavigator;

    public RegisterCommand(RegistrationViewModel registrationViewModel, IAuthenticator authenticator, IRenavigator renavigator, ILogger<RegisterCommand> logger) : base(logger)
    {
        _registrationViewModel = registrationViewModel;
        _authenticator = authenticator;
        _renavigator = renavigator;
        Logger = logger;

        _registrationViewModel.PropertyChanged += RegistrationViewModel_PropertyChanged;

        Logger.LogInformation("Initialized RegisterCommand");
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        // Cleared first so an error from an earlier attempt doesn't stay on screen after a retry.
        _registrationViewModel.ErrorStore.Message = string.Empty;

        Logger.LogInformation("Location: RegisterCommand - Started general validation");

        await _registrationViewModel.Validate<RegistrationViewModel>(_registrationViewModel.Validator, _registrationViewModel);

        Logger.LogInformation("Location: RegisterCommand - Finished general validation");

        // Setting the policy message does not return. The CanRegister check below decides whether
        // the attempt stops, and the message stays visible if it does.
        if (!_registrationViewModel.IsPolicyAccepted)
        {
            Logger.LogInformation("Location: RegisterCommand - Privacy Policy wasn't accepted");
            _registrationViewModel.ErrorStore.Message = AuthStrings.RegisterErrorAcceptPpta;
        }

        if (!_registrationViewModel.CanRegister)
        {
            Logger.LogInformation("Location: RegisterCommand - Validation wasn't passed");
            return;
        }

        try
        {
            Logger.LogInformation("Location: RegisterCommand - Calling Register of Authenticator: {Email}, {Username}",
                _registrationViewModel.Email, _registrationViewModel.Username);

            // Only the email is lowercased; the username and password go to the authenticator
            // exactly as typed.
            LauncherResponse response = await _authenticator.Register(_registrationViewModel.Email.ToLower(), _registrationViewModel.Username, _registrationViewModel.Password);

            Logger.LogInformation("Location: RegisterCommand - Got response of Authenticator");

            if (response.IsSuccess())
            {
                _renavigator.Renavigate();
                return;
            }

            // Error texts are compared exactly, so a BadRequest whose Error reads "Email already
            // in use" matches neither case and shows the server-not-responding message, as does
            // every status other than BadRequest.
            _registrationViewModel.ErrorStore.Message = response?.StatusCode switch
            {
                System.Net.HttpStatusCode.BadRequest when response.Error == "email already in use" => AuthStrings.RegisterErrorEmailAlreadyInUse,
                System.Net.HttpStatusCode.BadRequest when response.Error == "username already in use" => AuthStrings.RegisterErrorUsernameAlreadyInUse,
                _ => AuthStrings.AuthErrorServerNotResponding
            };
        }
        catch (Exception ex)
        {
            // Failures from Register and from Renavigate both land here, since both calls sit
            // inside the try.
            Logger.LogError("Location: RegisterCommand - Got exception during execution: {Ex}", ex);
            _registrationViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }

    private void RegistrationViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_registrationViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
