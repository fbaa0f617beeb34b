using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;



/// <summary>
/// 와우패스 거래소에서 알고 주문을 생성할 때 필요한 요청 모델입니다.
/// 알고 주문은 시장가 주문 또는 지정 가격으로 조건부로 실행됩니다.
/// </summary>
public sealed class PlaceAlgoOrderRequest
{
    /// <summary>
    /// 거래 페어 (예 : BTCUSDT)
    /// </summary>
    public string Sym { get; set; } = string.Empty;

    /// <summary>
    /// 알고 주문 타입
    /// </summary>
    /// <remarks>
    /// PlanAlgo: 예약 주문 (조건 충족 시 지정가 또는 시장가 체결)
    /// TpSlAlgo: 이익/손실 실현 주문
    /// </remarks>
    public AlgoOrderType AlgoOrderType { get; set; }

    /// <summary>
    /// 클라이언트가 제공하는 주문 ID
    /// </summary>
    public string? ClientOrderId { get; set; }

    /// <summary>
    /// 주문을 제어하는 방향 (매수 또는 매도)
    /// </summary>
    public OrderSide? Side { get; set; }

    /// <summary>
    /// 지정가 주문 가격
    /// </summary>
    public decimal? LimitPrice { get; set; }

    /// <summary>
    /// 주문 수량
    /// </summary>
    public decimal? OrderQty { get; set; }

    /// <summary>
    /// 포지션 방향
    /// </summary>
    public PositionSide? PositionSide { get; set; }

    /// <summary>
    /// 포지션 축소 전용 여부
    /// </summary>
    public bool? ReduceOnly { get; set; }

    /// <summary>
    /// 조건 유형
    /// </summary>
    public ConditionType ConditionType { get; set; }

    /// <summary>
    /// 조건부 주문의 트리거 가격
    /// </summary>
    public decimal? ConditionalTriggerPrice { get; set; }

    /// <summary>
    /// 트리거 가격 유형
    /// </summary>
    public TriggerType? ConditionalTriggerType { get; set; }

    /// <summary>
    /// 지정가 주문의 경우 가격
    /// </summary>
    public decimal? ConditionalPrice { get; set; }

    /// <summary>
    /// 이익 실현 트리거 가격
    /// </summary>
    public decimal? TpTriggerPrice { get; set; }

    /// <summary>
    /// 이익 실현 트리거 가격 유형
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
/// PlaceAlgoOrderResponse.Data
/// - algoOrderId: 알고 주문 ID
/// - clientOrderId: 사용자가 설정한 clientOrderId 또는 랜덤 Id
/// </summary>
public sealed class PlaceAlgoOrderResponseData
{
    /// <summary>
    /// The wire name is pinned so the ID binds whatever naming policy the serializer options use;
    /// the string.Empty default means a response missing this field yields an empty ID rather than
    /// null.
    /// </summary>
    [JsonPropertyName("algoOrderId")]
    public string AlgoOrderId { get; set; } = string.Empty;

    /// <summary>
    /// Holds either the caller's own ClientOrderId or an ID the exchange generated, so it is filled
    /// even when the request left ClientOrderId null.
    /// </summary>
    [JsonPropertyName("clientOrderId")]
    public string ClientOrderId { get; set; } = string.Empty;
}
