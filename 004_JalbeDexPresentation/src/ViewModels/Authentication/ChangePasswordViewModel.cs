/*
 * Holds the new password and its repeat for the change-password screen and runs the injected
 * validator again on every edit. It owns a MessageStore for error messages and a
 * ChangePasswordCommand, which receives this instance, the authenticator and the renavigator for
 * the next step.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using static JalbeDex.Presentation.Views.Authorization.Localization.AuthStrings;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class ChangePasswordViewModel : ValidatableViewModelBase
    {
        private string _password = null!;
        private string _repeatPassword = null!;
        private readonly FluentValidation.IValidator<ChangePasswordViewModel> _validator;

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                // Unlike the RepeatPassword setter, this call passes no property name to the base
                // Validate overload.
                base.Validate(_validator, this);
            }
        }

        public string RepeatPassword
        {
            get => _repeatPassword;
            set
            {
                _repeatPassword = value;
                OnPropertyChanged(nameof(RepeatPassword));
                // The property name goes to the base Validate, and the validator's Equal rule
                // compares the value against whatever Password holds at that moment.
                base.Validate(_validator, this, nameof(RepeatPassword));
            }
        }

        public MessageStore ErrorStore { get; }
        public AsyncCommandBase ChangePasswordCommand { get; }
        /// <summary>
        /// Exposes the injected validator so code holding this view model can run it again.
        /// </summary>
        public FluentValidation.IValidator<ChangePasswordViewModel> Validator => _validator;

        public ChangePasswordViewModel(FluentValidation.IValidator<ChangePasswordViewModel> validator, IAuthenticator authenticator, IRenavigator renavigator, ILogger<ChangePasswordViewModel> logger, ILogger<ChangePasswordCommand> commandLogger) : base(logger)
        {
            ErrorStore = new MessageStore();
            _logger = logger;
            _logger.LogInformation("Initialized ChangePasswordViewModel");
            _validator = validator;
            // The command is created last, so ErrorStore and _validator are already assigned when
            // it receives this instance.
            ChangePasswordCommand = new ChangePasswordCommand(this, authenticator, renavigator, commandLogger);
        }

        public override void Dispose()
        {
            // ErrorStore is disposed before base.Dispose, while this instance is still fully
            // usable.
            ErrorStore.Dispose();
            base.Dispose();
            _logger.LogInformation("ChangePasswordViewModel has been disposed.");
        }
    }
}
