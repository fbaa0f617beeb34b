/*
 * Draws the latest-price overlay of a candle chart as a ScottPlot plottable: a dotted horizontal
 * line at the last close, a coloured price tag in the axis strip right of the plot with an
 * optional countdown to the current candle's close, and wrapped rows of status text near the
 * top-left of the canvas. The two setters do the formatting work. Assigning Ohlc builds the status
 * label/value pairs, and assigning LastOhlcValue moves the line, picks the bullish or bearish
 * colours and caches the price text. Render and RenderLast read those cached results, plus the
 * adapter's currency pair for futures mark and index prices, and draw them.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Localization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using ScottPlot.Plottables;
using SkiaSharp;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.Chart.ChartStatusInformation
{
    /// <summary>
    /// IRenderLast makes ScottPlot call RenderLast after the regular render pass, so the price tag
    /// and status text are drawn over the other plottables.
    /// </summary>
    public sealed class ChartStatusInfo : IPlottable, IRenderLast
    {
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Empty, so the overlay adds no legend entries.
        /// </summary>
        public IEnumerable<LegendItem> LegendItems { get; } = [];

        public IAxes Axes
        {
            get => _axes;
            set
            {
                // A null assignment falls back to fresh default axes. The line is moved onto the
                // same axes, so its position and the tag drawn by RenderPriceLabel are converted
                // to pixels in one coordinate system.
                _axes = value ?? new Axes();
                CurrentValueHorizontalValue.Axes = _axes;
            }
        }

        // ----------------------------- Render Structures -----------------------------

        // Inputs
        private readonly IVolumedOHLCSource _ohlcSource;
        private readonly ChartPalette _palette;
        private readonly ChartAdapter _adapter;
        private readonly ChartGenericConfiguration _cfg;

        /// <summary>
        /// Its Y is the price level that RenderPriceLabel turns into a pixel row, which keeps the
        /// line and the tag aligned.
        /// </summary>
        public readonly HorizontalLine CurrentValueHorizontalValue;

        private IAxes _axes = new Axes();

        // Candle Status
        private string[] _statusLabelSnapshot = [];
        /// <summary>
        /// Set from the last candle (close &gt;= open). It picks the line colour, the price tag
        /// paints and the label fore colour in ApplyFontSize.
        /// </summary>
        private bool _lastCandleBullish = true;

        // Price Label Cache
        private string _priceLabelText = string.Empty;

        // Latest Data
        private VolumedOHLC _lastOhlcValue;
        private VolumedOHLC _ohlc;

        // Layout Constants
        private SKPoint _statusTextPadding = new(32, 24);

        // Line Color Snapshot
        private bool _lastIsRising;

        /// <summary>
        /// Futures price caches. The formatted text and its measured width are recomputed only when
        /// the mark or index price changes. The label widths are measured once, with -1 meaning not
        /// yet measured.
        /// </summary>
        private decimal _lastMarkPrice;
        private decimal _lastIndexPrice;
        private float _cachedMarkWidth = -1f;
        private float _cachedIndexWidth = -1f;
        private float _cachedWidthMarkPrice;
        private float _cachedWidthIndexPrice;
        private string _cachedMarkPrice = string.Empty;
        private string _cachedIndexPrice = string.Empty;

        public ChartStatusInfo(IVolumedOHLCSource ohlcSource, ChartPalette palette,
            ChartAdapter adapter)
        {
            _ohlcSource = ohlcSource;
            _palette = palette;
            _adapter = adapter;
            // Display flags and precision are read from _cfg at each setter call or render, not
            // copied into fields.
            _cfg = adapter.ChartGenericConfiguration;

            _statusTextPadding = new SKPoint(32, 24);

            HorizontalLine currentValueHorizontalValue = new HorizontalLine();
            currentValueHorizontalValue.LineStyle.Pattern = LinePattern.Dotted;
            currentValueHorizontalValue.LineStyle.Width = 1;
            currentValueHorizontalValue.LabelOppositeAxis = true;
            // At construction this is the default Axes instance; the Axes setter later moves the
            // line onto whatever axes are assigned.
            currentValueHorizontalValue.Axes = Axes;
            CurrentValueHorizontalValue = currentValueHorizontalValue;
            // The line's own label stays hidden, and the price is drawn as a custom tag by
            // RenderPriceLabel instead.
            CurrentValueHorizontalValue.LabelStyle.IsVisible = false;
        }

        /// <summary>
        /// Assigning a candle rebuilds the status array that RenderLast shows. The candle is
        /// located in the source list to find the window for the average volume and the candle that
        /// sets the value colour.
        /// </summary>
        public VolumedOHLC Ohlc
        {
            get => _ohlc;
            set
            {
                _ohlc = value;

                var list = _ohlcSource.GetOHLCs();
                // The cast needs the source to return a List<VolumedOHLC>, and BinarySearch needs
                // that list sorted ascending by the candles' own ordering. A non-negative result
                // is the exact match's position.
                int index = ((List<VolumedOHLC>)list).BinarySearch(value);
                // When there is no exact match, this takes the candle just before the insertion
                // point. A value older than every candle, or an empty list, falls back to index 0.
                if (index < 0)
                    index = Math.Max(0, ~index - 1);

                // Entries alternate label, value, label, value. RenderLast reads them in pairs and
                // draws only the values in the rising or falling colour.
                var status = new List<string>();

                if (_cfg.ShowStatusOhlc)
                {
                    status.Add("O:");
                    // Rounding uses PrecisionShortenFrom decimals when that option is on and 4
                    // otherwise. For example, 1234.56789 becomes 1234.57 with a setting of 2 and
                    // 1234.5679 with the default.
                    status.Add(Math.Round(value.Open, _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture));
                    status.Add("H:");
                    status.Add(Math.Round(value.High, _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture));
                    status.Add("L:");
                    status.Add(Math.Round(value.Low, _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture));
                    status.Add("C:");
                    status.Add(Math.Round(value.Close, _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture));
                }

                if (_cfg.ShowStatusChange)
                {
                    // The change block is left out when the candle resolves to index 0.
                    if (index != 0)
                    {
                        // Difference and percentage compare the candle's own close with its own
                        // open: Open 100 and Close 105 give 5 and 5%.
                        string diff = Math.Round((double)(decimal)(value.Close - value.Open), _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture);
                        decimal percent = Math.Round((decimal)((value.Close - value.Open) / value.Open * 100), 4);

                        status.Add("Δ:");
                        status.Add($"{diff} ({percent}%)");
                    }
                }

                if (_cfg.ShowStatusVol)
                {
                    // With StatusVolumesAsDollars, the base volume is multiplied by the close and
                    // shown with 2 digits and a $ suffix; otherwise the raw volume is shown with 4
                    // digits.
                    string volume = _cfg.StatusVolumesAsDollars ? ((decimal)(value.Volume * (value.Close))).GetQuantityText(true, 2) + "$" :
                        ((decimal)value.Volume).GetQuantityText(true, 4);
                    status.Add("Vol:");
                    status.Add(volume);
                }

                if (_cfg.ShowStatusAvgVol)
                {
                    // The average covers up to 501 candles ending at index. Index 800 gives start
                    // 300 and count 501, and index 10 gives start 0 and count 11. With an empty
                    // list, index is 0, count is 1 and the sum is 0.
                    int startIndex = Math.Max(0, index - 500);
                    int count = index - startIndex + 1;
                    var avgVol = list.Skip(startIndex).Take(count).Sum(a => a.Volume) / count;
                    string avgVolume = _cfg.StatusVolumesAsDollars ? ((decimal)(avgVol * (value.Close))).GetQuantityText(true, 2) + "$" :
                        ((decimal)avgVol).GetQuantityText(true, 4);
                    status.Add("avg:");
                    status.Add(avgVolume);
                }

                // The value colour follows the candle found at index, which is the preceding
                // candle when there was no exact match. It falls back to the assigned candle only
                // when the list is empty. A doji counts as falling here because the test is
                // strict.
                _lastIsRising = list.Count() > 0 ? list[index].Close > list[index].Open : value.Close > value.Open;
                _statusLabelSnapshot = status.ToArray();
            }
        }

        /// <summary>
        /// Assigning the latest candle moves the price line, sets the bullish or bearish colours
        /// and caches the tag text used by RenderPriceLabel.
        /// </summary>
        public VolumedOHLC LastOhlcValue
        {
            get => _lastOhlcValue;
            set
            {
                _lastOhlcValue = value;

                CurrentValueHorizontalValue.Position = value.Close;
                CurrentValueHorizontalValue.Y = value.Close;

                // Unlike _lastIsRising, a close equal to the open counts as bullish here.
                _lastCandleBullish = value.Close >= value.Open;
                CurrentValueHorizontalValue.Color = _lastCandleBullish ?
                    _palette.LatestTradeBuyColor :
                    _palette.LatestTradeSellColor;

                // The source must hold at least one candle, because Last throws on an empty
                // sequence.
                var ohlc = _ohlcSource.GetOHLCs().ToList();
                double last = ohlc.Last().DateTime.ToOADate();

                // The line starts at the last candle's time and runs right without limit. The time
                // is an OLE Automation date so it matches the DateTime axis units.
                CurrentValueHorizontalValue.Minimum = last;
                CurrentValueHorizontalValue.Maximum = double.MaxValue;

                _adapter.ValidateExistingLevels((decimal)value.Close);

                // This uses the same rounding rule as the status values. While this text is empty,
                // no price tag is drawn.
                _priceLabelText = Math.Round(value.Close, _cfg.PrecisionShortenFromEnabled ? _cfg.PrecisionShortenFrom : 4).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// NoLimits keeps the overlay from affecting autoscaling.
        /// </summary>
        public AxisLimits GetAxisLimits() => AxisLimits.NoLimits;

        /// <summary>
        /// The fore colour is chosen from the last candle's direction at call time. It is not
        /// refreshed when LastOhlcValue later changes that direction.
        /// </summary>
        public void ApplyFontSize(int fontSize, string fontFamily)
        {
            CurrentValueHorizontalValue.LabelStyle.FontSize = fontSize;
            CurrentValueHorizontalValue.LabelStyle.FontName = fontFamily;
            CurrentValueHorizontalValue.LabelStyle.ForeColor =
                _lastCandleBullish ?
                    Color.FromSKColor(_palette.PaintRisingLineText.Color) :
                    Color.FromSKColor(_palette.PaintFallingLineText.Color);
        }

        public void Render(RenderPack rp)
        {
            CurrentValueHorizontalValue.Render(rp);
        }

        public void RenderLast(RenderPack rp)
        {
            CurrentValueHorizontalValue.RenderLast(rp);

            RenderPriceLabel(rp);

            // Turning status text off still leaves the line and price tag drawn above.
            if (!_cfg.ShowStatusText)
            {
                return;
            }
            PixelRect dataRect = rp.DataRect;

            // ----------------------------- Footprint Scratch -----------------------------
            var origin = _statusTextPadding;
            // Blocks wrap once they would come within 128 px of the plot area's right edge.
            float xMaxBound = dataRect.Right - 128; // WrapWidthArea
            // Row height is the font's spacing plus 8 px.
            float lineHeight = _palette.PaintStatusLabelText.FontSpacing + 8;

            float curX = origin.X;
            float curY = origin.Y;


            // Steps two entries at a time; an odd trailing label is drawn with no value.
            for (int i = 0; i < _statusLabelSnapshot.Length; i += 2)
            {
                string label = _statusLabelSnapshot[i];
                SKPaint labelPaint = _palette.PaintStatusLabelText;
                PixelSize statusHeaderSize = RendererUtilities.Measure(labelPaint, label);

                string? value = i + 1 < _statusLabelSnapshot.Length ? _statusLabelSnapshot[i + 1] : null;
                SKPaint valuePaint = (_lastIsRising ?
                    _palette.PaintRisingText :
                    _palette.PaintFallingText);

                float valueWidthPromise =
                    string.IsNullOrEmpty(value) ? 0 :
                        RendererUtilities.Measure(valuePaint, value).Width;

                // Block width is label + 4 px gap + value. A 20 px label with a 50 px value needs
                // 74 px, so at curX 500 with a bound of 560 the block starts a new row at
                // origin.X.
                float wanted = statusHeaderSize.Width +
                    (string.IsNullOrEmpty(value) ? 0 : 4 + valueWidthPromise);

                // The test also runs at the start of a row, so a block wider than the whole row
                // still moves down one line before it is drawn.
                if (curX + wanted > xMaxBound)
                {
                    curY += lineHeight;
                    curX = origin.X;
                }

                // ── Label ──────────────────────────────────────────────────────────
                rp.Canvas.DrawText(label, new SKPoint(curX, curY), labelPaint);
                curX += statusHeaderSize.Width;

                // ── Value ──────────────────────────────────────────────────────────
                if (!string.IsNullOrEmpty(value))
                {
                    curX += 4;
                    rp.Canvas.DrawText(value, new SKPoint(curX, curY), valuePaint);
                    curX += valueWidthPromise;
                }

                curX += 6; // inter-block padding
            }

            // Footprint crypto market additional informations
            var currencyPair = _adapter.CurrentCurrencyPair;
            // Mark and index prices are drawn only for futures pairs. They continue on the same
            // rows as the status blocks and use the same wrap rule and 6 px spacing.
            if (currencyPair.MarketType == MarketType.Futures)
            {
                SKPaint priceLabelPaint = _palette.PaintStatusLabelText;

                if (_cachedMarkWidth < 0)
                    _cachedMarkWidth = RendererUtilities.Measure(priceLabelPaint, "Mark:").Width;
                if (_cachedIndexWidth < 0)
                    _cachedIndexWidth = RendererUtilities.Measure(priceLabelPaint, "Index:").Width;

                if (_cfg.ShowStatusMarkPrice)
                {
                    if (currencyPair.FuturesMarkPrice.HasValue)
                    {
                        decimal mark = currencyPair.FuturesMarkPrice.Value;
                        // Text and width are rebuilt only when the price changes, rounded to the
                        // pair's PricePrecision.
                        if (mark != _lastMarkPrice)
                        {
                            _lastMarkPrice = mark;
                            _cachedMarkPrice = Math.Round(mark, currencyPair.PricePrecision).ToString(CultureInfo.InvariantCulture);
                            _cachedWidthMarkPrice = RendererUtilities.Measure(priceLabelPaint, _cachedMarkPrice).Width;
                        }

                        float totalWidth = _cachedMarkWidth + 4 + _cachedWidthMarkPrice;

                        if (curX + totalWidth > xMaxBound)
                        {
                            curY += lineHeight;
                            curX = origin.X;
                        }

                        rp.Canvas.DrawText("Mark:", new SKPoint(curX, curY), priceLabelPaint);
                        curX += _cachedMarkWidth + 4;
                        rp.Canvas.DrawText(_cachedMarkPrice, new SKPoint(curX, curY), priceLabelPaint);
                        curX += _cachedWidthMarkPrice + 6;
                    }
                }

                if (_cfg.ShowStatusIndexPrice)
                {
                    if (currencyPair.FuturesIndexPrice.HasValue)
                    {
                        decimal index = currencyPair.FuturesIndexPrice.Value;
                        if (index != _lastIndexPrice)
                        {
                            _lastIndexPrice = index;
                            _cachedIndexPrice = Math.Round(index, currencyPair.PricePrecision).ToString(CultureInfo.InvariantCulture);
                            _cachedWidthIndexPrice = RendererUtilities.Measure(priceLabelPaint, _cachedIndexPrice).Width;
                        }

                        float totalWidth = _cachedIndexWidth + 4 + _cachedWidthIndexPrice;

                        if (curX + totalWidth > xMaxBound)
                        {
                            curY += lineHeight;
                            curX = origin.X;
                        }

                        rp.Canvas.DrawText("Index:", new SKPoint(curX, curY), priceLabelPaint);
                        curX += _cachedIndexWidth + 4;
                        rp.Canvas.DrawText(_cachedIndexPrice, new SKPoint(curX, curY), priceLabelPaint);
                        curX += _cachedWidthIndexPrice + 6;
                    }
                }
            }

            // ── Restore Origin (preserve state) ────────────────────────────────────
            _statusTextPadding = origin;
            rp.CanvasState.DisableClipping();
        }

        /// <summary>
        /// Draws the price tag for the latest close in the strip right of the plot area, centred on
        /// the line's pixel row. An optional second line gives the time left in the current candle.
        /// </summary>
        private void RenderPriceLabel(RenderPack rp)
        {
            if (string.IsNullOrWhiteSpace(_priceLabelText))
            {
                return;
            }

            PixelRect dataRect = rp.DataRect;
            SKRectI deviceClip = rp.Canvas.DeviceClipBounds;
            // The strip runs from the plot's right edge to the canvas clip's right edge, between
            // the plot's top and bottom. A strip of 1 px or less leaves no axis area to draw into.
            SKRect rightRegion = new(dataRect.Right, dataRect.Top, deviceClip.Right, dataRect.Bottom);
            if (rightRegion.Width <= 1)
            {
                return;
            }

            double currentLevelValue = CurrentValueHorizontalValue.Y;
            float currentLevelPixelY = Axes.GetPixelY(currentLevelValue);
            // The tag is skipped while the price level is scrolled above or below the plot area.
            if (currentLevelPixelY < rightRegion.Top || currentLevelPixelY > rightRegion.Bottom)
            {
                return;
            }

            SKPaint labelTextPaint = _lastCandleBullish ?
                _palette.PaintRisingLineText :
                _palette.PaintFallingLineText;
            SKPaint labelBackgroundPaint = _lastCandleBullish ?
                _palette.PaintRising :
                _palette.PaintFalling;
            SKPaint strokePaint = _lastCandleBullish ?
                _palette.PaintRisingLine :
                _palette.PaintFallingLine;

            PixelSize priceTextSize = RendererUtilities.Measure(labelTextPaint, _priceLabelText); // priceLabelSize
            string? timeText = ResolveTimeRemainingText();
            bool hasTimeText = !string.IsNullOrWhiteSpace(timeText);
            PixelSize timeTextSize = hasTimeText ?
                RendererUtilities.Measure(labelTextPaint, timeText!) :
                default;
            float horizontalInset = 6;
            float verticalInset = 4;
            float spacing = 8;
            // Height is the text height plus 4 px top and bottom, and a time line adds another
            // text height plus 8 px. With 12 px text that is 20 px alone and 40 px with the
            // countdown.
            float envelopeHeight = priceTextSize.Height + verticalInset * 2;
            if (hasTimeText)
            {
                envelopeHeight += priceTextSize.Height + spacing;
            }
            float envelopeTop = currentLevelPixelY - (envelopeHeight / 2f);
            float envelopeBottom = currentLevelPixelY + (envelopeHeight / 2f);
            // The right edge lies 8 px past the clip, so the right border and corners fall outside
            // the visible canvas. The left edge starts 12 px inside the plot area, so the tag
            // overlaps the end of the line.
            float envelopeRight = deviceClip.Right + 8;
            float desiredLeft = rightRegion.Left - 12;
            float maxLeft = envelopeRight;
            float availableWidth = maxLeft - desiredLeft;
            // Required width is 6 px inset + widest text + 8 px.
            float contentRequired = horizontalInset +
                Math.Max(priceTextSize.Width, hasTimeText ? timeTextSize.Width : 0) + 8;
            float minimumEnvelopeWidth = contentRequired;
            float adjustedLeft = desiredLeft;
            float adjustedRight = maxLeft;

            // When the strip is too narrow, the tag grows left, but not past dataRect.Left + 8,
            // and any shortfall pushes the right edge further out. Example: strip left 700 and
            // clip right 760 give desiredLeft 688, maxLeft 768 and 80 px available. 90 px text
            // needs 104 px, so the left edge moves 24 px to 664.
            if (minimumEnvelopeWidth > availableWidth)
            {
                float needed = minimumEnvelopeWidth - availableWidth;
                float maxShiftLeft = Math.Max(0, desiredLeft - (dataRect.Left + 8));
                float shiftLeft = Math.Min(needed, maxShiftLeft);
                adjustedLeft = desiredLeft - shiftLeft;
                float remainder = needed - shiftLeft;
                if (remainder > 0)
                    adjustedRight = maxLeft + remainder;
            }

            // These clamps keep the right edge at or beyond maxLeft, the width at least the
            // required content width, and the left edge at or right of dataRect.Left + 8.
            if (adjustedRight < maxLeft)
            {
                adjustedRight = maxLeft;
            }

            float width = adjustedRight - adjustedLeft;
            if (width < minimumEnvelopeWidth)
            {
                adjustedRight = Math.Max(maxLeft, adjustedLeft + minimumEnvelopeWidth);
            }

            float minLeft = dataRect.Left + 8;
            if (adjustedLeft < minLeft)
            {
                adjustedLeft = minLeft;
                adjustedRight = Math.Max(maxLeft, adjustedLeft + minimumEnvelopeWidth);
            }

            var envelope = new SKRect(
                adjustedLeft,
                envelopeTop,
                adjustedRight,
                envelopeBottom);
            rp.Canvas.DrawRoundRect(envelope, 2, 2, labelBackgroundPaint);
            rp.Canvas.DrawRoundRect(envelope, 2, 2, strokePaint);
            // Text starts 6 px in. It is pulled left only if that would leave less than 8 px after
            // the widest line, and never closer than 1 px to the left edge.
            float textX = envelope.Left + 6;
            float maxTextX = envelope.Right - Math.Max(priceTextSize.Width, hasTimeText ? timeTextSize.Width : 0) - 8;
            if (textX > maxTextX)
            {
                textX = Math.Max(envelope.Left + 1, maxTextX);
            }
            if (!hasTimeText)
            {
                // Adding half the text height to the level row places the baseline so the text
                // sits roughly centred on the line.
                float singleTextY = currentLevelPixelY + priceTextSize.Height / 2f;
                rp.Canvas.DrawText(_priceLabelText, new SKPoint(textX, singleTextY), labelTextPaint);
                return;
            }
            // Dual-line: the envelope is split into a top half (price) and a bottom half (time remaining).
            float halfHeight = envelopeHeight / 2f;
            // Each half is centred separately. A 40 px envelope gives halves of 20 and centres at
            // top+10 and top+30; with 12 px text the baselines fall at top+16 and top+36.
            float topCenterY = envelopeTop + halfHeight / 2f;
            float bottomCenterY = envelopeTop + halfHeight + (halfHeight / 2f);
            float topLineY = topCenterY + priceTextSize.Height / 2f;
            float bottomLineY = bottomCenterY + timeTextSize.Height / 2f;
            rp.Canvas.DrawText(_priceLabelText, new SKPoint(textX, topLineY), labelTextPaint);
            rp.Canvas.DrawText(timeText!, new SKPoint(textX, bottomLineY), labelTextPaint);
        }

        /// <summary>
        /// Returns the countdown to the current candle's close, or null when the option is off, the
        /// interval is excluded or there are no candles. Interval must have a value because .Value
        /// is read from it.
        /// </summary>
        private string? ResolveTimeRemainingText()
        {
            if (!_cfg.ShowCrosshairTimeRemaining)
            {
                return null;
            }

            if (ChartServiceUtilities.ExcludedTimeRemainingIntervals.Contains(_adapter.Interval!.Value))
            {
                return null;
            }
            List<VolumedOHLC> ohlcSnapshot = _ohlcSource.GetOHLCs().ToList();
            if (ohlcSnapshot.Count == 0)
            {
                return null;
            }
            var lastCandle = ohlcSnapshot[ohlcSnapshot.Count - 1];
            // A non-UTC time is relabelled as UTC with SpecifyKind, which keeps the clock value
            // rather than converting it.
            DateTime lastCandleTimeUtc = lastCandle.DateTime.Kind == DateTimeKind.Utc ? lastCandle.DateTime :
                DateTime.SpecifyKind(lastCandle.DateTime, DateTimeKind.Utc);
            TimeSpan intervalSpan = ChartServiceUtilities.ConvertToTimeSpan(_adapter.Interval!.Value);
            // The candle closes one interval after its timestamp: a 15-minute candle stamped 10:00
            // closes at 10:15.
            DateTime closeTime = lastCandleTimeUtc + intervalSpan;
            DateTime nowUtc = DateTime.UtcNow;
            TimeSpan remaining = closeTime - nowUtc;
            // Once the close time has passed, a localized placeholder is shown until a newer last
            // candle appears.
            if (remaining <= TimeSpan.Zero)
            {
                return HeadlineLocalization.GetString("Headline.NextCandleClosing");
            }

            // TotalHours keeps whole days in the hour count, so 26 h 5 min 3 s shows as "26h 05m
            // 03s".
            if (remaining.TotalHours >= 1)
            {
                return $"{(int)remaining.TotalHours}h {remaining.Minutes:00}m {remaining.Seconds:00}s";
            }

            // Under an hour, 4 min 7 s shows as "4m 07s".
            return $"{(int)remaining.TotalMinutes}m {remaining.Seconds:00}s";
        }
    }
}
