/*
 * Groups the parts of a version 1 generic preset, each of them nullable. The migration skips each
 * null part and also skips a null or empty cascade_orders list. The generated_preset key binds to
 * the property named GeneratedPresetDTO.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV1OrderBookGenericPresetDTO
{
    [JsonPropertyName("volumes")]
    public LegacyV1GenericVolumesDTO? Volumes { get; set; }

    [JsonPropertyName("ticks")]
    public LegacyV1GenericTicksDTO? Ticks { get; set; }

    [JsonPropertyName("cluster")]
    public LegacyV1GenericClusterDTO? Cluster { get; set; }

    [JsonPropertyName("usd_quantities")]
    public LegacyV1GenericUsdQuantitiesDTO? UsdQuantities { get; set; }

    [JsonPropertyName("generated_preset")]
    public LegacyV1GeneratedPresetDTO? GeneratedPresetDTO { get; set; }


    [JsonPropertyName("cascade_orders")]
    public List<LegacyV1OrderBookCascadeOrderDTO>? OrderBookCascadeOrders { get; set; }


}
