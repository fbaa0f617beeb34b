/*
 * Holds the chart trading panel theme options as a list of OptionDTO entries under one JSON key,
 * empty by default.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ChartTradingPanelThemeConfigurationDTO
{
    [JsonPropertyName("chart_trading_panel_theme_options")]
    public List<OptionDTO> ChartTradingPanelThemeOptions { get; set; } = [];
}
