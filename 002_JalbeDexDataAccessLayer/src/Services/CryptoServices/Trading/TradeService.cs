/*
 * Routes trading requests for a currency pair to one of several exchange-specific sub-services and
 * keeps position and asset figures current as market prices arrive. Each public operation looks up
 * the active API key for the pair's exchange, shows a warning or returns quietly when none exists,
 * and picks the sub-service by the exchange type plus whether that key's environment is TigerX.
 * Most order operations go through the operations helper, which receives the orders or order
 * parameters and a delegate that makes the actual sub-service call. Price updates from the price
 * updater recompute unrealized PnL per position and per quote asset, then feed the trailing-stop
 * simulation. Closing all positions runs under a single-slot semaphore.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.AsterSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BlofinSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BybitSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HtxSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HyperLiquidSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.LighterSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.MexcSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.OkxSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using Binance.Net.Enums;
using CommonExchangeType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonExchangeType;
using CommonOrderType = JalbeDex.ApplicationCore.Primitives.Enums.Trade.CommonOrderType;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

/// <summary>
/// Initialization finishes only when every registered sub-service's InitializeTask has completed.
/// Dispose must be called to detach the price-update handler that the constructor attaches.
/// </summary>
public sealed class TradeService : InitializableService, ITradeService, IDisposable
{
    /// <summary>
    /// Supplies the active API key per exchange type; its Environment value decides which
    /// sub-service handles a call.
    /// </summary>
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    private readonly PriceUpdater _priceUpdater;
    /// <summary>
    /// Every order-placing and cancelling call except trailing stops, closing, reversing and
    /// leverage changes is wrapped by this helper rather than sent straight to a sub-service.
    /// </summary>
    private readonly TradeSubServiceOperationsHelper _operationsHelper;
    private readonly AppConfiguration _appConfiguration;
    private readonly IHandlingNotificationManager _notificationManager;
    /// <summary>
    /// Created here rather than injected, and shares this service's Orders collection; it receives
    /// every market price after the PnL update.
    /// </summary>
    private readonly TrailingStopSimulationRunner _trailingStopSimulationRunner;
    /// <summary>
    /// Keyed by exchange type and a TigerX flag. Only the Binance type has an entry with the flag
    /// set to true, so a lookup for any other exchange whose active key has the TigerX environment
    /// throws KeyNotFoundException.
    /// </summary>
    private readonly IReadOnlyDictionary<(CommonExchangeType, bool IsTigerX), TradeSubServiceBase> _subServices;

    public TradingCollection<Order> Orders { get; }
    public TradingCollection<Position> Positions { get; }
    public AssetCollection Assets { get; }
    public ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> PendingOrders { get; }
    public CumulativeAsset CumulativeAsset { get; }

    /// <summary>
    /// A count of one lets only one close-all run at a time; a second CloseAllPositions call waits
    /// and then runs against whatever positions remain.
    /// </summary>
    private readonly SemaphoreSlim _unwindSemaphore = new(1);

    public TradeService(
        TradingInformationContainer tradingInformationContainer, 
        BinanceTradeSubService binanceTradeSubService,
        BybitTradeSubService bybitTradeSubService,
        OkxTradeSubService okxTradeSubService,
        KucoinTradeSubService kucoinTradeSubService,
        GateTradeSubService gateTradeSubService,
        BitgetTradeSubService bitgetTradeSubService,
        TigerXTradeSubService tigerXTradeSubService,
        MexcTradeSubService mexcTradeSubService,
        AsterTradeSubService asterTradeSubService,
        HyperLiquidTradeSubService hyperLiquidTradeSubService,
        LighterTradeSubService lighterTradeSubService,
        BlofinTradeSubService blofinTradeSubService,
        HTXTradeSubService htxTradeSubService,
        ConnectionsConfigurationService connectionsConfigurationService, 
        PriceUpdater priceUpdater, 
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager)
    {
        (Orders, Positions, Assets, PendingOrders, CumulativeAsset) = tradingInformationContainer;
        // The five collections above come from the container by deconstruction, so this service
        // works on the container's collections instead of building its own.
        _connectionsConfigurationService = connectionsConfigurationService;
        _priceUpdater = priceUpdater;
        // From here on, every price update reaches ReactToMarketPriceUpdated until Dispose removes
        // the handler.
        _priceUpdater.MarketPriceUpdated += ReactToMarketPriceUpdated;
        _operationsHelper = tradeSubServiceOperationsHelper;
        _appConfiguration = appConfiguration;
        _notificationManager = notificationManager;
        // The simulation runner reads the generic order-book settings once, when it is created
        // here.
        _trailingStopSimulationRunner = new TrailingStopSimulationRunner(Orders, _appConfiguration.OrderBookGenericConfiguration);

        _subServices = new Dictionary<(CommonExchangeType, bool IsTigerX), TradeSubServiceBase>
        {
            // Each exchange maps to its own sub-service with the flag false; the single true entry
            // sends the Binance type to the TigerX sub-service.
            [(CommonExchangeType.Binance, false)] = binanceTradeSubService,
            [(CommonExchangeType.Bybit, false)] = bybitTradeSubService,
            [(CommonExchangeType.OKX, false)] = okxTradeSubService,
            [(CommonExchangeType.Kucoin, false)] = kucoinTradeSubService,
            [(CommonExchangeType.Gate, false)] = gateTradeSubService,
            [(CommonExchangeType.Bitget, false)] = bitgetTradeSubService,
            [(CommonExchangeType.Binance, true)] = tigerXTradeSubService,
            [(CommonExchangeType.Mexc, false)] = mexcTradeSubService,
            [(CommonExchangeType.Aster, false)] = asterTradeSubService,
            [(CommonExchangeType.HyperLiquid, false)] = hyperLiquidTradeSubService,
            [(CommonExchangeType.Lighter, false)] = lighterTradeSubService,
            [(CommonExchangeType.Blofin, false)] = blofinTradeSubService,
            [(CommonExchangeType.HTX, false)] = htxTradeSubService
        };
    }

    /// <summary>
    /// Only awaits the sub-services' own initialization tasks and does not start them, so this
    /// service finishes initializing at the same time as its slowest sub-service.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct = default)
    {
        await Task.WhenAll(_subServices.Values.Select(b => b.InitializeTask));
    }

    /// <summary>
    /// Cancels exactly the orders the caller passes, not the ones stored for the pair. A null pair
    /// makes the method return without doing anything or showing a notice.
    /// </summary>
    public async Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        if (currencyPair is not null)
        {
            // A missing key stops the operation with a warning; the key's environment is read
            // again inside the delegate to choose the sub-service.
            var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);
            
            if (apiKey is null)
            {
                _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                    $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                    NotificationType.Warning);
                return;
            }

            // The caller's list is handed to the helper through a factory, and the helper supplies
            // the list the delegate receives as intent.
            await _operationsHelper.TryExecuteTradingOperation(currencyPair, () => orders,
                intent => _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].CancelOrders(currencyPair, intent));
        }
    }

    /// <summary>
    /// Cancels every stored order for the pair by letting the helper read them from Orders.GetItems
    /// when the operation runs.
    /// </summary>
    public async Task CancelOrders(CurrencyPair currencyPair)
    {
        if (currencyPair is not null)
        {
            var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

            if (apiKey is null)
            {
                _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                    $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                    NotificationType.Warning);
                return;
            }

            await _operationsHelper.TryExecuteTradingOperation(currencyPair, () => Orders.GetItems(currencyPair),
                intent => _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].CancelOrders(currencyPair, intent));
        }
    }

    /// <summary>
    /// Unlike the overloads above, a missing API key ends this method quietly without a
    /// notification.
    /// </summary>
    public async Task CancelTrailingStopOrders(CurrencyPair currencyPair)
    {
        if (currencyPair is not null)
        {
            var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

            if (apiKey is not null)
            {
                // Selects trailing-stop market and trailing-stop limit orders under the
                // collection's read lock and copies them into a list, so the helper gets a
                // snapshot that later changes to the collection do not affect.
                await _operationsHelper.TryExecuteTradingOperation(currencyPair, () => Orders.LinqWithReadLock(currencyPair, orders => orders.Where(o => o.Type is CommonOrderType.TrailingStopMarket or CommonOrderType.TrailingStopLimit).ToList()),
                    intent =>
                    {
                        // With no trailing-stop orders there is nothing to send, so a completed
                        // task is returned and the sub-service is never called.
                        if (intent.Count == 0)
                        {
                            return Task.CompletedTask;
                        }

                        return _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].CancelOrders(currencyPair, intent);
                    });
            }
        }
    }

    /// <summary>
    /// Cancels only orders of type Limit; like the trailing-stop variant it stays silent when there
    /// is no API key, and it does not check for an empty selection.
    /// </summary>
    public async Task CancelLimitOrders(CurrencyPair currencyPair)
    {
        if (currencyPair is not null)
        {
            var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

            if (apiKey is not null)
            {
                await _operationsHelper.TryExecuteTradingOperation(currencyPair, () => Orders.LinqWithReadLock(currencyPair, orders => orders.Where(o => o.Type == CommonOrderType.Limit).ToList()),
                    intent => _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].CancelOrders(currencyPair, intent));
            }
        }
    }

    /// <summary>
    /// The loop runs on a thread-pool thread. Activity is checked by exchange type alone, so for an
    /// active Binance type both the normal and the TigerX sub-service are called whatever the key's
    /// environment.
    /// </summary>
    public async Task CancelAllOrders() => await Task.Run(() =>
    {
        foreach (var ((exchangeType, _), service) in _subServices)
        {
            if (_connectionsConfigurationService.IsActive(exchangeType))
            {
                service.CancelAllOrders();
            }
        }
    });

    /// <summary>
    /// Sends the close straight to the sub-service on a thread-pool thread, without the operations
    /// helper; a missing key produces a warning and no close.
    /// </summary>
    public async Task ClosePosition(CurrencyPair currencyPair)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }
            
        await Task.Run(async () => await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].ClosePosition(currencyPair));
    }
    
    /// <summary>
    /// Same checks and routing as ClosePosition; how the reversal is carried out is left entirely
    /// to the sub-service.
    /// </summary>
    public async Task ReversePosition(CurrencyPair currencyPair)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        await Task.Run(async () => await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].ReversePosition(currencyPair));
    }
    
    /// <summary>
    /// The leverage value goes to the sub-service unchecked; a null pair or a missing key stops the
    /// call before routing.
    /// </summary>
    public async Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }
        
        await Task.Run(async () => await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].ChangeLeverage(currencyPair, leverage));
    }
    
    /// <summary>
    /// The pair may be null here; a null pair or a missing key ends the method without any
    /// notification.
    /// </summary>
    public async Task RefreshLeverageAsync(CurrencyPair? currencyPair)
    {
        if (currencyPair is not null)
        {
            var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

            if (apiKey is not null)
            {
                var currencyPairExchangeSubService = _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))];
                await currencyPairExchangeSubService.RefreshLeverageAsync(currencyPair);
            }
        }
    }

    /// <summary>
    /// Places one combined target order; shouldReopen is passed to the sub-service unchanged and
    /// defaults to true.
    /// </summary>
    public async Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen = true)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        // The helper gets fixed descriptors (Lot, Buy, zero quantity, TpSlOrder) with targetPrice
        // as the price, whatever the real side of the position is.
        await _operationsHelper.TryExecuteTradingOperation(currencyPair, TradingUnitType.Lot, TradingOperationType.Buy, decimal.Zero, targetPrice, CommonOrderType.TpSlOrder,
            async () => await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].PlaceStopLossTakeProfit(currencyPair, targetPrice, bestBidPrice, bestAskPrice, shouldReopen));
    }

    /// <summary>
    /// Returns false for a null pair and when no active key exists, so only a present key whose
    /// environment is TigerX yields true.
    /// </summary>
    public bool IsTigerX(CurrencyPair currencyPair)
    {
        if (currencyPair is null)
        {
            return false;
        }

        var connection = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);
        return connection?.Environment.Equals(ExchangeEnvironment.TigerX) == true;
    }

    /// <summary>
    /// Like PlaceStopLossTakeProfit, but it forwards both a stop-loss and a take-profit price; only
    /// the stop-loss price is given to the helper as the operation's price.
    /// </summary>
    public async Task PlaceStopLossAndTakeProfit(CurrencyPair currencyPair, decimal stopLossPrice, decimal takeProfitPrice, decimal bestBidPrice, decimal bestAskPrice)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        await _operationsHelper.TryExecuteTradingOperation(currencyPair, TradingUnitType.Lot, TradingOperationType.Buy, decimal.Zero, stopLossPrice, CommonOrderType.TpSlOrder,
            async () => await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].PlaceStopLossAndTakeProfit(currencyPair, stopLossPrice, takeProfitPrice, bestBidPrice, bestAskPrice));
    }
    
    /// <summary>
    /// When reduceOnly is left null and an opposing position exists, this method decides it; a
    /// caller's explicit true or false is passed through unchanged.
    /// </summary>
    public async Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }
        
        await _operationsHelper.TryExecuteTradingOperation(currencyPair, unitType, operationType, orderQuantity, orderPrice, CommonOrderType.Limit, async () =>
        {
            // Finds a position whose side differs from the side this operation maps to, i.e. a
            // position the new order would work against.
            var positionOpt = Positions.GetFirst(currencyPair, p => p.RealPositionSide != TradeMapper.ToRealPositionSide(operationType));
            
            if (reduceOnly is null && positionOpt is not null)
            {
                // Adds up the absolute quantities of resting orders on the same side as the new
                // order, read under the read lock.
                var existingOrders = Orders.LinqWithReadLock(currencyPair, orders => orders.Where(o => o.Side == operationType).Sum(o => Math.Abs(o.Quantity)));
                var currentOrderQuantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, orderPrice, marketPrice);
                
                // Example: opposing position quantity 5, resting same-side orders 2, new order 3
                // lots; |2 + 3| = 5 ≥ 5, so with reversing allowed reduceOnly becomes false and
                // the order may flip the position. With only 1 lot resting the total is 4 < 5 and
                // it stays reduce-only. With reversing disabled it is always true.
                if (_appConfiguration.OrderBookGenericConfiguration.AllowReversingPositions && Math.Abs(existingOrders + currentOrderQuantity) >= Math.Abs(positionOpt.Quantity))
                {
                    reduceOnly = false;
                }
                else
                {
                    reduceOnly = true;
                }
            }
            
            // Runs with the final reduceOnly value; forceMarketOrder is passed through untouched.
            await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].PlaceOrder(currencyPair, unitType, operationType, orderQuantity, orderPrice, marketPrice, reduceOnly, forceMarketOrder);
        });
    }
    
    /// <summary>
    /// Stop orders work only for non-spot pairs; spot pairs are rejected with a warning before any
    /// key lookup.
    /// </summary>
    public async Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity, decimal marketPrice, decimal stopPrice, bool isLimit, decimal percentRange)
    {
        if (currencyPair is null)
        {
            return;
        }

        if (currencyPair.MarketType is MarketType.Spot)
        {
            _notificationManager.ShowNotification(NotificationMessages.StopOrderNotApplicableForCurrencyPairType, "Stop orders for spot environment are not supported", NotificationType.Warning);
            return;
        }
        
        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);

        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        // The helper receives stopPrice as the price and StopLimit or StopMarket according to
        // isLimit; marketPrice and percentRange reach only the sub-service.
        await _operationsHelper.TryExecuteTradingOperation(currencyPair, unitType, operationType, orderQuantity, stopPrice, isLimit ? CommonOrderType.StopLimit : CommonOrderType.StopMarket, async () =>
        {
            var exchangeSubService = _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))];

            await exchangeSubService.PlaceStopOrder(currencyPair, unitType, operationType, orderQuantity,
                        stopPrice, marketPrice, isLimit, percentRange);
        });
    }
    
    /// <summary>
    /// Computes a break-even stop from the pair's first position and places it through
    /// PlaceStopLossTakeProfit, so the key lookup and helper wrapping happen there.
    /// </summary>
    public async Task PlaceBreakEvenStopOrder(CurrencyPair currencyPair, decimal bestBidPrice, decimal bestAskPrice)
    {
        if (currencyPair is null)
        {
            return;
        }

        // Only checks whether the exchange is active; the API key itself is fetched later inside
        // PlaceStopLossTakeProfit.
        if (_connectionsConfigurationService.IsActive(currencyPair.ExchangeType) is false)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        await Task.Run(async () =>
        {
            var position = Positions.GetFirst(currencyPair);

            if (position is null)
            {
                _notificationManager.ShowNotification(NotificationMessages.FailedToExecuteRequestedOperation, NotificationMessages.AlignedPositionNotFound, NotificationType.Warning);
                return;
            }
            
            var breakEvenStopPrice = GetBreakEvenStopPrice(position);
            // The stop is placed only if it lies on the protective side of the current price:
            // below it for a long, above it for a short. A missing price or one on the wrong side
            // produces a warning instead.
            if (breakEvenStopPrice.HasValue is true && ((position.RealPositionSide is RealPositionSide.Long && breakEvenStopPrice < position.MarketPrice) || (position.RealPositionSide is RealPositionSide.Short && breakEvenStopPrice > position.MarketPrice)))
            {
                await PlaceStopLossTakeProfit(currencyPair, breakEvenStopPrice.Value, bestBidPrice, bestAskPrice);
            }
            else
            {
                _notificationManager.ShowNotification(NotificationMessages.FailedToExecuteRequestedOperation, NotificationMessages.BreakEvenStopPriceNotFound, NotificationType.Warning);
            }
        });
    }
    /// <summary>
    /// Returns null when the offset style applies and the entry price is zero or negative; any
    /// other style returns the position's own BreakEvenPrice, which may be null.
    /// </summary>
    private decimal? GetBreakEvenStopPrice(Position position)
    {
        var generic = _appConfiguration.OrderBookGenericConfiguration;
        if (generic.BreakEvenStopStyle == BreakEvenStopStyle.EntryWithOffset)
        {
            if (position.EntryPrice <= decimal.Zero)
            {
                return null;
            }
            // Example: entry 100 with a 0.5 percent offset gives a fraction of 0.005, so a long
            // targets 100.5 and a short 99.5 before the floor to the pair's tick size.
            var offsetFraction = generic.BreakEvenStopOffsetPercent / 100.0m;
            var rawTarget = position.RealPositionSide == RealPositionSide.Long
                ? position.EntryPrice * (1.0m + offsetFraction)
                : position.EntryPrice * (1.0m - offsetFraction);
            return ExchangeUtils.TryFloorToPrecision(rawTarget, position.CurrencyPair.TickSize);
        }
        return position.BreakEvenPrice;
    }
    
    /// <summary>
    /// Needs an existing position for the pair and goes straight to the sub-service without the
    /// operations helper; activationPrice is optional and passed through as given.
    /// </summary>
    public async Task PlaceTrailingStopOrder(CurrencyPair currencyPair, decimal callbackRatePercent, decimal bestBidPrice, decimal bestAskPrice, decimal? activationPrice = null)
    {
        if (currencyPair is null)
        {
            return;
        }

        var apiKey = _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType);
        if (apiKey is null)
        {
            _notificationManager.ShowNotification(NotificationMessages.NoActiveApiKeysAvailable,
                $"{NotificationMessages.FailedToFindAnyActiveApiKeys} > {currencyPair.ExchangeType}",
                NotificationType.Warning);
            return;
        }

        await Task.Run(async () =>
        {
            if (Positions.GetFirst(currencyPair) is null)
            {
                _notificationManager.ShowNotification(NotificationMessages.FailedToExecuteRequestedOperation, NotificationMessages.AlignedPositionNotFound, NotificationType.Warning);
                return;
            }

            // This is the only routed call here that catches sub-service exceptions itself and
            // turns them into an error notification with the exception message.
            try
            {
                await _subServices[(currencyPair.ExchangeType, apiKey.Environment.Equals(ExchangeEnvironment.TigerX))].PlaceTrailingStopOrder(currencyPair, callbackRatePercent, bestBidPrice, bestAskPrice, activationPrice);
            }
            catch (Exception e)
            {
                _notificationManager.ShowNotification(NotificationMessages.FailedToPlaceOrder, e.Message, NotificationType.Error);
            }
        });
    }

    /// <summary>
    /// Runs on whichever thread raises MarketPriceUpdated; it writes to position objects and the
    /// asset collection without taking this service's own locks.
    /// </summary>
    private void ReactToMarketPriceUpdated(CurrencyPair currencyPair, decimal marketPrice)
    {
        var positions = Positions.GetItems(currencyPair);

        foreach (var position in positions)
        {
            // PnL uses the absolute quantity, so the sign depends only on RealPositionSide; it is
            // rounded to two decimals before being stored.
            position.UnrealizedPnl = decimal.Round(TradeUtilities.CalculatePnL(position.RealPositionSide, marketPrice, position.EntryPrice, Math.Abs(position.Quantity)), 2);
            position.MarketPrice = marketPrice;
        }

        // The asset key uses the pair's exchange, its market type mapped with no environment, and
        // the quote asset in upper case, so the summed PnL lands on the quote-currency asset.
        var assetKey = new AssetKey(currencyPair.ExchangeType,
            TradeMapper.MapCommon(currencyPair.MarketType, currencyPair.ExchangeType, (ExchangeEnvironment?)null),
            currencyPair.QuoteAsset.ToUpper());

        // Overwrites the asset's unrealized PnL with the sum over this pair's positions only, as
        // just recalculated.
        Assets.TryUpdate(assetKey, b => b.UnrealizedPnl = positions.Sum(p => p.UnrealizedPnl));
        // The trailing-stop simulation sees the price after positions and assets have been
        // updated.
        _trailingStopSimulationRunner.OnPriceUpdate(currencyPair, marketPrice);
    }

    public void Dispose()
    {
        // Without this line the price updater keeps a reference to this service and keeps calling
        // it after disposal.
        _priceUpdater.MarketPriceUpdated -= ReactToMarketPriceUpdated;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs the unwind on a thread-pool thread; the caller's task completes when every selected
    /// close has finished.
    /// </summary>
    public async Task CloseAllPositions() => await Task.Run(UnwindAllAsync);

    private async Task UnwindAllAsync()
    {
        await _unwindSemaphore.WaitAsync();
        
        try
        {
            var tasks = new List<Task>();
            // Picks pairs that have at least one position and whose exchange is active, so
            // ClosePosition does not then warn about a missing key for inactive exchanges.
            var currencyPairs = Positions.GetCurrencyPairs(kvp =>
                _connectionsConfigurationService.IsActive(kvp.Key.ExchangeType) && kvp.Value.Count != 0);
            
            foreach (var currencyPair in currencyPairs)
            {
                // All closes start at once and run concurrently; if one fails, WhenAll still waits
                // for the rest before rethrowing.
                tasks.Add(ClosePosition(currencyPair));
            }

            await Task.WhenAll(tasks);
        }
        finally
        {
            // The slot is freed and the completion notice is shown in the finally block, so both
            // happen even when a close throws.
            _unwindSemaphore.Release();
            _notificationManager.ShowNotification(NotificationMessages.CompletedEmergencyUnwind, NotificationMessages.CompletedEmergencyUnwindDescription, NotificationType.Information);
        }
    }
}
