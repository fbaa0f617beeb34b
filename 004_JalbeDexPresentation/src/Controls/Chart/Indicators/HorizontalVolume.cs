/*
 * Builds a volume-by-price profile from the most recent candles and draws it as horizontal bars
 * anchored to the right edge of the chart's data area. Render trims the candles to the lookback
 * window, and CalculateVolumeProfile splits that window's Low–High range into equal price bins,
 * each held as a PriceVolume. Render then maps the bins to pixel rows and can draw a line from the
 * busiest bin back to the first candle that touched it. Settings come from the shared
 * configuration in the constructor and are re-read whenever its HorizontalVolumesChanged event
 * fires.
 */
using System.Text.Json.Serialization;
using ScottPlot;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Indicators
{
    public class HorizontalVolume : AbstractIndicator
    {
        private int _volumeProfileLookback;
        private readonly AppConfiguration _localConfigurationModel;

        public int VolumeProfileIntervals { get => _volumeProfileIntervals; set => _volumeProfileIntervals = value; }
        public double VolumeProfileMaxWidthRatio { get => _volumeProfileMaxWidthRatio; set => _volumeProfileMaxWidthRatio = value; }
        public int VolumeProfileLookback { get => _volumeProfileLookback; set => _volumeProfileLookback = value; }
        public bool ShowProfileLine { get => _showProfileLine; set => _showProfileLine = value; }
        public double ProfileLineThickness { get => _profileLineThickness; set => _profileLineThickness = value; }
        public VolumeAggregationModesConfigurationModel AggregationMode { get => _aggregationMode; set => _aggregationMode = value; }

        /// <summary>
        /// These defaults apply only until the constructor calls LoadFromConfig, which overwrites
        /// every one of them.
        /// </summary>
        private int _volumeProfileIntervals = 100;
        private double _volumeProfileMaxWidthRatio = 20;
        private bool _showProfileLine = true;
        private double _profileLineThickness = 1;
        private VolumeAggregationModesConfigurationModel _aggregationMode = new(VolumeAggregationMode.Sum);

        public HorizontalVolume(AppConfiguration localConfigurationModel) : base(TranslationKey.HorizontalVolume, IndicatorType.VolumeProfile)
        {
            _localConfigurationModel = localConfigurationModel;
            LoadFromConfig();
            // Subscribing after the first load makes later configuration edits re-apply the same
            // six settings without rebuilding the indicator.
            _localConfigurationModel.ChartGenericConfiguration.HorizontalVolumesChanged += LoadFromConfig;
        }

        private void LoadFromConfig()
        {
            VolumeProfileIntervals = _localConfigurationModel.ChartGenericConfiguration.VolumeProfileIntervals;
            VolumeProfileMaxWidthRatio = _localConfigurationModel.ChartGenericConfiguration.VolumeProfileMaxWidthRatio;
            VolumeProfileLookback = _localConfigurationModel.ChartGenericConfiguration.VolumeProfileLookback;
            ShowProfileLine = _localConfigurationModel.ChartGenericConfiguration.VolumeProfileShowProfileLine;
            ProfileLineThickness = _localConfigurationModel.ChartGenericConfiguration.VolumeProfileLineThickness;
            AggregationMode = _localConfigurationModel.ChartGenericConfiguration.VolumeAggregationModesConfigurationModel;
        }

        public override void Render(RenderPack rp, List<VolumedOHLC> ohlc, ChartPalette palette, IAxes axes, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
        {
            if (!IsVisible)
            {
                return;
            }

            if (ohlc == null || ohlc.Count < 2)
            {
                return;
            }

            // A lookback of 0 or one at least as large as the candle count uses the whole list,
            // e.g. lookback 50 with 200 candles keeps the last 50.
            var volumeProfileCache = VolumeProfileLookback > 0 && ohlc.Count > VolumeProfileLookback
                    ? ohlc.Skip(ohlc.Count - VolumeProfileLookback).ToList()
                    : ohlc;

            var intervals = VolumeProfileIntervals;
            var profile = CalculateVolumeProfile(volumeProfileCache, intervals, AggregationMode);
            if (profile.Count == 0)
            {
                return;
            }

            var yPixelMax = axes.GetPixelY(volumeProfileCache.Max(x => x.High));
            // Bin height in pixels is the screen span between the window's highest High and lowest
            // Low, divided by the bin count, e.g. High at y=100, Low at y=300 and 100 intervals
            // give a step of 2.
            var yPixelStep = (axes.GetPixelY(volumeProfileCache.Min(x => x.Low)) - yPixelMax) / intervals;
            var maxVol = (float)profile.Max(x => x.Volume);

            for (var i = 0; i < intervals; i++)
            {
                var entry = profile[i];
                // Bin 0 is the lowest price, so the rows are flipped: with the numbers above, bin
                // 0 sits at y=100+99*2=298 and the last bin at y=100.
                var y = yPixelMax + ((intervals - 1 - i) * yPixelStep);
                // Rows above the canvas top or below the data area's bottom are not drawn.
                if (y < 0 || y > rp.DataRect.Bottom)
                {
                    continue;
                }

                // Bar width uses the points (0, 0) and (maxVol, maximum width), where the maximum
                // is the data area's right x times the ratio as a percentage, so a ratio of 20
                // allows 20% of that x.
                var width = DrawingExtensions.Lagrange.Interpolate(0, 0, maxVol, (rp.DataRect.Right * (float)VolumeProfileMaxWidthRatio / 100), (float)entry.Volume);
                // The negative width makes each bar grow leftward from the right edge.
                rp.Canvas.DrawRoundRect(rp.DataRect.Right, y, -width, yPixelStep, 4, 4, palette.PaintHorizontalVolume);
            }

            if (ShowProfileLine)
            {
                // OrderByDescending is stable, so on a volume tie the lowest-price bin is picked.
                var topEntry = profile.OrderByDescending(x => x.Volume).FirstOrDefault();
                if (topEntry == null)
                {
                    return;
                }

                var topEntryIndex = profile.IndexOf(topEntry);
                if (topEntryIndex < 0)
                {
                    return;
                }

                var topEntryY = yPixelMax + ((intervals - 1 - topEntryIndex) * yPixelStep);
                var minPrice = volumeProfileCache.Min(x => x.Low);
                var range = volumeProfileCache.Max(x => x.High) - minPrice;
                var priceStep = range / intervals;
                // Bin bounds are rebuilt with the same min and step as CalculateVolumeProfile so
                // the candle search matches the chosen bin.
                var topPriceLow = minPrice + (topEntryIndex * priceStep);
                var topPriceHigh = topPriceLow + priceStep;

                // Both bounds are inclusive, so a candle that only touches the bin's edge still
                // counts as reaching it.
                var firstTopCandle = volumeProfileCache
                    .Where(x => x.High >= topPriceLow && x.Low <= topPriceHigh)
                    .OrderBy(x => x.DateTime)
                    .ToList()
                    .FirstOrDefault();

                // Subtracting the candle's TimeSpan from its DateTime gives the line's left end.
                var startTime = firstTopCandle.DateTime - firstTopCandle.TimeSpan;
                var startX = axes.GetPixelX(startTime.ToOADate());

                // The palette paint is cloned so changing the stroke width leaves the shared paint
                // as it was.
                var linePaint = palette.PaintNatrHighValue.Clone();
                linePaint.StrokeWidth = (float)ProfileLineThickness;

                // The line runs at the vertical middle of the busiest bin's row, from the right
                // edge to the start time found above.
                rp.Canvas.DrawLine(rp.DataRect.Right, topEntryY + (yPixelStep / 2), startX, topEntryY + (yPixelStep / 2), linePaint);
            }
        }

        private static List<PriceVolume> CalculateVolumeProfile(List<VolumedOHLC> candles, int intervals, VolumeAggregationModesConfigurationModel mode)
        {
            double minPrice = candles.Min(x => x.Low);
            double maxPrice = candles.Max(x => x.High);
            double range = maxPrice - minPrice;

            // A flat window (every Low and High equal) or a non-positive bin count gives an empty
            // profile, which makes Render return early.
            if (range <= 0 || intervals <= 0)
            {
                return new();
            }

            double priceStep = range / intervals;
            var profile = new List<PriceVolume>();

            for (int i = 0; i < intervals; i++)
            {
                profile.Add(new PriceVolume
                {
                    PriceLevel = minPrice + (i * (double)priceStep),
                    Volume = 0
                });
            }

            foreach (var candle in candles)
            {
                for (int i = 0; i < intervals; i++)
                {
                    double lowerBound = minPrice + (i * (double)priceStep);
                    double upperBound = lowerBound + (double)priceStep;

                    // In Sum mode a candle adds its full volume to every bin its Low–High range
                    // touches, and shared edges are inclusive, so one candle can count in several
                    // bins.
                    if (mode.Type == VolumeAggregationMode.Sum)
                    {
                        if (candle.High >= lowerBound && candle.Low <= upperBound)
                        {
                            profile[i].Volume += candle.Volume;
                        }
                    }
                    else if (mode.Type == VolumeAggregationMode.Proportional)
                    {
                        var candleRange = candle.High - candle.Low;
                        // A candle with no range cannot be split by fraction, so its whole volume
                        // goes to each bin whose inclusive bounds hold its Low.
                        if (candleRange <= 0)
                        {
                            if (candle.Low >= lowerBound && candle.Low <= upperBound)
                            {
                                profile[i].Volume += candle.Volume;
                            }
                            continue;
                        }

                        // Proportional mode spreads volume by overlap: a candle from 10 to 14 with
                        // volume 8 overlaps bin 12–13 by 1, a fraction of 0.25, adding 2.
                        var overlapLow = Math.Max(candle.Low, lowerBound);
                        var overlapHigh = Math.Min(candle.High, upperBound);
                        var overlap = Math.Max(0, overlapHigh - overlapLow);
                        var fraction = overlap / candleRange;

                        profile[i].Volume += candle.Volume * fraction;
                    }
                }
            }

            return profile;
        }
    }
    /// <summary>
    /// One bin of the profile: the bin's lower price bound and the volume gathered into it.
    /// </summary>
    public class PriceVolume
    {
        private double _priceLevel;
        private double _volume;

        public double PriceLevel { get => _priceLevel; set => _priceLevel = value; }
        public double Volume { get => _volume; set => _volume = value; }
    }
}
