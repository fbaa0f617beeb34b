using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object representing a legacy cluster configuration containing fill and visible volume multipliers and a time interval.
/// </summary>
public class LegacyV1GenericClusterDTO
{
    /// <summary>
    /// Gets or sets the multiplier used to calculate the filled volume portion of the cluster.
    /// </summary>
    [JsonPropertyName("cluster_fill_value_multiplier")]
    public decimal FillVolumeMultiplier { get; set; }

    /// <summary>
    /// Gets or sets the multiplier used to calculate the visible volume portion of the cluster.
    /// </summary>
    [JsonPropertyName("cluster_visible_value_multiplier")]
    public decimal VisibleVolumeMultiplier { get; set; }

    /// <summary>
    /// Gets or sets the time interval (in seconds) for the cluster.
    /// </summary>
    [JsonPropertyName("cluster_time_interval")]
    public int TimeInterval { get; set; }
}
