/*
 * Code-behind for the login form: when the email or password field gains focus, a non-empty error
 * message in the bound LoginViewModel is cleared, so old errors vanish as the user edits.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.Presentation.ViewModels.Authentication;

namespace JalbeDex.Presentation.Views.Authorization;

public partial class LoginView
{
    public LoginView()
    {
        InitializeComponent();
    }

    private void EmailFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is LoginViewModel { ErrorStore.Message.Length: > 0 } loginVm)
            loginVm.ErrorStore.ClearStore();
    }

    private void PasswordFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is LoginViewModel { ErrorStore.Message.Length: > 0 } loginVm)
            loginVm.ErrorStore.ClearStore();
    }
}
