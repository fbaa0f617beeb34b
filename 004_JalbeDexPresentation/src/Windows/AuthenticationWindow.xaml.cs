/*
 * Shows the authentication view, takes its data context from the caller and lets the window be
 * resized.
 */
using System.Windows;

namespace JalbeDex.Presentation.Windows {
  /// <summary>
  /// Логика взаимодействия для AuthenticationWindow.xaml
  /// </summary>
  public partial class AuthenticationWindow : Window {
    public AuthenticationWindow(object dataContext) {
      InitializeComponent();

      DataContext = dataContext;

      ResizeMode = ResizeMode.CanResize;
    }

    /// <summary>
    /// Routed-event handler that minimizes the window.
    /// </summary>
    private void HideWindow(object sender, RoutedEventArgs e) {
      WindowState = WindowState.Minimized;
    }
  }
}
