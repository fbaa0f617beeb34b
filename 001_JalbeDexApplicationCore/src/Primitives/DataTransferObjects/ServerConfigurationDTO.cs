/*
 * Declares the settings sections that ConfigurationDTO inherits. ConfigurationDTO adds its
 * synchronized flag and version to them. Each section is a nullable object under a fixed
 * snake_case JSON key. None has an initializer, so a fresh instance, or a payload missing a key,
 * leaves that section null.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    public class ServerConfigurationDTO
    {
        /// <summary>
        /// Only the key string is matched during (de)serialization; editing it stops existing
        /// payloads from filling this section.
        /// </summary>
        [JsonPropertyName("appearance_configuration")]
        public AppearanceConfigurationDTO? AppearanceConfiguration { get; set; }

        [JsonPropertyName("language_configuration")]
        public LanguageConfigurationDTO? LanguageConfiguration { get; set; }

        [JsonPropertyName("orderbook_configuration")]
        public OrderBookConfigurationDTO? OrderBookConfiguration { get; set; }

        [JsonPropertyName("orderbook_pairs_configuration")]
        public OrderBookPairsConfigurationDTO? OrderBookPairsConfiguration { get; set; }

        [JsonPropertyName("chart_configuration")]
        public ChartConfigurationDTO? ChartConfiguration { get; set; }

        [JsonPropertyName("hotkey_configuration")]
        public HotkeyConfigurationDTO? HotkeyConfiguration { get; set; }

        [JsonPropertyName("theme_configuration")]
        public ThemeConfigurationDTO? ThemeConfiguration { get; set; }

        [JsonPropertyName("screener_configuration")]
        public ScreenerConfigurationDTO? ScreenerConfiguration { get; set; }

        /// <summary>
        /// The key keeps the property's own naming and gets no extra transformation.
        /// </summary>
        [JsonPropertyName("cerberus_generic_configuration")]
        public CerberusGenericConfigurationDTO? CerberusGenericConfiguration { get; set; }

        /// <summary>
        /// A different key and type from "watchlist_pairs_configuration" in LocalConfigurationDTO;
        /// the two are stored separately.
        /// </summary>
        [JsonPropertyName("watchlist_configuration")]
        public WatchlistConfigurationDTO? WatchlistConfiguration { get; set; }
    }
}
