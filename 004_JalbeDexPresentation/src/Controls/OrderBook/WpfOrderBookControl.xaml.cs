/*
 * Hosts the order-book plots and the position-profit and quantity-picker panels, and wires one
 * OrderBookAdapter into the managers and services that process, render, refresh and handle input.
 * The constructor builds these helpers, and the plots and panels are created lazily the first time
 * they are read. Size changes of the trading-panel chrome are merged into one deferred layout pass
 * on the dispatcher. Load, when used, must come before Initialize. Initialize subscribes to
 * configuration, theme, font and time-zone events, then on the dispatcher sets up plot
 * synchronization, applies the mode, restores saved mode state and turns refreshing on or off by
 * visibility. Dispose removes the handlers that Initialize and the constructor attached, and
 * disposes the refresh service and processors manager.
 */
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;
using JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;
using JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;
using JalbeDex.Presentation.ViewModels.OrderBook;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalbeDex.Presentation.Controls.OrderBook
{
    ///  <summary>
    ///  Interaction logic for WpfOrderBookControl.xaml
    ///  </summary>
    public partial class WpfOrderBookControl : BaseCommonWpfControl, IOrderBookControl, IDisposable
    {
        /// <summary>
        /// Init-only, and the constructor fills it from the adapter.
        /// </summary>
        public ICursorNotificationManager CursorNotificationManager { get; init; }

        /// <summary>
        /// Each of these accessors reads a Lazy field, so the first read builds the plot or panel
        /// and later reads return that same instance.
        /// </summary>
        public OrderBookWpfPlot OrderBookWpfPlot => orderBookWpfPlot.Value;
        public TradeTicksWpfPlot TradeTicksWpfPlot => tradeTicksWpfPlot.Value;
        public TicksClusterWpfPlot TicksClusterWpfPlot => ticksClusterWpfPlot.Value;
        /// <summary>
        /// The names are crossed: the property named WpfPositionProfitTableControl returns the
        /// panel control, and the one named WpfPositionProfitPanelControl returns the line control.
        /// </summary>
        public WpfPositionProfitPanelControl WpfPositionProfitTableControl => wpfPositionProfitPanelControl.Value;
        public WpfPositionProfitLineControl WpfPositionProfitPanelControl => wpfPositionProfitLineControl.Value;
        public WpfQuantityPickerControl WpfQuantityPickerControl => wpfQuantityPickerControl.Value;
        public OrderBookModeManager ModeManager { get; init; }

        public IOrderBookRefreshService OrderBookRefreshService => _orderBookRefreshService;

        /// <summary>
        /// The factories run on the first .Value read, not in the constructor, so the DataContext
        /// that a panel copies is the one current at that first read.
        /// </summary>
        private readonly Lazy<OrderBookWpfPlot> orderBookWpfPlot;
        private readonly Lazy<TradeTicksWpfPlot> tradeTicksWpfPlot;
        private readonly Lazy<TicksClusterWpfPlot> ticksClusterWpfPlot;
        private readonly Lazy<WpfPositionProfitPanelControl> wpfPositionProfitPanelControl;
        private readonly Lazy<WpfPositionProfitLineControl> wpfPositionProfitLineControl;
        private readonly Lazy<WpfQuantityPickerControl> wpfQuantityPickerControl;

        /// <summary>
        /// All of these services share the single adapter passed to the constructor.
        /// </summary>
        private readonly OrderBookAdapter _orderBookAdapter;
        private readonly OrderBookControlInteractionService _orderBookControlInteractionService;
        private readonly PlotSynchronizationService _plotSynchronizationService;
        private readonly OrderBookProcessorsManager _orderBookProcessorsManager;
        private readonly OrderBookRenderersManager _orderBookRenderersManager;
        private readonly OrderBookActionNotificationManager _orderBookActionNotificationManager;
        private readonly OrderBookRefreshService _orderBookRefreshService;

        /// <summary>
        /// Set once, so a second call to Initialize subscribes nothing twice.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Keeps the SizeChanged subscribe and unsubscribe calls paired, so each handler is
        /// attached at most once.
        /// </summary>
        private bool _isEventsSubscribed;
        /// <summary>
        /// True while a chrome layout callback is queued and has not run yet, so bursts of size
        /// changes queue only one callback.
        /// </summary>
        private bool _isOrderBookChromeLayoutUpdatePending;
        /// <summary>
        /// Holds the model from Load until the deferred step in Initialize applies its mode state,
        /// then it is cleared.
        /// </summary>
        private OrderBookStateSaveModel _savedState;

        public WpfOrderBookControl(OrderBookAdapter orderBookAdapter)
        {
            // Must run before the SizeChanged subscriptions, because the named XAML elements used
            // there are assigned by InitializeComponent.
            InitializeComponent();

            SubscribeToOrderBookChromeLayoutEvents();
            Loaded += OnLoaded;

            CursorNotificationManager = orderBookAdapter.CursorNotificationManager;

            _orderBookAdapter = orderBookAdapter;

            // Order matters: the renderers manager takes the processors manager and the
            // notification manager as arguments, so both are built first.
            _orderBookProcessorsManager = new OrderBookProcessorsManager(orderBookAdapter);

            _orderBookActionNotificationManager = new OrderBookActionNotificationManager(orderBookAdapter);

            _orderBookRenderersManager = new OrderBookRenderersManager(orderBookAdapter, _orderBookProcessorsManager, _orderBookActionNotificationManager);

            // Each plot gets its own hotkey group from the adapter's hotkey configuration, and all
            // three share the one notification manager.
            orderBookWpfPlot = new(() => new(orderBookAdapter.HotKeysConfiguration.OrderBookHotkeysGroup, orderBookAdapter, _orderBookActionNotificationManager));
            tradeTicksWpfPlot = new(() => new(orderBookAdapter.HotKeysConfiguration.TradeTicksHotkeysGroup, orderBookAdapter, _orderBookActionNotificationManager));
            ticksClusterWpfPlot = new(() => new(orderBookAdapter.HotKeysConfiguration.TicksClusterHotkeysGroup, orderBookAdapter, _orderBookActionNotificationManager));

            wpfPositionProfitPanelControl = new(() =>
            {
                WpfPositionProfitPanelControl c = new();

                // When DataContext is an OrderBookViewModel the panel binds to its profit sub view
                // model; otherwise it inherits the whole DataContext as is.
                if (DataContext is OrderBookViewModel viewModel)
                    c.DataContext = viewModel.OrderBookProfitViewModel;
                else
                    c.DataContext = DataContext;

                return c;
            });
            wpfPositionProfitLineControl = new(() =>
            {
                WpfPositionProfitLineControl c = new();

                if (DataContext is OrderBookViewModel viewModel)
                    c.DataContext = viewModel.OrderBookProfitViewModel;
                else
                    c.DataContext = DataContext;

                return c;
            });
            wpfQuantityPickerControl = new(() =>
            {
                WpfQuantityPickerControl c = new();

                if (DataContext is OrderBookViewModel viewModel)
                    c.DataContext = viewModel.OrderBookQuantityPickerViewModel;
                else
                    c.DataContext = DataContext;

                return c;
            });

            // These services receive this control, so they are built after every Lazy field and
            // manager they may reach through it.
            _orderBookControlInteractionService = new OrderBookControlInteractionService(this, _orderBookAdapter, _orderBookActionNotificationManager);
            _plotSynchronizationService = new PlotSynchronizationService(this, _orderBookAdapter);
            ModeManager = new OrderBookModeManager(this, _orderBookAdapter, _orderBookRenderersManager);

            _orderBookRefreshService = new OrderBookRefreshService(this, _orderBookAdapter, _orderBookProcessorsManager, _orderBookRenderersManager, _orderBookActionNotificationManager);
        }

        /// <summary>
        /// To avoid rejected WPF arrange cycles, we defer ToolsPanel, price-axis,
        /// price-panel-template and push-margin updates out of the sizing pass.
        /// </summary>
        public void ScheduleOrderBookChromeLayoutUpdate()
        {
            // Before Loaded nothing is scheduled; OnLoaded schedules the first pass itself.
            if (!IsLoaded)
                return;

            // Coalescing: if eleven watched elements resize in one layout pass, only the first
            // call queues a callback and the other ten return here.
            if (_isOrderBookChromeLayoutUpdatePending)
                return;

            _isOrderBookChromeLayoutUpdatePending = true;
            // Loaded priority is lower than layout and render, so the chrome update runs after the
            // current sizing pass ends rather than inside it.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
            {
                // The flag is cleared before the layout is applied, so size changes caused by the
                // layout itself can queue one more pass.
                _isOrderBookChromeLayoutUpdatePending = false;
                ApplyOrderBookChromeLayout();
            });
        }
        private void SubscribeToOrderBookChromeLayoutEvents()
        {
            // Repeated calls are no-ops while already subscribed.
            if (_isEventsSubscribed)
                return;

            _isEventsSubscribed = true;

            // Two-panel mode (TopPanel + BottomPanel) can cause WPF to reject the first ScottPlot arrange
            // with "Layout cycle was detected" if tools-panel width sync and price-panel invalidation run
            // synchronously inside the LayoutUpdated pass. Defer these layout side effects and subscribe to
            // resize events that directly affect:
            // - ToolsPanelMargin on the visible/tradable panel;
            // - ScottPlot price-axis rendering width;
            // - ScottPlot price-panel Template sharing inside a freshly initialized plot.
            SizeChanged += OnOrderBookAdapterSizeChanged;
            // The named elements come from the XAML, and each shares the one handler that only
            // schedules the deferred update.
            topTargetPnlLeftHostGrid.SizeChanged += OnOrderBookAdapterSizeChanged;
            bottomTargetPnlLeftHostGrid.SizeChanged += OnOrderBookAdapterSizeChanged;
            topMirrorPnlRoot.SizeChanged += OnOrderBookAdapterSizeChanged;
            bottomMirrorPnlRoot.SizeChanged += OnOrderBookAdapterSizeChanged;
            firstTopRowRectangle.SizeChanged += OnOrderBookAdapterSizeChanged;
            firstBottomRowRectangle.SizeChanged += OnOrderBookAdapterSizeChanged;
            topTargetPnlRoot.SizeChanged += OnOrderBookAdapterSizeChanged;
            bottomTargetPnlRoot.SizeChanged += OnOrderBookAdapterSizeChanged;
            topSourcePnlToolsPanel.SizeChanged += OnOrderBookAdapterSizeChanged;
            bottomSourcePnlToolsPanel.SizeChanged += OnOrderBookAdapterSizeChanged;
        }
        private void UnsubscribeFromOrderBookChromeLayoutEvents()
        {
            if (!_isEventsSubscribed)
                return;

            _isEventsSubscribed = false;

            // Must list the same elements as the subscribe method; an element added there has to
            // be removed here too.
            SizeChanged -= OnOrderBookAdapterSizeChanged;
            topTargetPnlLeftHostGrid.SizeChanged -= OnOrderBookAdapterSizeChanged;
            bottomTargetPnlLeftHostGrid.SizeChanged -= OnOrderBookAdapterSizeChanged;
            topMirrorPnlRoot.SizeChanged -= OnOrderBookAdapterSizeChanged;
            bottomMirrorPnlRoot.SizeChanged -= OnOrderBookAdapterSizeChanged;
            firstTopRowRectangle.SizeChanged -= OnOrderBookAdapterSizeChanged;
            firstBottomRowRectangle.SizeChanged -= OnOrderBookAdapterSizeChanged;
            topTargetPnlRoot.SizeChanged -= OnOrderBookAdapterSizeChanged;
            bottomTargetPnlRoot.SizeChanged -= OnOrderBookAdapterSizeChanged;
            topSourcePnlToolsPanel.SizeChanged -= OnOrderBookAdapterSizeChanged;
            bottomSourcePnlToolsPanel.SizeChanged -= OnOrderBookAdapterSizeChanged;
        }
        private void OnOrderBookAdapterSizeChanged(object sender, SizeChangedEventArgs e)
            => ScheduleOrderBookChromeLayoutUpdate();

        private void ApplyOrderBookChromeLayout()
        {
            // An unloaded or hidden control gets no layout, and this call is not queued again.
            if (!IsLoaded || !IsVisible)
                return;

            bool isPnlHorizontal = _orderBookAdapter.GenericConfiguration.OrderBookPnlStyle == OrderBookPnlStyle.Line;
            // The price panel is pushed down only when the PnL style is Line and the PnL position
            // is Top; every other combination passes a push margin of 0.
            bool shouldPushPricePanelForTopAndBottomPanels = isPnlHorizontal && _orderBookAdapter.GenericConfiguration.OrderBookPnlPosition == OrderBookTradePanelPosition.Top;

            // Stays 0 when neither grid is visible.
            double topPanelHeight = 0;
            if (controlGrid.Visibility == Visibility.Visible)
            {
                topPanelHeight = firstTopRowRectangle.ActualHeight;
                TradingPanelLayoutHelper.ApplyTradingPanelSplitLayout(
                        targetHost: topTargetPnlLeftHostGrid,
                        mirrorHost: topMirrorPnlRightHostGrid,
                        sourcePanel: topSourcePnlToolsPanel,
                        targetRoot: topTargetPnlRoot,
                        mirrorRoot: topMirrorPnlRoot,
                        pushMarginHeight: shouldPushPricePanelForTopAndBottomPanels ? firstTopRowRectangle.ActualHeight : 0);
            }

            if (controlGridBottom.Visibility == Visibility.Visible)
            {
                // When both grids are visible, the bottom row height replaces the top one, so only
                // the bottom value reaches the adapter.
                topPanelHeight = firstBottomRowRectangle.ActualHeight;
                TradingPanelLayoutHelper.ApplyTradingPanelSplitLayout(
                        targetHost: bottomTargetPnlLeftHostGrid,
                        mirrorHost: bottomMirrorPnlRightHostGrid,
                        sourcePanel: bottomSourcePnlToolsPanel,
                        targetRoot: bottomTargetPnlRoot,
                        mirrorRoot: bottomMirrorPnlRoot,
                        pushMarginHeight: shouldPushPricePanelForTopAndBottomPanels ? firstBottomRowRectangle.ActualHeight : 0);
            }

            // Example: Line style with only the top grid visible and a 24-pixel first top row
            // gives 24; any other PnL style gives 0 whatever the heights.
            _orderBookAdapter.PnlLineReservedHeight = (float)(isPnlHorizontal ? topPanelHeight : 0);
        }
        public void Initialize()
        {
            // Runs only once; later calls return at once.
            if (_isInitialized)
                return;

            _isInitialized = true;

            // Applied before the adapter PropertyChanged subscription below, so
            // OnOrderBookAdapterPropertyChanged does not see this change.
            if (_savedState?.OrderBookMode != null)
                _orderBookAdapter.OrderBookMode = _savedState.OrderBookMode.Value;

            _orderBookAdapter.PropertyChanged += OnOrderBookAdapterPropertyChanged;
            _orderBookAdapter.GenericConfiguration.PropertyChanged += OnGenericConfigurationPropertyChanged;
            _orderBookAdapter.ToolsTheme.OrderBookThemeChanged += OnOrderBookThemeChanged;
            _orderBookAdapter.GenericConfiguration.FontSizeChanged += OnFontSizeChanged;
            _orderBookAdapter.GenericConfiguration.TicksFontSizeChanged += OnFontSizeChanged;
            _orderBookAdapter.FontFamilyConfiguration.OrderBookFontFamilyChanged += OnFontSizeChanged;
            _orderBookAdapter.TimeConfiguration.TimeZoneChanged += OnTimeZoneChanged;
            _orderBookActionNotificationManager.PreviewOrdersChanged += OnPreviewOrdersChanged;

            // Refreshes the adapter's display values for the trailing stop, auto take-profit and
            // auto stop-loss before the first render.
            _orderBookAdapter.UpdateDisplayTrailingStopCallbackRate();
            _orderBookAdapter.UpdateDisplayAutoTakeProfitRange();
            _orderBookAdapter.UpdateDisplayAutoStopLossRange();

            // Deferred on the dispatcher so that plot setup runs after the work now in progress on
            // the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                _orderBookAdapter.SharedOrderBookAdapter.OnCenteringOrderBook += OnCenteringPlot;

                // Plot synchronization is set up before ChangeMode applies the mode.
                _plotSynchronizationService.InitializePlotSynchronization();

                // The current mode is applied even though the adapter already reports it.
                ModeManager.ChangeMode(_orderBookAdapter.OrderBookMode);

                // Saved mode state is loaded once after the mode is applied, then dropped so it is
                // never applied again.
                if (_savedState?.OrderBookMode != null)
                {
                    ModeManager.Load(_savedState);
                    _savedState = null;
                }

                // The refresh service starts active only if the control is visible now, and later
                // visibility changes are tracked from this point.
                _orderBookRefreshService.SetActive(IsVisible);
                IsVisibleChanged += OnIsVisibleChanged;
            });
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Refreshing follows visibility at once, while the mode is applied again only later
            // through the dispatcher.
            _orderBookRefreshService.SetActive(IsVisible);

            // Checked again at Loaded priority because visibility can change before the callback
            // runs; the mode is applied only if still visible.
            Dispatcher.BeginInvoke(() =>
            {
                if (!IsVisible)
                    return;

                Dispatcher.InvokeAsync(() => ModeManager.ChangeMode(_orderBookAdapter.OrderBookMode));
            }, DispatcherPriority.Loaded);
        }

        public void Reset(CurrencyPair currencyPair)
        {
            _orderBookRefreshService.Reset(currencyPair);
        }

        /// <summary>
        /// The new DPI goes to the refresh service before the base handler runs.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            _orderBookRefreshService.ApplyDpiChanged(newDpi);

            base.OnDpiChanged(oldDpi, newDpi);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // One-shot handler, removed on first use.
            Loaded -= OnLoaded;

            // Without an OrderBookViewModel the DPI, plot setup and first chrome layout are all
            // skipped.
            if (DataContext is not OrderBookViewModel viewModel)
                return;

            // The initial DPI comes from the visual tree, since OnDpiChanged fires only on later
            // changes.
            DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
            _orderBookRefreshService.ApplyDpiChanged(dpiScale);

            viewModel.InitializePlot(this);

            ScheduleOrderBookChromeLayoutUpdate();
        }

        /// <summary>
        /// Key and mouse enter, leave and move events go only to the interaction service; the base
        /// handler is not called.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
            => _orderBookControlInteractionService.KeyDown(e.Key);
        protected override void OnKeyUp(KeyEventArgs e)
            => _orderBookControlInteractionService.KeyUp(e.Key);

        protected override void OnMouseEnter(MouseEventArgs e)
            => _orderBookControlInteractionService.OnMouseEnter();
        protected override void OnMouseLeave(MouseEventArgs e)
            => _orderBookControlInteractionService.OnMouseLeave();
        protected override void OnMouseMove(MouseEventArgs e)
            => _orderBookControlInteractionService.OnMouseMove(e);
        /// <summary>
        /// Preview mouse events call the base handler first, then the interaction service.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            _orderBookControlInteractionService.OnMouseDown(e);
        }
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            _orderBookControlInteractionService.OnMouseUp(e);
        }
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            // Only the vertical wheel delta is forwarded.
            _orderBookControlInteractionService.OnMouseWheelVertical(e.Delta);
        }

        /// <summary>
        /// Drag events of the grid splitter are forwarded with sender and arguments unchanged.
        /// </summary>
        public void OnGridSplitterDragStarted(object sender, DragStartedEventArgs e)
            => _orderBookControlInteractionService.OnGridSplitterDragStarted(sender, e);
        public void OnGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
            => _orderBookControlInteractionService.OnGridSplitterDragCompleted(sender, e);

        /// <summary>
        /// Leverage is committed when the seek bar drag ends, not on each drag step.
        /// </summary>
        private void ScottPlotSeekBar_DragCompleted(object? sender, DragCompletedEventArgs e)
        {
            if (DataContext is OrderBookViewModel viewModel)
                viewModel.CommitLeverage();
        }

        /// <summary>
        /// Leverage is committed only when Enter or Tab is pressed.
        /// </summary>
        private void leverageTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Tab)
                return;

            (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            if (DataContext is OrderBookViewModel viewModel)
                viewModel.CommitLeverage();
        }

        private void OnOrderBookThemeChanged()
            => _orderBookRefreshService.ApplyThemeChanges();
        private void OnFontSizeChanged()
            => _orderBookRefreshService.ApplyFontChanges();
        private void OnTimeZoneChanged(ApplicationCore.Configurations.TimeZone.TimeZoneChangedParams timeZone)
            => _orderBookRefreshService.ApplyTimeZone();
        private void OnPreviewOrdersChanged()
            => _orderBookRefreshService.ApplyPreviewOrdersChanges();
        private void OnGenericConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
            => _orderBookRefreshService.ApplyGenericConfigPropertyChanged(e);
        private void OnOrderBookAdapterPropertyChanged(object sender, PropertyChangedEventArgs e)
            => _orderBookRefreshService.ApplyAdapterPropertyChanged(e);
        private void OnCenteringPlot()
            => _orderBookRefreshService.ApplyCenterOrderBook();

        /// <summary>
        /// The model is kept for Initialize, which reads its OrderBookMode; Load has to run before
        /// Initialize for that mode to be restored.
        /// </summary>
        public void Load(OrderBookStateSaveModel saveModel)
        {
            _savedState = saveModel;
            _orderBookAdapter.Load(saveModel);
        }
        /// <summary>
        /// The adapter and then the mode manager both write into the same model.
        /// </summary>
        public void Save(OrderBookStateSaveModel saveModel)
        {
            _orderBookAdapter.Save(saveModel);
            ModeManager.Save(saveModel);
        }

        public void Dispose()
        {
            _orderBookControlInteractionService?.Dispose();

            UnsubscribeFromOrderBookChromeLayoutEvents();

            // Removed here as well, for a control disposed before it was ever loaded.
            Loaded -= OnLoaded;

            // Mirrors the subscriptions in Initialize, including the centering handler that was
            // added in its deferred step.
            _orderBookAdapter.PropertyChanged -= OnOrderBookAdapterPropertyChanged;
            _orderBookAdapter.GenericConfiguration.PropertyChanged -= OnGenericConfigurationPropertyChanged;
            _orderBookAdapter.ToolsTheme.OrderBookThemeChanged -= OnOrderBookThemeChanged;
            _orderBookAdapter.GenericConfiguration.FontSizeChanged -= OnFontSizeChanged;
            _orderBookAdapter.GenericConfiguration.TicksFontSizeChanged -= OnFontSizeChanged;
            _orderBookAdapter.FontFamilyConfiguration.OrderBookFontFamilyChanged -= OnFontSizeChanged;
            _orderBookAdapter.TimeConfiguration.TimeZoneChanged -= OnTimeZoneChanged;
            _orderBookAdapter.SharedOrderBookAdapter.OnCenteringOrderBook -= OnCenteringPlot;
            _orderBookActionNotificationManager.PreviewOrdersChanged -= OnPreviewOrdersChanged;

            // The refresh service and processors manager are disposed last, after all event
            // handlers are gone.
            _orderBookRefreshService.Dispose();
            _orderBookProcessorsManager.Dispose();
        }
    }
}
