/*
 * Base WPF host for a spreadsheet plot. On its first Loaded event it pushes the current DPI into
 * the refresh service, then hands itself to an ISpreadsheetViewModel found in DataContext so the
 * view model can set up the plot. Derived controls supply the mode container, mode manager and
 * refresh service. DPI changes and Reset go to that refresh service, while mouse enter and leave
 * only update the shared adapter through the interaction service.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetManagers;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalbeDex.Presentation.Controls.Spreadsheet;

public abstract class BaseWpfSpreadsheetControl : BaseCommonWpfControl, ISpreadsheetControl, IDisposable
{
    protected readonly SpreadsheetControlInteractionService ControlInteractionService;
    protected readonly SpreadsheetAdapter SpreadsheetAdapter;
    protected bool IsControlInitialized = false;

    private readonly Lazy<SpreadsheetWpfPlot> _spreadsheetWpfPlot;

    public abstract Border DefaultModeContainer { get; protected set; }
    public SpreadsheetWpfPlot SpreadsheetWpfPlot => _spreadsheetWpfPlot.Value;
    public abstract SpreadsheetModeManager ModeManager { get; }
    public abstract BaseSpreadsheetRefreshService BaseSpreadsheetRefreshService { get; }

    public BaseWpfSpreadsheetControl(SpreadsheetAdapter spreadsheetAdapter)
    {
        Loaded += Control_Loaded;

        SpreadsheetAdapter = spreadsheetAdapter;

        // The plot is built on the first read of SpreadsheetWpfPlot, using the adapter's watchlist
        // hotkey group, not in the constructor.
        _spreadsheetWpfPlot = new (() => new SpreadsheetWpfPlot(SpreadsheetAdapter.HotKeysConfiguration.WatchlistHotkeysGroup, SpreadsheetAdapter));

        ControlInteractionService = new SpreadsheetControlInteractionService(this, SpreadsheetAdapter);
    }

    public abstract void Initialize();

    public void Reset()
    {
        BaseSpreadsheetRefreshService.Reset();
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        BaseSpreadsheetRefreshService.ApplyDpiChanged(newDpi);

        base.OnDpiChanged(oldDpi, newDpi);
    }

    private void Control_Loaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribing first makes the setup run once; if DataContext is not a spreadsheet view
        // model at that moment, later Loaded events will not retry it.
        Loaded -= Control_Loaded;

        if (DataContext is not ISpreadsheetViewModel spreadsheetViewModel) return;

        var currentDpi = VisualTreeHelper.GetDpi(this);

        // DPI is applied before InitializePlot so the plot starts at the control's current scale.
        BaseSpreadsheetRefreshService.ApplyDpiChanged(currentDpi);

        spreadsheetViewModel.InitializePlot(this);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        ControlInteractionService.OnMouseEnter();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        ControlInteractionService.OnMouseLeave();
    }

    public virtual void Dispose()
    {
        // This also detaches the handler for a control that was never loaded.
        Loaded -= Control_Loaded;
    }

    public abstract void ShowContextMenu();
}
