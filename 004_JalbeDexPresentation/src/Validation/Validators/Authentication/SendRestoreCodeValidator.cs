/*
 * Validates the email on the password-restore form in a single named rule set. Unlike the
 * registration check, it does not limit the address to ASCII. It rejects only the characters in
 * restrictedSymbols, converts the domain to its ASCII IDN form and then applies the same
 * structural pattern, so internationalized addresses can pass. CascadeMode.Stop makes the order
 * matter: required, restricted symbols, length, then format, and only the first failure is
 * reported.
 */
using FluentValidation;
using JalbeDex.Presentation.ViewModels.Authentication;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JalbeDex.Presentation.Validation.Validators.Authentication
{
    public class SendRestoreCodeValidator : AbstractValidator<SendRestoreCodeViewModel>
    {
        /// <summary>
        /// These characters are rejected anywhere in the address, including the space. The
        /// backslash and quote in the literal are escapes that each stand for one character.
        /// </summary>
        private static string restrictedSymbols = "<>()[],;:\\/\"* #";
        public SendRestoreCodeValidator()
        {
            RuleSet("Email", () =>
            {
                // NotEmpty fails on null and Stop halts the chain there, so the Any call below
                // never sees null. Because the symbol check comes before Length, an overlong
                // address containing '<' is reported for the symbol, not the length.
                RuleFor(vm => vm.Email)
                    .Cascade(CascadeMode.Stop)
                    .NotEmpty()
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRequired)
                    // Disallow characters from the restricted list only (allow Unicode letters, punctuation)
                    .Must(email => !email.Any(c => restrictedSymbols.Contains(c)))
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationRestrictedSymbols)
                    .Length(4, 255)
                        .WithMessage(tvm => Views.Authorization.Localization.AuthStrings.ValidationLength4_255)
                    .Must(email =>
                    {
                        if (string.IsNullOrWhiteSpace(email))
                        {
                            return false;
                        }

                        // Normalize domain part (after '@') to ASCII using IdnMapping (equivalent to GetAscii)
                        try
                        {
                            // GetAscii converts a Unicode domain, such as a Cyrillic one, into
                            // xn-- labels, so the later pattern sees ASCII. A domain that GetAscii
                            // rejects throws ArgumentException and fails the rule.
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
                            return false;
                        }
                        catch (ArgumentException)
                        {
                            return false;
                        }

                        // Basic, Unicode-aware local part; domain check after normalization
                        try
                        {
                            // The local part is left as it is, so it may keep Unicode letters. A
                            // domain with no dot or a second '@' still fails here.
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
        }
        
    }
}
