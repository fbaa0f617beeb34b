/*
 * Asks the authenticator to send the registration email again for the verification screen. It
 * clears the view model's error first and shows a try-again-later message if the call throws.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class ResendRegistrationEmailCommand : AsyncCommandBase
{
    private readonly VerifyUserViewModel _verifyUserViewModel;
    private readonly IAuthenticator _authenticator;

    public ResendRegistrationEmailCommand(
        VerifyUserViewModel verifyUserViewModel, 
        IAuthenticator authenticator,
        ILogger<ResendRegistrationEmailCommand> logger) : base(logger)
    {
        _verifyUserViewModel = verifyUserViewModel;
        _authenticator = authenticator;
        Logger = logger;
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        // Emptied before the call so a previous failure's message disappears while the resend
        // runs.
        _verifyUserViewModel.ErrorStore.Message = string.Empty;

        try
        {
            // An error message appears only when this call or the log after it throws; a returned
            // response leaves ErrorStore empty.
            var response = await _authenticator.ResendRegistrationEmail();

            Logger.LogInformation("Location: RegisterCommand - Got response of Authenticator");
        }
        catch (Exception ex) 
        {
            Logger.LogError("Location: RegisterCommand - Got exception during execution: {Ex}", ex);
            _verifyUserViewModel.ErrorStore.Message = AuthStrings.AuthErrorTryAgainLater;
        }      
    }
}
