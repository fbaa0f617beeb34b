/*
 * Row selector for the watchlist. It keeps the selected row typed as a watchlist row and turns a
 * left click in the column with Index 0 into a copy-ticker request. MouseDown records the selected
 * row's pair as a candidate, and a left-button MouseUp passes it to the adapter's
 * CopyTickerRequested. Starting a drag drops the candidate, so a drag never copies.
 */
using System.Windows.Input;

using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetPlot;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetServices;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistPlot;

namespace JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;

public class WatchlistRowSelector(WatchlistAdapter adapter,
        WatchlistProcessor watchlistProcessor,
                SpreadsheetRendererPack spreadsheetRendererPack) :
        BaseSpreadsheetRowSelector(adapter, watchlistProcessor, spreadsheetRendererPack)
{
        private readonly WatchlistAdapter _watchlistAdapter = adapter;
        private readonly WatchlistProcessor _watchlistProcessor = watchlistProcessor;
        private DisplayedWatchlistRow _selectedWatchlistRow;

        public DisplayedWatchlistRow GetSelectedWatchlistRow() { return _selectedWatchlistRow; }
        private CurrencyPair _copyTickerCandidate;

        protected override DisplayedSpreadsheetRow TargetRow
        {
                get => _selectedWatchlistRow;
                // Rows that are not watchlist rows are stored as null.
                set => _selectedWatchlistRow = value as DisplayedWatchlistRow;
        }

        public override void MouseDown(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
                // The base handler runs first, so the checks below see the selection as it stands
                // after that handling.
                base.MouseDown(dpiMousePosition, e);

                // Any earlier candidate is dropped on every press, whatever the button.
                _copyTickerCandidate = null;

                if (e.ChangedButton != MouseButton.Left || _selectedWatchlistRow == null)
                        return;

                if (_watchlistAdapter.CopyTickerRequested == null)
                        return;

                // Only the first column with Index 0 is examined, and the loop stops there whether
                // or not the press hit it. Both pixel edges count as inside.
                foreach (var displayedColumn in _watchlistProcessor.GetDisplayedColumnsOnUi())
                {
                        if (displayedColumn.Index != 0)
                                continue;

                        if (dpiMousePosition.RawX >= displayedColumn.XLeftPixel &&
                                dpiMousePosition.RawX <= displayedColumn.XRightPixel)
                        {
                                _copyTickerCandidate = _selectedWatchlistRow.CurrencyPair;
                        }

                        break;
                }
        }

        public override void MouseUp(DpiMousePosition dpiMousePosition, MouseButtonEventArgs e)
        {
                base.MouseUp(dpiMousePosition, e);

                if (e.ChangedButton != MouseButton.Left)
                        return;

                var candidate = _copyTickerCandidate;

                // The candidate is cleared before invoking, so one press fires the request at most
                // once; releasing another button leaves the candidate in place.
                _copyTickerCandidate = null;

                if (candidate == null)
                        return;

                _watchlistAdapter.CopyTickerRequested?.Invoke(candidate);
        }

        public override void OnDragStarted()
        {
                base.OnDragStarted();

                _copyTickerCandidate = null;
        }
}
