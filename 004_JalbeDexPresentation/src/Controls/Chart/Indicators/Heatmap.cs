/*
 * Draws an order-book density heatmap on a SkiaSharp chart canvas as horizontal lines at each
 * record's price, colored by buy or sell side and thickened by relative volume. Render rebuilds
 * the line list when heatmap settings change, asks EnsureCacheForView to page in density records
 * around the visible time range on a background task, and draws the newest built list through a
 * cached bitmap. Raw records, the covered time range and the in-flight flag are shared by Render
 * and the fetch task under _gate. Built lists pass through a queue that is trimmed to its newest
 * entry. OnHeatmapClick hit-tests drawn lines through a map back to their source records, and the
 * selected record's label is overlaid on later frames.
 */
using OneOf;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using ScottPlot;
using SkiaSharp;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Timers;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

public class Heatmap : AbstractIndicator, IDisposable, IPaidFeature
{
    /// <summary>
    /// Page size sent with each snapshot request; a page with fewer records than this ends paging.
    /// </summary>
    private const int DefaultPageSize = 30000;
    /// <summary>
    /// Pixel tolerance around a line, vertically and past its ends, within which a click can select
    /// it.
    /// </summary>
    private const float SensitiveLabelPixelArea = 4f;

    private readonly IHeatmapServiceFactory _heatmapFactory;
    private readonly AppConfiguration _configuration;
    private readonly IPaywall _paywall;
    /// <summary>
    /// Guards _rawRecords, the covered range, the exhausted flags, _currentPair, _barTimeSpan and
    /// _hydrating, which both Render and the background fetch task touch.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Covered range of cached records, taken from fetched start times; MaxValue and MinValue mean
    /// nothing is cached, so any view extends both sides.
    /// </summary>
    private DateTime _from = DateTime.MaxValue;
    private DateTime _to = DateTime.MinValue;
    /// <summary>
    /// Bar interval the cache was filled for; a different interval clears the cache just like a
    /// pair change.
    /// </summary>
    private TimeSpan _barTimeSpan = TimeSpan.MinValue;
    /// <summary>
    /// The _last fields hold the settings used by the last rebuild; their MinValue starting values
    /// make the first Render rebuild.
    /// </summary>
    private decimal _lastMultiplier = decimal.MinValue;
    private decimal _lastMinVol = decimal.MinValue;
    private int _lastLiveTime = int.MinValue;
    private int _lastAvgK = int.MinValue;
    private decimal _lastMediumThreshold = decimal.MinValue;
    private decimal _lastLargeThreshold = decimal.MinValue;
    /// <summary>
    /// Added to _to when extending right, so the next request starts just after the newest cached
    /// start time rather than on it.
    /// </summary>
    private TimeSpan _nextRecordOffset = TimeSpan.FromMilliseconds(1);
    /// <summary>
    /// Plot data-area size when the bitmap was built; a change forces a new bitmap.
    /// </summary>
    private float _dataWidth;
    private float _dataHeight;
    /// <summary>
    /// Set when a completed fetch toward that side added nothing, so later views stop requesting
    /// past the cached edge there; cleared on pair or interval change.
    /// </summary>
    private bool _leftExhausted;
    private bool _rightExhausted;
    private CurrencyPair? _currentPair;
    /// <summary>
    /// True while a fetch task runs; EnsureCacheForView starts no second fetch until it is cleared.
    /// </summary>
    private bool _hydrating;
    /// <summary>
    /// Pre-rendered lines for the viewport, reused until axis ranges, item count, line colors or
    /// plot size change.
    /// </summary>
    private SKImage? _cachedImage;
    private double _cachedMinX, _cachedMaxX, _cachedMinY, _cachedMaxY;
    private int _cachedLsCount;
    private SKColor _cachedLongColor, _cachedShortColor;
    /// <summary>
    /// Maps each drawn item to the record it came from, for click hit-testing; cleared and refilled
    /// on every build.
    /// </summary>
    private readonly ConcurrentDictionary<HeatMapRects, DensityRecord> _hoverMap = new();
    /// <summary>
    /// Holds at most one list after each trim, so TryPeek yields the newest build.
    /// </summary>
    private readonly ConcurrentQueue<List<HeatMapRects>> _lastMapItems = new();
    /// <summary>
    /// All records fetched for the current pair and interval, unique by price and start time.
    /// </summary>
    private readonly List<DensityRecord> _rawRecords = [];
    /// <summary>
    /// Record chosen by the last click, or null; its label is overlaid on each frame.
    /// </summary>
    private DensityRecord? _selectedDensityLine;
    private DensityRecord? _renderedDensityLine;
    public Heatmap(
        AppConfiguration localConfigurationModel,
        IHeatmapServiceFactory heatmapFactory,
        IPaywall paywall) : base(TranslationKey.HeatmapIndicator, IndicatorType.Heatmap)
    {
        _heatmapFactory = heatmapFactory;
        _paywall = paywall;
        _configuration = localConfigurationModel;
    }

    public override void Render(
        RenderPack rp,
        List<VolumedOHLC> ohlc,
        ChartPalette palette,
        IAxes axes,
        CurrencyPair currencyPair,
        List<VolumedOHLC> last24hCache)
    {
        // Nothing is drawn without candles or for exchanges other than the ten listed.
        if (ohlc == null || ohlc.Count == 0 ||
            (currencyPair.ExchangeType != CommonExchangeType.Binance &&
             currencyPair.ExchangeType != CommonExchangeType.Bitget &&
             currencyPair.ExchangeType != CommonExchangeType.Bybit &&
             currencyPair.ExchangeType != CommonExchangeType.Gate &&
             currencyPair.ExchangeType != CommonExchangeType.OKX &&
             currencyPair.ExchangeType != CommonExchangeType.HyperLiquid &&
             currencyPair.ExchangeType != CommonExchangeType.Bitmart &&
             currencyPair.ExchangeType != CommonExchangeType.Blofin &&
             currencyPair.ExchangeType != CommonExchangeType.Kucoin &&
             currencyPair.ExchangeType != CommonExchangeType.Mexc))
            return;

        // The first and last candle times serve as the time bounds for building and drawing.
        var dataFrom = ohlc.First().DateTime;
        var dataTo = ohlc.Last().DateTime;

        // Rebuild the map items from the cached records when heatmap settings changed.
        if (ShouldReloadRecords(currencyPair))
        {
            _lastMultiplier = _configuration.ChartGenericConfiguration.HeatmapBaseVolumeMultiplier;
            _lastMinVol = GetMinimalVolume(currencyPair);
            _lastLiveTime = _configuration.ChartGenericConfiguration.HeatmapVolumeLiveTime;
            _lastAvgK = _configuration.ChartGenericConfiguration.HeatmapBaseVolumeCandleCount;
            _lastMediumThreshold = _configuration.ChartGenericConfiguration.HeatmapMediumQuantityThreshold;
            _lastLargeThreshold = _configuration.ChartGenericConfiguration.HeatmapLargeQuantityThreshold;

            // The records are copied under the lock so that the build can run without holding it
            // while the fetch task appends.
            List<DensityRecord> records;
            lock (_gate)
                records = _rawRecords.ToList();
            var built = BuildRawHeatMapRects(records, dataFrom, dataTo, ohlc, currencyPair);
            if (built.Count > 0)
            {
                // The newest list is enqueued and the older one dropped, leaving a single entry.
                _lastMapItems.Enqueue(built);
                if (_lastMapItems.Count > 1)
                {
                    _lastMapItems.TryDequeue(out _);
                }
            }
            else
            {
                // When nothing passes the filters, the queued list is removed, so nothing is drawn
                // until a later build yields lines.
                _lastMapItems.TryDequeue(out _);
            }
        }

        // Build/draw once per viewport refresh from the current cache slice.
        var mapItems = BuildCurrentMapItems(ohlc, currencyPair, dataFrom, dataTo);
        // Null means no list is queued, for example just after a pair or interval change emptied
        // the queue.
        if (mapItems == null)
            return;

        DrawHeatMap(rp, mapItems, palette, axes, dataFrom, dataTo, ohlc);
    }

    #region Drawing
    /// <summary>
    /// Draws the lines into a bitmap covering the plot's pixel area, then overlays the selected
    /// record's label directly on the render canvas.
    /// </summary>
    private void DrawHeatMap(
        RenderPack rp,
        List<HeatMapRects> mapItems,
        ChartPalette palette,
        IAxes axes,
        DateTime from,
        DateTime to,
        List<VolumedOHLC> ohlc)
    {
        if (mapItems == null || mapItems.Count == 0)
            return;

        var range = axes.XAxis.Range;
        var yRange = axes.YAxis.Range;

        // Pixel edges of the visible ranges; top uses the Y maximum because pixel Y grows
        // downward.
        float left = axes.GetPixelX(range.Min);
        float right = axes.GetPixelX(range.Max);
        float top = axes.GetPixelY(yRange.Max);
        float bottom = axes.GetPixelY(yRange.Min);

        float dataW = axes.DataRect.Width;
        float dataH = axes.DataRect.Height;

        bool needRebuild =
            _cachedImage == null ||
            _cachedMinX != range.Min ||
            _cachedMaxX != range.Max ||
            _cachedMinY != yRange.Min ||
            _cachedMaxY != yRange.Max ||
            _cachedLsCount != mapItems.Count ||
            _cachedLongColor != palette.PaintHeatmapLongLine.Color ||
            _cachedShortColor != palette.PaintHeatmapShortLine.Color ||
            _dataWidth != dataW ||
            _dataHeight != dataH;

        if (needRebuild)
        {
            // Bitmap size rounds the pixel extent up and is at least 1x1, so a collapsed plot
            // still gives a valid surface size.
            int width = Math.Max(1, (int)Math.Ceiling(right - left));
            int height = Math.Max(1, (int)Math.Ceiling(bottom - top));

            // The bitmap never contains a label, so no selection is recorded as rendered into it and
            // the overlay below draws the selected label on every frame.
            _renderedDensityLine = null;
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            var cv = surface.Canvas;

            cv.Clear();
            // Shifting by the plot's top-left corner lets lines be drawn in plot pixel coordinates
            // while landing at the bitmap origin.
            cv.Translate(-left, -top);

            var longPaint = palette.PaintHeatmapLongLine;
            var shortPaint = palette.PaintHeatmapShortLine;

            foreach (var m in mapItems)
            {
                // Items wholly outside the time range, or whose price is outside the Y range, are
                // skipped.
                if (m.x1 < range.Min ||
                    m.x0 > range.Max ||
                    m.y0 > yRange.Max ||
                    m.y0 < yRange.Min)
                    continue;

                SKPaint paint = m.longOrShort ? longPaint : shortPaint;
                // The palette paints are shared by all lines, so the width is set again before
                // each one.
                paint.StrokeWidth = m.thickness;

                float x0 = axes.GetPixelX(m.x0);
                float x1 = axes.GetPixelX(m.x1);
                float y = axes.GetPixelY(m.y0);

                cv.DrawLine(x0, y, x1, y, paint);
            }

            var newImage = surface.Snapshot();
            // The old image is disposed only once the new snapshot exists.
            _cachedImage?.Dispose();
            _cachedImage = newImage;

            // These values form the key that decides whether the next frame can reuse the bitmap.
            _cachedMinX = range.Min;
            _cachedMaxX = range.Max;
            _cachedMinY = yRange.Min;
            _cachedMaxY = yRange.Max;

            _dataWidth = dataW;
            _dataHeight = dataH;
            _cachedLsCount = mapItems.Count;
            _cachedLongColor = palette.PaintHeatmapLongLine.Color;
            _cachedShortColor = palette.PaintHeatmapShortLine.Color;
        }

        rp.Canvas.DrawImage(_cachedImage!, left, top);

        // The label is drawn whenever a line is selected that the bitmap does not contain, since the
        // bitmap itself never contains the label.
        if (!ReferenceEquals(_renderedDensityLine, _selectedDensityLine))
        {
            var line = _selectedDensityLine;
            if (line is not null)
            {
                // The label is anchored at the record's start time and price.
                var lineX = axes.GetPixelX(line.StartTime.ToOADate());
                var lineY = axes.GetPixelY((double)line.Price);
                var labelText = $"{line.Price}{I18nHelper.Currency(CultureInfo.InvariantCulture.NumberFormat.CurrencySymbol)}{FormatCompactVolume(line.Volume)}";
                var labelPaint = line.OrderSide == TradingOperationType.Buy ? palette.PaintHeatmapBuyDensityText : palette.PaintHeatmapSellDensityText;
                var textWidth = labelPaint.MeasureText(labelText);
                var lineHeight = labelPaint.TextSize;
                var padX = 6f;
                var padY = 4f;
                var boxW = textWidth + padX * 2;
                var boxH = lineHeight + padY * 2;
                // Buy labels sit 6 pixels below the line and sell labels sit 6 pixels above it.
                var boxY = line.OrderSide == TradingOperationType.Buy ? lineY + 6 : lineY - boxH - 6;
                // When the line starts left of the plot, the box is pinned just inside the left
                // edge.
                var boxX = left > lineX ? left + padX : lineX;
                var boxPaint = line.OrderSide == TradingOperationType.Buy ? palette.PaintHeatmapBuyDensityBackground : palette.PaintHeatmapSellDensityBackground;
                rp.Canvas.DrawRoundRect(boxX, boxY, boxW, boxH, 2, 2, boxPaint);
                var borderPaint = line.OrderSide == TradingOperationType.Buy ? palette.PaintScreenerBuyLevel : palette.PaintScreenerSellLevel;
                // The border is a second round rect over the same box, drawn with the screener
                // level paint.
                rp.Canvas.DrawRoundRect(boxX, boxY, boxW, boxH, 2, 2, borderPaint);
                var overlayTextX = boxX + padX;
                // The baseline is the box top plus padding plus the text size, raised by 2 pixels.
                var baseline = boxY + padY + lineHeight - 2;
                rp.Canvas.DrawText(labelText, overlayTextX, baseline, labelPaint);
            }
        }
    }

    /// <summary>
    /// Per-pair minimal volume from the pair filters, falling back to the generic heatmap minimum.
    /// </summary>
    private decimal GetMinimalVolume(CurrencyPair currencyPair) =>
        _configuration.ChartHeatmapPairFiltersConfiguration.GetMinimalVolumeOrDefault(
            currencyPair.ToCurrencyPairKey, _configuration.ChartGenericConfiguration.HeatmapMinimalVolume);

    /// <summary>
    /// True when any of the six heatmap settings differs from the value stored at the last rebuild
    /// in Render.
    /// </summary>
    private bool ShouldReloadRecords(CurrencyPair currencyPair)
    {
        return _lastMultiplier != _configuration.ChartGenericConfiguration.HeatmapBaseVolumeMultiplier ||
               _lastMinVol != GetMinimalVolume(currencyPair) ||
               _lastLiveTime != _configuration.ChartGenericConfiguration.HeatmapVolumeLiveTime ||
               _lastAvgK != _configuration.ChartGenericConfiguration.HeatmapBaseVolumeCandleCount ||
               _lastMediumThreshold != _configuration.ChartGenericConfiguration.HeatmapMediumQuantityThreshold ||
               _lastLargeThreshold != _configuration.ChartGenericConfiguration.HeatmapLargeQuantityThreshold;
    }

    private List<HeatMapRects>? BuildCurrentMapItems(
        List<VolumedOHLC> ohlc,
        CurrencyPair currencyPair,
        DateTime from,
        DateTime to)
    {
        // The returned task is not awaited. Only the locked section runs before this returns, so a
        // pair change empties the queue at once, while fetched data appears on a later render.
        EnsureCacheForView(from, to, currencyPair, ohlc);
        return _lastMapItems.TryPeek(out var latest) ? latest : null;
    }
    #endregion Drawing

    #region Data requests
    /// <summary>
    /// Extends the record cache toward the viewport and rebuilds the line list when the fetch
    /// changed the cache.
    /// </summary>
    private async Task EnsureCacheForView(DateTime from, DateTime to, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
    {
        // Decide under the lock which side of the cached range has to be extended.
        DateTime requestFrom;
        DateTime requestTo;
        bool fromBeforeCached = false;
        bool toAfterCached = false;
        TimeSpan requestBarTimeSpan;

        lock (_gate)
        {
            // Seven-day margin requested beyond the viewport edge that needs data.
            var span = TimeSpan.FromDays(7);
            // The first candle's interval identifies the timeframe; Render's empty-list check
            // keeps First from throwing.
            var lastTickerData = last24hCache.First();
            var currentKlineTimeSpan = lastTickerData.TimeSpan;
            requestBarTimeSpan = currentKlineTimeSpan;

            if (currencyPair != _currentPair || currentKlineTimeSpan != _barTimeSpan)
            {
                _currentPair = currencyPair;
                _rawRecords.Clear();

                _from = DateTime.MaxValue;
                _to = DateTime.MinValue;
                _leftExhausted = false;
                _rightExhausted = false;
                _barTimeSpan = currentKlineTimeSpan;

                _lastMapItems.Clear();
            }

            // A side needs data only when the view passes the cached edge there and that side is
            // not exhausted.
            fromBeforeCached = from < _from && !_leftExhausted;
            toAfterCached = to > _to && !_rightExhausted;

            if (!fromBeforeCached && !toAfterCached)
                return;

            // Request a margin around the viewport; with nothing cached yet, both sides are widened.
            if (fromBeforeCached && toAfterCached)
            {
                requestFrom = from - span;
                requestTo = to + span;
            }
            else if (fromBeforeCached)
            {
                // Example: if the view starts two days before the cached start, the request runs
                // from nine days before the cached start up to the cached start, and the duplicate
                // check skips records already held.
                requestFrom = from - span;
                requestTo = _from;
            }
            else
            {
                // If no record has set _to yet, the request starts one span before the view.
                requestFrom = _to == DateTime.MinValue ? from - span : _to + _nextRecordOffset;
                requestTo = to + span;
            }

            // Starts within the first calendar year are pinned to DateTime.MinValue.
            if (requestFrom < DateTime.MinValue.AddYears(1))
                requestFrom = DateTime.MinValue;

            // While a fetch runs this one is dropped; the range stays uncovered, so a later render
            // asks again.
            if (_hydrating)
                return;

            _hydrating = true;
        }

        bool fetchProducedNewData = false;
        bool fetchSucceeded = false;
        // Range before the fetch, compared afterwards to see whether the cache grew.
        var previousFrom = _from;
        var previousTo = _to;

        await Task.Run(async () =>
        {
            try
            {
                // Fetch heatmap snapshots page by page for the requested range.
                var monitor = _heatmapFactory
                    .Get(currencyPair.ExchangeType, currencyPair.MarketType);

                // Keyset paging cursor: each next page starts after the last returned time and
                // price; the first page uses MinValue and 0.
                DateTime? lastAfterTime = null;
                decimal lastAfterPrice = 0;

                while (true)
                {
                    // MinimalVolume is 0, so every record is cached and volume filtering stays in
                    // BuildRawHeatMapRects, which can rerun on a setting change without
                    // refetching.
                    var snapshotParams = new HeatmapSnapshotParams
                    {
                        Pair = currencyPair.DisplaySymbol,
                        StartTime = requestFrom,
                        EndTime = requestTo,
                        MinimalVolume = 0,
                        AfterTime = lastAfterTime ?? DateTime.MinValue,
                        AfterPrice = lastAfterPrice,
                        PageSize = DefaultPageSize
                    };

                    var resultRaw = await monitor.GetHeatmapSnapshotAsync(snapshotParams);
                    // Any result other than a success with records ends paging without setting
                    // fetchSucceeded, so no side is marked exhausted and a later view retries.
                    if (resultRaw is not { IsT0: true, AsT0: { Records: not null } result })
                        break;

                    lock (_gate)
                    {
                        // Records are kept only while the pair and interval they were requested for
                        // are still current.
                        if (currencyPair != _currentPair || requestBarTimeSpan != _barTimeSpan)
                            break;

                        // The set is rebuilt each page from all cached records, so duplicates from
                        // this or earlier fetches are skipped.
                        var existing = new HashSet<(decimal, DateTime)>(
                            _rawRecords.Select(x => (x.Price, x.StartTime)));

                        foreach (var rec in result.Records)
                        {
                            if (!existing.Add((rec.Price, rec.StartTime)))
                                continue;

                            _rawRecords.Add(rec);
                            fetchProducedNewData = true;
                        }

                        // Update our covered range
                        if (result.Records.Length > 0)
                        {
                            // The range grows by the page's earliest and latest start times,
                            // counting records skipped as duplicates.
                            var minTime = result.Records.Min(x => x.StartTime);
                            var maxTime = result.Records.Max(x => x.StartTime);

                            _from = _from < minTime ? _from : minTime;
                            _to = _to > maxTime ? _to : maxTime;
                        }
                    }

                    // Check if we got a full page - if not, all data is fetched
                    if (result.Records.Length < DefaultPageSize || result.NextAfterPrice == 0)
                    {
                        // A short page or a zero next price marks the end; only this path sets
                        // fetchSucceeded.
                        fetchSucceeded = true;
                        break;
                    }

                    lastAfterTime = result.NextAfterTime;
                    lastAfterPrice = result.NextAfterPrice;
                }
            }
            finally
            {
                // Runs even if a request throws, so _hydrating is cleared either way.
                lock (_gate)
                {
                    // A side is exhausted when a completed fetch toward it brought nothing new.
                    if (fetchSucceeded && !fetchProducedNewData && fromBeforeCached && previousFrom == _from)
                        _leftExhausted = true;

                    if (fetchSucceeded && !fetchProducedNewData && toAfterCached && previousTo == _to)
                        _rightExhausted = true;

                    _hydrating = false;
                }
            }

            // This rebuild runs only when the task body above did not throw.
            lock (_gate)
            {
                // Rebuild map items only if the fetch changed the cache.
                if (fetchProducedNewData || previousFrom != _from || previousTo != _to)
                {
                    // The rebuild takes the whole covered range as its bounds and the last24hCache
                    // candles for the average volume.
                    var built = BuildRawHeatMapRects(_rawRecords.ToList(), _from, _to, last24hCache, currencyPair);
                    if (built.Count > 0)
                    {
                        _lastMapItems.Enqueue(built);
                    }
                    else
                    {
                        _lastMapItems.TryDequeue(out _);
                    }
                }

                // Trims to the newest list, including when the enqueue above made two.
                if (_lastMapItems.Count > 1)
                    _lastMapItems.TryDequeue(out _);
            }
        });
    }

    /// <summary>
    /// Example: with a candle count of 3 and recent quote volumes of 100, 300 and 200, the median
    /// gives 200 (the mean also gives 200), and a multiplier of 2 returns 400.
    /// </summary>
    private decimal GetAverageVolume(IReadOnlyList<VolumedOHLC> last24hCache)
    {
        var cfg = _configuration.ChartGenericConfiguration;
        if (last24hCache.Count == 0)
            return 0;

        var volumes24h = last24hCache
            .Skip(Math.Max(0, last24hCache.Count - cfg.HeatmapBaseVolumeCandleCount))
            .Select(c => (double)(c.Volume * c.Close))
            .ToList();

        if (volumes24h.Count == 0)
            return 0;

        var baseline = cfg.IsHeatmapVolumeMedian ? (double)CalculateMedian(volumes24h) : volumes24h.Average();
        var minVol = (decimal)baseline * cfg.HeatmapBaseVolumeMultiplier;
        return minVol;
    }

    /// <summary>
    /// The threshold is never below the pair's minimal volume: minimum 500 and average 400 give
    /// 500.
    /// </summary>
    private decimal EnsureMinAverage(decimal avg24hBase, CurrencyPair currencyPair)
    {
        var minAverage = GetMinimalVolume(currencyPair);
        return Math.Max(minAverage, avg24hBase);
    }

    /// <summary>
    /// Example with a threshold of 2: ratio 2.5 gives 2, 1.3 gives 1.5 (at least 1.2), 0.7 gives
    /// 0.7 (at least 0.6), and 0.4 gives 0.5. A non-positive average gives 1.
    /// </summary>
    private float GetHeatmapWeightByM5(decimal current24hVolume, decimal averageLast240Volume, double kLargeSignalThreshold)
    {
        if (averageLast240Volume <= 0)
            return 1f;

        var k = (double)(current24hVolume / averageLast240Volume);
        if (k >= kLargeSignalThreshold) return 2f;

        var zeroPointSixKDeviation = kLargeSignalThreshold * 0.6;
        if (k >= zeroPointSixKDeviation) return 1.5f;

        var zeroOnePointSevenKDeviation = kLargeSignalThreshold * 0.3;
        if (k >= zeroOnePointSevenKDeviation) return 0.7f;
        return 0.5f;
    }

    /// <summary>
    /// Build HeatMapRects for lines whose volume reaches max(minimal volume, average volume * multiplier)
    /// and that lived at least the configured live time.
    /// </summary>
    private List<HeatMapRects> BuildRawHeatMapRects(
        List<DensityRecord> records,
        DateTime from,
        DateTime to,
        List<VolumedOHLC> last24hCache,
        CurrencyPair currentCurrencyPair)
    {
        // The configured live time is read in seconds.
        var liveTime = TimeSpan.FromSeconds(_configuration.ChartGenericConfiguration.HeatmapVolumeLiveTime);

        if (records.Count == 0)
            return new List<HeatMapRects>();

        var lineRects = new List<HeatMapRects>();

        var avg240Base = GetAverageVolume(last24hCache);

        // A record also needs an end time, so lines that are still open are dropped. Survivors are
        // grouped and ordered by start time.
        var groupedRecords = records
            .Where(x =>
            {
                var vol = x.Volume;
                var timeSpan = x.EndTime - x.StartTime;
                if (vol < EnsureMinAverage(avg240Base, currentCurrencyPair))
                    return false;
                if (!timeSpan.HasValue)
                    return false;
                return timeSpan >= liveTime;
            })
            .GroupBy(x => x.StartTime)
            .OrderBy(x => x.Key)
            .ToList();

        // A zero average becomes 1 to keep the ratio division defined; the filter above already
        // ran with zero, where only the minimal volume applied.
        if (avg240Base == 0)
            avg240Base = 1m;

        // The mean ratio over all records, filtered or not, becomes the large-signal threshold for
        // each line's thickness.
        var averageRatio = records.Average(x => (double)(x.Volume / avg240Base));

        // Cleared so that hit-testing sees only items from this build.
        _hoverMap.Clear();
        for (int i = 0; i < groupedRecords.Count; i++)
        {
            var g = groupedRecords[i];
            var x0 = g.Key.ToOADate();

            foreach (var d in g)
            {
                var record = new HeatMapRects(
                    x0: x0,
                    x1: d.EndTime?.ToOADate() ?? to.ToOADate(),
                    y0: (double)d.Price,
                    longOrShort: d.OrderSide == TradingOperationType.Buy,
                    thickness: GetHeatmapWeightByM5(d.Volume, avg240Base, averageRatio));

                lineRects.Add(record);
                // Items with identical fields are equal as record structs, so TryAdd keeps the
                // first record for them.
                _hoverMap.TryAdd(record, d);
            }
        }

        return lineRects;
    }

    /// <summary>
    /// Selects the line nearest the click in pixel space if it is within the tolerance, otherwise
    /// clears the selection.
    /// </summary>
    public void OnHeatmapClick(double dataX, double dataY, IAxes axes)
    {
        if (_hoverMap.Count == 0) return;

        var mousePixel = axes.GetPixel(new Coordinates(dataX, dataY));
        DensityRecord? best = null;
        float bestDist = float.MaxValue;

        foreach (var item in _hoverMap.Keys.ToArray())
        {
            if (!_hoverMap.TryGetValue(item, out var record)) continue;
            if (record.StartTime == default) continue;

            float px0 = axes.GetPixelX(item.x0);   // left (time)
            float px1 = axes.GetPixelX(item.x1);   // right (time)
            float py = axes.GetPixelY(item.y0);   // price

            // Band check that rejects lines whose price or time span is clearly away from the
            // click.
            if (mousePixel.Y < py - SensitiveLabelPixelArea ||
                mousePixel.Y > py + SensitiveLabelPixelArea ||
                mousePixel.X < Math.Min(px0, px1) - SensitiveLabelPixelArea ||
                mousePixel.X > Math.Max(px0, px1) + SensitiveLabelPixelArea)
                continue;

            // Distance to the nearest point of the segment; band corners can be about 5.7 pixels
            // away, so the result is still compared with the tolerance below.
            float closestX = Math.Clamp(mousePixel.X, Math.Min(px0, px1), Math.Max(px0, px1));
            float dx = closestX - mousePixel.X;
            float dy = py - mousePixel.Y;
            float dist = MathF.Sqrt(dx * dx + dy * dy);

            if (dist < bestDist)
            {
                bestDist = dist;
                best = record;
            }
        }

        _selectedDensityLine = bestDist <= SensitiveLabelPixelArea ? best : null;
    }

    /// <summary>
    /// Example: 1,234,567 becomes 1.2 with the million suffix, and a negative value gets the
    /// removed prefix before its absolute text.
    /// </summary>
    private static string FormatCompactVolume(decimal value)
    {
        var absVal = Math.Abs(value);
        string result;
        if (absVal >= 1_000_000_000)
            result = $"{absVal / 1_000_000_000:0.#}{I18nHelper.VolumeB()}";
        else if (absVal >= 1_000_000)
            result = $"{absVal / 1_000_000:0.#}{I18nHelper.VolumeM()}";
        else if (absVal >= 1_000)
            result = $"{absVal / 1_000:0.#}{I18nHelper.VolumeK()}";
        else
            result = absVal.ToString("0.#");

        return value < 0 ? I18nHelper.VolumeRemoved() + result : result;
    }
    #endregion Data requests

    #region Other
    public void Dispose()
    {
    }

    /// <summary>
    /// Defaults to true and can only be changed at initialization.
    /// </summary>
    public bool IsPaidFeature { get; init; } = true;

    public IPaywall Paywall => _paywall;

    /// <summary>
    /// Sorts the given list in place. It needs at least one value; GetAverageVolume returns before
    /// calling it on an empty list. Example: 4, 1, 3 and 2 give 2.5.
    /// </summary>
    internal static decimal CalculateMedian(List<double> values)
    {
        values.Sort();
        int count = values.Count;
        return (decimal)(count % 2 == 1 ? values[count / 2] : (values[count / 2 - 1] + values[count / 2]) / 2d);
    }

    /// <summary>
    /// Line in data coordinates: x0 and x1 are OLE Automation times, y0 is the price, longOrShort
    /// is true for buy records.
    /// </summary>
    private record struct HeatMapRects(double x0, double x1, double y0, bool longOrShort, float thickness);
    #endregion Other
}
