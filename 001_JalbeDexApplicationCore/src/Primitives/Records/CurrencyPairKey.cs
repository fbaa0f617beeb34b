using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    /// <summary>
    /// 交易对唯一标识：交易所 + 市场类型 + 交易符号
    /// </summary>
    public record struct CurrencyPairKey(
        string Symbol,
        CommonExchangeType ExchangeType,
        MarketType MarketType);
}
