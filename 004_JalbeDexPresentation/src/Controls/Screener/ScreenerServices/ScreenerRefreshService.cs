/*
 * Turns screener refresh requests into work for the screener map processor, and redraws the map
 * plot through callbacks. Snapshot, update and filter changes are enqueued with a callback that
 * calls UpdateAddedAction, and the snapshot callback then raises SnapshotAdded. Threshold, font
 * and highlighted-row changes go through ApplyPrecisionOnUi with a similar callback. Theme and DPI
 * changes go straight to the plot.
 */
using System.Windows;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerManagers;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerServices;

public class ScreenerRefreshService : IScreenerRefreshService
{
    private readonly WpfScreenerControl _parent;
    private readonly ScreenerAdapter _adapter;
    private readonly ScreenerProcessorsManager _screenerProcessorsManager;
    private readonly ScreenerRenderersManager _screenerRenderersManager;

    public event EventHandler<EventArgs>? SnapshotAdded;

    public ScreenerRefreshService(
        WpfScreenerControl parent,
        ScreenerAdapter adapter,
        ScreenerProcessorsManager screenerProcessorsManager,
        ScreenerRenderersManager screenerRenderersManager)
    {
        _parent = parent;
        _adapter = adapter;
        _screenerProcessorsManager = screenerProcessorsManager;
        _screenerRenderersManager = screenerRenderersManager;

        // A threshold change takes the same path as a font change: ApplyPrecisionOnUi, then a plot
        // update.
        _adapter.GenericConfiguration.QuantityThresholdsChanged += OnQuantityThresholdsChanged;
    }

    private void OnQuantityThresholdsChanged()
    {
        _screenerProcessorsManager.ScreenerMapProcessor.ApplyPrecisionOnUi(() =>
            _parent.ScreenerMapWpfPlot.UpdateAddedAction());
    }

    public void ApplyDpiChanged(DpiScale dpiScale)
    {
        // Only the vertical DPI factor becomes the plot's ScaleFactor, which the draggable handler
        // also reads for its hit box; for example, 144 DPI gives 1.5.
        var dpi = dpiScale.DpiScaleY;
        _parent.ScreenerMapWpfPlot.Plot.ScaleFactor = dpi;
    }

    public void AddSnapshot(IScreenerBook densityBook,
        IEnumerable<CurrencyPair> currencyPairs)
    {
        _screenerProcessorsManager.ScreenerMapProcessor.EnqueueScreenerSynchronization(
            densityBook,
            currencyPairs,
            () =>
            {
                _parent.ScreenerMapWpfPlot.UpdateAddedAction();
                // Raised only after the plot's UpdateAddedAction in the same callback.
                SnapshotAdded?.Invoke(this, EventArgs.Empty);
            });
    }

    /// <summary>
    /// The tuple keeps forced and normal updates apart, and both lists are passed to the processor
    /// together.
    /// </summary>
    public void RefreshUpdate((IEnumerable<ScreenerUpdate> forceList, IEnumerable<ScreenerUpdate> normalList) update)
    {
        _screenerProcessorsManager.ScreenerMapProcessor.EnqueueApplyScreenerUpdate(
            update,
            () =>
            {
                _parent.ScreenerMapWpfPlot.UpdateAddedAction();
            });
    }

    public void RefreshFilteredCurrencyPairs(IEnumerable<CurrencyPair> currencyPairs)
    {
        _screenerProcessorsManager.ScreenerMapProcessor.EnqueueApplyFilteredCurrencyPairs(
            currencyPairs,
            () => _parent.ScreenerMapWpfPlot.UpdateAddedAction());
    }

    public void ApplyThemeChanges()
    {
        _parent.ScreenerMapWpfPlot.ApplyThemeColors();
    }

    public void ApplyFontChanges()
    {
        _screenerProcessorsManager.ScreenerMapProcessor.ApplyPrecisionOnUi(() =>
            _parent.ScreenerMapWpfPlot.ApplyFontChanges());
    }

    public void OnScreenerAdapterPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a HighlightedYCoordinate change is handled: the draggable handler's tracked label
        // is cleared before the update, so no label from the old coordinate stays flagged.
        if (e.PropertyName is nameof(ScreenerAdapter.HighlightedYCoordinate))
            _screenerProcessorsManager.ScreenerMapProcessor.ApplyPrecisionOnUi(() =>
            {
                _parent.ScreenerMapWpfPlot.BaseScreenerInteraction.DraggablePlotHandler?.ClearDisplayedDraggable();
                _parent.ScreenerMapWpfPlot.UpdateAddedAction();
            });
    }
}
