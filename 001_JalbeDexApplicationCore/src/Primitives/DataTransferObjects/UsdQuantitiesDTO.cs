/*
 * Holds five optional USD quantities for an order book pair, in the same layout as the lot
 * quantities. Each numbered property maps to the matching numbered JSON key and stays null when
 * that key is absent.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class UsdQuantitiesDTO
{
    [JsonPropertyName("usd_quantity_1")]
    public decimal? UsdQuantity1 { get; set; }

    [JsonPropertyName("usd_quantity_2")]
    public decimal? UsdQuantity2 { get; set; }
    
    [JsonPropertyName("usd_quantity_3")]
    public decimal? UsdQuantity3 { get; set; }
    
    [JsonPropertyName("usd_quantity_4")]
    public decimal? UsdQuantity4 { get; set; }
    
    [JsonPropertyName("usd_quantity_5")]
    public decimal? UsdQuantity5 { get; set; }
}
