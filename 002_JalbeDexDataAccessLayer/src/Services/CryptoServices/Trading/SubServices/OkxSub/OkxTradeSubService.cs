/*
 * Connects the app's trading layer to the OKX exchange through an API-key REST client for one
 * account. On initialization it clears state, creates the clients, loads balances, open orders,
 * conditional orders and swap positions into the base class's shared Assets, Orders and Positions
 * collections, and starts subscriptions. The public overrides then place, cancel, close, reverse
 * and protect positions. Each successful exchange response is mirrored into the local collections
 * through TradeSubServiceOperationsHelper, and each failed response is shown through the
 * notification manager. InitializeService must run before any request method, because it is the
 * only place the clients are assigned.
 */
using CryptoExchange.Net.Objects;
using OKX.Net.Enums;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Clients;
using OKX.Net.Objects.Trade;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using Microsoft.Extensions.Logging;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.OkxSub;

public class OkxTradeSubService : TradeSubServiceBase
{
    private readonly ExchangeEnvironment exchangeEnvironment;
    /// <summary>
    /// Assigned only in InitializeService; until a usable API key exists this stays null, so any
    /// request method called earlier would dereference null.
    /// </summary>
    private IOKXRestClient restClient = null!;
    private IOKXSocketClient socketClient = null!;

    protected override CommonExchangeType ExchangeType => CommonExchangeType.OKX;

    protected override ExchangeEnvironment SpecialEnvironment => this.exchangeEnvironment;

    public OkxTradeSubService(OkxSubscriptionManager okxSubscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        DataAccessLayer.Services.CryptoServices.Provider.ECC ecc,
        ExchangeInfoService exchangeInfoService, SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater, ExchangeWarmUpService exchangeWarmUpService,
        Common.ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager, ILogger<OkxTradeSubService> logger) : base(okxSubscriptionManager,
        tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService, priceUpdater, exchangeWarmUpService,
        connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager, logger)
    {
    }

    #region UpdateMethods

    private async Task UpdateAssetsCollectionAsync()
    {
        // Reads the unified account balance and converts each currency detail into an Asset under
        // the OKX futures account key; a failed call throws through ThrowIfNotSuccess before
        // anything is added.
        var acctBal = await restClient.UnifiedApi.Account.GetAccountBalanceAsync();
        ExchangeException.ThrowIfNotSuccess(acctBal);

        // USDT and USDC are always kept, even at zero, while every other currency is kept only
        // when its available balance is present and non-zero. Wallet balance is available plus
        // frozen, so 10 available and 2.5 frozen gives 12.5, with missing values counted as 0.
        // ToDictionary throws if the exchange reports the same currency twice.
        var assets = acctBal.Data.Details
            .Where(d => d.Asset.Equals(TradingConstants.DefaultReferenceAssets.Usdt) || d.Asset.Equals(TradingConstants.DefaultReferenceAssets.Usdc) ||
                        (d.AvailableBalance.HasValue && d.AvailableBalance.Value != 0))
            .ToDictionary(d => new AssetKey(CommonExchangeType.OKX, CommonAccountType.Futures, d.Asset),
                d => new Asset
                {
                    ExchangeType = CommonExchangeType.OKX,
                    AccountType = CommonAccountType.Futures,
                    AssetName = d.Asset,
                    AvailableBalance = d.AvailableBalance ?? 0,
                    UnrealizedPnl = d.UnrealizedProfitAndLoss ?? 0,
                    WalletBalance = (d.AvailableBalance ?? 0) + (d.FrozenBalance ?? 0),
                });

        foreach (var asset in assets)
        {
            // Nothing is added until the whole dictionary is built, so a throw in the query leaves
            // Assets untouched by this call.
            Assets.Add(asset.Key, asset.Value);
        }
    }


    private async Task UpdatePositionsFuturesCollectionAsync()
    {
        // Loads only perpetual swap positions and attaches each one to the matching futures
        // CurrencyPair known to ExchangeInfoService.
        var posData = await restClient.UnifiedApi.Account.GetPositionsAsync(InstrumentType.Swap);
        ExchangeException.ThrowIfNotSuccess(posData);
        var exchangeCps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.OKX);

        // A position whose symbol has no futures pair in the exchange info makes the lookup throw
        // InvalidOperationException, which fails the whole load rather than skipping that
        // position.
        var positions = posData.Data
            .GroupBy(x => exchangeCps.FirstOrDefault(cp => cp.MarketType == MarketType.Futures && cp.Symbol.Equals(x.Symbol)) ??
                          throw new InvalidOperationException())
            .ToDictionary(x => x.Key,
                x => new EnhancedObservableCollection<Position>(x.Select(y => TradeMapper.ToCommon(x.Key, y))));

        foreach (var position in positions)
        {
            Positions.AddRange(position.Value);

            // The returned task is not awaited, so price updating for each pair runs on without
            // holding up this loop.
            PriceUpdater.BeginUpdatingAsync(position.Key);
        }
    }

    private async Task UpdateOrdersSpotCollectionAsync()
    {
        // Same pattern as the futures variant, but for spot-instrument orders matched against spot
        // pairs only.
        var osR = await restClient.UnifiedApi.Trading.GetOrdersAsync(InstrumentType.Spot);
        ExchangeException.ThrowIfNotSuccess(osR);
        var exchangeCps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.OKX);

        var orders = osR.Data
            .GroupBy(x => exchangeCps.FirstOrDefault(cp => cp.MarketType == MarketType.Spot && cp.Symbol.Equals(x.Symbol)) ??
                          throw new InvalidOperationException())
            .ToDictionary(x => x.Key,
                x => new EnhancedObservableCollection<Order>(x.Select(y => TradeMapper.ToCommon(x.Key, y))));

        foreach (var order in orders)
        {
            Orders.AddRange(order.Value);
        }
    }

    private async Task UpdateOrdersFuturesCollectionAsync()
    {
        // Regular swap orders; conditional orders are loaded separately by
        // UpdateAlgoOrdersFuturesCollectionAsync.
        var osR = await restClient.UnifiedApi.Trading.GetOrdersAsync(InstrumentType.Swap);
        ExchangeException.ThrowIfNotSuccess(osR);
        var exchangeCps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.OKX);

        var orders = osR.Data
            .GroupBy(x => exchangeCps.FirstOrDefault(cp => cp.MarketType == MarketType.Futures && cp.Symbol.Equals(x.Symbol)) ??
                          throw new InvalidOperationException())
            .ToDictionary(x => x.Key,
                x => new EnhancedObservableCollection<Order>(x.Select(y => TradeMapper.ToCommon(x.Key, y))));

        foreach (var order in orders)
        {
            Orders.AddRange(order.Value);
        }
    }

    private async Task UpdateAlgoOrdersFuturesCollectionAsync()
    {
        // Conditional algo orders can belong to either market, so the pair lookup takes its market
        // type from each order's instrument type.
        var osR = await restClient.UnifiedApi.Trading.GetAlgoOrderListAsync(AlgoOrderType.Conditional);
        ExchangeException.ThrowIfNotSuccess(osR);
        var exchangeCps = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.OKX);

        var orders = osR.Data
            .GroupBy(x => exchangeCps.FirstOrDefault(cp =>
                              cp.MarketType == (x.InstrumentType is InstrumentType.Spot or InstrumentType.Margin
                                  ? MarketType.Spot
                                  : MarketType.Futures) && cp.Symbol.Equals(x.Symbol)) ??
                          throw new InvalidOperationException())
            .ToDictionary(x => x.Key,
                x => new EnhancedObservableCollection<Order>(x.Select(y => TradeMapper.ToCommon(x.Key, y))));

        foreach (var order in orders)
        {
            Orders.AddRange(order.Value);
        }
    }

    #endregion UpdateMethods

    #region RequestMethods

    protected override async Task InitializeService(CancellationToken ct)
    {
        // Clearing first keeps data from a previous key or environment out of the collections that
        // are about to be refilled.
        await CleanAsync();

        var apiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.OKX);

        // With no active OKX key the service stays without clients and empty collections; this is
        // not treated as an error.
        if (apiKey is null)
        {
            return;
        }

        (restClient, socketClient) = ECC.OKX(ExchangeClientVariant.ApiKey, apiKey.Environment);

        // The five loads start without awaiting, so they run concurrently, and all of them add to
        // the shared base-class collections.
        var assetsTask = UpdateAssetsCollectionAsync();

        var spotOrdersTask = UpdateOrdersSpotCollectionAsync();

        var algoOrdersTask = UpdateAlgoOrdersFuturesCollectionAsync();

        var futuresOrdersTask = UpdateOrdersFuturesCollectionAsync();

        var positionsTask = UpdatePositionsFuturesCollectionAsync();

        // Subscriptions start while the REST loads are still in flight and use the same
        // environment as the key.
        await SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);

        // Any loader exception surfaces here, after subscriptions have already been started.
        await Task.WhenAll(assetsTask, spotOrdersTask, algoOrdersTask, futuresOrdersTask, positionsTask);
    }

    /// <summary>
    /// Limit orders are cancelled through the regular endpoint and every other type is treated as
    /// an algo order. The local order is removed only when the helper sees a successful response.
    /// </summary>
    private async Task CancelOrder(Order order)
    {
        var currentCp = order.CurrencyPair;

        if (order.Type == CommonOrderType.Limit)
        {
            // long.Parse throws FormatException if a limit order's Id is not a plain integer.
            var response = await restClient.UnifiedApi.Trading.CancelOrderAsync(order.CurrencyPair.Symbol, long.Parse(order.Id));

            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currentCp, response);
        }
        else
        {
            var response = await restClient.UnifiedApi.Trading.CancelAlgoOrderAsync([
                new OKXAlgoOrderRequest
                {
                    AlgoOrderId = order.Id,
                    Symbol = order.CurrencyPair.Symbol
                }]);

            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currentCp, response);
        }
    }

    /// <summary>
    /// Batch cancel for orders that all belong to currencyPair: every removal uses that pair, not
    /// each order's own CurrencyPair.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        var currentCp = currencyPair;

        #region BatchApi

        if (orders.Count == 0)
        {
            return;
        }

        // Both sequences are lazy and are enumerated only once each by Chunk below.
        var normalOrders = orders.Where(x => x.Type == CommonOrderType.Limit);
        var algoOrders = orders.Where(x => x.Type != CommonOrderType.Limit);

        List<Error> errors = [];


        // Regular orders go out in batches of at most 20. For example, 45 limit orders make three
        // requests of 20, 20 and 5. Each successful batch removes exactly its own orders locally,
        // and a failed batch leaves them in place.
        foreach (var item in normalOrders.Chunk(20))
        {
            var response =
                await restClient.UnifiedApi.Trading.CancelMultipleOrdersAsync(
                    item.Select(x => new OKXOrderCancelRequest { Symbol = x.CurrencyPair.Symbol, OrderId = x.Id }));

            if (!response.Success)
            {
                errors.Add(response.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryRemoveOrders(item.ToList(), currentCp);
            }
        }

        // Algo orders are batched in groups of at most 10, independently of the regular batches,
        // so one side can succeed while the other fails.
        foreach (var item in algoOrders.Chunk(10))
        {
            var response =
                await restClient.UnifiedApi.Trading.CancelAlgoOrderAsync(item.Select(x => new OKXAlgoOrderRequest
                    { AlgoOrderId = x.Id, Symbol = x.CurrencyPair.Symbol }));

            if (!response.Success)
            {
                errors.Add(response.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryRemoveOrders(item.ToList(), currentCp);
            }
        }

        // The break means only the first collected error is shown, even when several batches
        // failed.
        foreach (var error in errors)
        {
            NotificationManager.ShowNotification(error);
            break;
        }

        #endregion
    }

    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        // Uses the local snapshot of orders for this pair, so orders the collection does not hold
        // are not cancelled.
        var orders = Orders.GetItems(currencyPair);

        await CancelOrders(currencyPair, orders.ToList());
    }

    public override async Task CancelAllOrders()
    {
        // ToList copies the matching orders first, so CancelOrder can remove items from Orders
        // without disturbing this loop. Orders are cancelled one request at a time.
        foreach (var order in Orders.GetItems(x => x.CurrencyPair.ExchangeType == CommonExchangeType.OKX).ToList())
        {
            await CancelOrder(order);
        }
    }

    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        // Closes with a market order on the opposite side for the absolute quantity, flagged
        // reduce-only. A short of -5 lots becomes a buy of 5.
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(TradingConstants.PositionStrings.ClosePositionErrorDefaultTitle,
                TradingConstants.PositionStrings.NoPositionToClose);

            return;
        }

        var positionQuantity = Math.Abs(position.Quantity);
        await PlaceOrderInternal(currencyPair, positionQuantity,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy,
            TradingUnitType.Lot, currencyPair.MarketPrice, true);
    }

    /// <summary>
    /// Flips the position with one market order of twice its size on the opposite side, without
    /// reduce-only. A long of 3 lots becomes a sell of 6: 3 close the long and 3 open a short.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(TradingConstants.PositionStrings.ClosePositionErrorDefaultTitle,
                TradingConstants.PositionStrings.NoPositionToClose);

            return;
        }

        var quantity = Math.Abs(position.Quantity) * 2;

        await PlaceOrderInternal(currencyPair, quantity,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy,
            TradingUnitType.Lot, currencyPair.MarketPrice);
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        // Only futures pairs are sent to the exchange, always in cross margin mode; calls for spot
        // pairs return without doing anything.
        if (currencyPair.MarketType == MarketType.Futures)
        {
            var response =
                await restClient.UnifiedApi.Account.SetLeverageAsync(leverage, MarginMode.Cross,
                    null, currencyPair.Symbol);

            if (!response.Success)
            {
                NotificationManager.ShowNotification(response.Error);
                return;
            }

            // The local leverage changes only after the exchange accepts the new value, so a
            // failure leaves the old value.
            currencyPair.Leverage = leverage;
        }
    }

    /// <summary>
    /// Chooses between take-profit and stop-loss by where targetPrice sits relative to the current
    /// spread and the position's side.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position is null)
        {
            NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                TradingConstants.PositionStrings.NoActivePositionOnThisSymbol);

            return;
        }

        switch (position.RealPositionSide)
        {
            // With bid 99 and ask 101 on a long: a target of 105 is above the ask and places a
            // take-profit, 95 is below the bid and places a stop-loss, and anything from 99 to 101
            // inclusive only shows a warning.
            case RealPositionSide.Long:
                if (targetPrice > bestAskPrice)
                {
                    await PlaceTakeProfitOrder(currencyPair, position, targetPrice, shouldReopen);
                }
                else if (targetPrice < bestBidPrice)
                {
                    await PlaceStopLossOrder(currencyPair, position, targetPrice, shouldReopen);
                }
                else
                {
                    NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                        TradingConstants.PositionStrings.PriceEqualToMarketUseTrailingStopLoss,
                        NotificationType.Warning);
                }

                break;
            // Mirror of the long case: below the bid is profit for a short and above the ask is
            // loss.
            case RealPositionSide.Short:
                if (targetPrice < bestBidPrice)
                {
                    await PlaceTakeProfitOrder(currencyPair, position, targetPrice, shouldReopen);
                }
                else if (targetPrice > bestAskPrice)
                {
                    await PlaceStopLossOrder(currencyPair, position, targetPrice, shouldReopen);
                }
                else
                {
                    NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                        TradingConstants.PositionStrings.PriceEqualToMarketUseTrailingStopLoss,
                        NotificationType.Warning);
                }


                break;
            // Any other side value, including one with no direction, also shows the warning.
            default:
                NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                    TradingConstants.PositionStrings.PriceEqualToMarketUseTrailingStopLoss,
                    NotificationType.Warning);
                break;
        }
    }

    /// <summary>
    /// Places a conditional mark-price algo order on the side opposite the position, with
    /// triggerPrice passed twice.
    /// </summary>
    private async Task PlaceTakeProfitOrder(CurrencyPair currencyPair, Position position, decimal triggerPrice,
        bool shouldReopen)
    {
        // Only the first existing take-profit for the pair is looked up. With shouldReopen it is
        // cancelled before the new one is placed, and without it the new order is added next to
        // the old one.
        var order = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.TakeProfitMarket);

        if (shouldReopen && order is not null)
        {
            await CancelOrder(order);
        }

        var orderSide = position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Spot sends the full absolute position quantity together with the upper-cased base
            // asset name.
            var tpOrderResponse = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
                TradeMode.Cross,
                orderSide,
                AlgoOrderType.Conditional,
                Math.Abs(position.Quantity),
                currencyPair.BaseAsset.ToUpper(),
                null,
                null,
                null,
                AlgoPriceType.Mark,
                triggerPrice,
                triggerPrice);

            if (!tpOrderResponse.Success)
            {
                NotificationManager.ShowNotification(tpOrderResponse.Error);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(tpOrderResponse, currencyPair);
        }
        else
        {
            // Futures converts the position quantity to contracts by dividing by
            // ContractMultiplier, so 50 units with a multiplier of 10 sends 5, and it names the
            // position side explicitly.
            var response = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
                TradeMode.Cross,
                orderSide,
                AlgoOrderType.Conditional,
                Math.Abs(position.Quantity) / currencyPair.ContractMultiplier,
                null,
                null,
                position.RealPositionSide == RealPositionSide.Short ? PositionSide.Short : PositionSide.Long,
                null,
                AlgoPriceType.Mark,
                triggerPrice,
                triggerPrice);

            if (!response.Success)
            {
                NotificationManager.ShowNotification(response.Error);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
        }
    }

    /// <summary>
    /// Same flow as PlaceTakeProfitOrder, but it targets StopLossMarket orders and passes the
    /// mark-price trio three arguments later in the client call's parameter list.
    /// </summary>
    private async Task PlaceStopLossOrder(CurrencyPair currencyPair, Position position, decimal triggerPrice,
        bool shouldReopen)
    {
        // As with take-profit, only the first stop-loss found is cancelled when shouldReopen is
        // set.
        var order = Orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.StopLossMarket);

        if (shouldReopen && order is not null)
        {
            await CancelOrder(order);
        }

        var orderSide = position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            var slOrderResponse = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
                TradeMode.Cross,
                orderSide,
                AlgoOrderType.Conditional,
                Math.Abs(position.Quantity),
                currencyPair.BaseAsset.ToUpper(),
                null,
                null,
                null,
                null,
                null,
                null,
                AlgoPriceType.Mark,
                triggerPrice,
                triggerPrice);

            if (!slOrderResponse.Success)
            {
                NotificationManager.ShowNotification(slOrderResponse.Error);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(slOrderResponse, currencyPair);
        }
        else
        {
            var response = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
                TradeMode.Cross,
                orderSide,
                AlgoOrderType.Conditional,
                Math.Abs(position.Quantity) / currencyPair.ContractMultiplier,
                null,
                null,
                position.RealPositionSide == RealPositionSide.Short ? PositionSide.Short : PositionSide.Long,
                null,
                null,
                null,
                null,
                AlgoPriceType.Mark,
                triggerPrice,
                triggerPrice);

            if (!response.Success)
            {
                NotificationManager.ShowNotification(response.Error);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
        }
    }

    /// <summary>
    /// The casts to OrderSide rely on TradingOperationType and OrderSide sharing numeric values for
    /// buy and sell.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        // A forced market order skips the limit-quantity conversion here; the market overload does
        // its own conversion.
        if (forceMarketOrder)
        {
            await PlaceOrderInternal(currencyPair, orderQuantity, (OrderSide)operationType, unitType,
                marketPrice, reduceOnly);
            return;
        }

        // Limit orders divide by ContractMultiplier before ExchangeUtils converts to lots, passing
        // forceMarketOrder, which is always false on this path.
        orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType,
            orderQuantity / currencyPair.ContractMultiplier, orderPrice, marketPrice, forceMarketOrder);

        await PlaceOrderInternal(currencyPair, orderQuantity, orderPrice, (OrderSide)operationType, reduceOnly);
    }

    /// <summary>
    /// Market-order path used by PlaceOrder, ClosePosition and ReversePosition.
    /// </summary>
    private async Task PlaceOrderInternal(CurrencyPair currencyPair, decimal orderQuantity, OrderSide orderSide,
        TradingUnitType unitType, decimal marketPrice, bool? reduceOnly = null)
    {
        // A spot buy in lots is converted to a quote amount using the pair's own MarketPrice, not
        // the marketPrice argument: 0.5 lots at 60000 sends 30000. A spot buy in any other unit is
        // sent unchanged.
        if (currencyPair.MarketType == MarketType.Spot && orderSide == OrderSide.Buy)
        {
            if (unitType == TradingUnitType.Lot)
            {
                orderQuantity *= currencyPair.MarketPrice;
            }
        }
        else
        {
            // All other cases, spot sells and every futures order, go through the
            // contract-multiplier division and the lot conversion, with the market price used as
            // both order and market price.
            orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, (TradingOperationType)orderSide, unitType,
                orderQuantity / currencyPair.ContractMultiplier, marketPrice, marketPrice, true);
        }

        var response = await restClient.UnifiedApi.Trading.PlaceOrderAsync(
            currencyPair.Symbol,
            orderSide,
            OKX.Net.Enums.OrderType.Market,
            orderQuantity,
            tradeMode: currencyPair.MarketType != MarketType.Spot ? TradeMode.Cross : null,
            reduceOnly: currencyPair.MarketType != MarketType.Spot ? reduceOnly : null);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }

    /// <summary>
    /// Limit-order path that sends the quantity and price as given, so the caller must have already
    /// converted to exchange units.
    /// </summary>
    private async Task PlaceOrderInternal(CurrencyPair currencyPair, decimal orderQuantity, decimal orderPrice,
        OrderSide orderSide, bool? reduceOnly = null)
    {
        var response = await restClient.UnifiedApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
            orderSide,
            global::OKX.Net.Enums.OrderType.Limit,
            orderQuantity,
            orderPrice,
            tradeMode: currencyPair.MarketType != MarketType.Spot ? TradeMode.Cross : null,
            reduceOnly: currencyPair.MarketType != MarketType.Spot ? reduceOnly : null);

        if (!response.Success)
        {
            NotificationManager.ShowNotification(response.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(response, currencyPair);
    }

    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        if (isLimit)
        {
            // Non-lot quantities become lots by dividing by marketPrice and rounding to the pair's
            // lot precision: 100 in quote at a price of 25 gives 4.
            orderQuantity = unitType == TradingUnitType.Lot
                ? orderQuantity
                : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

            await PlaceStopLimitOrderInternal(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice,
                percentRange);
            return;
        }

        // Same conversion as the limit branch, repeated for the market stop path.
        orderQuantity = unitType == TradingUnitType.Lot
            ? orderQuantity
            : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

        await PlaceStopMarketOrderInternal(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice);
    }

    private async Task PlaceStopLimitOrderInternal(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice,
        decimal percentRange)
    {
        var orderSide = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // percentRange is a percentage of stopPrice. With stopPrice 100 and percentRange 2,
        // priceDiff is 2, and the trigger is 98 for a buy and 102 for a sell before rounding to a
        // precision derived from stopPrice.
        var priceDiff = stopPrice * percentRange / 100;
        var triggerPrice = stopPrice + (operationType == TradingOperationType.Buy ? -priceDiff : priceDiff);
        triggerPrice = Math.Round(triggerPrice, TradeUtilities.GetPrecisionFraction(stopPrice));
        var stopSideEnabled = true;

        // With a positive percentRange the buy trigger is always below the stop and the sell
        // trigger above it, so stopSideEnabled stays true. A zero or negative range turns it off.
        switch (operationType)
        {
            case TradingOperationType.Buy:
                if (stopPrice <= triggerPrice)
                {
                    stopSideEnabled = false;
                }

                break;
            case TradingOperationType.Sell:
                if (stopPrice >= triggerPrice)
                {
                    stopSideEnabled = false;
                }

                break;
        }

        // The mark price type and stopPrice go into the first trio of price arguments when
        // stopSideEnabled is true, and into the second trio otherwise. The computed triggerPrice
        // is always the final argument, and the quantity is divided by ContractMultiplier.
        var orderResponse = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
            TradeMode.Cross,
            orderSide,
            AlgoOrderType.Conditional,
            orderQuantity / currencyPair.ContractMultiplier,
            null,
            null,
            null,
            null,
            stopSideEnabled ? AlgoPriceType.Mark : null,
            stopSideEnabled ? stopPrice : null,
            stopSideEnabled ? stopPrice : null,
            stopSideEnabled ? null : AlgoPriceType.Mark,
            stopSideEnabled ? null : stopPrice,
            stopSideEnabled ? null : stopPrice,
            null,
            triggerPrice);

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    /// <summary>
    /// Market stop variant: the side of the price trio is chosen by comparing stopPrice with
    /// marketPrice rather than with a computed trigger.
    /// </summary>
    private async Task PlaceStopMarketOrderInternal(CurrencyPair currencyPair,
        TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity,
        decimal stopPrice, decimal marketPrice)
    {
        var orderSide = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
        var stopSideEnabled = true;

        switch (operationType)
        {
            // A buy stop above the market keeps the first trio, and one at or below the market
            // uses the second. Sells are the reverse, with equality also switching to the second
            // trio.
            case TradingOperationType.Buy:
                if (stopPrice <= marketPrice)
                {
                    stopSideEnabled = false;
                }

                break;
            case TradingOperationType.Sell:
                if (stopPrice >= marketPrice)
                {
                    stopSideEnabled = false;
                }

                break;
        }

        // Same argument layout as the stop-limit call, except that marketPrice, not a computed
        // trigger, is the final argument.
        var orderResponse = await restClient.UnifiedApi.Trading.PlaceAlgoOrderAsync(currencyPair.Symbol,
            TradeMode.Cross,
            orderSide,
            AlgoOrderType.Conditional,
            orderQuantity / currencyPair.ContractMultiplier,
            null,
            null,
            null,
            null,
            stopSideEnabled ? AlgoPriceType.Mark : null,
            stopSideEnabled ? stopPrice : null,
            stopSideEnabled ? stopPrice : null,
            stopSideEnabled ? null : AlgoPriceType.Mark,
            stopSideEnabled ? null : stopPrice,
            stopSideEnabled ? null : stopPrice,
            null,
            marketPrice);

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    #endregion RequestMethods
}
