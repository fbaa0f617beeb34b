using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents a normalized OHLCV candle bar with optional technical-indicator metadata.
/// </summary>
public sealed class CandleBarDto
{
    /// <summary>
    /// Gets or initializes the UTC timestamp for the bar open time.
    /// </summary>
    [JsonPropertyName("time_utc")]
    public required DateTime TimeUtc { get; init; }

    /// <summary>
    /// Gets or initializes the opening price for the bar.
    /// </summary>
    [JsonPropertyName("open")]
    public required decimal Open { get; init; }

    /// <summary>
    /// Gets or initializes the highest traded price during the bar.
    /// </summary>
    [JsonPropertyName("high")]
    public required decimal High { get; init; }

    /// <summary>
    /// Gets or initializes the lowest traded price during the bar.
    /// </summary>
    [JsonPropertyName("low")]
    public required decimal Low { get; init; }

    /// <summary>
    /// Gets or initializes the closing price for the bar.
    /// </summary>
    [JsonPropertyName("close")]
    public required decimal Close { get; init; }

    /// <summary>
    /// Gets or initializes the traded volume for the bar.
    /// </summary>
    [JsonPropertyName("volume")]
    public required decimal Volume { get; init; }

    /// <summary>
    /// Gets or initializes the RSI value associated with the candle when the service can compute it.
    /// </summary>
    [JsonPropertyName("rsi")]
    public double? Rsi { get; init; }
}
