using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy
{
    /// <summary>
    /// Legacy V3 server-side settings, one nullable section per feature, each bound by its
    /// snake_case JSON name. A section missing from the JSON stays null. Hotkeys keep their own
    /// legacy V3 type, while the other sections already use the current types.
    /// ScreenerConfiguration uses the same type that MigrateFromLegacyV2 returns, so a migrated V2
    /// screener and a stored V3 one share one shape. Code reading this object must handle each
    /// section being absent on its own, since one can be present while another is not.
    /// </summary>
    public class LegacyV3ServerConfigurationDTO
    {
        /// <summary>
        /// Gets or sets the appearance configuration.
        /// </summary>
        [JsonPropertyName("appearance_configuration")]
        public AppearanceConfigurationDTO? AppearanceConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the language configuration.
        /// </summary>
        [JsonPropertyName("language_configuration")]
        public LanguageConfigurationDTO? LanguageConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the orderbook configuration.
        /// </summary>
        [JsonPropertyName("orderbook_configuration")]
        public OrderBookConfigurationDTO? OrderBookConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the configuration of saved orderbook pairs.
        /// </summary>
        [JsonPropertyName("orderbook_pairs_configuration")]
        public OrderBookPairsConfigurationDTO? OrderBookPairsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the chart configuration.
        /// </summary>
        [JsonPropertyName("chart_configuration")]
        public ChartConfigurationDTO? ChartConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the hotkey configuration.
        /// </summary>
        [JsonPropertyName("hotkey_configuration")]
        public LegacyV3HotkeyConfigurationDTO? HotkeyConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the theme configuration.
        /// </summary>
        [JsonPropertyName("theme_configuration")]
        public ThemeConfigurationDTO? ThemeConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the screener configuration.
        /// </summary>
        [JsonPropertyName("screener_configuration")]
        public ScreenerConfigurationDTO? ScreenerConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the cerberus generic configuration.
        /// </summary>
        [JsonPropertyName("cerberus_generic_configuration")]
        public CerberusGenericConfigurationDTO? CerberusGenericConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the watchlist configuration
        /// </summary>
        [JsonPropertyName("watchlist_configuration")]
        public WatchlistConfigurationDTO? WatchlistConfiguration { get; set; }
    }
}
