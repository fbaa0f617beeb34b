/*
 * Connects the trading layer to Kucoin's spot and futures REST APIs through the Kucoin.Net
 * clients. It loads balances, open orders, untriggered stop orders and positions into the Assets,
 * Orders and Positions collections inherited from TradeSubServiceBase. It also sends order
 * placement, cancellation, leverage and position commands. InitializeService must run first,
 * because it assigns the REST client the request methods call and starts the six loaders alongside
 * the subscription manager. Each command picks the spot or futures endpoint from the pair's
 * MarketType; successful placements go to TradeSubServiceOperationsHelper and command failures are
 * shown as notifications rather than thrown.
 */
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using RealPositionSide = JalbeDex.ApplicationCore.Primitives.Models.Trading.RealPositionSide;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;

public class KucoinTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// Identifies this service as Kucoin; RefreshLeverageAsync uses it to look up the active API
    /// key, and the stop-loss error notice names it.
    /// </summary>
    protected override CommonExchangeType ExchangeType => CommonExchangeType.Kucoin;
    protected override ExchangeEnvironment? SpecialEnvironment => specialEnvironment;

    private readonly ExchangeEnvironment specialEnvironment;

    /// <summary>
    /// Assigned together with socketClient in InitializeService for the active key's environment.
    /// Until then the null-forgiving default stands, so the request methods rely on initialization
    /// having run with a key.
    /// </summary>
    private IKucoinRestClient restClient = null!;
    private IKucoinSocketClient socketClient = null!;

    public KucoinTradeSubService(KucoinSubscriptionManager kucoinSubscriptionManager,
        TradingInformationContainer tradingInformationContainer, ECC ecc, ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService, PriceUpdater priceUpdater, ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper, IHandlingNotificationManager notificationManager,
        ILogger<KucoinTradeSubService> logger)
        : base(kucoinSubscriptionManager, tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService,
            priceUpdater, exchangeWarmUpService, connectionsConfigurationService, tradeSubServiceOperationsHelper,
            notificationManager, logger)
    {
    }

    protected override async Task InitializeService(CancellationToken ct)
    {
        // Base cleanup runs before any loading, so it cannot clear data that the loaders below
        // add.
        await CleanAsync();

        var activeApiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.Kucoin);

        // Without an active Kucoin key nothing is loaded and the clients are not assigned.
        if (activeApiKey != null)
        {
            (restClient, socketClient) = ECC.Kucoin(ExchangeClientVariant.ApiKey, activeApiKey.Environment);

            // The six loaders start without being awaited, so their REST calls run concurrently
            // with each other and with the subscription start below. Spot and futures balances
            // both go into Assets and the three order loaders all add to Orders, so those
            // collections receive concurrent additions.
            var accountsTask = ProcessAccountsAsync();
            var assetsTask = ProcessAssetsAsync();
            var ordersTask = ProcessOrdersAsync();
            var futuresOrdersTask = ProcessFuturesOrdersAsync();
            var stopOrdersTask = ProcessStopOrdersAsync();
            var positionsTask = ProcessPositionsAsync();

            await SubscriptionManager.StartSubscriptionsAsync(activeApiKey.Environment);

            // Awaiting all six rethrows the first loader exception, such as a failed response or
            // an unmatched symbol, after the subscriptions have already been started.
            await Task.WhenAll(
                accountsTask,
                assetsTask,
                ordersTask,
                futuresOrdersTask,
                stopOrdersTask,
                positionsTask
            );
        }
    }

    /// <summary>
    /// Loads spot balances of the trade account type. USDT and USDC are always kept, even at zero;
    /// any other asset is kept only if its total or available amount is nonzero, so an asset with
    /// total 0 and available 0 is dropped. Spot balances carry no unrealized PnL, so it is set to
    /// zero.
    /// </summary>
    private async Task ProcessAssetsAsync()
    {
        var accountsResult = await restClient.SpotApi.Account.GetAccountsAsync(null, AccountType.Trade);

        // A failed response throws here, which fails InitializeService through Task.WhenAll; the
        // other loaders check their responses the same way.
        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfNotSuccess(accountsResult);

        var assets = accountsResult.Data
            .Where(m => Str.Equals(m.Asset, StableCoin.USD_T) || Str.Equals(m.Asset, StableCoin.USD_C) || m.Total != decimal.Zero || m.Available != decimal.Zero)
            .ToDictionary(m => new AssetKey(CommonExchangeType.Kucoin, CommonAccountType.Spot, m.Asset), m => new Asset
            {
                ExchangeType = CommonExchangeType.Kucoin,
                AccountType = CommonAccountType.Spot,
                AssetName = m.Asset,
                AvailableBalance = m.Available,
                UnrealizedPnl = decimal.Zero,
                WalletBalance = m.Total
            });

        foreach (var (key, value) in assets)
        {
            Assets.Add(key, value);
        }
    }

    /// <summary>
    /// Loads active spot orders. Each order is matched to the spot pair with the same symbol,
    /// grouped per pair and mapped with TradeMapper, then each group is added to the shared Orders
    /// collection.
    /// </summary>
    private async Task ProcessOrdersAsync()
    {
        var ordersResult = await restClient.SpotApi.Trading.GetOrdersAsync(status: OrderStatus.Active);

        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfNotSuccess(ordersResult);

        var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Kucoin);

        // An order whose symbol has no spot pair among the known Kucoin pairs throws
        // NotImplementedException, so one unknown symbol fails the whole load.
        var orders = ordersResult.Data.Items.GroupBy(x =>
                currencyPairs.FirstOrDefault(p => p.MarketType == MarketType.Spot && Str.Equals(p.Symbol, x.Symbol)) ??
                throw new NotImplementedException())
            .ToDictionary(x => x.Key, x => new EnhancedObservableCollection<Order>(x.Select(o => TradeMapper.ToCommon(x.Key, o))));

        foreach (var (key, value) in orders)
        {
            Orders.AddRange(value);
        }
    }

    /// <summary>
    /// Same flow as the spot loader, but for active futures orders matched against futures pairs
    /// only.
    /// </summary>
    private async Task ProcessFuturesOrdersAsync()
    {
        var ordersResult = await restClient.FuturesApi.Trading.GetOrdersAsync(status: OrderStatus.Active);

        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfNotSuccess(ordersResult);

        var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Kucoin);

        var orders = ordersResult.Data.Items.GroupBy(x =>
                currencyPairs.FirstOrDefault(p => p.MarketType == MarketType.Futures && Str.Equals(p.Symbol, x.Symbol)) ??
                throw new NotImplementedException())
            .ToDictionary(x => x.Key, x => new EnhancedObservableCollection<Order>(x.Select(o => TradeMapper.ToCommon(x.Key, o))));

        foreach (var (key, value) in orders)
        {
            Orders.AddRange(value);
        }
    }

    /// <summary>
    /// Loads futures stop orders that have not triggered yet. They are matched to futures pairs and
    /// mapped like regular orders, so they end up in the same Orders collection.
    /// </summary>
    private async Task ProcessStopOrdersAsync()
    {
        var result = await restClient.FuturesApi.Trading.GetUntriggeredStopOrdersAsync();

        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfNotSuccess(result);

        var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Kucoin);

        var orders = result.Data.Items.GroupBy(x =>
                currencyPairs.FirstOrDefault(p => p.MarketType == MarketType.Futures && Str.Equals(p.Symbol, x.Symbol)) ??
                throw new NotImplementedException())
            .ToDictionary(x => x.Key, x => new EnhancedObservableCollection<Order>(x.Select(o => TradeMapper.ToCommon(x.Key, o))));

        foreach (var (key, value) in orders)
        {
            Orders.AddRange(value);
        }
    }

    /// <summary>
    /// Loads open futures positions, matched to futures pairs the same way, and starts price
    /// updates for every pair that holds a position.
    /// </summary>
    private async Task ProcessPositionsAsync()
    {
        var result = await restClient.FuturesApi.Account.GetPositionsAsync();

        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfNotSuccess(result);

        var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Kucoin);

        var positions = result.Data.GroupBy(x =>
                currencyPairs.FirstOrDefault(p => p.MarketType == MarketType.Futures && Str.Equals(p.Symbol, x.Symbol)) ??
                throw new NotImplementedException())
            .ToDictionary(x => x.Key, x => new EnhancedObservableCollection<Position>(x.Select(o => TradeMapper.ToCommon(x.Key, o))));

        foreach (var (key, value) in positions)
        {
            Positions.AddRange(value);
            // The returned task is not awaited, so the loop and InitializeService go on without
            // waiting for price updating to begin.
            PriceUpdater.BeginUpdatingAsync(key);
        }
    }

    /// <summary>
    /// Loads futures balances for three settlement currencies: the Kucoin-specific USDT symbol,
    /// USDC and USDT. The three requests run at once and their results are checked together.
    /// </summary>
    private async Task ProcessAccountsAsync()
    {
        var resultTask = restClient.FuturesApi.Account.GetAccountOverviewAsync(AvailableStableCoins.Upper.USD_T_Kucoin);
        var result2Task = restClient.FuturesApi.Account.GetAccountOverviewAsync(AvailableStableCoins.Upper.USD_C);
        var result3Task = restClient.FuturesApi.Account.GetAccountOverviewAsync(AvailableStableCoins.Upper.USD_T);

        await Task.WhenAll(resultTask, result2Task, result3Task);

        // Reading .Result does not block here, because Task.WhenAll has already completed all
        // three tasks.
        var result = resultTask.Result;
        var result2 = result2Task.Result;
        var result3 = result3Task.Result;

        // If any of the three responses failed, this throws and nothing from the successful ones
        // is added.
        JalbeDex.ApplicationCore.Exceptions.ExchangeException.ThrowIfAnyNotSuccess([result, result2, result3]);

        // Uses the same filter as spot: the two stablecoins are always kept, and other assets only
        // with nonzero equity or available balance. WalletBalance takes AccountEquity, and
        // UnrealizedPnl comes from the response instead of being zero as on spot.
        var assets = new[] { result.Data, result2.Data, result3.Data }
            .Where(m => Str.Equals(m.Asset, StableCoin.USD_C) || Str.Equals(m.Asset, StableCoin.USD_T) || m.AccountEquity != decimal.Zero || m.AvailableBalance != decimal.Zero)
            .ToDictionary(m => new AssetKey(CommonExchangeType.Kucoin, CommonAccountType.Futures, m.Asset), m => new Asset
            {
                ExchangeType = CommonExchangeType.Kucoin,
                AccountType = CommonAccountType.Futures,
                AssetName = m.Asset,
                AvailableBalance = m.AvailableBalance,
                UnrealizedPnl = m.UnrealizedPnl,
                WalletBalance = m.AccountEquity
            });

        foreach (var (key, value) in assets)
        {
            Assets.Add(key, value);
        }
    }

    /// <summary>
    /// Cancels one order on the endpoint matching its pair's market type. The response, success or
    /// not, is passed to the helper together with the order and its pair.
    /// </summary>
    private async Task CancelOrderAsync(Order order)
    {
        if (order.CurrencyPair.MarketType == MarketType.Spot)
        {
            var result = await restClient.SpotApi.Trading.CancelOrderAsync(order.Id);
            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, order.CurrencyPair, result);
        }
        else
        {
            var result = await restClient.FuturesApi.Trading.CancelOrderAsync(order.Id);
            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, order.CurrencyPair, result);
        }
    }

    /// <summary>
    /// Cancels the given orders concurrently, one request per order, each routed by the order's own
    /// pair. The list must not be null; an empty list sends nothing.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order>? orders)
    {
        if (orders!.Count != 0)
        {
            var tasks = new List<Task>();

            foreach (var order in orders)
            {
                tasks.Add(CancelOrderAsync(order));
            }

            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Cancels every order for one symbol. Spot needs one request; futures sends separate requests
    /// for regular and stop orders, one after the other, and reports an error only after both have
    /// run.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var cancelRes = await restClient.SpotApi.Trading
                .CancelAllOrdersAsync(currencyPair.Symbol);

            if (!cancelRes.Success)
                NotificationManager.ShowNotification(cancelRes.Error!);
        }
        else
        {
            var cancelRes = await restClient.FuturesApi.Trading
                .CancelAllOrdersAsync(currencyPair.Symbol);

            var cancelStopsRes = await restClient.FuturesApi.Trading
                .CancelAllStopOrdersAsync(currencyPair.Symbol);

            // When both futures requests fail, only the regular-order error is shown.
            if (!cancelRes.Success || !cancelStopsRes.Success)
                NotificationManager.ShowNotification(!cancelRes.Success ? cancelRes.Error! : cancelStopsRes.Error!);
        }
    }

    /// <summary>
    /// Cancels across all symbols, spot first. A spot failure is shown and returns, so futures
    /// orders are then not touched.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        var cancelResSpot = await restClient.SpotApi.Trading.CancelAllOrdersAsync();

        if (!cancelResSpot.Success)
        {
            NotificationManager.ShowNotification(cancelResSpot.Error!);

            return;
        }

        var cancelResFuture = await restClient.FuturesApi.Trading.CancelAllOrdersAsync();

        if (!cancelResFuture.Success)
            NotificationManager.ShowNotification(cancelResFuture.Error!);
    }

    /// <summary>
    /// Closes the first position for the pair with a reduce-only market order on the opposite side,
    /// sized in lots as the absolute quantity. For example, a long of 5 lots gives a reduce-only
    /// sell of 5.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position == null)
        {
            NotificationManager.ShowNotification("Error!", "Position is not found", NotificationType.Error);

            return;
        }

        var quantity2 = Math.Abs(position.Quantity);

        await PlaceMarketOrderAsync(currencyPair, TradingUnitType.Lot, quantity2,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, true);
    }

    /// <summary>
    /// Flips the position with one market order of twice its size on the opposite side. The order
    /// is not reduce-only, so it can go past zero: a long of 3 lots gives a sell of 6, closing 3
    /// and opening a short of 3.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position == null)
        {
            NotificationManager.ShowNotification("Error!", "Position is not found", NotificationType.Error);

            return;
        }

        var quantity2 = Math.Abs(position.Quantity) * 2;

        await PlaceMarketOrderAsync(currencyPair, TradingUnitType.Lot, quantity2,
            position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, false);
    }

    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        // Only futures pairs have leverage here; spot pairs return without any change.
        if (currencyPair.MarketType != MarketType.Futures)
        {
            return;
        }

        // While a position is open, only the local value is updated and no request is sent.
        if (Positions.GetFirst(currencyPair) != null)
        {
            currencyPair.Leverage = leverage;
            return;
        }

        var marginModeRes = await restClient.FuturesApi.Account.GetMarginModeAsync(currencyPair.Symbol);

        if (!marginModeRes.Success)
        {
            NotificationManager.ShowNotification(marginModeRes.Error!);
            return;
        }

        // Leverage is set through the cross-margin endpoint, so a pair in isolated mode is first
        // switched to cross, then switched back whatever the leverage result.
        var isCrossMode = marginModeRes.Data.MarginMode == FuturesMarginMode.Cross;

        if (!isCrossMode)
        {
            // If switching to cross fails, nothing else is sent and the local leverage stays
            // unchanged.
            var switchRes = await restClient.FuturesApi.Account.SetMarginModeAsync(currencyPair.Symbol, FuturesMarginMode.Cross);

            if (!switchRes.Success)
            {
                NotificationManager.ShowNotification(switchRes.Error!);
                return;
            }
        }

        var leverageRes = await restClient.FuturesApi.Account.SetCrossMarginLeverageAsync(currencyPair.Symbol, leverage);

        // The restore runs before the leverage result is checked, so the pair does not stay
        // in cross mode when setting the leverage fails. If both fail, only the restore error is shown.
        if (!isCrossMode)
        {
            var restoreRes = await restClient.FuturesApi.Account.SetMarginModeAsync(currencyPair.Symbol, FuturesMarginMode.Isolated);

            if (!restoreRes.Success)
            {
                NotificationManager.ShowNotification(restoreRes.Error!);
                return;
            }
        }

        if (!leverageRes.Success)
        {
            NotificationManager.ShowNotification(leverageRes.Error!);
            return;
        }

        // The local leverage changes only after the exchange has accepted it and any mode restore
        // has succeeded.
        currencyPair.Leverage = leverage;
    }

    /// <summary>
    /// Reads the pair's leverage without changing it on the exchange. Returns for spot pairs or
    /// when no Kucoin key is active, so no request is made without a key.
    /// </summary>
    public override async Task RefreshLeverageAsync(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType != MarketType.Futures || ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType) is null)
        {
            return;
        }

        var pos = Positions.GetFirst(currencyPair);

        // An open position's leverage wins over the exchange setting; it is cast to int, so 12.7
        // becomes 12.
        if (pos is not null && pos.Leverage > 0)
        {
            currencyPair.Leverage = (int)pos.Leverage;
            return;
        }

        // Any exception from the request is swallowed, and a failed or non-positive result is
        // ignored; in those cases the pair keeps its current leverage.
        try
        {
            var res = await restClient.FuturesApi.Account.GetCrossMarginLeverageAsync(currencyPair.Symbol);

            if (res.Success)
            {
                int leverage = (int)res.Data.Leverage;

                if (leverage > 0)
                {
                    currencyPair.Leverage = leverage;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Chooses take-profit or stop-loss from where the target lies against the best bid and ask,
    /// for the first futures position of the pair. With bid 99.9 and ask 100.1, a long treats 105
    /// as a take-profit, 95 as a stop-loss and 100 as a warning; a short reverses this. Spot pairs
    /// only get an error notice.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        if (currencyPair.MarketType == MarketType.Futures)
        {
            var position = Positions.GetFirst(currencyPair);

            if (position == null)
            {
                NotificationManager.ShowNotification("Error!", "Position is not found", NotificationType.Error);

                return;
            }

            switch (position.RealPositionSide)
            {
                case RealPositionSide.Long:
                    if (targetPrice > bestAskPrice)
                    {
                        await PlaceTakeProfit(currencyPair, position, targetPrice, shouldReopen);
                    }
                    else if (targetPrice < bestBidPrice)
                    {
                        await PlaceStopLoss(currencyPair, position, targetPrice, shouldReopen);
                    }
                    else
                    {
                        NotificationManager.ShowNotification("Error!", "Specified price is equal to current price", NotificationType.Warning);
                    }

                    break;
                case RealPositionSide.Short:
                    if (targetPrice < bestBidPrice)
                    {
                        await PlaceTakeProfit(currencyPair, position, targetPrice, shouldReopen);
                    }
                    else if (targetPrice > bestAskPrice)
                    {
                        await PlaceStopLoss(currencyPair, position, targetPrice, shouldReopen);
                    }
                    else
                    {
                        NotificationManager.ShowNotification("Error!", "Specified price is equal to current price", NotificationType.Warning);
                    }

                    break;
                // Any side other than long or short only shows a warning.
                default:
                    NotificationManager.ShowNotification("Error!", "Specified price is equal to current price", NotificationType.Warning);

                    break;
            }
        }
        else
        {
            NotificationManager.ShowNotification("Error!", $"Exchange {ExchangeType} does not supported stop-loss and take-profit!", NotificationType.Error);
        }
    }

    /// <summary>
    /// Places a take-profit for the position. Existing take-profit market orders for the pair are
    /// collected under the collection's read lock. With shouldReopen they are cancelled before the
    /// new order is placed, so it replaces them.
    /// </summary>
    private async Task PlaceTakeProfit(CurrencyPair currencyPair, Position position, decimal targetPrice,
        bool shouldReopen)
    {
        var orders = Orders.LinqWithReadLock(currencyPair, x => x.Where(x => x.Type == CommonOrderType.TakeProfitMarket).ToList());

        if (shouldReopen)
        {
            await CancelOrders(currencyPair, orders);
        }

        // The spot path sends an OCO order on the closing side for the position quantity, with the
        // target as both price and stop price.
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var result = await restClient.SpotApi.Trading.PlaceOcoOrderAsync(currencyPair.Symbol,
                position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy,
                position.Quantity, targetPrice, targetPrice, 0);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
        else
        {
            // On futures, the closing market order is triggered by the trade price. Up for a long
            // means it fires when the price rises to the target; Down for a short means it fires
            // on a fall.
            var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy,
                NewOrderType.Market, currencyPair.Leverage, null, null, TimeInForce.GoodTillCanceled,
                null, null, null, null, null,
                position.RealPositionSide == RealPositionSide.Long ? StopType.Up : StopType.Down,
                StopPriceType.TradePrice, targetPrice, null, true);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
    }

    /// <summary>
    /// Places a stop-loss and, when shouldReopen is set, cancels existing stop-loss market orders
    /// first, in the same way as the take-profit.
    /// </summary>
    private async Task PlaceStopLoss(CurrencyPair currencyPair, Position position, decimal targetPrice,
        bool shouldReopen)
    {
        var orders = Orders.LinqWithReadLock(currencyPair, x => x.Where(x => x.Type == CommonOrderType.StopLossMarket).ToList());

        if (shouldReopen)
        {
            await CancelOrders(currencyPair, orders);
        }

        // Direction mirrors the take-profit: a long sells on a Down trigger when the price falls
        // to the target, and a short buys on an Up trigger.
        var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
            position.RealPositionSide == RealPositionSide.Short ? OrderSide.Buy : OrderSide.Sell,
            NewOrderType.Market, currencyPair.Leverage, null, null, TimeInForce.GoodTillCanceled,
            null, null, null, null, null,
            position.RealPositionSide == RealPositionSide.Short ? StopType.Up : StopType.Down,
            StopPriceType.TradePrice, targetPrice, null, true);

        if (result.Success)
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
        }
        else
        {
            NotificationManager.ShowNotification(result.Error!);
        }
    }

    /// <summary>
    /// Maps the operation to an order side, then sends a market order when forceMarketOrder is set,
    /// otherwise a limit order at orderPrice.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        if (forceMarketOrder)
        {
            await PlaceMarketOrderAsync(currencyPair, unitType, orderQuantity,
                operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell, reduceOnly);
        }
        else
        {
            await PlaceLimitOrderAsync(currencyPair, unitType, orderQuantity, orderPrice,
                operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell, reduceOnly);
        }
    }

    /// <summary>
    /// Spot market orders are sized either in base lots, passed through TryFloorToPrecision with
    /// the pair's lot precision, or, for the Usdt unit, as a quote amount sent unchanged.
    /// </summary>
    private async Task PlaceMarketOrderAsync(CurrencyPair currencyPair, TradingUnitType unitType,
        decimal orderQuantity, OrderSide orderSide, bool? reduceOnly = false)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var result = await restClient.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol, orderSide,
                NewOrderType.Market,
                unitType == TradingUnitType.Lot ? orderQuantity.TryFloorToPrecision(currencyPair.LotQuantityPrecision) : null,
                null,
                unitType == TradingUnitType.Usdt ? orderQuantity : null,
                TimeInForce.GoodTillCanceled);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
        else
        {
            // Futures market orders use the pair's stored leverage and cross margin and forward
            // reduceOnly. They pass the size as a lot quantity or as a value depending on the
            // unit, without applying the lot precision.
            var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol, orderSide,
                NewOrderType.Market, currencyPair.Leverage, null, null, TimeInForce.GoodTillCanceled,
                null, null, null, null, null, null, null, null, reduceOnly, null, null, null, null,
                FuturesMarginMode.Cross,
                unitType == TradingUnitType.Lot ? orderQuantity : null,
                unitType == TradingUnitType.Usdt ? orderQuantity : null);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
    }

    /// <summary>
    /// Places a limit order at orderPrice on the pair's market.
    /// </summary>
    private async Task PlaceLimitOrderAsync(CurrencyPair currencyPair, TradingUnitType unitType,
        decimal orderQuantity, decimal orderPrice, OrderSide orderSide, bool? reduceOnly = null)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Spot limit orders always take a base quantity, so a Usdt amount is first divided by
            // the price: 500 at a price of 25 gives 20. Both paths then go through
            // TryFloorToPrecision. A zero price with the Usdt unit throws DivideByZeroException.
            orderQuantity = unitType == TradingUnitType.Lot ? orderQuantity.TryFloorToPrecision(currencyPair.LotQuantityPrecision) : (orderQuantity / orderPrice).TryFloorToPrecision(currencyPair.LotQuantityPrecision);

            var result = await restClient.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol, orderSide,
                NewOrderType.Limit, orderQuantity, orderPrice, null, TimeInForce.GoodTillCanceled);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
        else
        {
            // Futures limit orders match the futures market path apart from type and price: same
            // leverage, cross margin, reduceOnly and unit-based sizing.
            var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol, orderSide,
                NewOrderType.Limit, currencyPair.Leverage, null, orderPrice, TimeInForce.GoodTillCanceled,
                null, null, null, null, null, null, null, null, reduceOnly, null, null, null, null,
                FuturesMarginMode.Cross,
                unitType == TradingUnitType.Lot ? orderQuantity : null,
                unitType == TradingUnitType.Usdt ? orderQuantity : null);

            if (result.Success)
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
            }
            else
            {
                NotificationManager.ShowNotification(result.Error!);
            }
        }
    }

    /// <summary>
    /// Dispatches to a stop-limit or a stop-market futures order; percentRange matters only for the
    /// stop-limit one.
    /// </summary>
    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        if (isLimit)
        {
            await PlaceLimitStopOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice,
                percentRange);
        }
        else
        {
            await PlaceStopOrder(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice);
        }
    }

    private async Task PlaceLimitStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice,
        decimal percentRange)
    {
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // The limit price is placed percentRange away from the stop, above it for buys and below
        // it for sells. Example: a stop of 200 with 1% gives a buy limit of 202 and a sell limit
        // of 198. It is rounded to the stop price's own decimal places.
        decimal absPercent = stopPrice * percentRange / 100;

        decimal limitPrice = stopPrice +
                             (operationType == TradingOperationType.Buy ? absPercent : -absPercent);

        limitPrice =
            Math.Round(limitPrice, TradeUtilities.GetPrecisionFraction(stopPrice));

        // The trigger direction depends only on the stop against the market price, for either
        // side. With a market price of 100, a stop of 100 or 105 triggers Up and a stop of 95
        // triggers Down.
        StopType stopType = StopType.Down;

        switch (operationType)
        {
            case TradingOperationType.Buy:
            {
                if (stopPrice >= marketPrice)
                {
                    stopType = StopType.Up;
                }

                break;
            }
            case TradingOperationType.Sell:
            {
                if (stopPrice >= marketPrice)
                {
                    stopType = StopType.Up;
                }

                break;
            }
        }

        // Sends a futures limit order carrying the trigger, sized by lots or value like the other
        // futures orders, with no time in force given.
        var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol, side,
            NewOrderType.Limit, currencyPair.Leverage, null, limitPrice, null,
            null, null, null, null, null, stopType, StopPriceType.TradePrice, stopPrice,
            null, null, null, null, null, null,
            unitType == TradingUnitType.Lot ? orderQuantity : null,
            unitType == TradingUnitType.Usdt ? orderQuantity : null);

        if (result.Success)
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
        }
        else
        {
            NotificationManager.ShowNotification(result.Error!);
        }
    }

    /// <summary>
    /// Places a market-type futures order that carries the stop trigger at stopPrice, measured on
    /// the trade price.
    /// </summary>
    private async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice)
    {
        var orderSide = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // Uses the same trigger rule as the stop-limit path: a stop at or above the market price
        // means Up, below it means Down.
        StopType stopType = StopType.Down;

        switch (operationType)
        {
            case TradingOperationType.Buy:
            {
                if (stopPrice >= marketPrice)
                {
                    stopType = StopType.Up;
                }

                break;
            }
            case TradingOperationType.Sell:
            {
                if (stopPrice >= marketPrice)
                {
                    stopType = StopType.Up;
                }

                break;
            }
        }

        // Sizing follows the unit as elsewhere, with lots in the lot quantity and Usdt in the
        // value argument. The result is registered with the helper, or its error shown, like every
        // other placement.
        var result = await restClient.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol, orderSide,
            NewOrderType.Market, currencyPair.Leverage, null, null, null,
            null, null, null, null, null, stopType, StopPriceType.TradePrice, stopPrice,
            null, null, null, null, null, null,
            unitType == TradingUnitType.Lot ? orderQuantity : null,
            unitType == TradingUnitType.Usdt ? orderQuantity : null);

        if (result.Success)
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
        }
        else
        {
            NotificationManager.ShowNotification(result.Error!);
        }
    }
}
