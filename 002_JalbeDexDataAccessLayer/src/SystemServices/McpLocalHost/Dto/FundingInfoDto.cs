using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents normalized funding metadata for derivatives instruments.
/// </summary>
public sealed class FundingInfoDto
{
    /// <summary>
    /// Gets or initializes the current funding rate expressed as a percentage value.
    /// </summary>
    [JsonPropertyName("rate_pct")]
    public required decimal RatePercent { get; init; }

    /// <summary>
    /// Gets or initializes the next funding settlement timestamp expressed in UTC.
    /// </summary>
    [JsonPropertyName("next_funding_time_utc")]
    public required DateTime NextFundingTimeUtc { get; init; }

    /// <summary>
    /// Gets or initializes the current mark price when the exchange exposes it.
    /// </summary>
    [JsonPropertyName("mark_price")]
    public decimal? MarkPrice { get; init; }

    /// <summary>
    /// Gets or initializes the current index price when the exchange exposes it.
    /// </summary>
    [JsonPropertyName("index_price")]
    public decimal? IndexPrice { get; init; }
}
