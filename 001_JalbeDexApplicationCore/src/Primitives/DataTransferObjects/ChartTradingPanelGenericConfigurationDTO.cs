/*
 * Holds the generic chart trading panel options as a list of OptionDTO entries under one JSON key,
 * empty by default.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ChartTradingPanelGenericConfigurationDTO
{
    [JsonPropertyName("chart_trading_panel_generic_options")]
    public List<OptionDTO> ChartTradingPanelGenericOptions { get; set; } = [];
}
