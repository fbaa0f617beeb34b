/*
 * Computes a set of short-term market statistics from the chart's candles and draws them as a
 * stacked board of tables on the chart. Render does all the work on each call: it checks
 * visibility and candle count, then derives 24h traded value, average recent traded value, NATR
 * and the Pearson correlation against BTCUSDT candles fetched for the same interval. For futures
 * pairs it can also build funding and mark, index and last price rows. It then measures every row,
 * sizes all tables to one shared width, picks a corner or edge via GetPosition, and draws the
 * funding, price and volume tables top to bottom. Every setting is read live from the shared
 * AppConfiguration, so changes apply on the next render.
 */
using Binance.Net.Enums;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static JalbeDex.ApplicationCore.Localization.Enums.TranslationKey;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Scalp board indicator; holds no per-render state apart from the correlation ticker, so each
/// Render call recomputes everything from its arguments.
/// </summary>
public class NatrIndicator : AbstractIndicator
{
    /// <summary>
    /// Optional; when null, the funding block is never built, even if funding display is enabled in
    /// configuration.
    /// </summary>
    private readonly IFundingService? _fundingService;
    /// <summary>
    /// Supplies the BTCUSDT candles that the current pair's closes are correlated against.
    /// </summary>
    private readonly BinanceBTCUSDTCorrelationService _correlationService;
    /// <summary>
    /// Every threshold, length and visibility property below reads through this object on each
    /// access instead of caching.
    /// </summary>
    private readonly AppConfiguration _localConfigurationModel;

    /// <summary>
    /// Used by GetPosition as the default x and y and as the bottom margin for the lower
    /// placements.
    /// </summary>
    private const float PaddingBoardLastPriceY = 10f;
    /// <summary>
    /// Right margin for BottomRight and left margin for LeftBottom placement.
    /// </summary>
    private const float PaddingBoardRight = 32f;
    /// <summary>
    /// Right margin for TopRight and left margin for LeftTop placement.
    /// </summary>
    private const float PaddingBoardLeftTopAngles = 20f;
    /// <summary>
    /// Top offset for both top placements.
    /// </summary>
    private const float PaddingBoardLastPriceLeft = 36f;

    /// <summary>
    /// Starts as the translated BTCUSDT key and can be replaced through CorrTicker.
    /// </summary>
    private string _correlationTicker = Translator.GetTranslationT(BTCUSDT);

    /// <summary>
    /// Number of newest candles averaged for the average-volume row; it also sets the minimum
    /// candle count in Render.
    /// </summary>
    public int AvgVolLength => _localConfigurationModel.ChartGenericConfiguration.NatrAvgVolLength;
    public int NatrLength => _localConfigurationModel.ChartGenericConfiguration.NatrLength;
    public NatrAverageType AverageType => _localConfigurationModel.ChartGenericConfiguration.NatrAvgType;
    public NatrBoardPositionConfigurationModel BoardPosition => _localConfigurationModel.ChartGenericConfiguration.NatrBoardPositionConfigurationModel;
    public double ThresholdDayVol => _localConfigurationModel.ChartGenericConfiguration.NatrThresholdDayVol;
    public double ThresholdAvgVol => _localConfigurationModel.ChartGenericConfiguration.NatrThresholdAvgVol;
    public double ThresholdNatr => _localConfigurationModel.ChartGenericConfiguration.NatrThresholdNatr;
    public string CorrTicker { get => _correlationTicker; set => _correlationTicker = value; }
    public int CorrPeriod => _localConfigurationModel.ChartGenericConfiguration.NatrCorrPeriod;

    private bool NatrShowTitles => _localConfigurationModel.ChartGenericConfiguration.NatrShowTitles;
    private bool NatrShowDayVol => _localConfigurationModel.ChartGenericConfiguration.NatrShowDayVol;
    private bool NatrShowAvgVol => _localConfigurationModel.ChartGenericConfiguration.NatrShowAvgVol;
    private bool NatrShowNatr => _localConfigurationModel.ChartGenericConfiguration.NatrShowNatr;
    private bool NatrShowCorr => _localConfigurationModel.ChartGenericConfiguration.NatrShowCorr;
    private bool NatrShowFund => _localConfigurationModel.ChartGenericConfiguration.NatrShowFund;
    private bool NatrShowMarkPrice => _localConfigurationModel.ChartGenericConfiguration.NatrShowMarkPrice;
    private bool NatrShowIndexPrice => _localConfigurationModel.ChartGenericConfiguration.NatrShowIndexPrice;
    private bool NatrShowPrice => _localConfigurationModel.ChartGenericConfiguration.NatrShowPrice;
    private bool NatrShowPriceAsDelta => _localConfigurationModel.ChartGenericConfiguration.NatrShowPriceAsDelta;
    private bool NatrShowPriceAs24hChange => _localConfigurationModel.ChartGenericConfiguration.NatrShowPriceAs24hChange;

    /// <summary>
    /// The base constructor registers the indicator under the NATR key as a scalp board type.
    /// </summary>
    public NatrIndicator(
        BinanceBTCUSDTCorrelationService correlationService,
        AppConfiguration localConfigurationModel,
        IFundingService? fundingService = null)
        : base(NATR, IndicatorType.ScalpBoard)
    {
        _correlationService = correlationService;
        _localConfigurationModel = localConfigurationModel;
        _fundingService = fundingService;
    }

    public override void Render(RenderPack rp, List<VolumedOHLC> ohlc, ChartPalette palette, IAxes axes, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
    {
        // A hidden indicator does no computation at all, including the correlation candle fetch.
        if (!IsVisible)
        {
            return;
        }

        // At least two candles are needed to form one true range. When the day-volume row is
        // shown, 24 candles are required even though that row itself is summed from last24hCache.
        int minCount = Math.Max(AvgVolLength, 2);
        if (NatrShowDayVol)
        {
            minCount = Math.Max(minCount, 24);
        }

        if (ohlc == null || ohlc.Count < minCount)
        {
            return;
        }

        // Traded value in quote terms: each cached candle adds volume times close, e.g. 10 units
        // at 2,000 gives 20,000. An empty cache leaves it at 0.
        double dailyVolume = 0;
        if (last24hCache.Count > 0)
        {
            dailyVolume = last24hCache.Sum(x => x.Volume * x.Close);
        }

        // Fills the buffer newest first with volume times close. The count check above ensures
        // ohlc holds at least AvgVolLength candles, so every slot is written before averaging.
        double[] avgVolumeBuffer = new double[AvgVolLength];
        for (int i = 0; i < AvgVolLength; i++)
        {
            int index = ohlc.Count - 1 - i;
            if (index < 0)
            {
                break;
            }

            avgVolumeBuffer[i] = ohlc[index].Volume * ohlc[index].Close;
        }

        double averageVolume = avgVolumeBuffer.Average();

        // One true range per candle after the first, so ohlc.Count candles give ohlc.Count - 1
        // ranges in chronological order.
        List<double> trueRanges = new List<double>();
        for (int i = 1; i < ohlc.Count; i++)
        {
            var high = ohlc[i].High;
            var low = ohlc[i].Low;
            var closePrev = ohlc[i - 1].Close;

            // True range is the largest of high minus low and the two gaps to the previous close.
            // Example: previous close 100, high 105, low 98 gives 7, 5 and 2, so 7.
            double range = Math.Max(high - low, Math.Max(Math.Abs(high - closePrev), Math.Abs(low - closePrev)));
            trueRanges.Add(range);
        }

        double currentNatr = 0;
        // With fewer ranges than NatrLength, NATR stays 0 and is shown as such.
        if (trueRanges.Count >= NatrLength)
        {
            double averageTrueRange = 0;

            // Keeps the last NatrLength ranges, oldest first, so each averaging method sees the
            // newest value last.
            List<double> relevantRanges = trueRanges.TakeLast(NatrLength).ToList();
            switch (AverageType)
            {
                case NatrAverageType.Sma:
                    averageTrueRange = relevantRanges.Average();
                    break;
                case NatrAverageType.Rma:
                    averageTrueRange = CalculateSmoothedMA(relevantRanges);
                    break;
                case NatrAverageType.Wma:
                    averageTrueRange = CalculateWeightedMA(relevantRanges);
                    break;
                case NatrAverageType.Ema:
                // Any unlisted average type falls through to EMA.
                default:
                    averageTrueRange = CalculateEMA(relevantRanges);
                    break;
            }

            double closeCurrent = ohlc[ohlc.Count - 1].Close;
            // NATR expresses ATR as a percentage of the last close, e.g. ATR 2 at close 200 gives
            // 1. A close within 1e-8 of zero leaves NATR at 0 instead of dividing.
            if (Math.Abs(closeCurrent) > 1e-8)
            {
                currentNatr = (averageTrueRange / closeCurrent) * 100;
            }
        }

        double correlationCoefficient = 0;
        int len = ohlc.Count - 1;
        // The correlation is computed whenever enough candles exist, even if the correlation row
        // is hidden. Any exception from ParseKlineInterval for an unmapped span is not caught here
        // and leaves Render.
        if (ohlc.Count >= CorrPeriod)
        {
            var kInterval = ParseKlineInterval(ohlc[len].TimeSpan);
            var btcUsdtOHLC = _correlationService?.GetLastBTCUSDTOhlcs(kInterval);
            if (btcUsdtOHLC != null)
            {
                // Candles pair up only when their open times are equal, so both series must share
                // the same bar boundaries to produce any pairs.
                AlignCandlesByTime(ohlc, btcUsdtOHLC, TimeSpan.Zero, out var alignedClose, out var alignedBtcClose);

                // Only pairs with matching open times count, so correlation needs CorrPeriod
                // matched pairs, not just CorrPeriod local candles.
                if (alignedClose.Count >= CorrPeriod)
                {
                    correlationCoefficient = CalculatePearsonCorrelation(alignedClose, alignedBtcClose, CorrPeriod);
                }
            }
        }

        // Volumes are shortened to K, M or B units; NATR and correlation use the FormatToPrice
        // format with invariant culture so the decimal separator does not depend on the user's
        // locale.
        string dailyVolumeText = FormatValue(dailyVolume);
        string avgVolumeText = FormatValue(averageVolume);
        string natrText = currentNatr.ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture);
        string corrText = correlationCoefficient.ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture);

        // When titles are off, each label is empty and only the value column carries text.
        string dayVolLbl = NatrShowTitles ? Translator.GetTranslationT(INDICATOR_NATR_DAYVOL_LABEL) : "";
        string avgVolLbl = NatrShowTitles ? Translator.GetTranslationT(INDICATOR_NATR_AVGVOL_LABEL) : "";
        string natrLbl = NatrShowTitles ? Translator.GetTranslationT(NATR) : "";
        string corrLbl = NatrShowTitles ? Translator.GetTranslationT(INDICATOR_NATR_CORR_LABEL) : "";

        // Each value cell uses the primary fill unless its value reaches its threshold, which
        // switches it to the high-value fill; the text paint is the same in both cases.
        SKPaint volPaint = palette.PaintPrimaryNatrTable;
        SKPaint? volTextPaint = palette.PaintText;
        if (dailyVolume >= ThresholdDayVol)
        {
            volPaint = palette.PaintNatrHighValue;
            volTextPaint = palette.PaintText;
        }

        SKPaint avgVolPaint = palette.PaintPrimaryNatrTable;
        SKPaint? avgVolTextPaint = palette.PaintText;
        if (averageVolume >= ThresholdAvgVol)
        {
            avgVolPaint = palette.PaintNatrHighValue;
            avgVolTextPaint = palette.PaintText;
        }

        SKPaint natrPaint = palette.PaintPrimaryNatrTable;
        SKPaint? natrTextPaint = palette.PaintText;
        if (currentNatr >= ThresholdNatr)
        {
            natrPaint = palette.PaintNatrHighValue;
            natrTextPaint = palette.PaintText;
        }

        // Rows in display order, each with separate fill and text paints for the key cell and the
        // value cell.
        var volumeTableData = new List<(string Key, string Value, SKPaint? KeyPaint, SKPaint? KeyTextPaint, SKPaint? ValuePaint, SKPaint? ValueTextPaint)>();

        if (NatrShowDayVol)
        {
            var keyPaint = palette.PaintSecondaryNatrTable;
            var keyText = palette.PaintText;
            volumeTableData.Add((dayVolLbl.Trim() ?? string.Empty, dailyVolumeText, keyPaint, keyText, volPaint, volTextPaint));
        }

        if (NatrShowAvgVol)
        {
            var keyPaint = palette.PaintSecondaryNatrTable;
            var keyText = palette.PaintText;
            volumeTableData.Add((avgVolLbl.Trim() ?? string.Empty, avgVolumeText, keyPaint, keyText, avgVolPaint, avgVolTextPaint));
        }

        if (NatrShowNatr)
        {
            var keyPaint = palette.PaintSecondaryNatrTable;
            var keyText = palette.PaintText;
            volumeTableData.Add((natrLbl.Trim() ?? string.Empty, natrText + "%", keyPaint, keyText, natrPaint, natrTextPaint));
        }

        if (NatrShowCorr)
        {
            var keyPaint = palette.PaintSecondaryNatrTable;
            var keyText = palette.PaintText;
            // The correlation row has no threshold and always uses the primary fill.
            volumeTableData.Add((corrLbl.Trim() ?? string.Empty, corrText, keyPaint, keyText, palette.PaintPrimaryNatrTable, palette.PaintText));
        }

        bool hasFundingData = false;
        string? fundingValue = null;
        string? fundingTimeValue = null;
        // Funding is shown only for futures pairs with the setting on and a service available.
        // When the service has no data, both cells show the translated NO text, but the block is
        // still drawn.
        if (NatrShowFund && currencyPair.MarketType == MarketType.Futures && _fundingService is not null)
        {
            var fundingData = _fundingService.GetFunding(currencyPair);
            if (fundingData is not null)
            {
                // P4 formats the rate as a percentage with four decimals, e.g. 0.0001 shows as
                // 0.0100 with a percent sign; this uses the current culture, unlike the other
                // values.
                fundingValue = fundingData.Rate.ToString("P4");
                fundingTimeValue = FormatTimeToNextFunding(fundingData.NextFundingTimeUtc);
            }
            else
            {
                fundingValue = Translator.GetTranslationT(NO);
                fundingTimeValue = Translator.GetTranslationT(NO);
            }

            hasFundingData = true;
        }

        var priceTableData = new List<(string Key, string Value)>();

        // The price table exists only for futures pairs; spot pairs never get one.
        if (currencyPair.MarketType == MarketType.Futures)
        {
            double currentPrice = ohlc[ohlc.Count - 1].Close;

            bool showAsDelta = NatrShowPriceAsDelta;
            bool showAs24hChange = NatrShowPriceAs24hChange;

            // Mark and index rows are skipped when the pair has no such value. With delta mode on,
            // each shows its percent distance from the last close; otherwise it shows the raw
            // price rounded to the pair's precision.
            if (NatrShowMarkPrice && currencyPair.FuturesMarkPrice.HasValue)
            {
                double markPrice = (double)currencyPair.FuturesMarkPrice.Value;
                string valueStr = showAsDelta
                    ? FormatValueAsPercentDelta(markPrice, currentPrice)
                    : Math.Round(currencyPair.FuturesMarkPrice.Value, currencyPair.PricePrecision).ToString(CultureInfo.InvariantCulture);
                priceTableData.Add((Translator.GetTranslationT(INDICATOR_NATR_MARK_PRICE_LABEL), valueStr));
            }

            if (NatrShowIndexPrice && currencyPair.FuturesIndexPrice.HasValue)
            {
                double indexPrice = (double)currencyPair.FuturesIndexPrice.Value;
                string valueStr = showAsDelta
                    ? FormatValueAsPercentDelta(indexPrice, currentPrice)
                    : Math.Round(currencyPair.FuturesIndexPrice.Value, currencyPair.PricePrecision).ToString(CultureInfo.InvariantCulture);
                priceTableData.Add((Translator.GetTranslationT(INDICATOR_NATR_INDEX_PRICE_LABEL), valueStr));
            }

            if (NatrShowPrice)
            {
                string priceValue;
                if (showAs24hChange)
                {
                    double period24hOpen;
                    // The 24h baseline is the open of the oldest cached candle. Without a cache it
                    // falls back to the previous candle's close, and with a single candle it uses
                    // the current price, which yields 0 percent.
                    if (last24hCache.Count > 0)
                    {
                        period24hOpen = last24hCache[0].Open;
                    }
                    else if (ohlc.Count >= 2)
                    {
                        period24hOpen = ohlc[ohlc.Count - 2].Close;
                    }
                    else
                    {
                        period24hOpen = currentPrice;
                    }

                    priceValue = FormatValueAsPercentDelta(currentPrice, period24hOpen);
                }
                else
                {
                    priceValue = Math.Round((decimal)currentPrice, currencyPair.PricePrecision).ToString(CultureInfo.InvariantCulture);
                }

                priceTableData.Add((Translator.GetTranslationT(Price), priceValue));
            }
        }

        // Nothing is drawn when every block is empty, so the board disappears entirely instead of
        // leaving an empty frame.
        if (volumeTableData.Count == 0 && !hasFundingData && priceTableData.Count == 0)
        {
            return;
        }

        // Every row is 22 pixels high, and the total height below is built from row counts times
        // this value.
        float blockHeight = 22f;
        PixelPadding paddings = new PixelPadding(5, 5);
        var boxBorderPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1,
            Color = SKColors.DimGray,
        };

        // Pre-calculate total height: Funding (2 rows + separator) + Prices table (1 row per item) + Volume tables (1 row per item)
        float totalHeight = 0;
        if (hasFundingData && fundingValue != null && fundingTimeValue != null)
        {
            // Funding takes a full-width label row plus a rate and time row, followed by a 4 pixel
            // gap.
            totalHeight += (2 * blockHeight) + 4; // 2 rows + 4px separator gap
        }

        if (priceTableData.Count > 0)
        {
            // The price table adds its own 4 pixel gap only when no funding block is present.
            totalHeight += (priceTableData.Count * blockHeight) + (hasFundingData ? 0 : 4); // + gap if no funding above
        }

        if (volumeTableData.Count > 0)
        {
            totalHeight += (volumeTableData.Count * blockHeight) + 4; // + 4px separator gap
        }

        // Pre-calculate max width for all tables so they align perfectly
        float maxWidth = 0;
        if (hasFundingData && fundingValue != null && fundingTimeValue != null)
        {
            // The funding label spans the whole board, while rate and time sit side by side, so
            // the board must fit the wider of the label and the sum of both values.
            float wLabel = RendererUtilities.Measure(palette.PaintText, Translator.GetTranslationT(INDICATOR_NATR_FUND_LABEL)).Width + paddings.Left + paddings.Right;
            float wValue = RendererUtilities.Measure(palette.PaintText, fundingValue).Width + paddings.Left + paddings.Right;
            float wTime = RendererUtilities.Measure(palette.PaintText, fundingTimeValue).Width + paddings.Left + paddings.Right;
            maxWidth = Math.Max(wLabel, wValue + wTime);
        }

        if (priceTableData.Count > 0)
        {
            float maxKey = 0, maxValue = 0;
            foreach (var item in priceTableData)
            {
                // Key and value widths are maximised separately, so the widest key and widest
                // value together set this table's width, even if they come from different rows.
                maxKey = Math.Max(maxKey, RendererUtilities.Measure(palette.PaintText, item.Key).Width + paddings.Left + paddings.Right);
                maxValue = Math.Max(maxValue, RendererUtilities.Measure(palette.PaintText, item.Value).Width + paddings.Left + paddings.Right);
            }

            maxWidth = Math.Max(maxWidth, maxKey + maxValue);
        }

        if (volumeTableData.Count > 0)
        {
            float maxKey = 0, maxValue = 0;
            foreach (var item in volumeTableData)
            {
                maxKey = Math.Max(maxKey, RendererUtilities.Measure(palette.PaintText, item.Key).Width + paddings.Left + paddings.Right);
                maxValue = Math.Max(maxValue, RendererUtilities.Measure(palette.PaintText, item.Value).Width + paddings.Left + paddings.Right);
            }

            float wVol = maxKey + maxValue;

            maxWidth = Math.Max(maxWidth, wVol);
        }

        // The 12 pixel margin is added once, after all tables are measured, so every table shares
        // the same outer width.
        maxWidth += 12;

        // Position is computed from the final size, so bottom placements grow upward as rows are
        // added.
        SKPoint pos = GetPosition(rp, BoardPosition.Type, totalHeight, maxWidth);
        // All two-column tables split the shared width evenly instead of using their measured key
        // and value widths.
        float halfMaxWidth = maxWidth / 2f;

        // Draw Single Funding Table (2 rows: label, then rate and time)
        if (hasFundingData && fundingValue != null && fundingTimeValue != null)
        {
            string[][] fundingRow =
            {
                new[] { Translator.GetTranslationT(INDICATOR_NATR_FUND_LABEL) },
            };
            // Single-column table holding only the funding label across the full width.
            DrawingUtilities.DrawTableWithText(rp, pos, palette.PaintText, palette.PaintSecondaryNatrTable, fundingRow, SKTextAlign.Center, palette.PaintFalling, paddings, blockHeight, null, palette.PaintBorder, new List<(SKPaint, SKPaint)> { (palette.PaintSecondaryNatrTable, palette.PaintText) }, boxBorderPaint, new float[] { maxWidth }, 2, valueColumnSidePadding: 0);
            // Each table moves pos down by its own height so the next one starts directly beneath
            // it.
            pos.Y += blockHeight;

            string[][] timeRow =
            {
                new[] { fundingValue, fundingTimeValue },
            };
            DrawingUtilities.DrawTableWithText(rp, pos, palette.PaintText, palette.PaintSecondaryNatrTable, timeRow, SKTextAlign.Center, palette.PaintFalling, paddings, blockHeight, null, palette.PaintBorder, new List<(SKPaint, SKPaint)> { (palette.PaintPrimaryNatrTable, palette.PaintText), (palette.PaintPrimaryNatrTable, palette.PaintText) }, boxBorderPaint, new float[] { halfMaxWidth, halfMaxWidth }, 2, valueColumnSidePadding: 1);
            // The extra 4 pixels leave the gap that the height calculation reserved after the
            // funding block.
            pos.Y += blockHeight + 4;
        }

        // Draw Single Merged Prices Table if available
        if (priceTableData.Count > 0)
        {
            string[][] priceRows = new string[priceTableData.Count][];
            var priceColors = new List<(SKPaint, SKPaint)>();
            for (int i = 0; i < priceTableData.Count; i++)
            {
                var item = priceTableData[i];
                priceRows[i] = new[] { item.Key, item.Value };
                // Two paint pairs are added per row, one for the key cell and one for the value
                // cell, so the list stays in step with the row-by-column order of priceRows.
                priceColors.Add((palette.PaintSecondaryNatrTable, palette.PaintText));
                priceColors.Add((palette.PaintPrimaryNatrTable, palette.PaintText));
            }

            DrawingUtilities.DrawTableWithText(rp, pos, palette.PaintText, palette.PaintSecondaryNatrTable, priceRows, SKTextAlign.Center, palette.PaintFalling, paddings, blockHeight, null, palette.PaintBorder, priceColors, boxBorderPaint, new float[] { halfMaxWidth, halfMaxWidth }, 2, valueColumnSidePadding: 1);
            pos.Y += priceTableData.Count * blockHeight + 4;
        }

        // Draw Single Merged Volume/NATR Table
        if (volumeTableData.Count > 0)
        {
            string[][] volumeRows = new string[volumeTableData.Count][];
            var volumeColors = new List<(SKPaint, SKPaint)>();
            for (int i = 0; i < volumeTableData.Count; i++)
            {
                var item = volumeTableData[i];
                volumeRows[i] = new[] { item.Key, item.Value };
                // Unlike the price table, the volume rows carry their own paints, which lets
                // threshold highlighting reach the value cell.
                volumeColors.Add((item.KeyPaint, item.KeyTextPaint));
                volumeColors.Add((item.ValuePaint, item.ValueTextPaint));
            }

            DrawingUtilities.DrawTableWithText(rp, pos, palette.PaintText, palette.PaintSecondaryNatrTable, volumeRows, SKTextAlign.Center, palette.PaintFalling, paddings, blockHeight, null, palette.PaintBorder, volumeColors, boxBorderPaint, new float[] { halfMaxWidth, halfMaxWidth }, 2, valueColumnSidePadding: 1);
        }
    }

    /// <summary>
    /// Seeds with the oldest range and applies smoothing factor 2/(n+1) across the window. Example
    /// with n 3: k is 0.5, and ranges 2, 4, 6 give 3 and then 4.5.
    /// </summary>
    private double CalculateEMA(List<double> trueRanges)
    {
        int length = trueRanges.Count;
        double k = 2.0 / (length + 1);
        double ema = trueRanges[0];
        for (int i = 1; i < length; i++)
        {
            ema = k * trueRanges[i] + (1 - k) * ema;
        }

        return ema;
    }

    /// <summary>
    /// Seeds with the oldest range and blends each later value at weight 1/n, using the window
    /// length as the smoothing length. Example with n 2: ranges 2 and 4 give (2 + 4) / 2 = 3.
    /// </summary>
    private double CalculateSmoothedMA(List<double> trueRanges)
    {
        int length = trueRanges.Count;
        if (length == 0)
        {
            return 0;
        }

        double rma = trueRanges[0];
        for (int i = 1; i < length; i++)
        {
            rma = (rma * (length - 1) + trueRanges[i]) / length;
        }

        return rma;
    }

    /// <summary>
    /// Linear weights 1 through n in list order, so the newest range counts most. Example: ranges
    /// 2, 4, 6 give (2 + 8 + 18) / 6 = 4.67.
    /// </summary>
    private double CalculateWeightedMA(List<double> trueRanges)
    {
        int length = trueRanges.Count;

        double numerator = 0;
        double denominator = 0;
        for (int i = 1; i <= length; i++)
        {
            numerator += i * trueRanges[i - 1];
            denominator += i;
        }

        return numerator / denominator;
    }

    /// <summary>
    /// Two-pointer merge that expects both lists sorted by ascending time. When the times differ,
    /// the pointer on the earlier candle advances. Example with zero tolerance: times 1, 2, 3
    /// against 2, 3, 4 pair (2,2) and (3,3). Both output lists therefore always have equal length.
    /// </summary>
    private void AlignCandlesByTime(List<VolumedOHLC> ohlc1, List<VolumedOHLC> ohlc2, TimeSpan tolerance, out List<double> alignedClose1, out List<double> alignedClose2)
    {
        alignedClose1 = new List<double>();
        alignedClose2 = new List<double>();

        int i = 0;
        int j = 0;

        while (i < ohlc1.Count && j < ohlc2.Count)
        {
            var diff = (ohlc1[i].DateTime - ohlc2[j].DateTime).Duration();

            if (diff <= tolerance)
            {
                alignedClose1.Add(ohlc1[i].Close);
                alignedClose2.Add(ohlc2[j].Close);
                i++;
                j++;
            }
            else if (ohlc1[i].DateTime < ohlc2[j].DateTime)
            {
                i++;
            }
            else
            {
                j++;
            }
        }
    }

    private double CalculatePearsonCorrelation(List<double> seriesX, List<double> seriesY, int period)
    {
        if (seriesX.Count < period || seriesY.Count < period)
        {
            return 0;
        }

        // Uses only the newest period pairs; both lists come from the same alignment, so index i
        // refers to the same candle time in each.
        var x = seriesX.TakeLast(period).ToList();
        var y = seriesY.TakeLast(period).ToList();

        double meanX = x.Average();
        double meanY = y.Average();

        double sumXY = 0;
        double sumX2 = 0;
        double sumY2 = 0;

        for (int i = 0; i < period; i++)
        {
            double dx = x[i] - meanX;
            double dy = y[i] - meanY;

            sumXY += dx * dy;
            sumX2 += dx * dx;
            sumY2 += dy * dy;
        }

        // Population covariance divided by population standard deviations. The division by period
        // cancels out, giving a result between -1 and 1.
        sumXY /= period;
        double stdDevX = Math.Sqrt(sumX2 / period);
        double stdDevY = Math.Sqrt(sumY2 / period);

        // A flat series has no spread, so the result is 0 instead of a division by zero.
        if (Math.Abs(stdDevX) < 1e-8 || Math.Abs(stdDevY) < 1e-8)
        {
            return 0;
        }

        return sumXY / (stdDevX * stdDevY);
    }

    private static string FormatTimeToNextFunding(DateTime nextFundingTimeUtc)
    {
        // A funding time that is now or already past shows the translated now text instead of a
        // negative countdown.
        var diff = nextFundingTimeUtc - DateTime.UtcNow;
        if (diff <= TimeSpan.Zero)
        {
            return Translator.GetTranslationT(INDICATOR_NATR_FUND_NOW);
        }

        // Fractional seconds are truncated, and hours are not wrapped at 24. Example: 3725 seconds
        // gives 1, 02 and 05, joined by the translated separator.
        var totalSeconds = (int)diff.TotalSeconds;
        var hours = totalSeconds / 3600;
        var minutes = totalSeconds % 3600 / 60;
        var seconds = totalSeconds % 60;
        return $"{hours}{Translator.GetTranslationT(INDICATOR_NATR_FUND_COLON)}{minutes:D2}{Translator.GetTranslationT(INDICATOR_NATR_FUND_COLON)}{seconds:D2}";
    }

    private static string FormatValueAsPercentDelta(double value, double baseline)
    {
        // A baseline within 1e-12 of zero gives the translated NO text instead of an infinite
        // percentage.
        if (Math.Abs(baseline) < 1e-12)
        {
            return Translator.GetTranslationT(NO);
        }

        // Percent change of value from baseline, e.g. 101 against 100 gives 1, shown with
        // three-digit quantity formatting and a translated percent sign.
        var percent = (value - baseline) / baseline * 100.0;
        return percent.ToString(TradeNumericConstants.FormatQuantity3Digits, CultureInfo.InvariantCulture) + Translator.GetTranslationT(PERCENT);
    }

    private string FormatValue(double value)
    {
        // The absolute value picks the unit so negative amounts are scaled the same way. Example:
        // 1,234,567 becomes 1.234567 formatted with the M abbreviation; values below 1,000 get no
        // suffix.
        var absValue = Math.Abs(value);
        if (absValue >= 1_000_000_000)
        {
            return (value / 1_000_000_000).ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture) + Translator.GetTranslationT(BAbbreviation);
        }

        if (absValue >= 1_000_000)
        {
            return (value / 1_000_000).ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture) + Translator.GetTranslationT(MAbbreviation);
        }

        if (absValue >= 1_000)
        {
            return (value / 1_000).ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture) + Translator.GetTranslationT(KAbbreviation);
        }

        return value.ToString(TradeNumericConstants.FormatToPrice, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the board's top-left point inside the data rect. A position value matching no case
    /// keeps the 10,10 default.
    /// </summary>
    private SKPoint GetPosition(RenderPack rp, NatrBoardPosition pos, float totalHeight, float totalWidth)
    {
        float x = PaddingBoardLastPriceY;
        float y = PaddingBoardLastPriceY;

        // Bottom placements use the indicator's available rect when it is set, so the board can
        // sit above space reserved below it; otherwise the plot's data rect bottom is used.
        float chartBottom = !AvailableRect.IsEmpty ? AvailableRect.Bottom : rp.DataRect.Bottom;
        // Example: bottom 600 and height 100 put the board's top at 490, leaving a 10 pixel
        // margin.
        float lowerY = chartBottom - totalHeight - PaddingBoardLastPriceY;

        switch (pos)
        {
            case JalbeDex.ApplicationCore.Primitives.Enums.Chart.NatrBoardPosition.TopRight:
                x = rp.DataRect.Right - totalWidth - PaddingBoardLeftTopAngles;
                y = rp.DataRect.Top + PaddingBoardLastPriceLeft;
                break;
            case JalbeDex.ApplicationCore.Primitives.Enums.Chart.NatrBoardPosition.BottomRight:
                x = rp.DataRect.Right - totalWidth - PaddingBoardRight;
                y = lowerY;
                break;
            case JalbeDex.ApplicationCore.Primitives.Enums.Chart.NatrBoardPosition.CenterBottom:
                // Centers horizontally by subtracting half the board width from the rect midpoint.
                x = (rp.DataRect.Left + rp.DataRect.Right) / 2f - (totalWidth / 2f);
                y = lowerY;
                break;
            case JalbeDex.ApplicationCore.Primitives.Enums.Chart.NatrBoardPosition.LeftBottom:
                x = rp.DataRect.Left + PaddingBoardRight;
                y = lowerY;
                break;
            case JalbeDex.ApplicationCore.Primitives.Enums.Chart.NatrBoardPosition.LeftTop:
                x = rp.DataRect.Left + PaddingBoardLeftTopAngles;
                y = rp.DataRect.Top + PaddingBoardLastPriceLeft;
                break;
        }

        return new SKPoint(x, y);
    }

    /// <summary>
    /// Maps the chart candle span to the kline interval used to request BTCUSDT candles. Only exact
    /// spans match, except for a month, which accepts any span from 28 to 31 days.
    /// </summary>
    private KlineInterval ParseKlineInterval(TimeSpan span)
    {
        // Second-based spans of 1, 3, 5, 15 and 30 seconds are all requested as OneSecond candles,
        // so their matching depends on the open times lining up in AlignCandlesByTime.
        if (span == TimeSpan.FromSeconds(1))
        {
            return KlineInterval.OneSecond;
        }

        if (span == TimeSpan.FromSeconds(3))
        {
            return KlineInterval.OneSecond;
        }

        if (span == TimeSpan.FromSeconds(5))
        {
            return KlineInterval.OneSecond;
        }

        if (span == TimeSpan.FromSeconds(15))
        {
            return KlineInterval.OneSecond;
        }

        if (span == TimeSpan.FromSeconds(30))
        {
            return KlineInterval.OneSecond;
        }

        if (span == TimeSpan.FromMinutes(1))
        {
            return KlineInterval.OneMinute;
        }

        if (span == TimeSpan.FromMinutes(3))
        {
            return KlineInterval.ThreeMinutes;
        }

        if (span == TimeSpan.FromMinutes(5))
        {
            return KlineInterval.FiveMinutes;
        }

        if (span == TimeSpan.FromMinutes(15))
        {
            return KlineInterval.FifteenMinutes;
        }

        if (span == TimeSpan.FromMinutes(30))
        {
            return KlineInterval.ThirtyMinutes;
        }

        if (span == TimeSpan.FromHours(1))
        {
            return KlineInterval.OneHour;
        }

        if (span == TimeSpan.FromHours(2))
        {
            return KlineInterval.TwoHour;
        }

        if (span == TimeSpan.FromHours(4))
        {
            return KlineInterval.FourHour;
        }

        if (span == TimeSpan.FromHours(6))
        {
            return KlineInterval.SixHour;
        }

        if (span == TimeSpan.FromHours(8))
        {
            return KlineInterval.EightHour;
        }

        if (span == TimeSpan.FromHours(12))
        {
            return KlineInterval.TwelveHour;
        }

        if (span == TimeSpan.FromDays(1))
        {
            return KlineInterval.OneDay;
        }

        if (span == TimeSpan.FromDays(3))
        {
            return KlineInterval.ThreeDay;
        }

        if (span == TimeSpan.FromDays(7))
        {
            return KlineInterval.OneWeek;
        }

        if (span >= TimeSpan.FromDays(28) && span <= TimeSpan.FromDays(31))
        {
            return KlineInterval.OneMonth;
        }

        // Any other span throws, with the translated message followed by the span.
        throw new ArgumentException($"{Translator.GetTranslationT(NATR_INDICATOR_INVALID_INTERVAL)}{span}");
    }
}
