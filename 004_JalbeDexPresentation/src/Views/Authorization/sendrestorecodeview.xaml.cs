/*
 * Code-behind for the restore-code request form: focusing the email field clears a pending error
 * of SendRestoreCodeViewModel, and the return button navigates to login through the nearest
 * AuthenticationViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalbeDex.Presentation.ViewModels.Authentication;

namespace JalbeDex.Presentation.Views.Authorization;

public partial class SendRestoreCodeView
{
    public SendRestoreCodeView() => InitializeComponent();

    private void EmailFrame_GotFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is SendRestoreCodeViewModel { ErrorStore.Message.Length: > 0 } authenticationVm)
            authenticationVm.ErrorStore.ClearStore();
    }

    private AuthenticationViewModel? GetAuthVm()
    {
        if (DataContext is AuthenticationViewModel authDc)
            return authDc;
        // Walks from this control up through its visual parents; if none carries an
        // AuthenticationViewModel, null is returned and the return button click is ignored.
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
