/*
 * Holds chart settings as a JSON list of option entries under the chart_options key.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ChartConfigurationDTO
{
    [JsonPropertyName("chart_options")]
    public List<OptionDTO> ChartOptions { get; set; }
}
