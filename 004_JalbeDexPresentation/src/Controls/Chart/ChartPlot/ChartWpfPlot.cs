/*
 * Hosts a ScottPlot candlestick chart in WPF and owns its view logic: axis limit rules, initial
 * and pane-aware Y fitting, following the newest candle, crosshair snapping and syncing, throttled
 * redraws, and mouse-driven axis, pane, order and drawing interaction. The constructor installs
 * the axis rules and input handlers. ChartInitialize then rebuilds the plottable list and view for
 * a new candle list on the main thread. After that, ChartAppendOrUpdate and ChartPrepend change
 * Ohlcs in place. Programmatic axis moves set isRangeResizing so that RenderAxisLimitsChanged does
 * not treat them as user pans, and the distanceTo* fields hold the margins kept while
 * auto-scrolling.
 */
using JalbeDex.ApplicationCore.Configurations.TimeZone;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartPlot.Setup.Crosshair;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using JalbeDex.Presentation.Controls.Chart.ChartSouces;
using JalbeDex.Presentation.Controls.Chart.ChartState;
using JalbeDex.Presentation.Controls.Chart.ChartStatusInformation;
using JalbeDex.Presentation.Controls.Chart.ChartSync;
using JalbeDex.Presentation.Controls.Chart.DrawingPlottables;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.Plottables;
using ScottPlot.TickGenerators;
using ScottPlot.WPF;
using SkiaSharp;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;

namespace JalbeDex.Presentation.Controls.Chart.ChartPlot;

/// <summary>
/// Wpf chart control. Nearly all setup logic and behavior is in this class
/// </summary>
public sealed class ChartWpfPlot : WpfPlot, IChartWpfPlot, IDisposable
{
    #region Fields

    /// <summary>
    /// Fitted view limits. The Y pair is rewritten by the fit methods; the X pair is written only
    /// while IsInitialLimitsSaved is still false.
    /// </summary>
    double initialYMin, initialYMax, initialXMin, initialXMax;
    /// <summary>
    /// Set by StoreCurrentViewRange when ChartInitialize sees a new symbol, and cleared when it
    /// does not; RestoreStoredViewRange does nothing while it is null.
    /// </summary>
    CurrentHistoricalRange? storedRange;
    /// <summary>
    /// Raised when a pane-aware refit is asked for before the control has a usable height;
    /// OnSizeChanged runs the refit again once IsLayoutReady turns true.
    /// </summary>
    bool isPaneYRefitPending;

    private readonly Crosshair crosshair;
    /// <summary>
    /// Candle list shown by the chart. ChartInitialize swaps the whole list; ChartAppendOrUpdate
    /// and ChartPrepend insert into it in sorted order, and code here indexes it as oldest first
    /// and newest last.
    /// </summary>
    public List<VolumedOHLC>? Ohlcs;
    public ChartStatusInfo? ChartStatusInfo;
    public bool IsCrosshairSyncEnabledInConfiguration = false;
    public readonly ChartInteraction ChartInteraction;
    /// <summary>
    /// Limits the reachable X/Y area; its bounds are recomputed from the data by
    /// UpdateAxisLimitRules and SaveRangesLimits.
    /// </summary>
    readonly MaximumBoundary xLimitsRule;
    /// <summary>
    /// Caps how far the user can zoom out: 3 times the data X span and 15 times the data Y span, as
    /// set by the same two methods.
    /// </summary>
    readonly MaximumSpan maximumSpanRule;
    readonly MinimumSpan minimumSpanRule;
    private readonly ChartPalette chartPalette;
    /// <summary>
    /// Together with lastInterval, this lets ChartInitialize tell a symbol change or interval
    /// change apart from a plain reload of the same series.
    /// </summary>
    CurrencyPair? lastCurrencyPair;
    Interval? lastInterval;
    Color backgroundTextColor;
    /// <summary>
    /// OADate threshold 40 average candle widths right of the earliest candle; once the left edge
    /// of the view reaches it, more history is requested.
    /// </summary>
    double minPlottableDate;
    /// <summary>
    /// Mouse position from the previous MouseMoved call, passed with the new one to MoveFigureTo so
    /// a dragged drawing moves by the difference.
    /// </summary>
    Coordinates lastMouseCoordinate;
    bool isMouseDown;
    private readonly ChartAdapter chartAdapter;
    /// <summary>
    /// Set while the user drags on the X or Y axis strip; the two flags are reset together in
    /// AxisScalingMouseUp.
    /// </summary>
    bool isScalingXAxis;
    bool isScalingYAxis;
    /// <summary>
    /// Reset to the current point on every scaling move, so each move scales by the distance since
    /// the last event, not since the press.
    /// </summary>
    Point axisRangesMouseSettingsStartPosition = new Point();
    public bool IsInitialLimitsSaved;
    /// <summary>
    /// True only while the double-click handler runs, so the axis scaling handlers ignore the
    /// clicks that make up a double-click.
    /// </summary>
    bool isTimeExtending;
    bool isHovered;
    /// <summary>
    /// One-shot marker set just before a programmatic axis change; the next RenderAxisLimitsChanged
    /// clears it and skips the user-pan bookkeeping for that change.
    /// </summary>
    bool isRangeResizing;
    /// <summary>
    /// Gap in OADate days between the newest candle and the right edge; ScrollToLatestCandle keeps
    /// it when following live data. Null until it is first captured.
    /// </summary>
    double? distanceToRightLimit = null;
    /// <summary>
    /// Price gaps between the newest candle's high/low and the top/bottom of the view, kept by
    /// TryGetFollowYRange while the view follows new prices.
    /// </summary>
    double? distanceToTopLimit = null;
    double? distanceToBottomLimit = null;
    /// <summary>
    /// X range from the last RenderAxisLimitsChanged, used to tell an actual horizontal pan from a
    /// Y-only change.
    /// </summary>
    double? lastXMin = null;
    double? lastXMax = null;
    Annotation? backgroundPlottableBottom;
    Annotation? backgroundPlottableTop;
    /// <summary>
    /// Background-priority timer that redraws once a second while the crosshair time-remaining
    /// display is enabled.
    /// </summary>
    DispatcherTimer? timeRemainingTimer;
    /// <summary>
    /// One-shot thread-pool timer that performs the trailing refresh when RequestRefresh was
    /// throttled; created disarmed in the constructor.
    /// </summary>
    private readonly Timer refreshTimer;
    private long lastRefreshTick;
    private bool refreshPending;
    /// <summary>
    /// Incremented by ResetRefreshGen on each data swap. A delayed refresh whose refreshPendingGen
    /// no longer matches is dropped.
    /// </summary>
    private int refreshGen;
    private int refreshPendingGen;
    private IDrawingLockUiParent? drwLockUiParent;
    /// <summary>
    /// Reference size for the background symbol text; the fonts scale by the smaller of width/1200
    /// and height/800.
    /// </summary>
    const double backgroundLabelReferenceWidth = 1200;
    const double backgroundLabelReferenceHeight = 800;
    /// <summary>
    /// Number of newest candles put into view by the initial fit.
    /// </summary>
    const int initialVisibleCandles = 450;
    const float backgroundLabelTopReferenceFontSize = 102f;
    const float backgroundLabelBottomReferenceFontSize = 60f;
    private PaneIndicatorOverlay? paneIndicatorOverlay;
    public double CrossX;
    public double CrossY;
    public string? CrossXText;
    public string? CrossYText;
    public bool CrosshairVisible;
    private ViewerCrosshairPlottable? crosshairLabels;
    private bool isOrderDragActive;
    /// <summary>
    /// Each wheel notch multiplies the visible span by 1/1.1, so one notch forward zooms in by
    /// about 9%.
    /// </summary>
    const double wheelZoomStep = 1.1;
    private bool wasMouseDown;
    /// <summary>
    /// Pixel tolerance above and below a pane band's top edge inside which a press starts a pane
    /// resize.
    /// </summary>
    const float PaneBorderResizeMarginPx = 4f;
    /// <summary>
    /// Indicator whose pane band is being dragged; non-null marks an active pane drag for
    /// MouseMoved and HandleMouseUp.
    /// </summary>
    private AbstractIndicator? paneDragOwner;
    private DragMode paneDragMode;
    private float paneDragStartY;
    /// <summary>
    /// Band height and Y range captured at drag start; every move computes from these snapshots, so
    /// the result depends only on total mouse travel.
    /// </summary>
    private int paneDragResizeStartHeight;
    private double paneDragMinStartLower;
    private double paneDragMinStartUpper;
    /// <summary>
    /// Mirrors whether ChartInteraction's user processor is on, so the enable/disable calls are
    /// issued only on a real change.
    /// </summary>
    public bool IsBaseActionsEnabled = true;
    /// <summary>
    /// -1 means the whole hovered drawing is targeted; a value of 0 or more is the index of the
    /// control point being dragged.
    /// </summary>
    int mouseOverPointIndex = -1;
    /// <summary>
    /// Time of the last user-driven axis change; auto-scroll waits 2 seconds after it.
    /// </summary>
    private DateTime lastAutoScrollActivityUtc = DateTime.MinValue;
    /// <summary>
    /// Cleared by manual Y zoom or by the wheel over the plot, and set again by the fit methods;
    /// PreRenderAutoscaleY acts only while it is true.
    /// </summary>
    bool isYAutoscale = true;
    /// <summary>
    /// Guards the refresh throttling fields, which are touched on the UI thread and on the refresh
    /// timer's thread-pool thread.
    /// </summary>
    private readonly object renderGateLock = new object();
    /// <summary>
    /// Sorted OADate X values of Ohlcs for the crosshair binary search; filled on demand by
    /// GetOhlcXValues.
    /// </summary>
    private double[] cachedOhlcsForStatusInfo = Array.Empty<double>();

    #endregion

    #region Properties

    public Crosshair Crosshair => crosshair;
    public CustomCandlestickPlot? CandlestickPlot { get; private set; }
    /// <summary>
    /// Timestamps of the newest and oldest candle; the scroll and fit math uses Latest as the right
    /// anchor.
    /// </summary>
    public DateTime Latest { get; private set; }
    public DateTime Earliest { get; private set; }
    public bool IsCrosshairDateVisible { get; set; }
    public int MouseOverPlottableIndex { get; set; }
    public double LastOhlcValue { get; set; }
    public Coordinates LastMouseCoordinates { get; private set; } = Coordinates.Origin;
    public bool SnapDrawingsToExtremums { get; set; }
    /// <summary>
    /// True from the moment IsDataRequired reports a need for history until ChartPrepend handles
    /// the answer, so only one request is outstanding.
    /// </summary>
    private bool IsDataRequiredFlag { get; set; }
    private Interval? CurrentInterval { get; set; }
    private CurrencyPair CurrencyPair { get; set; } = null!;
    public bool IsHovered => isHovered;
    /// <summary>
    /// Raised from RenderAxisLimitsChanged when the view has scrolled left past minPlottableDate
    /// and no history request is pending.
    /// </summary>
    public event EventHandler<EventArgs>? ProxyAxisLimitsChanged;

    #endregion

    #region Pane-aware Y fitting

    /// <summary>
    /// Reports whether any pane indicator currently takes vertical space, which decides whether a
    /// refit has to wait for layout.
    /// </summary>
    private bool HasVisiblePaneIndicators()
    {
        if (CandlestickPlot == null)
            return false;
        foreach (AbstractIndicator indicator in CandlestickPlot.Indicators)
        {
            if (indicator.IsPaneIndicator && indicator.PaneBandHeight > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The layout counts as ready once ScottPlot has rendered a data area with height, or, before
    /// the first render, once the control is taller than 50 units.
    /// </summary>
    private bool IsLayoutReady()
    {
        if (Plot.LastRender.DataRect.Height > 0f)
            return true;
        return ActualHeight > 50;
    }

    /// <summary>
    /// Ratio of the height occupied by pane indicator bands to the remaining price area.
    /// Used to extend the lower Y limit so that candles are not covered by the panes.
    /// </summary>
    private double GetPaneReserveRatio()
    {
        // Returns 0 when nothing needs reserving, so callers can skip the adjustment.
        if (CandlestickPlot == null)
            return 0;
        float totalBandHeight = 0f;
        int paneCount = 0;
        foreach (AbstractIndicator indicator in CandlestickPlot.Indicators)
        {
            if (indicator.IsPaneIndicator)
            {
                totalBandHeight += indicator.PaneBandHeight;
                paneCount++;
            }
        }
        if (paneCount == 0 || totalBandHeight <= 0f)
            return 0;
        // Adds 4 pixels per pane for the gap between bands.
        totalBandHeight += paneCount * 4f;
        // Example: two panes of 100 px give 208 px; with a 608 px data area the ratio is 208/400 =
        // 0.52, and lowering yMin by 0.52 of the span leaves candles exactly the top 400/608 of
        // the plot.
        float dataHeight = (float)Plot.LastRender.DataRect.Height;
        if (dataHeight <= 0f)
            dataHeight = (float)((ActualHeight - 30) * Plot.ScaleFactor);
        // When the bands fill nearly all of the area, no reserve is applied instead of dividing by
        // a tiny or negative remainder.
        if (dataHeight <= totalBandHeight + 1f)
            return 0;
        return totalBandHeight / (dataHeight - totalBandHeight);
    }

    /// <summary>
    /// Refits only the Y axis to the candles in the current X range with 20% padding plus the pane
    /// reserve, then records the result as the initial Y and as the follow margins.
    /// </summary>
    public void ApplyPaneAwareYRefit()
    {
        if (CandlestickPlot == null || Ohlcs == null || Ohlcs.Count == 0)
            return;
        // Without layout the reserve ratio would be based on a guessed height, so the refit is
        // deferred to OnSizeChanged.
        if (HasVisiblePaneIndicators() && !IsLayoutReady())
        {
            isPaneYRefitPending = true;
            return;
        }
        isPaneYRefitPending = false;
        double xMin = Plot.Axes.Bottom.Range.Min;
        double xMax = Plot.Axes.Bottom.Range.Max;
        CoordinateRange yRange = CandlestickPlot.GetLimitsY(xMin, xMax);
        // A flat or empty price range in view leaves the axis untouched.
        if (yRange.Max <= yRange.Min)
            return;
        // Example: visible prices 100..110 give 2 of padding, so 98..112; with a pane ratio of 0.5
        // the span 14 lowers yMin by 7 to 91.
        double padding = (yRange.Max - yRange.Min) * 0.2;
        double yMin = yRange.Min - padding;
        double yMax = yRange.Max + padding;
        double paneRatio = GetPaneReserveRatio();
        if (paneRatio > 0)
        {
            double span = yMax - yMin;
            yMin -= span * paneRatio;
        }
        // Marks the change as programmatic and pauses user input processing so the assignment is
        // not handled as a user pan.
        isRangeResizing = true;
        ChartInteraction.DisableUserProcessor();
        Plot.Axes.Right.Range.Min = yMin;
        Plot.Axes.Right.Range.Max = yMax;
        ChartInteraction.EnableUserProcessor();
        initialYMin = yMin;
        initialYMax = yMax;
        // The follow margins are taken from the new range, so auto-scroll keeps the candle where
        // this fit placed it.
        CaptureYLimitDistances();
        Refresh();
    }

    private void UpdateTimeZone(TimeZoneInfo timeZone)
    {
        // Replaces both tick generators. Price labels are rounded to the decimals implied by the
        // pair's tick size; time labels are converted from UTC into the chosen zone.
        Plot.Axes.Right.TickGenerator = new NumericAutomatic
        {
            LabelFormatter = value => Math.Round(value, TradeUtilities.GetEffectiveDecimalPlaces(CurrencyPair.TickSize)).ToChartDisplayString(chartAdapter.ChartGenericConfiguration.PrecisionShortenFromEnabled, chartAdapter.ChartGenericConfiguration.PrecisionShortenFrom)
        };
        Plot.Axes.Bottom.TickGenerator = new DateTimeAutomatic
        {
            LabelFormatter = dateTime =>
            {
                DateTime local = ExchangeUtils.FromUtc(dateTime, timeZone);
                // A label that falls exactly on local midnight shows the date instead of a time.
                if (local.Hour == 0 && local.Minute == 0 && local.Second == 0)
                    return local.ToShortDateString();
                if (local.Second <= 0)
                    return local.ToString("");
                return local.ToString("");
            }
        };
    }

    /// <summary>
    /// Shows the newest 450 candles (or fewer if the series is shorter), with an empty margin of 45
    /// candle widths to the right of the latest candle, and fits Y with padding and pane reserve.
    /// </summary>
    private void FitInitialViewRange()
    {
        if (CandlestickPlot == null || Ohlcs == null || Ohlcs.Count == 0)
            return;
        int visibleCount = Math.Min(initialVisibleCandles, Ohlcs.Count);
        int firstIndex = Ohlcs.Count - visibleCount;
        double candleWidth = GetCandleWidthDays();
        double xMin = Ohlcs[firstIndex].DateTime.ToOADate();
        // Example: with 1-minute candles one width is 1/1440 day, so the right margin is 45
        // minutes of empty space.
        double xMax = Latest.ToOADate() + candleWidth * 45;
        CoordinateRange yRange = CandlestickPlot.GetLimitsY(xMin, xMax);
        if (yRange.Max <= yRange.Min)
            return;
        double padding = (yRange.Max - yRange.Min) * 0.2;
        double yMin = yRange.Min - padding;
        double yMax = yRange.Max + padding;
        double paneRatio = GetPaneReserveRatio();
        if (paneRatio > 0)
        {
            double span = yMax - yMin;
            yMin -= span * paneRatio;
        }
        isRangeResizing = true;
        ChartInteraction.DisableUserProcessor();
        Plot.Axes.Bottom.Range.Min = xMin;
        Plot.Axes.Bottom.Range.Max = xMax;
        Plot.Axes.Right.Range.Min = yMin;
        Plot.Axes.Right.Range.Max = yMax;
        ChartInteraction.EnableUserProcessor();
        // A full fit turns Y autoscaling back on and re-captures both follow distances from the
        // new view.
        isYAutoscale = true;
        CaptureYLimitDistances();
        CaptureRightLimitDistance();
        Refresh();
    }

    /// <summary>
    /// Hooked to PreRenderLock, so Y is refitted to the visible candles right before each render
    /// while autoscale is active and enabled in configuration.
    /// </summary>
    private void PreRenderAutoscaleY(object? sender, EventArgs e)
    {
        if (!isYAutoscale)
            return;
        if (!chartAdapter.ChartGenericConfiguration.AutoScaleY)
            return;
        if (CandlestickPlot == null || Ohlcs == null || Ohlcs.Count == 0)
            return;
        double xMin = Plot.Axes.Bottom.Range.Min;
        double xMax = Plot.Axes.Bottom.Range.Max;
        CoordinateRange yRange = CandlestickPlot.GetLimitsY(xMin, xMax);
        if (yRange.Max <= yRange.Min)
            return;
        // Uses 10% padding, half of the one-shot fits. The range is set inside the render pass, so
        // isRangeResizing is not involved.
        double padding = (yRange.Max - yRange.Min) * 0.1;
        double yMin = yRange.Min - padding;
        double yMax = yRange.Max + padding;
        double paneRatio = GetPaneReserveRatio();
        if (paneRatio > 0)
        {
            double span = yMax - yMin;
            yMin -= span * paneRatio;
        }
        Plot.Axes.Right.Range.Min = yMin;
        Plot.Axes.Right.Range.Max = yMax;
    }

    /// <summary>
    /// Keeps the current X and Y spans and the last close so the next symbol can open with the same
    /// zoom level.
    /// </summary>
    private void StoreCurrentViewRange()
    {
        if (CandlestickPlot == null)
            return;
        AxisManager axes = Plot.Axes;
        double xSpan = axes.Bottom.Range.Span;
        double ySpan = axes.Right.Range.Span;
        storedRange = new CurrentHistoricalRange(xSpan, ySpan, LastOhlcValue);
    }

    /// <summary>
    /// Only the stored X span is used. The view is placed so the newest candle sits 80% of the way
    /// across, and Y is fitted to that window.
    /// </summary>
    private void RestoreStoredViewRange()
    {
        if (CandlestickPlot == null)
            return;
        if (!storedRange.HasValue)
            return;
        var (xSpan, _, _) = storedRange.Value;
        double latestX = Latest.ToOADate();
        // Example: a stored span of 1.0 day gives latest-0.8 to latest+0.2.
        double xMin = latestX - xSpan * 0.8;
        double xMax = latestX + xSpan * (1 - 0.8);
        CoordinateRange yRange = CandlestickPlot.GetLimitsY(xMin, xMax);
        if (yRange.Max <= yRange.Min)
            return;
        double low = yRange.Min;
        double high = yRange.Max;
        double center = (low + high) / 2;
        double padding = (high - low) * 0.2;
        // Center minus half the range is the low, so this comes out as low minus 20% and high plus
        // 20% of the visible range.
        double yMin = center - (high - low) / 2 - padding;
        double yMax = center + (high - low) / 2 + padding;
        double paneRatio = GetPaneReserveRatio();
        if (paneRatio > 0)
        {
            double span = yMax - yMin;
            yMin -= span * paneRatio;
        }
        isRangeResizing = true;
        ChartInteraction.DisableUserProcessor();
        Plot.Axes.Right.Range.Min = yMin;
        Plot.Axes.Right.Range.Max = yMax;
        Plot.Axes.Bottom.Range.Min = xMin;
        Plot.Axes.Bottom.Range.Max = xMax;
        ChartInteraction.EnableUserProcessor();
        Refresh();
    }

    /// <summary>
    /// Shifts the X window so the newest candle keeps distanceToRightLimit to the right edge
    /// without changing the zoom, and moves Y when asked and needed. Redrawing is left to the
    /// caller.
    /// </summary>
    private void ScrollToLatestCandle(bool adjustY)
    {
        if (CandlestickPlot == null || Ohlcs.Count == 0)
            return;
        double xSpan = Plot.Axes.Bottom.Range.Span;
        double latestX = Latest.ToOADate();
        double currentMax = Plot.Axes.Bottom.Range.Max;
        if (!distanceToRightLimit.HasValue)
            distanceToRightLimit = currentMax - latestX;
        double newMax = latestX + distanceToRightLimit.Value;
        double newMin = newMax - xSpan;
        // Shifts smaller than this are treated as no change, so repeated updates of the same
        // candle do not keep rewriting the axis.
        double tolerance = Math.Max(GetCandleIntervalDays() * 1e-10, 1e-15);
        bool moveX = Math.Abs(Plot.Axes.Bottom.Range.Min - newMin) > tolerance || Math.Abs(Plot.Axes.Bottom.Range.Max - newMax) > tolerance;
        double yMin = 0;
        double yMax = 0;
        // The Y shift is computed only when the caller allows it; ChartAppendOrUpdate allows it
        // only if the previous last candle was fully in view.
        bool moveY = adjustY && TryGetFollowYRange(out yMin, out yMax);
        if (!moveX && !moveY)
            return;
        isRangeResizing = true;
        ChartInteraction.DisableUserProcessor();
        if (moveX)
        {
            Plot.Axes.Bottom.Range.Min = newMin;
            Plot.Axes.Bottom.Range.Max = newMax;
        }
        if (moveY)
        {
            Plot.Axes.Right.Range.Min = yMin;
            Plot.Axes.Right.Range.Max = yMax;
        }
        ChartInteraction.EnableUserProcessor();
    }

    /// <summary>
    /// Slides the Y window, keeping its span, until the last candle's high is at least topDistance
    /// below the top and its low at least bottomDistance above the bottom. Returns false when no
    /// meaningful shift is needed.
    /// </summary>
    private bool TryGetFollowYRange(out double yMin, out double yMax)
    {
        yMin = 0;
        yMax = 0;
        if (CandlestickPlot == null || Ohlcs.Count == 0)
            return false;
        VolumedOHLC lastCandle = Ohlcs[^1];
        double currentMin = Plot.Axes.Right.Range.Min;
        double currentMax = Plot.Axes.Right.Range.Max;
        double span = currentMax - currentMin;
        if (span <= double.Epsilon)
            return false;
        // Missing or negative margins fall back to 20% of the current span.
        double topDistance = distanceToTopLimit ?? span * 0.2;
        double bottomDistance = distanceToBottomLimit ?? span * 0.2;
        if (topDistance < 0)
            topDistance = span * 0.2;
        if (bottomDistance < 0)
            bottomDistance = span * 0.2;
        // Threshold and minimum shift scale with tick size and span, so sub-tick noise neither
        // triggers nor counts as a move.
        double threshold = Math.Max((double)CurrencyPair.TickSize * 2, span * 1e-07);
        double minShift = Math.Max((double)CurrencyPair.TickSize, span * 1e-08);
        yMin = currentMin;
        yMax = currentMax;
        // At most three passes, because a shift made for the high can push the low out and the
        // reverse. Example: view 100..120, topDistance 4, high 118 lands above 116, so the window
        // moves by 2 to 102..122.
        for (int i = 0; i < 3; i++)
        {
            bool shifted = false;
            if (lastCandle.High > yMax - topDistance + threshold)
            {
                double shift = lastCandle.High - (yMax - topDistance);
                yMin += shift;
                yMax += shift;
                shifted = true;
            }
            if (lastCandle.Low < yMin + bottomDistance - threshold)
            {
                double shift = lastCandle.Low - (yMin + bottomDistance);
                yMin += shift;
                yMax += shift;
                shifted = true;
            }
            if (!shifted)
                break;
        }
        if (Math.Abs(yMin - currentMin) < minShift && Math.Abs(yMax - currentMax) < minShift)
            return false;
        return true;
    }

    /// <summary>
    /// Y tolerance is at least one tick, or a tiny fraction of the span for very wide ranges.
    /// </summary>
    private double GetYTolerance()
    {
        double span = Plot.Axes.Right.Range.Span;
        return Math.Max((double)CurrencyPair.TickSize, span * 1e-09);
    }

    /// <summary>
    /// True when both the high and the low lie inside the visible Y range, allowing the tolerance
    /// at each edge.
    /// </summary>
    private bool IsCandleWithinYRange(double high, double low)
    {
        double min = Plot.Axes.Right.Range.Min;
        double max = Plot.Axes.Right.Range.Max;
        double tolerance = Math.Max(GetYTolerance(), (max - min) * 1e-12);
        return max >= high - tolerance && min <= low + tolerance;
    }

    /// <summary>
    /// Records how far the newest candle sits from the top and bottom edges, so following keeps the
    /// same framing.
    /// </summary>
    private void CaptureYLimitDistances()
    {
        if (CandlestickPlot == null || Ohlcs.Count == 0)
            return;
        VolumedOHLC lastCandle = Ohlcs[^1];
        double min = Plot.Axes.Right.Range.Min;
        double max = Plot.Axes.Right.Range.Max;
        double span = max - min;
        if (span <= double.Epsilon)
            return;
        // A candle sticking out of the view counts as distance 0 rather than a negative gap.
        double topDistance = Math.Max(0, max - lastCandle.High);
        double bottomDistance = Math.Max(0, lastCandle.Low - min);
        // When both gaps are under 2% of the span, both are raised to 10%. Example: span 20 with
        // gaps 0.2 and 0.3 becomes 2 and 2, so new prices do not shift the view on every tick.
        if (topDistance < span * 0.02 && bottomDistance < span * 0.02)
        {
            double minimumDistance = span * 0.1;
            topDistance = Math.Max(topDistance, minimumDistance);
            bottomDistance = Math.Max(bottomDistance, minimumDistance);
        }
        distanceToTopLimit = topDistance;
        distanceToBottomLimit = bottomDistance;
    }

    /// <summary>
    /// Records the right-edge gap only if the view reaches at least to half a candle left of the
    /// newest candle; a view scrolled back into history leaves the stored gap as it was.
    /// </summary>
    private void CaptureRightLimitDistance()
    {
        if (Ohlcs.Count == 0)
            return;
        double rightLimit = Plot.Axes.Bottom.Range.Max;
        double latestX = Latest.ToOADate();
        double candleWidth = GetCandleWidthDays() * 0.5;
        if (rightLimit >= latestX - candleWidth)
            distanceToRightLimit = rightLimit - latestX;
    }

    /// <summary>
    /// Derives the limit rules from the full data extent, using the average candle width (X span /
    /// candle count) as the unit.
    /// </summary>
    private void UpdateAxisLimitRules()
    {
        if (CandlestickPlot == null)
            return;
        AxisLimits limits = CandlestickPlot.GetAxisLimits();
        double yMin = limits.YRange.Min;
        double yMax = limits.YRange.Max;
        double xMin = limits.XRange.Min;
        double xMax = limits.XRange.Max;
        // At least 1 avoids dividing by zero for an empty list.
        int candleCount = Math.Max(1, Ohlcs.Count);
        double boundaryYMin = yMin - (yMax - yMin) * 15;
        double boundaryYMax = yMax + (yMax - yMin) * 15;
        // Example: 1000 candles over 10 days give a 0.01-day unit, so panning may go 2 days before
        // the first candle and 4 days after the last, and history is requested within 0.4 day of
        // the start.
        double boundaryXMin = xMin - (xMax - xMin) / candleCount * 200;
        double boundaryXMax = xMax + (xMax - xMin) / candleCount * 400;
        minPlottableDate = xMin + (xMax - xMin) / candleCount * 40;
        xLimitsRule.Limits = new AxisLimits(boundaryXMin, boundaryXMax, boundaryYMin, boundaryYMax);
        maximumSpanRule.XSpan = (xMax - xMin) * 3;
        maximumSpanRule.YSpan = (yMax - yMin) * 15;
        // Everything below runs once per ChartInitialize; IsInitialLimitsSaved is reset there.
        if (IsInitialLimitsSaved)
            return;
        double padding = (yMax - yMin) * 0.2;
        initialYMin = yMin - padding;
        initialYMax = yMax + padding;
        // Short series get 1 unit of margin on the left and 24 on the right; longer ones get 1/200
        // unit left and 400 units right.
        if (candleCount < 1000)
        {
            initialXMin = xMin - (xMax - xMin) / candleCount;
            initialXMax = xMax + (xMax - xMin) / candleCount * 24;
        }
        else
        {
            initialXMin = xMin - (xMax - xMin) / candleCount / 200;
            initialXMax = xMax + (xMax - xMin) / candleCount * 400;
        }
        IsInitialLimitsSaved = true;
    }

    /// <summary>
    /// Same rules as UpdateAxisLimitRules, but taken from the given X window and the prices inside
    /// it; the unit still divides the window by the total candle count.
    /// </summary>
    private void SaveRangesLimits(double xMin, double xMax)
    {
        if (CandlestickPlot == null)
            return;
        CoordinateRange yRange = CandlestickPlot.GetLimitsY(xMin, xMax);
        // With no usable prices in the window, the full-data version is used instead.
        if (yRange.Max <= yRange.Min)
        {
            UpdateAxisLimitRules();
            return;
        }
        double yMin = yRange.Min;
        double yMax = yRange.Max;
        int candleCount = Math.Max(1, Ohlcs.Count);
        double boundaryYMin = yMin - (yMax - yMin) * 15;
        double boundaryYMax = yMax + (yMax - yMin) * 15;
        double boundaryXMin = xMin - (xMax - xMin) / candleCount * 200;
        double boundaryXMax = xMax + (xMax - xMin) / candleCount * 400;
        minPlottableDate = xMin + (xMax - xMin) / candleCount * 40;
        xLimitsRule.Limits = new AxisLimits(boundaryXMin, boundaryXMax, boundaryYMin, boundaryYMax);
        maximumSpanRule.XSpan = (xMax - xMin) * 3;
        maximumSpanRule.YSpan = (yMax - yMin) * 15;
        if (IsInitialLimitsSaved)
            return;
        double padding = (yMax - yMin) * 0.2;
        initialYMin = yMin - padding;
        initialYMax = yMax + padding;
        initialXMin = xMin;
        initialXMax = xMax;
        IsInitialLimitsSaved = true;
    }

    /// <summary>
    /// Passes the window from the first of the newest candleCount candles to half a candle past the
    /// latest one to SaveRangesLimits.
    /// </summary>
    private void FitInitialXWindow(int candleCount)
    {
        if (CandlestickPlot == null || Ohlcs.Count == 0)
            return;
        int visibleCount = Math.Min(candleCount, Ohlcs.Count);
        int firstIndex = Ohlcs.Count - visibleCount;
        double xMin = Ohlcs[firstIndex].DateTime.ToOADate();
        double xMax = Latest.ToOADate() + GetCandleWidthDays() * 0.5;
        SaveRangesLimits(xMin, xMax);
    }

    /// <summary>
    /// The candle interval is taken from the first two candles; with fewer than two, one second
    /// (1/86400 day) is used.
    /// </summary>
    private double GetCandleIntervalDays()
    {
        if (Ohlcs.Count < 2)
            return 1.0 / 86400;
        return (Ohlcs[1].DateTime - Ohlcs[0].DateTime).TotalDays;
    }

    /// <summary>
    /// Never narrower than one second, so widths used as divisors or margins stay positive.
    /// </summary>
    private double GetCandleWidthDays()
    {
        return Math.Max(GetCandleIntervalDays(), 1.0 / 86400);
    }

    #endregion

    #region Background text

    private void UpdateBackgroundTextColor()
    {
        // Text color with alpha 20 of 255, so the symbol shows as a faint watermark.
        backgroundTextColor = Color.FromSKColor(chartPalette.PaintText.Color.WithAlpha(20));
    }

    private void ShowBackgroundText()
    {
        // Removes every Annotation in the plot, not just the two background labels, before adding
        // fresh ones.
        Plot.PlottableList.RemoveAll(x => x is Annotation);
        var currencyPair = chartAdapter.CurrentCurrencyPair;
        string symbolText = string.Concat(currencyPair.DisplaySymbol, "", chartAdapter.Interval.Value.ToUpper());
        string exchangeText = $"{currencyPair.ExchangeType}{""}{currencyPair.MarketType}";
        var (top, bottom) = Plot.Add.BackgroundText(symbolText, exchangeText, null, 48, 24);
        backgroundPlottableTop = top;
        backgroundPlottableBottom = bottom;
        UpdateBackgroundTextColor();
        backgroundPlottableTop.LabelFontColor = backgroundTextColor;
        backgroundPlottableBottom.LabelFontColor = backgroundTextColor;
        backgroundPlottableTop.LabelBold = true;
        ScaleBackgroundText(ActualWidth, ActualHeight);
    }

    /// <summary>
    /// Example: a 600x800 control gives scale min(0.5, 1.0) = 0.5, so fonts of 51 and 30.
    /// </summary>
    private void ScaleBackgroundText(double width, double height)
    {
        if (backgroundPlottableTop is null || backgroundPlottableBottom is null)
            return;
        float scale = (float)Math.Min(width / backgroundLabelReferenceWidth, height / backgroundLabelReferenceHeight);
        backgroundPlottableTop.LabelFontSize = backgroundLabelTopReferenceFontSize * scale;
        backgroundPlottableBottom.LabelFontSize = backgroundLabelBottomReferenceFontSize * scale;
    }

    /// <summary>
    /// Adds or removes the background labels to match the configuration flag.
    /// </summary>
    public void ToggleBackgroundText()
    {
        if (chartAdapter.ChartGenericConfiguration.ShowBackgroundSymbolText)
        {
            ShowBackgroundText();
            return;
        }
        Plot.PlottableList.RemoveAll(x => x is Annotation);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A refit that was deferred for lack of layout is retried as soon as a size change makes
        // the layout ready.
        if (isPaneYRefitPending && IsLayoutReady())
            ApplyPaneAwareYRefit();
        if (!chartAdapter.ChartGenericConfiguration.ShowBackgroundSymbolText)
            return;
        // The new size from the event is used because ActualWidth and ActualHeight may not be
        // updated yet at this point.
        ScaleBackgroundText(e.NewSize.Width, e.NewSize.Height);
        Refresh();
    }

    #endregion

    /// <summary>
    /// Sets up the right/bottom axis pair, replaces ScottPlot's default axis rules with the three
    /// rules kept in fields, and wires input. The rules start with zero limits until data arrives
    /// in ChartInitialize.
    /// </summary>
    public ChartWpfPlot(ChartAdapter adapter)
    {
        chartAdapter = adapter;
        chartPalette = adapter.ChartPalette;
        Plot.Axes.DefaultGrid.XAxis = Plot.Axes.Bottom;
        Plot.Axes.DefaultGrid.YAxis = Plot.Axes.Right;
        Plot.Axes.Left.IsVisible = false;
        Plot.Axes.Top.IsVisible = false;
        Plot.Axes.Right.IsVisible = true;
        Plot.Axes.Bottom.IsVisible = true;
        Plot.Axes.DateTimeTicksBottom();
        crosshair = GetCrosshair();
        xLimitsRule = new(Plot.Axes.Bottom, Plot.Axes.Right, new AxisLimits(0, 0, 0, 0));
        maximumSpanRule = new(Plot.Axes.Bottom, Plot.Axes.Right, 0, 0);
        minimumSpanRule = new(Plot.Axes.Bottom, Plot.Axes.Right, 0, 0);
        Plot.Axes.Rules.Clear();
        Plot.Axes.Rules.Add(xLimitsRule);
        Plot.Axes.Rules.Add(maximumSpanRule);
        Plot.Axes.Rules.Add(minimumSpanRule);
        ApplyColors(chartPalette);
        // Initial scale from the current DPI; OnLoaded and OnDpiChanged update it once the real
        // monitor is known.
        var dpi = VisualTreeHelper.GetDpi(this);
        Plot.ScaleFactor = dpi.DpiScaleY;
        ChartInteraction = new (this, chartAdapter, chartAdapter.ChartHotkeysGroup);
        MinWidth = 128;
        CommonAssignments();
        // Period and due time are both Infinite, so the timer stays idle until RequestRefresh arms
        // it.
        refreshTimer = new Timer(OnRefreshTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
    }
    private void CommonAssignments()
    {
        // Subscribes to theme, font, crosshair, configuration and time-zone changes, render events
        // and the mouse events that drive interaction.
        chartPalette.GetToolsTheme.ChartThemeChanged += ChartPaletteChanged;
        chartAdapter.ChartGenericConfiguration.FontSizeChanged += ChartFontChanged;
        chartAdapter.ChartGenericConfiguration.CrosshairSettingsChanged += CrosshairSettingsChanged;
        chartAdapter.ChartGenericConfiguration.PropertyChanged += ChartGenericConfigurationPropertyChanged;
        chartAdapter.FontFamilyConfiguration.ChartFontFamilyChanged += ChartFontChanged;
        chartAdapter.TimeConfiguration.TimeZoneChanged += TimeConfigurationTimeZoneChanged;
        Plot.RenderManager.AxisLimitsChanged += RenderAxisLimitsChanged;
        Plot.RenderManager.PreRenderLock += PreRenderAutoscaleY;
        MouseEnter += InteractionMouseEnter;
        MouseLeave += InteractionMouseLeave;
        MouseUp += HandleMouseUp;
        MouseDown += HandleMouseDown;
        MouseDoubleClick += TimeExtend;
        MouseMove += AxisScalingMouseMove;
        MouseMove += OrderDragMouseMove;
        SizeChanged += OnSizeChanged;
        Loaded += OnLoaded;
        // Drops selected ScottPlot default user-input responses so this control's own wheel and
        // drag handling takes over.
        int[] responseIndexes = new int[] { //order must be exact to keep mouse wheel zoom   and mouse drag behavior
                    8,
                    7,
                    5,
                    4,
                    0,
                };
        var actions = UserInputProcessor.UserActionResponses;
        // Removed from the highest index down, because removing index 0 first would shift 4 to the
        // response that was at 5. Indexes beyond the list are skipped.
        foreach (int index in responseIndexes.OrderByDescending(x => x)) {
            if (index >= 0 && index < actions.Count)
                actions.RemoveAt(index);
        }
    }
    /// <summary>
    /// Replaces the displayed series and rebuilds every plottable and the view; the whole body is
    /// marshalled to the main thread.
    /// </summary>
    public void ChartInitialize(List<VolumedOHLC> ohlcs)
    {

        Executor.UseMainThread(() =>
        {
            // Drops any delayed refresh queued for the old list before Ohlcs is swapped.
            ResetRefreshGen();
            IsInitialLimitsSaved = false;
            distanceToRightLimit = null;
            distanceToTopLimit = null;
            distanceToBottomLimit = null;
            isYAutoscale = true;
            lastXMin = null;
            lastXMax = null;
            bool symbolChanged = lastCurrencyPair == null || !lastCurrencyPair.Equals(chartAdapter.CurrentCurrencyPair);
            bool intervalChanged = lastInterval == null || !lastInterval.Equals(chartAdapter.Interval);
            if (CandlestickPlot != null)
            {
                Plot.Remove(CandlestickPlot);
                if (symbolChanged) StoreCurrentViewRange(); else storedRange = null;
            }
            else
            {
                // CandlestickPlot is null only on the first call, so these handlers are attached
                // once.
                MouseMove += MouseMoved;
                MouseEnter += ChartMouseEnter;
                MouseLeave += ChartMouseLeave;
                DrawnFiguresSingleton.OnPlottablesUpdated += PlottablesUpdated;
            }
            // Clears every plottable, including drawings and status labels; the ones this method
            // needs are added back below.
            if (Plot.PlottableList.Count != 0)
                Plot.PlottableList.Clear();
            // The X cache is emptied so a new list of the same length is not searched with stale
            // dates.
            cachedOhlcsForStatusInfo = Array.Empty<double>();
            Ohlcs = ohlcs;
            CandlestickPlot = Plot.Add.CustomCandlestickPlot(Ohlcs, chartPalette, chartAdapter.CurrentCurrencyPair);
            CandlestickPlot.Axes.YAxis = Plot.Axes.Right;
            // An empty list yields default values here, so the insufficient-data warning below is reached.
            Latest = Ohlcs.LastOrDefault().DateTime;
            LastOhlcValue = Ohlcs.LastOrDefault().Close;
            // With fewer than two candles no interval can be derived, so a warning is shown and
            // the interval is reset.
            if (Ohlcs.Count <= 1)
            {
                chartAdapter.NotificationManager.ShowNotification(
                    "Insufficient Data",
                    "Not enough historical data to display the chart.",
                    ApplicationCore.Primitives.Enums.Notification.NotificationType.Warning,
                    TimeSpan.FromSeconds(45)
                );
                chartAdapter.Interval = Interval.Default;
            }
            var vOhlcSource = new VolumedOhlcSource(Ohlcs);
            ChartStatusInfo = new(vOhlcSource, chartPalette, chartAdapter)
            {
                LastOhlcValue = Ohlcs.LastOrDefault(),
                Ohlc = Ohlcs.LastOrDefault(),
                Axes = CandlestickPlot.Axes,
            };
            // Status info, crosshair labels and pane overlay are added in that order.
            // PreRenderPlottablesUpdated keeps the later ones on top even after other plottables
            // are added.
            Plot.PlottableList.Add(ChartStatusInfo);
            crosshairLabels = new ViewerCrosshairPlottable(this, chartPalette)
            {
                Axes = CandlestickPlot.Axes,
                IsVisible = true,
            };
            Plot.PlottableList.Add(crosshairLabels);
            // Registriert das Pane-Indikator-Overlay nach den anderen Plottables, sodass es ueber OHLC und Crosshair
            // gerendert wird. Die Reihenfolge wird in PreRenderPlottablesUpdated vor jedem Rendern sichergestellt.
            paneIndicatorOverlay = new PaneIndicatorOverlay(CandlestickPlot)
            {
                Axes = CandlestickPlot.Axes,
            };
            Plot.PlottableList.Add(paneIndicatorOverlay);
            // Removing before adding leaves exactly one subscription no matter how often the chart
            // is reinitialized.
            Plot.RenderManager.PreRenderLock -= PreRenderPlottablesUpdated;
            Plot.RenderManager.PreRenderLock += PreRenderPlottablesUpdated;
            Earliest = Ohlcs.FirstOrDefault().DateTime;

            Plot.Axes.Bottom.Range.Max = DateTime.Now.ToOADate();
            // A saved X range is discarded when the interval changed, since its width was chosen
            // for other candles.
            if (intervalChanged)
                ChartViewStateStore.ClearXRange(chartAdapter.ChartViewStateKey);

            bool hasSavedRange = ChartViewStateStore.TryGetXRange(chartAdapter.ChartViewStateKey, out var preservedRange);
            double preservedMin = 0;
            double preservedMax = 0;
            if (hasSavedRange)
            {
                // The saved left edge is clamped to the first candle, so a reload with less
                // history does not open on empty space.
                double preservedXMin = (Ohlcs.Count > 0 && Ohlcs[0].DateTime.ToOADate() > preservedRange.Item1) ? Ohlcs[0].DateTime.ToOADate() : preservedRange.Item1; // never view before the earliest candle
                preservedMin = preservedXMin;
                preservedMax = preservedRange.Item2;
                SaveRangesLimits(preservedMin, preservedMax);
            }
            else
            {
                UpdateAxisLimitRules();
                FitInitialXWindow(initialVisibleCandles);
            }
            // FitInitialViewRange runs first; RestoreStoredViewRange then overrides it when a
            // range was stored for a symbol change, and a saved X range below overrides X last of
            // all.
            FitInitialViewRange();
            RestoreStoredViewRange();
            if (hasSavedRange)
            {
                isRangeResizing = true;
                ChartInteraction.DisableUserProcessor();
                Plot.Axes.Bottom.Range.Min = preservedMin;
                Plot.Axes.Bottom.Range.Max = preservedMax;
                ChartInteraction.EnableUserProcessor();
            }
            UpdateTimeZone(chartAdapter.TimeConfiguration.TimeZone);
            ApplyFonts();
            CurrencyPair = chartAdapter.CurrentCurrencyPair;
            if (chartAdapter.ChartGenericConfiguration.ShowBackgroundSymbolText)
                ShowBackgroundText();

            StartSyncingCrosshair();
            // If the pointer is already over the chart, the crosshair is placed at it at once
            // instead of waiting for the next mouse move.
            if (isHovered)
            {
                LastMouseCoordinates = MouseExtensions.GetMouseCoordinates(this, Mouse.GetPosition(this));
                UpdateCrosshairPosition(LastMouseCoordinates);
            }
            lastCurrencyPair = chartAdapter.CurrentCurrencyPair;
            lastInterval = chartAdapter.Interval;
            // The margins are captured from the final view so the first live update follows from
            // there.
            CaptureYLimitDistances();
            CaptureRightLimitDistance();
            UpdateTimeRemainingTimer();
        });
    }
    #region DPI Scaling Logic
    /// <summary>
    /// Restarts the one-second redraw timer. It is off when the setting is disabled, for intervals
    /// excluded from the countdown, or with no candles.
    /// </summary>
    void UpdateTimeRemainingTimer()
    {
        timeRemainingTimer?.Stop();
        timeRemainingTimer = null;

        if (!chartAdapter.ChartGenericConfiguration.ShowCrosshairTimeRemaining)
            return;
        if (ChartServiceUtilities.ExcludedTimeRemainingIntervals.Contains(chartAdapter.Interval.Value))
            return;
        if (Ohlcs == null || Ohlcs.Count == 0)
            return;
        timeRemainingTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) { Interval = TimeSpan.FromSeconds(1) };
        timeRemainingTimer.Tick += TimeRemainingTimerTick;
        timeRemainingTimer.Start();
    }
    /// <summary>
    /// Keeps ScottPlot's scale factor in line with the monitor DPI when the window moves to another
    /// screen.
    /// </summary>
    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        ApplyDpiScaling(newDpi);
        base.OnDpiChanged(oldDpi, newDpi);
    }
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribes itself, so the DPI is read once on the first load.
        Loaded -= OnLoaded;
        var dpi = VisualTreeHelper.GetDpi(this);
        ApplyDpiScaling(dpi);
    }

    private void ApplyDpiScaling(DpiScale dpi)
    {
        double dpiScaleY = dpi.DpiScaleY;
        Plot.ScaleFactor = dpiScaleY;
    }
    /// <summary>
    /// Runs before each render. Each call moves its item to the end, so the final order puts
    /// screener levels, then orders, the pane overlay and the crosshair labels on top.
    /// </summary>
    private void PreRenderPlottablesUpdated(object? sender, EventArgs e)
    {
        var plottables = Plot.PlottableList;
        MoveToEndIfPresent(plottables, plottables.OfType<ScreenerLevelsPlottable>().FirstOrDefault());
        MoveToEndIfPresent(plottables, plottables.OfType<OrderAndPositionsPlottable>().FirstOrDefault());
        MoveToEndIfPresent(plottables, paneIndicatorOverlay);
        MoveToEndIfPresent(plottables, crosshairLabels);
    }
    /// <summary>
    /// Ensures that the given plottable sits at the end of the plottable list so it is rendered above all
    /// other plottables (candles, indicators, crosshair). Does nothing if the plottable is not registered.
    /// </summary>
    private static void MoveToEndIfPresent(List<IPlottable> plottables, IPlottable? plottable)
    {
        if (plottable is null)
            return;

        // Nothing to do on an empty list or when the item is already last, which avoids a remove
        // and add on every render.
        int lastIndex = plottables.Count - 1;
        if (lastIndex < 0 || plottables[lastIndex] == plottable)
            return;

        int currentIndex = plottables.IndexOf(plottable);
        if (currentIndex < 0)
            return;

        plottables.RemoveAt(currentIndex);
        plottables.Add(plottable);
    }

    #endregion

    #region Crosshair Logic
    /// <summary>
    /// Builds the crosshair on the right and bottom axes, hidden until the pointer enters. Its
    /// built-in labels are turned off; the label text is kept in CrossXText and CrossYText.
    /// </summary>
    private Crosshair GetCrosshair()
    {
        var crosshair = new Crosshair
        {
            IsVisible = false,
            Axes =
            {
                YAxis = Plot.Axes.Right,
                XAxis = Plot.Axes.Bottom
            }
        };

        crosshair.HorizontalLine.LabelStyle.IsVisible = false;
        crosshair.VerticalLine.LabelStyle.IsVisible = false;

        return crosshair;
    }
    private void ChartMouseEnter(object sender, MouseEventArgs e)
    {
        // Entering shows the crosshair and registers it with the synchronizer under this chart's
        // pair.
        isHovered = true;
        Crosshair.IsVisible = true;
        CrosshairSynchronizer.Instance.RegisterCrosshair(CurrencyPair, Crosshair);
        Refresh();
    }
    private void ChartMouseLeave(object sender, MouseEventArgs e)
    {
        isHovered = false;
        Crosshair.IsVisible = false;
        CrosshairSynchronizer.Instance.HideCrosshair(CurrencyPair);
        // Clears the time highlight that pane bands draw for the crosshair column.
        if (CandlestickPlot != null)
            CandlestickPlot.CrosshairOADateX = null;
        Refresh();
    }
    private void UpdateCrosshairPosition(Coordinates coordinates)
    {
        UpdateCrosshairPosition(coordinates.X, coordinates.Y);
    }
    /// <summary>
    /// Snaps the crosshair to the candle grid and prepares its labels and the status candle.
    /// Non-finite X or fewer than two candles leave it unchanged.
    /// </summary>
    private void UpdateCrosshairPosition(double xPosition, double yPosition)
    {
        if (double.IsNaN(xPosition) || double.IsInfinity(xPosition))
            return;
        if (Ohlcs.Count <= 1)
            return;

        double datetimeInterval = Ohlcs[0].DateTime.ToOADate();
        double candleWorth = Ohlcs[1].DateTime.ToOADate() - datetimeInterval;
        // Snap grid anchored at the first candle with the first candle spacing. Example: first at
        // 0.0, spacing 0.25, pointer at 0.6 gives round(2.4) = 2, so 0.5.
        double snappedXPosition = Math.Round((xPosition - datetimeInterval) / candleWorth) * candleWorth + datetimeInterval;
        Crosshair.X = snappedXPosition;
        Crosshair.Y = yPosition;
        DateTime time;
        try
        {
            time = ExchangeUtils.FromUtc(DateTime.FromOADate(snappedXPosition), chartAdapter.TimeConfiguration.TimeZone);
        }
        catch (ArgumentException) // time is out of range
        {
            return;
        }
        // A time one second short of a full minute is moved up to that minute.
        if (time.Second == 59)
            time += TimeSpan.FromSeconds(1);

        // Wenn sich die Y-Position in einem Pane-Indikator-Band befindet,
        // soll das Label den Wert des Indikators enthalten (z.B. RSI 0-100),
        // statt des Preises.
        string yText;
        // Inside a pane band the Y label shows the indicator's own scale; elsewhere it shows the
        // price rounded to the tick size.
        AbstractIndicator? owner = TryHitTestPaneBand(yPosition, out var hitRect);
        if (owner != null)
        {
            float clipTopPx = (float)CandlestickPlot!.Axes.GetPixelY(yPosition);
            yText = owner.FormatPaneY(hitRect, clipTopPx);
        }
        else
        {
            yText = Math.Round(yPosition, TradeUtilities.GetEffectiveDecimalPlaces(CurrencyPair.TickSize)).ToChartDisplayString(chartAdapter.ChartGenericConfiguration.PrecisionShortenFromEnabled, chartAdapter.ChartGenericConfiguration.PrecisionShortenFrom);
        }
        string xText = time.ToString(ChartServiceUtilities.SecondIntervals.Contains(chartAdapter.Interval.Value) ? "" : "", CultureInfo.InvariantCulture);
        // Cached so CrosshairSettingsChanged can redraw the crosshair without a new mouse event.
        CrossX = snappedXPosition;
        CrossY = yPosition;
        CrossXText = xText;
        CrossYText = yText;
        CrosshairVisible = true;

        // Crosshair-Highlight auf den Pane-Indikator-Bandern setzen.
        if (CandlestickPlot != null)
            CandlestickPlot.CrosshairOADateX = snappedXPosition;

        if (ChartStatusInfo != null)
        {
            double ohlcXValue = snappedXPosition;
            var ohlcXValues = GetOhlcXValues();
            // Finds the candle nearest to the snapped X. Example: values [1, 2, 3] and X 2.4 give
            // insert position 2; 2.4 is closer to 2 than to 3, so index 1. Ties go to the left
            // candle.
            int index = Array.BinarySearch(ohlcXValues, ohlcXValue);
            int nearestIndex;
            if (index >= 0)
            {
                nearestIndex = index;
            }
            else
            {
                int insertPos = ~index;
                if (insertPos <= 0)
                    nearestIndex = 0;
                else if (insertPos >= ohlcXValues.Length)
                    nearestIndex = ohlcXValues.Length - 1;
                else
                {
                    double left = ohlcXValues[insertPos - 1];
                    double right = ohlcXValues[insertPos];
                    nearestIndex = Math.Abs(ohlcXValue - left) <= Math.Abs(right - ohlcXValue) ? insertPos - 1 : insertPos;
                }
            }
            ChartStatusInfo.Ohlc = Ohlcs[nearestIndex];
        }
    }

    /// <summary>
    /// Sucht, ob die vertikale Pixel-Position in einem registrierten Pane-Indikator-Band liegt.
    /// Liefert bei einem Treffer den Owner und das zugehoerige Band-Rechteck (Pixel-Koordinaten),
    /// sonst null. Wird vom Crosshair verwendet, um das Pane-Y-Label zu formatieren.
    /// </summary>
    private AbstractIndicator? TryHitTestPaneBand(double yPosition, out SKRect hitRect)
    {
        // The first band whose pixel span contains the Y pixel wins; both edges count as inside.
        hitRect = default;
        if (CandlestickPlot == null)
            return null;
        float yPixel = (float)CandlestickPlot.Axes.GetPixelY(yPosition);
        foreach (var (owner, rect) in CandlestickPlot.LastBandRects)
        {
            if (yPixel >= rect.Top && yPixel <= rect.Bottom)
            {
                hitRect = rect;
                return owner;
            }
        }
        return null;
    }

    /// <summary>
    /// Cached candlestick X coordinates used by crosshair and status updates.
    /// </summary>
    private double[] GetOhlcXValues()
    {
        // Rebuilt only when the cached length differs from the candle count; ChartInitialize
        // empties the cache when a new list is loaded.
        if (cachedOhlcsForStatusInfo.Length != Ohlcs?.Count)
            cachedOhlcsForStatusInfo = Ohlcs?.Select(x => x.OADate).ToArray() ?? Array.Empty<double>();
        return cachedOhlcsForStatusInfo;
    }

    /// <summary>
    /// Re-applies the cached crosshair point so changed settings show without moving the mouse, and
    /// restarts the countdown timer to match.
    /// </summary>
    private void CrosshairSettingsChanged()
    {
        if (CrosshairVisible && Crosshair.IsVisible)
            UpdateCrosshairPosition(CrossX, CrossY);
        UpdateTimeRemainingTimer();
        Refresh();
    }
    private void DeletePairWasRequested(object? sender, string currencyPair)
    {
        // The synchronizer identifies pairs by display symbol; other pairs are ignored.
        if (currencyPair != CurrencyPair.DisplaySymbol)
            return;
        Crosshair.IsVisible = false;
        Refresh();
    }
    /// <summary>
    /// Each handler is removed before being added, so repeated ChartInitialize calls leave a single
    /// subscription.
    /// </summary>
    public void StartSyncingCrosshair()
    {
        CrosshairSynchronizer.Instance.RegisterCrosshair(CurrencyPair, Crosshair);
        CrosshairSynchronizer.Instance.CrosshairChanged -= OnCrosshairChanged;
        CrosshairSynchronizer.Instance.CrosshairsHidden -= DeletePairWasRequested;
        CrosshairSynchronizer.Instance.CrosshairChanged += OnCrosshairChanged;
        CrosshairSynchronizer.Instance.CrosshairsHidden += DeletePairWasRequested;
    }
    public void EnableCrosshairSyncing()
    {
        CrosshairSynchronizer.Instance.IsEnabled = true;
        if (isHovered)
            Crosshair.IsVisible = true;
    }
    public void DisableCrosshairSyncing()
    {
        CrosshairSynchronizer.Instance.IsEnabled = false;
        Crosshair.IsVisible = false;
    }
    private void OnCrosshairChanged(object? sender, CrosshairChangedEventArgs args)
    {
        // Synced moves from other charts are applied only when enabled in configuration, only for
        // the same display symbol, and not while a ruler is being drawn.
        if (!IsCrosshairSyncEnabledInConfiguration)
            return;
        if (args.CurrencyPair.Equals(CurrencyPair.DisplaySymbol))
        {
            if (chartAdapter.IsDrawingRuler)
                return;
            Crosshair.IsVisible = true;
            UpdateCrosshairPosition(args.X, args.Y);
            Refresh();
        }
    }
    #endregion
    #region ChartManagement
    /// <summary>
    /// Applies a live candle. An existing timestamp is replaced, otherwise the candle is inserted
    /// in sorted order. Then the status info is updated, the view may follow the newest candle, and
    /// a throttled redraw is requested.
    /// </summary>
    public void ChartAppendOrUpdate(VolumedOHLC ohlc)
    {
        // The previous last candle is captured before the list changes; it decides below whether Y
        // may follow.
        var latestCandle = Ohlcs is { Count: > 0 } ? (VolumedOHLC?)Ohlcs[^1] : null;

        if (Ohlcs.Count == 0)
        {
            Ohlcs.Add(ohlc);
            Latest = ohlc.DateTime;
            UpdateAxisLimitRules();
        }
        else
        {
            // BinarySearch returns the complement of the insert position when no equal candle
            // exists.
            int i = Ohlcs.BinarySearch(ohlc);
            if (i >= 0)
            {
                Ohlcs[i] = ohlc;
            }
            else
            {
                int index = ~i;
                Ohlcs.Insert(index, ohlc);
                // Latest and the limit rules change only when the new candle lands at the end;
                // older inserts leave them alone.
                if (index == Ohlcs.Count - 1)
                {
                    Latest = ohlc.DateTime;
                    UpdateAxisLimitRules();
                }
            }
        }
        LastOhlcValue = ohlc.Close;
        if (ChartStatusInfo != null)
        {
            // The status display is refreshed only if it currently shows this very candle.
            if (ChartStatusInfo.Ohlc.DateTime == ohlc.DateTime)
                ChartStatusInfo.Ohlc = ohlc;
            ChartStatusInfo.LastOhlcValue = ohlc;
        }
        if (ohlc.DateTime == Latest && chartAdapter.ChartGenericConfiguration.AutoScroll && Ohlcs.Count > 0)
        {
            // while the user is panning, do not auto-scroll
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                return;
            // Auto-scroll waits 2 seconds after the last user pan or zoom so it does not fight the
            // user.
            if ((DateTime.UtcNow - lastAutoScrollActivityUtc).TotalSeconds < 2)
                return;

            double latestX = Latest.ToOADate();
            double currentMaxX = Plot.Axes.Bottom.Range.Max;
            double candleWidth = GetCandleWidthDays() * 0.5;
            // Follows only while the view already shows the newest candle, so a user browsing
            // history stays where they are.
            if (currentMaxX >= latestX - candleWidth)
            {
                bool fitY = latestCandle.HasValue && IsCandleWithinYRange(latestCandle.Value.High, latestCandle.Value.Low);
                ScrollToLatestCandle(fitY);
            }
        }
        RequestRefresh();
    }
    /// <summary>
    /// Redraws at once when the 60 ms window allows, otherwise arms the timer for the remaining
    /// delay. Calls within the window re-arm it, so a burst ends with exactly one trailing redraw.
    /// </summary>
    private void RequestRefresh()
    {
        lock (renderGateLock)
        {
            long now = Environment.TickCount64;
            if (RateLimitHelper.TryAcquire(lastRefreshTick, now, 60, out int delay))
            {
                refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
                refreshPending = false;
                lastRefreshTick = now;
                Refresh();
                return;
            }
            refreshPending = true;
            refreshPendingGen = refreshGen;
            // The pending refresh is tagged with the current generation so a data swap in between
            // can cancel it.
            refreshTimer.Change(delay, Timeout.Infinite);
        }
    }
    /// <summary>
    /// Wird vom Background-Timer nach Ablauf des 60-ms-Fensters aufgerufen.
    /// Stellt am UI-Thread sicher, dass nach den letzten Updates auch tatsächlich ein Refresh stattfindet.
    /// </summary>
    private void OnRefreshTimerElapsed(object? state)
    {
        lock (renderGateLock)
        {
            if (!refreshPending)
                return;

            // ResetRefreshGen() hat inzwischen eine neue Generation begonnen — das alte
            // Pending ist ungültig, kein Refresh planen.
            if (refreshPendingGen != refreshGen)
            {
                refreshPending = false;
                return;
            }

            refreshPending = false;
            lastRefreshTick = Environment.TickCount64;
        }

        // Runs after the lock is released; the redraw is dispatched to the main thread because
        // this callback runs on a thread-pool thread.
        Executor.DeferToMainThread(RefreshPlot);
    }

    /// <summary>
    /// Beginnt eine neue Refresh-Generation und verwirft einen noch ausstehenden, verzögerten Refresh.
    /// Wird vor jedem Austausch von <see cref="Ohlcs"/> in <see cref="ChartInitialize"/> aufgerufen.
    /// </summary>
    private void ResetRefreshGen()
    {
        lock (renderGateLock)
        {
            refreshGen++;
            // Cancels the timer and clears the pending flag and last-refresh time under the lock,
            // so a timer callback already running sees the generation mismatch and gives up.
            refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            refreshPending = false;
            lastRefreshTick = 0;
        }
    }

    private void RefreshPlot()
    {
        // Guards delayed redraws that arrive before any series was loaded.
        if (Ohlcs == null) return;
        Refresh();
    }
    /// <summary>
    /// Merges older candles fetched for scrolling left. Null, empty or single-candle answers only
    /// clear the request flag, so another request can be made later.
    /// </summary>
    public void ChartPrepend(List<VolumedOHLC>? ohlcs)
    {
        if (ohlcs?.Count > 1 != true) { IsDataRequiredFlag = false; return; }
        Ohlcs.AddRangeSorted(ohlcs);
        // The first element of the batch becomes Earliest, which assumes the batch arrives oldest
        // first.
        Earliest = ohlcs[0].DateTime;
        UpdateAxisLimitRules();
        Refresh();
        IsDataRequiredFlag = false;
    }
    /// <summary>
    /// Returns true once per scroll into the history zone; further calls return false until
    /// ChartPrepend clears the flag.
    /// </summary>
    public bool IsDataRequired()
    {
        bool isScrolledLeft = Plot.Axes.GetLimits().XRange.Min <= minPlottableDate;
        bool isRequestSent = IsDataRequiredFlag;
        if (!isScrolledLeft || isRequestSent)
            return false;
        IsDataRequiredFlag = true;
        return true;
    }
    /// <summary>
    /// Moves a drawing point's Y to the high or low of the nearest candle by time when it is within
    /// 72 pixels on screen; otherwise the coordinates are left as they are.
    /// </summary>
    public void SnapToExtremum(ref Coordinates coordinates)
    {
        if (!SnapDrawingsToExtremums)
            return;

        double targetX = coordinates.X; //   Find nearest candle by X
        // Sorts every candle by distance to find the nearest one, so the cost grows with series
        // length.
        VolumedOHLC? nearestCandle = Ohlcs.OrderBy(o => Math.Abs(o.DateTime.ToOADate() - targetX)).FirstOrDefault();
        double candleHigh = nearestCandle?.High ?? 0;
        double candleLow = nearestCandle?.Low ?? 0;

        Coordinates cursorPos = new()  {X = coordinates.X,   Y = coordinates.Y  };
        Coordinates highPos = new() { X = coordinates.X, Y = candleHigh  };
        Coordinates lowPos = new() { X = coordinates.X, Y = candleLow  };
        var axes = CandlestickPlot?.Axes;
        if (axes is not null)
        {
            SKPoint cursor = axes.GetSkPoint(cursorPos);
            SKPoint high = axes.GetSkPoint(highPos);
            SKPoint low = axes.GetSkPoint(lowPos);
            float distanceToHigh = Math.Abs(cursor.Y - high.Y);
            float distanceToLow = Math.Abs(cursor.Y - low.Y);
            float minDistance = Math.Min(distanceToHigh, distanceToLow);
            // Example: 30 px to the high and 50 px to the low snaps to the high; if both are over
            // 72 px nothing changes.
            if (minDistance > 72)
                return;
            coordinates.Y = (distanceToHigh < distanceToLow) ? candleHigh : candleLow; //Snap to whichever extremum is closer
        }
    }
    #endregion
    #region Mouse Events
    private void HandleHeatmapClick(MouseButtonEventArgs e)
    {
        // Ignores non-left buttons, double-clicks and clicks while the button was held during a
        // move.
        if (e.ChangedButton != MouseButton.Left || isMouseDown || e.ClickCount > 1)
            return;
        var mouseCoordinates = MouseExtensions.GetMouseCoordinates(this, e);
        var indicators = CandlestickPlot?.Indicators;
        // Only the first heatmap indicator receives the click.
        foreach (var indicator in indicators ?? Enumerable.Empty<AbstractIndicator>())
        {
            if (indicator is Indicators.Heatmap heatmap)
            {
                var axes = CandlestickPlot?.Axes;
                if (axes is not null)
                    heatmap.OnHeatmapClick(mouseCoordinates.X, mouseCoordinates.Y, axes);

                Refresh();
                return;
            }
        }
    }
    /// <summary>
    /// Reloads drawings and indicators when another part of the app saved plottables for this pair.
    /// Saves made by this chart's own adapter are ignored.
    /// </summary>
    private void PlottablesUpdated(AggregatedCurrencyPairKey aggregatedCurrencyPair)
    {
        if (aggregatedCurrencyPair != chartAdapter.CurrentCurrencyPair.ToAggregatedCurrencyPairKey)
            return;
        if (chartAdapter.IsSelfSavingPlottables)
            return;
        // Level drawings stay in the list; all other drawings are removed before the saved set is
        // reloaded.
        Plot.PlottableList.RemoveAll(x => x is AbstractDrawingPlottable and not IDrawingLevelPlottable);
        if (CandlestickPlot != null)
        {
            var indicatorsToRemove = CandlestickPlot.Indicators.ToList();
            CandlestickPlot.Indicators.Clear();
            // Each indicator gets its Removed callback after the list is cleared, so it can
            // release its own resources.
            foreach (var indicator in indicatorsToRemove)
                indicator.Removed();
        }
        chartAdapter.LoadSavedPlottables();
    }

    /// <summary>
    /// Called by the host window after its lock panel has been created, so the chart can route
    /// clicks on drawing plottables to the open panel without knowing
    /// which window implementation is hosting the chart.
    /// </summary>
    public void RegisterDrawingLockUiParent(IDrawingLockUiParent parent)
        => drwLockUiParent = parent;

    /// <summary>
    /// Opens the lock panel for a finished drawing under the pointer. Returns false while drawing,
    /// when no drawing is hit, or when a control point is hit so that point can be dragged.
    /// </summary>
    internal bool TryShowDrawingLockPanel(MouseButtonEventArgs e)
    {
        if (chartAdapter.IsDrawing || chartAdapter.IsDrawingStarted)
            return false;

        var candlestickPlot = Plot.PlottableList.OfType<CustomCandlestickPlot>().FirstOrDefault();
        if (candlestickPlot == null)
            return false;

        var mouseCoordinates = MouseExtensions.GetMouseCoordinates(this, e);
        var pt = candlestickPlot.Axes.GetSkPoint(mouseCoordinates);
        var screenPos = e.GetPosition(this);

        // Walks from the end of the list, where the topmost drawing is, so the drawing rendered on
        // top wins.
        for (int i = Plot.PlottableList.Count - 1; i >= 0; i--)
        {
            if (Plot.PlottableList[i] is not AbstractDrawingPlottable drawingPlottable
                || drawingPlottable.DrawingState != DrawingState.DrawingEnded
                || !drawingPlottable.IsPointNear(pt, out int pointIndex))
                continue;

            if (pointIndex >= 0)
                return false;

            drwLockUiParent?.ShowDrawingLockPanel(drawingPlottable, screenPos);
            return true;
        }
        return false;
    }

    /// <summary>
    /// While the lock panel is open, a click on empty chart area hides it and a click on the body
    /// of another drawing switches the panel to that drawing.
    /// </summary>
    internal void TrySwitchDrawingLockPanel(MouseButtonEventArgs e)
    {
        if (drwLockUiParent is not { IsDrawingLockPanelOpen: true })
            return;

        var candlestickPlot = Plot.PlottableList.OfType<CustomCandlestickPlot>().FirstOrDefault();
        if (candlestickPlot == null)
            return;

        var mouseCoordinates = MouseExtensions.GetMouseCoordinates(this, e);
        var pt = candlestickPlot.Axes.GetSkPoint(mouseCoordinates);

        // Click on empty area -> hide lock panel
        if (MouseOverPlottableIndex == 0)
        {
            drwLockUiParent.HideDrawingLockPanel();
            return;
        }

        if (MouseOverPlottableIndex <= 0 || MouseOverPlottableIndex >= Plot.PlottableList.Count)
            return;

        if (Plot.PlottableList[MouseOverPlottableIndex] is not AbstractDrawingPlottable newDrawing)
            return;

        if (!newDrawing.IsPointNear(pt, out int pointIndex))
            return;
        if (pointIndex >= 0)
            return;

        drwLockUiParent.SwitchDrawingLockPanel(newDrawing);
    }
    /// <summary>
    /// Called after each render that changed the axes. Tells programmatic changes from user pans,
    /// records pan activity and margins, and signals when history should be loaded.
    /// </summary>
    private void RenderAxisLimitsChanged(object? sender, RenderDetails details)
    {
        double left = Plot.Axes.Bottom.Range.Min;
        double right = Plot.Axes.Bottom.Range.Max;
        if (isRangeResizing)
        {
            isRangeResizing = false;
        }
        else
        {
            // Tolerance of 1e-12 days, so float noise from rendering does not count as a pan.
            bool rangeChanged = lastXMin == null || Math.Abs(left - lastXMin.Value) > 0.000000000001 || Math.Abs(right - lastXMax!.Value) > 0.000000000001;
            bool shouldEvaluateYByX = isYAutoscale && chartAdapter.ChartGenericConfiguration.AutoScaleY;
            // With Y autoscale active a Y-only change comes from the autoscaler, so only X moves
            // count as user activity then.
            if (rangeChanged || !shouldEvaluateYByX)
            {
                lastAutoScrollActivityUtc = DateTime.UtcNow;
                UpdateRightLimitDistance();
                UpdateYLimitDistances();
            }
        }
        lastXMin = left;
        lastXMax = right;
        if (Plot.Axes.GetLimits().XRange.Min <= minPlottableDate && !IsDataRequiredFlag)
            ProxyAxisLimitsChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Same rule as CaptureRightLimitDistance, plus null checks, used after user pans.
    /// </summary>
    private void UpdateRightLimitDistance()
    {
        if (Ohlcs == null || Ohlcs.Count == 0 || CandlestickPlot == null)
            return;
        double rightLimit = Plot.Axes.Bottom.Range.Max;
        double latestX = Latest.ToOADate();
        double candleWidth = GetCandleWidthDays() * 0.5;
        if (rightLimit >= latestX - candleWidth)
            distanceToRightLimit = rightLimit - latestX;
    }
    /// <summary>
    /// Re-learns the top and bottom margins after a user pan, but only while the newest candle is
    /// fully visible; a negative gap leaves the old value.
    /// </summary>
    private void UpdateYLimitDistances()
    {
        if (Ohlcs == null || Ohlcs.Count == 0 || CandlestickPlot == null)
            return;
        var latestVisibleCandle = Ohlcs[^1];
        if (!IsCandleWithinYRange(latestVisibleCandle.High, latestVisibleCandle.Low))
            return;
        double top = Plot.Axes.Right.Range.Max;
        double bottom = Plot.Axes.Right.Range.Min;
        double topDistance = top - latestVisibleCandle.High;
        double bottomDistance = latestVisibleCandle.Low - bottom;
        if (topDistance >= 0)
            distanceToTopLimit = topDistance;
        if (bottomDistance >= 0)
            distanceToBottomLimit = bottomDistance;
    }
    private void ChartPaletteChanged()
    {
        ApplyColors(chartPalette);
        Refresh();
    }
    private void ChartGenericConfigurationPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "")
            return;
        // When the setting ends up enabled, autoscaling is re-armed and the pane-aware fit runs
        // right away.
        if (chartAdapter.ChartGenericConfiguration.AutoScaleY)
        {
            isYAutoscale = true;
            ApplyPaneAwareYRefit();
        }
    }
    private void ChartFontChanged()
    {
        ApplyFonts();
        Refresh();
    }
    private void TimeConfigurationTimeZoneChanged(TimeZoneChangedParams e)
    {
        UpdateTimeZone(e.NewTimeZone);
    }
    private void InteractionMouseEnter(object sender, MouseEventArgs e)
    {
        // The chart takes keyboard focus only if its window is active, so hovering does not pull
        // focus from another window.
        ChartInteraction.CheckPressedKeys();
        FocusIfWindowActive();
        ChartInteraction.MouseEnter();
    }
    private void InteractionMouseLeave(object sender, MouseEventArgs e)
    {
        ChartInteraction.MouseLeave();
    }
    /// <summary>
    /// A released button ends, in order of priority, a pane drag, an order drag, or axis scaling.
    /// </summary>
    private void HandleMouseUp(object sender, MouseButtonEventArgs e)
    {
        ChartInteraction.MouseUp(default, e);
        if (paneDragOwner is not null)
        {
            EndPaneIndicatorDrag();
            e.Handled = true;
            return;
        }
        if (isOrderDragActive)
        {
            isOrderDragActive = false;
            if (IsMouseCaptured)
                ReleaseMouseCapture();
            Plot.PlottableList.OfType<OrderAndPositionsPlottable>().FirstOrDefault()?.EndDrag();
            Refresh();
            e.Handled = true;
            return;
        }
        AxisScalingMouseUp(sender, e);
    }
    private void OrderDragMouseMove(object sender, MouseEventArgs e)
    {
        if (!isOrderDragActive)
            return;
        var ordersPlottable = Plot.PlottableList.OfType<OrderAndPositionsPlottable>().FirstOrDefault();
        if (ordersPlottable == null)
            return;
        // The order line follows the pointer Y in plot pixels while a drag started in
        // HandleMouseDown is active.
        ordersPlottable.UpdateDrag(GetMouseYPosition(e));
        Refresh();
    }
    /// <summary>
    /// After ChartInteraction, a left press is offered in turn to order clicks, order drags, pane
    /// band drags and the drawing lock panel; the first one that takes it marks the event handled.
    /// </summary>
    private void HandleMouseDown(object sender, MouseButtonEventArgs e)
    {
        ChartInteraction.MouseDown(default, e);
        if (e.Handled)
            return;

        if (e.ChangedButton == MouseButton.Left && CandlestickPlot != null)
        {
            float xPosition = GetMouseXPosition(e);
            float yPosition = GetMouseYPosition(e);

            var ordersPlottable = Plot.PlottableList.OfType<OrderAndPositionsPlottable>().FirstOrDefault();
            if (ordersPlottable != null && ordersPlottable.TryHandleClick(xPosition, yPosition))
            {
                e.Handled = true;
                return;
            }
            if (ordersPlottable != null && ordersPlottable.TryBeginDrag(xPosition, yPosition))
            {
                // Capturing the mouse keeps move and up events coming while the pointer leaves the
                // control during the drag.
                CaptureMouse();
                isOrderDragActive = true;
                e.Handled = true;
                Refresh();
                return;
            }

            // Liegt der Klick auf dem Rand oder der Skala eines Pane-Indikators,
            // greift der Indikator-Drag.
            if (TryBeginPaneIndicatorDrag(xPosition, yPosition, out var owner, out var mode) && owner is not null)
            {
                BeginPaneIndicatorDrag(owner, mode, yPosition);
                e.Handled = true;
                return;
            }

            if (TryShowDrawingLockPanel(e))
            {
                e.Handled = true;
                Refresh();
                return;
            }

            TrySwitchDrawingLockPanel(e);
        }

        AxisScalingMouseDown(sender, e);
        HandleHeatmapClick(e);
    }
    private void FocusIfWindowActive()
    {
        if (IsKeyboardFocused)
            return;
        var parentWindow = Window.GetWindow(this);
        if (parentWindow != null && parentWindow.IsActive)
            Keyboard.Focus(this);
    }
    /// <summary>
    /// Applies the theme colors to background, grid, axes and crosshair, then re-creates the
    /// background text and fonts so they use the new theme too.
    /// </summary>
    private void ApplyColors(ChartPalette chartPalette)
    {
        Plot.FigureBackground.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartBackground].ConvertToPlotColor();
        Plot.Axes.DefaultGrid.MajorLineColor = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Bottom.FrameLineStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Bottom.MinorTickStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Bottom.MajorTickStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Bottom.TickLabelStyle.ForeColor = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartAxisXText].ConvertToPlotColor();
        Plot.Axes.Right.FrameLineStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Right.MinorTickStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Right.MajorTickStyle.Color = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartGrid].ConvertToPlotColor();
        Plot.Axes.Right.TickLabelStyle.ForeColor = chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartAxisYText].ConvertToPlotColor();
        UpdateBackgroundTextColor();
        if (chartAdapter.ChartGenericConfiguration.ShowBackgroundSymbolText)
            ShowBackgroundText();
        Crosshair.LineColor = this.chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartCrosshairLine].ConvertToPlotColor();
        Crosshair.HorizontalLine.LabelFontColor = this.chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartBackground].ConvertToPlotColor();
        Crosshair.VerticalLine.LabelFontColor = this.chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartBackground].ConvertToPlotColor();
        Crosshair.TextBackgroundColor = this.chartPalette.GetToolsTheme.HexDictionary[ApplicationCore.Primitives.Enums.Configuration.ThemeColorType.ChartCrosshairLine].ConvertToPlotColor();
        ApplyFonts();
    }
    public void ApplyFonts()
    {
        // Uses the configured Windows font family when chosen, otherwise ScottPlot's default font.
        string fontName = chartAdapter.FontFamilyConfiguration.ChartFontFamilyConfigurationModel.FontType == ApplicationCore.Primitives.Enums.Configuration.FontType.WindowsFontFamily ?
            chartAdapter.FontFamilyConfiguration.ChartFontFamilyConfigurationModel.FontFamilyName
            : Fonts.Default;
        Plot.Axes.Right.TickLabelStyle.FontName = fontName;
        Plot.Axes.Bottom.TickLabelStyle.FontName = fontName;
        Plot.Axes.Right.TickLabelStyle.FontSize = chartAdapter.ChartGenericConfiguration.FontSize;
        Plot.Axes.Bottom.TickLabelStyle.FontSize = chartAdapter.ChartGenericConfiguration.FontSize;
        Crosshair.VerticalLine.LabelStyle.FontName = fontName;
        Crosshair.HorizontalLine.LabelStyle.FontName = fontName;
        Crosshair.VerticalLine.LabelStyle.FontSize = chartAdapter.ChartGenericConfiguration.FontSize;
        Crosshair.HorizontalLine.LabelStyle.FontSize = chartAdapter.ChartGenericConfiguration.FontSize;
        if (ChartStatusInfo != null)
            ChartStatusInfo.ApplyFontSize(chartAdapter.ChartGenericConfiguration.FontSize, fontName);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var position = GetMousePosition(e);
        ChartInteraction.OnMouseMove(position, e);
    }
    /// <summary>
    /// Returns the pointer both in device-independent units and multiplied by the DPI scale for
    /// device pixels.
    /// </summary>
    private DpiMousePosition GetMousePosition(MouseEventArgs e)
    {
        var position = e.MouseDevice.GetPosition(this);
        var dpi = VisualTreeHelper.GetDpi(this);

        return new DpiMousePosition(
          (float)position.X,
          (float)position.Y,
          (float)(position.X * dpi.DpiScaleX),
          (float)(position.Y * dpi.DpiScaleY)
        );
    }
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape finishes a polyline. For VerticalMasterAnchoredRange any key finishes the
        // drawing.
        if ((e.Key == Key.Escape && chartAdapter.CurrentDrawElement == DrawElementType.LongLine) || chartAdapter.CurrentDrawElement == DrawElementType.VerticalMasterAnchoredRange)
            chartAdapter.FinishDrawing();
        if (e.Key == Key.Delete)
        {
            // Before Delete is forwarded, the point index is reset so the whole hovered drawing is
            // targeted.
            mouseOverPointIndex = -1;
            if (MouseOverPlottableIndex > 0 && Plot.PlottableList.Count > MouseOverPlottableIndex)
            {
                if (Plot.PlottableList[MouseOverPlottableIndex] is IDrawingPlottable drawingPlottable)
                    MouseOverPlottableIndex = Plot.PlottableList.IndexOf(drawingPlottable);
            }
        }
        ChartInteraction.KeyDown(e.Key);
    }
    protected override void OnKeyUp(KeyEventArgs e)
    {
        ChartInteraction.KeyUp(e.Key);
        base.OnKeyUp(e);
    }
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        var mods = Keyboard.Modifiers;
        bool shift = (mods & ModifierKeys.Shift) != 0;
        bool ctrl = (mods & ModifierKeys.Control) != 0;

        // Exactly one modifier zooms a single axis around the pointer; both or none fall through.
        if (shift ^ ctrl) // genau einer der beiden Modifier: Achsen-Zoom um die Mausposition
        {
            e.Handled = true;
            // One notch is 120 units. Example: Delta 240 gives 2 steps and factor (1/1.1)^2, about
            // 0.83, so the span shrinks; negative deltas widen it; small deltas still count as one
            // step.
            int steps = e.Delta / 120;
            if (steps == 0) steps = Math.Sign(e.Delta);
            double wheelFactor = Math.Pow(1 / wheelZoomStep, steps);
            var coords = MouseExtensions.GetMouseCoordinates(this, e);
            if (shift)
                ZoomYAroundAnchoredValueLimits(coords.Y, wheelFactor); // Shift + Scrollrad = Y-Achse Zoom
            else
                ZoomXAroundAnchoredValueLimits(coords.X, wheelFactor); // Ctrl + Scrollrad = X-Achse Zoom
            Refresh();
            return;
        }

        if (chartAdapter.ChartGenericConfiguration.MouseWheelZoomModeConfigurationModel.Type == ChartZoomMode.XAxisOnly
            && IsPointerOverDrawableArea(e))
        {
            e.Handled = true;
            int steps = e.Delta / 120;
            if (steps == 0) steps = Math.Sign(e.Delta);
            double wheelFactor = Math.Pow(1 / wheelZoomStep, steps);
            // In X-only mode the right edge is the anchor, so the newest candles stay in place
            // while the span changes.
            ZoomXAroundAnchoredValueLimits(Plot.Axes.Bottom.Range.Max, wheelFactor); // der rechte Rand der Anzeige bleibt fest
            Refresh();
            return;
        }

        // Other wheel input goes to ScottPlot's default handling; over the plot or Y axis this
        // turns Y autoscale off first.
        if (IsPointerOverYAxis(e) || IsPointerOverDrawableArea(e))
            isYAutoscale = false;
        base.OnPreviewMouseWheel(e);
    }
    private bool IsPointerOverDrawableArea(MouseEventArgs e)
    {
        var pos = e.GetPosition(this);
        var dpi = VisualTreeHelper.GetDpi(this);
        double scale = Plot.ScaleFactor;
        // Device pixels divided by ScottPlot's scale factor give the units of LastRender.DataRect.
        float dx = (float)(pos.X * dpi.DpiScaleX / scale);
        float dy = (float)(pos.Y * dpi.DpiScaleY / scale);
        var data = Plot.LastRender.DataRect;
        return dx >= data.Left && dx <= data.Right && dy >= data.Top && dy <= data.Bottom;
    }
    private bool IsPointerOverYAxis(MouseEventArgs e)
    {
        var pos = e.GetPosition(this);
        var dpi = VisualTreeHelper.GetDpi(this);
        double scale = Plot.ScaleFactor;
        float dx = (float)(pos.X * dpi.DpiScaleX / scale);
        var data = Plot.LastRender.DataRect;
        // Anything right of the data rectangle is treated as the Y axis strip.
        return data.Width > 0 && dx > data.Right; // right of the data area = y-axis
    }
    private void ZoomXAroundAnchoredValueLimits(double anchor, double factor)
    {
        var x = Plot.Axes.Bottom;
        double min = x.Range.Min, max = x.Range.Max;
        // The anchor value stays at the same place on screen. Example: range 0..10, anchor 10,
        // factor 0.5 gives 5..10.
        x.Range.Min = anchor + (min - anchor) * factor;
        x.Range.Max = anchor + (max - anchor) * factor;
    }
    private void ZoomYAroundAnchoredValueLimits(double anchor, double factor)
    {
        // A manual Y zoom turns autoscaling off so the next render does not undo it.
        isYAutoscale = false;
        var y = Plot.Axes.Right;
        double min = y.Range.Min, max = y.Range.Max;
        y.Range.Min = anchor + (min - anchor) * factor;
        y.Range.Max = anchor + (max - anchor) * factor;
    }
    private void TimeExtend(object sender, MouseButtonEventArgs e)
    {
        isTimeExtending = true;
        try
        {
            Point position = e.GetPosition(this);
            // Only double-clicks in the bottom or right padding, the axis areas, trigger a refit.
            bool isInXAxisArea = position.Y >= ActualHeight - Plot.LastRender.Padding.Bottom;
            bool isInYAxisArea = position.X >= ActualWidth - Plot.LastRender.Padding.Right;
            if (!isInXAxisArea && !isInYAxisArea)
                return;
            FitInitialViewRange();
        }
        finally
        {
            e.Handled = true;
            isTimeExtending = false;
        }
    }
    private void AxisScalingMouseDown(object sender, MouseButtonEventArgs e)
    {
        // While a double-click is being handled, a new press does not start axis scaling.
        if (!isScalingXAxis && !isScalingYAxis && isTimeExtending)
            return;
        Point position = e.GetPosition(this);
        // The expression reduces to the data area's bottom edge; a press below it starts X
        // scaling.
        float xAxisTopY = Plot.LastRender.FigureRect.Bottom - (Plot.LastRender.FigureRect.Bottom - Plot.LastRender.DataRect.Bottom);
        if (position.Y >= xAxisTopY && !isTimeExtending)
        {
            isScalingXAxis = true;
            axisRangesMouseSettingsStartPosition = position;
            e.Handled = true;
            IsBaseActionsEnabled = false;
            // Pausing the user processor keeps ScottPlot from panning while the axis is being
            // scaled.
            ChartInteraction.DisableUserProcessor();
            return;
        }
        float yAxisLeftX = Plot.LastRender.FigureRect.Right - (Plot.LastRender.FigureRect.Right - Plot.LastRender.DataRect.Right);
        if (position.X >= yAxisLeftX && !isTimeExtending)
        {
            isScalingYAxis = true;
            axisRangesMouseSettingsStartPosition = position;
            e.Handled = true;
            IsBaseActionsEnabled = false;
            ChartInteraction.DisableUserProcessor();
        }
    }
    private void AxisScalingMouseMove(object sender, MouseEventArgs e)
    {
        if (!isScalingXAxis && !isScalingYAxis || isTimeExtending)
            return;
        Point position = e.GetPosition(this);
        if (isScalingXAxis)
        {
            var diff = axisRangesMouseSettingsStartPosition.X - position.X;
            // Example: dragging 50 px left gives diff 50 and factor 0.8, so the span shrinks by
            // 20% around its center; the factor is clamped to 0.5..2 per event.
            double factor = 1 - (diff / 250);
            factor = Math.Max(0.5, Math.Min(2, factor));
            double span = (Plot.Axes.Bottom.Range.Max - Plot.Axes.Bottom.Range.Min) * factor;
            double center = (Plot.Axes.Bottom.Range.Max + Plot.Axes.Bottom.Range.Min) / 2.0;
            Plot.Axes.Bottom.Range.Min = center - span / 2.0;
            Plot.Axes.Bottom.Range.Max = center + span / 2.0;
            Refresh();
            axisRangesMouseSettingsStartPosition = position;
            e.Handled = true;
            return;
        }
        if (isScalingYAxis)
        {
            isYAutoscale = false;
            // The same rule applies vertically, with upward moves shrinking the span; manual Y
            // scaling disables autoscale.
            var diff = axisRangesMouseSettingsStartPosition.Y - position.Y;
            double factor = 1 - (diff / 250);
            factor = Math.Max(0.5, Math.Min(2, factor));
            double span = (Plot.Axes.Right.Range.Max - Plot.Axes.Right.Range.Min) * factor;
            double center = (Plot.Axes.Right.Range.Max + Plot.Axes.Right.Range.Min) / 2.0;
            Plot.Axes.Right.Range.Min = center - span / 2.0;
            Plot.Axes.Right.Range.Max = center + span / 2.0;
            Refresh();
            axisRangesMouseSettingsStartPosition = position;
            e.Handled = true;
        }
    }
    private void AxisScalingMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (isTimeExtending)
            return;
        // Both scaling modes end together and the user processor is re-enabled, even if no scaling
        // was active.
        isScalingXAxis = false;
        isScalingYAxis = false;
        e.Handled = true;
        IsBaseActionsEnabled = true;
        ChartInteraction.EnableUserProcessor();
    }
    /// <summary>
    /// Main move handler: pane drags take priority; otherwise it moves the crosshair, drags a
    /// drawing or the chart while the left button is held, or updates hover state when released,
    /// then broadcasts the crosshair and redraws.
    /// </summary>
    private void MouseMoved(object sender, MouseEventArgs e)
    {
        if (HandlePaneDragMouseMove(e))
            return;
        Coordinates coordinates = MouseExtensions.GetMouseCoordinates(this, e);
        isMouseDown = e.LeftButton == MouseButtonState.Pressed;
        LastMouseCoordinates = coordinates;
        UpdateCrosshairPosition(coordinates);
        if (CandlestickPlot != null)
        {
            Crosshair.HorizontalLine.Text = coordinates.Y.ToChartDisplayString(chartAdapter.ChartGenericConfiguration.PrecisionShortenFromEnabled, chartAdapter.ChartGenericConfiguration.PrecisionShortenFrom);
            // The label offset grows with the text length, 2 per character.
            Crosshair.HorizontalLine.LabelStyle.OffsetX = Crosshair.HorizontalLine.Text.Length * 2;
        }
        if (e.LeftButton == MouseButtonState.Pressed && !chartAdapter.IsDrawing)
        {
            int plottableIndex = MouseOverPlottableIndex;
            // Index 0 is the candle plot after ChartInitialize, so it serves as the "no drawing"
            // marker; drawings that cannot be dragged also fall back to it.
            IDrawingPlottable? drawingPlottable = (plottableIndex > 0 && plottableIndex < Plot.PlottableList.Count)
                ? Plot.PlottableList[plottableIndex] as IDrawingPlottable
                : null;
            if (drawingPlottable != null && !drawingPlottable.CanDrag)
            {
                plottableIndex = 0;
                drawingPlottable = null;
            }

            // Dragging the chart itself needs the user processor on so ScottPlot can pan.
            if (plottableIndex == 0) // moving the chart itself?
            {
                if (!IsBaseActionsEnabled)
                {
                    ChartInteraction.EnableUserProcessor();
                    IsBaseActionsEnabled = true;
                }
            }
            else if (drawingPlottable != null)
            {
                var figurePlottable = drawingPlottable;
                if (IsBaseActionsEnabled)
                {
                    // While a drawing is dragged the processor is paused, so the chart does not
                    // pan under it.
                    ChartInteraction.DisableUserProcessor();
                    IsBaseActionsEnabled = false;
                }
                //snap to nearest low/high
                if (SnapDrawingsToExtremums)
                    SnapToExtremum(ref coordinates);
                // -1 moves the whole figure by the pointer delta; otherwise only the grabbed
                // control point moves.
                if (mouseOverPointIndex == -1)
                    figurePlottable.MoveFigureTo(ref lastMouseCoordinate, ref coordinates);
                else if (mouseOverPointIndex < figurePlottable.Points.Count)
                    figurePlottable.Points[mouseOverPointIndex].Coordinates = coordinates;
                // Level drawings also move their linked level through the adapter.
                if (figurePlottable is IDrawingLevelPlottable levelPlot && levelPlot.Level != null && !chartAdapter.IsDrawing)
                    chartAdapter.MoveLevel(levelPlot, coordinates.Y, coordinates.X);
            }
        }
        else if (!isMouseDown)
        {

            if (!IsBaseActionsEnabled)
            {
                ChartInteraction.EnableUserProcessor();
                IsBaseActionsEnabled = true;
            }
            mouseOverPointIndex = -1;
            // The first move after the button goes up finishes a drag: level moves are finalized
            // and drawings saved, unless drawing or cleaning is in progress.
            if (wasMouseDown) //mouse button has just been released
            {
                var adapter = chartAdapter;
                if (adapter is not null && !adapter.IsDrawingStarted && !adapter.IsCleaning)
                {
                    chartAdapter.OnLevelDragEnded();
                    chartAdapter.SavePlottables();
                }
            }
            var candlestickPlot = Plot.PlottableList.OfType<CustomCandlestickPlot>().FirstOrDefault();
            if (candlestickPlot != null)
            {
                var pt = candlestickPlot.Axes.GetSkPoint(coordinates);
                // Hover flags are reset first; then the first drawing in list order near the
                // pointer becomes the hovered one.
                foreach (var plottable in Plot.PlottableList)
                    if (plottable is IDrawingPlottable drawingPlottable) drawingPlottable.IsMouseOver = false;
                bool framePlottableWasFound = false;
                if (!chartAdapter.IsDrawing)
                {
                    foreach (IPlottable plottable in Plot.PlottableList)
                    {
                        if (plottable is not IDrawingPlottable figurePlottable)
                            continue;
                        if (chartAdapter.IsDrawing)
                            break;
                        bool isNear = figurePlottable.IsPointNear(pt, out int pointIndex);
                        figurePlottable.IsMouseOver = isNear;
                        if (isNear)
                        {
                            mouseOverPointIndex = pointIndex;
                            MouseOverPlottableIndex = Plot.PlottableList.IndexOf(plottable);
                            framePlottableWasFound = true;
                            break;
                        }
                    }
                }
                // No hit means the chart itself is under the pointer.
                if (!framePlottableWasFound)
                    MouseOverPlottableIndex = 0;
            }
        }
        lastMouseCoordinate = coordinates;
        wasMouseDown = isMouseDown;
        // Sends the snapped position to charts of the same pair.
        CrosshairSynchronizer.Instance.UpdateCrosshair(CurrencyPair, Crosshair.X, Crosshair.Y);
        Refresh();
    }
    /// <summary>
    /// Pointer position in ScottPlot pixel units, the same space as LastRender and LastBandRects.
    /// </summary>
    private float GetMouseXPosition(MouseEventArgs e)
    {
        var dpi = VisualTreeHelper.GetDpi(this);
        var scale = Plot.ScaleFactor;
        return (float)(e.GetPosition(this).X * dpi.DpiScaleX / scale);
    }
    private float GetMouseYPosition(MouseEventArgs e)
    {
        var dpi = VisualTreeHelper.GetDpi(this);
        var scale = Plot.ScaleFactor;
        return (float)(e.GetPosition(this).Y * dpi.DpiScaleY / scale);
    }

    /// <summary>
    /// Prüft, ob die Mausposition auf dem oberen Rand (Resize) oder rechts neben
    /// einem Pane-Indikator-Feld (Y-Skalierung) liegt.
    /// </summary>
    internal bool TryBeginPaneIndicatorDrag(float xPx, float yPx, out AbstractIndicator? owner, out DragMode mode)
    {
        owner = null;
        mode = DragMode.Resize;
        if (CandlestickPlot == null)
            return false;

        // The first band in LastBandRects that matches wins. A point near the top edge always
        // means resize, even if it is also right of the band.
        foreach (var (candIndicator, bandRect) in CandlestickPlot.LastBandRects)
        {
            if (Math.Abs(yPx - bandRect.Top) <= PaneBorderResizeMarginPx)
            {
                owner = candIndicator;
                mode = DragMode.Resize;
                return true;
            }
            // Right of the band, the scale strip, starts scaling the pane's Y range.
            if (xPx >= bandRect.Right && yPx >= bandRect.Top && yPx <= bandRect.Bottom)
            {
                owner = candIndicator;
                mode = DragMode.Minimize;
                return true;
            }
        }
        return false;
    }
    private void BeginPaneIndicatorDrag(AbstractIndicator owner, DragMode mode, float startYPx)
    {
        // Drag start values are captured so each move is computed from them rather than from the
        // last event.
        paneDragOwner = owner;
        paneDragMode = mode;
        paneDragStartY = startYPx;
        switch (mode)
        {
            case DragMode.Resize:
                paneDragResizeStartHeight = owner.PaneBandHeight;
                break;
            case DragMode.Minimize:
                var (lower, upper) = owner.GetPaneYRange();
                paneDragMinStartLower = lower;
                paneDragMinStartUpper = upper;
                break;
        }
        Cursor = Cursors.SizeNS;
        if (IsBaseActionsEnabled)
        {
            ChartInteraction.DisableUserProcessor();
            IsBaseActionsEnabled = false;
        }
        // Capture keeps move and up events coming when the pointer leaves the control mid-drag.
        if (!IsMouseCaptured)
            CaptureMouse();
    }
    private void UpdatePaneIndicatorDrag(float yPx)
    {
        if (paneDragOwner is null)
            return;
        switch (paneDragMode)
        {
            case DragMode.Resize:
                UpdatePaneDragResize(yPx);
                break;
            case DragMode.Minimize:
                UpdatePaneDragMinimize(yPx);
                break;
        }
    }
    private void UpdatePaneDragResize(float yPx)
    {
        // Example: start height 100 at y 300, pointer at y 280, delta 20, new height 120. The
        // height never goes below 1.
        float delta = paneDragStartY - yPx;  // nach oben = wachsen
        int next = paneDragResizeStartHeight + (int)Math.Round(delta);
        if (next < 1)
            next = 1;
        paneDragOwner!.TryResizePaneBand(next);
        Refresh();
    }
    private void UpdatePaneDragMinimize(float yPx)
    {
        // Exponential in the drag distance: 150 px down widens the range by e (about 2.72), 150 px
        // up narrows it to about 0.37, around the original center. Example: 0..100 with k = e
        // gives about -85.9..185.9.
        double k = Math.Exp((yPx - paneDragStartY) / 150d); // nach unten = Bereich vergroessern
        double startCenter = (paneDragMinStartLower + paneDragMinStartUpper) / 2.0;
        double newHalf = (paneDragMinStartUpper - paneDragMinStartLower) / 2.0 * k;
        paneDragOwner!.SetPaneYRange(startCenter - newHalf, startCenter + newHalf);
        Refresh();
    }
    private void EndPaneIndicatorDrag()
    {
        if (paneDragOwner is null)
            return;
        // Clearing the owner ends the drag; the cursor goes back to the crosshair and input and
        // capture are released.
        paneDragOwner = null;
        Cursor = Cursors.Cross;
        if (!IsBaseActionsEnabled)
        {
            ChartInteraction.EnableUserProcessor();
            IsBaseActionsEnabled = true;
        }
        if (IsMouseCaptured)
            ReleaseMouseCapture();
    }
    /// <summary>
    /// Returns true only while a pane drag continues with the button held. A drag whose button was
    /// released without a MouseUp is ended here. Otherwise only the cursor hint is updated.
    /// </summary>
    private bool HandlePaneDragMouseMove(MouseEventArgs e)
    {
        float yPx = GetMouseYPosition(e);
        float xPx = GetMouseXPosition(e);

        if (paneDragOwner is not null)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdatePaneIndicatorDrag(yPx);
                return true;
            }
            EndPaneIndicatorDrag();
        }
        // Cursor-Hinweis: Pane-Rand, Pane-Skala oder verschiebbare Order
        bool nearIndicatorBorder = e.LeftButton != MouseButtonState.Pressed
                                   && TryBeginPaneIndicatorDrag(xPx, yPx, out _, out _);
        var ordersPlottable = Plot.PlottableList.OfType<OrderAndPositionsPlottable>().FirstOrDefault();
        bool nearDraggableOrder = !isOrderDragActive
                                  && ordersPlottable is not null
                                  && ordersPlottable.IsOverDraggableOrder(xPx, yPx);

        if (nearIndicatorBorder || nearDraggableOrder || isOrderDragActive)
        {
            if (Cursor != Cursors.SizeNS)
                Cursor = Cursors.SizeNS;
        }
        else if (Cursor == Cursors.SizeNS)
        {
            Cursor = Cursors.Cross;
        }
        return false;
    }
    public override void Refresh()
    {
        // A hidden chart skips rendering, which keeps background timers and live updates from
        // drawing it.
        if(IsVisible)
            base.Refresh();
    }
    #endregion
    /// <summary>
    /// Unhooks configuration, input, synchronizer and render events, stops both timers and disposes
    /// the candle plot and ScottPlot instance.
    /// </summary>
    public void Dispose()
    {
        chartPalette.GetToolsTheme.ChartThemeChanged -= ChartPaletteChanged;
        chartAdapter.ChartGenericConfiguration.FontSizeChanged -= ChartFontChanged;
        chartAdapter.ChartGenericConfiguration.CrosshairSettingsChanged -= CrosshairSettingsChanged;
        chartAdapter.ChartGenericConfiguration.PropertyChanged -= ChartGenericConfigurationPropertyChanged;
        chartAdapter.FontFamilyConfiguration.ChartFontFamilyChanged -= ChartFontChanged;
        chartAdapter.TimeConfiguration.TimeZoneChanged -= TimeConfigurationTimeZoneChanged;
        MouseMove -= MouseMoved;
        MouseEnter -= ChartMouseEnter;
        MouseLeave -= ChartMouseLeave;
        SizeChanged -= OnSizeChanged;
        Loaded -= OnLoaded;
        MouseEnter -= InteractionMouseEnter;
        MouseLeave -= InteractionMouseLeave;
        MouseUp -= HandleMouseUp;
        MouseDown -= HandleMouseDown;
        MouseDoubleClick -= TimeExtend;
        MouseMove -= AxisScalingMouseMove;
        DrawnFiguresSingleton.OnPlottablesUpdated -= PlottablesUpdated;
        CrosshairSynchronizer.Instance.UnregisterCrosshair(CurrencyPair, Crosshair);
        CrosshairSynchronizer.Instance.CrosshairChanged -= OnCrosshairChanged;
        CrosshairSynchronizer.Instance.CrosshairsHidden -= DeletePairWasRequested;

        timeRemainingTimer?.Stop();
        timeRemainingTimer = null;

        if (Plot?.RenderManager?.AxisLimitsChanged != null)
            Plot.RenderManager.AxisLimitsChanged -= RenderAxisLimitsChanged;
        if (Plot?.RenderManager != null)
        {
            Plot.RenderManager.PreRenderLock -= PreRenderPlottablesUpdated;
            Plot.RenderManager.PreRenderLock -= PreRenderAutoscaleY;
        }
        CandlestickPlot?.Dispose();
        try
        {
            // Exceptions from disposing the timer are swallowed so the remaining cleanup still
            // runs.
            refreshTimer.Dispose();
        }
        catch
        {
        }

        Plot?.Dispose();
    }
    /// <summary>
    /// Redraws each second so the time-remaining display counts down.
    /// </summary>
    private void TimeRemainingTimerTick(object? sender, EventArgs e)
    {
        Refresh();
    }
    #region Inner Classes
    /// <summary>
    /// Filled by StoreCurrentViewRange in this order: X span, Y span, last close.
    /// </summary>
    private record struct CurrentHistoricalRange(double LatestVisible, double LatestY1, double LatestY2);

    /// <summary>
    /// Resize changes a pane band's height; Minimize scales its Y value range.
    /// </summary>
    internal enum DragMode
    {
        Resize = 0,
        Minimize = 1,
    }
    #endregion
}
