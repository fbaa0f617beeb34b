/*
 * Code-behind for a custom title bar used by the authentication window. Its handlers minimize the
 * hosting window, close it and shut down the application, or drag the window with the left mouse
 * button. CurrentVM and MainVM are bindable view-model slots with null defaults, and this code
 * does not read them.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.Windows;


namespace JalbeDex.Presentation.Controls.Authentication;

public partial class LoginWindowTitlebar : UserControl
{
    public static readonly DependencyProperty CurrentVMProperty =
        DependencyProperty.Register(f.ua.겟걆(), typeof(ViewModelBase), typeof(LoginWindowTitlebar), new PropertyMetadata(null));
    public ViewModelBase CurrentVM
    {
        get => (ViewModelBase)GetValue(CurrentVMProperty);
        set => SetValue(CurrentVMProperty, value);
    }
    
    public static readonly DependencyProperty MainVMProperty =
        DependencyProperty.Register(f.ua.겟걪(), typeof(ViewModelBase), typeof(LoginWindowTitlebar), new PropertyMetadata(null));
    public ViewModelBase MainVM
    {
        get => (ViewModelBase)GetValue(MainVMProperty);
        set => SetValue(MainVMProperty, value);
    }

    /// <summary>
    /// Looked up on each call instead of cached; Window.GetWindow returns null when the control is
    /// not inside a window.
    /// </summary>
    private Window GetWindow()
    {
        return Window.GetWindow(this);
    }

    public LoginWindowTitlebar()
    {
        InitializeComponent();
    }

    private void MinimizedButton_Click(object a, RoutedEventArgs b)
    {
        Window window = GetWindow();
        if (window != null)
            window.WindowState = WindowState.Minimized;
    }

    private void CloseButton_Click(object a, RoutedEventArgs b)
    {
        Window window = GetWindow();
        // The close handler acts only when hosted in an AuthenticationWindow; in any other window
        // the click does nothing.
        if (window is AuthenticationWindow authWindow)
        {
            authWindow.Close();
            // Shutdown after Close ends the whole application, not just this window.
            Application.Current.Shutdown();
        }
    }

    private void Header_MouseDown(object a, MouseButtonEventArgs b)
    {
        Window window = GetWindow();
        // DragMove throws unless the left button is down, so clicks with other buttons are
        // ignored.
        if (b.ChangedButton == MouseButton.Left)
            window.DragMove();
    }
}
