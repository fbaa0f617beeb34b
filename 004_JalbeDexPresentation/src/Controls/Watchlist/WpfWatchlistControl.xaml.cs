/*
 * Hosts the watchlist spreadsheet in WPF. The constructor builds the processors manager, renderers
 * manager, refresh service and mode manager around one shared WatchlistAdapter. Initialize wires
 * theme, font, property-change and context-menu events, plus two callbacks on the adapter that
 * decide the cursor and left-click behaviour in the fixed left strip. In that strip, clicking the
 * header cell toggles sort-by-flag, and clicking a row selects it and opens a group picker whose
 * pinned row index stays on the adapter until the menu closes. Dispose undoes each subscription
 * and resets the adapter state that this control sets.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.Presentation.Controls.Spreadsheet;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetManagers;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistBase;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistManagers;
using JalbeDex.Presentation.Controls.Watchlist.WatchlistServices;

namespace JalbeDex.Presentation.Controls.Watchlist;

public sealed partial class WpfWatchlistControl :
        BaseWpfSpreadsheetControl, IWatchlistControl
{
        public override SpreadsheetModeManager ModeManager => _modeManager;

        public override BaseSpreadsheetRefreshService BaseSpreadsheetRefreshService => _refreshService;

        public override System.Windows.Controls.Border DefaultModeContainer { get => _defaultModeContainer; protected set => _defaultModeContainer = value; }
        private System.Windows.Controls.Border _defaultModeContainer;

        public IWatchlistRefreshService RefreshService => _refreshService;

        private readonly SpreadsheetModeManager _modeManager;
        private readonly WatchlistProcessorsManager _watchlistProcessorsManager;
        private readonly WatchlistRenderersManager _watchlistRenderersManager;
        private readonly WatchlistAdapter _watchlistAdapter;
        private readonly WatchlistRefreshService _refreshService;

        public WpfWatchlistControl(WatchlistAdapter watchlistAdapter) : base(watchlistAdapter)
        {
                _watchlistAdapter = watchlistAdapter;

                // InitializeComponent must run first, because setDataMode is a XAML element that
                // exists only after it runs.
                InitializeComponent();

                DefaultModeContainer = setDataMode;

                // Built in dependency order: the renderers manager needs the processors manager,
                // the refresh service needs both, and the mode manager needs the renderers
                // manager.
                _watchlistProcessorsManager = new WatchlistProcessorsManager(watchlistAdapter);
                _watchlistRenderersManager = new WatchlistRenderersManager(watchlistAdapter, _watchlistProcessorsManager);

                _refreshService = new WatchlistRefreshService(this, watchlistAdapter,
                        _watchlistProcessorsManager, _watchlistRenderersManager);

                _modeManager = new SpreadsheetModeManager(this, SpreadsheetAdapter, _watchlistRenderersManager);
        }

        public override void ShowContextMenu()
        {
                var contextMenu = (System.Windows.Controls.ContextMenu)FindResource("WatchlistContextMenu");

                contextMenu.PlacementTarget = this;
                // Opens at the mouse pointer rather than relative to the control's bounds.
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;

                contextMenu.IsOpen = true;
        }

        public void ShowWatchlistGroupPickerMenu()
        {
                var contextMenu = (System.Windows.Controls.ContextMenu)FindResource("WatchlistGroupPickerContextMenu");

                // Removing before adding keeps exactly one Closed subscription, however often the
                // menu is opened.
                contextMenu.Closed -= OnWatchlistGroupPickerContextMenuClosed;
                contextMenu.Closed += OnWatchlistGroupPickerContextMenuClosed;

                contextMenu.PlacementTarget = this;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;

                contextMenu.IsOpen = true;
        }

        private void OnWatchlistGroupPickerContextMenuClosed(object sender, RoutedEventArgs _)
        {
                // Clears the row pinned by TryHandleCustomMouseDown once the picker closes.
                _watchlistAdapter.GroupPickerPinnedRowIndex = null;
        }

        private bool IsAddColumnAction(DpiMousePosition dpiMousePosition)
        {
                var renderer = _watchlistRenderersManager.SpreadsheetRendererPack;

                // The add-column area is the fixed left strip below the header row, edges
                // included. With RowHeightPixel 20, LeftEdgePixel 0 and LeftFixedOffsetPixel 30, a
                // press at (10, 45) qualifies and one at (40, 45) does not.
                if (!renderer.IsValid || dpiMousePosition.RawY <= renderer.RowHeightPixel)
                        return false;

                return dpiMousePosition.RawX >= renderer.LeftEdgePixel &&
                        dpiMousePosition.RawX <= renderer.LeftEdgePixel + renderer.LeftFixedOffsetPixel;
        }

        private bool IsFlagHeaderAction(DpiMousePosition dpiMousePosition)
        {
                var renderer = _watchlistRenderersManager.SpreadsheetRendererPack;

                // Same strip but within the header row, so a point exactly at RowHeightPixel
                // counts as header; with the numbers above, (10, 15) qualifies.
                if (!renderer.IsValid || dpiMousePosition.RawY > renderer.RowHeightPixel)
                        return false;

                return dpiMousePosition.RawX >= renderer.LeftEdgePixel &&
                        dpiMousePosition.RawX <= renderer.LeftEdgePixel + renderer.LeftFixedOffsetPixel;
        }

        private (bool shouldHandle, Cursor cursor) GetWatchlistCursor(DpiMousePosition dpiMousePosition)
        {
                var renderer = _watchlistRenderersManager.SpreadsheetRendererPack;

                // Every other path returns true, with either a hand cursor or null.
                if (!renderer.IsValid)
                        return (false, null);

                var isFlagHeaderHovered = IsFlagHeaderAction(dpiMousePosition);

                // Written on every call with a valid renderer, so the hover flag follows the
                // mouse; the refresh service redraws when the adapter reports this property.
                _watchlistAdapter.IsFlagHeaderHovered = isFlagHeaderHovered;

                if (isFlagHeaderHovered)
                        return (true, Cursors.Hand);

                // The header row outside the flag cell gets a null cursor.
                if (dpiMousePosition.RawY <= renderer.RowHeightPixel)
                        return (true, null);

                return IsAddColumnAction(dpiMousePosition) ? (true, Cursors.Hand) : (true, null);
        }

        private bool TryHandleCustomMouseDown(
                DpiMousePosition dpiMousePosition, MouseButtonEventArgs eventArgs)
        {
                if (eventArgs.ChangedButton != MouseButton.Left)
                        return false;

                if (IsFlagHeaderAction(dpiMousePosition))
                {
                        _watchlistAdapter.ToggleSortByFlag?.Invoke();
                        return true;
                }

                if (!IsAddColumnAction(dpiMousePosition))
                        return false;

                // Uses the adapter's highlighted y if there is one; otherwise uses the plot y
                // under the mouse, rounded to a whole number. Rows are taken to sit at zero or
                // negative y, so y -2.4 rounds to -2 and gives row index 2, while any positive y
                // is rejected.
                double? container = _watchlistAdapter.HighlightedYCoordinate ??
                        System.Math.Round(SpreadsheetWpfPlot.Plot.GetCoordinates(
                                dpiMousePosition.DpiX, dpiMousePosition.DpiY).Y);

                if (container == null || container.Value > 0)
                        return false;

                var rowIndex = System.Math.Abs((int)container.Value);
                var rows = _watchlistProcessorsManager.WatchlistProcessor.GetDisplayedRowsOnUi();

                // An empty row list, or an index past the last displayed row, is rejected.
                if (rows.Length == 0 || rowIndex >= rows.Length)
                        return false;

                // The row is selected and its index pinned on the adapter before the picker opens;
                // the pin stays until the menu's Closed handler clears it.
                _watchlistRenderersManager.BaseSpreadsheetRowSelector.SelectDisplayedRowByIndex(rowIndex);
                _watchlistAdapter.GroupPickerPinnedRowIndex = rowIndex;

                ShowWatchlistGroupPickerMenu();

                return true;
        }

        private void ApplyFontChanges()
        {
                BaseSpreadsheetRefreshService.ApplyFontChanges();
        }

        private void ApplyThemeChanges()
        {
                BaseSpreadsheetRefreshService.ApplyThemeChanges();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
                BaseSpreadsheetRefreshService.ApplyAdapterPropertyChanged(eventArgs);
        }

        public override void Initialize()
        {
                // Repeated calls return here, so each handler is subscribed only once.
                if (IsControlInitialized)
                        return;

                IsControlInitialized = true;

                _watchlistAdapter.ToolsTheme.SpreadsheetThemeChanged += ApplyThemeChanges;

                _watchlistAdapter.GenericConfiguration.FontSizeChanged += ApplyFontChanges;
                _watchlistAdapter.FontFamilyConfiguration.WatchlistFontFamilyChanged += ApplyFontChanges;
                _watchlistAdapter.PropertyChanged += OnPropertyChanged;
                _watchlistAdapter.ShowContextMenu += ShowContextMenu;
                // These two callbacks are how the adapter reaches this control's click and cursor
                // logic; Dispose sets both back to null.
                _watchlistAdapter.CustomMouseDownHandler = TryHandleCustomMouseDown;
                _watchlistAdapter.WatchlistCursorProvider = GetWatchlistCursor;

                // Redraw applies the adapter's current spreadsheet mode and is handed to
                // Executor.UseMainThread rather than run inline.
                Executor.UseMainThread(Redraw);
        }

        public override void Dispose()
        {
                // Removes each handler Initialize added and resets the adapter state this control
                // sets: the pinned row index and the flag-hover flag.
                _watchlistAdapter.ToolsTheme.SpreadsheetThemeChanged -= ApplyThemeChanges;

                _watchlistAdapter.GenericConfiguration.FontSizeChanged -= ApplyFontChanges;
                _watchlistAdapter.FontFamilyConfiguration.WatchlistFontFamilyChanged -= ApplyFontChanges;
                _watchlistAdapter.PropertyChanged -= OnPropertyChanged;
                _watchlistAdapter.ShowContextMenu -= ShowContextMenu;
                _watchlistAdapter.CustomMouseDownHandler = null;
                _watchlistAdapter.WatchlistCursorProvider = null;
                _watchlistAdapter.GroupPickerPinnedRowIndex = null;
                _watchlistAdapter.IsFlagHeaderHovered = false;

                // The picker's Closed handler is attached when the menu is shown, so it is
                // detached here as well.
                if (FindResource("WatchlistGroupPickerContextMenu") is System.Windows.Controls.ContextMenu pickerMenu)
                        pickerMenu.Closed -= OnWatchlistGroupPickerContextMenuClosed;

                base.Dispose();
        }

        private void Redraw()
        {
                ModeManager.ChangeMode(_watchlistAdapter.SpreadsheetMode);
        }
}
