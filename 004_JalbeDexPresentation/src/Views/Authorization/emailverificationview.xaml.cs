/*
 * Code-behind for the email verification step: focusing the code field clears any pending error,
 * and the resend button runs a local countdown before it can be pressed again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using JalbeDex.Presentation.ViewModels.Authentication;


namespace JalbeDex.Presentation.Views.Authorization;

public partial class EmailVerificationView
{
    public EmailVerificationView()
    {
        InitializeComponent();
    }

    private void VerificationCodeFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is SendRestoreCodeViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }

    private async void ResendCodeButton_OnClick(object sender, RoutedEventArgs e)
    {
        if(sender is not Button btn) return;
        
        btn.IsEnabled = false;
        // Counts 59 down to 1 in one-second steps, so the button stays disabled for about 59
        // seconds; awaiting the delay keeps the UI thread free meanwhile.
        for (var i = 59; i >= 1; i--)
        {
            btn.Content = $"Send code again in {i}";
            await Task.Delay(1000);
        }
        
        btn.Content = "Send code again";
        btn.IsEnabled = true;
    }
}
