/*
 * One screener result from the socket, describing volume at a price level on an exchange pair,
 * with delta and timing figures. Several C# names differ from their wire names: trading_pair maps
 * to Symbol, volume to PriceLevelVolume, and timestamp to FoundTimestamp. Keep the
 * JsonPropertyName attributes when renaming any of these properties.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;

public class ScreenerSocketMessageInternal
{
    [JsonPropertyName("exchange")]
    public CommonExchangeType Exchange { get; set; }

    [JsonPropertyName("trading_pair")]
    public string Symbol { get; set; }

    [JsonPropertyName("price_level")]
    public decimal PriceLevel { get; set; }

    [JsonPropertyName("volume")]
    public decimal PriceLevelVolume { get; set; }

    [JsonPropertyName("base_volume")]
    public decimal BaseVolume { get; set; }

    [JsonPropertyName("is_buyer")]
    public bool IsBuyer { get; set; }

    [JsonPropertyName("is_futures")]
    public bool IsFutures { get; set; }

    [JsonPropertyName("distance_from_spread")]
    public decimal DistanceFromSpreadPercent { get; set; }

    [JsonPropertyName("volatility")]
    public decimal Volatility { get; set; }

    [JsonPropertyName("delta")]
    public decimal Delta { get; set; }

    [JsonPropertyName("delta_time")]
    public decimal DeltaTime { get; set; }

    [JsonPropertyName("percentage_delta")]
    public decimal PercentageDelta { get; set; }

    /// <summary>
    /// This is an int, so a JSON value with a fractional part fails deserialization instead of
    /// being rounded.
    /// </summary>
    [JsonPropertyName("density_erosion_time")]
    public int DensityErosionTime { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTime FoundTimestamp { get; set; }
}
