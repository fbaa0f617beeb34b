/*
 * Carries optional cluster settings read from JSON. Each value is nullable, so a key missing from
 * the JSON stays null rather than becoming zero. The JSON keys say value where the properties say
 * Volume.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class ClusterDTO
{
    [JsonPropertyName("cluster_fill_value_multiplier")]
    public decimal? FillVolumeMultiplier { get; set; }

    [JsonPropertyName("cluster_visible_value_multiplier")]
    public decimal? VisibleVolumeMultiplier { get; set; }
    
    [JsonPropertyName("cluster_time_interval")]
    public int? TimeInterval { get; set; }
}
