/*
 * Connects the WPF chart control to the drawing, level, order-history and indicator services, and
 * runs the chart's drawing and hotkey interaction. SetupChartPlot must come first: it attaches the
 * ChartWpfPlot and sets IsChartInitialized, which most entry points check. Free drawings are built
 * by the mouse handlers and saved per aggregated pair key in DrawnFiguresSingleton, with per-pair
 * undo and redo stacks. Level-type drawings (horizontal lines, rays, signal lines and signal trend
 * lines) are handed to DrawingDataService instead and shown only through RefreshLevels, which maps
 * level models to plottables in a cache. Bulk plot edits run inside DispatcherGuard, which
 * suspends dispatcher processing and merges all refreshes into one when the outermost guard ends.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.TimeZone;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Hotkeys;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Resources.Lang;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Controls.Chart.ChartPlot;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using JalbeDex.Presentation.Extensions;
using ScottPlot;
using SkiaSharp;
using SkiaSharp.Views.Desktop;

namespace JalbeDex.Presentation.Controls.Chart.ChartBase;

/// <summary>
/// Also receives level updates through RefreshLevels and paywall changes through SetAccessAsync,
/// and it owns the event subscriptions that Dispose removes.
/// </summary>
public sealed class ChartAdapter : NotifyPropertyChangedBase, IDisposable, ILevelsSubscriber, IPaywallAware {
	private const double OaDateThresholdLow = -657_435d;
	private const double OaDateThresholdHigh = 2.95846599999999e+06;
	/// <summary>
	/// Cap on each pair's undo stack and redo stack; RecordAction and RecordUnappliedAction drop
	/// the oldest entry once a stack holds this many.
	/// </summary>
	private const int MaxStackSize = 100;

	private readonly ILogger<ChartAdapter> _logger;
	private readonly DrawnFiguresSingleton _drawnFigures;
	private readonly PaywallAccessCoordinator _paywallAccess;
	private readonly IFundingService _fundingService;
	/// <summary>
	/// Identifies this chart instance: it selects the indicator list from DrawnFiguresSingleton and
	/// prefixes ChartViewStateKey.
	/// </summary>
	private readonly Guid _guid;

	/// <summary>
	/// Assigned only by SetupChartPlot; members that use it without an IsChartInitialized check
	/// must not run before that call.
	/// </summary>
	public ChartWpfPlot _chartWpfPlot = null!;
	/// <summary>
	/// The figure being drawn, or the ruler while ruler mode is on; both share this slot, so
	/// StartDraw ends ruler mode first and ActivateRulerMode cancels any drawing first.
	/// </summary>
	private IDrawingPlottable? _drawingPlottable;
	/// <summary>
	/// Null means the next left click starts a new figure; non-null means later clicks add points
	/// to _drawingPlottable.
	/// </summary>
	private Coordinates? _startCoordinate;
	/// <summary>
	/// True while saving or loading; reported through IsSelfSavingPlottables and checked by
	/// LoadSavedPlottables to refuse reentry.
	/// </summary>
	private bool _isApplyingPlottables;
	/// <summary>
	/// While true, AddPlottableToPlPlot records no undo entries and SavePlottables returns at once,
	/// so rebuilding saved figures neither creates history nor writes back what was just read.
	/// </summary>
	private bool _isLoadingPlottables;
	private readonly DrawingDataService _drawingDataService;
	private readonly TradeService _tradeService;
	/// <summary>
	/// Set to true only in SetupChartPlot; guards level refreshes, figure recreation, saving and
	/// the hotkey entry points.
	/// </summary>
	private bool IsChartInitialized { get; set; }
	private Interval _interval = null!;
	/// <summary>
	/// Set by the draw hotkeys before StartDraw so repeated presses are ignored; cleared by
	/// FinishDrawing and CancelDrawing.
	/// </summary>
	public bool IsDrawing;
	private readonly ChartGenericConfiguration _chartGenericConfiguration;
	private readonly FontFamilyConfiguration _fontFamilyConfiguration;
	private readonly TimeConfiguration _timeConfiguration;
	private readonly HotkeysGroup _chartHotkeysGroup;
	private readonly HotkeysGroup _commonChartHotkeysGroup;
	public readonly ChartPalette ChartPalette;
	public OrderHistoryService OrderHistoryService;
	public PositionHistoryService PositionHistoryService;
	private readonly ICursorNotificationManager _cursorNotificationManager;
	/// <summary>
	/// True from StartDraw until the figure is finished or cancelled; a second StartDraw uses it to
	/// unhook the previous handlers first.
	/// </summary>
	public bool IsDrawingStarted;
	/// <summary>
	/// Raised only for the length of ClearPlottableList.
	/// </summary>
	public bool IsCleaning;
	private bool _isRulerMode;
	/// <summary>
	/// Held true during undo; while it is set, AddPlottableToPlPlot and
	/// RemoveDrawingPlottableFromPlPlot record no undo entries and leave the redo stack alone.
	/// </summary>
	private bool _levelsApplyInProgress;
	private bool _isUndoRedoActionPending;
	private bool _isSavingPlottables;

	/// <summary>
	/// Screenshots go to a subfolder of the user's Pictures folder; SaveChartPicture creates it
	/// when it is missing.
	/// </summary>
	private readonly string _siteScreenshotsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), ChartDefaults.SaveScreenShotFolderName);

	private bool _isIndicatorsSubscribed;
	private bool _isContextMenuVisible = true;
	private int _startedActionsSeriesCount = -1;
	private bool _isTopPanelVisible = true;
	public bool IsIndicatorsVisibleLocally = true;
	public bool IsVolumesVisibleLocally = true;
	private readonly List<AbstractIndicator> _indicators = new();
	private CurrencyPair _currentCurrencyPair = CurrencyPairDefaults.Instance;
	/// <summary>
	/// Keeps each AutoLevels indicator together with the exact delegate attached to it, because
	/// removing a lambda needs the same delegate instance, both in the handler itself and in
	/// Dispose.
	/// </summary>
	private readonly List<(AutoLevels Indicator, Action Handler)> _autoLevelSubscriptions = new();
	/// <summary>
	/// Undo history per aggregated pair key: each entry is an add or remove already applied to the
	/// plot; switching pairs switches stacks.
	/// </summary>
	private readonly Dictionary<AggregatedCurrencyPairKey, Stack<ActionEntryChart>> _appliedActions = new();
	/// <summary>
	/// Redo history per pair key; a new user add or remove clears the current pair's stack.
	/// </summary>
	private readonly Dictionary<AggregatedCurrencyPairKey, Stack<ActionEntryChart>> _unappliedActions = new();
	/// <summary>
	/// Maps each level model to the plottable drawn for it; written only inside RefreshLevels or
	/// through Executor.UseMainThread, and lookups rely on GenericLevel's own equality.
	/// </summary>
	private readonly ConcurrentDictionary<GenericLevel, IDrawingLevelPlottable> _levelPlottableCache = new();
	private ScreenerLevelsPlottable? _screenerLevelsPlottable;

	/// <summary>
	/// Order-history and position-history events are subscribed here and removed in Dispose. Paid
	/// indicators are deselected at once when the paywall coordinator reports no access.
	/// </summary>
	public ChartAdapter(ILogger<ChartAdapter> logger, AppConfiguration appConfiguration, DrawnFiguresSingleton drawnFigures, ChartPalette chartPalette, DrawingDataService drawingDataService, OrderHistoryService orderHistoryService, PositionHistoryService positionHistoryService, IHandlingNotificationManager notificationManager, TradeService tradeService, Guid guid, ICursorNotificationManager cursorNotificationManager, CreatePaywallAccessCoordinator createPaywallAccessCoordinator, IFundingService fundingService) {
		_logger = logger;
		_fundingService = fundingService;
		_chartGenericConfiguration = appConfiguration.ChartGenericConfiguration;
		_fontFamilyConfiguration = appConfiguration.FontFamilyConfiguration;
		_timeConfiguration = appConfiguration.TimeConfiguration;
		_chartHotkeysGroup = appConfiguration.HotKeysConfiguration.ChartHotkeysGroup;
		_commonChartHotkeysGroup = appConfiguration.HotKeysConfiguration.CommonChartHotkeysGroup;
		_drawnFigures = drawnFigures;
		NotificationManager = notificationManager;
		_tradeService = tradeService;
		_guid = guid;
		_cursorNotificationManager = cursorNotificationManager;
		ChartPalette = chartPalette;
		OrderHistoryService = orderHistoryService;
		PositionHistoryService = positionHistoryService;
		_drawingDataService = drawingDataService;
		Interval = Interval.Default;
		// Replaces the empty list from the field initializer with the list kept for this chart's
		// guid.
		_indicators = _drawnFigures.GetIndicators(_guid.ToString());
		_logger.LogInformation("Chart adapter was created.");
		OrderHistoryService.ExecutedOrderAdded += onExecutedOrderAdded;
		PositionHistoryService.ClosedPositionAdded += onClosedPositionAdded;
		PositionHistoryService.PositionsCleared += onPositionsCleared;
		_paywallAccess = createPaywallAccessCoordinator(this, null);
		// SyncIndicators has not run yet, so this only clears IsSelected flags; SyncIndicators
		// later takes those indicators off the candlestick plot.
		disablePaidIndicators(_paywallAccess.HasAccess);
	}

	public ChartGenericConfiguration ChartGenericConfiguration => _chartGenericConfiguration;

	public FontFamilyConfiguration FontFamilyConfiguration => _fontFamilyConfiguration;

	public TimeConfiguration TimeConfiguration => _timeConfiguration;

	public HotkeysGroup ChartHotkeysGroup => _chartHotkeysGroup;

	public HotkeysGroup CommonChartHotkeysGroup => _commonChartHotkeysGroup;

	public List<AbstractIndicator> Indicators => _indicators;

	public IHandlingNotificationManager NotificationManager { get; init; }

	public ICursorNotificationManager CursorNotificationManager => _cursorNotificationManager;

	public bool IsTopPanelVisible {
		get => _isTopPanelVisible;
		set => SetProperty(ref _isTopPanelVisible, value);
	}

	public bool IsContextMenuVisible {
		get => _isContextMenuVisible;
		set => SetProperty(ref _isContextMenuVisible, value);
	}

	/// <summary>
	/// Decimal places follow the current pair's tick size; every new drawing and level plottable
	/// receives this value.
	/// </summary>
	private int GetPriceDecimalPlaces() => TradeUtilities.GetEffectiveDecimalPlaces(_currentCurrencyPair.TickSize);

	/// <summary>
	/// Moves the funding subscription from the old pair to the new one. The shared default
	/// instance, CurrencyPairDefaults.Instance, is never subscribed or unsubscribed. Drawings,
	/// levels and undo stacks are not reloaded here: they are looked up by the new pair's key when
	/// next used, for example by LoadSavedPlottables.
	/// </summary>
	public CurrencyPair CurrentCurrencyPair {
		get => _currentCurrencyPair;
		set {
			if (_currentCurrencyPair == value) {
				return;
			}

			var previousPair = _currentCurrencyPair;
			_currentCurrencyPair = value;
			if (!ReferenceEquals(previousPair, CurrencyPairDefaults.Instance)) {
				_fundingService.Unsubscribe(previousPair);
			}

			if (!ReferenceEquals(value, CurrencyPairDefaults.Instance)) {
				_fundingService.Subscribe(value);
			}
		}
	}

	public Interval Interval {
		get => _interval;
		set {
			// Compares by reference, so an equal but separate Interval instance still replaces the
			// field.
			if (ReferenceEquals(_interval, value)) {
				return;
			}

			_interval = value;
		}
	}

	/// <summary>
	/// Combines the chart guid with the interval value, so each chart keeps a separate view state
	/// for each timeframe.
	/// </summary>
	public string ChartViewStateKey => $"{_guid}_{_interval.Value}";

	public ICommand? ToggleFullScreenModeCommand { get; set; }

	public ICommand? ToggleSymbolSearchCommand { get; set; }

	public ICommand? ToggleTopPanelVisibilityCommand { get; set; }

	public ICommand? ChangeIntervalCommand { get; set; }

	public ICommand? ChangeScreenerVisibilityCommand { get; set; }

	public ICommand? TriggerAutoLinkCommand { get; set; }

	public ICommand? SetOfAggregatedExchangesCommand { get; set; }

	public event Action? MagnetEnabled;

	public bool IsDrawingRuler => _isRulerMode;

	/// <summary>
	/// True while SavePlottables or LoadSavedPlottables is writing to or reading from the figure
	/// store.
	/// </summary>
	public bool IsSelfSavingPlottables => _isSavingPlottables || _isApplyingPlottables;

	/// <summary>
	/// Linear scan of the plot list; level plottables match too if they derive from
	/// AbstractDrawingPlottable. Returns null when no Id matches.
	/// </summary>
	public AbstractDrawingPlottable? FindDrawingPlottableById(Guid id) {
		foreach (var plottable in _chartWpfPlot.Plot.PlottableList) {
			if (plottable is AbstractDrawingPlottable drawingPlottable && drawingPlottable.Id == id) {
				return drawingPlottable;
			}
		}

		return null;
	}

	/// <summary>
	/// Only level plottables that carry a Level model are written, and only their drag flag, stroke
	/// colour and stroke width are sent to DrawingDataService; any other plottable is ignored.
	/// </summary>
	public void PersistLevelPlottableModelIfApplicable(AbstractDrawingPlottable? plottable) {
		if (plottable is null || _currentCurrencyPair is null) {
			return;
		}

		if (plottable is not IDrawingLevelPlottable {
			    Level: { } updatedLevel
		    }) {
			return;
		}

		_drawingDataService.UpdateLevelFigureStyle(_currentCurrencyPair, updatedLevel, plottable.CanDrag, plottable.CustomStrokeColorHex, plottable.CustomStrokeWidth);
		RefreshPlot();
	}

	/// <summary>
	/// Rebuilds the plot's drawings for the current pair from stored data. Every drawing and level
	/// plottable is first removed. Stored free figures are then recreated with their saved Ids:
	/// entries with no points are skipped, and one-point and two-point figures take different
	/// overloads. Levels are reloaded last from DrawingDataService. While both flags are set,
	/// reentry returns at once, and the AddPlottableToPlPlot calls below record no undo entries and
	/// trigger no save.
	/// </summary>
	public void LoadSavedPlottables() {
		if (_isLoadingPlottables || _isApplyingPlottables) {
			return;
		}

		_isLoadingPlottables = true;
		_isApplyingPlottables = true;
		using (DispatcherGuard()) {
			_logger.LogInformation("Plot was cleared for loading saved plottables.");
			_chartWpfPlot.Plot.PlottableList.RemoveAll(p => p is AbstractDrawingPlottable or IDrawingLevelPlottable);
			if (_drawnFigures.TryGetSavedPlottables(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, out var saved)) {
				_logger.LogInformation("Loading {Count} saved plottables.", saved.Count);
				foreach (var plottable in saved) {
					if (plottable.Points.Count == 0) {
						continue;
					}

					// Signal trend lines belong to DrawingDataService; a copy found in the
					// free-figure store is deleted rather than drawn, so it cannot appear twice.
					if (plottable.DrawingElementType == DrawElementType.SignalTrendLine) {
						_drawnFigures.RemoveDrawnPlottable(_currentCurrencyPair.ToAggregatedCurrencyPairKey, plottable.Id);
					} else if (plottable.Points.Count == 1) {
						CreateDrawingPlottable(plottable.DrawingElementType, plottable.Points[0].Coordinates, plottable);
					} else {
						CreateDrawingPlottable(plottable.DrawingElementType, plottable.Points[0].Coordinates, plottable.Points[1].Coordinates, plottable);
					}
				}
			}

			// The level plottables were just removed from the plot, so the cache is emptied to
			// keep stale entries out of the rebuild below.
			Executor.UseMainThread(_levelPlottableCache.Clear);
			var levels = _drawingDataService.GetLevels(_currentCurrencyPair);
			// Passing the full list as both the current and the new levels makes RefreshLevels
			// create a fresh plottable for every stored level. If the list is empty, RefreshLevels
			// only clears level plottables.
			RefreshLevels(levels, levels, null, null);
			RefreshPlot();
		}

		_isLoadingPlottables = false;
		_isApplyingPlottables = false;
	}

	/// <summary>
	/// Copies the three user-editable style values, so a recreated figure looks and drags like the
	/// one it copies.
	/// </summary>
	private static void CopyDrawingStyle(AbstractDrawingPlottable target, AbstractDrawingPlottable source) {
		target.CustomStrokeWidth = source.CustomStrokeWidth;
		target.CustomStrokeColorHex = source.CustomStrokeColorHex;
		target.CanDrag = source.CanDrag;
	}

	/// <summary>
	/// Same three values taken from a level model; RefreshLevels calls it for new levels and again
	/// for every listed level.
	/// </summary>
	private static void CopyDrawingStyle(AbstractDrawingPlottable target, GenericLevel level) {
		target.CustomStrokeWidth = level.CustomStrokeWidth;
		target.CustomStrokeColorHex = level.CustomStrokeColorHex;
		target.CanDrag = level.CanDrag;
	}

	/// <summary>
	/// Recreates a finished two-point figure under the source's Id, so the saved entry and the
	/// plotted figure keep matching. The end point is set only if the factory built more than one
	/// point. The figure is marked DrawingEnded so the drawing handlers never treat it as in
	/// progress.
	/// </summary>
	private void CreateDrawingPlottable(DrawElementType drawElementType, Coordinates start, Coordinates end, AbstractDrawingPlottable plottableToCopyProperties) {
		if (!IsChartInitialized) {
			return;
		}

		using var d = DispatcherGuard();

		var plottable = _chartWpfPlot.Plot.Add.DrawingPlottable(drawElementType, start, ChartPalette, ChartGenericConfiguration, GetPriceDecimalPlaces(), false, plottableToCopyProperties.Id);
		if (plottable.Points.Count > 1) {
			plottable.Points[1].Coordinates = end;
		}

		CopyDrawingStyle((AbstractDrawingPlottable)plottable, plottableToCopyProperties);
		((AbstractDrawingPlottable)plottable).DrawingState = DrawingState.DrawingEnded;
		AssignAxes(plottable);
		AddPlottableToPlPlot((AbstractDrawingPlottable)plottable);
		RefreshPlot();
	}

	/// <summary>
	/// One-point variant of the recreation above; the factory sets the only coordinate.
	/// </summary>
	private void CreateDrawingPlottable(DrawElementType drawElementType, Coordinates start, AbstractDrawingPlottable plottableToCopyProperties) {
		if (!IsChartInitialized) {
			return;
		}

		using var d = DispatcherGuard();

		var plottable = _chartWpfPlot.Plot.Add.DrawingPlottable(drawElementType, start, ChartPalette, ChartGenericConfiguration, GetPriceDecimalPlaces(), false, plottableToCopyProperties.Id);
		CopyDrawingStyle((AbstractDrawingPlottable)plottable, plottableToCopyProperties);
		((AbstractDrawingPlottable)plottable).DrawingState = DrawingState.DrawingEnded;
		AssignAxes(plottable);
		AddPlottableToPlPlot((AbstractDrawingPlottable)plottable);
		RefreshPlot();
	}

	/// <summary>
	/// All drawings and levels share the bottom time axis and the right price axis, so their
	/// coordinates match the candles.
	/// </summary>
	private void AssignAxes(IDrawingPlottable plottable) {
		plottable.Axes = new Axes {
			XAxis = _chartWpfPlot.Plot.Axes.Bottom,
			YAxis = _chartWpfPlot.Plot.Axes.Right,
		};
	}

	/// <summary>
	/// Adds the figure once, even if it is already listed. Outside loading and undo, the add
	/// becomes an undo entry and empties the current pair's redo stack, since redoing older actions
	/// after a new edit would no longer match the plot. Then saves and refreshes.
	/// </summary>
	private void AddPlottableToPlPlot(AbstractDrawingPlottable plottable) {
		using var _ = DispatcherGuard();
		if (!_chartWpfPlot.Plot.PlottableList.Contains(plottable)) {
			_chartWpfPlot.Plot.PlottableList.Add(plottable);
		}

		if (!_isLoadingPlottables && !_levelsApplyInProgress) {
			RecordAction(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, new(ChartActionType.Add, plottable));
			if (_unappliedActions.ContainsKey(_currentCurrencyPair!.ToAggregatedCurrencyPairKey)) {
				_unappliedActions[_currentCurrencyPair!.ToAggregatedCurrencyPairKey].Clear();
				OnPropertyChanged(nameof(CanRedo));
			}
		}

		SavePlottables();
		RefreshPlot();
	}

	/// <summary>
	/// SavePlottables only adds or updates stored figures and never deletes them, so removal must
	/// also delete the figure from DrawnFiguresSingleton directly. Outside loading and undo, the
	/// removal is recorded and redo is cleared.
	/// </summary>
	private void RemoveDrawingPlottableFromPlPlot(AbstractDrawingPlottable drawingPlottable) {
		using var _ = DispatcherGuard();

		_chartWpfPlot.Plot.PlottableList.Remove(drawingPlottable);
		if (!_isLoadingPlottables && !_levelsApplyInProgress) {
			RecordAction(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, new(ChartActionType.Remove, drawingPlottable));
			if (_unappliedActions.ContainsKey(_currentCurrencyPair!.ToAggregatedCurrencyPairKey)) {
				_unappliedActions[_currentCurrencyPair!.ToAggregatedCurrencyPairKey].Clear();
				OnPropertyChanged(nameof(CanRedo));
			}
		}

		_drawnFigures.RemoveDrawnPlottable(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, drawingPlottable.Id);

		SavePlottables();
		RefreshPlot();
	}

	/// <summary>
	/// Reads only the current pair's stack; a missing key counts as nothing to undo.
	/// </summary>
	public bool CanUndo => _appliedActions.ContainsKey(_currentCurrencyPair!.ToAggregatedCurrencyPairKey) && _appliedActions[_currentCurrencyPair!.ToAggregatedCurrencyPairKey].Count > 0;

	public bool CanRedo => _unappliedActions.ContainsKey(_currentCurrencyPair!.ToAggregatedCurrencyPairKey) && _unappliedActions[_currentCurrencyPair!.ToAggregatedCurrencyPairKey].Count > 0;

	/// <summary>
	/// Reverses the newest action of the current pair. An Add is reversed by removing the figure
	/// from the plot and the store; a Remove is reversed by putting it back. The entry keeps its
	/// original type on the redo stack. Example: drawing line L gives undo [Add L]; undo removes L
	/// and leaves redo [Add L]; redo re-adds L and leaves undo [Add L]. An empty stack only shows a
	/// notification.
	/// </summary>
	private void unapplyAction() {
		var pair = _currentCurrencyPair!.ToAggregatedCurrencyPairKey;
		if (_appliedActions.TryGetValue(pair, out var actions) && actions.Count > 0) {
			using var _ = DispatcherGuard();

			_isUndoRedoActionPending = true;
			var lastAction = actions.Pop();
			_levelsApplyInProgress = true;
			switch (lastAction.Type) {
				case ChartActionType.Add:
					_chartWpfPlot.Plot.PlottableList.Remove(lastAction.Plottable);
					RecordUnappliedAction(pair, new(ChartActionType.Add, lastAction.Plottable));
					_drawnFigures.RemoveDrawnPlottable(pair, lastAction.Plottable.Id);
					break;
				case ChartActionType.Remove:
					_chartWpfPlot.Plot.PlottableList.Add(lastAction.Plottable);
					RecordUnappliedAction(pair, new(ChartActionType.Remove, lastAction.Plottable));
					_drawnFigures.UpdateOrAddSinglePlottable(pair, lastAction.Plottable);
					break;
			}

			_levelsApplyInProgress = false;
			SavePlottables();
			OnPropertyChanged(nameof(CanUndo));
			OnPropertyChanged(nameof(CanRedo));
			RefreshPlot();

			_isUndoRedoActionPending = false;
		} else {
			NotificationManager.ShowNotification(NotificationsResources.Information, NotificationsResources.ActionCannotBeUndone, NotificationType.Information);
		}
	}

	/// <summary>
	/// Replays the newest undone action with its original meaning. RecordAction is used here rather
	/// than AddPlottableToPlPlot, so the redo entries still waiting are kept.
	/// </summary>
	private void applyUnappliedAction() {
		var pair = _currentCurrencyPair!.ToAggregatedCurrencyPairKey;
		if (_unappliedActions.TryGetValue(pair, out var actions) && actions.Count > 0) {
			using var _ = DispatcherGuard();

			var lastUnappliedAction = actions.Pop();
			_isUndoRedoActionPending = true;
			switch (lastUnappliedAction.Type) {
				case ChartActionType.Add:
					_chartWpfPlot.Plot.PlottableList.Add(lastUnappliedAction.Plottable);
					RecordAction(pair, new(ChartActionType.Add, lastUnappliedAction.Plottable));
					_drawnFigures.UpdateOrAddSinglePlottable(pair, lastUnappliedAction.Plottable);
					break;
				case ChartActionType.Remove:
					_chartWpfPlot.Plot.PlottableList.Remove(lastUnappliedAction.Plottable);
					RecordAction(pair, new(ChartActionType.Remove, lastUnappliedAction.Plottable));
					_drawnFigures.RemoveDrawnPlottable(pair, lastUnappliedAction.Plottable.Id);
					break;
			}

			_isUndoRedoActionPending = false;
			SavePlottables();
			OnPropertyChanged(nameof(CanUndo));
			OnPropertyChanged(nameof(CanRedo));
			RefreshPlot();
		} else {
			NotificationManager.ShowNotification(NotificationsResources.Results, NotificationsResources.ActionCannotBeApplied, NotificationType.Information);
		}
	}

	/// <summary>
	/// Pushes onto the pair's undo stack, first dropping the oldest entry when the cap is reached.
	/// new Stack(stack) enumerates from the top down and pushes in that order, so the copy has the
	/// oldest entry on top. Example with 100 entries e1 (oldest) to e100: the copy's Pop removes
	/// e1, and pushing the copy's remaining order e2…e100 back restores the original order with 99
	/// entries before the new push.
	/// </summary>
	private void RecordAction(AggregatedCurrencyPairKey aggregatedPairKey, ActionEntryChart entry) {
		if (!_appliedActions.ContainsKey(aggregatedPairKey)) {
			_appliedActions[aggregatedPairKey] = new Stack<ActionEntryChart>();
		}

		var stack = _appliedActions[aggregatedPairKey];

		if (stack.Count >= MaxStackSize) {
			var tempStack = new Stack<ActionEntryChart>(stack);
			tempStack.Pop();
			stack.Clear();
			foreach (var e in tempStack) {
				stack.Push(e);
			}
		}

		stack.Push(entry);
		OnPropertyChanged(nameof(CanUndo));
	}

	/// <summary>
	/// Same trimming as RecordAction, applied to the redo stack; it raises CanRedo instead of
	/// CanUndo.
	/// </summary>
	private void RecordUnappliedAction(AggregatedCurrencyPairKey aggregatedPairKey, ActionEntryChart entry) {
		if (!_unappliedActions.ContainsKey(aggregatedPairKey)) {
			_unappliedActions[aggregatedPairKey] = new Stack<ActionEntryChart>();
		}

		var stack = _unappliedActions[aggregatedPairKey];

		if (stack.Count >= MaxStackSize) {
			var tempStack = new Stack<ActionEntryChart>(stack);
			tempStack.Pop();
			stack.Clear();
			foreach (var e in tempStack) {
				stack.Push(e);
			}
		}

		stack.Push(entry);
		OnPropertyChanged(nameof(CanRedo));
	}

	/// <summary>
	/// Raised by both FinishDrawing and CancelDrawing, so listeners learn that a drawing ended
	/// whether or not a figure was kept.
	/// </summary>
	public event Action? OnDrawingEnded;
	private DrawElementType _currentDrawElement = DrawElementType.None;

	public DrawElementType CurrentDrawElement {
		get => _currentDrawElement;
		private set => _currentDrawElement = value;
	}

	/// <summary>
	/// Arms drawing without a start point: the first left click creates the figure. Any drawing
	/// already armed is unhooked and forgotten first, so handlers are never attached twice.
	/// </summary>
	public void StartDraw(DrawElementType type) {
		if (_isRulerMode) {
			DeactivateRulerMode(updateChart: false);
		}

		if (IsDrawingStarted) {
			_chartWpfPlot.MouseMove -= handleMouseMove;
			_chartWpfPlot.MouseLeftButtonDown -= handleLeftMouseClick;
			CurrentDrawElement = DrawElementType.None;
			_startCoordinate = null;
			_drawingPlottable = null;
		}

		IsContextMenuVisible = false;
		IsDrawingStarted = true;
		CurrentDrawElement = type;
		_chartWpfPlot.MouseLeftButtonDown += handleLeftMouseClick;
	}

	/// <summary>
	/// StartDraw with a start point attaches no click handler, so it is added here when the figure
	/// is still open; later clicks then add points.
	/// </summary>
	public void StartContiniousDraw(DrawElementType type, Coordinates startCoordinate) {
		StartDraw(type, startCoordinate);

		if (IsDrawingStarted) {
			_chartWpfPlot.MouseLeftButtonDown += handleLeftMouseClick;
		}
	}

	/// <summary>
	/// Creates the figure at once from a given start point, snapped to an extremum when the magnet
	/// is on, with a new Guid. Figures that the factory returns already ended are finished
	/// immediately. Otherwise the state becomes Drawing and mouse moves follow the cursor. A null
	/// from the factory cancels the drawing.
	/// </summary>
	public void StartDraw(DrawElementType type, Coordinates startCoordinate) {
		if (_isRulerMode) {
			DeactivateRulerMode(updateChart: false);
		}

		if (IsDrawingStarted) {
			_chartWpfPlot.MouseMove -= handleMouseMove;
			_chartWpfPlot.MouseLeftButtonDown -= handleLeftMouseClick;
			CurrentDrawElement = DrawElementType.None;
			_startCoordinate = null;
			_drawingPlottable = null;
		}

		IsContextMenuVisible = false;
		IsDrawingStarted = true;
		CurrentDrawElement = type;

		if (_chartWpfPlot.SnapDrawingsToExtremums) {
			_chartWpfPlot.SnapToExtremum(ref startCoordinate);
		}

		_startCoordinate = startCoordinate;
		_drawingPlottable = _chartWpfPlot.Plot.Add.DrawingPlottable(type, _startCoordinate.Value, ChartPalette, ChartGenericConfiguration, GetPriceDecimalPlaces(), false, Guid.NewGuid());
		if (_drawingPlottable is null) {
			CancelDrawing();
			return;
		}

		_drawingPlottable.Axes = _chartWpfPlot.CandlestickPlot.Axes;
		_drawingPlottable.Axes.YAxis = _chartWpfPlot.Plot.Axes.Right;
		_drawingPlottable.Axes.XAxis = _chartWpfPlot.Plot.Axes.Bottom;

		if (_drawingPlottable.DrawingState == DrawingState.DrawingEnded) {
			FinishDrawing();
			IsDrawingStarted = false;
			IsContextMenuVisible = true;
		} else {
			_drawingPlottable.DrawingState = DrawingState.Drawing;
			_chartWpfPlot.MouseMove += handleMouseMove;
		}
	}

	/// <summary>
	/// Moves the live point of the figure or ruler to the cursor; this calls Refresh directly, so
	/// it is not deferred by DispatcherGuard.
	/// </summary>
	private void handleMouseMove(object sender, MouseEventArgs args) {
		_drawingPlottable?.ChangeCurrentCoordinate(_chartWpfPlot.GetMouseCoordinates(args));
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// One-shot price picker: the handler removes itself on the first click and rounds the clicked
	/// price to the nearest tick. Math.Round on decimals rounds half to even. Example: tick 0.5,
	/// raw 101.3 gives 101.3/0.5 = 202.6, rounded to 203, so the price is 101.5. With no tick size,
	/// the price is rounded to 8 decimals. A result of zero or below calls onCancel instead.
	/// </summary>
	public void StartPickingPrice(Action<decimal> onPicked, Action? onCancel = null) {
		if (_chartWpfPlot is null) {
			return;
		}

		void Handler(object _, MouseButtonEventArgs args) {
			_chartWpfPlot.MouseLeftButtonDown -= Handler;

			var coords = _chartWpfPlot.GetMouseCoordinates(args);
			var raw = (decimal)coords.Y;
			var tick = _currentCurrencyPair?.TickSize ?? 0m;
			var price = tick > 0m
				? Math.Round(raw / tick) * tick
				: Math.Round(raw, 8);

			if (price > 0m) {
				onPicked(price);
			}
			else {
				onCancel?.Invoke();
			}

			// Marks the click handled so routed handlers later in the route that ignore handled
			// events do not also process it.
			args.Handled = true;
		}

		_chartWpfPlot.MouseLeftButtonDown += Handler;
	}

	/// <summary>
	/// First click: snap, create the figure and start following the mouse, or finish at once for
	/// figures that end on creation. Later clicks pass the point to AddCoordinate, and the drawing
	/// finishes when that returns DrawingEnded or the figure already reports it. With no figure,
	/// both tests fail and only a refresh happens.
	/// </summary>
	private void handleLeftMouseClick(object sender, MouseButtonEventArgs args) {
		var coordinate = _chartWpfPlot.GetMouseCoordinates(args);
		if (_startCoordinate is null) {
			if (_chartWpfPlot.SnapDrawingsToExtremums) {
				_chartWpfPlot.SnapToExtremum(ref coordinate);
			}

			_startCoordinate = coordinate;
			_drawingPlottable = _chartWpfPlot.Plot.Add.DrawingPlottable(CurrentDrawElement, _startCoordinate.Value, ChartPalette, ChartGenericConfiguration, GetPriceDecimalPlaces(), false, Guid.NewGuid());
			if (_drawingPlottable is null) {
				CancelDrawing();
				return;
			}

			_drawingPlottable.Axes = _chartWpfPlot.CandlestickPlot.Axes;
			_drawingPlottable.Axes.YAxis = _chartWpfPlot.Plot.Axes.Right;
			_drawingPlottable.Axes.XAxis = _chartWpfPlot.Plot.Axes.Bottom;
			if (_drawingPlottable.DrawingState == DrawingState.DrawingEnded) {
				FinishDrawing();
				IsDrawingStarted = false;
				IsContextMenuVisible = true;
				return;
			}

			_drawingPlottable.DrawingState = DrawingState.Drawing;
			_chartWpfPlot.MouseMove += handleMouseMove;
		} else if (_drawingPlottable?.AddCoordinate(coordinate) is DrawingState.DrawingEnded || _drawingPlottable?.DrawingState == DrawingState.DrawingEnded) {
			FinishDrawing();
			IsDrawingStarted = false;
			IsContextMenuVisible = true;
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Discards the unfinished figure straight from the plot list, with no undo entry and no save,
	/// then resets every drawing flag and handler.
	/// </summary>
	public void CancelDrawing() {
		_logger.LogInformation("Canceling drawing.");
		_chartWpfPlot.MouseMove -= handleMouseMove;
		_chartWpfPlot.MouseLeftButtonDown -= handleLeftMouseClick;
		if (_drawingPlottable is not null) {
			_chartWpfPlot.Plot.PlottableList.Remove(_drawingPlottable);
			_drawingPlottable = null;
			_chartWpfPlot.Refresh();
		}

		_startCoordinate = null;
		CurrentDrawElement = DrawElementType.None;
		IsDrawing = false;
		IsDrawingStarted = false;
		IsContextMenuVisible = true;
		OnDrawingEnded?.Invoke();
	}

	/// <summary>
	/// Ends interactive drawing. Level-type figures are turned into DrawingDataService levels and
	/// their temporary plottable is removed, since level plottables are created only in
	/// RefreshLevels. Any other figure is added through AddPlottableToPlPlot, which records undo
	/// and saves. When _drawingPlottable is null, the type test fails and the else branch only
	/// saves, syncs indicators and refreshes.
	/// </summary>
	public void FinishDrawing() {
		_logger.LogInformation("Finishing drawing.");
		_chartWpfPlot.MouseMove -= handleMouseMove;
		_chartWpfPlot.MouseLeftButtonDown -= handleLeftMouseClick;
		IsDrawingStarted = false;
		IsDrawing = false;
		IsContextMenuVisible = true;
		if (_drawingPlottable is not null) {
			_drawingPlottable.DrawingState = DrawingState.DrawingEnded;
		}

		_startCoordinate = null;
		CurrentDrawElement = DrawElementType.None;

		if (_drawingPlottable?.DrawingElementType is DrawElementType.HorizontalLine or DrawElementType.HorizontalRay or DrawElementType.SignalLine or DrawElementType.SignalTrendLine) {
			// SignalLine falls to the default arm and becomes a Signal level.
			var levelType = _drawingPlottable.DrawingElementType switch {
				DrawElementType.HorizontalLine => GenericLevelType.Level,
				DrawElementType.HorizontalRay => GenericLevelType.Ray,
				DrawElementType.SignalTrendLine => GenericLevelType.SignalTrend,
				_ => GenericLevelType.Signal
			};

			var levelPlottable = (AbstractDrawingPlottable)_drawingPlottable;
			// A trend level is stored at its first point's price, but its side comes from the line
			// projected to the current UTC time. Example: c1 = (45000, 100), c2 = (45001, 110) and
			// now = 45002 give 100 + 10/1 × 2 = 120; with a last candle value of 115 this is Sell.
			// A vertical line (time gap under 1e-12) uses c1's price.
			if (levelType == GenericLevelType.SignalTrend) {
				var c1 = levelPlottable.Points[0].Coordinates;
				var c2 = levelPlottable.Points[1].Coordinates;

				var dtTmp = c2.X - c1.X;
				var nowOATmp = DateTime.UtcNow.ToOADate();
				var projectedAtNowTmp = Math.Abs(dtTmp) < 1e-12
					? c1.Y
					: c1.Y + ((c2.Y - c1.Y) / dtTmp * (nowOATmp - c1.X));

				_drawingDataService.AddLevel(
					_currentCurrencyPair,
					(decimal)c1.Y,
					calculateSideType(projectedAtNowTmp),
					levelType,
					DateTime.FromOADate(c1.X),
					levelPlottable.Id,
					levelPlottable.CanDrag,
					levelPlottable.CustomStrokeColorHex,
					levelPlottable.CustomStrokeWidth,
					DateTime.FromOADate(c2.X),
					(decimal)c2.Y);
			} else {
				// Other levels take their time from the first point and their price from the last
				// point, so a one-point figure uses the same coordinate for both.
				var time = DateTime.FromOADate(levelPlottable.Points[0].Coordinates.X);
				_drawingDataService.AddLevel(
					_currentCurrencyPair,
					(decimal)levelPlottable.Points.Last().Coordinates.Y,
					calculateSideType(levelPlottable.Points.Last().Coordinates.Y),
					levelType,
					time,
					levelPlottable.Id,
					levelPlottable.CanDrag,
					levelPlottable.CustomStrokeColorHex,
					levelPlottable.CustomStrokeWidth,
					null,
					null);
			}

			_chartWpfPlot.Plot.PlottableList.Remove(_drawingPlottable);
			_drawingPlottable = null;
			OnDrawingEnded?.Invoke();
			IsDrawing = false;
		} else {
			// OnDrawingEnded runs before the figure is added to the plot and saved.
			OnDrawingEnded?.Invoke();
			if (_drawingPlottable is not null) {
				AddPlottableToPlPlot((AbstractDrawingPlottable)_drawingPlottable);
			}

			SavePlottables();
			SyncIndicators();
			_chartWpfPlot.Refresh();
			_drawingPlottable = null;
			IsDrawing = false;
		}
	}

	/// <summary>
	/// Removes every free drawing from the store and every level from DrawingDataService for the
	/// current pair, empties the level cache, and strips all AbstractDrawingPlottable items from
	/// the plot. No undo entries are recorded and the existing stacks stay as they are.
	/// </summary>
	public void ClearPlottableList() {
		IsCleaning = true;
		_startedActionsSeriesCount = -1;
		var plottablesToRemove = _chartWpfPlot.Plot.PlottableList.OfType<AbstractDrawingPlottable>().ToList();
		foreach (var plottable in plottablesToRemove) {
			_drawnFigures.RemoveDrawnPlottable(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, plottable.Id);
		}

		Executor.UseMainThread(() => _levelPlottableCache.Clear());
		_drawingDataService.RemoveAllLevels(_currentCurrencyPair!);

		_chartWpfPlot.Plot.PlottableList.RemoveAll(p => p is AbstractDrawingPlottable);

		SavePlottables();
		IsCleaning = false;
	}

	/// <summary>
	/// First order-and-positions overlay on the plot, or null when the plot is not attached or has
	/// none; every order and position method below does nothing in that case.
	/// </summary>
	private OrderAndPositionsPlottable? findOrderAndPositionsPlottable() {
		return _chartWpfPlot?.Plot.PlottableList.OfType<OrderAndPositionsPlottable>().FirstOrDefault();
	}

	/// <summary>
	/// Clears the markers on screen first, then the stored executed orders for the pair, and shows
	/// a notice naming the symbol.
	/// </summary>
	private void clearFilledOrders() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.FilledOrders.Clear();
		_chartWpfPlot.Refresh();

		resetOrdersFromHistoryService();
	}

	private void toggleFilledOrders() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.FilledOrdersVisible = !orderPlottable.FilledOrdersVisible;
		_chartWpfPlot.Refresh();
	}

	private void togglePositionsHistory() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.PositionsHistoryVisible = !orderPlottable.PositionsHistoryVisible;
		_chartWpfPlot.Refresh();
	}

	private void resetOrdersFromHistoryService() {
		OrderHistoryService.ClearExecutedOrdersForPair(_currentCurrencyPair!);
		NotificationManager.ShowNotification(NotificationsResources.Warning, NotificationsResources.OrdersPlottablesWereCleared + CurrentCurrencyPair!.Symbol + NotificationsResources.WasCleared, NotificationType.Information);
	}

	private void clearPositionsHistory() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.PositionsHistory.Clear();
		_chartWpfPlot.Refresh();

		resetPositionsFromHistoryService();
	}

	private void resetPositionsFromHistoryService() {
		PositionHistoryService.ClearClosedPositionsForPair(_currentCurrencyPair!);
		NotificationManager.ShowNotification(NotificationsResources.Warning, NotificationsResources.PositionsWereCleared + CurrentCurrencyPair!.Symbol + NotificationsResources.WasCleared, NotificationType.Information);
	}

	/// <summary>
	/// Prices at or below the last candle value are Buy levels, prices above it are Sell. Example
	/// with last value 100: 100 gives Buy, 100.01 gives Sell.
	/// </summary>
	private TradingOperationType calculateSideType(double priceLevel) {
		return priceLevel <= _chartWpfPlot.LastOhlcValue ? TradingOperationType.Buy : TradingOperationType.Sell;
	}

	/// <summary>
	/// levels is the full current set; the other three lists are changes. All four are copied
	/// before being handed to the main thread, so the caller may change its lists afterwards. An
	/// empty full set removes every level plottable whatever the change lists hold. Otherwise the
	/// steps run in order: update triggered flags, move, remove, create new, then reapply styles
	/// for every listed level. Calls before SetupChartPlot are ignored.
	/// </summary>
	public void RefreshLevels(List<GenericLevel>? levels, List<GenericLevel>? newLevels, List<GenericLevel>? removedLevels, List<GenericLevel>? movedLevels) {
		var levelsList = levels?.ToList() ?? new List<GenericLevel>();
		var newList = newLevels?.ToList();
		var removedList = removedLevels?.ToList();
		var movedList = movedLevels?.ToList();

		Executor.UseMainThread(() => {
			if (!IsChartInitialized) {
				return;
			}

			using var guard = DispatcherGuard();

			if (levelsList.Count == 0) {
				_levelPlottableCache.Clear();
				_chartWpfPlot.Plot.PlottableList.RemoveAll(p => p is IDrawingLevelPlottable);
				RefreshPlot();
				return;
			}

			foreach (var level in levelsList) {
				// Only signal and signal-trend levels carry a triggered state; it is copied onto
				// the cached plottable so the display follows the model.
				if (level.Type == GenericLevelType.Signal || level.Type == GenericLevelType.SignalTrend) {
					var alreadyProcessed = _levelPlottableCache.TryGetValue(level, out var existingCached);
					if (alreadyProcessed && existingCached is { Level: not null } && existingCached.DrawingElementType is DrawElementType.SignalLine or DrawElementType.SignalTrendLine) {
						existingCached.IsTriggered = level.IsTriggered;
					}
				}
			}

			// Moves apply only to levels already cached; a moved level with no plottable is
			// skipped.
			if (movedList is not null) {
				foreach (var level in movedList) {
					if (_levelPlottableCache.TryGetValue(level, out var plottable)) {
						if (level.Type == GenericLevelType.SignalTrend && plottable is SignalTrendLine trendLine && level.TimeStamp2.HasValue && level.Price2.HasValue) {
							// Синхронизация второй точки: иначе отрисовка разъедется с моделью.
							var time2 = level.TimeStamp2.Value;
							var price2 = level.Price2.Value;
							trendLine.Points[0].Coordinates = new Coordinates(level.TimeStamp.ToOADate(), (double)level.Price);
							trendLine.Points[1].Coordinates = new Coordinates(time2.ToOADate(), (double)price2);
						} else {
							plottable.MoveFigureTo(new(level.TimeStamp.ToOADate(), (double)level.Price));
						}
					}
				}
			}

			// Removes the plottable from both the plot and the cache so later lookups for that
			// level miss.
			if (removedList is not null) {
				foreach (var level in removedList) {
					if (_levelPlottableCache.TryGetValue(level, out var plottable)) {
						_chartWpfPlot.Plot.PlottableList.Remove(plottable);
						_levelPlottableCache.Remove(level, out _);
					}
				}
			}

			if (newList is not null) {
				// FigureId = Guid.Empty: y‑drag создаёт GenericLevel без FigureId — иначе несколько линий и потеря переноса (P1)
				foreach (var level in newList) {
					if (level.FigureId == Guid.Empty) {
						level.FigureId = Guid.NewGuid();
					}

					// A level that already has a plottable is replaced, not duplicated, so a level
					// sent as new twice still ends up with one plottable.
					if (_levelPlottableCache.TryGetValue(level, out var oldPlottable)) {
						_chartWpfPlot.Plot.PlottableList.Remove(oldPlottable);
						_levelPlottableCache.Remove(level, out _);
					}

					// The first point comes from TimeStamp and Price; trend levels then receive
					// their second point and are marked ended so they are not treated as still
					// being drawn.
					var plottable = _chartWpfPlot.Plot.Add.DrawingLevelPlottable(
						new(level.TimeStamp.ToOADate(), (double)level.Price),
						ChartPalette, _chartGenericConfiguration, GetPriceDecimalPlaces(), level.IsTriggered, level.FigureId, level.Type);
					if (level.Type == GenericLevelType.SignalTrend && plottable is SignalTrendLine trendLine && level.TimeStamp2.HasValue && level.Price2.HasValue) {
						var time2 = level.TimeStamp2.Value;
						var price2 = level.Price2.Value;
						trendLine.Points[1].Coordinates = new Coordinates(time2.ToOADate(), (double)price2);
						trendLine.DrawingState = DrawingState.DrawingEnded;
					}

					_levelPlottableCache[level] = plottable;
					plottable.Level = level;
					CopyDrawingStyle((AbstractDrawingPlottable)plottable, level);
					AssignAxes(plottable);
				}
			}

			// Styles are copied again for every listed level, so style edits to a model show up
			// even when the level is neither new nor moved.
			foreach (var level in levelsList) {
				if (_levelPlottableCache.TryGetValue(level, out var plottable)) {
					CopyDrawingStyle((AbstractDrawingPlottable)plottable, level);
				}
			}

			RefreshPlot();
		});
	}

	// _draggedSignalVertical держит ссылку ровно между Start и End лапом y‑drag события.
	private IDrawingLevelPlottable? _draggedSignalVertical;

	/// <summary>
	/// Called while a level is dragged. For a trend line, newPrice and newTime are ignored: the
	/// plottable's current two points, already dragged, are sent to MoveTrendLevel, with the side
	/// set from the same projection to now that FinishDrawing uses. Other levels move to newPrice
	/// at newTime. Nothing happens when the plottable has no Level.
	/// </summary>
	public void MoveLevel(IDrawingLevelPlottable plottable, double newPrice, double newTime) {
		if (plottable.Level is null) {
			return;
		}

		if (plottable.DrawingElementType == DrawElementType.SignalLine) {
			_draggedSignalVertical = plottable;
		}

		// Для SignalTrend сдвигаем и p1 и p2 разом, сохраняя наклон. Иначе — обычный сдвиг по price.
		if (plottable.DrawingElementType == DrawElementType.SignalTrendLine && plottable is AbstractDrawingPlottable {
			    Points.Count: >= 2
		    } signalTrend) {
			var p1 = signalTrend.Points[0].Coordinates;
			var p2 = signalTrend.Points[1].Coordinates;
			var dtDraft = p2.X - p1.X;
			var nowOADraft = DateTime.UtcNow.ToOADate();
			var projectedAtNowDraft = Math.Abs(dtDraft) < 1e-12
				? p1.Y
				: p1.Y + ((p2.Y - p1.Y) / dtDraft * (nowOADraft - p1.X));
			plottable.Level.Side = calculateSideType(projectedAtNowDraft);
			_drawingDataService.MoveTrendLevel(
				_currentCurrencyPair!,
				plottable.Level,
				(decimal)p1.Y,
				DateTime.FromOADate(p1.X),
				(decimal)p2.Y,
				DateTime.FromOADate(p2.X));
			return;
		}

		// For non-trend levels the side is taken from the new price the level is moved to.
		plottable.Level.Side = calculateSideType(newPrice);
		_drawingDataService.MoveLevel(_currentCurrencyPair!, (decimal)newPrice, plottable.Level, DateTime.FromOADate(newTime));
	}

	/// <summary>
	/// Lap, когда y‑drag сигнальной вертикали закончен. Нужен,
	/// чтобы выбросить stale триггер из кэша симулятора и заново добавить с уточнённым TimeStamp.
	/// </summary>
	public void OnLevelDragEnded() {
		// Without a dragged line or its level, the reference is just cleared; only a signal line
		// is re-registered, and the reference is cleared on every path.
		if (_draggedSignalVertical?.Level is null) {
			_draggedSignalVertical = null;
			return;
		}

		if (_draggedSignalVertical.DrawingElementType == DrawElementType.SignalLine) {
			_drawingDataService.ReRegisterSignalLevelInCerberus(_currentCurrencyPair!, _draggedSignalVertical.Level);
		}

		_draggedSignalVertical = null;
	}

	/// <summary>
	/// Passes the best price to DrawingDataService for the current pair; nothing is done when no
	/// pair is set.
	/// </summary>
	public void ValidateExistingLevels(decimal bestPrice) {
		if (_currentCurrencyPair is null) {
			return;
		}

		_drawingDataService.ValidateLevels(_currentCurrencyPair, bestPrice);
	}

	/// <summary>
	/// Toggles the magnet and returns the new state, because an assignment expression has the
	/// assigned value: false becomes true and returns true.
	/// </summary>
	public bool EnableSnap() => _chartWpfPlot.SnapDrawingsToExtremums = !_chartWpfPlot.SnapDrawingsToExtremums;

	/// <summary>
	/// One screener overlay is created lazily and reused; it is put back on the plot if something
	/// removed it, and its level list is replaced on each call. An empty update removes the
	/// overlay.
	/// </summary>
	public void AddScreenerLevels(List<ScreenerUpdate> combinedLevels) {
		if (combinedLevels.Count == 0) {
			CleanScreenerLevels();
			return;
		}

		_screenerLevelsPlottable ??= new(ChartPalette, _chartWpfPlot.Plot.Axes, _chartGenericConfiguration);
		if (!_chartWpfPlot.Plot.PlottableList.Contains(_screenerLevelsPlottable)) {
			_chartWpfPlot.Plot.PlottableList.Add(_screenerLevelsPlottable);
		}

		_screenerLevelsPlottable.Levels = combinedLevels;
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Setting the field to null makes the next AddScreenerLevels build a new overlay.
	/// </summary>
	public void CleanScreenerLevels() {
		if (_screenerLevelsPlottable is not null) {
			_chartWpfPlot.Plot.PlottableList.Remove(_screenerLevelsPlottable);
			_screenerLevelsPlottable = null;
			_chartWpfPlot.Refresh();
		}
	}

	/// <summary>
	/// Applies to every candlestick plot in the list and remembers the state in
	/// IsIndicatorsVisibleLocally, which the hide-indicator hotkey inverts.
	/// </summary>
	private void handlePanelIndicatorVisible(bool visibleState) {
		if (_chartWpfPlot?.CandlestickPlot is null) {
			return;
		}

		foreach (var plot in _chartWpfPlot.Plot.PlottableList.OfType<CustomCandlestickPlot>()) {
			plot.IsIndicatorsVisible = visibleState;
		}

		IsIndicatorsVisibleLocally = visibleState;
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Same pattern for volume visibility, with state kept in IsVolumesVisibleLocally.
	/// </summary>
	private void handleMarker(bool visibleState) {
		if (_chartWpfPlot?.CandlestickPlot is null) {
			return;
		}

		foreach (var plot in _chartWpfPlot.Plot.PlottableList.OfType<CustomCandlestickPlot>()) {
			plot.IsVolumesVisible = visibleState;
		}

		IsVolumesVisibleLocally = visibleState;
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Attaches the control and enables the adapter. Each AutoLevels indicator gets a one-shot
	/// handler: the first LevelsUpdated while the indicator is selected refreshes the chart on the
	/// main thread and detaches the handler. Updates while it is unselected leave the handler in
	/// place.
	/// </summary>
	public void SetupChartPlot(ChartWpfPlot chartWpfPlot) {
		_logger.LogInformation("Chart plot is initializing.");
		_chartWpfPlot = chartWpfPlot ?? throw new ArgumentNullException(nameof(chartWpfPlot));
		IsChartInitialized = true;
		var autoLevelIndicators = Indicators.OfType<AutoLevels>().ToList();
		foreach (var ind in autoLevelIndicators) {
			// Declared before assignment so the lambda can refer to itself when removing itself.
			Action handler = null!;
			handler = () => {
				if (!ind.IsSelected) {
					return;
				}

				Executor.UseMainThread(() => _chartWpfPlot.Refresh());
				ind.LevelsUpdated -= handler;
				// The tuple compares the indicator and the same delegate instance, so only this
				// entry leaves the list and Dispose will not detach it again.
				_autoLevelSubscriptions.Remove((ind, handler));
			};
			ind.LevelsUpdated += handler;
			_autoLevelSubscriptions.Add((ind, handler));
		}
	}

	/// <summary>
	/// The ruler replaces any figure being drawn, hides the crosshair and starts with both ends at
	/// the last mouse position; handleMouseMove then moves its live end. It is added straight to
	/// the plot, so it never enters the undo history, and SavePlottables returns early while ruler
	/// mode is on.
	/// </summary>
	private void ActivateRulerMode() {
		if (_chartWpfPlot.CandlestickPlot is null) {
			return;
		}

		if (IsDrawingStarted || IsDrawing) {
			CancelDrawing();
		}

		_isRulerMode = true;
		IsContextMenuVisible = false;
		_chartWpfPlot.Crosshair.IsVisible = false;

		var mouseCoordinates = _chartWpfPlot.LastMouseCoordinates;
		_drawingPlottable = (IDrawingPlottable)_chartWpfPlot.Plot.Add.Plottable(new Ruler(
			mouseCoordinates,
			mouseCoordinates,
			ChartPalette,
			ChartGenericConfiguration,
			GetPriceDecimalPlaces(),
			_chartWpfPlot.Ohlcs
		));
		_drawingPlottable.Axes = _chartWpfPlot.CandlestickPlot.Axes;
		_chartWpfPlot.MouseMove += handleMouseMove;
	}

	/// <summary>
	/// The ruler lasts only while its hotkey is held: key down goes through ApplyAction and turns
	/// it on, key up turns it off here.
	/// </summary>
	public void ApplyKeyUpAction(HotkeyAction action) {
		if (!IsChartInitialized) {
			_logger.LogInformation("Chart adapter was not initialized.");
			return;
		}

		if (action == HotkeyAction.DrawRuler && _isRulerMode) {
			DeactivateRulerMode();
		}
	}

	/// <summary>
	/// StartDraw passes updateChart: false because it redraws right after. The crosshair comes back
	/// only if the mouse is over the chart.
	/// </summary>
	private void DeactivateRulerMode(bool updateChart = true) {
		_chartWpfPlot.MouseMove -= handleMouseMove;
		if (_drawingPlottable is not null) {
			_chartWpfPlot.Plot.PlottableList.Remove(_drawingPlottable);
			_drawingPlottable = null;
		}

		_isRulerMode = false;

		if (_chartWpfPlot.IsHovered) {
			_chartWpfPlot.Crosshair.IsVisible = true;
		}

		if (updateChart) {
			_chartWpfPlot.Refresh();
		}
	}

	/// <summary>
	/// Dispatches a pressed hotkey; nothing happens before SetupChartPlot. Unlisted actions fall
	/// through without effect.
	/// </summary>
	public void ApplyAction(HotkeyAction action) {
		if (!IsChartInitialized) {
			_logger.LogInformation("Chart adapter was not initialized.");
			return;
		}

		_logger.LogInformation("{action} hotkey was pressed.", action);
		switch (action) {
			case HotkeyAction.CancelDrawing:
				// Escape acts only on a figure that is still being drawn.
				if (_drawingPlottable is not {
					    DrawingState: DrawingState.Drawing
				    }) {
					break;
				}

				IsContextMenuVisible = true;
				// A polyline or trajectory with more than one point is kept and finished rather
				// than discarded.
				if (_drawingPlottable is PolyLine or Trajectory && _drawingPlottable.Points.Count > 1) {
					FinishDrawing();
					break;
				}

				_drawingPlottable.DrawingState = DrawingState.DrawingEnded;
				CancelDrawing();
				break;
			case HotkeyAction.UndoDrawingAction:
				// While a polyline or trajectory is open, undo removes its newest point but always
				// leaves one. Otherwise it undoes the last chart action.
				if (_drawingPlottable is PolyLine or Trajectory && _drawingPlottable.DrawingState != DrawingState.DrawingEnded) {
					if (_drawingPlottable.Points.Count <= 1) {
						break;
					}

					_drawingPlottable.Points.RemoveLast();
					_chartWpfPlot?.Refresh();
				} else {
					unapplyAction();
				}

				break;
			case HotkeyAction.RedoDrawingAction:
				applyUnappliedAction();
				break;
			case HotkeyAction.DeleteDrawing:
				// Index 0 or below, or an index past the end of the list, means no drawing to
				// delete.
				if (_chartWpfPlot.MouseOverPlottableIndex <= 0 || _chartWpfPlot.Plot.PlottableList.Count <= _chartWpfPlot.MouseOverPlottableIndex) {
					break;
				}

				var plottable = _chartWpfPlot.Plot.PlottableList[_chartWpfPlot.MouseOverPlottableIndex];
				if (plottable is IDrawingLevelPlottable levelPlottable) {
					if (levelPlottable.Level is null) {
						break;
					}

					// A level is deleted through DrawingDataService only; its plottable stays
					// until RefreshLevels receives the removal, because this class removes level
					// plottables only there.
					_drawingDataService.RemoveLevels(_currentCurrencyPair!, [levelPlottable.Level]);
					break;
				}

				if (plottable is AbstractDrawingPlottable drawingPlottable) {
					RemoveDrawingPlottableFromPlPlot(drawingPlottable);
				}

				SavePlottables();
				break;
			// Repeated DrawRuler presses while the ruler is active are ignored, so only one ruler
			// is ever created.
			case HotkeyAction.DrawRuler when _isRulerMode:
				break;
			case HotkeyAction.DrawRuler:
				ActivateRulerMode();
				break;
			case HotkeyAction.ToggleFullScreenMode:
				ToggleFullScreenModeCommand?.Execute(null);
				break;
			case HotkeyAction.ToggleSymbolSearch:
				ToggleSymbolSearchCommand?.Execute(null);
				break;
			case HotkeyAction.ToggleMagnet:
				EnableSnap();
				MagnetEnabled?.Invoke();
				break;
			case HotkeyAction.DrawRay:
				// Draw hotkeys are ignored while a drawing is already under way.
				if (IsDrawing) {
					break;
				}

				IsDrawing = true;
				StartDraw(DrawElementType.Ray);
				break;
			case HotkeyAction.DrawTrendLine:
				if (IsDrawing) {
					break;
				}

				IsDrawing = true;
				StartDraw(DrawElementType.TrendLine);
				break;
			case HotkeyAction.ClearChartPlottables:
				ClearPlottableList();
				break;
			case HotkeyAction.HideOrderMarkers:
				toggleFilledOrders();
				break;
			case HotkeyAction.HidePositionsHistory:
				togglePositionsHistory();
				break;
			case HotkeyAction.ClearOrderMarkers:
				clearFilledOrders();
				break;
			case HotkeyAction.ClearPositionsHistory:
				clearPositionsHistory();
				break;
			// The command receives true for a shorter timeframe and false for a longer one.
			case HotkeyAction.DecreaseTimeframe:
				ChangeIntervalCommand?.Execute(true);
				break;
			case HotkeyAction.IncreaseTimeframe:
				ChangeIntervalCommand?.Execute(false);
				break;
			case HotkeyAction.SetScreenerLevelsVisibility:
				ChangeScreenerVisibilityCommand?.Execute(null);
				break;
			case HotkeyAction.HideLocalIndicator:
				handlePanelIndicatorVisible(!IsIndicatorsVisibleLocally);
				break;
			case HotkeyAction.HideLocalVolumes:
				handleMarker(!IsVolumesVisibleLocally);
				break;
			case HotkeyAction.IncreaseHeatmapBaseValueMultiplier:
				increaseVolumeMultiplier();
				break;
			case HotkeyAction.DecreaseHeatmapBaseValueMultiplier:
				decreaseVolumeMultiplier();
				break;
			case HotkeyAction.SetOfAggregatedExchanges:
				SetOfAggregatedExchangesCommand?.Execute(null);
				break;
			case HotkeyAction.ToggleChartTopPanelVisibility:
				ToggleTopPanelVisibilityCommand?.Execute(null);
				break;
		}
	}

	public void OpenSendSignalPopup() {
		if (!IsChartInitialized) {
			_logger.LogInformation("Chart adapter was not initialized.");
			return;
		}

		_logger.LogInformation("Opening send signal popup.");
		Math.Round(_chartWpfPlot.GetMouseCoordinates(Mouse.GetPosition(_chartWpfPlot)).Y, 4);
	}

	/// <summary>
	/// Renders the plot off screen at the control's current size, with the crosshair and status
	/// info hidden during the render and shown again afterwards. If there is no status info, the
	/// method returns without saving. The caption lists symbol, market, interval and exchange. The
	/// file is a PNG named symbol_yyyyMMdd_HHmmss in local time; write errors are logged and shown
	/// as notifications.
	/// </summary>
	public void SaveChartPicture() {
		if (!IsChartInitialized) {
			_logger.LogInformation("Chart adapter was not initialized.");
			return;
		}

		_logger.LogInformation("Saving chart picture.");
		var width = (int)_chartWpfPlot.ActualWidth;
		var height = (int)_chartWpfPlot.ActualHeight;
		System.Drawing.Bitmap bitmap;
		using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul))) {
			if (_chartWpfPlot.ChartStatusInfo is null) {
				return;
			}

			_chartWpfPlot.Crosshair.IsVisible = false;
			_chartWpfPlot.ChartStatusInfo.IsVisible = false;
			_chartWpfPlot.Plot.Render(surface.Canvas, width, height);
			_chartWpfPlot.ChartStatusInfo.IsVisible = true;
			_chartWpfPlot.Crosshair.IsVisible = true;
			bitmap = surface.Snapshot().ToBitmap();
		}

		bitmap.AddTextToBitmap($"{CurrentCurrencyPair.Symbol} | {CurrentCurrencyPair.MarketType} | {Interval.Name} | {CurrentCurrencyPair.ExchangeType}", 10f, null);
		try {
			if (!Directory.Exists(_siteScreenshotsPath)) {
				Directory.CreateDirectory(_siteScreenshotsPath);
			}

			var fileName = $"{CurrentCurrencyPair.Symbol}_{DateTime.Now:yyyyMMdd_HHmmss}.png";
			bitmap.Save(Path.Combine(_siteScreenshotsPath, fileName), System.Drawing.Imaging.ImageFormat.Png);
			NotificationManager.ShowNotification("Screenshot", $"Screenshot {fileName} was saved to {_siteScreenshotsPath}.", NotificationType.Information);
			_logger.LogInformation($"Screenshot {fileName} was saved to {_siteScreenshotsPath}.");
		} catch (Exception ex) {
			_logger.LogError(ex, "Failed to save the chart screenshot.");
			NotificationManager.ShowNotification("Error", "Failed to save the chart screenshot.", NotificationType.Error);
		}
	}

	private bool _isTopPanelVisibleDefault => _isTopPanelVisible;

	/// <summary>
	/// Steps by 0.01 below 0.1 and by 0.05 from 0.1 up. Example: 0.09 becomes 0.10, then 0.15.
	/// </summary>
	private void increaseVolumeMultiplier() {
		var step = ChartGenericConfiguration.HeatmapBaseVolumeMultiplier < 0.1m ? 0.01m : 0.05m;
		ChartGenericConfiguration.HeatmapBaseVolumeMultiplier += step;
	}

	/// <summary>
	/// Uses the same step rule on the value before the change, so 0.10 drops to 0.05 while 0.09
	/// drops to 0.08.
	/// </summary>
	private void decreaseVolumeMultiplier() {
		var step = ChartGenericConfiguration.HeatmapBaseVolumeMultiplier < 0.1m ? 0.01m : 0.05m;
		ChartGenericConfiguration.HeatmapBaseVolumeMultiplier -= step;
	}

	public string DisplayHeatmapBaseValueMultiplier {
		get;
		set => SetProperty(ref field, value);
	} = string.Empty;

	/// <summary>
	/// Every guard must be disposed, because each one raises the nesting depth and suspends
	/// dispatcher processing until its Dispose.
	/// </summary>
	private System.IDisposable DispatcherGuard() => new DispatcherProcessingGuard(this);

	/// <summary>
	/// Number of guards currently open; RefreshPlot defers while it is above zero.
	/// </summary>
	private int _dispatcherCallerDepth;
	/// <summary>
	/// Records that a refresh was asked for inside a guard, so the outermost guard's Dispose
	/// performs it.
	/// </summary>
	private bool _refreshDeferredDuringGuard;

	/// <summary>
	/// Inside a guard the refresh is only flagged. Example: LoadSavedPlottables opens a guard
	/// (depth 1), each recreated figure opens another (depth 2) and asks to refresh; all of these
	/// merge into one refresh when the depth returns to 0.
	/// </summary>
	private void RefreshPlot() {
		if (_dispatcherCallerDepth > 0) {
			_refreshDeferredDuringGuard = true;
			return;
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Subscribes to each indicator's PropertyChanged only once per adapter, then makes the
	/// candlestick plot's list match the selection: selected indicators are added if missing, and
	/// unselected ones are removed and told through Removed on every call.
	/// </summary>
	public void SyncIndicators() {
		if (!_isIndicatorsSubscribed) {
			_isIndicatorsSubscribed = true;
			foreach (var indicator in Indicators) {
				indicator.PropertyChanged += onIndicatorChanged;
			}
		}

		foreach (var indicator in Indicators) {
			if (indicator.IsSelected) {
				if (_chartWpfPlot.CandlestickPlot?.Indicators is not null && !_chartWpfPlot.CandlestickPlot.Indicators.Contains(indicator)) {
					_chartWpfPlot.CandlestickPlot.Indicators.Add(indicator);
				}
			} else {
				_chartWpfPlot.CandlestickPlot?.Indicators.Remove(indicator);
				indicator.Removed();
			}
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Reacts only to IsSelected changes. Pane indicators also trigger a Y refit, since they change
	/// the space left for the price area.
	/// </summary>
	private void onIndicatorChanged(object? sender, PropertyChangedEventArgs e) {
		if (sender is not AbstractIndicator indicator || e.PropertyName != nameof(AbstractIndicator.IsSelected)) {
			return;
		}

		if (indicator.IsSelected) {
			_chartWpfPlot.CandlestickPlot?.Indicators.Add(indicator);
		} else {
			_chartWpfPlot.CandlestickPlot?.Indicators.Remove(indicator);
			indicator.Removed();
		}

		if (indicator.IsPaneIndicator) {
			_chartWpfPlot.ApplyPaneAwareYRefit();
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Persists only changed free drawings. Level-type drawings (horizontal line, ray, signal
	/// vertical and trend) are kept by DrawingDataService instead. Ruler mode, loading, reentry
	/// and a plot never attached (no new drawings: the loaded ones stay) all return early. The
	/// flags are reset in finally, so a throw cannot leave IsSelfSavingPlottables stuck true.
	/// </summary>
	public void SavePlottables() {
		if (_isRulerMode || _isLoadingPlottables || !IsChartInitialized) {
			return;
		}

		if (_isSavingPlottables) {
			return;
		}

		_isSavingPlottables = true;
		_isApplyingPlottables = true;
		try {
			using (DispatcherGuard()) {
				var plottables = _chartWpfPlot.Plot.PlottableList
					.OfType<AbstractDrawingPlottable>()
					.Where(p => p.DrawingElementType is not (DrawElementType.HorizontalLine or DrawElementType.HorizontalRay or DrawElementType.SignalLine or DrawElementType.SignalTrendLine))
					.ToList();

				if (plottables.Count > 0) {
					// The change test keeps unchanged figures from being rewritten on every save.
					foreach (var plottable in plottables.Where(HasChangedSinceSave).ToList()) {
						_drawnFigures.UpdateOrAddSinglePlottable(_currentCurrencyPair!.ToAggregatedCurrencyPairKey, plottable);
					}
				}

				SyncIndicators();
				RefreshPlot();
			}
		} finally {
			_isApplyingPlottables = false;
			_isSavingPlottables = false;
		}
	}

	/// <summary>
	/// A figure counts as changed when the pair has no stored figures, the Id is not stored, the
	/// point counts differ, any point differs in order, or width, colour or drag flag differ. A
	/// null colour and an empty colour are treated as equal.
	/// </summary>
	private bool HasChangedSinceSave(AbstractDrawingPlottable plottable) {
		if (!_drawnFigures.TryGetSavedPlottables(_currentCurrencyPair.ToAggregatedCurrencyPairKey, out var saved)) {
			return true;
		}

		var savedPlottable = saved.FirstOrDefault(p => p.Id == plottable.Id);
		if (savedPlottable is null) {
			return true;
		}

		if (savedPlottable.Points.Count != plottable.Points.Count) {
			return true;
		}

		for (var i = 0; i < plottable.Points.Count; i++) {
			if (!savedPlottable.Points[i].Coordinates.Equals(plottable.Points[i].Coordinates)) {
				return true;
			}
		}

		if (savedPlottable.CustomStrokeWidth != plottable.CustomStrokeWidth) {
			return true;
		}

		if ((savedPlottable.CustomStrokeColorHex ?? string.Empty) != (plottable.CustomStrokeColorHex ?? string.Empty)) {
			return true;
		}

		return savedPlottable.CanDrag != plottable.CanDrag;
	}

	/// <summary>
	/// Replaces the overlay's order collection with the one passed in, then redraws.
	/// </summary>
	public void RefreshOrders(ICollection<Order> orders) {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.Orders = orders;
		_chartWpfPlot.Refresh();
	}

	public void RefreshPositions(ICollection<Position> positions) {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		orderPlottable.Positions = positions;
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Pairs match on symbol, market type and exchange type only; no other property is compared.
	/// </summary>
	private bool isCurrentPair(CurrencyPair pair) {
		return pair.Symbol == CurrentCurrencyPair.Symbol && pair.MarketType == CurrentCurrencyPair.MarketType && pair.ExchangeType == CurrentCurrencyPair.ExchangeType;
	}

	/// <summary>
	/// History events come for every pair; only those for the pair shown are added to the overlay.
	/// </summary>
	private void onExecutedOrderAdded(Order order) {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		if (!isCurrentPair(order.CurrencyPair)) {
			return;
		}

		orderPlottable.FilledOrders.Add(order);
		_chartWpfPlot.Refresh();
	}

	private void onPositionsCleared(CurrencyPair pair) {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		if (!isCurrentPair(pair)) {
			return;
		}

		orderPlottable.PositionsHistory.Clear();
		_chartWpfPlot.Refresh();
	}

	private void onClosedPositionAdded(Position position) {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		if (!isCurrentPair(position.CurrencyPair)) {
			return;
		}

		orderPlottable.PositionsHistory.Add(position);
		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Adds this week's executed orders for the pair to the overlay's list, checking the pair again
	/// for each order.
	/// </summary>
	public void GetLatestFilledOrders() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		foreach (var order in OrderHistoryService.GetExecutedOrdersForCurrentWeek(CurrentCurrencyPair)) {
			if (isCurrentPair(order.CurrencyPair)) {
				orderPlottable.FilledOrders.Add(order);
			}
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Same as GetLatestFilledOrders, for closed positions.
	/// </summary>
	public void GetLatestClosedPositions() {
		var orderPlottable = findOrderAndPositionsPlottable();
		if (orderPlottable is null) {
			return;
		}

		foreach (var position in PositionHistoryService.GetExecutedPositionsForCurrentWeek(CurrentCurrencyPair)) {
			if (isCurrentPair(position.CurrencyPair)) {
				orderPlottable.PositionsHistory.Add(position);
			}
		}

		_chartWpfPlot.Refresh();
	}

	/// <summary>
	/// Removes what the constructor, SetupChartPlot and SyncIndicators attached, releases the
	/// funding subscription unless the pair is the default instance, tells selected AutoLevels
	/// indicators they were removed, and disposes the paywall coordinator.
	/// </summary>
	public void Dispose() {
		_logger.LogInformation("Chart adapter is disposing.");
		OrderHistoryService.ExecutedOrderAdded -= onExecutedOrderAdded;
		PositionHistoryService.ClosedPositionAdded -= onClosedPositionAdded;
		PositionHistoryService.PositionsCleared -= onPositionsCleared;
		if (!ReferenceEquals(_currentCurrencyPair, CurrencyPairDefaults.Instance)) {
			_fundingService.Unsubscribe(_currentCurrencyPair);
		}

		if (_isIndicatorsSubscribed) {
			foreach (var indicator in Indicators) {
				indicator.PropertyChanged -= onIndicatorChanged;
			}

			_isIndicatorsSubscribed = false;
		}

		foreach (var (indicator, handler) in _autoLevelSubscriptions) {
			indicator.LevelsUpdated -= handler;
		}

		_autoLevelSubscriptions.Clear();
		foreach (var autoLevels in Indicators.OfType<AutoLevels>()) {
			if (autoLevels.IsSelected) {
				autoLevels.Removed();
			}
		}

		_paywallAccess.Dispose();
	}

	private void disablePaidIndicators(bool hasAccess) {
		if (hasAccess) {
			return;
		}

		// Loops over a copy of the list. Once SyncIndicators has subscribed, setting IsSelected to
		// false also removes the indicator from the candlestick plot through onIndicatorChanged.
		foreach (var indicator in Indicators.ToArray()) {
			if (indicator is IPaidFeature { IsPaidFeature: true } && indicator.IsSelected) {
				indicator.IsSelected = false;
			}
		}
	}

	/// <summary>
	/// Runs the deselection on the main thread, where the indicator and plot changes belong, and
	/// completes synchronously.
	/// </summary>
	public Task SetAccessAsync(bool currentAccess, bool previousAccess) {
		Executor.UseMainThread(() => disablePaidIndicators(currentAccess));
		return Task.CompletedTask;
	}

	private enum ChartActionType {
		Add = 0,
		Remove = 1,
	}

	/// <summary>
	/// Holds the plottable object itself, so undo and redo put back the same instance with its Id
	/// and style.
	/// </summary>
	private class ActionEntryChart {
		public ChartActionType Type { get; }

		public AbstractDrawingPlottable Plottable { get; }

		public ActionEntryChart(ChartActionType type, AbstractDrawingPlottable plottable) {
			Type = type;
			Plottable = plottable;
		}
	}

	/// <summary>
	/// Suspends processing of the current thread's dispatcher queue while open and raises the
	/// owner's nesting depth. On Dispose, processing is re-enabled before the depth drops, and when
	/// the depth reaches zero a deferred refresh runs once.
	/// </summary>
	private sealed class DispatcherProcessingGuard : System.IDisposable {
		private readonly ChartAdapter _owner;
		private readonly DispatcherProcessingDisabled _processingDisabled;

		public DispatcherProcessingGuard(ChartAdapter owner) {
			_owner = owner;
			_owner._dispatcherCallerDepth++;
			_processingDisabled = Dispatcher.CurrentDispatcher.DisableProcessing();
		}

		public void Dispose() {
			_processingDisabled.Dispose();
			if (--_owner._dispatcherCallerDepth == 0 && _owner._refreshDeferredDuringGuard) {
				_owner._refreshDeferredDuringGuard = false;
				_owner._chartWpfPlot.Refresh();
			}
		}
	}
}
