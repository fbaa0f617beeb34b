/*
 * Keeps overlay clock positions and overlay clock options in two separate lists, both empty by
 * default.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class OverlayClocksConfigurationDTO
{
    [JsonPropertyName("positions")]
    public List<OverlayClockPositionDTO> Positions { get; set; } = [];

    [JsonPropertyName("overlay_clocks_options")]
    public List<OptionDTO> OverlayClocksOptions { get; set; } = [];
}
