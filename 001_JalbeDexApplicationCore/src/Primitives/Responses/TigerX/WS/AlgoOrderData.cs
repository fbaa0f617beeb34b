using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// AlgoOrder Channel 单条数据
/// </summary>
public sealed class AlgoOrderData
{
    /// <summary>
    /// portfolioId
    /// </summary>
    [JsonPropertyName("portfolioId")]
    public string PortfolioId { get; set; } = string.Empty;

    /// <summary>
    /// algoOrderId(string)
    /// </summary>
    [JsonPropertyName("algoOrderId")]
    public string AlgoOrderId { get; set; } = string.Empty;

    /// <summary>
    /// algoOrderType
    /// </summary>
    [JsonPropertyName("algoOrderType")]
    public AlgoOrderType AlgoOrderType { get; set; }

    /// <summary>
    /// clientOrderId
    /// </summary>
    [JsonPropertyName("clientOrderId")]
    public string ClientOrderId { get; set; } = string.Empty;

    /// <summary>
    /// Sym(canonical/native)
    /// </summary>
    [JsonPropertyName("sym")]
    public string Sym { get; set; } = string.Empty;

    /// <summary>
    /// exchangeType(COMMON/OKX/BNB/BITGET)
    /// </summary>
    [JsonPropertyName("exchangeType")]
    public CommonExchangeType ExchangeType { get; set; }

    /// <summary>
    /// businessType(SPOT/MARGIN/CONTRACT)
    /// </summary>
    [JsonPropertyName("businessType")]
    public BusinessType BusinessType { get; set; }

    /// <summary>
    /// orderSide
    /// </summary>
    [JsonPropertyName("side")]
    public OrderSide Side { get; set; }

    /// <summary>
    /// Limit price(limitPrice)
    /// </summary>
    [JsonPropertyName("limitPrice")]
    public decimal? LimitPrice { get; set; }

    /// <summary>
    /// orderQty
    /// </summary>
    [JsonPropertyName("orderQty")]
    public decimal OrderQty { get; set; }

    /// <summary>
    /// positionSide(LONG/SHORT)
    /// </summary>
    [JsonPropertyName("positionSide")]
    public PositionSide PositionSide { get; set; }

    /// <summary>
    /// reduceOnly
    /// </summary>
    [JsonPropertyName("reduceOnly")]
    public bool ReduceOnly { get; set; }

    /// <summary>
    /// orderState
    /// </summary>
    [JsonPropertyName("orderState")]
    public AlgoOrderState OrderState { get; set; }

    /// <summary>
    /// 说明
    /// </summary>
    [JsonPropertyName("reason")]
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// executedQty
    /// </summary>
    [JsonPropertyName("executedQty")]
    public decimal? ExecutedQty { get; set; }

    /// <summary>
    /// Executed amount
    /// </summary>
    [JsonPropertyName("executedAmount")]
    public decimal ExecutedAmount { get; set; }

    /// <summary>
    /// Executed average price(Avg fill price)
    /// </summary>
    [JsonPropertyName("executedAvgPrice")]
    public decimal ExecutedAvgPrice { get; set; }

    /// <summary>
    /// Create time(ms)
    /// </summary>
    [JsonPropertyName("createAt")]
    public long CreateAt { get; set; }

    /// <summary>
    /// Update time(ms)
    /// </summary>
    [JsonPropertyName("updateAt")]
    public long UpdateAt { get; set; }

    /// <summary>
    /// conditionType(STOP/TP/STOP_LIMIT/TP_LIMIT/TRAIL/BRACKET/...)
    /// </summary>
    [JsonPropertyName("conditionType")]
    public ConditionType ConditionType { get; set; }

    /// <summary>
    /// conditionalTriggerPrice
    /// </summary>
    [JsonPropertyName("conditionalTriggerPrice")]
    public decimal? ConditionalTriggerPrice { get; set; }

    /// <summary>
    /// conditionalTriggerType
    /// </summary>
    [JsonPropertyName("conditionalTriggerType")]
    public TriggerType ConditionalTriggerType { get; set; }

    /// <summary>
    /// conditionalPrice
    /// </summary>
    [JsonPropertyName("conditionalPrice")]
    public decimal? ConditionalPrice { get; set; }

    /// <summary>
    /// tpTriggerPrice
    /// </summary>
    [JsonPropertyName("tpTriggerPrice")]
    public decimal? TpTriggerPrice { get; set; }

    /// <summary>
    /// tpTriggerType
    /// </summary>
    [JsonPropertyName("tpTriggerType")]
    public TriggerType TpTriggerType { get; set; }

    /// <summary>
    /// tpPrice
    /// </summary>
    [JsonPropertyName("tpPrice")]
    public decimal? TpPrice { get; set; }

    /// <summary>
    /// slTriggerPrice
    /// </summary>
    [JsonPropertyName("slTriggerPrice")]
    public decimal? SlTriggerPrice { get; set; }

    /// <summary>
    /// slTriggerType
    /// </summary>
    [JsonPropertyName("slTriggerType")]
    public TriggerType SlTriggerType { get; set; }

    /// <summary>
    /// slPrice
    /// </summary>
    [JsonPropertyName("slPrice")]
    public decimal? SlPrice { get; set; }

    /// <summary>
    /// markPrice
    /// </summary>
    [JsonPropertyName("markPrice")]
    public decimal? MarkPrice { get; set; }

    /// <summary>
    /// lastPrice
    /// </summary>
    [JsonPropertyName("lastPrice")]
    public decimal? LastPrice { get; set; }

    /// <summary>
    /// triggerUpPrice
    /// </summary>
    [JsonPropertyName("triggerUpPrice")]
    public decimal? TriggerUpPrice { get; set; }

    /// <summary>
    /// oldTriggerUpPrice
    /// </summary>
    [JsonPropertyName("oldTriggerUpPrice")]
    public decimal? OldTriggerUpPrice { get; set; }

    /// <summary>
    /// triggerUpPriceType
    /// </summary>
    [JsonPropertyName("triggerUpPriceType")]
    public TriggerType TriggerUpPriceType { get; set; }

    /// <summary>
    /// triggerDownPrice
    /// </summary>
    [JsonPropertyName("triggerDownPrice")]
    public decimal? TriggerDownPrice { get; set; }

    /// <summary>
    /// oldTriggerDownPrice
    /// </summary>
    [JsonPropertyName("oldTriggerDownPrice")]
    public decimal? OldTriggerDownPrice { get; set; }

    /// <summary>
    /// triggerDownPriceType
    /// </summary>
    [JsonPropertyName("triggerDownPriceType")]
    public TriggerType TriggerDownPriceType { get; set; }

    /// <summary>
    /// triggerInPositionSide(LONG/SHORT)
    /// </summary>
    [JsonPropertyName("triggerInPositionSide")]
    public PositionSide TriggerInPositionSide { get; set; }

    /// <summary>
    /// triggeredLimitPrice
    /// </summary>
    [JsonPropertyName("triggeredLimitPrice")]
    public decimal? TriggeredLimitPrice { get; set; }

    /// <summary>
    /// triggeredLimitQuantity
    /// </summary>
    [JsonPropertyName("triggeredLimitQuantity")]
    public decimal? TriggeredLimitQuantity { get; set; }
}
