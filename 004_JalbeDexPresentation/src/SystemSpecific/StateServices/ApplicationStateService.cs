/*
 * Restores and persists the layout of the application's windows between runs. The constructor
 * reads the saved JSON state from the user settings into the shared ApplicationStateSaveModel and
 * preloads dock layouts for its workspace tabs. As windows open and close, AddOrUpdateWindow and
 * RemoveWindow keep a registry of live workspace windows keyed by their save-model Guid. Save
 * walks that registry to refresh each window's record, then writes dock layouts and the serialized
 * model back to the settings. LoadWindows replays the saved records at startup, reusing the main
 * window and creating a hosted window for every other record.
 */
using Dragablz;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.Presentation.Properties;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JalbeDex.Presentation.SystemSpecific.StateServices;

public class ApplicationStateService : IDisposable
{
    #region Definitions

    /// <summary>
    /// Single state model shared with the rest of the application; it is filled in place from the
    /// settings unless loading fails.
    /// </summary>
    private readonly ApplicationStateSaveModel _applicationStateSaveModel;
    /// <summary>
    /// Live workspace windows keyed by their WindowSaveModel Guid, used by Save and
    /// GetWorkspaceWindows.
    /// </summary>
    private readonly Dictionary<Guid, Window> _existingWindows = [];

    private readonly ILogger<ApplicationStateService> _logger;

    #endregion

    #region Services

    private readonly DockManagerService _dockManagerService;

    #endregion

    #region Fields

    public MainWindow? MainWindow;

    #endregion

    #region Constructors

    public ApplicationStateService(ILogger<ApplicationStateService> logger, ApplicationStateSaveModel applicationStateSaveModel)
    {
        _dockManagerService = DockManagerService.Instance;
        _logger = logger;

        // Any failure while parsing or loading the stored JSON falls through to the catch, which
        // starts over with default state.
        try
        {
            // Reload with null handling
            ApplicationStateSaveModel reloadedApplicationStateSaveModel = JsonConvert.DeserializeObject<ApplicationStateSaveModel>(Settings.Default.ApplicationStateSaveModel) ?? new ApplicationStateSaveModel();

            // Load into existing instance
            applicationStateSaveModel.Load(reloadedApplicationStateSaveModel);
        }
        catch
        {
            _logger.LogError("An error occurred during the initialization of ApplicationStateService, the recent windows have been reset");

            // On failure the service keeps this new instance rather than the one passed in, seeded
            // with a single internal tab whose Guid is Guid.Empty, and overwrites the stored
            // setting so the value that failed is not read again.
            applicationStateSaveModel = new ApplicationStateSaveModel();
            applicationStateSaveModel.InternalTabSaveModels.Add(new InternalTabSaveModel(Guid.Empty));
            Settings.Default.ApplicationStateSaveModel = string.Empty;
            Settings.Default.Save();
        }

        // Assign once
        _applicationStateSaveModel = applicationStateSaveModel;

        // Layouts are preloaded before any window is restored, so each workspace tab can find its
        // dock layout when it is created.
        List<Guid> workspaceTabGuids = _applicationStateSaveModel.WorkspaceTabSaveModels
            .Select(m => m.Guid)
            .ToList();
        _dockManagerService.PreLoadLayouts(workspaceTabGuids);

        _logger.LogInformation("Initialized ApplicationStateService");
    }

    #endregion

    #region Methods

    #region Actions

    public void Save()
    {
        // Resets previous records
        _applicationStateSaveModel.Reset();

        // Each tracked window has its geometry refreshed before its workspace manager saves, so
        // the manager writes current values into the records that were just reset.
        foreach (Window window in _existingWindows.Values)
        {
            AddOrUpdateWindow(window);
            if (window.DataContext is WorkspaceManagerViewModel windowManagerViewModel)
                windowManagerViewModel.Save();
        }

        // Layouts and the serialized model are written only after every window has saved.
        _dockManagerService.SaveLayouts();

        // Save to disk.
        Settings.Default.ApplicationStateSaveModel = JsonConvert.SerializeObject(_applicationStateSaveModel);
        Settings.Default.Save();
    }

    #endregion

    #region Trackers

    /// <summary>
    /// Copies the window's current state into its view model's WindowSaveModel and registers the
    /// window. Only windows whose DataContext is a WorkspaceManagerViewModel are tracked, but any
    /// MainWindow instance is still remembered in MainWindow.
    /// </summary>
    public void AddOrUpdateWindow(Window window)
    {
        if (window.DataContext is WorkspaceManagerViewModel manager)
        {
            WindowSaveModel windowSaveModel = manager.WindowSaveModel;
            windowSaveModel.IsMainWindow = window is MainWindow;
            windowSaveModel.IsActive = window.IsActive;

            // RestoreBounds holds the normal-state bounds, so a maximized or minimized window
            // still stores the size it returns to.
            windowSaveModel.X = window.RestoreBounds.X;
            windowSaveModel.Y = window.RestoreBounds.Y;
            windowSaveModel.Width = window.RestoreBounds.Width;
            windowSaveModel.Height = window.RestoreBounds.Height;

            windowSaveModel.IsMaximized = window.WindowState == WindowState.Maximized;
            windowSaveModel.IsMinimized = window.WindowState == WindowState.Minimized;
            windowSaveModel.Title = window.Title;

            // Add to process registry
            if (!_existingWindows.ContainsKey(windowSaveModel.Guid))
                _existingWindows.Add(windowSaveModel.Guid, window);
        }

        if (window is MainWindow mainWindow)
            MainWindow = mainWindow;
    }

    /// <summary>
    /// Windows without a WorkspaceManagerViewModel were never registered, so nothing is done for
    /// them.
    /// </summary>
    public void RemoveWindow(Window window)
    {
        if (window.DataContext is WorkspaceManagerViewModel windowManagerViewModel)
        {
            WindowSaveModel windowSaveModel = windowManagerViewModel.WindowSaveModel;

            // Remove from process registry
            if (_existingWindows.ContainsKey(windowSaveModel.Guid))
                _existingWindows.Remove(windowSaveModel.Guid);
        }
    }

    /// <summary>
    /// Lazy iterator over the live registry; adding or removing windows while a caller is still
    /// enumerating makes the dictionary enumerator throw.
    /// </summary>
    public IEnumerable<(Window window, WorkspaceManagerViewModel model)> GetWorkspaceWindows()
    {
        foreach (Window window in _existingWindows.Values)
        {
            if (window.DataContext is WorkspaceManagerViewModel workspaceManager)
            {
                yield return (window, workspaceManager);
            }
        }
    }

    #endregion

    #region Loaders

    public void LoadWindows()
    {
        _logger.LogInformation("Loading of the RecentWindows started");

        // Assumes the application's main window is already a MainWindow with a MainViewModel; both
        // casts throw otherwise.
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
        MainViewModel mainViewModel = (MainViewModel)mainWindow.DataContext;

        // Iterate over a snapshot so modifications to the main window collection don't affect the loop
        foreach (WindowSaveModel windowReProcess in _applicationStateSaveModel.WindowSaveModels.ToArray())
        {
            Window window;

            Rect rect = new(windowReProcess.X, windowReProcess.Y, windowReProcess.Width, windowReProcess.Height);
            if (windowReProcess.IsMainWindow)
            {
                window = mainWindow;
            }
            else
            {
                // Non-main records get a new host window created through the main inter-tab
                // client, carrying the saved Guid so the window reuses that identity.
                INewTabHost<Window> newTabHost = mainViewModel.MainInterTabClient.GetNewHostByGuid(
                    mainViewModel.MainInterTabClient,
                    rect,
                    mainWindow.tabControl,
                    windowReProcess.Guid
                );
                window = newTabHost.Container;
                newTabHost.Container.Show();
            }

            // Maximized takes precedence: a record flagged both maximized and minimized is
            // restored maximized.
            WindowState windowState = windowReProcess.IsMaximized
                ? WindowState.Maximized
                : windowReProcess.IsMinimized
                    ? WindowState.Minimized
                    : WindowState.Normal;

            // The window is forced to Normal first so the size and position below set its normal
            // bounds instead of being ignored by a maximized or minimized window.
            window.WindowState = WindowState.Normal;

            // Only apply size if provided (non-zero). Restored windows may store 0 for width/height when main window is maximized.
            if (rect.Width > 0)
                window.Width = rect.Width;
            if (rect.Height > 0)
                window.Height = rect.Height;

            // Position is safe to apply
            window.Left = rect.Left;
            window.Top = rect.Top;

            // The saved state is applied last, on top of the restored normal bounds.
            window.WindowState = windowState;

            if (windowReProcess.IsActive)
                window.Activate();
        }

        _logger.LogInformation("Loading of the RecentWindows successfully ended");
    }

    #endregion

    #endregion

    #region IDisposable

    /// <summary>
    /// Only logs; the service owns nothing that needs releasing.
    /// </summary>
    public void Dispose()
    {
        _logger.LogInformation("ApplicationStateService has been disposed.");
    }
    #endregion
}
