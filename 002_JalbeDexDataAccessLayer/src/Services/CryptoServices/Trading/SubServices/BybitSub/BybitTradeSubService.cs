/*
 * Keeps the Bybit account's balances, open orders and positions in the shared trading stores, and
 * sends order, cancel, leverage and stop requests to Bybit's V5 REST API. InitializeService must
 * run first: it creates the REST and socket clients from the active API key, starts the four REST
 * snapshot loads, starts the socket subscriptions, and then waits for the loads. Every trading
 * method relies on the REST client that initialization creates. Spot pairs go to the spot category
 * and every other pair to the linear USDT-settled category. Successful order responses go to
 * TradeSubServiceOperationsHelper, and failed ones are shown as notifications.
 */
using JalbeDex.ApplicationCore.Extensions;
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using static JalbeDex.ApplicationCore.Utilities.Str;
using Microsoft.Extensions.Logging;
using CryptoExchange.Net.Objects;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BybitSub;

/// <summary>
/// Bybit implementation of the base trade sub-service. Its shared stores (Assets, Orders,
/// Positions) and helper services all come from TradeSubServiceBase.
/// </summary>
public class BybitTradeSubService : TradeSubServiceBase
{
    #region Properties

    /// <summary>
    /// Message for the exception the three loaders throw when an order or position symbol has no
    /// matching pair in the exchange info. One unmatched symbol aborts that whole load.
    /// </summary>
    private const string BybitTradeSubService_CurrencyPairNotFound = "The currency pair was not found in the exchange info cache";

    protected override CommonExchangeType ExchangeType => CommonExchangeType.Bybit;

    /// <summary>
    /// Null until InitializeService finds an active API key. Every request method dereferences it
    /// with the null-forgiving operator, so calling one before a successful initialization throws
    /// NullReferenceException.
    /// </summary>
    private IBybitRestClient? _bybitRestClient;
    /// <summary>
    /// Assigned together with the REST client from the same ECC.Bybit call.
    /// </summary>
    private IBybitSocketClient? _bybitSocketClient;

    private readonly ExchangeEnvironment _environment;
    protected override ExchangeEnvironment? SpecialEnvironment => _environment;

    #endregion

    public BybitTradeSubService
    (
        BybitSubscriptionManager bybitSubscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater,
        ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger<BybitTradeSubService> logger
    ) : base(
        bybitSubscriptionManager,
        tradingInformationContainer,
        ecc,
        exchangeInfoService,
        spotPositionsService,
        priceUpdater,
        exchangeWarmUpService,
        connectionsConfigurationService,
        tradeSubServiceOperationsHelper,
        notificationManager,
        logger
    )
    {
    }

    #region Initialization

    /// <summary>
    /// Order matters here: cleaning comes first so a re-initialization starts from empty stores,
    /// and no clients are created when no active Bybit key exists. The four loads and the
    /// subscription start then overlap. WhenAll rethrows the first load failure after every load
    /// has finished.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct)
    {
        await CleanAsync();

        var apiKey = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.Bybit);
        if (apiKey is null) return;

        (_bybitRestClient, _bybitSocketClient) = ECC.Bybit(ExchangeClientVariant.ApiKey, apiKey.Environment);

        // These tasks are created without awaiting, so they are already running while the
        // subscriptions start below.
        var loadAssetsTask = LoadAssetsAsync();
        var loadSpotOrdersTask = LoadSpotOpenOrdersAsync();
        var loadStatesTask = LoadOpenOrdersAsync();
        var loadPositionsTask = LoadPositionsAsync();

        // Subscriptions use the same environment as the clients, taken from the key, so REST and
        // socket data come from one environment.
        await SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);

        await Task.WhenAll(loadAssetsTask, loadSpotOrdersTask, loadStatesTask, loadPositionsTask);
    }

    /// <summary>
    /// Reads the unified account's wallet and fills Assets. Only the first account entry in the
    /// response is used, and First throws if the list is empty.
    /// </summary>
    private async Task LoadAssetsAsync()
    {
        var walletResponse = await _bybitRestClient!.V5Api.Account.GetBalancesAsync(AccountType.Unified);

        // Stops the load here, before Data is read, when the response reports failure.
        ExchangeException.ThrowIfNotSuccess(walletResponse);

        // The USDT and margin assets are always kept, even with a zero balance. Other assets are
        // kept only if they have a wallet balance or a withdrawable amount. Equity is stored as
        // the available balance. They are keyed by the account read, as the wallet stream keys them.
        var accountType = TradeMapper.ToCommon(AccountType.Unified);
        // WalletBalance and AvailableToWithdraw are nullable, and a null compared with 0 by != is
        // true. So an asset whose balance is null is kept, while one with both values exactly 0 is
        // dropped unless it is USDT or the margin asset. The nulls then become 0 in the stored
        // Asset. ToDictionary throws if the response repeats an asset name.
        foreach (var asset in walletResponse
                     .Data.List.First()
                     .Assets
                     .Where(b => (Str.Equals(b.Asset, Constants.Usdt) || Str.Equals(b.Asset, Constants.MarginAsset))
                                 || (b.WalletBalance != 0 || b.AvailableToWithdraw != 0)) // remove useless assets
                     .ToDictionary(b => new AssetKey
                     (
                         CommonExchangeType.Bybit,
                         accountType,
                         b.Asset
                     ), b => new Asset
                     {
                         ExchangeType = CommonExchangeType.Bybit,
                         AccountType = accountType,
                         AssetName = b.Asset,
                         AvailableBalance = b.Equity ?? 0,
                         UnrealizedPnl = b.UnrealizedPnl ?? 0,
                         WalletBalance = b.WalletBalance ?? 0,
                         RealizedPnl = b.RealizedPnl ?? 0
                     }))
        {
            Assets.Add(asset.Key, asset.Value);
        }
    }

    /// <summary>
    /// Loads open spot orders with one request and no cursor, so only the first page the exchange
    /// returns is stored.
    /// </summary>
    private async Task LoadSpotOpenOrdersAsync()
    {
        var openOrdersResponse = await _bybitRestClient!.V5Api.Trading.GetOrdersAsync(Category.Spot);

        ExchangeException.ThrowIfNotSuccess(openOrdersResponse);

        var allCurrencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Bybit);
        // Each order is mapped to the CurrencyPair it belongs to, and then every group is added to
        // Orders. The dictionary only carries the grouping. Each lookup scans the whole pair list.
        var newOrders = openOrdersResponse.Data.List
            .GroupBy(GetCurrencyPairBySymbol)
            .ToDictionary
            (
                g => g.Key,
                g => new EnhancedObservableCollection<Order>(g.Select(o => TradeMapper.ToCommon(g.Key, o)))
            );

        foreach (var kvp in newOrders)
        {
            Orders.AddRange(kvp.Value); // добавление в общее хранилище
        }

        CurrencyPair GetCurrencyPairBySymbol(BybitOrder b)
        {
            // Only spot pairs match here, so a symbol listed only as a futures pair still throws.
            // The first matching pair wins.
            var pair = allCurrencyPairs.FirstOrDefault(c => c is { MarketType: MarketType.Spot } && Str.Equals(c.Symbol, b.Symbol));

            if (pair == null)
                throw new NotImplementedException(BybitTradeSubService_CurrencyPairNotFound);

            return pair;
        }
    }

    /// <summary>
    /// Pages through open linear orders settled in USDT, 20 per request, and follows NextPageCursor
    /// until it comes back null or empty. Every page is collected before any order is mapped, so a
    /// failed page leaves Orders untouched by this method.
    /// </summary>
    private async Task LoadOpenOrdersAsync()
    {
        string? nextPageCursor = null;
        var orders = new List<BybitOrder>();

        do
        {
            var openOrdersResponse = await _bybitRestClient!.V5Api.Trading.GetOrdersAsync
            (
                Category.Linear,
                settleAsset: Constants.Usdt,
                limit: 20,
                cursor: nextPageCursor
            );

            ExchangeException.ThrowIfNotSuccess(openOrdersResponse);

            orders.AddRange(openOrdersResponse.Data.List);

            nextPageCursor = openOrdersResponse.Data.NextPageCursor;
        } while (!string.IsNullOrEmpty(nextPageCursor));

        // Pairs are read after paging ends, so the exchange info must already hold the futures
        // pairs by then.
        var allCurrencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Bybit);
        var newOrders = orders
            .GroupBy(GetCurrencyPairBySymbol)
            .ToDictionary
            (
                g => g.Key,
                g => new EnhancedObservableCollection<Order>(g.Select(o => TradeMapper.ToCommon(g.Key, o)))
            );

        foreach (var kvp in newOrders)
        {
            Orders.AddRange(kvp.Value); // добавление в общее хранилище
        }

        CurrencyPair GetCurrencyPairBySymbol(BybitOrder b)
        {
            // Same lookup as the spot loader, but only futures pairs match.
            var pair = allCurrencyPairs.FirstOrDefault(c => c is { MarketType: MarketType.Futures } && Str.Equals(c.Symbol, b.Symbol));

            if (pair == null)
                throw new NotImplementedException(BybitTradeSubService_CurrencyPairNotFound);

            return pair;
        }
    }

    /// <summary>
    /// Pages through linear USDT positions 50 at a time. It copies each position's leverage onto
    /// its futures pair, then stores the positions and starts price updates for their pairs.
    /// </summary>
    private async Task LoadPositionsAsync()
    {
        string? nextPageCursor = null;
        var positions = new List<BybitPosition>();

        do
        {
            var activePositionsResponse = await _bybitRestClient!.V5Api.Trading.GetPositionsAsync
            (
                Category.Linear,
                settleAsset: Constants.Usdt,
                limit: 50,
                cursor: nextPageCursor
            );

            ExchangeException.ThrowIfNotSuccess(activePositionsResponse);

            positions.AddRange(activePositionsResponse.Data.List);

            nextPageCursor = activePositionsResponse.Data.NextPageCursor;
        } while (!string.IsNullOrEmpty(nextPageCursor));

        var currencyPairs = ExchangeInfoService.GetAllCurrencyPairs(CommonExchangeType.Bybit);
        // Grouping first keeps only the first pair per symbol, compared case-insensitively, so
        // ToDictionary cannot throw on duplicate symbols.
        var allCurrencyPairs = currencyPairs
            .Where(c => c.MarketType == MarketType.Futures)
            .GroupBy(c => c.Symbol, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => g.First(),
                StringComparer.OrdinalIgnoreCase
            );

        // Get leverage
        foreach (var position in positions)
        {
            // The cast truncates any fraction, so 12.5 becomes 12. The pattern `is not > 0` skips
            // null, zero and negative values alike.
            var leverage = (int?)position.Leverage;
            if (leverage is not > 0) 
                continue;

            // A symbol with no futures pair is skipped here, but the grouping below throws for
            // that same symbol.
            if (!allCurrencyPairs.TryGetValue(position.Symbol, out var pair)) 
                continue;

            // This sets the shared CurrencyPair instance, so anything holding that pair sees the
            // exchange's leverage.
            pair.Leverage = leverage.Value;
        }

        // Load positions
        var newPositions = positions
            .GroupBy(GetCurrencyPairBySymbol)
            .ToDictionary
            (
                g => g.Key,
                g => new EnhancedObservableCollection<Position>(g.Select(p => TradeMapper.ToCommon(g.Key, p)))
            );

        foreach (var kvp in newPositions)
        {
            Positions.AddRange(kvp.Value); // добавление в общее хранилище

            // Price updates start once per pair that has at least one position. The returned task
            // is not awaited.
            PriceUpdater.BeginUpdatingAsync(kvp.Key);
        }

        CurrencyPair GetCurrencyPairBySymbol(BybitPosition b)
        {
            var pair = currencyPairs.FirstOrDefault(c =>
                c is { MarketType: MarketType.Futures } &&
                Str.Equals(c.Symbol, b.Symbol)
            );

            if (pair == null)
                throw new NotImplementedException(BybitTradeSubService_CurrencyPairNotFound);

            return pair;
        }
    }

    #endregion

    #region Orders

    /// <summary>
    /// Cancels a single order, taking the category from the order's own pair. The helper updates
    /// the store according to the response.
    /// </summary>
    private async Task CancelOrderAsync(Order order)
    {
        var currencyPair = order.CurrencyPair;

        var cancelOrderResponse = await _bybitRestClient!.V5Api.Trading.CancelOrderAsync
        (
            order.CurrencyPair.MarketType == MarketType.Spot ? Category.Spot : Category.Linear,
            order.CurrencyPair.Symbol,
            order.Id
        );

        TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, cancelOrderResponse);
    }

    /// <summary>
    /// Cancels in batches of at most 10 orders per request, awaited one after another. For example,
    /// 23 orders send 3 requests of 10, 10 and 3. The category comes from the currencyPair
    /// argument, but each symbol comes from the order's own pair, so callers should pass orders of
    /// that pair.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (orders.Count == 0)
            return;

        // Each batch's response is handled on its own, so removals from earlier successful batches
        // stay in place even if a later batch fails.
        foreach (var ordersChunk in orders.Chunk(10).Select(o => o.ToList()))
        {
            var cancelOrdersResponse = await _bybitRestClient!.V5Api.Trading.CancelMultipleOrdersAsync
            (
                currencyPair.MarketType == MarketType.Spot ? Category.Spot : Category.Linear,
                ordersChunk.Select(order => new BybitCancelOrderRequest
                {
                    Symbol = order.CurrencyPair.Symbol,
                    OrderId = order.Id
                })
            );

            TradeSubServiceOperationsHelper.TryRemoveOrdersIfSuccess(ordersChunk, currencyPair, cancelOrdersResponse);
        }
    }

    /// <summary>
    /// Cancels every stored order for the pair. An empty result returns early in the overload
    /// above.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        await CancelOrders(currencyPair, Orders.GetItems(currencyPair));
    }

    /// <summary>
    /// Takes only this exchange's orders and groups them by pair, so each batch call has a single
    /// category. Each pair's cancellation starts without being awaited, so the pairs run
    /// concurrently and this method returns before they finish.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        foreach (var kvp in Orders
                     .GetItems(order => order.CurrencyPair.ExchangeType == ExchangeType)
                     .GroupBy(order => order.CurrencyPair)
                     .ToDictionary(g => g.Key, g => g.ToList()))
        {
            _ = CancelOrders(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Closes the first stored position for the pair with a reduce-only market order on the
    /// opposite side. For example, a short of -3 gives a buy of 3 lots, and a long of 3 gives a
    /// sell of 3.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var existingPosition = Positions.GetFirst(currencyPair);
        if (existingPosition is null)
        {
            NotificationManager.ShowNotification
            (
                Notifications.Trade_ClosePosition_Title(),
                Notifications.Trade_ClosePosition_Position_Is_Null(),
                NotificationType.Warning
            );
            return;
        }

        var quantity = Math.Abs(existingPosition.Quantity);

        // Any side other than Long is treated as short and closed with a buy.
        var orderSide = existingPosition.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        await PlaceSimpleMarketOrderAsync(currencyPair, quantity, orderSide, TradingUnitType.Lot, currencyPair.MarketPrice, true);
    }

    /// <summary>
    /// Reverses the position with one opposite market order of twice the size. A long of 3 sends a
    /// sell of 6: 3 lots close the long and 3 open a short. ReduceOnly is left null here, because a
    /// reduce-only order could not open the new side.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var existingPosition = Positions.GetFirst(currencyPair);
        if (existingPosition is null)
        {
            NotificationManager.ShowNotification
            (
                Notifications.Trade_ClosePosition_Title(),
                Notifications.Trade_ReversePosition_Position_Is_Null(),
                NotificationType.Warning
            );
            return;
        }

        var quantity = Math.Abs(existingPosition.Quantity) * 2m;

        var orderSide = existingPosition.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy;

        await PlaceSimpleMarketOrderAsync(currencyPair, quantity, orderSide, TradingUnitType.Lot, currencyPair.MarketPrice);
    }

    /// <summary>
    /// Changes leverage only for futures pairs. For spot pairs it does nothing and sends no
    /// notification. The same value is sent for both leverage arguments, and the local pair is
    /// updated only after the exchange accepts the change.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType == MarketType.Futures)
        {
            var leverageResponse = await _bybitRestClient!.V5Api.Account.SetLeverageAsync
            (
                Category.Linear,
                currencyPair.Symbol,
                leverage,
                leverage
            );

            if (!leverageResponse.Success)
            {
                NotificationManager.ShowNotification(leverageResponse.Error!);
                return;
            }

            currencyPair.Leverage = leverage;
        }
    }

    /// <summary>
    /// Picks take-profit or stop-loss from the position side and where the target sits against the
    /// spread. For a long with bid 99 and ask 101, a target of 105 places a take-profit, 95 places
    /// a stop-loss, and 100 falls inside the spread and shows the incorrect-price error. A short
    /// uses the mirror rule.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        var existingPosition = Positions.GetFirst(currencyPair);
        if (existingPosition is null)
        {
            NotificationManager.ShowNotification
            (
                Notifications.Trade_StopLimitVisualPosition_Title(),
                Notifications.Trade_StopLimitVisualPosition_Position_Is_Null(),
                NotificationType.Warning
            );
            return;
        }

        switch (existingPosition.RealPositionSide)
        {
            // Long position
            case RealPositionSide.Long when targetPrice > bestAskPrice:
                await PlaceTakeProfitAsync(currencyPair, existingPosition, targetPrice, shouldReopen);
                break;
            case RealPositionSide.Long when targetPrice < bestBidPrice:
                await PlaceStopLossAsync(currencyPair, existingPosition, targetPrice, shouldReopen);
                break;
            // Short position
            case RealPositionSide.Short when targetPrice < bestBidPrice:
                await PlaceTakeProfitAsync(currencyPair, existingPosition, targetPrice, shouldReopen);
                break;
            case RealPositionSide.Short when targetPrice > bestAskPrice:
                await PlaceStopLossAsync(currencyPair, existingPosition, targetPrice, shouldReopen);
                break;
            default:
                NotificationManager.ShowNotification
                (
                    Notifications.Trade_StopLimitVisualPosition_Title(),
                    Notifications.Trade_StopLimitVisualPosition_Price_Incorrect(),
                    NotificationType.Error
                );
                break;
        }
    }

    /// <summary>
    /// The casts from TradingOperationType to OrderSide map by numeric value, so the two enums must
    /// keep matching values for Buy and Sell.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = false, bool forceMarketOrder = false)
    {
        if (forceMarketOrder)
        {
            // The forced market path skips the lot conversion below, because
            // PlaceSimpleMarketOrderAsync does its own quantity conversion.
            await PlaceSimpleMarketOrderAsync(currencyPair, orderQuantity, (OrderSide)operationType, unitType, marketPrice, reduceOnly);

            return;
        }

        // The forced path has already returned, so this call always receives false for
        // forceMarketOrder.
        orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice, marketPrice, forceMarketOrder);

        await PlaceLimitOrderAsync(currencyPair, orderQuantity, orderPrice, (OrderSide)operationType, reduceOnly);
    }

    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange)
    {
        // A non-lot quantity is treated as a quote amount and converted to lots at the market
        // price. Math.Round rounds half to even by default, so 0.0125 lots at precision 3 becomes
        // 0.012. For example, 500 at price 25000 gives 0.02.
        if (!isLimit)
        {
            orderQuantity = unitType == TradingUnitType.Lot ? orderQuantity : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

            await PlaceStopMarketAsync(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice);
            return;
        }

        orderQuantity = unitType == TradingUnitType.Lot ? orderQuantity : Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);

        await PlaceStopLimitAsync(currencyPair, unitType, operationType, orderQuantity, stopPrice, marketPrice, percentRange);
    }

    #region User trading logic

    private async Task PlaceStopLossAsync(CurrencyPair currencyPair, Position position, decimal targetPrice, bool shouldReopen)
    {
        // Only Limit-type orders are candidates for replacement when reopening. On the stop-loss
        // side, the first one priced below the current market price (above it for a short) is cancelled.
        var orders = Orders.GetItems(currencyPair, order => order.Type == CommonOrderType.Limit);

        // Cancel the previous order before reopening
        if (shouldReopen)
        {
            // For a long with the market at 100 and Limit orders at 95 and 110, the order at 95 is
            // cancelled. Only the first match is cancelled, and a failed cancel does not stop the
            // new order.
            var existingOrder = orders.FirstOrDefault(order => position.RealPositionSide == RealPositionSide.Short
                ? order.Price > currencyPair.MarketPrice
                : order.Price < currencyPair.MarketPrice);
            if (existingOrder is not null)
                await CancelOrderAsync(existingOrder);
        }

        // A spot position gets a conditional market sell with the TpSlOrder filter, triggered at
        // targetPrice. The quantity is passed through TryFloorToPrecision at the lot precision.
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync
            (
                Category.Spot,
                currencyPair.Symbol,
                OrderSide.Sell,
                NewOrderType.Market,
                ExchangeUtils.TryFloorToPrecision(Math.Abs(position.Quantity), currencyPair.LotQuantityPrecision),
                orderFilter: OrderFilter.TpSlOrder,
                triggerPrice: targetPrice
            );

            if (!orderResponse.Success)
            {
                NotificationManager.ShowNotification(orderResponse.Error!);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
            return;
        }

        // do stop loss order
        var tpSlOrderResponse = await _bybitRestClient!.V5Api.Trading.SetTradingStopAsync
        (
            Category.Linear,
            currencyPair.Symbol,
            PositionIdx.OneWayMode,
            null,
            targetPrice,
            null,
            null,
            TriggerType.LastPrice,
            null,
            null,
            Math.Abs(position.Quantity),
            StopLossTakeProfitMode.Full,
            null,
            null,
            null,
            OrderType.Market
        );

        if (!tpSlOrderResponse.Success)
        {
            NotificationManager.ShowNotification(tpSlOrderResponse.Error!);
            return;
        }

        // The trading-stop response goes to the same helper that handles order placement
        // responses.
        TradeSubServiceOperationsHelper.TryGetOrAddOrder(tpSlOrderResponse, currencyPair);
    }

    private async Task PlaceTakeProfitAsync(CurrencyPair currencyPair, Position position, decimal targetPrice, bool shouldReopen)
    {
        // Mirror of the stop-loss lookup. The first Limit order priced above the market price (below it for a short) is
        // treated as the existing take-profit.
        var orders = Orders.GetItems(currencyPair, order => order.Type == CommonOrderType.Limit);

        // Cancel the previous order before reopening
        if (shouldReopen)
        {
            // Mirror of the stop-loss pick: for a long with the market at 100 and Limit orders at
            // 95 and 110, the order at 110 is cancelled.
            var existingOrder = orders.FirstOrDefault(order => position.RealPositionSide == RealPositionSide.Short
                ? order.Price < currencyPair.MarketPrice
                : order.Price > currencyPair.MarketPrice);
            if (existingOrder is not null)
                await CancelOrderAsync(existingOrder);
        }

        // Same spot path as the stop-loss, including the sell side, so spot stop-loss and
        // take-profit orders differ only in their trigger price.
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync
            (
                Category.Spot,
                currencyPair.Symbol,
                OrderSide.Sell,
                NewOrderType.Market,
                ExchangeUtils.TryFloorToPrecision(Math.Abs(position.Quantity), currencyPair.LotQuantityPrecision),
                orderFilter: OrderFilter.TpSlOrder,
                triggerPrice: targetPrice
            );

            if (!orderResponse.Success)
            {
                NotificationManager.ShowNotification(orderResponse.Error!);
                return;
            }

            TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
            return;
        }

        // do take profit order
        var tpSlOrderResponse = await _bybitRestClient!.V5Api.Trading.SetTradingStopAsync
        (
            Category.Linear,
            currencyPair.Symbol,
            PositionIdx.OneWayMode,
            targetPrice,
            null,
            null,
            TriggerType.LastPrice,
            null,
            null,
            Math.Abs(position.Quantity),
            null,
            StopLossTakeProfitMode.Full,
            null,
            null,
            OrderType.Market
        );

        if (!tpSlOrderResponse.Success)
        {
            NotificationManager.ShowNotification(tpSlOrderResponse.Error!);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(tpSlOrderResponse, currencyPair);
    }

    #endregion

    /// <summary>
    /// Sizes and sends a market order. A spot buy is sized through the USDT helper, while a spot
    /// sell or any linear order is sized in lots. Price fills both price arguments of the helper,
    /// and true marks the order as a market order.
    /// </summary>
    private async Task PlaceSimpleMarketOrderAsync(CurrencyPair currencyPair, decimal quantity, OrderSide orderSide, TradingUnitType unitType, decimal price, bool? reduceOnly = null)
    {
        if (currencyPair.MarketType == MarketType.Spot && orderSide == OrderSide.Buy)
        {
            quantity = ExchangeUtils.GetUsdtOrderQuantity(currencyPair, (TradingOperationType)orderSide, unitType, quantity, price, price, true);
        }
        // Perpetual or (Spot - sell)
        else
        {
            quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, (TradingOperationType)orderSide, unitType, quantity, price, price, true);
        }

        // Passing a null reduceOnly leaves the exchange default in place, while true and false are
        // sent as given.
        var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync
        (
            currencyPair.MarketType == MarketType.Spot ? Category.Spot : Category.Linear,
            currencyPair.Symbol,
            orderSide,
            NewOrderType.Market,
            quantity,
            reduceOnly: reduceOnly
        );

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error!);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    /// <summary>
    /// The quantity and price are sent as given, with no rounding here. The order is
    /// good-till-cancelled, so it rests until it fills or is cancelled.
    /// </summary>
    private async Task PlaceLimitOrderAsync(CurrencyPair currencyPair, decimal orderQuantity, decimal orderPrice, OrderSide orderSide, bool? reduceOnly = null)
    {
        var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync
        (
            currencyPair.MarketType == MarketType.Spot ? Category.Spot : Category.Linear,
            currencyPair.Symbol,
            orderSide,
            NewOrderType.Limit,
            orderQuantity,
            price: orderPrice,
            timeInForce: TimeInForce.GoodTillCanceled,
            reduceOnly: reduceOnly
        );

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error!);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    private async Task PlaceStopMarketAsync(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice)
    {
        // Any operation other than Buy becomes a sell.
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // Always uses the linear category in one-way mode, whatever the pair's market type.
        var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync(
            Category.Linear,
            currencyPair.Symbol,
            side,
            NewOrderType.Market, // Единственный тип ордера для стоп-маркет!
            orderQuantity,
            triggerPrice: stopPrice,
            triggerBy: TriggerType.LastPrice,
            triggerDirection: marketPrice > stopPrice ? TriggerDirection.Fall : TriggerDirection.Rise,
            timeInForce: TimeInForce.GoodTillCanceled,
            positionIdx: PositionIdx.OneWayMode
        );

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error!);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    /// <summary>
    /// Stop-limit on the linear category only. The limit price sits percentRange percent beyond the
    /// trigger: above it for Long, below it for Short. Example: stopPrice 100, percentRange 2, Long
    /// gives a limit price of 102; Short gives 98. The result is rounded to the decimal places of
    /// stopPrice, so 100.5 with 2% Long gives 102.5 after rounding.
    /// </summary>
    private async Task PlaceStopLimitAsync(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, decimal percentRange)
    {
        var side = operationType == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;
        // The limit price moves by percentRange percent of the stop price, up for Buy and down for
        // any other operation. Sell at 100.5 with 2 gives 100.5 - 2.01 = 98.49, which rounds to
        // 98.5.
        var pricePercent = stopPrice * percentRange / 100;
        var actualPrice = stopPrice + (operationType == TradingOperationType.Buy ? pricePercent : -pricePercent);
        actualPrice = Math.Round(actualPrice, TradeUtilities.GetPrecisionFraction(stopPrice));

        var orderResponse = await _bybitRestClient!.V5Api.Trading.PlaceOrderAsync
        (
            Category.Linear,
            currencyPair.Symbol,
            side,
            NewOrderType.Limit,
            orderQuantity,
            price: actualPrice,
            triggerPrice: stopPrice,
            triggerBy: TriggerType.LastPrice,
            triggerDirection: marketPrice > stopPrice ? TriggerDirection.Fall : TriggerDirection.Rise,
            timeInForce: TimeInForce.GoodTillCanceled,
            positionIdx: PositionIdx.OneWayMode
        );

        if (!orderResponse.Success)
        {
            NotificationManager.ShowNotification(orderResponse.Error!);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(orderResponse, currencyPair);
    }

    #endregion
}
