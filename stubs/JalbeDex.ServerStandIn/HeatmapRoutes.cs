// Stand-in for the product server's heatmap density feeds (one path segment per exchange and market,
// 002's *HeatmapService over BaseHeatmapService): answers with the density records it holds, in 001's
// DensityList shape. It holds none until a test feeds some (TestRoutes); there is no fixed data.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace JalbeDex.ServerStandIn;

public sealed class DensityRecord
{
    public required string Pair { get; init; }
    public required string Side { get; init; }
    public required decimal Price { get; init; }
    public required decimal Volume { get; init; }
    public required DateTime StartTime { get; init; }
    public DateTime? EndTime { get; init; }
}

public sealed class HeatmapStore
{
    public static readonly string[] Segments =
    [
        "bshs", "bybitshs", "bitgetshs", "okxshs", "gateshs", "hyperliquidshs", "astershs", "lightershs", "kucoinshs", "mexcshs",
        "bfhs", "bybitfhs", "bitgetfhs", "okxfhs", "gatefhs", "hyperliquidfhs", "asterfhs", "lighterfhs", "kucoinfhs", "mexcfhs"
    ];

    private readonly ConcurrentDictionary<string, List<DensityRecord>> _records = new(StringComparer.OrdinalIgnoreCase);

    public void Add(string segment, IEnumerable<DensityRecord> records)
    {
        var list = _records.GetOrAdd(segment, _ => new List<DensityRecord>());
        lock (list)
            list.AddRange(records);
    }

    public List<DensityRecord> Snapshot(string segment)
    {
        if (!_records.TryGetValue(segment, out var list))
            return [];
        lock (list)
            return list.ToList();
    }
}

public static class HeatmapRoutes
{
    public static void MapHeatmapRoutes(this WebApplication app)
    {
        // Records of the pair that lived within [StartTime, EndTime] with at least MinimalVolume, ordered
        // by start time (to the second, as the client sends its cursor) then price, a page of PageSize after the (AfterTime, AfterPrice) cursor.
        app.MapGet("{segment}/api/Heatmap", (string segment, HttpRequest request, AccountStore accounts, TokenIssuer tokens, HeatmapStore store) =>
        {
            if (!HeatmapStore.Segments.Contains(segment, StringComparer.OrdinalIgnoreCase))
                return Results.NotFound();
            if (AuthenticationRoutes.Caller(request, accounts, tokens) is null)
                return Results.Unauthorized();

            var q = request.Query;
            string? pair = q["Pair"];
            if (string.IsNullOrEmpty(pair) || !TryTime(q["StartTime"], out var start) || !TryTime(q["EndTime"], out var end) ||
                !decimal.TryParse(q["MinimalVolume"], NumberStyles.Number, CultureInfo.InvariantCulture, out var minimalVolume) ||
                !int.TryParse(q["PageSize"], out var pageSize) || pageSize <= 0)
                return Results.BadRequest();
            var hasCursor = TryTime(q["AfterTime"], out var afterTime) &
                            decimal.TryParse(q["AfterPrice"], NumberStyles.Number, CultureInfo.InvariantCulture, out var afterPrice);

            var matching = store.Snapshot(segment)
                                .Where(r => r.Pair.Equals(pair, StringComparison.OrdinalIgnoreCase) && r.Volume >= minimalVolume &&
                                            r.StartTime <= end && (r.EndTime is null || r.EndTime >= start))
                                .OrderBy(r => Seconds(r.StartTime)).ThenBy(r => r.Price)
                                .Where(r => !hasCursor || Seconds(r.StartTime) > afterTime ||
                                            (Seconds(r.StartTime) == afterTime && r.Price > afterPrice))
                                .ToList();
            var page = matching.Take(pageSize).ToList();
            var last = matching.Count > pageSize ? page[^1] : null;

            return Results.Json(new JsonObject
            {
                ["pair"] = pair,
                ["start"] = start,
                ["end"] = end,
                ["page_size"] = pageSize,
                ["records"] = new JsonArray(page.Select(r => (JsonNode)new JsonObject
                {
                    ["pair"] = r.Pair,
                    ["side"] = r.Side,
                    ["price"] = r.Price,
                    ["volume"] = r.Volume,
                    ["start_time"] = r.StartTime,
                    ["end_time"] = r.EndTime
                }).ToArray()),
                ["next_after_time"] = last?.StartTime ?? default,
                ["next_after_id"] = last?.Price ?? 0m
            });
        });
    }

    private static DateTime Seconds(DateTime time) => new(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);

    private static bool TryTime(string? value, out DateTime time)
    {
        var ok = DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed);
        time = ok ? parsed.UtcDateTime : default;
        return ok;
    }
}
