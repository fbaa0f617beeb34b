/*
 * Starts password recovery. It validates the email entered in the send-restore-code view model,
 * sends the lowercased address to the authenticator and, on success, lets the renavigator move to
 * the next view. Failed responses are mapped by HTTP status to localized messages in the view
 * model's ErrorStore, and exceptions map to the server-not-responding message.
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

public class SendRestoreCodeCommand : AsyncCommandBase
{
    private readonly SendRestoreCodeViewModel _sendRestoreCodeViewModel;
    private readonly IRenavigator _renavigator;
    private readonly IAuthenticator _authenticator;

    public SendRestoreCodeCommand(
        SendRestoreCodeViewModel sendRestoreCodeViewModel,
        IAuthenticator authenticator,
        IRenavigator renavigator,
        ILogger<SendRestoreCodeCommand> logger) : base(logger)
    {
        _sendRestoreCodeViewModel = sendRestoreCodeViewModel;
        _authenticator = authenticator;
        _renavigator = renavigator;
        Logger = logger;

        sendRestoreCodeViewModel.PropertyChanged += ChangePasswordEmail_PropertyChanged;

        Logger.LogInformation("Initialized SendRestoreCodeCommand");
    }

    /// <summary>
    /// Always true, so the button is never disabled; the validation inside ExecuteAsync is what
    /// blocks an invalid submission.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
        return true;
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        // Cleared before validation so the message shown afterwards belongs only to this attempt.
        _sendRestoreCodeViewModel.ErrorStore.Message = string.Empty;

        Logger.LogInformation("Location: SendRestoreCodeCommand - Started general validation");

        await _sendRestoreCodeViewModel.Validate<SendRestoreCodeViewModel>(_sendRestoreCodeViewModel.Validator, _sendRestoreCodeViewModel);

        Logger.LogInformation("Location: SendRestoreCodeCommand - Finished general validation");

        // The view model's CanExecute is read after Validate has run, and a false value ends the
        // run without calling the authenticator.
        if (!_sendRestoreCodeViewModel.CanExecute)
        {
            Logger.LogInformation("Location: SendRestoreCodeCommand - Validation wasn't passed");
            return;
        }

        try
        {
            Logger.LogInformation("Location: SendRestoreCodeCommand - Calling SendRestoreCode of Authenticator: {Email}", _sendRestoreCodeViewModel.Email);

            // The email is lowercased before it is sent; the value logged above is the one as
            // typed.
            LauncherResponse response = await _authenticator.SendRestoreCode(_sendRestoreCodeViewModel.Email.ToLower());

            Logger.LogInformation("Location: SendRestoreCodeCommand - Got response of Authenticator");

            if (response.IsSuccess())
            {
                _renavigator.Renavigate();
                return;
            }

            // BadRequest shows the email-not-found text and Unauthorized shows the
            // account-not-active text; any other status, for example 500, falls to
            // server-not-responding.
            _sendRestoreCodeViewModel.ErrorStore.Message = response?.StatusCode switch
            {
                System.Net.HttpStatusCode.BadRequest => AuthStrings.SendRestoreErrorEmailNotFound,
                System.Net.HttpStatusCode.Unauthorized => AuthStrings.SendRestoreErrorAccountNotActive,
                _ => AuthStrings.AuthErrorServerNotResponding
            };
        }
        catch (Exception ex)
        {
            // Exceptions from SendRestoreCode or Renavigate end here and show the same server
            // message as an unknown status.
            Logger.LogError("Location: SendRestoreCodeCommand - Got exception during execution: {Ex}", ex);
            _sendRestoreCodeViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }

    private void ChangePasswordEmail_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_sendRestoreCodeViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
