/*
 * Hosts the main workspace window. The constructor stores the injected services, sets the tab
 * header organiser and fullscreen support, and subscribes to window, keyboard and mouse events.
 * Key and mouse input goes to the shared WindowInteractionService. Minimising, deactivating or
 * leaving the window begins MemoryReclaimer idle compaction, and activating or re-entering ends
 * it. A confirmation dialog gates closing, and ExternalCloseWindow saves configuration under a
 * five-second limit before the base close. Closing saves application state, and Closed shuts the
 * whole application down.
 */
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.DataAccessLayer.Managers;
using Key = System.Windows.Input.Key;
using JalbeDex.Presentation.Windows.Helpers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.Presentation.ViewModels.Main;

using Window = System.Windows.Window;
using Microsoft.Extensions.Logging;

namespace JalbeDex.Presentation.Windows;

public sealed partial class MainWindow : BaseWindow
{
    #region Fields

    private readonly ApplicationStateService _applicationStateService;
    private readonly IWindowManager _windowManager;
    private readonly AppConfigurationManager _appConfigurationManager;
    private readonly DrawingDataService _drawingDataService;
    private readonly PriceUpdater _priceUpdater;
    private readonly WindowInteractionService _windowInteractionService;
    private readonly OverlayClocksManager _overlayClocksManager;
    private readonly ILogger<MainWindow> _logger;

    #endregion

    #region Ctor(s)

    public MainWindow(
        object dataContext, 
        ApplicationStateService applicationStateService,
        IWindowManager windowManager,
        AppConfigurationManager appConfigurationManager,
        DrawingDataService drawingDataService,
        PriceUpdater priceUpdater,
        WindowInteractionService windowInteractionService,
        LevelTriggeredTabService levelTriggeredTabService,
        OverlayClocksManager overlayClocksManager,
        AppConfiguration appConfiguration,
        ILogger<MainWindow> logger)
    {
        // InitializeComponent has to run first, because tabControl is created by the XAML and is
        // null until then.
        InitializeComponent();

        DataContext = dataContext;
        tabControl.HeaderItemsOrganiser = new JalbeDex.Presentation.TabUtils.MainStackOrganiser();
        _applicationStateService = applicationStateService;
        _windowManager = windowManager;
        _appConfigurationManager = appConfigurationManager;
        _drawingDataService = drawingDataService;
        _priceUpdater = priceUpdater;
        _windowInteractionService = windowInteractionService;
        _overlayClocksManager = overlayClocksManager;
        _logger = logger;

        InitFullscreenSupport(appConfiguration.WorkspaceGenericConfiguration);

        // Only a WorkspaceManagerViewModel data context is handed to the interaction service; any
        // other object leaves that property as it was.
        if (DataContext is WorkspaceManagerViewModel workspaceManagerViewModel)
            _windowInteractionService.WorkspaceManagerViewModel = workspaceManagerViewModel;

        Closing += OnClosing;
        Closed += OnClosed;
        Loaded += OnLoaded;
        GotFocus += OnGotFocus;
        StateChanged += OnStateChanged;
        Activated += OnActivated;
        Deactivated += OnDeactivated;
        MouseLeave += OnMouseLeaveWindow;
        MouseEnter += OnMouseEnterWindow;

        // Passing true registers for key events even after a child control marks them handled, so
        // the interaction service still sees every key down and up.
        AddHandler(KeyDownEvent, new KeyEventHandler(OnAnyKeyDown), true);
        AddHandler(KeyUpEvent, new KeyEventHandler(OnAnyKeyUp), true);
    }

    #endregion 

    #region Event Handlers

    private void OpenSettings_Exec(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) => 
        _windowManager.ShowApplicationConfigurationWindow();

    private void OnAnyKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey. For Alt+F,
        // e.Key is System and SystemKey is F, so F is forwarded.
        var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
        _windowInteractionService.KeyDown(key);
    }

    private void OnAnyKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        var key = e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key;
        _windowInteractionService.KeyUp(key);
    }

    private void OnStateChanged(object? sender, System.EventArgs e)
    {
        // Minimising passes a 500 ms delay, shorter than the 3 s used on deactivation and the 5 s
        // used on mouse leave; any other state ends compaction.
        if (WindowState == System.Windows.WindowState.Minimized)
            MemoryReclaimer.BeginIdleCompaction(System.TimeSpan.FromMilliseconds(500));
        else
            MemoryReclaimer.EndIdleCompaction();
    }

    private void OnActivated(object? sender, System.EventArgs e) => MemoryReclaimer.EndIdleCompaction();

    private void OnDeactivated(object? sender, System.EventArgs e) =>MemoryReclaimer.BeginIdleCompaction(System.TimeSpan.FromSeconds(3));

    private void OnMouseLeaveWindow(object sender, System.Windows.Input.MouseEventArgs e) => 
        MemoryReclaimer.BeginIdleCompaction(System.TimeSpan.FromSeconds(5));

    private void OnMouseEnterWindow(object sender, System.Windows.Input.MouseEventArgs e) => MemoryReclaimer.EndIdleCompaction();

    /// <summary>
    /// GotFocus bubbles up from any element in the window. Re-checking here covers keys released
    /// while another window had focus, whose key-up never reached these handlers.
    /// </summary>
    private void OnGotFocus(object sender, RoutedEventArgs e) => _windowInteractionService.CheckPressedKeys();

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
    }

    protected override void SafeCloseWindow()
    {
        var closeWindow = new ConfirmCloseWindow(new ConfirmCloseViewModel(false))
        {
            Owner = this
        };
        // The window closes only when the dialog returns true with a non-null decision other than
        // Cancel. Every such decision, whatever its value, leads to ExternalCloseWindow.
        if (closeWindow.ShowDialog() is not true || 
            !closeWindow.Decision.HasValue ||
            closeWindow.Decision.Value == CloseWindowDecision.Cancel)
            return;

        ExternalCloseWindow();
    }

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

    public override async void ExternalCloseWindow()
    {
        try
        {
            _overlayClocksManager.PrepareForShutdown();

            // The save runs on the thread pool, and WaitAsync stops waiting after 5 seconds by
            // throwing OperationCanceledException. The save task itself is not cancelled and may
            // still be running when the window closes.
            using var shutdownCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            await Task.Run(async () =>await _appConfigurationManager.SaveAsyncOnClosing().ConfigureAwait(false))
                .WaitAsync(shutdownCts.Token);
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("Graceful shutdown timed out (5s). Forcing close.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failure when closing application");
        }
        finally
        {
            // The outer await has no ConfigureAwait(false), so this runs back on the UI thread. It
            // runs after success, timeout or any other caught failure.
            base.ExternalCloseWindow();
        }
    }

    #endregion

    #region Methods

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        DetachFullscreenSupport();
        // Application state is saved here, before Closed triggers Application.Shutdown.
        _applicationStateService.Save();
    }
    
    /// <summary>
    /// Shutdown ends the application even if workspace windows are still open.
    /// </summary>
    private void OnClosed(object? sender, EventArgs e) => System.Windows.Application.Current.Shutdown();

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Unsubscribing makes the restore steps below run once.
        Loaded -= OnLoaded;
        // Saved windows are loaded before this window registers itself, and clocks are restored
        // before the display mode is applied.
        _applicationStateService.LoadWindows();
        _applicationStateService.AddOrUpdateWindow(this);
        _overlayClocksManager.RestoreSavedClocks();
        ApplyWindowDisplayMode();
    }

    #endregion
}
