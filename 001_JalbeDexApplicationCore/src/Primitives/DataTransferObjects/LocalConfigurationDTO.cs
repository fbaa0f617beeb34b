/*
 * Groups a set of settings sections that are not part of ServerConfigurationDTO, each a nullable
 * object stored under a fixed snake_case JSON key, plus a version counter of its own. That counter
 * is separate from ConfigurationDTO's and currently 1. No section has an initializer. A new
 * instance, or a file that lacks a section's key, leaves that section null, so code reading any
 * section has to handle null first.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects
{
    public class LocalConfigurationDTO
    {
        #region Constants

        /// <summary>
        /// Raising this also changes the version that older files without a "version" key are read
        /// as, because the property initializer supplies it.
        /// </summary>
        private const int ACTUAL_VERSION = 1;

        #endregion

        #region Properties

        [JsonIgnore]
        public static int ActualVersion
        {
            get { return ACTUAL_VERSION; }
        }

        /// <summary>
        /// Set by the constructor, so it stays at ActualVersion unless the JSON overrides it.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; } = ActualVersion;

        /// <summary>
        /// JSON matching uses the key strings, not the property names. Here they differ
        /// ("credentials_configuration" vs ExchangeCredentials), so a property can be renamed
        /// freely, but changing a key leaves stored files unread for that section.
        /// </summary>
        [JsonPropertyName("credentials_configuration")]
        public ExchangeCredentialsDTO? ExchangeCredentials { get; set; }

        [JsonPropertyName("availability_configuration")]
        public AvailabilityConfigurationDTO? AvailabilityConfiguration { get; set; }

        [JsonPropertyName("watchlist_pairs_configuration")]
        public WatchlistPairsConfigurationDTO? WatchlistPairsConfiguration { get; set; }

        [JsonPropertyName("sounds_configuration")]
        public SoundsConfigurationDTO? SoundsConfiguration { get; set; }

        [JsonPropertyName("drawings")]
        public DrawingsDTO? Drawings { get; set; }

        [JsonPropertyName("font_family_configuration")]
        public FontFamilyConfigurationDTO? FontFamilyConfiguration { get; set; }

        [JsonPropertyName("time_configuration")]
        public TimeConfigurationDTO? TimeConfiguration { get; set; }

        [JsonPropertyName("workspace_configuration")]
        public WorkspaceConfigurationDTO? WorkspaceConfiguration { get; set; }

        [JsonPropertyName("overlay_clocks_configuration")]
        public OverlayClocksConfigurationDTO? OverlayClocksConfiguration { get; set; }

        /// <summary>
        /// Stays null for files written before this key existed.
        /// </summary>
        [JsonPropertyName("mcp_local_configuration")]
        public McpLocalConfigurationDTO? McpLocalConfiguration { get; set; }

        [JsonPropertyName("chart_heatmap_pair_filters_configuration")]
        public ChartHeatmapPairFiltersConfigurationDTO? ChartHeatmapPairFiltersConfiguration { get; set; }

        [JsonPropertyName("chart_trading_panel_generic_configuration")]
        public ChartTradingPanelGenericConfigurationDTO? ChartTradingPanelGenericConfiguration { get; set; }

        [JsonPropertyName("chart_trading_panel_theme_configuration")]
        public ChartTradingPanelThemeConfigurationDTO? ChartTradingPanelThemeConfiguration { get; set; }

        #endregion
    }
}
