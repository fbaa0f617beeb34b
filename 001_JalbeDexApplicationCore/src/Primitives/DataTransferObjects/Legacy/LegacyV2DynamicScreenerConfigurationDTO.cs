using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// Legacy V2 dynamic screener settings. Zero or false in every field counts as unset, and then
    /// no liquidity config is created unless the generic section has a non-zero value.
    /// </summary>
    public class LegacyV2DynamicScreenerConfigurationDTO
    {
        /// <summary>
        /// Gets or sets a value indicating whether the volume should be computed as a median over the 5 minute interval stats.
        /// </summary>
        [JsonPropertyName("is_volume_median")]
        public bool IsVolumeMedian { get; set; }

        /// <summary>
        /// Gets or sets the number of 5-minute candles to compute the base volume on.
        /// </summary>
        [JsonPropertyName("base_volume_5m_candles_count")]
        public int BaseVolume5mCandleCount { get; set; }

        /// <summary>
        /// Gets or sets the base volume multiplier for dynamic screener filtering.
        /// </summary>
        [JsonPropertyName("base_volume_multiplier")]
        public decimal BaseVolumeMultiplier { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds of 100% density erosion.
        /// </summary>
        [JsonPropertyName("density_erosion_time")]
        public int DensityErosionTime { get; set; }
    }
}
