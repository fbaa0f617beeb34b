using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// Item of the channel of orders placed by a conditional order: the id of that conditional order.
/// </summary>
public sealed class SubOrderData
{
    [JsonPropertyName("algoOrderId")]
    public string? AlgoOrderId { get; set; }
}
