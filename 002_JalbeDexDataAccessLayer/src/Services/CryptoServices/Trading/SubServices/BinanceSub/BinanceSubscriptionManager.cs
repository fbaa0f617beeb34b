/*
 * Keeps in-memory Binance account state (spot and USD futures balances, futures positions, orders
 * and leverage) in step with the exchange by subscribing to the spot and futures user data streams
 * and applying each pushed event. Starting stops any running streams first, then, under the
 * inherited Lock, picks clients for the environment and builds one SubscriptionLifecycle per
 * stream; only the futures one has a keep-alive, which refreshes the REST-issued listen key. The
 * socket callbacks write into the shared Assets, Positions and Orders collections from the base
 * class. They delegate adding and removing positions and orders to
 * TradeSubServiceOperationsHelper, and stopping price tracking to PriceUpdater.
 */
namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

using Binance.Net.Clients;
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Models;
using Binance.Net.Objects.Models.Futures.Socket;
using Binance.Net.Objects.Models.Spot.Socket;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

/// <summary>
/// Manages all subscriptions for BinanceTradeService.
/// </summary>
public class BinanceSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// All dependencies go straight to the base class; this class adds only the per-environment
    /// clients and the two stream lifecycles held in the fields below.
    /// </summary>
    public BinanceSubscriptionManager(
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer)
        : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
    }

    /// <summary>
    /// Set on each start and read with the null-forgiving operator inside the subscribe and
    /// keep-alive callbacks. Those callbacks only run after StartSubscriptionsAsync has assigned
    /// them.
    /// </summary>
    private IBinanceRestClient? _binanceRestClient = null;
    private IBinanceSocketClient? _binanceSocketClient = null;
    /// <summary>
    /// Null before the first start and after a stop; HandleFuturesListenKeyExpired checks the
    /// futures field for null, so a stopped stream is not restarted.
    /// </summary>
    private SubscriptionLifecycle? _userDataStreamLifecycle = null;
    private SubscriptionLifecycle? _futuresUserDataStreamLifecycle = null;

    /// <inheritdoc/>
    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync takes Lock itself, so it is awaited before this method acquires
        // the lock rather than inside it.
        await StopSubscriptionsAsync();

        using var releaser = await Lock.LockAsync();

        (var restClient, var socketClient) = ECC.Binance(ExchangeClientVariant.ApiKey, environment);
        // Stored in fields because the subscribe callbacks run later, from inside the lifecycles,
        // and need the clients of the environment chosen here.
        _binanceRestClient = restClient;
        _binanceSocketClient = socketClient;

        // The spot stream gets no keep-alive because SubscribeToUserDataAsync returns a
        // subscription with a null ListenKey, and ResubscribeToFuturesUserDataAsync would throw on
        // that.
        _userDataStreamLifecycle = new SubscriptionLifecycle(
                subscribeAsync: SubscribeToUserDataAsync,
                keepAliveAsync: null,
                failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
                );

        // The futures stream keeps its listen key alive through ResubscribeToFuturesUserDataAsync,
        // which refreshes the key but does not open a new socket subscription.
        _futuresUserDataStreamLifecycle = new SubscriptionLifecycle(
                subscribeAsync: SubscribeToFuturesUserDataAsync,
                keepAliveAsync: ResubscribeToFuturesUserDataAsync,
                failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
                );

        // The two streams are started one after the other, spot first; each start is awaited
        // before the next.
        await _userDataStreamLifecycle.StartAsync();
        await _futuresUserDataStreamLifecycle.StartAsync();
    }

    private async Task<RenewableSubscription> SubscribeToFuturesUserDataAsync(CancellationToken ct)
    {
        // The futures user stream needs a listen key from the REST API before the socket can
        // subscribe. A failed result stops here, before any socket work.
        var listenKeyResult = await _binanceRestClient!.UsdFuturesApi.Account.StartUserStreamAsync(ct);
        ExchangeException.ThrowIfNotSuccess(listenKeyResult);
        var listenKey = listenKeyResult.Data;

        // Only leverage, account, order, algo and key-expiry events are handled; the remaining
        // callbacks are null or empty and their events are dropped.
        var updateSubscriptionResult = await _binanceSocketClient!.UsdFuturesApi.Account.SubscribeToUserDataUpdatesAsync(
            listenKey: listenKey,
            onLeverageUpdate: HandleFuturesLeverageUpdate,
            onMarginUpdate: msg => { /*No need to listen for this event as it is superseded by the OnAccountUpdate event*/ },
            onAccountUpdate: HandleFuturesAccountUpdate,
            onOrderUpdate: HandleFuturesOrderUpdate,
            onTradeUpdate: null,
            onListenKeyExpired: HandleFuturesListenKeyExpired,
            onStrategyUpdate: null,
            onGridUpdate: null,
            onConditionalOrderTriggerRejectUpdate: null,
            onAlgoUpdate: HandleFuturesAlgoOrderUpdate,
            ct: ct);

        // A failed socket subscription stops here, so the lifecycle never receives a subscription
        // without a live listen key.
        ExchangeException.ThrowIfNotSuccess(updateSubscriptionResult);

        // The listen key travels with the subscription so the keep-alive callback can refresh the
        // same key later.
        return new RenewableSubscription(
            UpdateSubscription: updateSubscriptionResult.Data,
            ListenKey: listenKey
            );
    }

    private async Task ResubscribeToFuturesUserDataAsync(RenewableSubscription subscription, CancellationToken ct)
    {
        // Only futures subscriptions carry a listen key; a spot subscription reaching this path
        // throws instead of sending a null key.
        var listenKey = subscription.ListenKey ?? throw new ArgumentNullException(Resources.SubscriptionListenKeyShouldNotBeNull);

        // Keep-alive reuses the existing key; it does not change the socket subscription or the
        // key held in the record.
        var listenKeyResult = await _binanceRestClient!.UsdFuturesApi.Account.KeepAliveUserStreamAsync(listenKey, ct);
        ExchangeException.ThrowIfNotSuccess(listenKeyResult);
    }

    private async Task<RenewableSubscription> SubscribeToUserDataAsync(CancellationToken ct)
    {
        // The spot user stream is subscribed with no listen key from this class; order, position
        // and balance events go to their handlers, and order-list, stream-terminated and
        // balance-lock events are ignored.
        var updateSubscriptionResult = await _binanceSocketClient!.SpotApi.Account.SubscribeToUserDataUpdatesAsync(
            onOrderUpdate: msg => HandleOrderUpdate(msg),
            onOrderListUpdate: null,
            onPositionUpdate: msg => HandlePositionUpdate(msg),
            onBalanceUpdate: msg => HandleBalanceUpdate(msg),
            onStreamTerminatedUpdate: null,
            onBalanceLockUpdate: null,
            ct: ct);

        ExchangeException.ThrowIfNotSuccess(updateSubscriptionResult);

        // The null ListenKey marks this as a spot subscription, which is why its lifecycle was
        // built without a keep-alive.
        return new RenewableSubscription(
            UpdateSubscription: updateSubscriptionResult.Data,
            ListenKey: null
            );
    }

    /// <inheritdoc/>
    public override async Task StopSubscriptionsAsync()
    {
        // Stopping holds the same lock as starting, so a stop cannot interleave with the lifecycle
        // setup done under the lock in StartSubscriptionsAsync.
        using var releaser = await Lock.LockAsync();

        // Each lifecycle is stopped and then cleared, so calling stop twice is harmless and a
        // later key-expiry event finds no lifecycle to restart. The client fields are left as they
        // are.
        if (_userDataStreamLifecycle is not null)
        {
            await _userDataStreamLifecycle.StopAsync();
            _userDataStreamLifecycle = null;
        }

        if (_futuresUserDataStreamLifecycle is not null)
        {
            await _futuresUserDataStreamLifecycle.StopAsync();
            _futuresUserDataStreamLifecycle = null;
        }
    }

    /// <summary>
    /// Runs as async void because the socket callback cannot await; an exception thrown by
    /// RestartAsync is caught here and passed to FailedToSubscribeAfterReconnect.
    /// </summary>
    private async void HandleFuturesListenKeyExpired(DataEvent<BinanceStreamEvent> data)
    {
        // The field is copied once because a concurrent stop can set it to null between the check
        // and the restart.
        var lifecycle = _futuresUserDataStreamLifecycle;
        if (lifecycle is not null)
        {
            try
            {
                await lifecycle.RestartAsync();
            }
            catch (Exception ex)
            {
                // Exceptions must not escape an async void handler; a failed restart is reported
                // as the lifecycle reports its own.
                FailedToSubscribeAfterReconnect(ex);
            }
        }
    }

    private void HandleFuturesLeverageUpdate(DataEvent<BinanceFuturesStreamConfigUpdate> data)
    {
        // An event with no leverage data or a blank symbol is ignored, but a symbol the exchange
        // info service does not know throws.
        var leverageUpdate = data.Data.LeverageUpdateData;
        if (leverageUpdate == null || string.IsNullOrWhiteSpace(leverageUpdate.Symbol))
        {
            return;
        }

        var currencyPair = ExchangeInfoService.GetCurrencyPair(leverageUpdate.Symbol, CommonExchangeType.Binance, MarketType.Futures) ?? throw new Exception(Resources.CurrencyPairCannotBeFound);
        // The new leverage is written directly onto the currency pair returned by the lookup.
        currencyPair.Leverage = leverageUpdate.Leverage;
    }

    private void HandleFuturesAccountUpdate(DataEvent<BinanceFuturesStreamAccountUpdate> data)
    {
        // One account event can carry both balances and positions; balances are applied first,
        // then positions.
        var assetUpdates = data.Data.UpdateData.Balances;
        var positionUpdates = data.Data.UpdateData.Positions;

        foreach (var assetUpdate in assetUpdates)
        {
            // Futures balances are keyed by exchange, the Futures account type and asset name,
            // apart from the spot entries that use the Spot account type.
            AssetKey key = new(CommonExchangeType.Binance, CommonAccountType.Futures, assetUpdate.Asset);
            Assets.AddOrUpdate(
                key: key,
                addValueFactory: _ => new Asset() // Note: this has never been used but has been left for safety sake
                {
                    ExchangeType = CommonExchangeType.Binance,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = assetUpdate.WalletBalance,
                    AvailableBalance = assetUpdate.CrossWalletBalance // Shows "Max Withdraw" on Binance spot page
                },
                updateValueFactory: (_, asset) =>
                {
                    // The change must be computed before the stored balance is overwritten below.
                    // For example, stored 100 and pushed 97.5 pass -2.5 together with the update
                    // reason, and the utility decides whether that change counts toward profit.
                    ExchangeUtils.UpdateTotalProfitIfNeeded(data.Data.UpdateData.Reason, assetUpdate.WalletBalance - asset.WalletBalance, asset, CumulativeAsset);

                    asset.WalletBalance = assetUpdate.WalletBalance;
                    asset.AvailableBalance = assetUpdate.CrossWalletBalance; // Shows "Max Withdraw" on Binance spot page

                    return asset;
                }
            );
        }

        foreach (var positionUpdate in positionUpdates)
        {
            // An unknown symbol throws here, so the remaining positions in the event are not
            // applied; balances from the first loop have already been written.
            var currencyPair = ExchangeInfoService.GetCurrencyPair(positionUpdate.Symbol, CommonExchangeType.Binance, MarketType.Futures) ?? throw new Exception(Resources.CurrencyPairCannotBeFound);
            // Positions are matched by currency pair and side, so a long and a short on the same
            // pair are separate entries.
            var currentPosition = Positions.GetFirst(currencyPair, i => i.Side == TradeMapper.ToCommon(positionUpdate.PositionSide));

            // An entry price of zero is read as a closed position. It is removed and its price
            // updates stop, or skipped if no position was stored.
            if (positionUpdate.EntryPrice == 0)
            {
                if (currentPosition != null)
                {
                    TradeSubServiceOperationsHelper.TryRemovePosition(currentPosition, currencyPair);
                    PriceUpdater.StopUpdatingAsync(currencyPair);
                }

                continue;
            }

            if (currentPosition is null)
            {
                // A position seen for the first time is built through a factory handed to the
                // helper rather than constructed here.
                TradeSubServiceOperationsHelper.AddPosition(currencyPair, () => TradeMapper.ToCommon(currencyPair, positionUpdate));
            }
            else
            {
                // Every tracked field is copied before UpdateItem is called, so the collection
                // receives the position only once it is fully updated.
                currentPosition.Side = TradeMapper.ToCommon(positionUpdate.PositionSide);
                currentPosition.EntryPrice = positionUpdate.EntryPrice;
                currentPosition.Quantity = positionUpdate.Quantity;
                currentPosition.MarginType = TradeMapper.ToCommon(positionUpdate.MarginType);
                currentPosition.UnrealizedPnl = positionUpdate.UnrealizedPnl;
                currentPosition.RealizedPnl = positionUpdate.RealizedPnl;
                currentPosition.BreakEvenPrice = positionUpdate.BreakEvenPrice;
                Positions.UpdateItem(currentPosition);
            }
        }
    }

    private void HandleFuturesOrderUpdate(DataEvent<BinanceFuturesStreamOrderUpdate> data)
    {
        // Futures orders are looked up under the Futures market type; an unknown symbol throws and
        // the update is lost.
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Data.UpdateData.Symbol, CommonExchangeType.Binance, MarketType.Futures) ?? throw new Exception(Resources.CurrencyPairCannotBeFound);
        // The helper may return null, for example for an order it will not track; such updates are
        // ignored below.
        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(data.Data.UpdateData, currencyPair);

        // Even if order is null, trades can still go through, expectations must be set accordingly for algo trading
        if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Binance)
        {
            return;
        }

        // The mapped status is stored before the switch, so the Expired predicate below sees the
        // value from this same update.
        order.OrderStatus = TradeMapper.ToCommon(data.Data.UpdateData.Status);

        switch (data.Data.UpdateData.Status)
        {
            // Order has been accepted by the engine. This will not appear in TP/SL orders as they use the algo api
            case OrderStatus.New: 
                break;

            // A part of the order has been filled
            case OrderStatus.PartiallyFilled:
                // The exchange sends the accumulated filled quantity, so this overwrites rather
                // than adds. Fills of 0.3 and then 0.2 arrive as 0.3 and then 0.5.
                order.QuantityFilled = data.Data.UpdateData.AccumulatedQuantityOfFilledTrades;
                Orders.UpdateItem(order);
                break;

            // The order has been completed
            case OrderStatus.Filled:
                // On a full fill, the time, total quantity, average price and fee are recorded on
                // the order before it leaves the collection.
                order.FilledTime = data.Data.UpdateData.UpdateTime;
                order.QuantityFilled = data.Data.UpdateData.AccumulatedQuantityOfFilledTrades;
                order.Price = data.Data.UpdateData.AveragePrice;
                order.Fee = data.Data.UpdateData.Fee;
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            // Closed manually (or liquidated) leaving open algo orders for leftover position
            case OrderStatus.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case OrderStatus.Rejected:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case OrderStatus.Expired:
                // The predicate returns false only when the pair is on Binance, the order is a
                // stop order, its mapped status is Expired and the execution type is Expired. In
                // that case the removed id is not recorded as deleted. In every other case it is
                // recorded.
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    order,
                    currencyPair,
                    shouldAddToDeletedOrderIds: () =>
                    {
                        if (currencyPair.ExchangeType != CommonExchangeType.Binance)
                        {
                            return true;
                        }

                        if (!order.IsStopOrder())
                        {
                            return true;
                        }

                        if (order.OrderStatus != CommonOrderStatus.Expired)
                        {
                            return true;
                        }

                        // For a stop order that reached this point, the outcome depends only on
                        // the execution type reported with the update.
                        return data.Data.UpdateData.ExecutionType is not ExecutionType.Expired;
                    }
                );
                break;

            // Insurance, auto-deleverage and expired-in-match updates all remove the order in the
            // same way as a cancel.
            case OrderStatus.Insurance:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case OrderStatus.Adl:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case OrderStatus.ExpiredInMatch:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Algo orders (such as take-profit and stop-loss on futures) come through a separate event
    /// with their own status values.
    /// </summary>
    private void HandleFuturesAlgoOrderUpdate(DataEvent<BinanceAlgoOrderUpdate> data)
    {
        var algoUpdateOrder = data.Data.Order;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(algoUpdateOrder.Symbol, CommonExchangeType.Binance, MarketType.Futures) ?? throw new Exception(Resources.CurrencyPairCannotBeFound);
        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(algoUpdateOrder, currencyPair);

        // Even if order is null, trades can still go through, expectations must be set accordingly for algo trading
        if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Binance)
        {
            return;
        }

        // As with plain futures orders, the mapped status is stored first so the Expired predicate
        // reads it.
        order.OrderStatus = TradeMapper.ToCommon(algoUpdateOrder.Status);

        switch (algoUpdateOrder.Status)
        {
            // New and Triggering keep the order tracked; every other listed status removes it.
            case AlgoOrderStatus.New:
                break;

            case AlgoOrderStatus.Triggering:
                break;

            case AlgoOrderStatus.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case AlgoOrderStatus.Triggered:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case AlgoOrderStatus.Finished:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case AlgoOrderStatus.Rejected:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;

            case AlgoOrderStatus.Expired:
                // This predicate matches the futures order one but has no execution-type check. An
                // expired Binance stop order whose mapped status is Expired is therefore not
                // recorded as deleted.
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    order,
                    currencyPair,
                    shouldAddToDeletedOrderIds: () =>
                    {
                        if (currencyPair.ExchangeType != CommonExchangeType.Binance)
                        {
                            return true;
                        }

                        if (!order.IsStopOrder())
                        {
                            return true;
                        }

                        return order.OrderStatus != CommonOrderStatus.Expired;
                    }
                );
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Spot orders use the Spot market type for the currency pair lookup.
    /// </summary>
    private void HandleOrderUpdate(DataEvent<BinanceStreamOrderUpdate> data)
    {
        var order = data.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(order.Symbol, CommonExchangeType.Binance, MarketType.Spot) ?? throw new Exception(Resources.CurrencyPairCannotBeFound);
        var orderToUpdate = TradeSubServiceOperationsHelper.TryGetOrAddOrder(order, currencyPair);

        // Even if order is null, trades can still go through, expectations must be set accordingly for algo trading
        if (orderToUpdate is null || orderToUpdate.CurrencyPair.ExchangeType != CommonExchangeType.Binance)
        {
            return;
        }

        // Status, fee and fee asset are copied on every spot update, whatever the status, before
        // the switch runs.
        orderToUpdate.OrderStatus = TradeMapper.ToCommon(order.Status);
        orderToUpdate.Fee = order.Fee;
        orderToUpdate.FeeAsset = order.FeeAsset;

        switch (order.Status)
        {
            // Order has been accepted by the engine.
            case OrderStatus.New:
                break;

            // A part of the order has been filled.
            case OrderStatus.PartiallyFilled:
                // A partial fill records the order's own price, whereas a full fill below records
                // the last fill price.
                orderToUpdate.QuantityFilled = order.QuantityFilled;
                orderToUpdate.Price = order.Price;
                Orders.UpdateItem(orderToUpdate);
                break;

            // The order has been completed.
            case OrderStatus.Filled:
                // The final price taken here is the last fill price, not an average as on the
                // futures side.
                orderToUpdate.FilledTime = order.UpdateTime;
                orderToUpdate.QuantityFilled = order.QuantityFilled;
                orderToUpdate.Price = order.LastPriceFilled;
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            // The order was canceled by the user.
            case OrderStatus.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            case OrderStatus.Rejected:
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            // Order was canceled according to the order type's rules (e.g. a fill-or-kill order that could not fill completely, or a market order that partially filled but was unable to complete the rest of the order)
            case OrderStatus.Expired:
                // Unlike futures, an expired spot order is removed with no predicate.
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            case OrderStatus.Insurance:
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            case OrderStatus.Adl:
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            case OrderStatus.ExpiredInMatch:
                TradeSubServiceOperationsHelper.TryRemoveOrder(orderToUpdate, currencyPair);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// This event carries full balances, so both total and available values are overwritten instead
    /// of adjusted.
    /// </summary>
    private void HandlePositionUpdate(DataEvent<BinanceStreamPositionsUpdate> data)
    {
        foreach (var balance in data.Data.Balances)
        {
            // Spot balances are stored under the Spot account type, which is the same key the
            // balance delta handler updates.
            AssetKey key = new(CommonExchangeType.Binance, CommonAccountType.Spot, balance.Asset);
            Assets.AddOrUpdate(
                key: key,
                addValueFactory: _ => new Asset() // Note: this has never been used but has been left for safety sake
                {
                    ExchangeType = CommonExchangeType.Binance,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = balance.Total,
                    AvailableBalance = balance.Available
                },
                updateValueFactory: (_, asset) =>
                {
                    asset.WalletBalance = balance.Total;
                    asset.AvailableBalance = balance.Available;
                    return asset;
                }
            );
        }
    }

    private void HandleBalanceUpdate(DataEvent<BinanceStreamBalanceUpdate> data)
    {
        // Balance changes carry only a delta, so they use the same spot key as the full-balance
        // handler above.
        AssetKey key = new(CommonExchangeType.Binance, CommonAccountType.Spot, data.Data.Asset);
        // The delta is added to the available balance only, and TryUpdate creates no entry for an
        // unknown asset. For example, available 10 with a delta of -2.5 becomes 7.5, and the
        // wallet balance stays unchanged.
        Assets.TryUpdate(key, asset => asset.AvailableBalance += data.Data.BalanceDelta);
    }

}
