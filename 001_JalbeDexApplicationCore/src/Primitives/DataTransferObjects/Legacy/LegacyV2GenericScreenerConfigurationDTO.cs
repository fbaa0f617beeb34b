using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// Generic screener configuration, which contain user selected options to screening.
    /// </summary>
    public class LegacyV2GenericScreenerConfigurationDTO
    {
        /// <summary>
        /// Gets or sets the Volume Threshold.
        /// </summary>
        [JsonPropertyName("minimal_volume")]
        public decimal MinimalVolume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use only spot exchanges.
        /// </summary>
        [JsonPropertyName("only_spot")]
        public bool OnlySpot { get; set; }

        /// <summary>
        /// Gets or sets the max distance from orderbook spread.
        /// </summary>
        [JsonPropertyName("max_distance_from_spread")]
        public decimal MaxDistanceFromSpread { get; set; }

        /// <summary>
        /// Gets or sets minimal volume uptime.
        /// </summary>
        [JsonPropertyName("volume_live_time")]
        public int VolumeLiveTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether binance prices should be used for screener liquidity calculation instead of exchange prices
        /// </summary>
        [JsonPropertyName("binance_exchange")]
        public bool UseBinanceExchange { get; set; }

        /// <summary>
        /// Gets or sets font size of screener labels
        /// </summary>
        [JsonPropertyName("font_size")]
        public int FontSize { get; set; }
    }
}
