/*
 * A record struct, so keys compare by exchange and market type values.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public record struct ExchangeMarketKey(CommonExchangeType ExchangeType, MarketType MarketType);
