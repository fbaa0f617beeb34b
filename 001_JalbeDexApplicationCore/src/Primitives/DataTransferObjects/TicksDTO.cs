/*
 * Holds optional tick settings from JSON: a visible-volume multiplier, a filtered-volume
 * multiplier and a summation period. Each is nullable, so an absent key stays null.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class TicksDTO
{
    [JsonPropertyName("ticks_visible_value_multiplier")]
    public decimal? VisibleVolumeMultiplier { get; set; }

    [JsonPropertyName("ticks_filtered_value_multiplier")]
    public decimal? FilteredVolumeMultiplier { get; set; }
    
    [JsonPropertyName("ticks_summation_period")]
    public int? SummationPeriod { get; set; }
}
