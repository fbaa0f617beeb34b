/*
 * Validates the registration form with FluentValidation. Its checks sit in four named rule sets
 * (username, email, password, repeated password), so a caller can validate one field at a time by
 * naming its set. Every rule uses CascadeMode.Stop, so checks run in the listed order and only the
 * first failing one gives a message for that property. Messages come from the localized auth
 * strings through lambdas evaluated when a check fails, so they follow the culture current at that
 * moment.
 */
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalbeDex.Presentation.Validation.Validators.Authentication
{
    public class RegistrationValidator : AbstractValidator<RegistrationViewModel>
    {
        private static string restrictedSymbols = "<>()[],;:\\/\"* #";
        public RegistrationValidator()
        {
            RuleSet("Username", () =>
            {
                // Username must be 4 to 24 ASCII letters or digits and contain at least one
                // letter. For example, "1234" passes the length and character checks but fails the
                // last one, so only the Latin-letter message is shown.
                RuleFor(vm => vm.Username)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRequired)
                    .Length(4, 24)
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLength4_24)
                    .Matches("^[A-Za-z0-9]+$")
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLatinOnly)
                    .Matches(".*[A-Za-z].*")
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLatinLetter);
            });
            RuleSet("Email", () =>
            {
                // The ASCII whitelist runs before the structural check, so only addresses already
                // limited to these characters reach the Must delegate below. A non-Latin character
                // is reported as a Latin-only error instead.
                RuleFor(vm => vm.Email)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRequired)
                    .Length(4, 255)
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLength4_255)
                    .Matches("^[A-Za-z0-9@._-]+$")
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLatinOnly)
                    .Must(email =>
                    {
                        if (string.IsNullOrWhiteSpace(email))
                        {
                            return false;
                        }

                        // Normalize domain part (after '@') to ASCII using IdnMapping (equivalent to GetAscii)
                        try
                        {
                            // The pattern matches from the first '@' to the end, so group 2 holds
                            // everything after it. GetAscii throws ArgumentException for a domain
                            // it cannot map, such as one with an empty label like "b..com", and
                            // that makes the address invalid.
                            email = Regex.Replace(
                                input: email,
                                pattern: @"(@)(.+)$",
                                evaluator: match =>
                                {
                                    var idn = new IdnMapping();
                                    string asciiDomain = idn.GetAscii(match.Groups[2].Value);
                                    return match.Groups[1].Value + asciiDomain;
                                },
                                options: RegexOptions.None,
                                matchTimeout: TimeSpan.FromMilliseconds(200));
                        }
                        catch (RegexMatchTimeoutException)
                        {
                            // A regex timeout counts as an invalid address rather than escaping
                            // the validator as an exception.
                            return false;
                        }
                        catch (ArgumentException)
                        {
                            return false;
                        }

                        // Basic local part; domain check after normalization
                        try
                        {
                            return Regex.IsMatch(
                                input: email,
                                // Must have @ and at least one dot in domain
                                pattern: @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                options: RegexOptions.IgnoreCase,
                                matchTimeout: TimeSpan.FromMilliseconds(250));
                        }
                        catch (RegexMatchTimeoutException)
                        {
                            return false;
                        }
                    })
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationEmailInvalid);
            });
            RuleSet("Password", () =>
            {
                // Each Matches is an unanchored search, so one matching character anywhere is
                // enough. Because the checks run in order, "password1" passes length and lowercase
                // and is reported only for the missing uppercase letter. A space does not count as
                // special, since it is not in the bracketed set.
                RuleFor(vm => vm.Password)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRequired)
                    .Length(8, 24)
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLength8_24)
                    .Matches("[a-z]")  // Ensure at least one lowercase letter
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLowercase)
                    .Matches("[A-Z]")  // Ensure at least one uppercase letter
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationUppercase)
                    .Matches("[0-9]")  // Ensure at least one digit
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationDigit)
                    .Matches(@"[!@#\$%^&*()_+\-=\[\]{}|;':,.<>?/]")  // Ensure at least one special character
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationSpecialChar);
            });
            // Equal compares against Password on the same instance using default string equality,
            // so "Abc" and "abc" do not match. An empty repeat is reported as required before any
            // comparison happens.
            RuleSet("RepeatPassword", () =>
            {
                // Check that the passwords match
                RuleFor(vm => vm.RepeatPassword)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRequired)
                    .Equal(vm => vm.Password)
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationPasswordsDoNotMatch);
            });
        }
        
    }
}
