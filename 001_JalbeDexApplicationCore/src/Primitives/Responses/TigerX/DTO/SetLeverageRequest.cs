namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;



/// <summary>
/// 와우패스 거래소에서 레버리지 배율 설정 시 필요한 요청 모델입니다.
/// </summary>
public sealed class SetLeverageRequest
{
    /// <summary>
    /// 거래 페어 (예 : BTCUSDT)
    /// </summary>
    public required string Sym { get; set; }

    /// <summary>
    /// 레버리지 배율 (예 : "10")
    /// </summary>
    public required string Leverage { get; set; }
}


/// <summary>
/// 와우패스 거래소의 레버리지 배율 설정 API의 응답 데이터입니다.
/// </summary>
public sealed class SetLeverageResponseData
{
}
