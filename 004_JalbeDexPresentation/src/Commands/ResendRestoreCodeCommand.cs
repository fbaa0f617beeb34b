/*
 * Requests a fresh restore code for the code-verification screen through the authenticator. If the
 * call throws, the exception is logged and a server-not-responding message is placed in the view
 * model's ErrorStore.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalbeDex.Presentation.Commands;

public class ResendRestoreCodeCommand : AsyncCommandBase
{
    private readonly IAuthenticator _authenticator;
    private readonly VerifyRestoreCodeViewModel _verifyRestoreCodeViewModel;

    public ResendRestoreCodeCommand(
        VerifyRestoreCodeViewModel verifyRestoreCodeViewModel,
        IAuthenticator authenticator,
        ILogger<ResendRestoreCodeCommand> logger) : base(logger)
    {
        _verifyRestoreCodeViewModel = verifyRestoreCodeViewModel;
        _authenticator = authenticator;
        Logger = logger;

        // Changes to the view model's CanExecute property are forwarded to OnCanExecuteChanged
        // through the handler at the end of the class.
        verifyRestoreCodeViewModel.PropertyChanged += ChangePasswordVerificationCode_PropertyChanged;

        Logger.LogInformation("Initialized VerifyRestoreCodeViewModel");
    }

    /// <summary>
    /// Always true, so the command stays available whatever state the view model reports.
    /// </summary>
    public override bool CanExecute(object parameter)
    {
        return true;
    }

    protected override async Task ExecuteAsync(object parameter)
    {
        try
        {
            // Only an exception changes ErrorStore here; a returned response is just logged as
            // received.
            var response = await _authenticator.ResendRestoreCode();

            Logger.LogInformation("Location: SendRestoreCodeCommand - Got response of Authenticator");
        }
        catch (Exception ex)
        {
            Logger.LogError("Location: SendRestoreCodeCommand - Got exception during execution: {Ex}", ex);
            _verifyRestoreCodeViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }

    /// <summary>
    /// Reacts only to the CanExecute property name; other notifications are ignored.
    /// </summary>
    private void ChangePasswordVerificationCode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_verifyRestoreCodeViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
