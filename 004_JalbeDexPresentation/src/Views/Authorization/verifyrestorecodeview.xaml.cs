/*
 * Code-behind for entering a restore code: focusing the code field clears a pending error of
 * VerifyRestoreCodeViewModel, the resend button is locked during a countdown, and the return
 * button goes back to login through the nearest AuthenticationViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Media;
using JalbeDex.Presentation.Controls.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;

namespace JalbeDex.Presentation.Views.Authorization;

public partial class VerifyRestoreCodeView
{
    public VerifyRestoreCodeView()
    {
        InitializeComponent();
    }
    
    private void VerificationCodeFrame_OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is VerifyRestoreCodeViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }
    
    private async void ResendCodeButton_OnClick(object sender, RoutedEventArgs e)
    {
        if(sender is not Button btn) return;
        
        btn.IsEnabled = false;
        
        // Shows 59 down to 1, one per second, then restores the label and re-enables the button;
        // each await resumes on the UI thread, so Content can be set directly.
        for (var i = 59; i >= 1; i--)
        {
            btn.Content = $"Send code again in {i}";
            await Task.Delay(1000);
        }
        
        btn.Content = "Send code again";
        btn.IsEnabled = true;
    }

    private AuthenticationViewModel? GetAuthVm()
    {
        if (DataContext is AuthenticationViewModel authDc)
            return authDc;
        // Climbs from this control to the visual root, returning the first AuthenticationViewModel
        // found as a DataContext.
        for (var dep = this as DependencyObject; dep != null; dep = VisualTreeHelper.GetParent(dep))
        {
            if (dep is not FrameworkElement fe)
                continue;
            if (fe.DataContext is AuthenticationViewModel authFromUi)
                return authFromUi;
        }

        return null;
    }

    private void ReturnButton_Click(object sender, RoutedEventArgs e)
    {
        GetAuthVm()?.LoginRenavigator.Renavigate();
    }
}
