/*
 * Collects the registration fields and validates each one, by property name, as it changes. The
 * register action is gated by CanRegister, which requires both the policy checkbox and the base
 * CanExecute flag. RegisterCommand receives this instance, the authenticator and a renavigator,
 * and ErrorStore holds the messages shown to the user. Clear resets the fields, the policy flag
 * and the errors so the form can be reused.
 */
using FluentValidation;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.Validation.Validators.Authentication;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.Views.Authorization.Localization;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class RegistrationViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// The string fields start as null marked with null!, so they stay null until a setter or
        /// Clear assigns them.
        /// </summary>
        private string _email = null!;
        private string _username = null!;
        private string _password = null!;
        private string _repeatPassword = null!;
        private bool _isPolicyAccepted;
        private readonly IValidator<RegistrationViewModel> _validator;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                Validate(_validator, this, nameof(Email));
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged(nameof(Username));
                Validate(_validator, this, nameof(Username));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                Validate(_validator, this, nameof(Password));
            }
        }

        public string RepeatPassword
        {
            get => _repeatPassword;
            set
            {
                _repeatPassword = value;
                OnPropertyChanged(nameof(RepeatPassword));
                Validate(_validator, this, nameof(RepeatPassword));
            }
        }

        /// <summary>
        /// Ticking it raises a change for itself and re-announces CanRegister to bindings.
        /// </summary>
        public bool IsPolicyAccepted
        {
            get => _isPolicyAccepted;
            set
            {
                _isPolicyAccepted = value;
                OnPropertyChanged(nameof(IsPolicyAccepted));
                OnPropertyChanged(nameof(CanRegister));
            }
        }
        /// <summary>
        /// Computed on each read; for example, accepted = true with CanExecute = false gives false.
        /// This class raises its change only from the IsPolicyAccepted setter.
        /// </summary>
        public bool CanRegister => IsPolicyAccepted && CanExecute;
        public MessageStore ErrorStore { get; }
        /// <summary>
        /// RegisterCommand is built in the constructor around this instance, so it sees the same
        /// field values the user edits.
        /// </summary>
        public AsyncCommandBase RegisterCommand { get; }
        public IValidator<RegistrationViewModel> Validator => _validator;

        public RegistrationViewModel(IValidator<RegistrationViewModel> validator, IAuthenticator authenticator, IRenavigator registrationRenavigator, ILogger<RegistrationViewModel> logger, ILogger<RegisterCommand> registerCommandLogger) : base (logger)
        {
            ErrorStore = new MessageStore();
            _validator = validator;
            RegisterCommand = new RegisterCommand(this, authenticator, registrationRenavigator, registerCommandLogger);
            _logger = logger;
            _logger.LogInformation("Initialized RegistrationViewModel");
        }

        /// <summary>
        /// Clear resets the four text fields directly and skips their setters, so no validation or
        /// PropertyChanged runs for them. IsPolicyAccepted goes through its setter, so the checkbox
        /// and CanRegister are both notified.
        /// </summary>
        public override void Clear()
        {
            _email = "";
            _username = "";
            _password = "";
            _repeatPassword = "";
            IsPolicyAccepted = false;
            // Errors are cleared after the fields, so no errors from the previous input remain
            // once the form is reset.
            ValidationErrors.Clear();
            ErrorStore.ClearStore();
            _logger.LogInformation("Location: RegistrationViewModel - Fields were cleared.");
        }

        public override void Dispose()
        {
            // ErrorStore is disposed before base.Dispose and before the final log line.
            ErrorStore.Dispose();
            base.Dispose();
            _logger.LogInformation("RegistrationViewModel has been disposed.");
        }
    }
}
