using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// User's selected options for user notifications.
    /// </summary>
    public class LegacyV2NotificationsConfigurationDTO
    {
        /// <summary>
        /// Gets or sets a value indicating whether the notification about close to spread density is enabled.
        /// </summary>
        [JsonPropertyName("density_nearby_threshold_enabled")]
        public bool DensityNearbyThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected close to spread density threshold.
        /// </summary>
        [JsonPropertyName("density_nearby_threshold")]
        public decimal DensityNearbyThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification on natural normalized average range is enabled.
        /// </summary>
        [JsonPropertyName("natr_threshold_enabled")]
        public bool NatrThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected natural normalized average range threshold.
        /// </summary>
        [JsonPropertyName("natr_threshold")]
        public decimal NatrThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about correlation with btc is enabled.
        /// </summary>
        [JsonPropertyName("btc_correlation_threshold_enabled")]
        public bool BtcCorrelationThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected correlation with btc threshold.
        /// </summary>
        [JsonPropertyName("btc_correlation_threshold")]
        public decimal BtcCorrelationThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about relative volume is enabled.
        /// </summary>
        [JsonPropertyName("relative_volume_threshold_enabled")]
        public bool RelativeVolumeThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected relative volume threshold.
        /// </summary>
        [JsonPropertyName("relative_volume_threshold")]
        public decimal RelativeVolumeThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about 1 hour price change is enabled.
        /// </summary>
        [JsonPropertyName("min_change_percent_1h_enabled")]
        public bool MinChangePercent1hEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected 1 hour price change threshold.
        /// </summary>
        [JsonPropertyName("min_change_percent_1h")]
        public decimal MinChangePercent1h { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about 4 hour price change is enabled.
        /// </summary>
        [JsonPropertyName("min_change_percent_4h_enabled")]
        public bool MinChangePercent4hEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected 4 hour price change threshold.
        /// </summary>
        [JsonPropertyName("min_change_percent_4h")]
        public decimal MinChangePercent4h { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about 24 hour price change is enabled.
        /// </summary>
        [JsonPropertyName("min_change_percent_24h_enabled")]
        public bool MinChangePercent24hEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected 24 hour price change threshold.
        /// </summary>
        [JsonPropertyName("min_change_percent_24h")]
        public decimal MinChangePercent24h { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about average cryptocurrency volatility is enabled.
        /// </summary>
        [JsonPropertyName("volatility_threshold_enabled")]
        public bool VolatilityThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected average cryptocurrency volatility threshold.
        /// </summary>
        [JsonPropertyName("volatility_threshold")]
        public decimal VolatilityThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about average cryptocurrency volatility expansion is enabled.
        /// </summary>
        [JsonPropertyName("volatility_expand_threshold_enabled")]
        public bool VolatilityExpandThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected average cryptocurrency volatility expansion threshold.
        /// </summary>
        [JsonPropertyName("volatility_expand_threshold")]
        public decimal VolatilityExpandThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification about impulse percent is enabled.
        /// </summary>
        [JsonPropertyName("impulse_percent_threshold_enabled")]
        public bool ImpulsePercentThresholdEnabled { get; set; }

        /// <summary>
        /// Gets or sets the user's selected impulse percent threshold.
        /// </summary>
        [JsonPropertyName("impulse_percent_threshold")]
        public decimal ImpulsePercentThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notifications are enabled or not.
        /// </summary>
        [JsonPropertyName("is_notifications_enabled")]
        public bool IsNotificationsEnabled { get; set; }
    }
}
