using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using JalbeDex.Presentation.Views.Authorization.Localization;

namespace JalbeDex.Presentation.SystemLocalization;

/// <summary>
///     Application localization for Login / Register / Change Password.
/// </summary>
public sealed class AuthL10N : INotifyPropertyChanged
{
    /// <summary>
    ///     Singleton instance for WPF binding.
    /// </summary>
    public static AuthL10N Instance { get; } = new();

    /// <summary>
    ///     Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Starts from whatever UI culture the process had when this singleton was first touched, so
    /// Culture may read as a full regional name such as "en-US" until SetCulture runs.
    /// </summary>
    private CultureInfo _culture = CultureInfo.CurrentUICulture;

    /// <summary>
    ///     Current UI culture.
    /// </summary>
    public CultureInfo Culture
    {
        get => _culture;
        private set
        {
            // CultureInfo equality compares by name, so setting the same language again raises no
            // change notification and bound text is not refreshed.
            if (Equals(_culture, value)) return;

            _culture = value;
            // An empty property name tells WPF bindings that every property changed, which makes
            // all the string properties below re-read their text in the new language at once.
            OnPropertyChanged(string.Empty);
        }
    }

    /// <summary>
    ///     AuthView: “Login”.
    /// </summary>
    public string LoginTitle => AuthStrings.LoginTitle;

    /// <summary>
    ///     AuthView: “Don’t have an account?”.
    /// </summary>
    public string LoginRegisterHint => AuthStrings.LoginRegisterHint;

    /// <summary>
    ///     AuthView: “Register”.
    /// </summary>
    public string LoginRegisterAction => AuthStrings.LoginRegisterAction;

    /// <summary>
    ///     AuthView: “Email”.
    /// </summary>
    public string LoginEmailWatermark => AuthStrings.LoginEmailWatermark;

    /// <summary>
    ///     AuthView: “Password”.
    /// </summary>
    public string LoginPasswordWatermark => AuthStrings.LoginPasswordWatermark;

    /// <summary>
    ///     AuthView: “Remember me”.
    /// </summary>
    public string LoginRememberMe => AuthStrings.LoginRememberMe;

    /// <summary>
    ///     AuthView: “Forgot Password?”.
    /// </summary>
    public string LoginForgotPassword => AuthStrings.LoginForgotPassword;

    /// <summary>
    ///     AuthView: “Login” (button).
    /// </summary>
    public string LoginAction => AuthStrings.LoginAction;

    /// <summary>
    ///     AuthView: "Invalid email or password.".
    /// </summary>
    public string LoginErrorInvalidCredentials => AuthStrings.LoginErrorInvalidCredentials;

    /// <summary>
    ///     AuthView: "Server is not responding. Please try again later.".
    /// </summary>
    public string LoginErrorServerNotResponding => AuthStrings.LoginErrorServerNotResponding;

    /// <summary>
    ///     AuthView: "An unknown error occurred. Please try again later.".
    /// </summary>
    public string LoginErrorUnknown => AuthStrings.LoginErrorUnknown;

    /// <summary>
    ///     AuthView: "Server is not responding. Please try again later.".
    /// </summary>
    public string AuthErrorServerNotResponding => AuthStrings.AuthErrorServerNotResponding;

    /// <summary>
    ///     AuthView: "Invalid verification code.".
    /// </summary>
    public string AuthErrorInvalidVerificationCode => AuthStrings.AuthErrorInvalidVerificationCode;

    /// <summary>
    ///     AuthView: "An unknown error occurred. Please try again later.".
    /// </summary>
    public string AuthErrorTryAgainLater => AuthStrings.AuthErrorTryAgainLater;

    /// <summary>
    ///     AuthView: "You must accept the Privacy Policy and Terms of Service.".
    /// </summary>
    public string RegisterErrorAcceptPpta => AuthStrings.RegisterErrorAcceptPpta;

    /// <summary>
    ///     AuthView: "Email is already registered.".
    /// </summary>
    public string RegisterErrorEmailAlreadyInUse => AuthStrings.RegisterErrorEmailAlreadyInUse;

    /// <summary>
    ///     AuthView: "Username is already taken.".
    /// </summary>
    public string RegisterErrorUsernameAlreadyInUse => AuthStrings.RegisterErrorUsernameAlreadyInUse;

    /// <summary>
    ///     AuthView: "Invalid email.".
    /// </summary>
    public string SendRestoreErrorEmailNotFound => AuthStrings.SendRestoreErrorEmailNotFound;

    /// <summary>
    ///     AuthView: "Account is not active.".
    /// </summary>
    public string SendRestoreErrorAccountNotActive => AuthStrings.SendRestoreErrorAccountNotActive;

    /// <summary>
    ///     AuthView: "Invalid or expired restore code.".
    /// </summary>
    public string VerifyRestoreErrorCodeInvalidOrExpired =>
        AuthStrings.VerifyRestoreErrorCodeInvalidOrExpired;

    /// <summary>
    ///     AuthView: "Change Password".
    /// </summary>
    public string ChangePasswordTitle => AuthStrings.ChangePasswordTitle;

    /// <summary>
    ///     AuthView: "Create a new password for your account.".
    /// </summary>
    public string ChangePasswordInfo => AuthStrings.ChangePasswordInfo;

    /// <summary>
    ///     AuthView: "New Password".
    /// </summary>
    public string ChangePasswordPasswordWatermark => AuthStrings.ChangePasswordPasswordWatermark;

    /// <summary>
    ///     AuthView: "Repeat New Password".
    /// </summary>
    public string ChangePasswordRepeatPasswordWatermark =>
        AuthStrings.ChangePasswordRepeatPasswordWatermark;

    /// <summary>
    ///     AuthView: "Change Password" (button).
    /// </summary>
    public string ChangePasswordAction => AuthStrings.ChangePasswordAction;

    /// <summary>
    ///     AuthView: "Email Verification".
    /// </summary>
    public string EmailVerifyTitle => AuthStrings.EmailVerifyTitle;

    /// <summary>
    ///     AuthView: "Enter the one-time verification code sent to your email.".
    /// </summary>
    public string EmailVerifyInfo => AuthStrings.EmailVerifyInfo;

    /// <summary>
    ///     AuthView: "Verification Code".
    /// </summary>
    public string EmailVerifyCodeWatermark => AuthStrings.EmailVerifyCodeWatermark;

    /// <summary>
    ///     AuthView: "Verify" (button).
    /// </summary>
    public string EmailVerifyAction => AuthStrings.EmailVerifyAction;

    /// <summary>
    ///     AuthView: "Resend code.".
    /// </summary>
    public string EmailVerifyResend => AuthStrings.EmailVerifyResend;

    /// <summary>
    ///     AuthView: “Register”.
    /// </summary>
    public string RegisterTitle => AuthStrings.RegisterTitle;

    /// <summary>
    ///     AuthView: “Already have an account?”.
    /// </summary>
    public string RegisterSwitchHint => AuthStrings.RegisterSwitchHint;

    /// <summary>
    ///     AuthView: “Login”.
    /// </summary>
    public string RegisterSwitchAction => AuthStrings.RegisterSwitchAction;

    /// <summary>
    ///     AuthView: “Username”.
    /// </summary>
    public string RegisterUsernameWatermark => AuthStrings.RegisterUsernameWatermark;

    /// <summary>
    ///     AuthView: “Email”.
    /// </summary>
    public string RegisterEmailWatermark => AuthStrings.RegisterEmailWatermark;

    /// <summary>
    ///     AuthView: “Password”.
    /// </summary>
    public string RegisterPasswordWatermark => AuthStrings.RegisterPasswordWatermark;

    /// <summary>
    ///     AuthView: “Repeat Password”.
    /// </summary>
    public string RegisterRepeatPasswordWatermark => AuthStrings.RegisterRepeatPasswordWatermark;

    /// <summary>
    ///     AuthView.RegisterTab: “I agree to the <Privacy Policy> and <Terms Of Service>”.
    /// </summary>
    public string RegisterPptaPrefix => AuthStrings.RegisterPptaPrefix;

    /// <summary>
    ///     AuthView: “and”.
    /// </summary>
    public string RegisterPptaAnd => AuthStrings.RegisterPptaAnd;

    /// <summary>
    ///     AuthView: “I agree to the <Privacy Policy> and <Terms Of Service>”.
    /// </summary>
    public string RegisterPrivacyPolicy => AuthStrings.RegisterPrivacyPolicy;

    /// <summary>
    ///     AuthView: “I agree to the <Privacy Policy> and <Terms Of Service>”.
    /// </summary>
    public string RegisterTermsOfUse => AuthStrings.RegisterTermsOfUse;

    /// <summary>
    ///     AuthView: “Register” (button).
    /// </summary>
    public string RegisterAction => AuthStrings.RegisterAction;

    /// <summary>
    ///     AuthView: “Restore Password”.
    /// </summary>
    public string RestoreSendTitle => AuthStrings.RestoreSendTitle;

    /// <summary>
    ///     AuthView: “Remembered it?”.
    /// </summary>
    public string RestoreSendSwitchHint => AuthStrings.RestoreSendSwitchHint;

    /// <summary>
    ///     AuthView: “Login”.
    /// </summary>
    public string RestoreSendSwitchAction => AuthStrings.RestoreSendSwitchAction;

    /// <summary>
    ///     AuthView: “Email”.
    /// </summary>
    public string RestoreSendEmailWatermark => AuthStrings.RestoreSendEmailWatermark;

    /// <summary>
    ///     AuthView: “Send Restore Code” (button).
    /// </summary>
    public string RestoreSendAction => AuthStrings.RestoreSendAction;

    /// <summary>
    ///     AuthView: "Restore Password".
    /// </summary>
    public string RestoreVerifyTitle => AuthStrings.RestoreVerifyTitle;

    /// <summary>
    ///     AuthView: "Enter the restore code we sent to your email address.".
    /// </summary>
    public string RestoreVerifyInfo => AuthStrings.RestoreVerifyInfo;

    /// <summary>
    ///     AuthView: “Restore code”.
    /// </summary>
    public string RestoreVerifyCodeWatermark => AuthStrings.RestoreVerifyCodeWatermark;

    /// <summary>
    ///     AuthView: “Verify Restore Code” (button).
    /// </summary>
    public string RestoreVerifyAction => AuthStrings.RestoreVerifyAction;

    /// <summary>
    ///     AuthView: "Resend code.".
    /// </summary>
    public string RestoreVerifyResend => AuthStrings.RestoreVerifyResend;

    /// <summary>
    ///     Switch the application UI language to the system culture.
    /// </summary>
    public void UseSystemLanguage()
    {
        // Only Russian is matched by its two-letter code; any other system language, including
        // ones with resources of their own, falls back to English.
        CultureInfo culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName ==
                              Constants.SystemLanguage.Russian.Code
            ? new CultureInfo(Constants.SystemLanguage.Russian.Code)
            : new CultureInfo(Constants.SystemLanguage.English.Code);

        // Goes through SetCulture so thread defaults and the current thread change together before
        // bindings refresh.
        SetCulture(culture);
    }

    /// <summary>
    ///     Get the current UI language.
    /// </summary>
    public string GetCulture()
    {
        // Derives the name from CurrentUICulture rather than from _culture, so it can differ from
        // Culture if the thread culture was changed elsewhere. It always returns either the
        // Russian or the English neutral name, never a regional one.
        CultureInfo culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName ==
                              Constants.SystemLanguage.Russian.Code
            ? new CultureInfo(Constants.SystemLanguage.Russian.Code)
            : new CultureInfo(Constants.SystemLanguage.English.Code);

        // Name of a neutral culture built from a two-letter code, such as "ru" or "en".
        return culture.Name;
    }

    /// <summary>
    ///     Explicitly set the application UI language.
    /// </summary>
    public void SetCulture(CultureInfo culture)
    {
        // Set the default culture so new threads get it.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        // Setting CurrentCulture as well as the UI culture means numbers and dates follow the
        // chosen language too, not just the resource strings.
        CultureInfo.DefaultThreadCurrentCulture = culture;

        // Apply to current thread.
        Thread.CurrentThread.CurrentUICulture = culture;
        // The thread defaults only affect threads whose culture was never set, so the calling
        // thread has to be set directly. Called from the UI thread, this is what the lookups in
        // AuthStrings read.
        Thread.CurrentThread.CurrentCulture = culture;

        // Must come last: the change notification makes bindings re-read strings, and AuthStrings
        // reads CultureInfo.CurrentUICulture at that moment, so the thread culture has to be set
        // already.
        Culture = culture;
    }

    /// <summary>
    /// CallerMemberName supplies the name of the calling property. The Culture setter passes an
    /// empty string on purpose to refresh every binding.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Invoked with no marshalling, so handlers run on whichever thread changed the culture.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
