/*
 * Code-behind for the change-password form: when either password field gains focus, any error
 * message shown by the bound ChangePasswordViewModel is cleared, so old feedback disappears as the
 * user retypes.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.Presentation.Controls.Authentication;
using JalbeDex.Presentation.ViewModels.Authentication;

namespace JalbeDex.Presentation.Views.Authorization;

public partial class ChangePasswordView
{
    public ChangePasswordView() => InitializeComponent();

    private void PasswordFrame_OnGotFocus(object sender, RoutedEventArgs e)
    {
        // The property pattern matches only when a message exists, so an already empty store is
        // not cleared again.
        if (DataContext is ChangePasswordViewModel { ErrorStore.Message.Length: > 0 } changePasswordVm)
            changePasswordVm.ErrorStore.ClearStore();
    }

    private void RepeatPasswordFrame_OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is ChangePasswordViewModel { ErrorStore.Message.Length: > 0 } changePasswordVm)
            changePasswordVm.ErrorStore.ClearStore();
    }
}
