/*
 * Checks the restore code typed into the verification view model. After validation passes, the
 * code goes to the authenticator, and a successful response triggers the renavigator. Unauthorized
 * and BadRequest responses get their own localized messages, while other statuses and exceptions
 * show the server-not-responding text.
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
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class VerifyRestoreCodeCommand : AsyncCommandBase
{
    private readonly VerifyRestoreCodeViewModel _verifyRestoreCodeViewModel;
    private readonly IRenavigator _renavigator;
    private readonly IAuthenticator _authenticator;

    public VerifyRestoreCodeCommand(
        VerifyRestoreCodeViewModel verifyRestoreCodeViewModel, 
        IAuthenticator authenticator, 
        IRenavigator renavigator,
        ILogger<VerifyRestoreCodeCommand> logger) : base(logger)
    {
        _verifyRestoreCodeViewModel = verifyRestoreCodeViewModel;
        _authenticator = authenticator;
        _renavigator = renavigator;

        verifyRestoreCodeViewModel.PropertyChanged += ChangePasswordVerificationCode_PropertyChanged;

        Logger.LogInformation("Initialized VerifyRestoreCodeViewModel");
    }

    /// <summary>
    /// Always true; invalid input is stopped inside ExecuteAsync by the validation check instead of
    /// by disabling the command.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
        return true;
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        // The old message is cleared before Validate so the result reflects only this attempt.
        _verifyRestoreCodeViewModel.ErrorStore.Message = string.Empty;
        await _verifyRestoreCodeViewModel.Validate<VerifyRestoreCodeViewModel>(_verifyRestoreCodeViewModel.Validator, _verifyRestoreCodeViewModel);

        // Read after Validate has finished; when false, the method returns before any request is
        // made.
        if (!_verifyRestoreCodeViewModel.CanExecute)
        {
            return;
        }

        try
        {
            // VerificationCode is passed exactly as the view model holds it, with no trimming or
            // case change.
            LauncherResponse response = await _authenticator.VerifyRestoreCode(_verifyRestoreCodeViewModel.VerificationCode);

            if (response.IsSuccess())
            {
                _renavigator.Renavigate();
                return;
            }

            // A 401 maps to the invalid-or-expired message and a 400 to the invalid-code message;
            // any other status, such as 404, shows server-not-responding.
            _verifyRestoreCodeViewModel.ErrorStore.Message = response?.StatusCode switch
            {
                System.Net.HttpStatusCode.Unauthorized => AuthStrings.VerifyRestoreErrorCodeInvalidOrExpired,
                System.Net.HttpStatusCode.BadRequest => AuthStrings.AuthErrorInvalidVerificationCode,
                _ => AuthStrings.AuthErrorServerNotResponding
            };
        }
        catch (Exception ex)
        {
            Logger.LogError("Location: VerifyRestoreCodeCommand - Got exception during execution: {Ex}", ex);
            _verifyRestoreCodeViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }

    private void ChangePasswordVerificationCode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_verifyRestoreCodeViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
