using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents a normalized order book snapshot for a single instrument.
/// </summary>
public sealed class OrderBookSnapshotDto
{
    [JsonPropertyName("exchange")]
    public string? Exchange { get; init; }

    [JsonPropertyName("symbol")]
    public string? Symbol { get; init; }

    [JsonPropertyName("captured_at_utc")]
    public DateTime? CapturedAtUtc { get; init; }

    /// <summary>
    /// Gets or initializes a value indicating whether live order-book data was obtained successfully.
    /// </summary>
    [JsonPropertyName("available")]
    public bool Available { get; init; }

    /// <summary>
    /// Gets or initializes a human-readable status or error message associated with the snapshot.
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; init; }

    /// <summary>
    /// Gets or initializes the top bid level when the order book is not empty.
    /// </summary>
    [JsonPropertyName("best_bid")]
    public OrderBookLevelDto? BestBid { get; init; }

    /// <summary>
    /// Gets or initializes the top ask level when the order book is not empty.
    /// </summary>
    [JsonPropertyName("best_ask")]
    public OrderBookLevelDto? BestAsk { get; init; }

    /// <summary>
    /// Gets or initializes the normalized bid levels ordered from best to worst.
    /// </summary>
    [JsonPropertyName("bids")]
    public IReadOnlyList<OrderBookLevelDto> Bids { get; init; } = Array.Empty<OrderBookLevelDto>();

    /// <summary>
    /// Gets or initializes the normalized ask levels ordered from best to worst.
    /// </summary>
    [JsonPropertyName("asks")]
    public IReadOnlyList<OrderBookLevelDto> Asks { get; init; } = Array.Empty<OrderBookLevelDto>();
}
