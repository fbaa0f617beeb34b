/*
 * Requires VerificationCode to be non-empty on the restore-code screen and reports the localized
 * "required" message.
 */
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;

namespace JalbeDex.Presentation.Validation.Validators.Authentication;

public class VerifyRestoreCodeValidator : AbstractValidator<VerifyRestoreCodeViewModel>
{
    public VerifyRestoreCodeValidator()
    {
        // Rules inside a named rule set run only when validation asks for "VerificationCode" by
        // name.
        RuleSet("VerificationCode", () =>
        {
            RuleFor(vm => vm.VerificationCode)
                .NotEmpty()
                .WithMessage(_ => AuthStrings.ValidationRequired);
        });
    }
}
