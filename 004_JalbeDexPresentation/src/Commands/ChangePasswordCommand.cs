/*
 * Changes a password from the values in a ChangePasswordViewModel. Each run clears the old error,
 * re-runs validation, and calls the authenticator with the entered password only when the view
 * model then reports CanExecute. A successful response navigates through the renavigator. A failed
 * response or any exception puts a server-not-responding message in the error store. Changes to
 * the view model's CanExecute are relayed as CanExecuteChanged.
 */
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;

namespace JalbeDex.Presentation.Commands;

public class ChangePasswordCommand : AsyncCommandBase
{
    private readonly ChangePasswordViewModel _changePasswordViewModel;
    private readonly IRenavigator _renavigator;
    private readonly IAuthenticator _authenticator;

    public ChangePasswordCommand(ChangePasswordViewModel changePasswordViewModel,
        IAuthenticator authenticator, IRenavigator renavigator, ILogger<ChangePasswordCommand> logger) : base(logger)
    {
        _changePasswordViewModel = changePasswordViewModel;
        _authenticator = authenticator;
        _renavigator = renavigator;
        
        _changePasswordViewModel.PropertyChanged += ChangePassword_PropertyChanged;
        Logger.LogInformation("Initialized ChangePasswordCommand");
    }

    /// <summary>
    /// Always true, so a bound button stays enabled while the command runs; re-entry is still
    /// blocked inside Execute, and validity is checked in ExecuteAsync rather than here.
    /// </summary>
    public override bool CanExecute(object? parameter)
    {
        return true;
    }

    protected override async Task ExecuteAsync(object? parameter)
    {
        // Cleared first so that a message from an earlier attempt does not stay visible after this
        // attempt succeeds or fails validation.
        _changePasswordViewModel.ErrorStore.Message = string.Empty;
        
        Logger.LogInformation("Location: ChangePasswordCommand - Started general validation");
        await _changePasswordViewModel.Validate(_changePasswordViewModel.Validator, _changePasswordViewModel);
        Logger.LogInformation("Location: ChangePasswordCommand - Finished general validation");

        // Read after Validate completes; when validation fails nothing is written to ErrorStore
        // here, so any validation messages must come from the view model.
        if (!_changePasswordViewModel.CanExecute)
        {
            Logger.LogInformation("Location: ChangePasswordCommand - Validation wasn't passed");
            return;
        }

        try
        {
            var response = await _authenticator.ChangePassword(_changePasswordViewModel.Password);
            Logger.LogInformation("Location: ChangePasswordCommand - Got response of Authenticator");

            if (response.IsSuccess())
            {
                _renavigator.Renavigate();
                
                return;
            }
            
            // Every non-success response gets this same message, whatever error it carries.
            _changePasswordViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
        catch (Exception ex)
        {
            Logger.LogError("Location: ChangePasswordCommand - Got exception during execution: {Ex}", ex);
            _changePasswordViewModel.ErrorStore.Message = AuthStrings.AuthErrorServerNotResponding;
        }
    }
    

    /// <summary>
    /// Only CanExecute changes are forwarded; other property changes on the view model are ignored.
    /// </summary>
    private void ChangePassword_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ChangePasswordViewModel.CanExecute))
        {
            OnCanExecuteChanged();
        }
    }
}
