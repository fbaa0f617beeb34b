/*
 * Connects the application's common trading model to the Aster exchange's spot and futures REST
 * APIs. Initialization clears earlier state, picks the active API key, builds the clients, loads
 * balances, open orders and positions into the base class's shared Orders, Positions and Assets
 * collections, and starts subscriptions. Each trading call branches on the pair's MarketType to
 * the spot or futures endpoint. A successful response goes to TradeSubServiceOperationsHelper to
 * record the order, while a failed one becomes a user notification rather than an exception. The
 * trading methods that reach the exchange depend on InitializeService having created the REST
 * client first.
 */
using System.Linq;
using Aster.Net.Enums;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.AsterSub;

public sealed class AsterTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// The Aster exchange type selects the active API key during initialization and filters every
    /// currency pair lookup, so loaded orders, positions and assets are matched against this
    /// exchange's pairs only.
    /// </summary>
    protected override CommonExchangeType ExchangeType => CommonExchangeType.Aster;

    protected override ExchangeEnvironment? SpecialEnvironment { get; } = null;

    /// <summary>
    /// Both clients stay null until InitializeService finds an active API key. The trading methods
    /// dereference the REST client with the null-forgiving operator, so calling them before a
    /// successful initialization throws NullReferenceException.
    /// </summary>
    private Aster.Net.Clients.AsterRestClient? _restClient = null;
    private Aster.Net.Clients.AsterSocketClient? _socketClient = null;

    public AsterTradeSubService(AsterSubscriptionManager asterSubscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater,
        ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger<AsterTradeSubService> logger)
        : base(asterSubscriptionManager, tradingInformationContainer, ecc, exchangeInfoService, spotPositionsService, 
            priceUpdater, exchangeWarmUpService, connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager, logger)
    {
        
    }
    
    /// <summary>
    /// Reloads account state in a fixed order. State is cleared first, then the two account
    /// snapshots are fetched one after the other, and either failure throws before anything is
    /// stored. Next the five loaders run alongside the subscription start. The method completes
    /// only once all of them finish, so a failure in any loader surfaces here.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct)
    {
        // CleanAsync runs before the key check, so it still runs when no key is configured, and in
        // that case nothing else is loaded.
        await CleanAsync();

        var keyConfig = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
        // Without an active key for Aster no clients are created here and no exchange request is
        // made.
        if (keyConfig is null) return;
        
        (_restClient, _socketClient) = ECC.Aster(ExchangeClientVariant.ApiKey, keyConfig.Environment);

        // The spot snapshot supplies spot balances. The futures snapshot fetched next supplies
        // both futures balances and the position list, so one futures request feeds two loaders.
        var info = await _restClient.SpotApi.Account.GetAccountInfoAsync(ct: ct);
        
        ExchangeException.ThrowIfNotSuccess(info);

        var positions = await _restClient.FuturesApi.Account.GetAccountInfoAsync(ct: ct);
        
        ExchangeException.ThrowIfNotSuccess(positions);

        var assetsTask = UpdateAssetsAsync(info.Data);
        var ordersTask = UpdateSpotOrdersAsync();
        
        // This overload takes the futures account info and stores Futures-typed asset keys, so a
        // coin held in both wallets produces two separate entries.
        var walletsTask = UpdateAssetsAsync(positions.Data);
        var futuresOrdersTask = UpdateFuturesOrdersAsync();
        var updatePositionsTask = UpdatePositionsAsync(positions.Data.Positions);

        // Subscriptions start on the key's environment while the loaders may still be running; the
        // loaders' results are awaited only afterwards.
        await SubscriptionManager.StartSubscriptionsAsync(keyConfig.Environment);

        await Task.WhenAll(assetsTask, ordersTask, walletsTask,
            futuresOrdersTask, updatePositionsTask);
    }
    
    /// <summary>
    /// Loads open futures orders and maps each one through TradeMapper against its futures currency
    /// pair. Every order symbol must match a futures pair known to ExchangeInfoService. One unknown
    /// symbol throws NotImplementedException while the dictionary is being built, which happens
    /// before the loop, so no order from this request is added and initialization fails.
    /// </summary>
    private async Task UpdateFuturesOrdersAsync()
    {
        var pairsToUpdate = ExchangeInfoService.GetAllCurrencyPairs(ExchangeType);

        // Open orders are requested without a symbol argument, so one call covers every futures
        // symbol.
        var webRequest = await _restClient!.FuturesApi.Trading.GetOpenOrdersAsync();
            
        ExchangeException.ThrowIfNotSuccess(webRequest);
            
        // Grouping by the resolved pair object gives orders for the same symbol one shared key.
        // Symbols are compared with Str.Equals and only pairs with MarketType.Futures qualify, so
        // a spot pair with the same symbol is never picked.
        foreach (var item in webRequest.Data
            .GroupBy(x => pairsToUpdate.FirstOrDefault(y => 
                y.MarketType == MarketType.Futures &&
                Str.Equals(y.Symbol, x.Symbol)) ?? 
                throw new NotImplementedException("This operation shouldn't cause any errors"))
            .ToDictionary(static x => x.Key, 
                static x => new EnhancedObservableCollection<Order>(x.Select(y => TradeMapper.ToCommon(x.Key, y)))))
        {
            Orders.AddRange(item.Value);
        }
    }
    
    /// <summary>
    /// Spot counterpart of the futures loader: the same grouping and mapping, matching only
    /// MarketType.Spot pairs, and throwing the same exception on an unmatched symbol.
    /// </summary>
    private async Task UpdateSpotOrdersAsync()
    {
        var pairsToUpdate = ExchangeInfoService.GetAllCurrencyPairs(ExchangeType);

        var webRequest = await _restClient!.SpotApi.Trading.GetOpenOrdersAsync();
            
        ExchangeException.ThrowIfNotSuccess(webRequest);
            
        foreach (var item in webRequest.Data
            .GroupBy(x => pairsToUpdate.FirstOrDefault(y => 
                y.MarketType == MarketType.Spot &&
                Str.Equals(y.Symbol, x.Symbol)) ?? 
                throw new NotImplementedException("This operation shouldn't cause any errors"))
            .ToDictionary(static x => x.Key, 
                static x => new EnhancedObservableCollection<Order>(x.Select(y => TradeMapper.ToCommon(x.Key, y)))))
        {
            Orders.AddRange(item.Value);
        }
    }

    /// <summary>
    /// Stores open futures positions, starts price updates for their pairs, and refreshes leverage
    /// on every matching pair.
    /// </summary>
    private async Task UpdatePositionsAsync(IEnumerable<AsterPosition> positions)
    {
        var pairsToUpdate = ExchangeInfoService.GetAllCurrencyPairs(ExchangeType);

        // A position counts as open only when its amount is non-zero and its entry price is set
        // and non-zero; a null entry price reads as 0 and is dropped. For example, amount 0.3 with
        // entry 2500 is kept, while amount 0 with any entry is not.
        foreach (var item in positions
            .Where(static x => x.PositionAmount != 0 && x.AverageEntryPrice.GetValueOrDefault() != 0)
            .GroupBy(x => pairsToUpdate.FirstOrDefault(y => 
                y.MarketType == MarketType.Futures &&
                Str.Equals(y.Symbol, x.Symbol)) ?? 
                throw new NotImplementedException("This operation shouldn't cause any errors"))
            .ToDictionary(
                static x => x.Key,
                static x => new EnhancedObservableCollection<Position>(x.Select(y => TradeMapper.ToCommon(x.Key, y)))))
        {
            Positions.AddRange(item.Value);

            // Price tracking starts for each pair holding an open position. The returned task is
            // not awaited, so the loop does not wait on price updates.
            PriceUpdater.BeginUpdatingAsync(item.Key);
        }

        // This pass walks every returned position, including the empty ones filtered out above, so
        // a pair's leverage is set even when nothing is held. Symbols ExchangeInfoService does not
        // resolve are skipped.
        foreach (var position in positions)
        {
            var pair = ExchangeInfoService.GetCurrencyPair(position.Symbol!, ExchangeType, MarketType.Futures);

            if (pair != null)
            {
                // Leverage is written onto the shared pair object, the same field ChangeLeverage
                // updates after a successful request.
                pair.Leverage = (int)position.Leverage!;
            }
        }
    }

    /// <summary>
    /// Converts spot balances into Spot-typed assets. The base and second base currencies always
    /// pass the filter, even at zero; other coins pass only with a non-zero free or total balance.
    /// Wallet balance is free plus locked and unrealized PnL is 0. For example, free 40 and locked
    /// 10 give available 40 and wallet 50.
    /// </summary>
    private async Task UpdateAssetsAsync(AsterSpotAccountInfo accountInfo)
    {
        foreach (var item in accountInfo.Balances
            .Where(static x => 
                Str.Equals(x.Asset, Constants.BASE_CURRENCY) ||
                Str.Equals(x.Asset, Constants.SECOND_BASE_CURRENCY) ||
                x.Free + x.Locked != 0 ||
                x.Free != 0)
            .ToDictionary(static x => new AssetKey(CommonExchangeType.Aster, CommonAccountType.Spot, x.Asset), 
                static x => new Asset
                {
                    ExchangeType = CommonExchangeType.Aster,
                    AccountType = CommonAccountType.Spot,
                    AssetName = x.Asset!,
                    AvailableBalance = x.Free,
                    UnrealizedPnl = 0,
                    WalletBalance = x.Free + x.Locked
                }))
        {
            Assets.Add(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Futures counterpart: keeps the base currencies and any asset with a non-zero wallet or
    /// available balance, and carries the exchange's unrealized profit into UnrealizedPnl.
    /// </summary>
    private async Task UpdateAssetsAsync(AsterAccountInfo accountInfo)
    {
        foreach (var item in accountInfo.Assets
            .Where(static x => 
                Str.Equals(x.Asset, Constants.BASE_CURRENCY) ||
                Str.Equals(x.Asset, Constants.SECOND_BASE_CURRENCY) ||
                x.WalletBalance != 0 ||
                x.AvailableBalance != 0)
            .ToDictionary(static x => new AssetKey(CommonExchangeType.Aster, CommonAccountType.Futures, x.Asset), 
                static x => new Asset
                {
                    ExchangeType = CommonExchangeType.Aster,
                    AccountType = CommonAccountType.Futures,
                    AssetName = x.Asset!,
                    AvailableBalance = x.AvailableBalance,
                    UnrealizedPnl = x.UnrealizedProfit,
                    WalletBalance = x.WalletBalance,
                }))
        {
            Assets.Add(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Cancels one order through the endpoint matching its pair's market type. The order Id must
    /// parse as a long, otherwise long.Parse throws FormatException before any request is sent. The
    /// response goes to the helper together with the order, and this method itself shows no
    /// notification.
    /// </summary>
    private async Task CancelOrder(Order order)
    {
        var currencyPair = order.CurrencyPair;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            var webRequest = await _restClient!.SpotApi.Trading.CancelOrderAsync(currencyPair.Symbol, long.Parse(order.Id));

            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, webRequest);
        }
        else
        {
            var webRequest = await _restClient!.FuturesApi.Trading.CancelOrderAsync(currencyPair.Symbol, long.Parse(order.Id));

            TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, currencyPair, webRequest);
        }
    }

    /// <summary>
    /// Cancels a given list of orders for one pair; an empty list returns without any request.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (orders.Count == 0) return;

        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Spot cancellations start one per order and are not awaited, so this method returns
            // before they complete and exceptions inside CancelOrder are not observed here.
            foreach (var order in orders)
                _ = CancelOrder(order);

            return;
        }
        
        // By chunking up to only 10 orders we decrease the chance of API action rate errors
        var chunks = orders.Chunk(10).Select(static x => x.ToList());
        
        // Chunks are sent one after another. For example, 23 orders become requests of 10, 10 and
        // 3 ids, and each response is passed to the helper with only that chunk's orders.
        foreach (var chunk in chunks)
        {
            // Ids are parsed as long, so a non-numeric Id throws FormatException and no later
            // chunk is sent.
            var ids = new List<long>(chunk.Select(static x => long.Parse(x.Id)));
            var webRequest = await _restClient!.FuturesApi.Trading.CancelMultipleOrdersAsync(currencyPair.Symbol, ids);
            
            TradeSubServiceOperationsHelper.TryRemoveOrdersIfSuccess(chunk, currencyPair, webRequest);
        }
    }

    /// <summary>
    /// Asks the exchange to cancel every open order for the pair. Only a failure is handled here,
    /// by notification; local orders are not removed by this method.
    /// </summary>
    public override async Task CancelOrders(CurrencyPair currencyPair)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var webRequest = await _restClient!.SpotApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
            
            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
        }
        else
        {
            var webRequest = await _restClient!.FuturesApi.Trading.CancelAllOrdersAsync(currencyPair.Symbol);
            
            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
        }
    }

    /// <summary>
    /// Cancels each locally known Aster order one at a time. Each order is routed by its own pair's
    /// market type, so spot and futures orders can be mixed in one pass.
    /// </summary>
    public override async Task CancelAllOrders()
    {
        foreach (var order in Orders.GetItems(static x => x.CurrencyPair.ExchangeType == CommonExchangeType.Aster))
        { 
            await CancelOrder(order);
        }
    }

    /// <summary>
    /// Closes with a market order on the opposite side: a long sells and a short buys. It uses the
    /// absolute quantity, so the sign of position.Quantity does not matter.
    /// </summary>
    public override async Task ClosePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position != null)
        {
            var qty = Math.Abs(position.Quantity);
            // reduceOnly is true so the futures order can only shrink the position; the spot
            // branch of PlaceMarketOrder does not send reduceOnly.
            await PlaceMarketOrder(currencyPair, qty,
                position.RealPositionSide == RealPositionSide.Long ? OrderSide.Sell : OrderSide.Buy, true);
        }
        else
        {
            NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                L.Instance[TranslationKey.NoPositionsFound]);
        }
    }

    /// <summary>
    /// Flips the position with one market order of twice its size. For example, a long of 0.5 sells
    /// 1.0: the first 0.5 closes the long and the rest opens a 0.5 short. reduceOnly stays null
    /// because the order has to exceed the current size.
    /// </summary>
    public override async Task ReversePosition(CurrencyPair currencyPair)
    {
        var position = Positions.GetFirst(currencyPair);

        if (position != null)
        {
            var qty = Math.Abs(position.Quantity) * 2;
            if (position.RealPositionSide == RealPositionSide.Long)
            {
                await PlaceMarketOrder(currencyPair, qty,  OrderSide.Sell);
            }
            else
            {
                await PlaceMarketOrder(currencyPair, qty,  OrderSide.Buy);
            }
        }
        else
        {
            NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                L.Instance[TranslationKey.NoPositionsFound]);
        }
    }

    /// <summary>
    /// Only futures pairs are handled; a spot pair returns without a request. The local leverage
    /// changes only after the exchange accepts the new value, so a failure keeps the old one.
    /// </summary>
    public override async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair.MarketType == MarketType.Futures)
        {
            var webRequest = await _restClient!.FuturesApi.Account.SetLeverageAsync(currencyPair.Symbol, leverage);
            
            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
                return;
            }
            
            currencyPair.Leverage = leverage;
        }
    }

    /// <summary>
    /// Chooses take-profit or stop-loss from where targetPrice sits against the spread. For a long
    /// with bid 99 and ask 101, a target of 110 is a take-profit and 90 is a stop-loss. A target of
    /// 100, inside the spread, only produces a warning. For a short the tests are mirrored: below
    /// the bid is take-profit, above the ask is stop-loss.
    /// </summary>
    public override async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice,
        decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen)
    {
        var position = Positions.GetFirst(currencyPair);
        
        if (position == null)
        {
            NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                L.Instance[TranslationKey.NoPositionsFound]);
            return;
        }
        switch (position.RealPositionSide)
        {
            case RealPositionSide.Long:
            {
                if (targetPrice > bestAskPrice)
                {
                    await PlaceOrderTakeProfit(currencyPair, position, targetPrice, shouldReopen);
                }
                else if (targetPrice < bestBidPrice)
                {
                    await PlaceOrderStopLoss(currencyPair, position, targetPrice, shouldReopen);
                }
                else
                {
                    NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                        L.Instance[TranslationKey.Nope], NotificationType.Warning);    
                }    
                break;
            }
            case RealPositionSide.Short:
            {
                if (targetPrice < bestBidPrice)
                {
                    await PlaceOrderTakeProfit(currencyPair, position, targetPrice, shouldReopen);
                }
                else if (targetPrice > bestAskPrice)
                {
                    await PlaceOrderStopLoss(currencyPair, position, targetPrice, shouldReopen);
                }
                else
                {
                    NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                        L.Instance[TranslationKey.Nope], NotificationType.Warning);    
                }
                
                break;
            }
            // Any other RealPositionSide value gets the same warning and no order is sent.
            default:
                NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], 
                    L.Instance[TranslationKey.Nope], NotificationType.Warning);
                break;
        }    
    }

    /// <summary>
    /// Places a stop-market order that closes the position at targetPrice. With reopen set, the
    /// first existing local stop-loss order for the pair is cancelled first. Without reopen, the
    /// new order is added alongside any existing one.
    /// </summary>
    private async Task PlaceOrderStopLoss(CurrencyPair pair, Position position, decimal targetPrice, bool reopen)
    {
        var existingOrder = Orders.GetFirst(pair, static x => x.Type == CommonOrderType.StopLossMarket);

        if (reopen && existingOrder is not null)
        {
            await CancelOrder(existingOrder);
        }

        var side = position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;

        // Spot sends an explicit quantity floored to the lot step, with a null step passed as 0,
        // and the absolute value is used below.
        if (pair.MarketType == MarketType.Spot)
        {
            var quantity = ExchangeUtils.TryFloorToPrecision(position.Quantity, pair.LotQuantityStep ?? 0m);

            var webRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(pair.Symbol,
                side, OrderType.StopMarket, quantity: Math.Abs(quantity),
                newClientOrderId: ExchangeReferralHelper.Get(pair), stopPrice: targetPrice);

            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, pair);
            }
        }
        else
        {
            // The common position side maps one to one onto Aster's enum, and any unmapped value
            // falls back to Both.
            var positionSide = position.Side switch
            {
                CommonPositionSide.Long => PositionSide.Long,
                CommonPositionSide.Short => PositionSide.Short,
                CommonPositionSide.Both => PositionSide.Both,
                _ => PositionSide.Both
            };

            // quantity 0 with closePosition true asks the exchange to close the position on
            // trigger rather than fill a fixed size. workingType Contract triggers on the contract
            // price, and price protection is on.
            var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(pair.Symbol,
                side, OrderType.StopMarket, quantity: 0, positionSide: positionSide,
                timeInForce: TimeInForce.Hidden, newClientOrderId: ExchangeReferralHelper.Get(pair),
                stopPrice: targetPrice, closePosition: true,
                workingType: WorkingType.Contract, priceProtect: true);
            
            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, pair);
            }
        }
    }

    /// <summary>
    /// Mirror of PlaceOrderStopLoss using take-profit-market orders. reopen cancels the first
    /// existing local take-profit order for the pair before the new one is sent.
    /// </summary>
    private async Task PlaceOrderTakeProfit(CurrencyPair pair, Position position, decimal targetPrice, bool reopen)
    {
        var existingOrder = Orders.GetFirst(pair, static x => x.Type == CommonOrderType.TakeProfitMarket);

        if (reopen && existingOrder is not null)
        {
            await CancelOrder(existingOrder);
        }

        var side = position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;

        if (pair.MarketType == MarketType.Spot)
        {
            var quantity = ExchangeUtils.TryFloorToPrecision(position.Quantity, pair.LotQuantityStep ?? 0m);

            var webRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(pair.Symbol,
                side, OrderType.TakeProfitMarket, quantity: Math.Abs(quantity),
                newClientOrderId: ExchangeReferralHelper.Get(pair), stopPrice: targetPrice);

            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, pair);
            }
        }
        else
        {
            var positionSide = position.Side switch
            {
                CommonPositionSide.Long => PositionSide.Long,
                CommonPositionSide.Short => PositionSide.Short,
                CommonPositionSide.Both => PositionSide.Both,
                _ => PositionSide.Both
            };

            var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(pair.Symbol,
                side, OrderType.TakeProfitMarket, quantity: 0, positionSide: positionSide,
                timeInForce: TimeInForce.Hidden, newClientOrderId: ExchangeReferralHelper.Get(pair),
                stopPrice: targetPrice, closePosition: true,
                workingType: WorkingType.Contract, priceProtect: true);
            
            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, pair);
            }
        }
    }

    /// <summary>
    /// Normalizes the request before routing it. ExchangeUtils converts the amount into a lot
    /// quantity for the pair and unit type, the price is floored to the pair's tick size, and then
    /// forceMarketOrder picks market or limit.
    /// </summary>
    public override async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        orderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice, marketPrice,
            forceMarketOrder);
        
        orderPrice = ExchangeUtils.TryFloorToPrecision(orderPrice, currencyPair.TickSize);

        if (forceMarketOrder)
        {
            // The direct cast from TradingOperationType to OrderSide relies on both enums sharing
            // numeric values for buy and sell.
            await PlaceMarketOrder(currencyPair, orderQuantity, (OrderSide)operationType, reduceOnly);
        }
        else
        {
            await PlaceLimitOrder(currencyPair, orderQuantity, orderPrice, (OrderSide)operationType, reduceOnly);
        }
    }

    /// <summary>
    /// Places a good-till-canceled limit order. reduceOnly reaches only the futures request, and
    /// the spot request never sends a quote quantity.
    /// </summary>
    private async Task PlaceLimitOrder(CurrencyPair currencyPair, decimal qty, decimal price,
        OrderSide side, bool? reduceOnly = null)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var webRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                side, type: OrderType.Limit, quantity: qty, quoteQuantity: null, 
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair), price: price, 
                timeInForce: TimeInForce.GoodTillCanceled);

            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
            }
        }
        else
        {
            var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                side, OrderType.Limit,
                quantity: qty, price: price, timeInForce: TimeInForce.GoodTillCanceled,
                reduceOnly: reduceOnly,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair));

            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
            }
        }
    }

    private async Task PlaceMarketOrder(CurrencyPair currencyPair, decimal qty, OrderSide side,
        bool? reduceOnly = null)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            // Spot market orders send a base quantity floored to the lot step and no price.
            qty = ExchangeUtils.TryFloorToPrecision(qty, currencyPair.LotQuantityStep ?? 0m);
            
            var webRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                side, type: OrderType.Market, quantity: qty, quoteQuantity: null, 
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair), price: null);

            if (!webRequest.Success)
            {
                NotificationManager.ShowNotification(webRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
            }            
        }
        else
        {
            // The futures quantity is split by WithMarketQtyChunksAsync and each piece goes out as
            // its own market order. Each result is notified or recorded separately, so some pieces
            // can be placed while others fail.
            await TradeSubServiceOperationsHelper.WithMarketQtyChunksAsync(currencyPair, qty, async m =>
            {
                var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(currencyPair.Symbol, side, 
                    OrderType.Market, quantity: m, reduceOnly: reduceOnly,
                    newClientOrderId: ExchangeReferralHelper.Get(currencyPair));
                
                if (!webRequest.Success)
                {
                    NotificationManager.ShowNotification(webRequest.Error);
                }
                else
                {
                    TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
                }
            });
        }
    }

    public override async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, 
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, 
        bool isLimit, decimal percentRange)
    {
        // A non-lot amount is divided by the market price and rounded to the pair's lot precision;
        // for example, 500 at a price of 25000 gives 0.02. A zero market price with a non-lot unit
        // throws DivideByZeroException.
        orderQuantity = unitType == TradingUnitType.Lot ?
            orderQuantity : 
            Math.Round(orderQuantity / marketPrice, currencyPair.LotQuantityPrecision);
        
        if (isLimit)
        {
            await PlaceStopLimitOrder(currencyPair, operationType, orderQuantity, stopPrice, marketPrice, percentRange);
        }
        else
        {
            await PlaceStopMarketOrder(currencyPair, operationType, orderQuantity, stopPrice, marketPrice);
        }
    }

    /// <summary>
    /// Stop-limit order. The limit price is offset from the trigger by percentRange, toward
    /// the worse side. For example, trigger 100 at 1% gives a limit of 101 for a long and 99 for a
    /// short.
    /// </summary>
    private async Task PlaceStopLimitOrder(CurrencyPair currencyPair, TradingOperationType operation, 
        decimal orderQty, decimal triggerPrice, decimal marketPrice, decimal percentRange)
    {
        OrderSide side = operation == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        // With trigger 200 and percentRange 0.5 the offset is 1, so a buy gets limit 201 and a
        // sell 199, rounded with the precision TradeUtilities derives from the trigger price.
        var priceOffset = triggerPrice * percentRange / 100;
        var limitPrice = triggerPrice + (operation == TradingOperationType.Buy ? priceOffset : -priceOffset);
        limitPrice = Math.Round(limitPrice, TradeUtilities.GetPrecisionFraction(triggerPrice));

        // The order type follows where the trigger sits against the market. A buy triggering at or
        // above the current price, or a sell at or below it, becomes Stop; otherwise the type
        // stays TakeProfit. For example, a buy at market 100 with trigger 110 is Stop, and with
        // trigger 90 it is TakeProfit.
        var orderType = OrderType.TakeProfit;
        switch (operation)
        {
            case TradingOperationType.Buy:
                if (marketPrice <= triggerPrice)
                {
                    orderType = OrderType.Stop;
                }
                break;
            case TradingOperationType.Sell:
                if (marketPrice >= triggerPrice)
                {
                    orderType = OrderType.Stop;
                }
                break;
        }
        
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var spotRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                side, orderType, quantity: orderQty, price: limitPrice,
                timeInForce: TimeInForce.GoodTillCanceled,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair), stopPrice: triggerPrice);

            if (!spotRequest.Success)
            {
                NotificationManager.ShowNotification(spotRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(spotRequest, currencyPair);
            }
            return;
        }

        // Futures stop-limit orders always go in with PositionSide.Both and no reduceOnly flag.
        var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(
            currencyPair.Symbol, side, orderType, 
            quantity: orderQty, price: limitPrice, positionSide: PositionSide.Both,
            timeInForce: TimeInForce.GoodTillCanceled, newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
            stopPrice: triggerPrice);
        
        if (!webRequest.Success)
        {
            NotificationManager.ShowNotification(webRequest.Error);
        }
        else
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
        }             
    }

    /// <summary>
    /// Same type choice as the stop-limit path, but with market variants: StopMarket when the
    /// trigger lies beyond the market in the order's direction, TakeProfitMarket otherwise. No
    /// limit price is sent.
    /// </summary>
    private async Task PlaceStopMarketOrder(CurrencyPair currencyPair, TradingOperationType operation,
        decimal orderQty, decimal triggerPrice, decimal marketPrice)
    {
        OrderSide side = operation == TradingOperationType.Buy ? OrderSide.Buy : OrderSide.Sell;

        var orderType = OrderType.TakeProfitMarket;
        switch (operation)
        {
            case TradingOperationType.Buy:
                if (marketPrice <= triggerPrice)
                {
                    orderType = OrderType.StopMarket;
                }
                break;
            case TradingOperationType.Sell:
                if (marketPrice >= triggerPrice)
                {
                    orderType = OrderType.StopMarket;
                }
                break;
        }
        
        if (currencyPair.MarketType == MarketType.Spot)
        {
            var spotRequest = await _restClient!.SpotApi.Trading.PlaceOrderAsync(currencyPair.Symbol,
                side, orderType, quantity: orderQty,
                newClientOrderId: ExchangeReferralHelper.Get(currencyPair), stopPrice: triggerPrice);

            if (!spotRequest.Success)
            {
                NotificationManager.ShowNotification(spotRequest.Error);
            }
            else
            {
                TradeSubServiceOperationsHelper.TryGetOrAddOrder(spotRequest, currencyPair);
            }
            return;
        }

        var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(
            currencyPair.Symbol, side, orderType, 
            quantity: orderQty, positionSide: PositionSide.Both,
            timeInForce: TimeInForce.GoodTillCanceled, newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
            stopPrice: triggerPrice);
        
        if (!webRequest.Success)
        {
            NotificationManager.ShowNotification(webRequest.Error);
        }
        else
        {
            TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);  
        }            
    }
    
    /// <summary>
    /// Spot pairs use the base implementation. For futures the order needs an open position and
    /// takes its full absolute size. It sells for a long or buys for a short, with reduceOnly set.
    /// </summary>
    public override async Task PlaceTrailingStopOrder(CurrencyPair currencyPair, decimal callbackRatePercent,
        decimal bestBidPrice, decimal bestAskPrice, decimal? activationPrice = null)
    {
        if (currencyPair.MarketType == MarketType.Spot)
        {
            await base.PlaceTrailingStopOrder(currencyPair, callbackRatePercent, bestBidPrice, bestAskPrice,
                activationPrice);
            return;
        }

        var position = Positions.GetFirst(currencyPair);
        if (position is null)
        {
            NotificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes],
                L.Instance[TranslationKey.NoPositionsFound]);
            return;
        }

        var triggerDirection = position.RealPositionSide == RealPositionSide.Long
            ? OrderSide.Sell
            : OrderSide.Buy;

        var positionSide = position.Side switch
        {
            CommonPositionSide.Long => PositionSide.Long,
            CommonPositionSide.Short => PositionSide.Short,
            CommonPositionSide.Both => PositionSide.Both,
            _ => PositionSide.Both
        };

        var quantity = Math.Abs(position.Quantity);

        // A non-positive tick size falls back to 0.01 before the activation price is computed from
        // direction, bid, ask and any supplied activationPrice.
        var tickSize = currencyPair.TickSize > 0 ? currencyPair.TickSize : 0.01m;
        var computedActivationPrice = TradeUtilities.GetTrailingStopActivatePrice(
            position.RealPositionSide == RealPositionSide.Long,
            bestBidPrice,
            bestAskPrice,
            tickSize,
            activationPrice);
        // The callback percentage is clamped into 0.1 to 10; for example, 15 becomes 10 and 0.05
        // becomes 0.1.
        var callbackRate = Math.Clamp(callbackRatePercent, 0.1m, 10m);

        var webRequest = await _restClient!.FuturesApi.Trading.PlaceOrderAsync(
            currencyPair.Symbol,
            triggerDirection,
            OrderType.TrailingStopMarket,
            quantity: quantity,
            positionSide: positionSide,
            newClientOrderId: ExchangeReferralHelper.Get(currencyPair),
            activationPrice: computedActivationPrice,
            callbackRate: callbackRate,
            workingType: WorkingType.Contract,
            reduceOnly: true);

        if (!webRequest.Success)
        {
            NotificationManager.ShowNotification(webRequest.Error);
        }
        else
        {
            // The recorded order gets the computed activation price as both ActivationPrice and
            // Price and is pushed back through UpdateOrder, so the local order shows the trigger
            // level.
            var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(webRequest, currencyPair);
            if (order is not null)
            {
                order.ActivationPrice = computedActivationPrice;
                order.Price = computedActivationPrice;
                TradeSubServiceOperationsHelper.UpdateOrder(order);
            }

            // The success notification is shown even when no local order was recorded. Its title
            // joins exchange, market type and symbol with the localized separator, and its body
            // formats the activation price with COIN_PRICE_FORMAT.
            NotificationManager.ShowNotification(
                string.Join(L.Instance[TranslationKey.TriStrConcat],
                    currencyPair.ExchangeType.ToString(),
                    currencyPair.MarketType.ToString(),
                    currencyPair.Symbol),
                string.Format(JalbeDex.ApplicationCore.Localization.Services.L.Instance[TranslationKey.TrailingStopPlacedWithPrice],
                    computedActivationPrice.ToString(Constants.COIN_PRICE_FORMAT)));
        }
    }
}
