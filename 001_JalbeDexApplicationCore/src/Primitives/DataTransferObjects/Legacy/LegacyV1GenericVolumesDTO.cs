/*
 * Carries the depth-of-market volume settings of a version 1 preset as decimal multipliers and
 * steps plus one rounding flag. The JSON names, not the property names, fix the stored format, so
 * a property can be renamed but its key must stay as it is. The migration maps each of the seven
 * properties to its own option.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV1GenericVolumesDTO
{
    [JsonPropertyName("dom_base_value_multiplier")]
    public decimal BaseValueMultiplier { get; set; }

    [JsonPropertyName("dom_fill_value_multiplier")]
    public decimal FillVolumeMultiplier { get; set; }

    [JsonPropertyName("dom_large_value_multiplier")]
    public decimal LargeVolumeMultiplier { get; set; }

    [JsonPropertyName("dom_extra_large_value_multiplier")]
    public decimal ExtraLargeVolumeMultiplier { get; set; }

    [JsonPropertyName("dom_base_value_change_step")]
    public decimal BaseValueChangeStep { get; set; }

    [JsonPropertyName("dom_base_value_change_step_rounding")]
    public bool UseBaseValueChangeStepRounding { get; set; }

    [JsonPropertyName("dom_base_value_multiplier_change_step")]
    public decimal BaseValueMultiplierChangeStep { get; set; }
}
