/*
 * Drives the login form. Email and Password validate themselves on every set, while IsRemembered
 * and IsExecuting are plain notifying flags. LoginCommand receives this instance, the
 * authenticator and four renavigators, one of which points back to this very instance. The other
 * two commands only renavigate to registration or to password change. Email starts from the saved
 * LastLoggedEmail setting.
 */
using FluentValidation;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class LoginViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// This field is not initialized here; the constructor fills it from the LastLoggedEmail
        /// setting.
        /// </summary>
        private string _email;
        private string _password = string.Empty;
        private bool _isRemembered;
        private bool _isExecuting;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
                // Each edit sends only this property's name to the base Validate.
                base.Validate(Validator, this, nameof(Email));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                base.Validate(Validator, this, nameof(Password));
            }
        }

        public bool IsRemembered
        {
            get => GetProperty(ref _isRemembered);
            set => SetProperty(ref _isRemembered, value);
        }

        public bool IsExecuting
        {
            get => GetProperty(ref _isExecuting);
            set => SetProperty(ref _isExecuting, value);
        }

        public MessageStore ErrorStore { get; }
        public AsyncCommandBase LoginCommand { get; }
        public AsyncCommandBase ViewRegisterCommand { get; }
        public AsyncCommandBase ChangePasswordCommand { get; }
        public IValidator<LoginViewModel> Validator { get; }

        /// <summary>
        /// globalNavigator is used only to build the renavigator that leads back to this view
        /// model; the other renavigators pass straight into the commands.
        /// </summary>
        public LoginViewModel(IValidator<LoginViewModel> validator, IGlobalNavigator globalNavigator, IRenavigator registerRenavigator,
                              IAuthenticator authenticator, IRenavigator changePasswordRenavigator, IRenavigator verifyRenavigator,
                              IRenavigator preloadRenavigator, IRenavigator tryLoginRenavigator, ILogger<LoginViewModel> logger,
                              ILogger<LoginCommand> LoginCommandLogger, ILogger<RenavigateCommand> RenavigateCommandLogger) : base(logger)
        {
            ErrorStore = new MessageStore();
            Validator = validator;
            // The delegate () => this always returns this same instance, so navigating with that
            // renavigator shows this view model again, with its current field values, instead of a
            // new one.
            LoginCommand = new LoginCommand(this, authenticator, LoginCommandLogger, verifyRenavigator, preloadRenavigator, tryLoginRenavigator, new ViewModelDelegateRenavigator<LoginViewModel>(globalNavigator, () => this));
            ViewRegisterCommand = new RenavigateCommand(registerRenavigator, RenavigateCommandLogger);
            ChangePasswordCommand = new RenavigateCommand(changePasswordRenavigator, RenavigateCommandLogger);
            _logger = logger;
            _logger.LogInformation("Initialized LoginViewModel");
            // The field is written directly rather than through the setter, so no validation or
            // change notification runs during construction.
            _email = Properties.Settings.Default.LastLoggedEmail;
        }

        /// <summary>
        /// Fields are reset directly and skip the setters, so no PropertyChanged is raised and no
        /// validation runs. ValidationErrors and ErrorStore are emptied separately, and
        /// IsRemembered and IsExecuting keep their values.
        /// </summary>
        public override void Clear()
        {
            _email = "";
            _password = "";
            ValidationErrors.Clear();
            ErrorStore.ClearStore();
            _logger.LogInformation("Location: LoginViewModel - Fields were cleared.");
        }

        public override void Dispose()
        {
            ErrorStore.Dispose();
            base.Dispose();
            _logger.LogInformation("LoginViewModel has been disposed.");
        }
    }
}
