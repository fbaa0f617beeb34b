/*
 * Carries nine decimal thresholds for the watchlist, each read from and written to a snake_case
 * JSON key. The C# property names differ from the JSON keys; serialization goes only by the
 * JsonPropertyName keys.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
public class GenericWatchlistConfigurationDTO
{
    /// <summary>
    /// A key missing from the JSON leaves its property at the decimal default of 0, since none of
    /// these properties has an initializer.
    /// </summary>
    [JsonPropertyName("watchlist_natr_threshold")]
    public decimal SpreadsheetNatrThreshold { get; set; }

    [JsonPropertyName("watchlist_btc_corr_threshold")]
    public decimal SpreadsheetBtcCorrThreshold { get; set; }

    [JsonPropertyName("watchlist_relative_volume_threshold")]
    public decimal SpreadsheetRelativeVolumeThreshold { get; set; }

    [JsonPropertyName("watchlist_change_percent_1h_threshold")]
    public decimal SpreadsheetChangePercent1hThreshold { get; set; }

    [JsonPropertyName("watchlist_change_percent_4h_threshold")]
    public decimal SpreadsheetChangePercent4hThreshold { get; set; }

    [JsonPropertyName("watchlist_change_percent_24h_threshold")]
    public decimal SpreadsheetChangePercent24hThreshold { get; set; }

    [JsonPropertyName("watchlist_volatility_threshold")]
    public decimal SpreadsheetVolatilityThreshold { get; set; }

    [JsonPropertyName("watchlist_volatility_expand_threshold")]
    public decimal SpreadsheetVolatilityExpandThreshold { get; set; }

    [JsonPropertyName("watchlist_impulse_percent_threshold")]
    public decimal SpreadsheetImpulsePercentThreshold { get; set; }
}
