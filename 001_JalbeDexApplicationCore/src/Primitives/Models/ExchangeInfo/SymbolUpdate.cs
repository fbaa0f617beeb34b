/*
 * Pairs a symbol, exchange and market with an action to run on a CurrencyPair.
 */
namespace JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;

public record SymbolUpdate(
    string Symbol, 
    Enums.Trade.CommonExchangeType ExchangeType, 
    Enums.Trade.MarketType MarketType,
    Action<Chart.CurrencyPair> UpdateAction
);
