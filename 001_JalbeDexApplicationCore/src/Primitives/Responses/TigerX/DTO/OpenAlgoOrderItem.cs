/*
 * Maps one algo (conditional, take-profit or stop-loss) order from a JSON reply onto a plain
 * property bag. Enum fields are read from their names through JsonStringEnumConverter. Required
 * amounts are non-nullable decimals, so an amount the JSON leaves out becomes 0. The trigger and
 * price fields for condition, take-profit and stop-loss are nullable, so they stay null when not
 * sent.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

public sealed class OpenAlgoOrderItem
{
    [JsonPropertyName("portfolioId")]
    public string PortfolioId { get; set; } = String.Empty;

    [JsonPropertyName("algoOrderId")]
    public string AlgoOrderId { get; set; } = String.Empty;

    /// <summary>
    /// With the enum converter, a name in the JSON that matches no member of the enum makes
    /// deserialization throw, so the whole order item fails to read.
    /// </summary>
    [JsonPropertyName("algoOrderType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public AlgoOrderType AlgoOrderType { get; set; }

    [JsonPropertyName("clientOrderId")]
    public string? ClientOrderId { get; set; }

    [JsonPropertyName("sym")]
    public string Sym { get; set; } = String.Empty;

    [JsonPropertyName("exchangeType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CommonExchangeType ExchangeType { get; set; }

    [JsonPropertyName("businessType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BusinessType BusinessType { get; set; }

    [JsonPropertyName("side")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public OrderSide Side { get; set; }

    /// <summary>
    /// LimitPrice is not nullable, so a missing or absent price reads as 0 and can't be told apart
    /// from a real zero.
    /// </summary>
    [JsonPropertyName("limitPrice")]
    public decimal LimitPrice { get; set; }

    [JsonPropertyName("orderQty")]
    public decimal OrderQty { get; set; }

    [JsonPropertyName("positionSide")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public PositionSide PositionSide { get; set; }

    [JsonPropertyName("reduceOnly")]
    public bool ReduceOnly { get; set; }

    [JsonPropertyName("orderState")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public AlgoOrderState OrderState { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }

    /// <summary>
    /// The executed amounts are also non-nullable and default to 0 for an order that has not been
    /// filled.
    /// </summary>
    [JsonPropertyName("executedQty")]
    public decimal ExecutedQty { get; set; }

    [JsonPropertyName("executedAmount")]
    public decimal ExecutedAmount { get; set; }

    [JsonPropertyName("executedAvgPrice")]
    public decimal ExecutedAvgPrice { get; set; }

    /// <summary>
    /// The create and update times stay raw long values as sent, and nothing here turns them into
    /// DateTime.
    /// </summary>
    [JsonPropertyName("createAt")]
    public long CreateAt { get; set; }

    [JsonPropertyName("updateAt")]
    public long UpdateAt { get; set; }

    [JsonPropertyName("conditionType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConditionType ConditionType { get; set; }

    /// <summary>
    /// Unlike LimitPrice, this field is nullable, so an absent condition price stays null and is
    /// not read as 0.
    /// </summary>
    [JsonPropertyName("conditionalTriggerPrice")]
    public decimal? ConditionalTriggerPrice { get; set; }

    /// <summary>
    /// Trigger types are kept as free text and not as an enum, so unknown values are read without
    /// failing.
    /// </summary>
    [JsonPropertyName("conditionalTriggerType")]
    public string? ConditionalTriggerType { get; set; }

    [JsonPropertyName("conditionalPrice")]
    public decimal? ConditionalPrice { get; set; }

    [JsonPropertyName("tpTriggerPrice")]
    public decimal? TpTriggerPrice { get; set; }

    [JsonPropertyName("tpTriggerType")]
    public string? TpTriggerType { get; set; }

    [JsonPropertyName("tpPrice")]
    public decimal? TpPrice { get; set; }

    [JsonPropertyName("slTriggerPrice")]
    public decimal? SlTriggerPrice { get; set; }

    [JsonPropertyName("slTriggerType")]
    public string? SlTriggerType { get; set; }

    [JsonPropertyName("slPrice")]
    public decimal? SlPrice { get; set; }
}
