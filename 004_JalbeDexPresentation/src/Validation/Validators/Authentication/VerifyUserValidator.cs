/*
 * Validates the user-verification screen: VerificationCode must not be empty, and a localized
 * "required" message is shown otherwise.
 */
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;

namespace JalbeDex.Presentation.Validation.Validators.Authentication;

public class VerifyUserValidator : AbstractValidator<VerifyUserViewModel>
{
    public VerifyUserValidator()
    {
        // Runs only when a caller selects the "VerificationCode" rule set.
        RuleSet("VerificationCode", () =>
        {
            RuleFor(vm => vm.VerificationCode)
                .NotEmpty()
                .WithMessage(_ => AuthStrings.ValidationRequired);
        });
    }
}
