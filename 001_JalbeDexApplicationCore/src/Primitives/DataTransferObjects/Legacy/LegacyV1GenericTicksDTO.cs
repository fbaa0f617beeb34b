/*
 * Holds the tick settings of a version 1 order book preset, read from snake_case JSON keys; the
 * migration copies all three into options.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV1GenericTicksDTO
{
    [JsonPropertyName("ticks_visible_value_multiplier")]
    public decimal VisibleVolumeMultiplier { get; set; }

    [JsonPropertyName("ticks_filtered_value_multiplier")]
    public decimal FilteredVolumeMultiplier { get; set; }

    [JsonPropertyName("ticks_summation_period")]
    public int SummationPeriod { get; set; }
}
