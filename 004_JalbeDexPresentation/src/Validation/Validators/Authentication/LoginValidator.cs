/*
 * Validates a login view model's email and password with FluentValidation, each in its own named
 * rule set so a caller can validate one field at a time. The email rules stop at the first
 * failure: required, 4 to 255 characters, a limited character set, then a structural check after
 * the domain part is converted to its ASCII form. The password is checked only for presence and
 * length. Messages are localized strings, read when a rule fails rather than when the validator is
 * built.
 */
using System;
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.Views.Authorization.Localization;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalbeDex.Presentation.Validation.Validators.Authentication
{
    public class LoginValidator : AbstractValidator<LoginViewModel>
    {
        public LoginValidator()
        {
            RuleSet("Email", () =>
            {
                // With CascadeMode.Stop, the Must check only sees input that already passed the
                // length and character-set rules.
                RuleFor(vm => vm.Email)
                    .Cascade(CascadeMode.Stop)
                        .NotEmpty()
                        .WithMessage(_ => AuthStrings.ValidationRequired)
                    .Length(4, 255)
                        .WithMessage(_ => AuthStrings.ValidationLength4_255)
                    .Matches("^[A-Za-z0-9@._-]+$")
                        .WithMessage(_ => AuthStrings.ValidationLatinOnly)
                    .Must(email =>
                    {
                        if (string.IsNullOrWhiteSpace(email)) return false;
                        try
                        {
                            email = Regex.Replace(email, "(@)(.+)$",
                                match =>
                                {
                                    // IdnMapping 
                                    var idn = new IdnMapping();
                                    var ascii = idn.GetAscii(match.Groups[2].Value);
                                    return match.Groups[1].Value + ascii;
                                },
                                RegexOptions.None,
                                TimeSpan.FromMilliseconds(200));
                        }
                        catch (RegexMatchTimeoutException) { return false; }
                        catch (ArgumentException) { return false; }

                        try
                        {
                            return Regex.IsMatch(
                                email,
                                @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                RegexOptions.IgnoreCase,
                                TimeSpan.FromMilliseconds(250));
                        }
                        catch (RegexMatchTimeoutException) { return false; }
                    })
                        .WithMessage(_ => AuthStrings.ValidationEmailInvalid);
            });

            RuleSet("Password", () =>
            {
                RuleFor(vm => vm.Password)
                    .Cascade(CascadeMode.Stop)
                        .NotEmpty()
                        .WithMessage(_ => AuthStrings.ValidationRequired)
                    .Length(8, 24)
                        .WithMessage(_ => AuthStrings.ValidationLength8_24);
            });
        }

        private static string restrictedSymbols = @"<>()[],;:\/""* #";
    }
}
