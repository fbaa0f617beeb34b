using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    /// <summary>
    /// 默认盘口发布目标键：交易所 + 市场类型
    /// </summary>
    public readonly record struct OrderBookMarketDefaultsKey(
        CommonExchangeType ExchangeType,
        MarketType MarketType);
}
