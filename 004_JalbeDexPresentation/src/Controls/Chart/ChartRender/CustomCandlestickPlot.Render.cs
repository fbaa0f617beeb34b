using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender
{
    /// <summary>
    /// Render side of the candlestick plot: picks the visible candles, lays out wicks, bodies and
    /// volumes in pixels and redraws the cached snapshot only when the view or the data changed.
    /// </summary>
    public sealed partial class CustomCandlestickPlot
    {
        private VolumedOHLC _LastTailCandle;

        public void Render(RenderPack rp)
        {
            if (!IsVisible || rp == null)
                return;

            var dataRect = rp.DataRect.ToSKRect();
            double xMin = _Axes.XAxis.Min;
            double xMax = _Axes.XAxis.Max;
            double yMin = _Axes.YAxis.Min;
            double yMax = _Axes.YAxis.Max;
            float bandPx = GetTotalPaneBandHeight();
            var all = _Data.GetOHLCs();
            // The candle that starts before the left edge still shows its right part.
            var visible = _Data.GetRangeSpan(xMin - GetLongestSpanDays(all), xMax);
            var tail = visible.Length > 0 ? visible[^1] : default;

            bool viewChanged = _IsFirstRender
                || xMin != _LastXMin || xMax != _LastXMax
                || yMin != _LastYMin || yMax != _LastYMax
                || dataRect.Width != _LastPixelWidth || dataRect.Height != _LastPixelHeight
                || bandPx != _LastBandHeight
                || all.Count != _LastCandleCount || visible.Length != _LastVisibleCount
                || !tail.Equals(_LastTailCandle);

            if (viewChanged || _NeedsCacheUpdate)
            {
                FillVisibleCandles(visible, all);
                UpdateSeriesCache(visible, dataRect.Top, dataRect, bandPx);
                _RisingWicksArray = _RisingWicks.ToArray();
                _FallingWicksArray = _FallingWicks.ToArray();
                RebuildBitmap(rp, useRoundRects: !DisableAntialiasing && _Width > CandleBorderThickness * 3);

                _LastXMin = _RenderedXMin = xMin;
                _LastXMax = _RenderedXMax = xMax;
                _LastYMin = _RenderedYMin = yMin;
                _LastYMax = _RenderedYMax = yMax;
                _LastPixelWidth = dataRect.Width;
                _LastPixelHeight = dataRect.Height;
                _LastBandHeight = bandPx;
                _LastCandleCount = all.Count;
                _LastVisibleCount = visible.Length;
                _LastTailCandle = tail;
                _IsFirstRender = false;
            }

            if (_Snapshot != null)
                rp.Canvas.DrawImage(_Snapshot, _Bounds.Left, _Bounds.Top);
        }

        private static double GetLongestSpanDays(System.Collections.Generic.IReadOnlyList<VolumedOHLC> all)
            => all.Count == 0 ? 0 : all[^1].TimeSpan.TotalDays;

        /// <summary>
        /// The visible candles go to the overlay indicators; the second list holds the candles of
        /// the 24 hours up to the last candle.
        /// </summary>
        private void FillVisibleCandles(ReadOnlySpan<VolumedOHLC> visible, System.Collections.Generic.IReadOnlyList<VolumedOHLC> all)
        {
            _VisibleCandles.Clear();
            foreach (var candle in visible)
                _VisibleCandles.Add(candle);

            _VisibleCandlesForVisiable.Clear();
            if (all.Count == 0)
                return;

            _CachedWindowStart = all[^1].DateTime.AddHours(-24);
            for (int i = all.Count - 1; i >= 0 && all[i].DateTime >= _CachedWindowStart; i--)
                _VisibleCandlesForVisiable.Add(all[i]);
            _VisibleCandlesForVisiable.Reverse();
            _VisibleCandlesSource = _VisibleCandles;
        }

        private void UpdateSeriesCacheAntialias(ReadOnlySpan<VolumedOHLC> visibleCandles, double dataTop, float plotBottom, float volumeTop)
            => LayoutCandles(visibleCandles, dataTop, plotBottom, volumeTop, snapToPixels: false);

        private void UpdateSeriesCacheNoAntialias(ReadOnlySpan<VolumedOHLC> visibleCandles, double dataTop, float plotBottom, float volumeTop)
            => LayoutCandles(visibleCandles, dataTop, plotBottom, volumeTop, snapToPixels: true);

        private void LayoutCandles(ReadOnlySpan<VolumedOHLC> visibleCandles, double dataTop, float plotBottom, float volumeTop, bool snapToPixels)
        {
            double maxVolume = 0;
            foreach (var candle in visibleCandles)
                maxVolume = Math.Max(maxVolume, candle.Volume);

            float Snap(float value) => snapToPixels ? MathF.Round(value) : value;

            foreach (var candle in visibleCandles)
            {
                double spanDays = candle.TimeSpan.TotalDays > 0 ? candle.TimeSpan.TotalDays : 1;
                float left = _Axes.GetPixelX(candle.OADate);
                float right = _Axes.GetPixelX(candle.OADate + spanDays * BarWidthDays);
                float width = right - left;
                // A gap between neighbours is kept only while candles are wide enough to show it.
                float gap = width * CandleGapWidth;
                _Width = width;

                float bodyLeft = Snap(left + gap / 2);
                float bodyRight = Snap(Math.Max(bodyLeft + 1, right - gap / 2));
                float center = Snap((bodyLeft + bodyRight) / 2);

                float open = _Axes.GetPixelY(candle.Open);
                float close = _Axes.GetPixelY(candle.Close);
                float high = Math.Max((float)dataTop, _Axes.GetPixelY(candle.High));
                float low = Math.Min(plotBottom, _Axes.GetPixelY(candle.Low));

                bool rising = candle.Close >= candle.Open;
                float bodyTop = Snap(Math.Min(open, close));
                float bodyBottom = Snap(Math.Max(Math.Max(open, close), bodyTop + 1));

                var wicks = rising ? _RisingWicks : _FallingWicks;
                wicks.Add(new SKPoint(center, Snap(high)));
                wicks.Add(new SKPoint(center, Snap(low)));
                (rising ? _RisingBodies : _FallingBodies).Add(new SKRect(bodyLeft, bodyTop, bodyRight, bodyBottom));

                if (maxVolume > 0)
                {
                    float volumeHeight = (float)(candle.Volume / maxVolume) * (plotBottom - volumeTop);
                    float volumeLeft = bodyRight - bodyLeft < VolumeWickWidth ? center - VolumeWickWidth / 2 : bodyLeft;
                    float volumeRight = bodyRight - bodyLeft < VolumeWickWidth ? center + VolumeWickWidth / 2 : bodyRight;
                    (rising ? _RisingVolumeRects : _FallingVolumeRects)
                        .Add(new SKRect(volumeLeft, Snap(plotBottom - volumeHeight), volumeRight, plotBottom));
                }
            }
        }
    }
}
