/*
 * Runs a secondary workspace window that forwards keyboard and mouse input to the shared
 * WindowInteractionService, as the main window does. It registers itself with
 * ApplicationStateService on first load. While closing, it removes itself, detaches fullscreen
 * support and disposes its view model. A confirmation dialog can cancel, close only this window,
 * or close the whole application through the main window.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Windows.Helpers;
using Window = System.Windows.Window;
using JalbeDex.ApplicationCore.Configurations.Workspace;
using Key = System.Windows.Input.Key;

namespace JalbeDex.Presentation.Windows;

/// <inheritdoc />
public partial class WorkspaceWindow : BaseWindow
{
    #region Fields

    private readonly ApplicationStateService _applicationStateService;
    private readonly WindowInteractionService _windowInteractionService;

    #endregion

    #region Ctor(s)

    public WorkspaceWindow(
        ApplicationStateService applicationStateService,
        WindowInteractionService windowInteractionService,
        WorkspaceGenericConfiguration workspaceGenericConfiguration)
    {
        InitializeComponent();
        tabControl.HeaderItemsOrganiser = new JalbeDex.Presentation.TabUtils.MainStackOrganiser();
        _applicationStateService = applicationStateService;
        _windowInteractionService = windowInteractionService;

        InitFullscreenSupport(workspaceGenericConfiguration);

        Closing += WorkspaceWindow_Closing;
        Loaded += OnLoaded;
        GotFocus += OnGotFocus;

        // Passing true keeps key events flowing to the service after child controls mark them
        // handled.
        AddHandler(KeyDownEvent, new KeyEventHandler(OnAnyKeyDown), true);
        AddHandler(KeyUpEvent, new KeyEventHandler(OnAnyKeyUp), true);
    }

    #endregion

    #region Event Handlers

    private void OnAnyKeyDown(object sender, KeyEventArgs e)
    {
        // Alt combinations arrive as Key.System with the real key in SystemKey, and that key is
        // forwarded instead.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        _windowInteractionService.KeyDown(key);
    }

    private void OnAnyKeyUp(object sender, KeyEventArgs e)
    {
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        _windowInteractionService.KeyUp(key);
    }

    protected override void SafeCloseWindow()
    {
        var closeWindow = new ConfirmCloseWindow(new ConfirmCloseViewModel(true))
        {
            Owner = this
        };
        // Dismissing the dialog, a null decision or Cancel leaves the window open.
        if (closeWindow.ShowDialog() is not true ||
            !closeWindow.Decision.HasValue ||
            closeWindow.Decision.Value == ApplicationCore.Primitives.Enums.Application.CloseWindowDecision.Cancel)
            return;
        if (closeWindow.Decision.HasValue &&
            closeWindow.Decision.Value == ApplicationCore.Primitives.Enums.Application.CloseWindowDecision.CloseApp)
        {
            // CloseApp goes through the main window's ExternalCloseWindow, which saves
            // configuration before closing. If MainWindow is null, nothing happens.
            _applicationStateService.MainWindow?.ExternalCloseWindow();
            return;
        }
        // Only CloseWindow reaches the base close; a decision matching none of these leaves the
        // window open.
        if (closeWindow.Decision.HasValue &&
            closeWindow.Decision.Value == ApplicationCore.Primitives.Enums.Application.CloseWindowDecision.CloseWindow)
            base.SafeCloseWindow();
    }

    #endregion

    /// <summary>
    /// Re-reads pressed keys on focus, because key releases while another window had focus never
    /// reached these handlers.
    /// </summary>
    private void OnGotFocus(object sender, RoutedEventArgs e) => _windowInteractionService.CheckPressedKeys();

    protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);
        _windowInteractionService.OnMouseDown(e);
    }

    protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
    {
        base.OnPreviewMouseUp(e);
        _windowInteractionService.OnMouseUp(e);
    }

    protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
    {
        base.OnPreviewMouseWheel(e);
        _windowInteractionService.OnMouseWheelVertical(e.Delta);
    }

    #region Methods

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // This constructor sets no DataContext, so the WorkspaceManagerViewModel check waits for
        // Loaded; any other type is skipped.
        if (DataContext is WorkspaceManagerViewModel workspaceManagerViewModel)
            _windowInteractionService.WorkspaceManagerViewModel = workspaceManagerViewModel;

        Loaded -= OnLoaded;
        _applicationStateService.AddOrUpdateWindow(this);
        ApplyWindowDisplayMode();
    }

    private void WorkspaceWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        DetachFullscreenSupport();
        // Unhooking GotFocus and Closing keeps these handlers from running again for this window.
        GotFocus -= OnGotFocus;
        Closing -= WorkspaceWindow_Closing;
        // The window leaves the application state before its view model is disposed. DataContext
        // must be a WorkspaceWindowViewModel by now, or the cast that follows throws.
        _applicationStateService.RemoveWindow(this);
        ((WorkspaceWindowViewModel)DataContext).Dispose();
    }

    #endregion
}
