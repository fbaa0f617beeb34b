/*
 * Holds the restore code typed by the user and offers two commands built over this instance.
 * VerifyRestoreCodeCommand also receives the renavigator to the change-password step, while
 * ResendRestoreCodeCommand receives only the authenticator and its logger. The code starts as an
 * empty string and its setter notifies without validating.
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
    public class VerifyRestoreCodeViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Starting from string.Empty rather than null means the code can be read before the user
        /// types anything.
        /// </summary>
        private string _verificationCode = string.Empty;
        private readonly IValidator<VerifyRestoreCodeViewModel> _validator;

        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                _verificationCode = value;
                OnPropertyChanged(nameof(VerificationCode));
            }
        }

        public MessageStore ErrorStore { get; }
        public AsyncCommandBase VerifyRestoreCodeCommand { get; }
        public AsyncCommandBase ResendRestoreCodeCommand { get;  }
        public IValidator<VerifyRestoreCodeViewModel> Validator { get => _validator; }

        /// <summary>
        /// The view model's own logger goes only to the base constructor; this class neither stores
        /// it in _logger nor writes log lines.
        /// </summary>
        public VerifyRestoreCodeViewModel(IValidator<VerifyRestoreCodeViewModel> validator, IAuthenticator authenticator, IRenavigator changePasswordRenavigator, ILogger<VerifyRestoreCodeViewModel> logger, ILogger<ResendRestoreCodeCommand> sendCodeLogger, ILogger<VerifyRestoreCodeCommand> commandLogger) : base(logger)
        {
            ErrorStore = new MessageStore();
            _validator = validator;
            // _validator is assigned above, so it is already set when both commands receive this
            // instance.
            VerifyRestoreCodeCommand = new VerifyRestoreCodeCommand(this, authenticator, changePasswordRenavigator, commandLogger);
            ResendRestoreCodeCommand = new ResendRestoreCodeCommand(this, authenticator, sendCodeLogger);
        }

        public override void Dispose()
        {
            // ErrorStore is disposed before base.Dispose.
            ErrorStore.Dispose();
            base.Dispose();
        }
    }
}
