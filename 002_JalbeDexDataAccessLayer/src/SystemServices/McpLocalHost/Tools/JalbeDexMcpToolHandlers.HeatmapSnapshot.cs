// The get_heatmap_snapshot tool.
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
        if (!TryParseExchange(exchange, out var et) ||
            !TryParseMarket(marketType, out var mt))
        {
            return EncodeError(QuoteServiceConstants.UnknownExchangeErrorMessage);
        }

        var pair = _tradingServices.GetCurrencyPair(displaySymbol.Trim().ToLowerInvariant(), et, mt);
        if (pair is null)
            return EncodeError(QuoteServiceConstants.InvalidPairErrorMessage);

        DateTime windowStart;
        DateTime windowEnd;
        // Either both bounds are supplied or neither is. Supplying just one is rejected rather
        // than paired with a default.
        if (startTime.HasValue || endTime.HasValue)
        {
            if (!startTime.HasValue || !endTime.HasValue)
                return EncodeError(ApiErrorMessages.HeatmapMcpStartEndTandemErrorMessage);

            // SpecifyKind only relabels the value as UTC and does not convert it, so a time sent
            // with local or unspecified kind keeps its clock digits and is read as UTC.
            windowStart = DateTime.SpecifyKind(startTime.Value, DateTimeKind.Utc);
            windowEnd = DateTime.SpecifyKind(endTime.Value, DateTimeKind.Utc);
            if (windowEnd <= windowStart)
                return EncodeError(ApiErrorMessages.HeatmapMcpEndTimeMustExceedStartTimeErrorMessage);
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
            return EncodeError(ApiErrorMessages.HeatmapMcpInvalidSubscribeModeErrorMessage);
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
            return EncodeError(ex.Message);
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
        // goes straight to EncodeError, so both branches return JSON text.
        return outcome.Match(
            list => BuildHeatmapSnapshotPayload(et, pair, mt, windowStart, windowEnd, vol, pageCap, strip, mode, label, includeElements, list),
            EncodeError);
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
            Json);
    }
}
