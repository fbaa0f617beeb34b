using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;





/// <summary>
/// 와우패스 거래소에서 포트폴리오 자산 리스트를 조회할 때 필요한 요청 모델입니다. 
/// </summary>
public sealed class PortfolioAssetsRequest
{
    /// <summary>
    /// 조회할 자산의 거래소 타입
    /// </summary>
    [JsonPropertyName("exchangeType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CommonExchangeType ExchangeType { get; set; }

    /// <summary>
    /// 페이지 번호
    /// </summary>
    [JsonPropertyName("pageNum")]
    public int? PageNum { get; set; }

    /// <summary>
    /// 페이지당 항목 수
    /// </summary>
    [JsonPropertyName("pageSize")]
    public int? PageSize { get; set; }
}



/// <summary>
/// 와우패스 거래소의 포트폴리오 자산 리스트 조회 API의 응답 데이터입니다.
/// data는 페이징 결과 형태(list, page, pageNum, pageSize, totalSize).
/// </summary>
public sealed class PortfolioAssetsResponseData
{
    /// <summary>
    /// 포트폴리오 자산 목록입니다.
    /// </summary>
    [JsonPropertyName("list")]
    public List<PortfolioAssetItem> List { get; set; }

    /// <summary>
    /// 현재 페이지 번호
    /// </summary>
    [JsonPropertyName("page")]
    public int Page { get; set; }

    /// <summary>
    /// Both "page" and "pageNum" are bound because the payload carries both keys; each maps
    /// separately, and a missing one stays 0.
    /// </summary>
    [JsonPropertyName("pageNum")]
    public int PageNum { get; set; }

    /// <summary>
    /// 페이지당 항목 수
    /// </summary>
    [JsonPropertyName("pageSize")]
    public int PageSize { get; set; }

    /// <summary>
    /// 총 항목 수
    /// </summary>
    [JsonPropertyName("totalSize")]
    public int TotalSize { get; set; }
}

/// <summary>
/// 포트폴리오 자산 상세 정보입니다.
/// </summary>
public sealed class PortfolioAssetItem
{
    /// <summary>
    /// 포트폴리오 ID입니다.
    /// </summary>
    [JsonPropertyName("portfolioId")]
    public string PortfolioId { get; set; }

    /// <summary>
    /// 거래 코인입니다.
    /// </summary>
    [JsonPropertyName("coin")]
    public string Coin { get; set; }

    /// <summary>
    /// 자산의 거래소 타입입니다.
    /// </summary>
    [JsonPropertyName("exchangeType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CommonExchangeType ExchangeType { get; set; }

    /// <summary>
    /// 현재 잔고입니다.
    /// </summary>
    [JsonPropertyName("balance")]
    public decimal Balance { get; set; }

    /// <summary>
    /// 사용 가능 금액입니다.
    /// </summary>
    [JsonPropertyName("available")]
    public decimal Available { get; set; }

    /// <summary>
    /// 동결된 금액입니다.
    /// </summary>
    [JsonPropertyName("frozen")]
    public decimal Frozen { get; set; }

    /// <summary>
    /// 자산 평가액입니다.
    /// </summary>
    [JsonPropertyName("equity")]
    public decimal Equity { get; set; }

    /// <summary>
    /// Overdraft amount.
    /// </summary>
    [JsonPropertyName("overdraw")]
    public decimal Overdraw { get; set; }

    /// <summary>
    /// Borrowed amount.
    /// </summary>
    [JsonPropertyName("borrow")]
    public decimal Borrow { get; set; }

    /// <summary>
    /// Debt amount.
    /// </summary>
    [JsonPropertyName("debt")]
    public decimal Debt { get; set; }

    /// <summary>
    /// Index price.
    /// </summary>
    [JsonPropertyName("indexPrice")]
    public decimal IndexPrice { get; set; }

    /// <summary>
    /// Margin value.
    /// </summary>
    [JsonPropertyName("marginValue")]
    public decimal MarginValue { get; set; }

    /// <summary>
    /// Like the other amount fields this is a non-nullable decimal, so an absent key reads as 0 and
    /// cannot be told apart from a real zero balance.
    /// </summary>
    [JsonPropertyName("virtualBorrow")]
    public decimal VirtualBorrow { get; set; }

    /// <summary>
    /// Bound only by its exact JSON name; renaming the property leaves the mapping intact, but
    /// changing the attribute string drops the value to 0.
    /// </summary>
    [JsonPropertyName("debtMargin")]
    public decimal DebtMargin { get; set; }

    /// <summary>
    /// Deserializes as a plain decimal; a JSON string such as "1.5" would fail unless the
    /// serializer options allow reading numbers from strings.
    /// </summary>
    [JsonPropertyName("perpMargin")]
    public decimal PerpMargin { get; set; }

    /// <summary>
    /// 자산 생성 타임 스탬프입니다.
    /// </summary>
    [JsonPropertyName("createAt")]
    public long CreateAt { get; set; }

    /// <summary>
    /// 자산 업데이트 타임 스탬프입니다.
    /// </summary>
    [JsonPropertyName("updateAt")]
    public long UpdateAt { get; set; }

    /// <summary>
    /// 출금 가능 금액
    /// </summary>
    [JsonPropertyName("maxTransferable")]
    public decimal MaxTransferable { get; set; }

    /// <summary>
    /// Unrealized profit and loss.
    /// </summary>
    [JsonPropertyName("upnl")]
    public decimal UnrealizedPnl { get; set; }
}
