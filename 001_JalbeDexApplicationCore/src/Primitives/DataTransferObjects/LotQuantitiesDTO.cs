/*
 * Holds five optional lot quantities for an order book pair. Each quantity maps to a numbered JSON
 * key, and an entry stays null when its key is absent or null in the JSON.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class LotQuantitiesDTO
{
    [JsonPropertyName("lot_quantity_1")]
    public decimal? LotQuantity1 { get; set; }

    [JsonPropertyName("lot_quantity_2")]
    public decimal? LotQuantity2 { get; set; }
    
    [JsonPropertyName("lot_quantity_3")]
    public decimal? LotQuantity3 { get; set; }
    
    [JsonPropertyName("lot_quantity_4")]
    public decimal? LotQuantity4 { get; set; }
    
    [JsonPropertyName("lot_quantity_5")]
    public decimal? LotQuantity5 { get; set; }
}
