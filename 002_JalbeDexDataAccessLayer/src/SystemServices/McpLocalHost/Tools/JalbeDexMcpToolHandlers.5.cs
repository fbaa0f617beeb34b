using System.ComponentModel;
using System.Threading;
using System.Text.Json;
using CryptoExchange.Net.Interfaces;
using ModelContextProtocol.Server;
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

public sealed partial class JalbeDexMcpToolHandlers
{
    [McpServerTool(Name = "get_funding")]
    [Description("Funding rate, mark price, index price for a perpetual (gRPC-style subscribe pattern inside MCP process).")]
    public async Task<string> GetFunding(
        string exchange,
        string displaySymbol,
        int waitSeconds = 25,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchangeType(exchange, out var et))
            return JsonError(QuoteServiceConstants.UnknownExchangeErrorMessage);

        // The symbol is trimmed and lowercased before lookup, and funding is only looked up on the
        // futures market.
        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, MarketType.Futures);
        if (pair is null)
            return JsonError(QuoteServiceConstants.InvalidPairErrorMessage);

        // The wait is bounded to 5–60 s. For example, 2 becomes 5 s and 90 becomes 60 s.
        var timeout = TimeSpan.FromSeconds(Math.Clamp(waitSeconds, 5, 60));
        var row = await _fundingSubscribe
            .GetFundingOrOneShotSubscribeAsync(pair, timeout, cancellationToken)
            .ConfigureAwait(false);

        // A null row covers a lookup that produced nothing within the timeout.
        if (row is null)
            return JsonError(QuoteServiceConstants.FundingNotFoundForPairErrorMessage);

        var dto = new FundingInfoDto
        {
            RatePercent = row.Rate * 100,
            NextFundingTimeUtc = row.NextFundingTimeUtc,
            MarkPrice = row.MarkPrice,
            IndexPrice = row.IndexPrice
        };
        return JsonSerializer.Serialize(dto, JsonOptions);
    }

    [McpServerTool(Name = "get_order_book")]
    [Description("L2 order book levels from locally replicated order book.")]
    public async Task<string> GetOrderBook(
        string exchange,
        string marketType,
        string displaySymbol,
        int maxRows = 80,
        int syncTimeoutSeconds = 45,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchangeType(exchange, out var et) ||
            !TryParseMarketType(marketType, out var mt))
        {
            return JsonError(QuoteServiceConstants.UnknownExchangeErrorMessage);
        }

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, mt);
        if (pair is null)
            return JsonError(QuoteServiceConstants.InvalidPairErrorMessage);

        // Book depth is bounded to 1–1000 levels per side, and the sync wait is bounded to 5–120
        // s.
        var rows = Math.Clamp(maxRows, 1, 1000);
        var syncTimeout = TimeSpan.FromSeconds(Math.Clamp(syncTimeoutSeconds, 5, 120));

        try
        {
            var dto = await _localBook.WithRentedOrderBookAsync(pair, async (ISymbolOrderBook book) =>
            {
                // The bid and ask lists are built inside the callback, so every level is copied
                // before WithRentedOrderBookAsync returns.
                var bids = new List<QuoteOrderRowDto>(
                    book.Bids.Take(rows)
                        .Select(static entry => new QuoteOrderRowDto { Price = entry.Price, Quantity = entry.Quantity }));

                var asks = new List<QuoteOrderRowDto>(
                    book.Asks.Take(rows)
                        .Select(static entry => new QuoteOrderRowDto { Price = entry.Price, Quantity = entry.Quantity }));

                return new OrderBookSnapshotDto
                {
                    Exchange = book.Exchange,
                    Symbol = book.Symbol,
                    CapturedAtUtc = DateTime.UtcNow,
                    Bids = bids,
                    Asks = asks
                };
            }, syncTimeout, cancellationToken).ConfigureAwait(false);

            return JsonSerializer.Serialize(dto, JsonOptions);
        }
        catch (TimeoutException ex)
        {
            return JsonError(ex.Message);
        }
        catch (OperationCanceledException)
        {
            return JsonError(GeneratorExceptionMessages.OrderBookSyncCancelledErrorMessage);
        }
    }
    
    [McpServerTool(Name = "get_open_interest")]
    [Description("Open interest for an instrument: current snapshot plus an optional gap-filled history series " +
                 "(aligned to the interval boundary grid, chronological order). History points with no stored data are " +
                 "returned as zero/null placeholders. `historySupported` is false when this exchange's REST API does not " +
                 "expose historical OI.")]
    public async Task<string> GetOpenInterest(
        string exchange,
        string displaySymbol,
        string interval = "5m",
        int count = 60,
        bool descending = false,
        CancellationToken cancellationToken = default)
    {
        if (!TryParseExchangeType(exchange, out var et))
            return JsonError(QuoteServiceConstants.UnknownExchangeErrorMessage);

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, MarketType.Futures);
        if (pair is null)
            return JsonError(QuoteServiceConstants.InvalidPairErrorMessage);

        if (string.IsNullOrWhiteSpace(interval))
            return JsonError(MexcMcpErrors.IntervalRequiredErrorMessage);

        IReadOnlyList<OpenInterestPoint> series;
        try
        {
            // Only NotSupportedException and ArgumentException become JSON errors. Any other
            // exception propagates to the caller.
            series = await _openInterestService.GetHistoryAsync(
                pair,
                interval.Trim(),
                cancellationToken).ConfigureAwait(false);
        }
        catch (NotSupportedException ex)
        {
            return JsonError(ex.Message);
        }
        catch (ArgumentException ex)
        {
            return JsonError(ex.Message);
        }

        var take = Math.Clamp(count, 1, 1000);
        // Sorting happens before Take, so descending returns the newest `take` points and
        // ascending returns the oldest `take` points, each in its own order.
        var ordered = descending
            ? series.OrderByDescending(static p => p.BarCloseTimeUtc)
            : series.OrderBy(static p => p.BarCloseTimeUtc);

        // Take is applied to the fully sorted series. A `count` of 0 or below still yields one
        // point because of the clamp above.
        var historyDtos = ordered
            .Take(take)
            .Select(Map)
            .ToList();

        OpenInterestPointDto? currentDto = null;
        // The current snapshot is read separately from the history. It can be present while the
        // history is empty, and the reverse.
        var currentPoint = _openInterestService.GetCurrent(pair);
        if (currentPoint is not null)
            currentDto = Map(currentPoint);

        var dto = new OpenInterestSnapshotDto
        {
            Exchange = et.ToString(),
            Symbol = pair.DisplaySymbol,
            Interval = interval.Trim().ToLowerInvariant(),
            Current = currentDto,
            HistoryCount = historyDtos.Count,
            HistorySupported = series.Count > 0,
            History = historyDtos
        };

        return JsonSerializer.Serialize(dto, JsonOptions);
    }
    
    [McpServerTool(Name = "get_heatmap_snapshot")]
    [Description("Download the same merged strips the heatmap UI uses (`GetHeatmapSnapshotAsync`). Optional absolute UTC **startTime** + " +
                 "**endTime** order the window explicitly (`endTime` must be strictly after `startTime`); otherwise optional `lookbackHours` " +
                 "trails now (1–720 h). Optional `subscribeMode` matches HeatmapHub: `off`, `supportLevels`, `supportLevelsHeatmap`, " +
                 "`heatmap`. Postgres vs. Mongo is chosen exactly as in StartStreaming (await init first on cold start).")]
    public async Task<string> GetHeatmapSnapshot(
        string exchange,
        string marketType,
        string displaySymbol,
        decimal minimalVolume = -1,
        int pageSize = 500,
        int stripBucketCount = 200,
        DateTime? startTime = null,
        DateTime? endTime = null,
        int lookbackHours = 24,
        string subscribeMode = "supportLevels",
        string? label = null,
        bool includeElements = true)
    {
        if (!TryParseExchangeType(exchange, out var et) ||
            !TryParseMarketType(marketType, out var mt))
        {
            return JsonError(QuoteServiceConstants.UnknownExchangeErrorMessage);
        }

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, mt);
        if (pair is null)
            return JsonError(QuoteServiceConstants.InvalidPairErrorMessage);

        DateTime windowStart;
        DateTime windowEnd;
        // Either both bounds are supplied or neither is. Supplying just one is rejected rather
        // than paired with a default.
        if (startTime.HasValue || endTime.HasValue)
        {
            if (!startTime.HasValue || !endTime.HasValue)
                return JsonError(ApiErrorMessages.HeatmapMcpStartEndTandemErrorMessage);

            // SpecifyKind only relabels the value as UTC and does not convert it, so a time sent
            // with local or unspecified kind keeps its clock digits and is read as UTC.
            windowStart = DateTime.SpecifyKind(startTime.Value, DateTimeKind.Utc);
            windowEnd = DateTime.SpecifyKind(endTime.Value, DateTimeKind.Utc);
            if (windowEnd <= windowStart)
                return JsonError(ApiErrorMessages.HeatmapMcpEndTimeMustExceedStartTimeErrorMessage);
        }
        else
        {
            // The trailing window is 1–720 hours ending now. For example, 0 becomes 1 h and 1000
            // becomes 720 h (30 days).
            var lb = Math.Clamp(lookbackHours, 1, 720);
            windowEnd = DateTime.UtcNow;
            windowStart = windowEnd.AddHours(-lb);
        }

        // A null mode falls back to the default. The value is trimmed and lowercased before it is
        // matched against the constants.
        var mode = (subscribeMode ?? HeatmapSubscribeModes.SupportLevels).Trim().ToLowerInvariant();
        if (mode is not (HeatmapSubscribeModes.SupportLevels
            or HeatmapSubscribeModes.SupportLevelsHeatmap or HeatmapSubscribeModes.Heatmap))
        {
            return JsonError(ApiErrorMessages.HeatmapMcpInvalidSubscribeModeErrorMessage);
        }

        // Page size and strip bucket count are each bounded to 1–2000. minimalVolume is passed
        // through unchanged, including the default −1.
        var pageCap = Math.Clamp(pageSize, 1, 2000);
        var vol = minimalVolume;
        var strip = Math.Clamp(stripBucketCount, 1, 2000);

        IHeatmapService service;
        try
        {
            // The factory throws NotSupportedException for an exchange and market combination it
            // cannot serve. That exception becomes a JSON error.
            service = _heatmapServiceFactory.Get(et, mt);
        }
        catch (NotSupportedException ex)
        {
            return JsonError(ex.Message);
        }

        // Only the pair, window, volume filter and page size reach the service. Strip count, mode,
        // label and includeElements affect only the returned payload.
        var snapshotParams = new HeatmapSnapshotParams
        {
            Pair = pair.Symbol,
            StartTime = windowStart,
            EndTime = windowEnd,
            MinimalVolume = vol,
            PageSize = pageCap
        };

        var outcome = await service.GetHeatmapSnapshotAsync(snapshotParams).ConfigureAwait(false);
        // On success the density list becomes the payload. On failure the service's message string
        // goes straight to JsonError, so both branches return JSON text.
        return outcome.Match(
            list => BuildHeatmapSnapshotPayload(et, pair, mt, windowStart, windowEnd, vol, pageCap, strip, mode, label, includeElements, list),
            JsonError);
    }

    private static string BuildHeatmapSnapshotPayload(
        CommonExchangeType exchange,
        CurrencyPair pair,
        MarketType marketType,
        DateTime windowStart,
        DateTime windowEnd,
        decimal minimalVolume,
        int pageSize,
        int stripBucketCount,
        string subscribeMode,
        string? label,
        bool includeElements,
        DensityList list)
    {
        var elements = list.Elements;
        // Min and Max throw on an empty sequence, so an empty list reports 0 for both bounds
        // instead of failing.
        var maxVol = elements.Count > 0 ? elements.Max(e => e.Volume) : 0m;
        var minVol = elements.Count > 0 ? elements.Min(e => e.Volume) : 0m;

        return JsonSerializer.Serialize(
            new HeatmapMcpSnapshotDto
            {
                Exchange = exchange.ToString(),
                Symbol = pair.DisplaySymbol.ToUpperInvariant(),
                MarketType = marketType.ToString(),
                StartTimeUtc = windowStart,
                EndTimeUtc = windowEnd,
                CoarseDensity = list.CoarseDensity,
                LatestServerTimestamp = list.ServerTimestamp,
                MinVolume = minVol,
                MaxVolume = maxVol,
                MinimalVolumeFilter = minimalVolume,
                PageSize = pageSize,
                StripBucketCount = stripBucketCount,
                SubscribeMode = subscribeMode,
                Label = label,
                Elements = includeElements
                    ? elements.Select(static e => new HeatmapMcpElementDto
                    {
                        Type = e.Type,
                        PriceUsd = e.Price,
                        Volume = e.Volume,
                        Comment = e.Comment
                    }).ToArray()
                    : Array.Empty<HeatmapMcpElementDto>()
            },
            JsonOptions);
    }
}
