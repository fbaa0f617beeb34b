using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Tools;

/// <summary>
/// Side names of the density tools: bid/ask for screener rows, buy/sell for heatmap densities.
/// </summary>
public static class McpDensitySide
{
    public const string Bid = "bid";
    public const string Ask = "ask";
    public const string Buy = "buy";
    public const string Sell = "sell";
    public const string Both = "both";
}

/// <summary>
/// Sort keys of the density tools.
/// </summary>
public static class McpDensitySort
{
    public const string PriceLevelVolume = "price_level_volume";
    public const string BaseVolume = "base_volume";
    public const string Price = "price";
    public const string Volume = "volume";
    public const string StartTime = "start_time";
    public const string Duration = "duration";
}

public static class EnumParsing
{
    /// <summary>
    /// The chart pipeline takes the interval as the chart's own text (1m, 5m, 1h, ...); case is kept, since 1M is a month.
    /// A text that names none of the chart's intervals throws ArgumentException.
    /// </summary>
    public static string ParseKlineInterval(string interval)
    {
        var text = interval.Trim();
        return IntervalStorage.Common.Find(i => i.Value == text)?.Value
            ?? throw new ArgumentException($"Unknown interval '{text}'.", nameof(interval));
    }
}
