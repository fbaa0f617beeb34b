using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO
{
    /// <summary>
    /// 주문 항목
    /// </summary>
    public sealed class OrderItem
    {
        #region Used

        // 주문 기본 정보
        /// <summary>
        /// 포트폴리오 ID
        /// </summary>
        [JsonPropertyName("portfolioId")]
        public string PortfolioId { get; set; } = default!;

        /// <summary>
        /// 포트폴리오 이름
        /// </summary>
        [JsonPropertyName("portfolioName")]
        public string PortfolioName { get; set; } = default!;

        /// <summary>
        /// 주문 ID
        /// </summary>
        [JsonPropertyName("orderId")]
        public string OrderId { get; set; } = default!;

        /// <summary>
        /// 클라이언트 주문 ID
        /// </summary>
        [JsonPropertyName("clientOrderId")]
        public string ClientOrderId { get; set; } = default!;

        /// <summary>
        /// 주문 상태
        /// </summary>
        [JsonPropertyName("orderState")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderState OrderState { get; set; }

        /// <summary>
        /// 심볼
        /// </summary>
        [JsonPropertyName("sym")]
        public string Sym { get; set; } = default!;

        /// <summary>
        /// 주문 방향
        /// </summary>
        [JsonPropertyName("side")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderSide Side { get; set; }

        /// <summary>
        /// 주문 유형
        /// </summary>
        [JsonPropertyName("exchangeOrderType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public OrderType ExchangeOrderType { get; set; }

        /// <summary>
        /// 연결 거래소
        /// </summary>
        [JsonPropertyName("exchangeType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CommonExchangeType ExchangeType { get; set; }

        /// <summary>
        /// 시장 유형
        /// </summary>
        [JsonPropertyName("businessType")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public BusinessType MarketType { get; set; }

        /// <summary>
        /// 주문 수량
        /// </summary>
        [JsonPropertyName("orderQty")]
        public decimal OrderQty { get; set; }

        /// <summary>
        /// 주문 시장가치
        /// </summary>
        [JsonPropertyName("quoteOrderQty")]
        public decimal QuoteOrderQty { get; set; }

        /// <summary>
        /// 주문 가격
        /// </summary>
        [JsonPropertyName("limitPrice")]
        public decimal LimitPrice { get; set; }

        /// <summary>
        /// 체결 지속성
        /// </summary>
        [JsonPropertyName("timeInForce")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TimeInForce TimeInForce { get; set; }

        /// <summary>
        /// 사유
        /// </summary>
        [JsonPropertyName("reason")]
        public string Reason { get; set; } = default!;

        // 체결 정보
        /// <summary>
        /// 체결된 수량
        /// </summary>
        [JsonPropertyName("executedQty")]
        public decimal ExecutedQty { get; set; }

        /// <summary>
        /// 평균 체결가
        /// </summary>
        [JsonPropertyName("executedAvgPrice")]
        public decimal ExecutedAvgPrice { get; set; }

        /// <summary>
        /// 체결된 가치
        /// </summary>
        [JsonPropertyName("executedAmount")]
        public decimal ExecutedAmount { get; set; }

        /// <summary>
        /// 포지션 감소 전용 여부
        /// </summary>
        [JsonPropertyName("reduceOnly")]
        public bool ReduceOnly { get; set; }

        /// <summary>
        /// 주문 이벤트를 일으킨 수량
        /// </summary>
        [JsonPropertyName("lastExecutedQty")]
        public decimal LastExecutedQty { get; set; }

        /// <summary>
        /// 주문 이벤트를 일으킨 가격
        /// </summary>
        [JsonPropertyName("lastExecutedPrice")]
        public decimal LastExecutedPrice { get; set; }

        /// <summary>
        /// 주문 이벤트를 일으킨 금액
        /// </summary>
        [JsonPropertyName("lastExecutedAmount")]
        public decimal LastExecutedAmount { get; set; }

        /// <summary>
        /// 총 수수료
        /// </summary>
        [JsonPropertyName("fee")]
        public decimal Fee { get; set; }

        /// <summary>
        /// 사용한 레버리지
        /// </summary>
        [JsonPropertyName("leverage")]
        public int? Leverage { get; set; }

        /// <summary>
        /// 빌린 자산 수량
        /// </summary>
        [JsonPropertyName("borrowAmount")]
        public decimal? BorrowAmount { get; set; }

        /// <summary>
        /// 빌린 자산 이름
        /// </summary>
        [JsonPropertyName("borrowAsset")]
        public string BorrowAsset { get; set; } = default!;

        /// <summary>
        /// 포지션 방향
        /// </summary>
        [JsonPropertyName("positionSide")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PositionSide PositionSide { get; set; }

        /// <summary>
        /// TP 트리거 가격 (원문)
        /// </summary>
        [JsonPropertyName("tpTriggerPrice")]
        public string? TpTriggerPriceRaw { get; set; }

        // null이거나 "" 인 경우가 많음
        [JsonPropertyName("tpPrice")]
        public string? TpPriceRaw { get; set; }

        /// <summary>
        /// The SL trigger price is kept as raw text for the same reason as the TP fields: a decimal
        /// property could not take "". Read SlTriggerPrice for the parsed value.
        /// </summary>
        [JsonPropertyName("slTriggerPrice")]
        public string? SlTriggerPriceRaw { get; set; }

        /// <summary>
        /// The SL price is raw text that may be null or "". SlPrice exposes it as a decimal.
        /// </summary>
        [JsonPropertyName("slPrice")]
        public string? SlPriceRaw { get; set; }

        /// <summary>
        /// These parsed views are marked JsonIgnore, so only the raw strings go through
        /// serialization. They are recomputed on every read, so a change to a Raw property shows up
        /// at once.
        /// </summary>
        [JsonIgnore]
        public decimal? TpTriggerPrice => ParseNullableDecimal(TpTriggerPriceRaw);
        /// <summary>
        /// Null when tpPrice was null, blank or not a number.
        /// </summary>
        [JsonIgnore]
        public decimal? TpPrice => ParseNullableDecimal(TpPriceRaw);
        /// <summary>
        /// Null when slTriggerPrice was null, blank or not a number.
        /// </summary>
        [JsonIgnore]
        public decimal? SlTriggerPrice => ParseNullableDecimal(SlTriggerPriceRaw);
        /// <summary>
        /// Null when slPrice was null, blank or not a number.
        /// </summary>
        [JsonIgnore]
        public decimal? SlPrice => ParseNullableDecimal(SlPriceRaw);

        /// <summary>
        /// Turns a raw TP/SL price string into a decimal. Absent and unparseable values both come
        /// back as null, so callers can't tell them apart. "0" yields 0, which stays distinct from
        /// null.
        /// </summary>
        private static decimal? ParseNullableDecimal(string? s)
        {
            // An empty or blank string is treated like a missing value. The feed often sends ""
            // here, and parsing it would fail anyway.
            if (string.IsNullOrWhiteSpace(s))
                return null;

            // NumberStyles.Any with InvariantCulture accepts "1,234.5" as 1234.5 and "1e3" as
            // 1000, and reads parentheses as a sign, so "(5)" gives -5. Text that still fails
            // returns null rather than throwing.
            return decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d)
            ? d
            : null;
        }

        /// <summary>
        /// Turns a raw TP/SL trigger type string into a TriggerType. It never throws: an unknown
        /// name gives null.
        /// </summary>
        private static TriggerType? ParseNullableEnum(string? value)
        {
            // Blank or missing trigger types map to null, the same as for the prices.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            // Matching ignores case, so "markprice" and "MARKPRICE" give the same member. Numeric
            // text also parses, to the member with that value or to an unnamed value of the enum
            // type.
            return Enum.TryParse<TriggerType>(value, ignoreCase: true, out var result)
                ? result
                : null;
        }

        /// <summary>
        /// Reads TpTriggerTypeRaw, which is declared further down. Declaration order does not
        /// affect property access.
        /// </summary>
        [JsonIgnore]
        public TriggerType? TpTriggerType => ParseNullableEnum(TpTriggerTypeRaw);
        /// <summary>
        /// Null when slTriggerType was missing, blank or not a TriggerType name or number.
        /// </summary>
        [JsonIgnore]
        public TriggerType? SlTriggerType => ParseNullableEnum(SlTriggerTypeRaw);

        /// <summary>
        /// 포지션 TP 트리거 가격 유형
        /// </summary>
        [JsonPropertyName("tpTriggerType")]
        public string? TpTriggerTypeRaw { get; set; }

        /// <summary>
        /// 포지션 SL 트리거 가격 유형
        /// </summary>
        [JsonPropertyName("slTriggerType")]
        public string? SlTriggerTypeRaw { get; set; }

        // 타임스탬프
        /// <summary>
        /// 주문 생성 시간
        /// </summary>
        [JsonPropertyName("createAt")]
        public long CreateAt { get; set; }

        /// <summary>
        /// 주문 업데이트 시간
        /// </summary>
        [JsonPropertyName("updateAt")]
        public long UpdateAt { get; set; }
        #endregion
    }

    /// <summary>
    /// 포지션 목록 불러오기 요청 DTO
    /// </summary>
    public sealed class GetPositionsRequest
    {
        /// <summary>
        /// 심볼 필터
        /// </summary>
        public string? Sym { get; set; }

        /// <summary>
        /// 비어 있는 자산 포함 여부
        /// </summary>
        public bool? ZeroFilter { get; set; }
    }

    /// <summary>
    /// 포지션 목록 불러오기 응답 DTO
    /// </summary>
    public sealed class PositionResponseData
    {
        #region Used

        /// <summary>
        /// 포지션 ID
        /// </summary>
        [JsonPropertyName("positionId")]
        public string PositionId { get; set; } = default!;

        /// <summary>
        /// 포트폴리오 ID
        /// </summary>
        [JsonPropertyName("portfolioId")]
        public string PortfolioId { get; set; } = default!;

        /// <summary>
        /// 심볼
        /// </summary>
        [JsonPropertyName("sym")]
        public string Sym { get; set; } = default!;

        /// <summary>
        /// 포지션 방향
        /// </summary>
        [JsonPropertyName("positionSide")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PositionSide PositionSide { get; set; }

        /// <summary>
        /// 포지션 증거금
        /// </summary>
        [JsonPropertyName("positionMargin")]
        public decimal PositionMargin { get; set; }

        /// <summary>
        /// 유지 증거금
        /// </summary>
        [JsonPropertyName("positionMM")]
        public decimal PositionMM { get; set; }

        /// <summary>
        /// 보유 수량
        /// </summary>
        [JsonPropertyName("positionQty")]
        public decimal PositionQty { get; set; }

        /// <summary>
        /// 포지션 시장가치
        /// </summary>
        [JsonPropertyName("positionValue")]
        public decimal PositionValue { get; set; }

        /// <summary>
        /// 미실현 손익
        /// </summary>
        [JsonPropertyName("unrealizedPNL")]
        public decimal UnrealizedPnl { get; set; }

        /// <summary>
        /// 미실현 손익률
        /// </summary>
        [JsonPropertyName("unrealizedPNLRate")]
        public decimal UnrealizedPnlRate { get; set; }

        /// <summary>
        /// 평균 진입가
        /// </summary>
        [JsonPropertyName("avgPrice")]
        public decimal AvgPrice { get; set; }

        /// <summary>
        /// 마크 가격
        /// </summary>
        [JsonPropertyName("markPrice")]
        public decimal MarkPrice { get; set; }

        /// <summary>
        /// 사용한 레버리지
        /// </summary>
        [JsonPropertyName("leverage")]
        public decimal Leverage { get; set; }

        /// <summary>
        /// 최대 가능 레버리지
        /// </summary>
        [JsonPropertyName("maxLeverage")]
        public decimal MaxLeverage { get; set; }

        /// <summary>
        /// 리스크 레벨
        /// </summary>
        [JsonPropertyName("riskLevel")]
        public decimal RiskLevel { get; set; }

        /// <summary>
        /// 총 수수료
        /// </summary>
        [JsonPropertyName("fee")]
        public decimal Fee { get; set; }

        /// <summary>
        /// 펀딩 수수료
        /// </summary>
        [JsonPropertyName("fundingFee")]
        public decimal FundingFee { get; set; }


        // 타임스탬프
        /// <summary>
        /// 포지션 생성 시간
        /// </summary>
        [JsonPropertyName("createAt")]
        public string CreateAt { get; set; } = default!;

        /// <summary>
        /// 포지션 업데이트 시간
        /// </summary>
        [JsonPropertyName("updateAt")]
        public string UpdateAt { get; set; } = default!;

        /// <summary>
        /// 청산가
        /// </summary>
        [JsonPropertyName("liqPrice")]
        public decimal? LiqPrice { get; set; }
        #endregion
    }

    /// <summary>
    /// TigerX 서버 시간 응답 DTO
    /// </summary>
    public class GetServerTimeResponseData
    {
        /// <summary>
        /// 서버 시간
        /// </summary>
        [JsonPropertyName("serverTime")]
        public long ServerTime { get; set; }
    }
}
