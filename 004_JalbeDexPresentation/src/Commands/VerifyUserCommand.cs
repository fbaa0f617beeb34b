/*
 * Confirms a new account with the code from the verify-user view model. It clears the old error,
 * validates, sends the code to the authenticator and renavigates on success. Failed responses and
 * exceptions become localized messages in ErrorStore.
 */
using JalbeDex.ApplicationCore.Primitives.Responses.Launcher;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class VerifyUserCommand : AsyncCommandBase
{
    private readonly VerifyUserViewModel _verifyUserViewModel;
    private readonly IAuthenticator _authenticator;
    private readonly IRenavigator _renavigator;

    /// <summary>
    /// Unlike the restore-code commands, this constructor neither subscribes to the view model nor
    /// is paired with a CanExecute override, so availability is left to the base class.
    /// </summary>
    public VerifyUserCommand(
        VerifyUserViewModel verifyUserViewModel, 
        IAuthenticator authenticator, 
        IRenavigator renavigator,
        ILogger<VerifyUserCommand> logger) : base(logger)
    {
        _verifyUserViewModel = verifyUserViewModel;
        _authenticator = authenticator;
        _renavigator = renavigator;
        Logger = logger;
    }    

    protected override async Task ExecuteAsync(object parameter)
    {
        _verifyUserViewModel.ErrorStore.Message = string.Empty;

        await _verifyUserViewModel.Validate<VerifyUserViewModel>(_verifyUserViewModel.Validator, _verifyUserViewModel);

        // The view model's CanExecute is checked after Validate; a false value skips the request
        // entirely.
        if (!_verifyUserViewModel.CanExecute)
        {
            return;
        }

        try
        {
            Logger.LogInformation("Location: VerifyUserCommand - Calling VerifyUser of Authenticator");

            var response = await _authenticator.VerifyUser(_verifyUserViewModel.VerificationCode);

            Logger.LogInformation("Location: VerifyUserCommand - Got response of Authenticator");

            if (response.IsSuccess())
            {
                _renavigator.Renavigate();
                return;
            }

            // BadRequest and UnprocessableEntity both mean a wrong code, so a 422 shows the
            // invalid-code message while a 500 shows server-not-responding.
            _verifyUserViewModel.ErrorStore.Message = response?.StatusCode switch
            {
                HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity => AuthStrings.AuthErrorInvalidVerificationCode,
                _ => AuthStrings.AuthErrorServerNotResponding
            };
        }
        catch (Exception ex)
        {
            // Exceptions from VerifyUser or Renavigate reach this handler.
            Logger.LogError("Location: VerifyUserCommand - Got exception during execution: {Ex}", ex);
            _verifyUserViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }
}
