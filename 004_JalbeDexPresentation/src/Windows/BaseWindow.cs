using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Configurations.Workspace;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

namespace JalbeDex.Presentation.Windows;

/// <summary>
/// Base of the main and workspace windows: the caption commands wired in their XAML, closing with
/// or without confirmation, and the windowed/fullscreen display mode from the workspace settings.
/// </summary>
public class BaseWindow : Window
{
    private WorkspaceGenericConfiguration? _workspaceGenericConfiguration;

    #region Caption commands

    protected void CloseWindow_CanExec(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = true;

    protected void MinimizeWindow_CanExec(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = ResizeMode != ResizeMode.NoResize;

    protected void MaximizeWindow_CanExec(object sender, CanExecuteRoutedEventArgs e) =>
        e.CanExecute = WindowState != WindowState.Maximized && ResizeMode is ResizeMode.CanResize or ResizeMode.CanResizeWithGrip;

    protected void RestoreWindow_CanExec(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = WindowState == WindowState.Maximized;

    protected void CloseWindow_Exec(object sender, ExecutedRoutedEventArgs e) => SafeCloseWindow();

    protected void MinimizeWindow_Exec(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MinimizeWindow(this);

    protected void MaximizeWindow_Exec(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MaximizeWindow(this);

    protected void RestoreWindow_Exec(object sender, ExecutedRoutedEventArgs e) => SystemCommands.RestoreWindow(this);

    #endregion

    #region Closing

    /// <summary>
    /// Close asked for by the user; derived windows ask for confirmation first.
    /// </summary>
    protected virtual void SafeCloseWindow() => Close();

    /// <summary>
    /// Close asked for by the program, without confirmation.
    /// </summary>
    public virtual void ExternalCloseWindow() => Close();

    #endregion

    #region Display mode

    protected void InitFullscreenSupport(WorkspaceGenericConfiguration workspaceGenericConfiguration)
    {
        _workspaceGenericConfiguration = workspaceGenericConfiguration;
        _workspaceGenericConfiguration.PropertyChanged += OnWorkspaceConfigurationPropertyChanged;
    }

    protected void DetachFullscreenSupport()
    {
        if (_workspaceGenericConfiguration is null)
            return;

        _workspaceGenericConfiguration.PropertyChanged -= OnWorkspaceConfigurationPropertyChanged;
        _workspaceGenericConfiguration = null;
    }

    protected void ApplyWindowDisplayMode()
    {
        if (_workspaceGenericConfiguration is null)
            return;

        if (_workspaceGenericConfiguration.WindowDisplayMode == WindowDisplayMode.Fullscreen)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
        }
        else
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
        }
    }

    private void OnWorkspaceConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WorkspaceGenericConfiguration.WindowDisplayMode))
            Dispatcher.Invoke(ApplyWindowDisplayMode);
    }

    #endregion
}
