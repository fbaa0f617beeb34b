/*
 * Creates, switches and reuses the application's top-level windows through injected factory
 * delegates. The application's main window alternates between the main window and the
 * authentication window: each switch closes whichever window was current and drops the cached
 * reference to it, so returning later builds a fresh instance. All configuration screens share one
 * ConfigurationWindow that is reused while visible and receives a new view model for each request.
 * A single order book chart window is kept per manager and cleared when it closes.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Services.State;
using JalbeDex.Presentation.HostBuilders;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using JalbeDex.Presentation.ViewModels.Configuration.Chart;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using JalbeDex.Presentation.ViewModels.Configuration.Screener;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.Presentation.ViewModels.Screener;
using JalbeDex.Presentation.Windows;
using System;
using System.Windows;

namespace JalbeDex.Presentation.SystemSpecific;

public class WindowManager : IWindowManager
{
    #region Definitions

    // Windows
    private readonly CreateWindow<MainWindow> _createMainWindow;
    /// <summary>
    /// Factory delegates are called lazily, only when a window or view model is actually needed.
    /// </summary>
    private readonly CreateWindow<AuthenticationWindow> _createAuthenticationWindow;
    private readonly CreateWindow<ConfigurationWindow> _createConfigurationWindow;

    // ViewModels for configuration windows
    private readonly CreateViewModel<ApplicationConfigurationViewModel> _createApplicationConfigurationViewModel;
    private readonly CreateViewModel<ChartConfigurationViewModel> _createChartConfigurationViewModel;
    /// <summary>
    /// These factories take the parent view model, so the configuration view model is built for
    /// that specific order book or screener.
    /// </summary>
    private readonly CreateChildViewModel<OrderBookConfigurationViewModel, OrderBookViewModel> _createOrderBookConfigurationViewModel;
    private readonly CreateChildViewModel<ScreenerConfigurationViewModel, ScreenerViewModel> _createScreenerConfigurationViewModel;

    #endregion

    /// <summary>
    /// Cached window instances; null means the next request creates a new one.
    /// </summary>
    private MainWindow? _mainWindow;
    private AuthenticationWindow? _authenticationWindow;
    private ConfigurationWindow? _configurationWindow;
    private OrderBookChartWindow? _orderBookChartWindow;

    #region Constructors

    public WindowManager(
        CreateWindow<MainWindow> createMainWindow,
        CreateWindow<AuthenticationWindow> createAuthenticationWindow,
        CreateWindow<ConfigurationWindow> createConfigurationWindow,
        CreateViewModel<ApplicationConfigurationViewModel> createApplicationConfigurationViewModel,
        CreateViewModel<ChartConfigurationViewModel> createChartConfigurationViewModel,
        CreateChildViewModel<JalbeDex.Presentation.ViewModels.Configuration.OrderBook.OrderBookConfigurationViewModel, OrderBookViewModel> createOrderBookConfigurationViewModel,
        CreateChildViewModel<JalbeDex.Presentation.ViewModels.Configuration.Screener.ScreenerConfigurationViewModel, ScreenerViewModel> createScreenerConfigurationViewModel)
    {
        _createMainWindow = createMainWindow;
        _createAuthenticationWindow = createAuthenticationWindow;
        _createConfigurationWindow = createConfigurationWindow;

        _createApplicationConfigurationViewModel = createApplicationConfigurationViewModel;
        _createChartConfigurationViewModel = createChartConfigurationViewModel;
        _createOrderBookConfigurationViewModel = createOrderBookConfigurationViewModel;
        _createScreenerConfigurationViewModel = createScreenerConfigurationViewModel;
    }
    #endregion

    #region Methods

    #region IWindowManager

    public void SwitchToMainWindow()
    {
        // The main window is created only once while it stays cached.
        _mainWindow ??= _createMainWindow();

        // Switch to main window to exit the context of current one
        if (Application.Current.MainWindow != _mainWindow)
        {
            // Forgetting the authentication window before closing it makes the next
            // SwitchToAuthenticationWindow create a new one instead of showing a closed window.
            if (Application.Current.MainWindow == _authenticationWindow)
                _authenticationWindow = null;
            // The old main window is closed before the new one is assigned, so the closed window
            // is no longer the application's main window afterwards.
            Application.Current.MainWindow?.Close();
        }

        Application.Current.MainWindow = _mainWindow;
        Application.Current.MainWindow.Show();
    }

    // Helper to create window if needed and set common properties.
    private void EnsureConfigurationWindow()
    {
        // A hidden or never-created configuration window is replaced with a new instance; a
        // visible one is reused, so only one configuration window is on screen.
        if (_configurationWindow is null || !_configurationWindow.IsVisible)
        {
            _configurationWindow = _createConfigurationWindow();
        }
        // Centering is deferred to Loaded, when the window's size and placement are known.
        _configurationWindow.Loaded += (_, _) => _configurationWindow.CenterOnActiveMonitor();
    }

    public void ShowOrderBookConfigurationWindow(object parentViewModel)
    {
        // Only an OrderBookViewModel is accepted; any other argument throws ArgumentException.
        if (parentViewModel is not OrderBookViewModel orderBookViewModel)
            throw new ArgumentException("parentViewModel must be of OrderBookViewModel type", nameof(parentViewModel));

        EnsureConfigurationWindow();
        // The window is shown first and then given the new view model, so a reused window swaps
        // its content in place.
        _configurationWindow!.Show();
        _configurationWindow.SetDataContext(_createOrderBookConfigurationViewModel(orderBookViewModel));
    }

    public void ShowScreenerConfigurationWindow(object parentViewModel)
    {
        if (parentViewModel is not ScreenerViewModel screenerViewModel)
            throw new ArgumentException("parentViewModel must be of ScreenerViewModel type", nameof(parentViewModel));

        EnsureConfigurationWindow();
        _configurationWindow!.Show();
        _configurationWindow.SetDataContext(_createScreenerConfigurationViewModel(screenerViewModel));
    }

    public void ShowChartConfigurationWindow(object parentViewModel)
    {
        // The parent is only type-checked; the chart configuration view model is built without it.
        if (parentViewModel is not ChartViewModel)
            throw new ArgumentException("parentViewModel must be of ChartViewModel type", nameof(parentViewModel));

        EnsureConfigurationWindow();
        _configurationWindow!.Show();
        _configurationWindow.SetDataContext(_createChartConfigurationViewModel());
    }

    public void ShowApplicationConfigurationWindow()
    {
        EnsureConfigurationWindow();
        _configurationWindow!.Show();
        _configurationWindow.SetDataContext(_createApplicationConfigurationViewModel());
    }

    /// <summary>
    /// Keeps one order book chart window: the first call builds it from a detached chart tab of the
    /// order book, and later calls only switch it to the order book's selected currency pair.
    /// </summary>
    public void ShowOrderBookChartWindow(object parentViewModel)
    {
        if (parentViewModel is not OrderBookViewModel orderBookViewModel)
            throw new ArgumentException("parentViewModel must be of OrderBookViewModel type", nameof(parentViewModel));

        if (_orderBookChartWindow is null)
        {
            InternalTabViewModel chartTab = orderBookViewModel.CreateDetachedChartTab();
            // Owned by whichever window is the application's main window at creation time.
            _orderBookChartWindow = new OrderBookChartWindow
            {
                Owner = Application.Current.MainWindow
            };

            _orderBookChartWindow.SetHost(chartTab);
            _orderBookChartWindow.Closed += OnOrderBookChartWindowClosed;
        }
        else
        {
            _orderBookChartWindow.UpdatePair(orderBookViewModel.SelectedCurrencyPair);
        }

        if (!_orderBookChartWindow.IsVisible)
        {
            _orderBookChartWindow.Show();
        }

        // A minimized window is restored before activation so it actually comes to the front.
        if (_orderBookChartWindow.WindowState == WindowState.Minimized)
        {
            _orderBookChartWindow.WindowState = WindowState.Normal;
        }

        _orderBookChartWindow.Activate();
    }

    /// <summary>
    /// Clearing the field and unsubscribing lets the next ShowOrderBookChartWindow call build a new
    /// window.
    /// </summary>
    private void OnOrderBookChartWindowClosed(object? sender, EventArgs e)
    {
        if (_orderBookChartWindow is not null)
        {
            _orderBookChartWindow.Closed -= OnOrderBookChartWindowClosed;
        }

        _orderBookChartWindow = null;
    }

    public void SwitchToAuthenticationWindow(IRenavigator? beforeShowRenavigator = null)
    {
        _authenticationWindow ??= _createAuthenticationWindow();

        // Switch to main window to exit the context of current one
        if (Application.Current.MainWindow != _authenticationWindow)
        {
            // Mirrors SwitchToMainWindow: the cached main window is forgotten before being closed.
            if (Application.Current.MainWindow == _mainWindow)
                _mainWindow = null;
            Application.Current.MainWindow?.Close();
        }

        Application.Current.MainWindow = _authenticationWindow;

        // The renavigator runs after the authentication window becomes the main window but before
        // it is shown, so its content is prepared before the window is visible.
        beforeShowRenavigator?.Renavigate();

        Application.Current.MainWindow!.Show();
    }
    #endregion

    #endregion
}
