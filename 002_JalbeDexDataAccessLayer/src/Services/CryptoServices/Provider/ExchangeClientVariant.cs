/*
 * Labels the roles an exchange client can be requested for, from exchange info to plain REST.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public enum ExchangeClientVariant
{
    ExchangeInfo,
    ApiKey,
    OrderBook,
    Chart,
    PriceUpdater,
    TradeTicks,
    ApiKeyCheck,
    ApiProxyCheck,
    StatelessMisc,
    Rest
}
