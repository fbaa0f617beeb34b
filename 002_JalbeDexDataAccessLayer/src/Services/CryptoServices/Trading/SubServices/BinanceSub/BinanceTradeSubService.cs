/*
 * Runs trading for Binance USD-M futures and spot accounts on top of the shared trade service
 * base, using REST clients that only InitializeService creates. Initialization clears state, reads
 * the active API key and seeds Assets with zero-balance entries. It then loads balances, positions
 * and open orders concurrently, starts account-update processing and launches the background
 * Transmission loop. Balance writers take balanceLocker one at a time. Futures updates overwrite
 * existing asset objects in place, while spot updates only add missing keys. Order, leverage and
 * position operations send futures REST calls and mostly discard their results, so rejected
 * requests do not reach callers.
 */
using Binance.Net.Clients;
using Binance.Net.Enums;
using Binance.Net.Interfaces;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

public sealed partial class BinanceTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// This value scopes every AssetKey built here and decides which exchange's entries
    /// Orders.Clear removes.
    /// </summary>
    protected override CommonExchangeType ExchangeType => CommonExchangeType.Binance;
    private readonly ExchangeEnvironment specialEnvironment;
    protected override ExchangeEnvironment SpecialEnvironment => specialEnvironment;

    /// <summary>
    /// Both clients stay null until InitializeService assigns them from ECC.Binance, so every
    /// REST-based method depends on a successful initialize with an active key.
    /// </summary>
    private IBinanceRestClient restClient = null;
    private IBinanceSocketClient socketClient = null;
    /// <summary>
    /// The constructor only forwards its dependencies to the base and sets no state of its own.
    /// </summary>
    public BinanceTradeSubService(
        BinanceSubscriptionManager binanceSubscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater,
        ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger<BinanceTradeSubService> logger)
        : base(binanceSubscriptionManager, tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService,
               priceUpdater, exchangeWarmUpService, connectionsConfigurationService,
               tradeSubServiceOperationsHelper, notificationManager, logger)
    {
    }

    /// <summary>
    /// Each position is matched by a linear search over currencyPairs, using Str.Equals on the
    /// symbol among futures pairs only. Several positions on one symbol, such as a long and a short
    /// leg, land in the same collection under that pair. Nothing is awaited, so the returned task
    /// is already complete.
    /// </summary>
    private async Task<Dictionary<CurrencyPair, EnhancedObservableCollection<Position>>> MapPositionsAsync(
        IEnumerable<BinancePositionDetailsUsdt> positions,
        IReadOnlyCollection<CurrencyPair> currencyPairs)
    {
        // Entries with an entry price of zero are dropped, so a symbol with no open position gets
        // no Position entry from this data.
        // Symbols with no pair among the given ones are dropped as well.
        return positions
            .Where(position => position.EntryPrice != 0)
            .Select(position => (Pair: currencyPairs.FirstOrDefault(pair => pair.MarketType == MarketType.Futures && Str.Equals(pair.Symbol, position.Symbol)), Position: position))
            .Where(item => item.Pair is not null)
            .GroupBy(item => item.Pair!)
            .ToDictionary(group => group.Key, group => new EnhancedObservableCollection<Position>(group.Select(item => TradeMapper.ToCommon(group.Key, item.Position))));
    }

    private async Task UpdateOpenOrdersAsync()
    {
        try
        {
            // Futures, conditional and spot open orders are fetched one after another. If any
            // fetch or grouping throws, the catch block logs the error and Orders keeps its
            // previous contents, because it is only cleared after the merge.
            var futuresOrdersResult = await restClient.
                UsdFuturesApi.Trading
                .GetOpenOrdersAsync();

            // Orders are grouped by the cached pair of their symbol: futures and conditional orders
            // under the futures pair, spot orders under the spot pair.
            var ordersBySymbol = futuresOrdersResult.Data
                .GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Futures))
                .ToDictionary(x => x.Key, y => new EnhancedObservableCollection<Order>(y.Select(o => TradeMapper.ToCommon(y.Key, o))));

            // Conditional orders come from a separate endpoint and are grouped under the futures
            // pair of their symbol, in the same way as the regular futures orders.
            var conditionalOrdersResult = await restClient.UsdFuturesApi.Trading
                .GetOpenConditionalOrdersAsync();
            // A failed request leaves Data null, so GroupBy throws and the catch block logs it.
            // The same happens if GetCurrencyPair yields null for a symbol, because ToDictionary
            // rejects a null key.
            var conditionalOrders = conditionalOrdersResult.Data
                .GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Futures))
                .ToDictionary(x => x.Key, y =>
                new EnhancedObservableCollection<Order>(
                y.Select(o => TradeMapper.ToCommon(y.Key, o))));

            var spotOrdersResult = await restClient.SpotApi.Trading
                .GetOpenOrdersAsync();
            var spotOrders = spotOrdersResult.Data
                .GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Spot))
                .ToDictionary(x => x.Key, y =>
                new EnhancedObservableCollection<Order>(
                    y.Select(o => TradeMapper.ToCommon(y.Key, o))));

            // When a pair already holds futures orders, the spot orders are appended into a new
            // collection. Otherwise the spot collection is used as it is.
            foreach (var spotOrder in spotOrders)
            {
                if (ordersBySymbol.TryGetValue(spotOrder.Key, out var existing))
                {
                    ordersBySymbol[spotOrder.Key] = new(existing.Concat(spotOrder.Value));
                }
                else
                {
                    ordersBySymbol[spotOrder.Key] = spotOrder.Value;
                }
            }

            // A pair with 2 futures orders and 1 conditional order ends up with one collection of
            // 3. A pair that has only conditional orders gets the conditional collection directly.
            foreach (var conditionalOrder in conditionalOrders)
            {
                if (ordersBySymbol.TryGetValue(conditionalOrder.Key, out var existing))
                {
                    ordersBySymbol[conditionalOrder.Key] = new(existing.Concat(conditionalOrder.Value));
                }
                else
                {
                    ordersBySymbol[conditionalOrder.Key] = conditionalOrder.Value;
                }
            }

            // This exchange's orders are cleared and refilled only after every source has been
            // merged, so readers never see a partly built set from this pass.
            Orders.Clear(ExchangeType);
            foreach (var orders in ordersBySymbol)
            {
                // Each pair's merged collection is added in one call, and the order within it
                // follows the merge sequence above.
                Orders.AddRange(orders.Value);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error while updating orders");
        }
    }

    /// <summary>
    /// Both account requests run concurrently. The two updates are then applied one after another,
    /// spot first, because each takes balanceLocker. A null Data makes the update's own try block
    /// log the error instead of throwing here.
    /// </summary>
    private async Task UpdateAccountsAsync()
    {
        var spotAccountTask = restClient.SpotApi.Account.GetAccountInfoAsync();
        var futuresAccountTask = restClient.UsdFuturesApi.Account.GetAccountInfoV3Async();
        await Task.WhenAll(spotAccountTask, futuresAccountTask);
        await UpdateSpotAssetsAsync(spotAccountTask.Result.Data);
        await UpdateFuturesAssetsAsync(futuresAccountTask.Result.Data);
    }

    /// <summary>
    /// Only assets with a non-zero wallet balance take part. An existing entry whose balance has
    /// dropped to zero keeps its last values, because nothing in this method touches it.
    /// </summary>
    private async Task UpdateFuturesAssetsAsync(BinanceFuturesAccountInfoV3 accountInfo)
    {
        await balanceLocker.WaitAsync();

        try
        {
            // The USD-M account fills both fields. For example, wallet 100 and available 80 become
            // WalletBalance 100 and AvailableBalance 80 under the futures key for that asset.
            var assets = accountInfo.Assets
                .Where(x => x.WalletBalance != 0)
                .ToDictionary(x => new AssetKey(ExchangeType, AssetAccountType(MarketType.Futures), x.Asset),
                x => NewAsset(AssetAccountType(MarketType.Futures), x.Asset, x.WalletBalance, x.AvailableBalance));

            foreach (var asset in assets)
            {
                // The shown asset is updated in place, so the list and the keyed map keep one object.
                Assets.AddOrUpdate(asset.Key, _ => asset.Value, (_, existing) =>
                {
                    existing.WalletBalance = asset.Value.WalletBalance;
                    existing.AvailableBalance = asset.Value.AvailableBalance;
                    return existing;
                });
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error while updating assets (account info)");
        }
        finally
        {
            balanceLocker.Release();
        }
    }

    /// <summary>
    /// Spot balances are free plus locked. They are only added for keys that are not already
    /// present, so an entry written earlier for the same key is never replaced here.
    /// </summary>
    private async Task UpdateSpotAssetsAsync(BinanceAccountInfo accountInfo)
    {
        await balanceLocker.WaitAsync();

        try
        {
            // Assets with both free and locked equal to zero are skipped. For example, free 1.5
            // and locked 0.5 give WalletBalance 2.0 and AvailableBalance 1.5.
            var assets = accountInfo.Balances
                .Where(x => !x.Locked.Equals(0) || !x.Free.Equals(0))
                .ToDictionary(x => new AssetKey(ExchangeType, AssetAccountType(MarketType.Spot), x.Asset),
                x => NewAsset(AssetAccountType(MarketType.Spot), x.Asset, x.Free + x.Locked, x.Free));

            foreach (var asset in assets)
            {
                Assets.AddOrUpdate(asset.Key, _ => asset.Value, (_, existing) => existing);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error while updating assets (account info)");
        }
        finally
        {
            balanceLocker.Release();
        }
    }

    /// <summary>
    /// Unlike the other updaters, this one throws when the request fails, so the failure surfaces
    /// in the caller's Task.WhenAll.
    /// </summary>
    private async Task UpdatePositionsAsync()
    {
        // ThrowIfNotSuccess runs before any state is touched, so a failed request leaves the
        // margin asset and Positions unchanged.
        var positionsResult = await restClient.UsdFuturesApi.Account.GetPositionInformationAsync();
        ExchangeException.ThrowIfNotSuccess(positionsResult);
        var marginAssetKey = new AssetKey(ExchangeType, AssetAccountType(MarketType.Futures), MarginAsset);
        // The margin asset is ensured even with no positions. The lambda keeps any existing entry,
        // so balances already loaded are not reset to zero.
        Assets.AddOrUpdate(marginAssetKey, _ => NewAsset(AssetAccountType(MarketType.Futures), MarginAsset, 0, 0), (_, existing) => existing);

        var binancePairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Binance).ToArray();
        foreach (var positions in await MapPositionsAsync(positionsResult.Data, binancePairs))
        {
            // Positions are appended without clearing first. A fresh start depends on the
            // CleanAsync call made during initialize.
            Positions.AddRange(positions.Value);
        }
         // Funding data is refreshed only for futures pairs. Its task is discarded, so this method
         // completes without waiting for it or seeing its errors.
         _ = UpdateFundingPositionAsync(binancePairs.Where(x => x.MarketType == MarketType.Futures).ToList());
    }

    /// <summary>
    /// This fetches the spot account a second time. Because spot updates keep existing entries, it
    /// can only add keys that are still missing when it runs.
    /// </summary>
    private async Task UpdateSpotAccountAsync()
    {
        var accountResult = await restClient.SpotApi.Account.GetAccountInfoAsync();
        await UpdateSpotAssetsAsync(accountResult.Data);
    }

    protected override async Task InitializeService(CancellationToken ct)
    {
        try
        {
            // Clearing first lets a repeated initialize start from an empty state. With no active
            // key the service stays in this cleared state.
            await CleanAsync();

            var keyConfig = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
            if (keyConfig is null) return;
            // The key's environment is recorded before the clients are built for that same
            // environment.
            environment = keyConfig.Environment;

            (restClient, socketClient) = ECC.Binance(ExchangeClientVariant.ApiKey, keyConfig.Environment);

            // Spot asset details seed zero-balance candidates, keeping only assets whose minimum
            // withdraw amount and withdraw fee are both null. A failed request leaves the
            // candidate set empty.
            var assetDetailsResult = await restClient.SpotApi.CommonSpotClient.GetAssetDetailsAsync();
            var spotAssets = new Dictionary<AssetKey, Asset>();

            if (assetDetailsResult.Success)
            {
                spotAssets = assetDetailsResult.Data
                    .Where(x => x.Value.MinWithdrawAmount == null && x.Value.WithdrawFee == null)
                    .ToDictionary(x => new AssetKey(ExchangeType, AssetAccountType(MarketType.Spot), x.Key), x =>
                        NewAsset(AssetAccountType(MarketType.Spot), x.Key, 0, 0));
            }

            var futuresAssetsResult = await restClient.UsdFuturesApi.CommonFuturesClient.GetAssetsAsync();

            Dictionary<AssetKey, Asset> tradableAssets = new();
            // An asset counts as tradable only if it passes the same withdraw filter on the
            // futures side and also appears among the spot candidates. The spot Asset object is
            // the one reused. A failed futures request, as a failed spot one, leaves no asset
            // tradable.
            foreach (var futuresAsset in futuresAssetsResult.Data ?? [])
            {
                if (futuresAsset.MinWithdrawAmount == null &&
                    futuresAsset.WithdrawFee == null &&
                    spotAssets.TryGetValue(new AssetKey(ExchangeType, AssetAccountType(MarketType.Spot), futuresAsset.Asset), out var asset))
                {
                    tradableAssets.Add(new AssetKey(ExchangeType, AssetAccountType(MarketType.Spot), futuresAsset.Asset), asset);
                }
            }

            // The futures margin asset is always seeded with zero balances, even when nothing is
            // tradable.
            var defaultAssets = new Dictionary<AssetKey, Asset>()
            { { new AssetKey(ExchangeType, AssetAccountType(MarketType.Futures), MarginAsset), NewAsset(AssetAccountType(MarketType.Futures), MarginAsset, 0, 0) } };

            // DistinctBy keeps the first occurrence of each key, so a tradable entry wins over the
            // default if their keys ever coincide.
            foreach (var (key, value) in tradableAssets.Concat(defaultAssets).DistinctBy(x => x.Key))
            {
                Assets.Add(key, value);
            }

            // All five loads run concurrently. If any of them throws, WhenAll rethrows into the
            // catch below, and the listen key and Transmission steps are skipped.
            await Task.WhenAll(
                [
                    UpdateAccountsAsync(), UpdatePositionsAsync(), UpdateSpotAccountAsync(), RefreshSpotOpenOrdersAsync(), RefreshFuturesOpenOrdersAsync()
                ]
            );

            // The listen key returned by account-update processing is stored for later use.
            oldListenKey = await AccountUpdateProcessing();

            // Transmission runs on the thread pool with the caller's token and is not awaited, so
            // initialize returns while it keeps running.
            _ = Task.Run(async () => await Transmission(ct));
 
            Logger.LogInformation("{exchange} {service} initialized", ExchangeType, nameof(BinanceTradeSubService));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error while initializing {service}", nameof(BinanceTradeSubService));
        }
    }

    /// <summary>
    /// Orders whose Id does not parse as a long, or that have no symbol, are ignored without any
    /// error.
    /// </summary>
    private async Task CancelOrderAsync(Order order)
    {
        if (order.Id == null ||
            !long.TryParse(order.Id, out long longOrderId) ||
            order.CurrencyPair?.Symbol == null)
            return;

        switch (order.Type)
        {
            // A plain stop order gets both the regular futures cancel and the stop-order cancel.
            case CommonOrderType.Stop:
                _ = await restClient.UsdFuturesApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, longOrderId);
                await CancelStopOrder(order);
                break;
            // TP/SL and stop orders are conditional orders, cancelled through the stop-order cancel.
            case CommonOrderType.StopLossMarket:
            case CommonOrderType.TakeProfitMarket:
            case CommonOrderType.StopMarket:
            case CommonOrderType.StopLimit:
                await CancelStopOrder(order);
                break;
            // Market, limit and trailing-stop orders use only the regular futures cancel. Order
            // types not listed in this switch are left untouched.
            case CommonOrderType.Market:
            case CommonOrderType.Limit:
                _ = await restClient.UsdFuturesApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, longOrderId);
                break;
            case CommonOrderType.TrailingStopMarket:
                _ = await restClient.UsdFuturesApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, longOrderId);
                break;
        }
    }

    /// <summary>
    /// Each given order passes through FilterCast with Network.Futures before CancelOrderAsync is
    /// applied, and JoinAll waits for all of them.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
        => await JoinAll(orders.AsReadOnly(), FilterCast(Network.Futures, CancelOrderAsync));

    /// <summary>
    /// The orders to cancel are taken from the cached Orders collection for that pair, not fetched
    /// from the exchange.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
        => await JoinAll(
            Orders.GetItems(currencyPair),
            FilterCast(Network.Futures, CancelOrderAsync));

    /// <summary>
    /// Algo, regular futures and spot cancel-all requests run concurrently, and none of them is
    /// limited to a symbol.
    /// </summary>
    public override async Task CancelAllOrders()
        => await Task.WhenAll(
                restClient.UsdFuturesApi.Trading.CancelAllAlgoOrderAsync(),
                restClient.UsdFuturesApi.Trading.CancelAllOrdersAsync(),
                restClient.SpotApi.Trading.CancelAllOrdersAsync());

    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        // Nothing is sent unless the cache holds a position for the pair.
        if (Positions.GetFirst(currencyPair) is null)
        {
            return;
        }

        _ = await restClient.UsdFuturesApi.Trading.ClosePositionAsync(currencyPair.Symbol, null);
    }

    /// <summary>
    /// Long 3 with side Long sends a Sell market order for 3, and short -3 sends a Buy for 3. The
    /// old entry price is kept for the protection orders placed later.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var lastPosition = Positions.GetFirst(currencyPair);
        if (lastPosition == null) return;

        var quantity = Math.Abs(lastPosition.Quantity);
        var averageOpenPrice = lastPosition.EntryPrice;
        var positionSideTask = restClient.UsdFuturesApi.CommonFuturesClient.GetPositionSideAsync(currencyPair.Symbol);
        var bracketsTask = restClient.UsdFuturesApi.Trading.GetBracketsAsync(currencyPair.Symbol);
        await Task.WhenAll(positionSideTask, bracketsTask);
        var positionSideResult = positionSideTask.Result;
        var bracketsResult = bracketsTask.Result;
        // If the position-side request fails, the position is treated as Long, which makes the
        // order side Sell.
        var positionSide = positionSideResult.Success ? TradeMapper.ToCommon(positionSideResult.Data) : CommonPositionSide.Long;
        var symbolBracket = bracketsResult.Success ? bracketsResult.Data.First() : null;
        // Leverage is the highest initial leverage across the first bracket set returned. A failed
        // brackets request gives -1.
        var leverage = symbolBracket == null ? -1 : symbolBracket.Brackets.Max(x => x.InitialLeverage);
        var orderSide = positionSide == CommonPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        await PlaceMarketOrderAsync(
            currencyPair,
            quantity,
            orderSide);

        // Values of 1 or less, including the -1 fallback, skip the leverage change. Only a failed
        // change leads to the second, reduce-only market order on the same side.
        if (leverage > 1 &&
            !(await restClient.UsdFuturesApi.Trading.ChangeInitialLeverageAsync(currencyPair.Symbol, leverage)).Success)
        {
            await PlaceMarketOrderAsync(
                currencyPair,
                quantity,
                orderSide,
                true);
        }

        // Positions is read again after the orders. If no position is cached for the pair, no
        // protection orders are restored.
        Position? newPosition = Positions.GetFirst(currencyPair);
        if (newPosition == null)
            return;

        await RestoreProtectionOrdersAsync(currencyPair, newPosition, averageOpenPrice, false);
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        // Out-of-range values are logged and dropped, and no request is sent.
        if (leverage < MIN_LEVERAGE || leverage > MAX_LEVERAGE)
        {
            Logger.LogWarning("Leverage {leverage} is out of range for {currencyPair}", leverage, currencyPair);
            return;
        }

        _ = await restClient.UsdFuturesApi.Trading.ChangeInitialLeverageAsync(currencyPair.Symbol, leverage);
    }

    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        var lastPosition = Positions.GetFirst(currencyPair);
        // A stop-loss or take-profit is placed only for a Binance pair that has a non-zero last
        // position and whose symbol resolves to a cached pair.
        if (lastPosition == null ||
               currencyPair.ExchangeType != CommonExchangeType.Binance ||
               ExchangeInfoService.GetCurrencyPair(currencyPair.Symbol, ExchangeType, currencyPair.MarketType) is null ||
               lastPosition.Quantity == 0)
        {
            return;
        }

        // The request is delegated with the cached position so the orders are sized from it.
        // bestBidPrice and bestAskPrice are not passed on.
        await PlaceStopLossTakeProfitOrdersAsync(
            currencyPair,
            lastPosition,
            targetPrice,
            shouldReopen);
    }

    public override async Task PlaceOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal orderPrice,
        decimal marketPrice,
        bool? reduceOnly = null,
        bool forceMarketOrder = false)
    {
        var side = operationType == TradingOperationType.Sell ? OrderSide.Sell : OrderSide.Buy;
        // A quote amount is turned into lots at the order price (the market price for a market
        // order) and floored to the lot step, as the other exchanges size their orders.
        var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice,
            marketPrice, forceMarketOrder);

        // A price within 0.01% of the market goes out as a market order. With market 50000, a
        // price of 50004 gives 0.008 (market), while 50010 gives 0.02 (limit). When
        // forceMarketOrder is false, a marketPrice of zero throws DivideByZeroException.
        if (forceMarketOrder || Math.Abs(orderPrice - marketPrice) / marketPrice * 100 < 0.01m)
            await PlaceMarketOrderAsync(currencyPair, quantity, side, reduceOnly);
        else
            await PlaceLimitOrderAsync(currencyPair, quantity, orderPrice, side, reduceOnly);
    }

    private async Task PlaceMarketOrderAsync(
        CurrencyPair currencyPair,
        decimal quantity,
        OrderSide side,
        bool? reduceOnly = null)
    {
        // Market orders are sent good-till-cancelled with reduceOnly passed through. The result is
        // discarded, so a rejected order is not reported to the caller.
        _ = await restClient.UsdFuturesApi.Trading
            .PlaceOrderAsync(currencyPair.Symbol, side, FuturesOrderType.Market, quantity,
            timeInForce: TimeInForce.GoodTillCanceled,
            reduceOnly: reduceOnly);
    }

    private async Task PlaceLimitOrderAsync(
        CurrencyPair currencyPair,
        decimal quantity,
        decimal price,
        OrderSide side,
        bool? reduceOnly = null)
    {
        // Limit orders pass no time-in-force, so the client library's default applies.
        _ = await restClient.UsdFuturesApi.Trading.PlaceOrderAsync(
            currencyPair.Symbol, side, FuturesOrderType.Limit, quantity, price: price, reduceOnly: reduceOnly);
    }

    public override async Task PlaceStopOrder(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal stopPrice,
        decimal marketPrice,
        bool isLimit,
        decimal percentRange)
    {
        // The stop order is placed as a ranged stop using percentRange.
        await PlaceRangedStopOrderAsync(
            currencyPair,
            unitType,
            operationType,
            orderQuantity,
            stopPrice,
            marketPrice,
            percentRange);
    }

    public override async Task PlaceTrailingStopOrder(
        CurrencyPair currencyPair,
        decimal callbackRatePercent,
        decimal bestBidPrice,
        decimal bestAskPrice,
        decimal? activationPrice = null)
    {
        // The trailing stop is placed entirely by the base class implementation.
        await base.PlaceTrailingStopOrder(currencyPair, callbackRatePercent, bestBidPrice, bestAskPrice, activationPrice);
    }
}
