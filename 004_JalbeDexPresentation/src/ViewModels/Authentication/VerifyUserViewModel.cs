/*
 * Holds the account-verification code entered after registration. VerifyUserCommand, which also
 * receives the renavigator for the next view, and ResendRegistrationEmailCommand are both built
 * over this instance. The code is nullable and starts as null, and its setter only notifies
 * without validating. ErrorStore collects the messages shown on this screen.
 */
using FluentValidation;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class VerifyUserViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Nullable and not initialized, so the code reads as null until the user types or
        /// something assigns it.
        /// </summary>
        private string? _verificationCode;
        private readonly IValidator<VerifyUserViewModel> _validator;

        public string? VerificationCode
        {
            get => _verificationCode;
            set
            {
                _verificationCode = value;
                OnPropertyChanged(nameof(VerificationCode));
            }
        }

        public MessageStore ErrorStore { get; }
        public AsyncCommandBase VerifyUserCommand { get; }
        public AsyncCommandBase ResendRegistrationEmailCommand { get; }
        public IValidator<VerifyUserViewModel> Validator { get => _validator; }

        public VerifyUserViewModel(IValidator<VerifyUserViewModel> validator, IAuthenticator authenticator, IRenavigator verificationRenavigator, ILogger<VerifyUserViewModel> logger, ILogger<VerifyUserCommand> verifyCommandLogger, ILogger<ResendRegistrationEmailCommand> resendRegistrationCommandLogger) : base(logger)
        {
            ErrorStore = new MessageStore();
            // Both commands are created before _validator and _logger are assigned, so Validator
            // only holds the injected instance once construction has finished.
            VerifyUserCommand = new VerifyUserCommand(this, authenticator, verificationRenavigator, verifyCommandLogger);
            ResendRegistrationEmailCommand = new ResendRegistrationEmailCommand(this, authenticator, resendRegistrationCommandLogger);
            _validator = validator;
            _logger = logger;
            _logger.LogInformation("Initialized VerifyUserViewModel");
        }

        public override void Dispose()
        {
            // ErrorStore is disposed before base.Dispose, and the disposal is then logged.
            ErrorStore.Dispose();
            base.Dispose();
            _logger.LogInformation("VerifyUserViewModel has been disposed.");
        }
    }
}
