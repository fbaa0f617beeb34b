/*
 * WPF host for the screener map that builds the adapter-based processor and renderer managers, the
 * refresh service and the mode manager in its constructor. The map plot itself is created lazily,
 * on first access to ScreenerMapWpfPlot. Initialize runs once: it subscribes to theme, font and
 * adapter property events, then switches to the adapter's current mode through the main-thread
 * executor, and Dispose removes those subscriptions. On load, the control applies the current DPI
 * and hands itself to its ScreenerViewModel to set up the plot. Mouse enter and leave only update
 * the adapter's hover flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerManagers;
using JalbeDex.Presentation.Controls.Screener.ScreenerMap;
using JalbeDex.Presentation.Controls.Screener.ScreenerServices;
using JalbeDex.Presentation.ViewModels.Screener;

namespace JalbeDex.Presentation.Controls.Screener;

public partial class WpfScreenerControl : BaseCommonWpfControl, IScreenerControl, IDisposable
{
    private readonly Lazy<ScreenerMapWpfPlot> _screenerMapWpfPlot;
    private readonly ScreenerModeManager _modeManager;
    private readonly ScreenerProcessorsManager _processorsManager;
    private readonly ScreenerRenderersManager _renderersManager;
    private readonly ScreenerRefreshService _screenerRefreshService;
    private readonly ScreenerControlInteractionService _screenerControlInteractionService;
    private readonly ScreenerAdapter _screenerAdapter;
    /// <summary>
    /// Set by the first Initialize call, so later calls return at once.
    /// </summary>
    private bool _initialized;

    public ScreenerMapWpfPlot ScreenerMapWpfPlot => _screenerMapWpfPlot.Value;

    public ScreenerModeManager ModeManager
    {
        get => _modeManager;
        init => _modeManager = value;
    }

    public IScreenerRefreshService ScreenerRefreshService => _screenerRefreshService;

    public WpfScreenerControl(ScreenerAdapter screenerAdapter)
    {
        InitializeComponent();
        Loaded += OnControlLoaded;

        _screenerAdapter = screenerAdapter;

        // Processors are built before renderers because the renderers manager takes the processors
        // manager as an argument.
        _processorsManager = new ScreenerProcessorsManager(screenerAdapter);
        _renderersManager = new ScreenerRenderersManager(screenerAdapter, _processorsManager);

        // The factory reads HotKeysConfiguration when the plot is first requested, not at
        // construction.
        _screenerMapWpfPlot =
            new Lazy<ScreenerMapWpfPlot>(() => new ScreenerMapWpfPlot(
                _screenerAdapter.HotKeysConfiguration.ScreenerHotkeysGroup,
                _screenerAdapter
            ));

        _screenerControlInteractionService = new ScreenerControlInteractionService(this, screenerAdapter);

        ModeManager = new ScreenerModeManager(this, _screenerAdapter, _renderersManager);
        _screenerRefreshService =
            new ScreenerRefreshService(this, _screenerAdapter, _processorsManager, _renderersManager);
    }

    public void Initialize()
    {
        if (_initialized)
            return;

        _initialized = true;

        _screenerAdapter.Theme.ScreenerThemeChanged += OnThemeChanged;
        _screenerAdapter.PropertyChanged += OnScreenerAdapterPropertyChanged;

        _screenerAdapter.GenericConfiguration.FontSizeChanged += OnFontChanged;
        _screenerAdapter.FontFamilyConfiguration.ScreenerFontFamilyChanged += OnFontChanged;


        Executor.UseMainThread(() =>
                ModeManager.ChangeMode(_screenerAdapter.ScreenerMode),
            CancellationToken.None);
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        // The new scale factor is applied before the base handler runs.
        _screenerRefreshService.ApplyDpiChanged(newDpi);
        base.OnDpiChanged(oldDpi, newDpi);
    }

    private void OnControlLoaded(object? _, RoutedEventArgs __)
    {
        // Unsubscribed first so this runs only once; if the DataContext is not a ScreenerViewModel
        // at that moment, plot setup is never attempted again.
        Loaded -= OnControlLoaded;

        if (DataContext is not ScreenerViewModel vm) return;

        var dpi = VisualTreeHelper.GetDpi(this);
        // DPI is applied before InitializePlot, so the plot starts with the current ScaleFactor.
        _screenerRefreshService.ApplyDpiChanged(dpi);

        vm.InitializePlot(this);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        _screenerControlInteractionService.OnMouseEnter();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        _screenerControlInteractionService.OnMouseLeave();
    }

    private void OnThemeChanged()
    {
        _screenerRefreshService.ApplyThemeChanges();
    }

    private void OnFontChanged()
    {
        // Changes to both font size and font family arrive here.
        _screenerRefreshService.ApplyFontChanges();
    }

    private void OnScreenerAdapterPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        _screenerRefreshService.OnScreenerAdapterPropertyChanged(e);
    }

    public void Dispose()
    {
        // Removes the handlers Initialize added, plus Loaded in case the control never finished
        // loading.
        Loaded -= OnControlLoaded;
        _screenerAdapter.Theme.ScreenerThemeChanged -= OnThemeChanged;
        _screenerAdapter.PropertyChanged -= OnScreenerAdapterPropertyChanged;

        _screenerAdapter.GenericConfiguration.FontSizeChanged -= OnFontChanged;
        _screenerAdapter.FontFamilyConfiguration.ScreenerFontFamilyChanged -= OnFontChanged;
    }
}
