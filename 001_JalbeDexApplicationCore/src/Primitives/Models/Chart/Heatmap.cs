using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// 热力图快照参数
/// </summary>
public class HeatmapSnapshotParams
{
    /// <summary>
    /// 交易对
    /// </summary>
    [JsonPropertyName("pair")]
    public required string Pair { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    [JsonPropertyName("start")]
    public required DateTime StartTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    [JsonPropertyName("end")]
    public required DateTime EndTime { get; set; }

    /// <summary>
    /// 最小过滤成交额
    /// </summary>
    public required decimal MinimalVolume { get; set; }

    /// <summary>
    /// 每页数量
    /// </summary>
    [JsonPropertyName("page_size")]
    public int PageSize { get; set; }

    /// <summary>
    /// 游标：上一页返回的 next_after_time
    /// </summary>
    [JsonPropertyName("after_time")]
    public DateTime AfterTime { get; set; }

    /// <summary>
    /// 游标：上一页返回的 next_after_id
    /// </summary>
    [JsonPropertyName("after_id")]
    public decimal AfterPrice { get; set; }
}

/// <summary>
/// 密度数据列表结果
/// </summary>
public class DensityList
{
    /// <summary>
    /// 交易对
    /// </summary>
    [JsonPropertyName("pair")]
    public required string Pair { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    [JsonPropertyName("start")]
    public required DateTime StartTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    [JsonPropertyName("end")]
    public required DateTime EndTime { get; set; }

    /// <summary>
    /// 每页数量
    /// </summary>
    [JsonPropertyName("page_size")]
    public required int PageSize { get; set; }

    /// <summary>
    /// 记录列表
    /// </summary>
    [JsonPropertyName("records")]
    public required DensityRecord[] Records { get; set; }

    /// <summary>
    /// 下一页起始时间
    /// </summary>
    [JsonPropertyName("next_after_time")]
    public DateTime NextAfterTime { get; set; }

    /// <summary>
    /// 下一页起始价格
    /// </summary>
    [JsonPropertyName("next_after_id")]
    public decimal NextAfterPrice { get; set; }

    /// <summary>
    /// The records, as the MCP heatmap snapshot reads them.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<DensityRecord> Elements => Records;

    [JsonPropertyName("coarse_density")]
    public decimal? CoarseDensity { get; set; }

    [JsonPropertyName("server_timestamp")]
    public DateTime? ServerTimestamp { get; set; }
}

/// <summary>
/// 图表数据单条记录
/// </summary>
public class DensityRecord
{
    /// <summary>
    /// 交易对
    /// </summary>
    [JsonPropertyName("pair")]
    public required string Pair { get; set; }

    /// <summary>
    /// 买卖方向
    /// </summary>
    [JsonPropertyName("side")]
    public required string Side { get; set; }

    /// <summary>
    /// 价格
    /// </summary>
    [JsonPropertyName("price")]
    public required decimal Price { get; set; }

    /// <summary>
    /// 成交量
    /// </summary>
    [JsonPropertyName("volume")]
    public required decimal Volume { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    [JsonPropertyName("start_time")]
    public required DateTime StartTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    [JsonPropertyName("end_time")]
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// The side as a trading side: a "bid" (or "buy") density is a buy, any other a sell.
    /// </summary>
    [JsonIgnore]
    public TradingOperationType OrderSide =>
        Side.Equals("bid", StringComparison.OrdinalIgnoreCase) || Side.Equals("buy", StringComparison.OrdinalIgnoreCase)
            ? TradingOperationType.Buy
            : TradingOperationType.Sell;

    /// <summary>
    /// The side, as the MCP heatmap snapshot reads it.
    /// </summary>
    [JsonIgnore]
    public string Type => Side;

    /// <summary>
    /// How long the density stood; null while it still stands.
    /// </summary>
    [JsonIgnore]
    public TimeSpan? Duration => EndTime - StartTime;

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
