/*
 * Connects an order-book control's three plots (order book, trade ticks, tick cluster) to incoming
 * book updates, trades, orders, positions, levels and configuration changes. Most public methods
 * return early while the service is inactive, then pass the data to one of three processors with a
 * callback that refreshes the affected plots. Order-book updates and resynchronization go through
 * a rate limiter that allows one refresh per 60 ms window and defers the rest to a one-shot timer.
 * A generation counter lets Reset cancel a deferred refresh. Refresh state is shared with
 * thread-pool timer callbacks, so it is guarded by _refreshLock, and the flags are volatile.
 */
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using JalbeDex.ApplicationCore.Helpers;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;

public class OrderBookRefreshService : IOrderBookRefreshService, ILevelsSubscriber, IAutoLevelsSubscriber, IDisposable
{
    /// <summary>
    /// Owning control whose plots, info buttons, visibility and mode manager this service drives.
    /// </summary>
    private readonly WpfOrderBookControl _parent;
    private readonly OrderBookAdapter _adapter;
    private readonly OrderBookProcessorsManager _processorsManager;
    private readonly OrderBookRenderersManager _renderersManager;
    private readonly OrderBookActionNotificationManager _actionNotificationManager;
    /// <summary>
    /// Created disabled. While a funding level exists it ticks every second, and each tick
    /// re-enqueues funding-level handling.
    /// </summary>
    private readonly System.Threading.Timer _fundingLevelTimer;
    /// <summary>
    /// One-shot timer, armed for the remaining rate-limit window when an order-book refresh has to
    /// be deferred.
    /// </summary>
    private readonly System.Threading.Timer _orderBookRefreshTimer;
    /// <summary>
    /// Environment.TickCount64 value of the last refresh that ran. InvalidateOrderBookSnapshotTimer
    /// sets it back to 0.
    /// </summary>
    private long _lastOrderBookRefreshTick;
    private bool _hasPendingOrderBookRefresh;
    /// <summary>
    /// Incremented by each invalidation. The pending generation records its value when a refresh is
    /// deferred, so a timer that fires after a Reset sees a mismatch and drops the stale refresh.
    /// </summary>
    private int _orderBookRefreshGeneration;
    private int _pendingOrderBookRefreshGeneration;
    /// <summary>
    /// Set only by the plot's snapshot completion delegate and cleared by Reset. Until it is true,
    /// trades are not passed to the trade ticks processor.
    /// </summary>
    private volatile bool _isSnapshotAdded;

    public OrderBookRefreshService(WpfOrderBookControl parent, OrderBookAdapter adapter, OrderBookProcessorsManager orderBookProcessorsManager, OrderBookRenderersManager orderBookRenderersManager, OrderBookActionNotificationManager orderBookActionNotificationManager)
    {
        _parent = parent;
        _adapter = adapter;
        _processorsManager = orderBookProcessorsManager;
        _renderersManager = orderBookRenderersManager;
        _actionNotificationManager = orderBookActionNotificationManager;
        // A due time and period of -1 (infinite) keep both timers idle until Change is called.
        _fundingLevelTimer = new System.Threading.Timer(new TimerCallback(OnFundingLevelTimerElapsed), null, -1, -1);
        _orderBookRefreshTimer = new System.Threading.Timer(new TimerCallback(OnOrderBookRefreshTimerElapsed), null, -1, -1);
    }

    public event EventHandler<EventArgs>? SnapshotAdded;

    public event EventHandler<int>? TradeBatchReceived;

    public event Action? Reactivated;

    /// <summary>
    /// Only an inactive-to-active transition does work: it resynchronizes the book, reapplies
    /// cluster precision and raises Reactivated. Setting the same value again only stores it.
    /// </summary>
    public void SetActive(bool isActive)
    {
        var wasActive = _isActive;
        _isActive = isActive;
        if (!wasActive && isActive)
        {
            ResynchronizeOrderBook();
            _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
            {
                _parent.TicksClusterWpfPlot.TrySetLimits();
                _parent.TicksClusterWpfPlot.Refresh();
            });
            Action? reactivated = Reactivated;
            reactivated?.Invoke();
        }
    }

    public void ResynchronizeOrderBook()
    {
        // The resynchronization callback goes through the rate-limited refresh path rather than
        // refreshing the plot directly.
        _processorsManager.OrderBookProcessor.EnqueueOrderBookResynchronization(delegate()
        {
            RequestOrderBookRefresh();
        });
    }

    public void AddOrderBook(ISymbolOrderBook book)
    {
        // Inside the synchronization callback the adapter receives the book before the plot gets
        // the snapshot, so plot code can read it through the adapter.
        _processorsManager.OrderBookProcessor.EnqueueOrderBookSynchronization(book, delegate
        {
            _adapter.SymbolOrderBook = book;
            _parent.OrderBookWpfPlot.SnapshotAddedAction(book, _parent, delegate()
            {
                // The snapshot flag is raised by the plot's own completion delegate, not by this
                // callback, so trade ticks start flowing only once the plot reports the snapshot
                // as added.
                _isSnapshotAdded = true;
            });

            SnapshotAdded?.Invoke(this, EventArgs.Empty);

            // Marks the info separator for remeasuring on the next ApplyNeededResize.
            _adapter.IsNeededResize = true;
        });
    }

    /// <summary>
    /// Analytics updates are dropped while inactive. Once the processor has handled them, all three
    /// plots are redrawn.
    /// </summary>
    public void RefreshAnalyticsObjects(List<OrderBookMonitoredObject> analyticsObjects)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.OrderBookProcessor.EnqueueHandleAnalytics(analyticsObjects, delegate()
        {
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Once the processor has handled the orders, the draggable order handles are rebuilt before
    /// the plots redraw, so the redraw shows the current handles.
    /// </summary>
    public void RefreshOrders(List<Order> orders)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.OrderBookProcessor.EnqueueHandleOrders(orders, delegate()
        {
            _renderersManager.OrderBookDraggablePlotHandler.UpdateDisplayedOrders();
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    public void RefreshNotExecutedOrders(List<Order> orders)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.OrderBookProcessor.EnqueueHandleNotExecutedOrders(orders, delegate()
        {
            _renderersManager.OrderBookDraggablePlotHandler.UpdateDisplayedOrders();
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Book deltas are dropped while inactive. After the processor applies a delta, the redraw is
    /// throttled by RequestOrderBookRefresh, so a burst of deltas costs at most one plot refresh
    /// per window.
    /// </summary>
    public void RefreshOrderBook(ValueTuple<IEnumerable<ISymbolOrderBookEntry>, IEnumerable<ISymbolOrderBookEntry>> update)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.OrderBookProcessor.EnqueueApplyOrderBookUpdate(update, delegate()
        {
            RequestOrderBookRefresh();
        });
    }

    /// <summary>
    /// Stores the flag on the adapter, queues one immediate funding-level pass, then starts the
    /// one-second timer when a funding level exists or stops it when none does.
    /// </summary>
    public void RefreshFundingLevel(bool hasFundingLevel)
    {
        if (!_isActive)
        {
            return;
        }

        _adapter.HasFundingLevel = hasFundingLevel;

        _processorsManager.OrderBookProcessor.EnqueueHandleFundingLevel(true, delegate()
        {
            _parent.TradeTicksWpfPlot.Refresh();
        });

        if (hasFundingLevel)
        {
            ResetFundingLevelTimer();
        }
        else
        {
            StopFundingLevelTimer();
        }
    }

    /// <summary>
    /// The adapter is reset to the new pair before the timers, processors and plots are cleared.
    /// </summary>
    public void Reset(CurrencyPair currencyPair)
    {
        _adapter.Reset(currencyPair);

        Reset();
    }

    /// <summary>
    /// Stops the timers and bumps the refresh generation first, so no deferred refresh or funding
    /// tick from the previous state runs afterwards. Clearing the snapshot flag keeps trades away
    /// from the trade ticks processor until a new book's snapshot is added. Processor queues are
    /// then reset, with priority, before the plots.
    /// </summary>
    public void Reset()
    {
        StopFundingLevelTimer();
        InvalidateOrderBookSnapshotTimer();

        _isSnapshotAdded = false;

        _processorsManager.OrderBookProcessor.EnqueuePriorityReset();
        _processorsManager.TradeTicksProcessor.EnqueuePriorityReset();
        _processorsManager.TickClusterProcessor.EnqueuePriorityReset();

        _parent.OrderBookWpfPlot.Reset();
        _parent.TradeTicksWpfPlot.Reset();
        _parent.TicksClusterWpfPlot.Reset();
    }

    public void RefreshPositions(List<Position> positions)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.OrderBookProcessor.EnqueueHandlePositions(positions, delegate()
        {
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Unlike most handlers, this one and RefreshAutoLevels run even while inactive. Only the full
    /// levels list reaches the processor.
    /// </summary>
    public void RefreshLevels(List<GenericLevel> levels, List<GenericLevel> newLevels, List<GenericLevel> removedLevels, List<GenericLevel> movedLevels)
    {
        _processorsManager.OrderBookProcessor.EnqueueHandleLevels(levels, delegate()
        {
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
        });
    }

    public void RefreshAutoLevels(List<GenericLevel> levels, List<GenericLevel> newLevels, List<GenericLevel> removedLevels, List<GenericLevel> movedLevels)
    {
        _processorsManager.OrderBookProcessor.EnqueueHandleAutoLevels(levels, delegate()
        {
            _parent.OrderBookWpfPlot.Refresh();
            _parent.TradeTicksWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// A null list is ignored silently, and the inactive check comes after the null check.
    /// </summary>
    public void RefreshTradeTicks(List<GenericTradeResponse> tradeResponses)
    {
        if (tradeResponses == null)
        {
            return;
        }

        if (!_isActive)
        {
            return;
        }

        // TradeBatchReceived carries the batch size and is raised only for non-empty batches.
        if (tradeResponses.Count > 0)
        {
            TradeBatchReceived?.Invoke(this, tradeResponses.Count);
        }

        // Trade ticks need the book snapshot first. The cluster processor below receives every
        // batch regardless, including empty ones.
        if (_isSnapshotAdded)
        {
            _processorsManager.TradeTicksProcessor.EnqueueApplyUpdate(tradeResponses, delegate()
            {
                _parent.TradeTicksWpfPlot.Refresh();
            });
        }

        _processorsManager.TickClusterProcessor.EnqueueApplyUpdate(tradeResponses, delegate()
        {
            // Cluster limits are recomputed before the redraw so that new minutes come into view.
            _parent.TicksClusterWpfPlot.TrySetLimits();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Runs even while inactive. The minute bounds are passed through unchanged, and the cluster
    /// limits are reset once the historical range has been applied.
    /// </summary>
    public void RefreshHistoricalTradeTicks(long firstMinTs, long lastMinTs)
    {
        _processorsManager.TickClusterProcessor.EnqueueApplyHistoricalUpdate(firstMinTs, lastMinTs, delegate()
        {
            _parent.TicksClusterWpfPlot.TrySetLimits();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    public void SyncTradeTicks(long firstMinTs, long lastMinTs)
    {
        _processorsManager.TickClusterProcessor.EnqueueSyncTicks(firstMinTs, lastMinTs, delegate()
        {
            _parent.TicksClusterWpfPlot.TrySetLimits();
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Aggregators offered while inactive are dropped, not queued.
    /// </summary>
    public void AddMinuteAggregator(IMinuteAggregator minuteAggregator)
    {
        if (!_isActive)
        {
            return;
        }

        _processorsManager.TickClusterProcessor.EnqueueAddMinuteAggregator(minuteAggregator);
    }

    /// <summary>
    /// Dispatches on the changed configuration property. Names not listed here are ignored.
    /// </summary>
    public void ApplyGenericConfigPropertyChanged(PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(OrderBookAdapter.GenericConfiguration.IsThousandsReductionEnabled):
            case nameof(OrderBookAdapter.GenericConfiguration.ZerosReductionEnabled):
                // Digit-reduction settings change the labels in all three views, so precision is
                // reapplied in each processor queue.
                _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                _processorsManager.OrderBookProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.OrderBookWpfPlot.Refresh();
                    RenderTimeSep();
                }, false);
                _processorsManager.TradeTicksProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TradeTicksWpfPlot.Refresh();
                });
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.OrderBookPnlStyle):
            case nameof(OrderBookAdapter.GenericConfiguration.PnlBarStyle):
                // PnL styles only change drawing. The plots are redrawn directly, and
                // RenderTimeSep remeasures the separator because PnlBarStyle feeds its width.
                _parent.OrderBookWpfPlot.Refresh();
                _parent.TradeTicksWpfPlot.Refresh();
                _parent.TicksClusterWpfPlot.Refresh();
                RenderTimeSep();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.ShowSlTpPnlBadge):
            case nameof(OrderBookAdapter.GenericConfiguration.SlTpPnlBadgeDisplayMode):
                _parent.OrderBookWpfPlot.Refresh();
                _parent.TradeTicksWpfPlot.Refresh();
                _parent.TicksClusterWpfPlot.Refresh();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.VisibleTickVolumePercent):
            case nameof(OrderBookAdapter.GenericConfiguration.FilteredTickVolumePercent):
                // Volume-percent thresholds are applied synchronously on the plots rather than
                // through the processor queues, and then all three plots redraw.
                _parent.OrderBookWpfPlot.ApplyPrecision();
                _parent.TradeTicksWpfPlot.ApplyPrecision();
                _parent.TicksClusterWpfPlot.ApplyTimeInterval();
                _parent.OrderBookWpfPlot.Refresh();
                _parent.TradeTicksWpfPlot.Refresh();
                _parent.TicksClusterWpfPlot.Refresh();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.BaseDynamicPrecision):
                _adapter.SyncDynamicPrecision();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.UseDynamicPrecision):
                _adapter.SyncDynamicPrecision();
                _processorsManager.TradeTicksProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TradeTicksWpfPlot.Refresh();
                });
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.TradeTickSpacingPercent):
                _parent.OrderBookWpfPlot.Refresh();
                RenderTimeSep();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.ClusterTimeIntervalMinutes):
                // Sub-controls are rebuilt for the new interval only while the control is visible,
                // but the cluster plot redraws either way.
                if (_parent.IsVisible)
                {
                    _parent.ModeManager.SetupSubControls(_adapter.OrderBookMode);
                }

                _parent.TicksClusterWpfPlot.Refresh();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.TrailingStopCallbackRatePercent):
                _adapter.UpdateDisplayTrailingStopCallbackRate();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.AutoTpRangePercent):
            case nameof(OrderBookAdapter.GenericConfiguration.UseAutoTp):
                _adapter.UpdateDisplayAutoTakeProfitRange();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.AutoSlRangePercent):
            case nameof(OrderBookAdapter.GenericConfiguration.UseAutoSl):
                _adapter.UpdateDisplayAutoStopLossRange();
                break;
            case nameof(OrderBookAdapter.GenericConfiguration.FundingLevelShowWithinMinutes):
                // Passes false, unlike the timer and RefreshFundingLevel, which pass true.
                _processorsManager.OrderBookProcessor.EnqueueHandleFundingLevel(false, delegate()
                {
                    _parent.TradeTicksWpfPlot.Refresh();
                });
                break;
        }
    }

    /// <summary>
    /// Dispatches on changed adapter properties. Names not listed here are ignored.
    /// </summary>
    public void ApplyAdapterPropertyChanged(PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(OrderBookAdapter.HighlightedYCoordinate):
                // While preview orders exist, pointer moves refill them and redraw the book plus
                // the plot that shows the OHLC price label. The label plot is refreshed here and
                // in the RulerAbovePrice branch below.
                if (_actionNotificationManager.HasPreviewOrders)
                {
                    _actionNotificationManager.TryFillPreviewOrders();

                    _parent.OrderBookWpfPlot.Refresh();
                    ApplyPreviewOrdersChangesForOhlcPriceLabel();

                    return;
                }

                if (_adapter.RulerStyle == OrderBookRulerStyle.RulerAbovePrice)
                {
                    _parent.OrderBookWpfPlot.Refresh();
                    ApplyPreviewOrdersChangesForOhlcPriceLabel();

                    return;
                }

                _parent.OrderBookWpfPlot.Refresh();
                break;
            case nameof(OrderBookAdapter.Precision):
                // The cluster and trade tick plots apply the new precision at once. The order-book
                // plot applies it only inside its processor callback, after the processor has
                // applied the new precision.
                _parent.TicksClusterWpfPlot.ApplyPrecision();
                _parent.TradeTicksWpfPlot.ApplyPrecision();
                _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                _processorsManager.OrderBookProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.OrderBookWpfPlot.ApplyPrecision();
                    _renderersManager.OrderBookDraggablePlotHandler.UpdateDisplayedOrders();
                    _parent.OrderBookWpfPlot.Refresh();
                    RenderTimeSep();
                }, false);
                // The trade ticks processor still gets a precision pass, with a callback that does
                // nothing.
                _processorsManager.TradeTicksProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                });
                break;
            case nameof(OrderBookAdapter.ClusterTimeInterval):
                _parent.TicksClusterWpfPlot.ApplyTimeInterval();
                _parent.TicksClusterWpfPlot.Refresh();
                break;
            case nameof(OrderBookAdapter.UtcTimeZoneOffset):
                _parent.TicksClusterWpfPlot.ApplyTimeInterval();
                // The time-zone shift is applied through ApplyTimeIntervalOnUi instead of the
                // priority queue, and limits are recomputed before the redraw.
                _processorsManager.TickClusterProcessor.ApplyTimeIntervalOnUi(delegate()
                {
                    _parent.TicksClusterWpfPlot.TrySetLimits();
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                break;
            case nameof(OrderBookAdapter.ClusterVisibleLimit):
                _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                break;
            case nameof(OrderBookAdapter.FilteredTickVolume):
                _processorsManager.TradeTicksProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                break;
            case nameof(OrderBookAdapter.UseDollarMode):
                _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TicksClusterWpfPlot.Refresh();
                });
                _processorsManager.OrderBookProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.OrderBookWpfPlot.Refresh();
                    RenderTimeSep();
                }, true);
                _processorsManager.TradeTicksProcessor.EnqueuePriorityApplyPrecision(delegate()
                {
                    _parent.TradeTicksWpfPlot.Refresh();
                });
                break;
        }
    }

    public void ApplyThemeChanges()
    {
        _parent.OrderBookWpfPlot.ApplyThemeColors();
        _parent.TradeTicksWpfPlot.ApplyThemeColors();
        _parent.TicksClusterWpfPlot.ApplyThemeColors();
    }

    public void ApplyFontChanges()
    {
        _parent.OrderBookWpfPlot.ApplyFontChanges();
        _parent.TradeTicksWpfPlot.ApplyFontChanges();
        _parent.TicksClusterWpfPlot.ApplyFontChanges();

        RenderTimeSep();
    }

    /// <summary>
    /// Only the vertical DPI scale is used, and the same factor goes to all three plots.
    /// </summary>
    public void ApplyDpiChanged(DpiScale dpiScale)
    {
        var scaleFactor = dpiScale.DpiScaleY;

        _parent.OrderBookWpfPlot.Plot.ScaleFactor = scaleFactor;
        _parent.TradeTicksWpfPlot.Plot.ScaleFactor = scaleFactor;
        _parent.TicksClusterWpfPlot.Plot.ScaleFactor = scaleFactor;
    }

    public void ApplyPreviewOrdersChanges()
    {
        _parent.OrderBookWpfPlot.Refresh();
        _parent.TradeTicksWpfPlot.Refresh();
        _parent.TicksClusterWpfPlot.Refresh();
    }

    /// <summary>
    /// Skipped while the control is hidden, so centering waits for the next call made while it is
    /// visible.
    /// </summary>
    public void ApplyCenterOrderBook()
    {
        if (!_parent.IsVisible)
        {
            return;
        }

        _parent.OrderBookWpfPlot.ApplyPrecision();
        _parent.OrderBookWpfPlot.Refresh();
    }

    public void ApplyTimeZone()
    {
        _processorsManager.TickClusterProcessor.EnqueuePriorityApplyPrecision(delegate()
        {
            _parent.TicksClusterWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Throttles order-book redraws to one per 60 ms window. Repeated deferred requests only re-arm
    /// the same timer and keep a single pending flag, so a burst collapses into one refresh. For
    /// example, if TryAcquire refuses and reports a remainingMs of 25, the timer fires once after
    /// 25 ms.
    /// </summary>
    private void RequestOrderBookRefresh()
    {
        using (_refreshLock.EnterScope())
        {
            var environmentTickCount = Environment.TickCount64;
            var refreshWindowMs = 60;

            if (RateLimitHelper.TryAcquire(_lastOrderBookRefreshTick, environmentTickCount, refreshWindowMs, out var remainingMs))
            {
                // An immediate refresh cancels any armed timer and clears the pending flag, so a
                // deferred refresh does not repeat right after this one.
                _orderBookRefreshTimer.Change(-1, -1);

                _hasPendingOrderBookRefresh = false;

                _lastOrderBookRefreshTick = environmentTickCount;
                // The redraw runs while the lock is held on this path, and outside it on the timer
                // path.
                RefreshOrderBookPlot();
            }
            else
            {
                _hasPendingOrderBookRefresh = true;
                // Tags the deferred refresh with the current generation so that an invalidation in
                // between can be detected.
                _pendingOrderBookRefreshGeneration = _orderBookRefreshGeneration;

                _orderBookRefreshTimer.Change(remainingMs, -1);
            }
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread. The checks happen under the lock, and the redraw runs after
    /// the lock is released.
    /// </summary>
    private void OnOrderBookRefreshTimerElapsed(object? state)
    {
        using (_refreshLock.EnterScope())
        {
            if (!_hasPendingOrderBookRefresh)
            {
                return;
            }

            // A Reset happened after this refresh was deferred, so it is discarded.
            if (_pendingOrderBookRefreshGeneration != _orderBookRefreshGeneration)
            {
                _hasPendingOrderBookRefresh = false;
                return;
            }

            _hasPendingOrderBookRefresh = false;
            _lastOrderBookRefreshTick = Environment.TickCount64;
        }
        RefreshOrderBookPlot();
    }

    /// <summary>
    /// Redraws the order-book plot, then remeasures the separator if a resize was flagged.
    /// </summary>
    private void RefreshOrderBookPlot()
    {
        _parent.OrderBookWpfPlot.Refresh();
        ApplyNeededResize();
    }


    /// <summary>
    /// Bumping the generation also voids a timer callback that has already fired but is still
    /// waiting for the lock. Setting the last tick to 0 means the next request is measured from a
    /// start of zero.
    /// </summary>
    private void InvalidateOrderBookSnapshotTimer()
    {
        using (_refreshLock.EnterScope())
        {
            _orderBookRefreshGeneration++;

            _orderBookRefreshTimer.Change(-1, -1);

            _hasPendingOrderBookRefresh = false;

            _lastOrderBookRefreshTick = 0;
        }
    }

    /// <summary>
    /// Forces a separator remeasure even when no resize was flagged.
    /// </summary>
    private void RenderTimeSep()
    {
        _adapter.IsNeededResize = true;
        ApplyNeededResize();
    }

    private void ApplyNeededResize()
    {
        // When the control is hidden the flag stays set, so the remeasure happens on a later call
        // once it is visible.
        if (!_adapter.IsNeededResize || !_parent.IsVisible)
        {
            return;
        }

        // The base width is 6 when the PnL bar sits over the price and 24 otherwise, plus 12 and
        // the two measured texts. For example, with OverPrice and texts measuring 40 and 30, the
        // result is 6 + 12 + 40 + 30 = 88.
        var width = _adapter.GenericConfiguration.PnlBarStyle == OrderBookPnlBarStyle.OverPrice ? 6 : 24;
        // The paint is read here, before the work is queued. The processor callback measures with
        // this same instance.
        var paint = _adapter.OrderBookPalette.TextPaintGeneric;

        _processorsManager.OrderBookProcessor.EnqueueGetMaxStringValues(delegate ((string leftBarText, string rightBarText) result)
        {
            var rightOffsetWidth = RendererUtilities.Measure(paint, result.rightBarText).Width;
            var leftOffsetWidth = RendererUtilities.Measure(paint, result.leftBarText).Width;

            var separatorMinWidth = width + 12 + rightOffsetWidth + leftOffsetWidth;

            // MinWidth belongs to WPF elements, so it is set through the main thread. The resize
            // flag is cleared right after that update is scheduled, without waiting for it to run.
            Executor.UseMainThread(delegate
            {
                _parent.LowerInfoTextButton.MinWidth = separatorMinWidth;
                _parent.TopInfoTextButton.MinWidth = separatorMinWidth;
            });

            _adapter.IsNeededResize = false;
        });
    }

    /// <summary>
    /// In TicksHidden mode the price label appears on the cluster plot. In every other mode it
    /// appears on the trade ticks plot.
    /// </summary>
    private void ApplyPreviewOrdersChangesForOhlcPriceLabel()
    {
        if (_adapter.OrderBookMode == OrderBookMode.TicksHidden)
        {
            _parent.TicksClusterWpfPlot.Refresh();
        }
        else
        {
            _parent.TradeTicksWpfPlot.Refresh();
        }
    }

    private void ResetFundingLevelTimer()
    {
        // A one-second due time and period, so the first tick comes a second after the call.
        _fundingLevelTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    private void StopFundingLevelTimer()
    {
        _fundingLevelTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void OnFundingLevelTimerElapsed(object? state)
    {
        _processorsManager.OrderBookProcessor.EnqueueHandleFundingLevel(true, delegate()
        {
            _parent.TradeTicksWpfPlot.Refresh();
        });
    }

    /// <summary>
    /// Marks the service inactive first, so the methods that check _isActive stop queueing work.
    /// Exceptions from disposing the timers are swallowed.
    /// </summary>
    public void Dispose()
    {
        _isActive = false;

        try { _fundingLevelTimer.Dispose(); } catch { }
        try { _orderBookRefreshTimer.Dispose(); } catch { }
    }


    /// <summary>
    /// Guards the refresh tick, the pending flag, both generation counters and the refresh timer's
    /// rearming.
    /// </summary>
    private readonly Lock _refreshLock = new Lock();
    /// <summary>
    /// Starts as true. It is volatile because it is read by every guarded entry point and written
    /// by SetActive and Dispose.
    /// </summary>
    private volatile bool _isActive = true;
}
