using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    /// <summary>
    /// 聚合交易对唯一标识：显示符号 + 市场类型 + 交易所类型
    /// </summary>
    public record struct AggregatedCurrencyPairKey(
        string DisplaySymbol,
        MarketType MarketType,
        CommonExchangeType ExchangeType);
}
