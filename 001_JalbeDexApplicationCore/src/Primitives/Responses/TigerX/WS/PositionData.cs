using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// Position channel item: the members of the REST position data that the position updates are read by.
/// </summary>
public sealed class PositionData
{
    [JsonPropertyName("positionSide")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PositionSide PositionSide { get; set; }

    [JsonPropertyName("positionQty")]
    public decimal PositionQty { get; set; }

    [JsonPropertyName("avgPrice")]
    public decimal AvgPrice { get; set; }

    [JsonPropertyName("unrealizedPNL")]
    public decimal UnrealizedPnl { get; set; }

    [JsonPropertyName("leverage")]
    public decimal Leverage { get; set; }

    [JsonPropertyName("maxLeverage")]
    public decimal MaxLeverage { get; set; }
}
