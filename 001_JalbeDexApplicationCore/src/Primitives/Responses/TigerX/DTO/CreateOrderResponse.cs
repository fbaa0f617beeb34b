using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;


/// <summary>
/// 와우패스 거래소에서 주문을 생성할 때 필요한 요청 모델입니다.
/// </summary>
public sealed class PlaceOrderRequest
{
    /// <summary>
    /// 거래 페어 (예 : BTCUSDT)
    /// </summary>
    public required string Sym { get; set; }

    /// <summary>
    /// 클라이언트가 제공하는 주문 ID
    /// </summary>
    public string? ClientOrderId { get; set; }

    /// <summary>
    /// 주문을 제어하는 방향 (매수 또는 매도)
    /// </summary>
    public required OrderSide Side { get; set; }

    /// <summary>
    /// 주문 유형
    /// </summary>
    public required OrderType OrderType { get; set; }

    /// <summary>
    /// 주문 유효 기간
    /// </summary>
    public TimeInForce? TimeInForce { get; set; }

    /// <summary>
    /// 주문 수량
    /// </summary>
    public decimal? OrderQty { get; set; }

    /// <summary>
    /// 지정가 주문 가격
    /// </summary>
    public decimal? LimitPrice { get; set; }

    /// <summary>
    /// 견적 코인 기준 주문 수량
    /// </summary>
    public decimal? QuoteOrderQty { get; set; }

    /// <summary>
    /// 포지션 축소 전용 여부
    /// </summary>
    public bool? ReduceOnly { get; set; }

    /// <summary>
    /// 포지션 방향
    /// </summary>
    public PositionSide? PositionSide { get; set; }

    /// <summary>
    /// 이익 실현 트리거 가격
    /// </summary>
    public decimal? TpTriggerPrice { get; set; }

    /// <summary>
    /// 트리거 가격 유형
    /// </summary>
    public TriggerType? TpTriggerType { get; set; }

    /// <summary>
    /// 이익 실현 주문 가격
    /// </summary>
    public decimal? TpPrice { get; set; }

    /// <summary>
    /// 손실 중지 트리거 가격
    /// </summary>
    public decimal? SlTriggerPrice { get; set; }

    /// <summary>
    /// 손실 중지 트리거 가격 유형
    /// </summary>
    public TriggerType? SlTriggerType { get; set; }

    /// <summary>
    /// 손실 중지 주문 가격
    /// </summary>
    public decimal? SlPrice { get; set; }
}


/// <summary>
/// PlaceOrderResponse.Data
/// - orderId: 주문 ID
/// - clientOrderId: 사용자가 설정한 clientOrderId 또는 랜덤 Id
/// </summary>
public sealed class PlaceOrderResponseData
{
    /// <summary>
    /// Pinned to the exchange's camelCase key; an absent orderId deserializes to an empty string,
    /// so callers cannot use null to detect a missing order.
    /// </summary>
    [JsonPropertyName("orderId")]
    public string OrderId { get; set; } = string.Empty;

    /// <summary>
    /// Echoes the request's ClientOrderId when one was sent, otherwise a random ID from the
    /// exchange, which makes it the key for matching a response to its request.
    /// </summary>
    [JsonPropertyName("clientOrderId")]
    public string ClientOrderId { get; set; } = string.Empty;
}
