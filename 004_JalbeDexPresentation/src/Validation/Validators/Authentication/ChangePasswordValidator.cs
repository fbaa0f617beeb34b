/*
 * Validates a password-change form in two named rule sets, "Password" and "RepeatPassword", so
 * each field can be checked on its own. Each chain stops at its first failure and reports a
 * localized message from AuthStrings.
 */
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using static JalbeDex.Presentation.Views.Authorization.Localization.AuthStrings;


namespace JalbeDex.Presentation.Validation.Validators.Authentication
{
    public class ChangePasswordValidator : AbstractValidator<ChangePasswordViewModel>
    {
        public ChangePasswordValidator()
        {
            RuleSet("Password", () =>
            {
                // With CascadeMode.Stop, "abc" fails only the 8 to 24 length rule, so it never
                // reaches the lowercase, uppercase, digit or symbol checks, and the user sees one
                // message at a time.
                RuleFor(vm => vm.Password).Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(_ => ValidationRequired)
                    .Length(8, 24).WithMessage(_ => ValidationLength8_24)
                    .Matches("[a-z]").WithMessage(_ => ValidationLowercase)
                    .Matches("[A-Z]").WithMessage(_ => ValidationUppercase)
                    .Matches("[0-9]").WithMessage(_ => ValidationDigit)
                    .Matches(@"[!@#\$%^&*()_+\-=\[\]{}|;':,.<>?/]").WithMessage(_ => ValidationSpecialChar);
            });

            RuleSet("RepeatPassword", () =>
            {
                // Equal reads the current Password when the rule runs, so a result stays as
                // computed until RepeatPassword is validated again.
                RuleFor(vm => vm.RepeatPassword).Cascade(CascadeMode.Stop)
                    .NotEmpty().WithMessage(_ => ValidationRequired)
                    .Equal(vm => vm.Password).WithMessage(_ => ValidationPasswordsDoNotMatch);
            });
        }
    }
}
