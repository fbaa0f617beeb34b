/*
 * Renders a candlestick chart with volume bars as a ScottPlot plottable, and hosts indicators
 * drawn over it. UpdateSeriesCache builds separate rising and falling lists of wick points and
 * body and volume rects. RebuildBitmap draws those lists once into an offscreen SKImage, kept in
 * _Snapshot along with its screen _Bounds. The toggles for borders, volumes and antialiasing set
 * _NeedsCacheUpdate to mark that snapshot stale. RenderLast draws overlay indicators with the
 * visible candles, while RenderPaneOverlay stacks pane indicators in strips at the bottom of the
 * data area and records their rects for hit-testing. Both use GetTotalPaneBandHeight, so the strip
 * height and the space left above it agree.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Indicators;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender
{
    public sealed partial class CustomCandlestickPlot : ScottPlot.IPlottable, IRenderLast, IDisposable
    {
        public bool IsVisible
        {
            get => _IsVisible;
            set => _IsVisible = value;
        }

        public bool IsIndicatorsVisible
        {
            get => _IsIndicatorsVisible;
            set => _IsIndicatorsVisible = value;
        }

        public IAxes Axes
        {
            get => _Axes;
            set => _Axes = value;
        }

        /// <summary>
        /// The chart adds no entries to the legend.
        /// </summary>
        public IEnumerable<LegendItem> LegendItems => Array.Empty<LegendItem>();

        /// <summary>
        /// Overlay indicators render in list order in RenderLast, while pane indicators are stacked
        /// by RenderPaneOverlay walking the list backwards.
        /// </summary>
        public List<AbstractIndicator> Indicators { get; }
        private CurrencyPair _CurrencyPair;

        private const double BarWidthDays = 0.8;
        private const float CandleGapWidth = 0.15f;
        private const float VolumeWickWidth = 4f;

        private bool _IsVisible = true;
        private bool _IsIndicatorsVisible = true;

        private IAxes _Axes = new Axes();
        private readonly IVolumedOHLCSource _Data;
        private readonly ChartPalette _Palette;

        /// <summary>
        /// The paints are held as the palette returned them, and ApplyAntialiasingSetting and
        /// DrawCandlesticks change them in place.
        /// </summary>
        private readonly SKPaint _PaintRisingWick;
        private readonly SKPaint _PaintFallingWick;
        private readonly SKPaint _PaintRisingBody;
        private readonly SKPaint _PaintFallingBody;
        private readonly SKPaint _PaintRisingVolume;
        private readonly SKPaint _PaintFallingVolume;
        private readonly SKPaint _PaintRisingBorder;
        private readonly SKPaint _PaintFallingBorder;

        /// <summary>
        /// Wick lists hold endpoints in pairs, and SKPointMode.Lines draws one segment per pair,
        /// which is why their capacity is twice that of the body lists.
        /// </summary>
        private readonly List<SKPoint> _RisingWicks;
        private readonly List<SKPoint> _FallingWicks;
        /// <summary>
        /// DrawCandlesticks draws from these arrays but uses the lists' counts to decide whether to
        /// draw, so the arrays must be kept in step with the lists.
        /// </summary>
        private SKPoint[] _RisingWicksArray;
        private SKPoint[] _FallingWicksArray;

        private readonly List<SKRect> _RisingBodies;
        private readonly List<SKRect> _FallingBodies;
        private readonly List<SKRect> _RisingVolumeRects;
        private readonly List<SKRect> _FallingVolumeRects;

        private double _Width; 
        private const float CandleBorderThickness = 2f;
        private List<VolumedOHLC> _VisibleCandlesSource;
        private double _LastXMin;
        private double _LastXMax;
        private int _LastCandleCount;
        private double _LastYMin;
        private double _LastYMax;
        private double _LastPixelWidth;
        private double _LastPixelHeight;
        private int _LastVisibleCount;
        private double _RenderedXMin;
        private double _RenderedXMax;
        private double _RenderedYMin;
        private double _RenderedYMax;
        private float _LastBandHeight;
        /// <summary>
        /// Offscreen image of the drawn candles, placed on screen at _Bounds; RebuildBitmap
        /// replaces and disposes it, and Dispose releases it.
        /// </summary>
        private SKImage _Snapshot;
        private SKRect _Bounds;
        private bool _DisableAntialiasing;
        /// <summary>
        /// Candles handed to the indicators in RenderLast; while this list is empty, RenderLast
        /// draws nothing.
        /// </summary>
        private readonly List<VolumedOHLC> _VisibleCandles = new(2048);
        private readonly List<VolumedOHLC> _VisibleCandlesForVisiable = new(1500);
        private DateTime _CachedWindowStart = DateTime.MinValue;
        /// <summary>
        /// Pane strip rects from the last RenderPaneOverlay call, exposed through LastBandRects for
        /// hit-testing; cleared when no strip height remains.
        /// </summary>
        private readonly List<(AbstractIndicator Indicator, SKRect Rect)> _LastBandRects = [];
        private bool _IsFirstRender = true;
        /// <summary>
        /// Set by the toggles below and cleared only by RebuildBitmap, marking the snapshot as out
        /// of date.
        /// </summary>
        private bool _NeedsCacheUpdate = true;
        private bool _ShowCandleBorder = true;
        private bool _IsVolumesVisible = true;

        /// <summary>
        /// Full-data X and Y limits come straight from the source, so autoscaling covers every
        /// candle, not only the visible ones.
        /// </summary>
        public ScottPlot.AxisLimits GetAxisLimits() => _Data.GetLimits();
        public CoordinateRange GetLimitsY(double xMin, double xMax) => _Data.GetLimitsY(xMin, xMax);

        public IVolumedOHLCSource Data => _Data;
        public IReadOnlyList<(AbstractIndicator Indicator, SKRect Rect)> LastBandRects => _LastBandRects;
        /// <summary>
        /// OA-date X of the crosshair, copied to each pane indicator before it renders.
        /// </summary>
        public double? CrosshairOADateX { get; set; }
        public bool ShowCandleBorder
        {
            get => _ShowCandleBorder;
            set
            {
                // Only a real change flags the cache, so setting the same value again leaves the
                // snapshot marked current.
                if (_ShowCandleBorder != value)
                {
                    _ShowCandleBorder = value;
                    _NeedsCacheUpdate = true;
                }
            }
        }
        public bool IsVolumesVisible
        {
            get => _IsVolumesVisible;
            set
            {
                // Toggling volumes changes what DrawCandlesticks draws, so the snapshot is flagged
                // stale.
                if (_IsVolumesVisible != value)
                {
                    _IsVolumesVisible = value;
                    _NeedsCacheUpdate = true;
                }
            }
        }

        // Disables antialiasing for candlestick bodies, wicks, borders and volumes.
        public bool DisableAntialiasing
        {
            get => _DisableAntialiasing;
            set
            {
                // Repeated sets return early, so the paints are not touched and the cache is not
                // flagged without a change.
                if (_DisableAntialiasing == value)
                    return;

                _DisableAntialiasing = value;
                ApplyAntialiasingSetting(value);
                _NeedsCacheUpdate = true;
            }
        }

        /// <summary>
        /// Sets antialiasing on all eight candle paints at once, so bodies, borders, wicks and
        /// volumes always match each other.
        /// </summary>
        private void ApplyAntialiasingSetting(bool disable)
        {
            bool useAntialias = !disable;
            _PaintRisingBody.IsAntialias = useAntialias;
            _PaintFallingBody.IsAntialias = useAntialias;
            _PaintRisingBorder.IsAntialias = useAntialias;
            _PaintFallingBorder.IsAntialias = useAntialias;
            _PaintRisingWick.IsAntialias = useAntialias;
            _PaintFallingWick.IsAntialias = useAntialias;
            _PaintRisingVolume.IsAntialias = useAntialias;
            _PaintFallingVolume.IsAntialias = useAntialias;
        }

        /// <summary>
        /// Paints are read from the palette once here into readonly fields, so a different paint
        /// exposed by the palette later is not picked up.
        /// </summary>
        public CustomCandlestickPlot(IVolumedOHLCSource data, ChartPalette palette, CurrencyPair currencyPair)
        {
            _Data = data;
            _Palette = palette;

            _PaintRisingWick = palette.PaintRisingWick;
            _PaintFallingWick = palette.PaintFallingWick;
            _PaintRisingBody = palette.PaintRisingBody;
            _PaintFallingBody = palette.PaintFallingBody;
            _PaintRisingVolume = palette.PaintRisingVolume;
            _PaintFallingVolume = palette.PaintFallingVolume;
            _PaintRisingBorder = palette.PaintRisingBorder;
            _PaintFallingBorder = palette.PaintFallingBorder;

            _RisingWicks = new(capacity: 4096);
            _FallingWicks = new(capacity: 4096);
            _RisingBodies = new(capacity: 2048);
            _FallingBodies = new(capacity: 2048);
            _RisingVolumeRects = new(capacity: 2048);
            _FallingVolumeRects = new(capacity: 2048);
            // Empty arrays let DrawCandlesticks run before the first cache update without meeting
            // null.
            _RisingWicksArray = [];
            _FallingWicksArray = [];

            Indicators = new();
            _CurrencyPair = currencyPair;
        }

        public void RenderLast(RenderPack rp)
        {
            // Nothing is drawn while indicators are hidden or before any candles are visible.
            if (!IsIndicatorsVisible || _VisibleCandles.Count == 0 || rp == null)
                return;

            var dataRect = rp.DataRect.ToSKRect();

            // Reserve a strip at the bottom of the plot for pane indicators;
            // the other indicators use the area above this strip.
            float paneTotalHeight = GetTotalPaneBandHeight();
            // Example: a data rect from 0 to 600 with a pane total of 108 gives overlay indicators
            // an area ending at 492.
            SKRect availableRect =
                paneTotalHeight > 0
                    ? new SKRect(dataRect.Left, dataRect.Top, dataRect.Right, dataRect.Bottom - paneTotalHeight)
                    : dataRect;

            foreach (var indicator in Indicators)
            {
                // Pane indicators are skipped here and drawn only by RenderPaneOverlay.
                if (indicator.IsPaneIndicator)
                    continue;
                indicator.AvailableRect = availableRect;
                // Each overlay indicator receives the visible candles plus
                // _VisibleCandlesForVisiable as a second list.
                indicator.Render(rp, _VisibleCandles, _Palette, _Axes, _CurrencyPair, _VisibleCandlesForVisiable);
            }
        }

        /// <summary>
        /// Draws pane indicators in a dedicated strip at the plot bottom.
        /// </summary>
        public void RenderPaneOverlay(RenderPack rp)
        {
            if (rp == null)
                return;

            var bandHeight = GetTotalPaneBandHeight();
            // A zero total, which includes the case where indicators are hidden, clears the stored
            // rects so hit-tests find no strips.
            if (bandHeight <= 0)
            {
                _LastBandRects.Clear();
                return;
            }

            var dataRect = rp.DataRect.ToSKRect();
            var clip = rp.Canvas.DeviceClipBounds;
            // The background spans the whole strip area plus one pixel above it and six below the
            // data rect, and runs right to the canvas clip edge instead of dataRect.Right.
            var backgroundRect = new SKRect(
                dataRect.Left,
                dataRect.Bottom - bandHeight - 1f,
                clip.Right,
                dataRect.Bottom + 6f);
            rp.Canvas.DrawRect(backgroundRect, _Palette.PaintPrimaryNatrTable);

            // Pane indicators get the full candle list from the source, not the visible subset
            // RenderLast passes.
            var ohlcs = _Data.GetOHLCs();
            _LastBandRects.Clear();

            // Render from bottom to top so the first indicator is lowest; rects stored geometrically for hit-testing.
            var bandTop = dataRect.Bottom;
            // Trace with dataRect.Bottom 600 and pane indicators [A 60, B 40]: B is placed first
            // at 560..600, the gap moves bandTop to 556, then A sits at 496..556, so the last pane
            // indicator in the list ends up lowest.
            for (int i = Indicators.Count - 1; i >= 0; i--)
            {
                var indicator = Indicators[i];
                if (!indicator.IsPaneIndicator)
                    continue;
                int height = indicator.PaneBandHeight;
                // Strips with no height are skipped and get no hit-test rect.
                if (height <= 0)
                    continue;
                bandTop -= height;
                var rect = new SKRect(dataRect.Left, bandTop, dataRect.Right, bandTop + height);
                _LastBandRects.Add((indicator, rect));
                // The crosshair must be set before RenderPane so the strip draws it in this frame.
                indicator.CrosshairOADateX = CrosshairOADateX;
                indicator.RenderPane(rp, ohlcs, _Palette, _Axes, _CurrencyPair, rect);
                bandTop -= 4f; // gap below this strip before next
            }
        }

        /// <summary>
        /// Sums pane heights plus a 4-pixel gap per pane indicator; heights 60 and 40 give 100 + 8
        /// = 108. Returns 0 when indicators are hidden, so no space is reserved.
        /// </summary>
        private float GetTotalPaneBandHeight()
        {
            if (!IsIndicatorsVisible)
                return 0;
            float total = 0f;
            int count = 0;
            foreach (var i in Indicators)
            {
                if (!i.IsPaneIndicator)
                    continue;
                total += i.PaneBandHeight;
                count++;
            }
            if (count > 0)
                total += count * 4f; // gap 4px below each strip (including last)
            return total;
        }

        private void UpdateSeriesCache(ReadOnlySpan<VolumedOHLC> visibleCandles, double dataTop, SKRect dataRect, float bandPx)
        {
            // Candles and volumes are laid out above the pane strip. Example: Bottom 600 and
            // bandPx 108 give plotBottom 492 and volumeTop 492 - 73.8 = 418.2, so the volume
            // height is 15% of the plotBottom coordinate.
            float plotBottom  = dataRect.Bottom - bandPx;
            float volumeTop = plotBottom - plotBottom * 0.15f;

            // All six lists are emptied first so shapes from the previous view never remain.
            _RisingWicks.Clear();
            _FallingWicks.Clear();

            _RisingBodies.Clear();
            _FallingBodies.Clear();
            _RisingVolumeRects.Clear();
            _FallingVolumeRects.Clear();

            // The antialiasing setting picks the fill method; both receive the same dataTop,
            // plotBottom and volumeTop.
            if (DisableAntialiasing)
            {
                UpdateSeriesCacheNoAntialias(visibleCandles, dataTop, plotBottom, volumeTop);
            }
            else
            {
                UpdateSeriesCacheAntialias(visibleCandles, dataTop, plotBottom, volumeTop);
            }
        }

        /// <summary>
        /// Must run after the series cache is filled, since it only draws what the lists and wick
        /// arrays hold.
        /// </summary>
        private void RebuildBitmap(RenderPack rp, bool useRoundRects)
        {
            // Dispose previous snapshot, if any.
            _Snapshot?.Dispose();
            _Snapshot = null;

            // Define bitmap bounds in screen space, aligned with the current data rect.
            var dataRect = rp.DataRect.ToSKRect();
            // Flooring the origin and ceiling the size keeps the bitmap on whole pixels covering
            // the data rect; Left 50.4 and Right 850.7 give left 50 and width 801. Width and
            // height stay at least 1 so a collapsed rect still makes a valid surface.
            float left = (float)Math.Floor(dataRect.Left);
            float top = (float)Math.Floor(dataRect.Top);
            int width = Math.Max(1, (int)Math.Ceiling(dataRect.Right - left));
            int height = Math.Max(1, (int)Math.Ceiling(dataRect.Bottom - top));

            // Create an off-screen surface with a tightly sized bitmap.
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using SKSurface offscreenSurface = SKSurface.Create(info);

            // Draw candles once into the offscreen bitmap.
            SKCanvas canvas = offscreenSurface.Canvas;
            // A transparent clear lets the plot behind show through wherever no candle is drawn.
            canvas.Clear(SKColors.Transparent);

            // Translate so that drawing uses the same plot coordinates as before.
            canvas.Translate(-left, -top);

            // The translation is already in place, so the screen coordinates in the lists land at
            // matching bitmap positions.
            DrawCandlesticks(canvas, useRoundRects);

            // The snapshot is an image that stays valid after the surface is disposed at the end
            // of the method; _Bounds records where it is drawn back.
            _Snapshot = offscreenSurface.Snapshot();
            _Bounds = new SKRect(left, top, left + width, top + height);
            _NeedsCacheUpdate = false;
        }

        /// <summary>
        /// Layers go volumes, wicks, bodies, then borders, so each layer covers the one before it;
        /// borders stroke the same rects as the bodies.
        /// </summary>
        private void DrawCandlesticks(SKCanvas can, bool useRoundRects)
        {
            // draw solid shapes in groups (volumes, wicks, bodies, borders) to minimize
            // state changes and keep batching.
            if(IsVolumesVisible)
            {
                // Round rects use the border thickness of 2 as both corner radii.
                if (useRoundRects)
                {
                    foreach (var rect in _RisingVolumeRects)
                        can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintRisingVolume);
                    foreach (var rect in _FallingVolumeRects)
                        can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintFallingVolume);
                }
                else
                {
                    foreach (var rect in _RisingVolumeRects)
                        can.DrawRect(rect, _PaintRisingVolume);
                    foreach (var rect in _FallingVolumeRects)
                        can.DrawRect(rect, _PaintFallingVolume);
                }
            }
            
            // Wicks
            if (_RisingWicks.Count > 0)
                can.DrawPoints(SKPointMode.Lines, _RisingWicksArray, _PaintRisingWick);
            if (_FallingWicks.Count > 0)
                can.DrawPoints(SKPointMode.Lines, _FallingWicksArray, _PaintFallingWick);

            // Bodies (and optional borders).
            if (useRoundRects)
            {
                foreach (var rect in _RisingBodies)
                    can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintRisingBody);
                foreach (var rect in _FallingBodies)
                    can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintFallingBody);
                if (ShowCandleBorder)
                {
                    foreach (var rect in _RisingBodies)
                        can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintRisingBorder);

                    foreach (var rect in _FallingBodies)
                        can.DrawRoundRect(rect, CandleBorderThickness, CandleBorderThickness, _PaintFallingBorder);
                }
            }
            else
            {
                foreach (var rect in _RisingBodies)
                    can.DrawRect(rect, _PaintRisingBody);
                foreach (var rect in _FallingBodies)
                    can.DrawRect(rect, _PaintFallingBody);
                if (ShowCandleBorder)
                {
                    // Guard against zero/near-zero stroke widths.
                    float risingBorderWidth = _PaintRisingBorder.StrokeWidth;
                    float fallingBorderWidth = _PaintFallingBorder.StrokeWidth;
                    // Widths under 1 are raised to 1 for this square-corner pass only and restored
                    // afterwards, so the paints keep their original widths.
                    if (risingBorderWidth < 1f) _PaintRisingBorder.StrokeWidth = 1f;
                    if (fallingBorderWidth < 1f) _PaintFallingBorder.StrokeWidth = 1f;

                    foreach (var rect in _RisingBodies)
                        can.DrawRect(rect, _PaintRisingBorder);
                    foreach (var rect in _FallingBodies)
                        can.DrawRect(rect, _PaintFallingBorder);

                    _PaintRisingBorder.StrokeWidth = risingBorderWidth;
                    _PaintFallingBorder.StrokeWidth = fallingBorderWidth;
                }
            }
        }

        /// <summary>
        /// Releases the snapshot image and empties the lists; the list behind _VisibleCandlesSource
        /// is cleared in place before the reference is dropped. The paints and data source are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            _Snapshot?.Dispose();
            _Snapshot = null;
            Indicators.Clear();
            _VisibleCandles.Clear();
            _VisibleCandlesForVisiable.Clear();
            _LastBandRects.Clear();
            _VisibleCandlesSource?.Clear();
            _VisibleCandlesSource = null;
        }

    }
}
