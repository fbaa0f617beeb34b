/*
 * Plugs Lighter into the shared subscription lifecycle by passing every constructor dependency
 * straight to SubscriptionManagerBase and overriding start and stop so that neither opens nor
 * closes anything.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.LighterSub;

/// <summary>
/// Private order/position subscriptions are not implemented for Lighter.
/// StartSubscriptionsAsync / StopSubscriptionsAsync are no-ops.
/// </summary>
public sealed class LighterSubscriptionManager(
    DataAccessLayer.Services.CryptoServices.Provider.ECC ecc,
    DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common.ExchangeInfoService exchangeInfoService,
    DataAccessLayer.Services.CryptoServices.Common.PriceUpdater priceUpdater,
    TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
    TradingInformationContainer tradingInformationContainer)
    : Common.SubscriptionManagerBase(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
{
    /// <summary>
    /// The environment argument is ignored, so callers get an already-completed task whatever
    /// environment they pass.
    /// </summary>
    public override System.Threading.Tasks.Task StartSubscriptionsAsync(ApplicationCore.Primitives.Models.ExchangeInfo.ExchangeEnvironment environment)
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Returning Task.CompletedTask instead of null lets awaiting callers continue at once.
    /// </summary>
    public override System.Threading.Tasks.Task StopSubscriptionsAsync() => System.Threading.Tasks.Task.CompletedTask;
}
