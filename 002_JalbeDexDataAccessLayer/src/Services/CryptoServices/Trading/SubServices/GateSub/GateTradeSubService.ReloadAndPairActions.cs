/*
 * Rebuilds the Gate.io trading session and runs per-pair actions against it. ReloadAsync cleans
 * state, takes the active Gate.io API key, creates the REST and socket clients, fetches the USDT
 * and USDC perpetual futures accounts, seeds assets from them, starts subscriptions and then waits
 * for the configuration, position and order loads. The other methods cancel a pair's orders,
 * change leverage on USDT futures, and close the open position with an order on the opposite side.
 * In those actions a failed exchange call becomes an error notification instead of an exception.
 */
using ApplicationCore.Services.CryptoExchange.Common;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;

public partial class GateTradeSubService : TradeSubServiceBase
{
    async Task ReloadAsync(CancellationToken cancellationToken)
    {
        // Cleaning comes before the key lookup, so when no active Gate.io key exists the method
        // returns with state cleaned and no new clients created.
        await CleanAsync();

        var apiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.GateIo);

        if (apiKey is null)
        {
            return;
        }

        // These client fields are what CancelAllOrdersAsync and SetLeverageAsync call through, so
        // those methods depend on a reload having reached this point.
        var (gateApi, gateSocketClient) = ECC.Gate(ExchangeClientVariant.ApiKey, apiKey.Environment);
        gateClient = gateApi;
        gateSocketClient_ = gateSocketClient;

        // Both account requests are started before either is awaited, so they run concurrently.
        var usdtAccountResult = gateClient.PerpetualFuturesApi.Account.GetAccountAsync(Constants.USDT, cancellationToken);
        var usdcAccountResult = gateClient.PerpetualFuturesApi.Account.GetAccountAsync(Constants.USDC, cancellationToken);

        await Task.WhenAll(usdtAccountResult, usdcAccountResult);

        ExchangeException.ThrowIfAllNotSuccess([usdtAccountResult.Result, usdcAccountResult.Result]);

        var usdtAccount = usdtAccountResult.Result.Data;
        var usdcAccount = usdcAccountResult.Result.Data;

        // The USDT account serves as the account user for both the asset seeding and the
        // subscription parameters.
        var accountUser = usdtAccount;

        // The loads are started but not awaited here; subscriptions are configured and started
        // while they run, so a failure in any load surfaces only after subscriptions have started.
        var getAccountConfiguration = LoadAccountConfigurationAsync();
        var getAccount = CleanAssetsAsync(accountUser, usdcAccount);
        var getPositions = LoadPositionsAsync();
        var getSpotOrders = LoadSpotOrdersAsync();
        var getSpotTriggerOrders = LoadSpotTriggerOrdersAsync();
        var getPerpetualFuturesOrders = LoadPerpetualFuturesOrdersAsync();
        var getPerpetualFuturesTriggerOrders = LoadPerpetualFuturesTriggerOrdersAsync();

        // Set before StartSubscriptionsAsync so the subscription manager has both accounts when it
        // starts.
        SubscriptionManager.SetAdditionalInformation(new GateSubscriptionManagerParams(accountUser, usdcAccount));
        await SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);
        await Task.WhenAll(getAccountConfiguration, getAccount, getPositions, getSpotOrders, getSpotTriggerOrders, getPerpetualFuturesOrders, getPerpetualFuturesTriggerOrders);
    }

    /// <summary>
    /// Contains no await and so completes synchronously; a null USDC account, for example, yields a
    /// single USDT asset entry.
    /// </summary>
    async Task CleanAssetsAsync(GateIoFuturesAccount? usdtAccount, GateIoFuturesAccount? usdcAccount)
    {
        var accounts = new List<GateIoFuturesAccount?>(2);

        if (usdtAccount is not null)
        {
            accounts.Add(usdtAccount);
        }

        if (usdcAccount is not null)
        {
            accounts.Add(usdcAccount);
        }

        // ToDictionary throws if both accounts report the same Asset, because the AssetKey would
        // repeat.
        var assets = accounts.Where(account => account is not null).ToDictionary(account => new AssetKey(account!.Asset), account => account!.GetAsset());

        foreach (var asset in assets)
        {
            Assets.Add(asset.Key, asset.Value);
        }
    }

    /// <summary>
    /// Spot pairs cancel regular and trigger orders concurrently and only report failures; every
    /// other market type also removes the cancelled orders from local tracking.
    /// </summary>
    async Task CancelAllOrdersAsync(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType is MarketType.Spot)
        {
            var getSpotOrders = gateClient.SpotApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
            var getSpotTriggerOrders = gateClient.SpotApi.Trading.CancelAllTriggerOrdersAsync(currencyPair.Symbol);

            await Task.WhenAll(getSpotOrders, getSpotTriggerOrders);

            if (getSpotOrders.Result.Success is false)
            {
                NotificationManager.ShowNotification(getSpotOrders.Result.Error!, type: NotificationType.Error);
            }

            if (getSpotTriggerOrders.Result.Success is false)
            {
                NotificationManager.ShowNotification(getSpotTriggerOrders.Result.Error!, type: NotificationType.Error);
            }

            return;
        }

        // The pair's quote asset is passed as the futures settlement currency.
        var getUsdtOrdersResult = gateClient.PerpetualFuturesApi.Trading.CancelAllOrdersAsync(currencyPair.QuoteAsset, currencyPair.Symbol);
        var getUsdtTriggerOrdersResult = gateClient.PerpetualFuturesApi.Trading.CancelTriggerOrdersAsync(currencyPair.QuoteAsset, currencyPair.Symbol);

        await Task.WhenAll(getUsdtOrdersResult, getUsdtTriggerOrdersResult);

        if (getUsdtOrdersResult.Result.Success is false)
        {
            NotificationManager.ShowNotification(getUsdtOrdersResult.Result.Error!, type: NotificationType.Error);
        }
        else
        {
            foreach (var item in getUsdtOrdersResult.Result.Data)
            {
                // The returned order may be null, and the null-conditional check then skips
                // removal; only orders whose pair belongs to Gate.io are removed.
                var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(item, currencyPair);

                if (order?.CurrencyPair.ExchangeType is CommonExchangeType.GateIo)
                {
                    _ = TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                }
            }
        }

        if (getUsdtTriggerOrdersResult.Result.Success is false)
        {
            NotificationManager.ShowNotification(getUsdtTriggerOrdersResult.Result.Error!, type: NotificationType.Error);
        }
        else
        {
            foreach (var item in getUsdtTriggerOrdersResult.Result.Data)
            {
                var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(item, currencyPair);

                if (order?.CurrencyPair.ExchangeType is CommonExchangeType.GateIo)
                {
                    _ = TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                }
            }
        }
    }

    /// <summary>
    /// Pairs that are not UsdtFutures are left unchanged, and the local Leverage is updated only
    /// after the exchange accepts the change.
    /// </summary>
    private async Task SetLeverageAsync(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType is MarketType.UsdtFutures)
        {
            var result = await gateClient.PerpetualFuturesApi.Trading.UpdatePositionLeverageAsync(currencyPair.QuoteAsset, currencyPair.Symbol, leverage);

            if (result.Success is false)
            {
                NotificationManager.ShowNotification(result.Error!, type: NotificationType.Error);
                return;
            }

            currencyPair.Leverage = leverage;
        }
    }

    async Task ClosePositionAsync(CurrencyPair currencyPair)
    {
        var currentPosition = Positions.GetFirst(currencyPair);

        if (currentPosition is not null)
        {
            // The sign of Quantity is dropped; the side comes from RealPositionSide, so a long of
            // 2 sends Sell 2 and a short of -3 sends Buy 3, both at the pair's market price.
            var quantity = Math.Abs(currentPosition.Quantity);

            await ProcessPositionAsync(currencyPair, quantity, currentPosition.RealPositionSide == RealPositionSide.Long ? GateIo.Net.Enums.OrderSide.Sell : GateIo.Net.Enums.OrderSide.Buy, true, currencyPair.MarketPrice);
        }
        else
        {
            NotificationManager.ShowNotification(Labels.PositionNotFound(), Labels.PositionNotFoundDescription(), NotificationType.Error);
        }
    }
}
