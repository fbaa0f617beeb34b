/*
 * Code-behind for the registration form. Two buttons open the privacy policy and terms of use
 * pages in the system's default browser. The four input frames clear any error message of the
 * bound RegistrationViewModel when they gain focus. The return button goes back to login through
 * an AuthenticationViewModel found either as this view's DataContext or higher in the visual tree.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalbeDex.Presentation.ViewModels.Authentication;

namespace JalbeDex.Presentation.Views.Authorization;

public partial class RegistrationView
{
    public RegistrationView()
    {
        InitializeComponent();
    }

    private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the shell hand the URL to the default browser; without it
        // Process.Start would try to run the URL as an executable file.
        var psi = new ProcessStartInfo
        {
            FileName = "https://vendor.example/policies/privacy-policy.html",
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    private void TermsOfUseButton_Click(object sender, RoutedEventArgs e)
    {
        var psi = new ProcessStartInfo
        {
            FileName = "https://vendor.example/policies/terms-of-use.html",
            UseShellExecute = true
        };
        Process.Start(psi);
    }
    
    private void EmailFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is RegistrationViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }

    private void UsernameFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is RegistrationViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }

    /// <summary>
    /// После CloseCommand/OpenCommand DataContext может быть Login/SendRestoreCode, а не AuthenticationViewModel —
    /// кнопки «назад» ниже по дереву не видят vm. Поднимаемся по дереву до AuthenticationViewModel.
    /// </summary>
    private AuthenticationViewModel? GetAuthVm()
    {
        if (DataContext is AuthenticationViewModel authDc)
            return authDc;
        // Starts at this control itself and climbs through visual parents, skipping nodes that are
        // not a FrameworkElement; the first DataContext that is an AuthenticationViewModel wins,
        // and reaching the root returns null.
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
        // If no AuthenticationViewModel is found, the null-conditional call makes the click do
        // nothing.
        GetAuthVm()?.LoginRenavigator.Renavigate();
    }
    
    private void PasswordFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is RegistrationViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }

    private void RepeatPasswordFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is RegistrationViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }
}
