/*
 * Holds five fixed trade quantity slots under keys quantity_1 to quantity_5; a missing key leaves
 * its slot at 0.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects;

public class TradeQuantitiesDTO
{
    [JsonPropertyName("quantity_1")]
    public decimal Quantity1 { get; set; }
    [JsonPropertyName("quantity_2")]
    public decimal Quantity2 { get; set; }
    [JsonPropertyName("quantity_3")]
    public decimal Quantity3 { get; set; }
    [JsonPropertyName("quantity_4")]
    public decimal Quantity4 { get; set; }
    [JsonPropertyName("quantity_5")]
    public decimal Quantity5 { get; set; }
}
