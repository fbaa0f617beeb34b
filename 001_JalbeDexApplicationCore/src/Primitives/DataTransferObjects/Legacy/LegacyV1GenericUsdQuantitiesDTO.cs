using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

/// <summary>
/// Data transfer object containing a set of generic USD quantities.
/// </summary>
public class LegacyV1GenericUsdQuantitiesDTO
{
    /// <summary>
    /// Gets or sets the first generic USD quantity.
    /// </summary>
    [JsonPropertyName("generic_usd_quantity_1")]
    public decimal UsdQuantity1 { get; set; }

    /// <summary>
    /// Gets or sets the second generic USD quantity.
    /// </summary>
    [JsonPropertyName("generic_usd_quantity_2")]
    public decimal UsdQuantity2 { get; set; }

    /// <summary>
    /// Gets or sets the third generic USD quantity.
    /// </summary>
    [JsonPropertyName("generic_usd_quantity_3")]
    public decimal UsdQuantity3 { get; set; }

    /// <summary>
    /// Gets or sets the fourth generic USD quantity.
    /// </summary>
    [JsonPropertyName("generic_usd_quantity_4")]
    public decimal UsdQuantity4 { get; set; }

    /// <summary>
    /// Gets or sets the fifth generic USD quantity.
    /// </summary>
    [JsonPropertyName("generic_usd_quantity_5")]
    public decimal UsdQuantity5 { get; set; }
}
