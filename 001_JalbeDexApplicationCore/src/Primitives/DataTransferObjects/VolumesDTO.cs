/*
 * Holds optional order book volume settings from JSON: a base value and multipliers for the base,
 * fill, large and extra-large volumes. All of their JSON keys share the dom_ prefix.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class VolumesDTO
{
    /// <summary>
    /// Every value is a nullable decimal, so an omitted key stays null rather than defaulting to
    /// zero.
    /// </summary>
    [JsonPropertyName("dom_base_value")]
    public decimal? BaseValue { get; set; }

    [JsonPropertyName("dom_base_value_multiplier")]
    public decimal? BaseValueMultiplier { get; set; }

    [JsonPropertyName("dom_fill_value_multiplier")]
    public decimal? FillVolumeMultiplier { get; set; }

    [JsonPropertyName("dom_large_value_multiplier")]
    public decimal? LargeVolumeMultiplier { get; set; }

    [JsonPropertyName("dom_extra_large_value_multiplier")]
    public decimal? ExtraLargeVolumeMultiplier { get; set; }
}
