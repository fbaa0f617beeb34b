/*
 * Holds the email used to request a password-restore code, together with an ErrorStore and a
 * SendRestoreCodeCommand. The command is built from this instance, the authenticator and the
 * renavigator to the code-verification step. Unlike the login and registration forms, the Email
 * setter here only raises a change and does not validate. The validator is exposed through
 * Validator for code holding this view model.
 */
using FluentValidation;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.State;
using JalbeDex.Presentation.ViewModels.Base;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.ViewModels.Authentication
{
    public class SendRestoreCodeViewModel : ValidatableViewModelBase
    {
        private string _email = null!;
        private readonly IValidator<SendRestoreCodeViewModel> _validator;

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                // No validation runs on edit, so ValidationErrors for Email change only when
                // something else calls Validate.
                OnPropertyChanged(nameof(Email));
            }
        }

        public MessageStore ErrorStore { get; }
        public AsyncCommandBase SendRestoreCodeCommand { get; }
        public IValidator<SendRestoreCodeViewModel> Validator { get => _validator; }

        public SendRestoreCodeViewModel(IValidator<SendRestoreCodeViewModel> validator, IAuthenticator authenticator, IRenavigator changePasswordVerificationCodeRenavigator, ILogger<SendRestoreCodeViewModel> logger, ILogger<SendRestoreCodeCommand> commandLogger) : base(logger)
        {
            ErrorStore = new MessageStore();
            _validator = validator;
            _logger = logger;
            _logger.LogInformation("Initialized SendRestoreCodeViewModel");
            // The command is built after the validator and logger are assigned, so both are in
            // place when it receives this instance.
            SendRestoreCodeCommand = new SendRestoreCodeCommand(this, authenticator, changePasswordVerificationCodeRenavigator, commandLogger);
        }

        public override void Dispose()
        {
            // ErrorStore is disposed before base.Dispose, and the log line comes last.
            ErrorStore.Dispose();
            base.Dispose();
            _logger.LogInformation("SendRestoreCodeViewModel has been disposed");
        }
    }
}
