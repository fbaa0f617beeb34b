using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Watchlist;

/// <summary>
/// Value key pairing an exchange with a market type; equality and hashing use both values.
/// </summary>
public record struct ExchangeAndMarketTypeKey(CommonExchangeType ExchangeType, MarketType MarketType)
{
    public CommonExchangeType ExchangeType { get; set; } = ExchangeType;
    public MarketType MarketType { get; set; } = MarketType;

    /// <summary>
    /// Both values name a declared exchange and market type.
    /// </summary>
    public readonly bool IsValid => System.Enum.IsDefined(ExchangeType) && System.Enum.IsDefined(MarketType);
}
