/*
 * Tracks the density label under the pointer on the screener map and turns a press-and-move on it
 * into a drag-and-drop of its currency pair. One field holds the tracked label, and hover and drag
 * state live in that label's IsMouseOver and IsDragged flags. With no tracked label, a move
 * searches the rows around the adapter's highlighted Y coordinate. With a tracked label, a move
 * keeps it, starts a drag if a press flagged it, or drops it and searches again. The expected
 * sequence is move to highlight, down to flag, then move to drag.
 */
using System.Windows;
using System.Windows.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Displayed;
using JalbeDex.Presentation.Controls.Screener.ScreenerBase;
using JalbeDex.Presentation.Controls.Screener.ScreenerMap;
using JalbeDex.Presentation.Controls.Screener.Utilities;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Screener.ScreenerServices;

public class ScreenerMapDraggablePlotHandler : BaseDraggablePlotHandler
{
    private readonly ScreenerAdapter _adapter;
    private readonly ScreenerMapProcessor _screenerMapProcessor;

    /// <summary>
    /// The label currently hovered or dragged, or null when there is none; only ApplyHighlighting
    /// sets it.
    /// </summary>
    private DisplayedScreenerDensity? _displayedScreenerDensity;

    public ScreenerMapDraggablePlotHandler(ScreenerAdapter adapter, ScreenerMapProcessor screenerMapProcessor)
    {
        _adapter = adapter;
        _screenerMapProcessor = screenerMapProcessor;
    }

    public override void OnMouseLeave(IPlotControl plotControl)
    {
        // The plot is refreshed only when a label was tracked, so leaving with nothing highlighted
        // causes no redraw.
        if (_displayedScreenerDensity == null) return;

        ClearHighlightAndRef();
        plotControl.Refresh();
    }

    public override void OnMouseMove(DpiMousePosition dpiMousePosition, IPlotControl plotControl, MouseEventArgs e)
    {
        ProcessMouseMove(dpiMousePosition, plotControl, (DependencyObject)e.Source);
    }

    public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
    {
        // A press only flags the tracked label; the drag itself starts on the next mouse move, in
        // ProcessSavedHighlight.
        if (_displayedScreenerDensity == null) return;

        _displayedScreenerDensity.IsDragged = true;
    }

    public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e, IPlotControl plotControl)
    {
        if (_displayedScreenerDensity == null) return;

        // Clearing first drops the drag flag, so the following move pass searches again and
        // highlights whatever label is under the released pointer.
        ClearHighlightAndRef();

        ProcessMouseMove(dpiMousePosition, plotControl, (DependencyObject)e.Source);
    }

    private void ClearHighlightAndRef()
    {
        // Both flags are reset before the reference is dropped, so the label is never left drawn
        // as hovered or dragged. The plot is not refreshed here.
        if (_displayedScreenerDensity == null) return;

        _displayedScreenerDensity.IsMouseOver = false;
        _displayedScreenerDensity.IsDragged = false;

        _displayedScreenerDensity = null;
    }

    private void ProcessMouseMove(DpiMousePosition dpiMousePosition, IPlotControl plotControl,
        DependencyObject? dependencyObject)
    {
        if (_displayedScreenerDensity != null)
        {
            ProcessSavedHighlight(dpiMousePosition, plotControl, _displayedScreenerDensity, dependencyObject);
            return;
        }

        SearchDensity(dpiMousePosition, plotControl);
    }

    private void SearchDensity(DpiMousePosition dpiMousePosition, IPlotControl plotControl)
    {
        if (_adapter.HighlightedYCoordinate == null) return;

        var screenerPriceCoordinate = _adapter.HighlightedYCoordinate.Value;

        // Searches the highlighted coordinate and one coordinate on each side (for example 12
        // gives 13, 12 and 11), so labels in neighbouring rows can also be hit.
        var rows = _screenerMapProcessor.GetDisplayedDensitiesOnUi(new[]
        {
            screenerPriceCoordinate + 1,
            screenerPriceCoordinate,
            screenerPriceCoordinate - 1
        });

        if (rows.Count == 0) return;

        var density = GetTargetDensity(dpiMousePosition, plotControl, rows);

        if (density != null)
            ApplyHighlighting(plotControl, density);
    }

    private void ApplyHighlighting(IPlotControl plotControl, DisplayedScreenerDensity? targetDensity)
    {
        // The previous label is cleared first so at most one label is flagged; passing null only
        // clears and refreshes.
        ClearHighlightAndRef();

        if (targetDensity != null)
        {
            targetDensity.IsMouseOver = true;
            _displayedScreenerDensity = targetDensity;
        }

        plotControl.Refresh();
    }

    private void ProcessSavedHighlight(DpiMousePosition dpiMousePosition, IPlotControl plotControl,
        DisplayedScreenerDensity savedDensity, DependencyObject? dependencyObject)
    {
        if (savedDensity.IsDragged)
        {
            // DragDrop.DoDragDrop blocks until the drop completes or is cancelled, so the
            // highlight is cleared only afterwards.
            CurrencyPair currencyPair = savedDensity.ScreenerUpdate.CurrencyPair;
            DragDrop.DoDragDrop(dependencyObject, currencyPair, DragDropEffects.Copy);
            ApplyHighlighting(plotControl, null);
            return;
        }

        // A hovered label stays tracked while the pointer remains inside its bounds; otherwise it
        // is cleared and a fresh search runs.
        if (_displayedScreenerDensity != null)
            if (IsMouseOverDensity(dpiMousePosition, plotControl, _displayedScreenerDensity))
                return;

        ApplyHighlighting(plotControl, null);
        SearchDensity(dpiMousePosition, plotControl);
    }

    private static DisplayedScreenerDensity? GetTargetDensity(
        DpiMousePosition dpiMousePosition,
        IPlotControl plotControl,
        IEnumerable<DisplayedScreenerMapRow> rows)
    {
        // Rows are scanned in the order returned, and within a row the sizes are scanned in
        // reverse declaration order of DensitySizeType. The first label whose bounds contain the
        // pointer wins.
        foreach (DisplayedScreenerMapRow row in rows)
        foreach (var type in Enum.GetValues<DensitySizeType>().AsEnumerable().Reverse())
            if (row.DisplayedColumns.TryGetValue(type, out DisplayedScreenerMapColumn column))
            {
                var density = column.DisplayedScreenerDensity;
                if (IsMouseOverDensity(dpiMousePosition, plotControl, density))
                    return density;
            }

        return null;
    }

    private static bool IsMouseOverDensity(DpiMousePosition dpiMousePosition, IPlotControl plotControl,
        DisplayedScreenerDensity item)
    {
        var width = item.MeasuredWidth ?? 0;
        if (width == 0) return false;

        // The hit box is centred on the label's plot point, whose X comes from its size column,
        // and it scales by ScaleFactor. For example, width 60 at scale 1.5 becomes 90 px, so the
        // pointer must be within 45 px horizontally and within 18 px (24 × 1.5 / 2) vertically.
        width *= (float)plotControl.Plot.ScaleFactor;

        float height = ScreenerUtilities.DensityPixelHeight * (float)plotControl.Plot.ScaleFactor / 2;

        Pixel itemPixel = plotControl.Plot.GetPixel(new Coordinates(
            ScreenerUtilities.GetColumnCoordinate(item.DensitySizeType), item.YCoordinate));

        var mouseDistanceToCenterX = dpiMousePosition.DpiX >= itemPixel.X
            ? dpiMousePosition.DpiX - itemPixel.X
            : itemPixel.X - dpiMousePosition.DpiX;

        var mouseDistanceToCenterY = dpiMousePosition.DpiY >= itemPixel.Y
            ? dpiMousePosition.DpiY - itemPixel.Y
            : itemPixel.Y - dpiMousePosition.DpiY;

        return mouseDistanceToCenterX <= width / 2 && mouseDistanceToCenterY <= height;
    }

    public DisplayedScreenerDensity? GetDraggedDensityOnUi()
    {
        if (_displayedScreenerDensity is
            {
                IsDragged: true
            })
            return _displayedScreenerDensity;

        return null;
    }

    public DisplayedScreenerDensity? GetHighlightedDensityOnUi()
    {
        // Returns the tracked label only while its hover flag is set; after ClearHighlightAndRef,
        // both getters return null.
        if (_displayedScreenerDensity is
            {
                IsMouseOver: true
            })
            return _displayedScreenerDensity;

        return null;
    }

    public override void ClearDisplayedDraggable()
    {
        // Drops the tracked label without a refresh; the refresh service calls UpdateAddedAction
        // right after calling this.
        ClearHighlightAndRef();
    }
}
