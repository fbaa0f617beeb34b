using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global
// ReSharper disable once RedundantNameQualifier
namespace JalbeDex.Presentation.Views.Authorization.Localization;

internal static class AuthStrings
{
    private const string BaseName =
        "JalbeDex.Presentation.Views.Authorization.Localization.AuthStrings";

    private static readonly ResourceManager Rm =
        new(BaseName, typeof(AuthStrings).Assembly);

    private static string Get(string key)
    {
        string? value = Rm.GetString(key, CultureInfo.CurrentUICulture);
        return value ?? $"!{key}! ({CultureInfo.CurrentUICulture.Name})";
    }

    public static string LoginTitle => Get(nameof(LoginTitle));
    public static string LoginRegisterHint => Get(nameof(LoginRegisterHint));
    public static string LoginRegisterAction => Get(nameof(LoginRegisterAction));
    public static string LoginEmailWatermark => Get(nameof(LoginEmailWatermark));
    public static string LoginPasswordWatermark => Get(nameof(LoginPasswordWatermark));
    public static string LoginRememberMe => Get(nameof(LoginRememberMe));
    public static string LoginForgotPassword => Get(nameof(LoginForgotPassword));
    public static string LoginAction => Get(nameof(LoginAction));

    public static string LoginErrorInvalidCredentials =>
        Get(nameof(LoginErrorInvalidCredentials));

    public static string LoginErrorServerNotResponding =>
        Get(nameof(LoginErrorServerNotResponding));

    public static string LoginErrorUnknown => Get(nameof(LoginErrorUnknown));
    public static string AuthErrorServerNotResponding => Get(nameof(AuthErrorServerNotResponding));

    public static string AuthErrorInvalidVerificationCode =>
        Get(nameof(AuthErrorInvalidVerificationCode));

    public static string AuthErrorTryAgainLater => Get(nameof(AuthErrorTryAgainLater));

    public static string RegisterErrorAcceptPpta =>
        Get(nameof(RegisterErrorAcceptPpta));

    public static string RegisterErrorEmailAlreadyInUse =>
        Get(nameof(RegisterErrorEmailAlreadyInUse));

    public static string RegisterErrorUsernameAlreadyInUse =>
        Get(nameof(RegisterErrorUsernameAlreadyInUse));

    public static string SendRestoreErrorEmailNotFound =>
        Get(nameof(SendRestoreErrorEmailNotFound));

    public static string SendRestoreErrorAccountNotActive =>
        Get(nameof(SendRestoreErrorAccountNotActive));

    public static string VerifyRestoreErrorCodeInvalidOrExpired =>
        Get(nameof(VerifyRestoreErrorCodeInvalidOrExpired));
    public static string ValidationRequired => Get(nameof(ValidationRequired));
    public static string ValidationEmailInvalid => Get(nameof(ValidationEmailInvalid));
    public static string ValidationLength4_255 => Get(nameof(ValidationLength4_255));
    public static string ValidationLength4_24 => Get(nameof(ValidationLength4_24));
    public static string ValidationLength8_24 => Get(nameof(ValidationLength8_24));
    public static string ValidationLatinOnly => Get(nameof(ValidationLatinOnly));
    public static string ValidationLatinLetter => Get(nameof(ValidationLatinLetter));
    public static string ValidationLowercase => Get(nameof(ValidationLowercase));
    public static string ValidationUppercase => Get(nameof(ValidationUppercase));
    public static string ValidationDigit => Get(nameof(ValidationDigit));
    public static string ValidationSpecialChar => Get(nameof(ValidationSpecialChar));

    public static string ValidationPasswordsDoNotMatch =>
        Get(nameof(ValidationPasswordsDoNotMatch));

    public static string ValidationRestrictedSymbols => Get(nameof(ValidationRestrictedSymbols));
    public static string ChangePasswordTitle => Get(nameof(ChangePasswordTitle));
    public static string ChangePasswordInfo => Get(nameof(ChangePasswordInfo));

    public static string ChangePasswordPasswordWatermark =>
        Get(nameof(ChangePasswordPasswordWatermark));

    public static string ChangePasswordRepeatPasswordWatermark =>
        Get(nameof(ChangePasswordRepeatPasswordWatermark));

    public static string ChangePasswordAction => Get(nameof(ChangePasswordAction));
    public static string EmailVerifyTitle => Get(nameof(EmailVerifyTitle));
    public static string EmailVerifyInfo => Get(nameof(EmailVerifyInfo));
    public static string EmailVerifyCodeWatermark => Get(nameof(EmailVerifyCodeWatermark));
    public static string EmailVerifyAction => Get(nameof(EmailVerifyAction));
    public static string EmailVerifyResend => Get(nameof(EmailVerifyResend));
    public static string RegisterTitle => Get(nameof(RegisterTitle));
    public static string RegisterSwitchHint => Get(nameof(RegisterSwitchHint));
    public static string RegisterSwitchAction => Get(nameof(RegisterSwitchAction));
    public static string RegisterUsernameWatermark => Get(nameof(RegisterUsernameWatermark));
    public static string RegisterEmailWatermark => Get(nameof(RegisterEmailWatermark));
    public static string RegisterPasswordWatermark => Get(nameof(RegisterPasswordWatermark));

    public static string RegisterRepeatPasswordWatermark =>
        Get(nameof(RegisterRepeatPasswordWatermark));

    public static string RegisterPptaPrefix => Get(nameof(RegisterPptaPrefix));
    public static string RegisterPptaAnd => Get(nameof(RegisterPptaAnd));
    public static string RegisterPrivacyPolicy => Get(nameof(RegisterPrivacyPolicy));
    public static string RegisterTermsOfUse => Get(nameof(RegisterTermsOfUse));
    public static string RegisterAction => Get(nameof(RegisterAction));
    public static string RestoreSendTitle => Get(nameof(RestoreSendTitle));
    public static string RestoreSendSwitchHint => Get(nameof(RestoreSendSwitchHint));
    public static string RestoreSendSwitchAction => Get(nameof(RestoreSendSwitchAction));
    public static string RestoreSendEmailWatermark => Get(nameof(RestoreSendEmailWatermark));
    public static string RestoreSendAction => Get(nameof(RestoreSendAction));
    public static string RestoreVerifyTitle => Get(nameof(RestoreVerifyTitle));
    public static string RestoreVerifyInfo => Get(nameof(RestoreVerifyInfo));
    public static string RestoreVerifyCodeWatermark => Get(nameof(RestoreVerifyCodeWatermark));
    public static string RestoreVerifyAction => Get(nameof(RestoreVerifyAction));
    public static string RestoreVerifyResend => Get(nameof(RestoreVerifyResend));
}
