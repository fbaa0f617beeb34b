using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;

namespace JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;

/// <summary>
/// 资产频道单条资产数据（文档 10.5 驱动两侧账户时的最小子集）
/// </summary>
public sealed class AssetData
{
    /// <summary>
    /// 代理账号 ID
    /// </summary>
    [JsonPropertyName("portfolioId")]
    public string PortfolioId { get; set; } = string.Empty;

    /// <summary>
    /// 币种（大写）
    /// </summary>
    [JsonPropertyName("coin")]
    public string Coin { get; set; } = string.Empty;

    /// <summary>
    /// 交易所类型
    /// </summary>
    [JsonPropertyName("exchangeType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CommonExchangeType ExchangeType { get; set; }

    /// <summary>
    /// 业务类型
    /// </summary>
    [JsonPropertyName("businessType")]
    public BusinessType BusinessType { get; set; }

    /// <summary>
    /// 钱包余额
    /// </summary>
    [JsonPropertyName("balance")]
    public decimal Balance { get; set; }

    /// <summary>
    /// 权益 = balance + unrealized + marginValue
    /// </summary>
    [JsonPropertyName("equity")]
    public decimal Equity { get; set; }

    /// <summary>
    /// 可用余额
    /// </summary>
    [JsonPropertyName("available")]
    public decimal Available { get; set; }

    /// <summary>
    /// 冻结资金（在单/持仓挂单）
    /// </summary>
    [JsonPropertyName("frozen")]
    public decimal Frozen { get; set; }

    /// <summary>
    /// 透支额（现货余额不足时本币计价的敞口）
    /// </summary>
    [JsonPropertyName("overdraw")]
    public decimal Overdraw { get; set; }

    /// <summary>
    /// 本金借款
    /// </summary>
    [JsonPropertyName("debt")]
    public decimal Debt { get; set; }

    /// <summary>
    /// 可转入/可参与保证金价值
    /// </summary>
    [JsonPropertyName("marginValue")]
    public decimal MarginValue { get; set; }

    /// <summary>
    /// 待转入虚拟借款折算值
    /// </summary>
    [JsonPropertyName("virtualBorrow")]
    public decimal VirtualBorrow { get; set; }

    /// <summary>
    /// 借贷价值调整(现货)
    /// </summary>
    [JsonPropertyName("debtMargin")]
    public decimal DebtMargin { get; set; }

    /// <summary>
    /// 永续市值
    /// </summary>
    [JsonPropertyName("perpMargin")]
    public decimal PerpMargin { get; set; }

    /// <summary>
    /// 单笔综合账户最大可转出（按本币）
    /// </summary>
    [JsonPropertyName("maxTransferable")]
    public decimal MaxTransferable { get; set; }

    /// <summary>
    /// 权益折算美元
    /// </summary>
    [JsonPropertyName("equityValue")]
    public decimal EquityValue { get; set; }

    /// <summary>
    /// 自动借币计划
    /// </summary>
    [JsonPropertyName("borrow")]
    public decimal Borrow { get; set; }

    /// <summary>
    /// 浮动盈亏
    /// </summary>
    [JsonPropertyName("upnl")]
    public decimal Upnl { get; set; }

    /// <summary>
    /// 更新时间（毫秒）
    /// </summary>
    [JsonPropertyName("updateAt")]
    public long UpdateAt { get; set; }
}
