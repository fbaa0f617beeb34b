using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// Order channel item: the members of the REST order item that the order updates are read by.
/// </summary>
public sealed class OrderData
{
    /// <summary>
    /// OrderId defaults to "", while ClientOrderId and FeeCoin default to null. A field missing
    /// from a message keeps its default.
    /// </summary>
    [JsonPropertyName("orderId")]
    public string OrderId { get; set; } = string.Empty;

    [JsonPropertyName("clientOrderId")]
    public string? ClientOrderId { get; set; }

    /// <summary>
    /// The enums are read by name. An unrecognised name makes deserialization of the whole item
    /// fail.
    /// </summary>
    [JsonPropertyName("orderState")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OrderState OrderState { get; set; }

    [JsonPropertyName("side")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OrderSide Side { get; set; }

    [JsonPropertyName("exchangeOrderType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OrderType ExchangeOrderType { get; set; }

    /// <summary>
    /// A decimal missing from a message reads as 0, which cannot be told apart from a real zero.
    /// </summary>
    [JsonPropertyName("orderQty")]
    public decimal OrderQty { get; set; }

    [JsonPropertyName("limitPrice")]
    public decimal LimitPrice { get; set; }

    [JsonPropertyName("executedQty")]
    public decimal ExecutedQty { get; set; }

    [JsonPropertyName("executedAmount")]
    public decimal ExecutedAmount { get; set; }

    [JsonPropertyName("reason")]
    public string Reason { get; set; } = string.Empty;

    [JsonPropertyName("executedAvgPrice")]
    public decimal ExecutedAvgPrice { get; set; }

    [JsonPropertyName("fee")]
    public decimal Fee { get; set; }

    [JsonPropertyName("feeCoin")]
    public string? FeeCoin { get; set; }

    /// <summary>
    /// UpdateAt is kept as the raw number, with no conversion to a time here.
    /// </summary>
    [JsonPropertyName("updateAt")]
    public long UpdateAt { get; set; }
}
