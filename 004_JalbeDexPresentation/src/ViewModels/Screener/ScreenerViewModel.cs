/*
 * Hosts a screener plot: builds a ScreenerAdapter from configuration, opens the screener
 * configuration window on command, and connects a screener control to the service adapter that
 * feeds it. InitializePlot attaches a control once one is given and starts updates.
 * IsPlotInitializing stays true until the control's refresh service reports a snapshot. Dispose
 * tears down the control and stops the service adapter's updates.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;


namespace JalbeDex.Presentation.ViewModels.Screener;
public class ScreenerViewModel : DynamicLocalizedViewModelBase
{
    private IScreenerControl? _screenerControl;
    private readonly ScreenerServiceAdapter _screenerServiceAdapter;
    private readonly InternalTabViewModel _parent;
    private readonly AppConfiguration _appConfiguration;

    /// <summary>
    /// Set true when the plot starts initializing and cleared on each SnapshotAdded event, giving
    /// bindings a loading state in between.
    /// </summary>
    private bool _isPlotInitializing;

    public ScreenerAdapter ScreenerAdapter { get; init; }

    public bool IsPlotInitializing
    {
        get => GetProperty(ref _isPlotInitializing);
        set => SetProperty(ref _isPlotInitializing, value);
    }

    public ScreenerViewModel(ILogger<ScreenerViewModel> logger, IWindowManager windowManager,
        AppConfiguration appConfiguration,
        ScreenerServiceAdapter screenerServiceAdapter,
        IHandlingNotificationManager notificationManager,
        InternalTabViewModel parent)
    {
        _logger = logger;
        _appConfiguration = appConfiguration;
        _screenerServiceAdapter = screenerServiceAdapter;
        _parent = parent;

        ScreenerAdapter = new ScreenerAdapter(
            appConfiguration.HotKeysConfiguration,
            appConfiguration.ThemesConfiguration.ToolsTheme,
            appConfiguration,
            notificationManager);

        // The command can always execute and passes this view model to the configuration window.
        ConfigurationClickedCommand = new RelayCommand( () => windowManager.ShowScreenerConfigurationWindow(this),() => true);
    }

    public ICommand ConfigurationClickedCommand { get; }

    /// <summary>
    /// Called with a control to attach it, or with no argument to re-initialize the control already
    /// attached. Each call that passes a control adds another SnapshotAdded subscription.
    /// </summary>
    public void InitializePlot(IScreenerControl? screenerControl = null)
    {
        if (screenerControl is not null)
        {
            _screenerControl = screenerControl;
            _screenerControl.ScreenerRefreshService.SnapshotAdded += OnSnapshotAdded;
        }

        // Covers a parameterless call made before any control has been attached.
        if (_screenerControl is null)
            return; 

        // The flag is raised before Initialize and BeginUpdating, so a snapshot arriving during
        // those calls clears it afterwards instead of being overwritten.
        IsPlotInitializing = true;
        _screenerControl.Initialize();
        _screenerServiceAdapter.BeginUpdating(_screenerControl.ScreenerRefreshService);
    }

    private void OnSnapshotAdded(object sender, EventArgs args)
    {
        IsPlotInitializing = false;
    }

    public override void Dispose()
    {
        // The control may still be null if InitializePlot never received one.
        _screenerControl?.Dispose();
        _screenerServiceAdapter.StopUpdating();

        base.Dispose();
        _logger.LogInformation("ScreenerViewModel has been disposed.");
    }
}
