/*
 * Turns watchlist requests from outside the control into work queued on the watchlist processor,
 * and pairs each request with a callback that redraws the ScottPlot-based spreadsheet. DPI, theme,
 * font and adapter property changes are applied to the plot directly. The processor comes from
 * WatchlistProcessorsManager. Row selection, the drag handler and renderer invalidation come from
 * WatchlistRenderersManager. Selection queries read the row that the renderers manager's row
 * selector holds, and data-update subscribers are kept in one combined delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Enums.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.Presentation.Controls.Spreadsheet;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistManagers;

using ScottPlot.WPF;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;

public class WatchlistRefreshService(BaseWpfSpreadsheetControl parent,
        SpreadsheetAdapter adapter, WatchlistProcessorsManager watchlistProcessorsManager,
                WatchlistRenderersManager watchlistRenderersManager) :
        BaseSpreadsheetRefreshService(parent, adapter), IWatchlistRefreshService
{
        private readonly WatchlistProcessorsManager _watchlistProcessorsManager = watchlistProcessorsManager;
        private readonly WatchlistRenderersManager _watchlistRenderersManager = watchlistRenderersManager;

        public override void Reset()
        {
                // Resets the adapter first, then the processor's UI-side state.
                Adapter.Reset();

                _watchlistProcessorsManager.WatchlistProcessor.ResetOnUi();
        }

        public void Refresh(IReadOnlyList<CurrencyPair> currencyPairs, CollectionEventType eventType)
        {
                // This method does not touch the plot itself; the callback handed to the processor
                // does. Refresh and RefreshSearchFilter are the only calls whose callbacks apply
                // the boundary before redrawing.
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueUpdate(currencyPairs, eventType,
                        () =>
                        {
                                ParentControl.SpreadsheetWpfPlot.ApplyBoundary();
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                        });
        }

        public void RefreshColumns(IReadOnlyList<WatchlistColumn> watchlistColumns)
        {
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueSetColumns(watchlistColumns,
                        () =>
                        {
                                // The drag handler's displayed columns are updated before the
                                // redraw, so it runs with the new column set.
                                _watchlistRenderersManager.SpreadsheetDraggablePlotHandler.UpdateDisplayedColumns();
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                        });
        }

        public void RefreshSearchFilter(string searchFilter)
        {
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueSetSearchFilter(searchFilter,
                        () =>
                        {
                                ParentControl.SpreadsheetWpfPlot.ApplyBoundary();
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                        });
        }

        public void RefreshFiltered(IReadOnlyList<CurrencyPair> currencyPairs)
        {
                // Redraw only: no boundary or limits are applied, unlike Refresh.
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueUpdateFiltered(currencyPairs,
                        () => ParentControl.SpreadsheetWpfPlot.Refresh());
        }

        public void Sort(Comparison<CurrencyPair> comparison, WatchlistColumn watchlistColumn, SpreadsheetSortMode sortMode)
        {
                // Here the redraw comes first and ApplyLimits second, the reverse of the
                // boundary-then-redraw order in Refresh; SortByFlag uses the same order.
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueSort(comparison, watchlistColumn, sortMode,
                        () =>
                        {
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                                ParentControl.SpreadsheetWpfPlot.ApplyLimits();
                        });
        }

        public void Sort()
        {
                // Queues a sort with no new comparison, column or mode, and only redraws
                // afterwards.
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueSort(
                        () => ParentControl.SpreadsheetWpfPlot.Refresh());
        }

        public void SortByFlag(bool enabled)
        {
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueSortByFlag(enabled,
                        () =>
                        {
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                                ParentControl.SpreadsheetWpfPlot.ApplyLimits();
                        });
        }

        public void ApplyLocalizationChanged()
        {
                // Column renaming after a language change is queued like the other requests and
                // ends in a redraw.
                _watchlistProcessorsManager.WatchlistProcessor.EnqueueRenameColumns(
                        () => ParentControl.SpreadsheetWpfPlot.Refresh());
        }

        public CurrencyPair GetSelectedCurrencyPair()
        {
                // The selector can hold a row that is not selected, so IsSelected is checked as
                // well; a missing row or an unselected one both give null.
                var selectedWatchlistRow = _watchlistRenderersManager.BaseSpreadsheetRowSelector.GetSelectedWatchlistRow();

                return selectedWatchlistRow != null && selectedWatchlistRow.IsSelected ?
                        selectedWatchlistRow.CurrencyPair : null;
        }

        /// <summary>
        /// Keeps the selected row, or selects row 0 when none is, steps the selection to the next
        /// row and returns the pair of the row left selected.
        /// </summary>
        public CurrencyPair ForceSelectedCurrencyPair()
        {
                CurrencyPair currencyPair = null;

                _watchlistRenderersManager.BaseSpreadsheetRowSelector.ForceSelectRow(0);

                ParentControl.SpreadsheetWpfPlot.BaseSpreadsheetInteraction.SelectNextRow();

                var selectedRow = _watchlistRenderersManager.BaseSpreadsheetRowSelector.GetSelectedWatchlistRow();

                // Returns null when, after stepping, no row is held or the held row is not
                // selected.
                if (selectedRow != null && selectedRow.IsSelected)
                        currencyPair = selectedRow.CurrencyPair;

                return currencyPair;
        }

        /// <summary>
        /// Holds the combined delegate of all subscribed handlers. Removing a handler that was
        /// never added leaves it unchanged.
        /// </summary>
        private Func<(WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task>? _dataUpdated;

        public void SubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler)
                => _dataUpdated += handler;

        public void UnsubscribeToDataUpdate(Func<(WatchlistModel WatchlistModel, IReadOnlyList<CurrencyPair> Added, IReadOnlyList<CurrencyPair> Removed), Task> handler)
                => _dataUpdated -= handler;

        public override void ApplyDpiChanged(DpiScale dpiScale)
        {
                // Only the vertical DPI scale is used: at 150% scaling DpiScaleY is 1.5, so the
                // plot's ScaleFactor becomes 1.5, and then the renderers are invalidated.
                var scaleY = dpiScale.DpiScaleY;

                ParentControl.SpreadsheetWpfPlot.Plot.ScaleFactor = scaleY;
                _watchlistRenderersManager.Invalidate();
        }

        public override void ApplyThemeChanges()
        {
                // Theme colors are applied before the redraw so that the redraw uses them.
                ParentControl.SpreadsheetWpfPlot.ApplyThemeColors();
                ParentControl.SpreadsheetWpfPlot.Refresh();
        }

        public override void ApplyFontChanges()
        {
                // Unlike theme changes, font changes end by invalidating the renderers rather than
                // by a direct redraw.
                ParentControl.SpreadsheetWpfPlot.ApplyFontChanges();

                _watchlistRenderersManager.Invalidate();
        }

        public override void ApplyAdapterPropertyChanged(PropertyChangedEventArgs e)
        {
                // Only these four property names trigger a redraw; any other name, including a
                // null one, is ignored.
                switch (e.PropertyName)
                {
                        case "HighlightedYCoordinate":
                        case "HiddenColumns":
                        case "VisibleColumnCount":
                        case "IsFlagHeaderHovered":
                                ParentControl.SpreadsheetWpfPlot.Refresh();
                                break;
                }
        }
}
