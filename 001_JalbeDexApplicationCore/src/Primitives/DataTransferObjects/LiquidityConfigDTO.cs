/*
 * Carries liquidity settings read from snake_case JSON keys: a minimal volume, a median switch, a
 * fixed volume with its on/off flag, a candle count and multiplier for base volume, a spread
 * distance limit and two durations in seconds. Every property is nullable, so callers must supply
 * their own fallback when a key is missing.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public sealed class LiquidityConfigDTO
{
    [JsonPropertyName("minimal_volume")]
    public decimal? MinimalVolume { get; set; }

    [JsonPropertyName("is_volume_median")]
    public bool? IsVolumeMedian { get; set; }

    /// <summary>
    /// This is a long, unlike the decimal volumes. A fractional JSON value such as 1.5 makes
    /// deserialization throw.
    /// </summary>
    [JsonPropertyName("hardcoded_volume")]
    public long? HardcodedVolume { get; set; }

    [JsonPropertyName("use_hardcoded_volume")]
    public bool? UseHardcodedVolume { get; set; }

    [JsonPropertyName("base_volume_5m_candles_count")]
    public int? BaseVolume5mCandleCount { get; set; }

    [JsonPropertyName("base_volume_multiplier")]
    public decimal? BaseVolumeMultiplier { get; set; }

    [JsonPropertyName("max_distance_from_spread")]
    public decimal? MaxDistanceFromSpread { get; set; }

    [JsonPropertyName("volume_live_time_sec")]
    public int? VolumeLiveTimeSec { get; set; }

    [JsonPropertyName("density_erosion_time_sec")]
    public int? DensityErosionTimeSec { get; set; }
}
