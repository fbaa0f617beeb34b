/*
 * Keeps the base class's shared Assets, Orders and Positions collections in step with a Bitget
 * account through thirteen websocket subscriptions. Spot has balances, orders and trigger orders.
 * USDT- and USDC-margined futures each have balances, orders, trigger orders, positions and
 * closed-position history. StartSubscriptionsAsync stops any earlier set, builds API-key clients
 * for the chosen environment, wraps each Subscribe...WithoutLockAsync method in a
 * SubscriptionLifecycle and starts them together; StopSubscriptionsAsync stops and forgets them.
 * Pushed data reaches the On...Update handlers, which resolve each item's currency pair through
 * ExchangeInfoService and then create, change or remove the matching local record, partly through
 * TradeSubServiceOperationsHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Objects.Models.V2;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using ExchangeClientVariant = JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientVariant;
using Primitives = JalbeDex.ApplicationCore.Primitives;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;

/// <summary>
/// Uses Lock, Assets, Orders, Positions, ECC, ExchangeInfoService, PriceUpdater and
/// TradeSubServiceOperationsHelper from SubscriptionManagerBase; both methods here that replace or
/// clear the lifecycle fields do so while holding Lock.
/// </summary>
public class BitgetSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// Both clients are assigned by StartSubscriptionsAsync and are not cleared by
    /// StopSubscriptionsAsync; the socket client must be set before any lifecycle runs, because
    /// every subscribe method dereferences it with the null-forgiving operator.
    /// </summary>
    private IBitgetRestClient? _exchangeRestClient;
    private IBitgetSocketClient? _exchangeSocketClient;

    /// <summary>
    /// One lifecycle per stream; each stays null until StartSubscriptionsAsync runs and is set back
    /// to null by StopSubscriptionsAsync, which uses null to tell whether a stream has anything to
    /// stop.
    /// </summary>
    private SubscriptionLifecycle? _assetFuturesLifecycle;
    private SubscriptionLifecycle? _assetUsdcFuturesLifecycle;
    private SubscriptionLifecycle? _assetSpotLifecycle;
    private SubscriptionLifecycle? _orderFuturesLifecycle;
    private SubscriptionLifecycle? _orderUsdcFuturesLifecycle;
    private SubscriptionLifecycle? _orderSpotLifecycle;
    private SubscriptionLifecycle? _positionHistoryFuturesLifecycle;
    private SubscriptionLifecycle? _positionHistoryUsdcFuturesLifecycle;
    private SubscriptionLifecycle? _positionFuturesLifecycle;
    private SubscriptionLifecycle? _positionUsdcFuturesLifecycle;
    private SubscriptionLifecycle? _triggerOrderFuturesLifecycle;
    private SubscriptionLifecycle? _triggerOrderUsdcFuturesLifecycle;
    private SubscriptionLifecycle? _triggerOrderSpotLifecycle;

    /// <summary>
    /// Only passes its dependencies to the base class; nothing is subscribed until
    /// StartSubscriptionsAsync is called.
    /// </summary>
    public BitgetSubscriptionManager(ECC ecc, CryptoServices.ExchangeInfo.Common.ExchangeInfoService exchangeInfoService, CryptoServices.Common.PriceUpdater priceUpdater, TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper, TradingInformationContainer tradingInformationContainer) 
        : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
    }

    /// <summary>
    /// Restarts every stream for the given environment; calling it twice in a row leaves only the
    /// second set running, because the first set's lifecycles are stopped before new ones are made.
    /// </summary>
    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync takes Lock on its own, so it finishes and releases Lock before
        // this method acquires it; another caller can take the lock in between the two steps.
        await StopSubscriptionsAsync();
        // The clients are replaced first, inside the lock, because each subscribe delegate handed
        // to the lifecycles below reads _exchangeSocketClient when it is invoked.
        using(await Lock.LockAsync())
        {
            (_exchangeRestClient, _exchangeSocketClient) = ECC.Bitget(ExchangeClientVariant.ApiKey, environment);
            
            // No keep-alive callback is given for any stream, and the base class's
            // FailedToSubscribeAfterReconnect is passed as the failedToSubscribeAfterReconnect
            // handler for all thirteen.
            _orderSpotLifecycle = new SubscriptionLifecycle(SubscribeOrderSpotMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _triggerOrderSpotLifecycle = new SubscriptionLifecycle(SubscribeTriggerOrderSpotMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _assetSpotLifecycle = new SubscriptionLifecycle(SubscribeAssetSpotMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            // USDT and USDC futures get separate lifecycles even where both feed the same handler,
            // so each product type has its own subscription to start and stop.
            _orderFuturesLifecycle = new SubscriptionLifecycle(SubscribeOrderFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _orderUsdcFuturesLifecycle = new SubscriptionLifecycle(SubscribeOrderUsdcFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _triggerOrderFuturesLifecycle = new SubscriptionLifecycle(SubscribeTriggerOrderFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _triggerOrderUsdcFuturesLifecycle = new SubscriptionLifecycle(SubscribeTriggerOrderUsdcFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _positionFuturesLifecycle = new SubscriptionLifecycle(SubscribePositionFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _positionUsdcFuturesLifecycle = new SubscriptionLifecycle(SubscribePositionUsdcFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _positionHistoryFuturesLifecycle = new SubscriptionLifecycle(SubscribePositionHistoryFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _positionHistoryUsdcFuturesLifecycle = new SubscriptionLifecycle(SubscribePositionHistoryUsdcFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _assetFuturesLifecycle = new SubscriptionLifecycle(SubscribeAssetFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
            _assetUsdcFuturesLifecycle = new SubscriptionLifecycle(SubscribeAssetUsdcFuturesMessagesWithoutLockAsync, keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            // All thirteen start concurrently while Lock is held; if any StartAsync throws,
            // Task.WhenAll rethrows only after every task has finished, and the lifecycles already
            // assigned stay in their fields for a later StopSubscriptionsAsync to stop.
            await Task.WhenAll([
                _orderSpotLifecycle!.StartAsync(),
                _triggerOrderSpotLifecycle!.StartAsync(),
                _assetSpotLifecycle!.StartAsync(),

                _orderFuturesLifecycle!.StartAsync(),
                _orderUsdcFuturesLifecycle!.StartAsync(),

                _triggerOrderFuturesLifecycle!.StartAsync(),
                _triggerOrderUsdcFuturesLifecycle!.StartAsync(),

                _positionFuturesLifecycle!.StartAsync(),
                _positionUsdcFuturesLifecycle!.StartAsync(),

                _positionHistoryFuturesLifecycle!.StartAsync(),
                _positionHistoryUsdcFuturesLifecycle!.StartAsync(),

                _assetFuturesLifecycle!.StartAsync(),
                _assetUsdcFuturesLifecycle!.StartAsync(),
            ]);
        }
    }

    /// <summary>
    /// Can be called with nothing started: every field is null, the task list stays empty and
    /// Task.WhenAll over an empty list completes at once.
    /// </summary>
    public override async Task StopSubscriptionsAsync()
    {
        using (await Lock.LockAsync())
        {
            // Stops are collected and awaited together at the end, so one slow stop does not hold
            // back starting the others.
            var tasks = new List<Task>();

            if (_orderSpotLifecycle != null)
            {
                // Each field is cleared right after its StopAsync is started, so a repeated call
                // sees no stale lifecycle even while the stop is still running until the final
                // await.
                tasks.Add(_orderSpotLifecycle.StopAsync());
                _orderSpotLifecycle = null;
            }
            if (_triggerOrderSpotLifecycle != null)
            {
                tasks.Add(_triggerOrderSpotLifecycle.StopAsync());
                _triggerOrderSpotLifecycle = null;
            }
            if (_assetSpotLifecycle != null)
            {
                tasks.Add(_assetSpotLifecycle.StopAsync());
                _assetSpotLifecycle = null;
            }

            if (_orderFuturesLifecycle != null)
            {
                tasks.Add(_orderFuturesLifecycle.StopAsync());
                _orderFuturesLifecycle = null;
            }
            if (_orderUsdcFuturesLifecycle != null)
            {
                tasks.Add(_orderUsdcFuturesLifecycle.StopAsync());
                _orderUsdcFuturesLifecycle = null;
            }

            if (_triggerOrderFuturesLifecycle != null)
            {
                tasks.Add(_triggerOrderFuturesLifecycle.StopAsync());
                _triggerOrderFuturesLifecycle = null;
            }
            if (_triggerOrderUsdcFuturesLifecycle != null)
            {
                tasks.Add(_triggerOrderUsdcFuturesLifecycle.StopAsync());
                _triggerOrderUsdcFuturesLifecycle = null;
            }

            if (_positionFuturesLifecycle != null)
            {
                tasks.Add(_positionFuturesLifecycle.StopAsync());
                _positionFuturesLifecycle = null;
            }
            if (_positionUsdcFuturesLifecycle != null)
            {
                tasks.Add(_positionUsdcFuturesLifecycle.StopAsync());
                _positionUsdcFuturesLifecycle = null;
            }

            if (_positionHistoryFuturesLifecycle != null)
            {
                tasks.Add(_positionHistoryFuturesLifecycle.StopAsync());
                _positionHistoryFuturesLifecycle = null;
            }
            if (_positionHistoryUsdcFuturesLifecycle != null)
            {
                tasks.Add(_positionHistoryUsdcFuturesLifecycle.StopAsync());
                _positionHistoryUsdcFuturesLifecycle = null;
            }

            if (_assetFuturesLifecycle != null)
            {
                tasks.Add(_assetFuturesLifecycle.StopAsync());
                _assetFuturesLifecycle = null;
            }
            if (_assetUsdcFuturesLifecycle != null)
            {
                tasks.Add(_assetUsdcFuturesLifecycle.StopAsync());
                _assetUsdcFuturesLifecycle = null;
            }

            // Awaiting here, still inside Lock, means no new subscriptions can be created until
            // every old one has finished stopping.
            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Every subscribe method follows one pattern: call the socket client with the lifecycle's
    /// CancellationToken, pass the result to ExchangeException.ThrowIfNotSuccess, then wrap the
    /// result's Data in a RenewableSubscription for the lifecycle to hold.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeAssetFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        var assetFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToBalanceUpdatesAsync(BitgetProductTypeV2.UsdtFutures, OnAssetFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(assetFuturesSubscriptionResult);

        return new RenewableSubscription(assetFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeAssetUsdcFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        // Same handler as the USDT stream; the two are told apart later only by the MarginAsset
        // used in the asset key.
        var assetUsdcFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToBalanceUpdatesAsync(BitgetProductTypeV2.UsdcFutures, OnAssetFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(assetUsdcFuturesSubscriptionResult);

        return new RenewableSubscription(assetUsdcFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeAssetSpotMessagesWithoutLockAsync(CancellationToken ct)
    {
        // Spot balance, order and trigger-order subscriptions take no product type argument.
        var assetSpotSubscriptionResult = await _exchangeSocketClient!.SpotApiV2.SubscribeToBalanceUpdatesAsync(OnAssetSpotUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(assetSpotSubscriptionResult);
        
        return new RenewableSubscription(assetSpotSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeOrderFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        // The USDC twin below differs only in BitgetProductTypeV2 and routes into the same
        // OnOrderFuturesUpdate.
        var orderFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToOrderUpdatesAsync(BitgetProductTypeV2.UsdtFutures, OnOrderFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(orderFuturesSubscriptionResult);

        return new RenewableSubscription(orderFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeOrderUsdcFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        var orderUsdcFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToOrderUpdatesAsync(BitgetProductTypeV2.UsdcFutures, OnOrderFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(orderUsdcFuturesSubscriptionResult);

        return new RenewableSubscription(orderUsdcFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeOrderSpotMessagesWithoutLockAsync(CancellationToken ct)
    {
        var orderSpotSubscriptionResult = await _exchangeSocketClient!.SpotApiV2.SubscribeToOrderUpdatesAsync(OnOrderSpotUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(orderSpotSubscriptionResult);

        return new RenewableSubscription(orderSpotSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribePositionHistoryFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        // These history pushes are what remove closed positions locally; see
        // OnPositionHistoryFuturesUpdate.
        var positionHistoryFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToPositionHistoryUpdatesAsync(BitgetProductTypeV2.UsdtFutures, OnPositionHistoryFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(positionHistoryFuturesSubscriptionResult);

        return new RenewableSubscription(positionHistoryFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribePositionHistoryUsdcFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        var positionHistoryUsdcFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToPositionHistoryUpdatesAsync(BitgetProductTypeV2.UsdcFutures, OnPositionHistoryFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(positionHistoryUsdcFuturesSubscriptionResult);

        return new RenewableSubscription(positionHistoryUsdcFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribePositionFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        // Live position pushes, which create or overwrite entries in Positions.
        var positionFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToPositionUpdatesAsync(BitgetProductTypeV2.UsdtFutures, OnPositionFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(positionFuturesSubscriptionResult);

        return new RenewableSubscription(positionFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribePositionUsdcFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        var positionUsdcFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToPositionUpdatesAsync(BitgetProductTypeV2.UsdcFutures, OnPositionFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(positionUsdcFuturesSubscriptionResult);

        return new RenewableSubscription(positionUsdcFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeTriggerOrderFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        // Futures trigger orders for USDT; the USDC variant shares OnTriggerOrderFuturesUpdate.
        var triggerOrderFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToTriggerOrderUpdatesAsync(BitgetProductTypeV2.UsdtFutures, OnTriggerOrderFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(triggerOrderFuturesSubscriptionResult);

        return new RenewableSubscription(triggerOrderFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeTriggerOrderUsdcFuturesMessagesWithoutLockAsync(CancellationToken ct)
    {
        var triggerOrderUsdcFuturesSubscriptionResult = await _exchangeSocketClient!.FuturesApiV2.SubscribeToTriggerOrderUpdatesAsync(BitgetProductTypeV2.UsdcFutures, OnTriggerOrderFuturesUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(triggerOrderUsdcFuturesSubscriptionResult);

        return new RenewableSubscription(triggerOrderUsdcFuturesSubscriptionResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeTriggerOrderSpotMessagesWithoutLockAsync(CancellationToken ct)
    {
        // Spot trigger orders go to their own handler because the update type differs from the
        // futures one.
        var triggerOrderSpotSubscriptionResult = await _exchangeSocketClient!.SpotApiV2.SubscribeToTriggerOrderUpdatesAsync(OnTriggerOrderSpotUpdate, ct);
        ExchangeException.ThrowIfNotSuccess(triggerOrderSpotSubscriptionResult);

        return new RenewableSubscription(triggerOrderSpotSubscriptionResult.Data);
    }

    /// <summary>
    /// Applies a batch of futures balance pushes from either product type to Assets. Every entry is
    /// filed under account type Futures and keyed by its MarginAsset, so a USDT and a USDC balance
    /// become two separate entries.
    /// </summary>
    private void OnAssetFuturesUpdate(DataEvent<BitgetFuturesBalanceUpdate[]> obj)
    {
        foreach (var updatedAsset in obj.Data)
        {
            var key = new AssetKey(Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.CommonAccountType.Futures, updatedAsset.MarginAsset);

            // The add factory builds a new Asset on first sight; the update delegate changes the
            // stored instance in place and returns it. WalletBalance is Available plus Frozen, so
            // Available 80 and Frozen 20 give WalletBalance 100 and AvailableBalance 80.
            Assets.AddOrUpdate(key, _ => new Asset
            {
                ExchangeType = Primitives.Enums.Trade.CommonExchangeType.Bitget,
                AccountType = key.AccountType,
                AssetName = key.AssetName,
                WalletBalance = updatedAsset.Available + updatedAsset.Frozen,
                AvailableBalance = updatedAsset.Available,
                UnrealizedPnl = updatedAsset.UnrealizedPnl
            }, (_, existingAsset) =>
            {
                // Same formula as the add branch; the two branches must be changed together.
                existingAsset.WalletBalance = updatedAsset.Available + updatedAsset.Frozen;
                existingAsset.AvailableBalance = updatedAsset.Available;
                existingAsset.UnrealizedPnl = updatedAsset.UnrealizedPnl;

                return existingAsset;
            });
        }
    }

    /// <summary>
    /// Spot balances are keyed under account type Spot; the incoming array is copied with ToList
    /// before the loop.
    /// </summary>
    private void OnAssetSpotUpdate(DataEvent<BitgetBalanceUpdate[]> obj)
    {
        foreach (var updatedAsset in obj.Data.ToList())
        {
            var key = new AssetKey(Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.CommonAccountType.Spot, updatedAsset.Asset);

            // The held part is Locked when present, else Frozen, else 0: Available 5 with Locked
            // null and Frozen 2 gives WalletBalance 7; with both null it gives 5.
            Assets.AddOrUpdate(key, _ => new Asset
            {
                ExchangeType = Primitives.Enums.Trade.CommonExchangeType.Bitget,
                AccountType = key.AccountType,
                AssetName = key.AssetName,
                WalletBalance = updatedAsset.Available + (updatedAsset.Locked ?? updatedAsset.Frozen ?? 0),
                AvailableBalance = updatedAsset.Available,
                UnrealizedPnl = 0 // Not exists in spot
            }, (_, existingAsset) =>
            {
                // Unlike the add branch, the update leaves UnrealizedPnl as it was.
                existingAsset.WalletBalance = updatedAsset.Available + (updatedAsset.Locked ?? updatedAsset.Frozen ?? 0);
                existingAsset.AvailableBalance = updatedAsset.Available;

                return existingAsset;
            });
        }
    }

    /// <summary>
    /// Applies spot order pushes to tracked orders. Every status is first mapped to the common
    /// OrderStatus; only some statuses then change other fields or stop tracking the order.
    /// </summary>
    private void OnOrderSpotUpdate(DataEvent<BitgetOrderUpdate[]> obj)
    {
        foreach (var updatedOrder in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedOrder.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Spot);

            // A pair missing from the ExchangeInfoService cache throws, which ends processing of
            // every remaining item in this batch, not just this one.
            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            // An update for an order that was removed locally is skipped, and the rest of the
            // batch is still applied.
            var existingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updatedOrder, symbol);
            // When TryGetOrAddOrder returns null, the null-conditional compares null with Bitget,
            // which is unequal, so the item is skipped the same way as an order from another
            // exchange.
            if (existingOrder?.CurrencyPair.ExchangeType != Primitives.Enums.Trade.CommonExchangeType.Bitget)
            {
                // This property is already filtered by the socket client, this is to handle potential edge cases.
                // e.g. when the order is placed and the order update is received before the order response, the response is the one adding the order.
                continue; 
            }

            // Status is written for every case, including New, Live, PartiallyFilled and
            // CancelledByService, where the order stays tracked with only its status changed.
            existingOrder.OrderStatus = BitgetTradeMapper.ToCommon(updatedOrder.Status);
            switch (updatedOrder.Status)
            {
                case OrderStatus.New:
                    break;
                case OrderStatus.Live:
                    break;
                case OrderStatus.PartiallyFilled:
                    break;
                case OrderStatus.Filled:
                    // A missing filled quantity is stored as 0.
                    existingOrder.QuantityFilled = updatedOrder.QuantityFilled ?? 0;
                    Orders.UpdateItem(existingOrder); // Update the existing order in the dictionary as this is the latest 
                    break;
                case OrderStatus.Cancelled:
                    // On cancellation, Quantity is replaced by the amount actually filled, so 3
                    // filled out of 10 leaves Quantity 3 before the order is removed.
                    existingOrder.Quantity = updatedOrder.QuantityFilled ?? 0;
                    existingOrder.FilledTime = updatedOrder.UpdateTime;

                    // The average fill price, when given, replaces Price; this must come before
                    // the fee line, which prices fees with existingOrder.Price.
                    if (updatedOrder.AveragePrice != null)
                    {
                        existingOrder.Price = updatedOrder.AveragePrice.Value;
                    }

                    // Each fee entry is converted by CalculateAbsFee from the pair, the updated
                    // price and the fee asset, and the results are summed; an empty Fees list
                    // gives 0.
                    existingOrder.Fee = updatedOrder.Fees.Sum(x => TradeSubServiceOperationsHelper.CalculateAbsFee(symbol, existingOrder.Price, x.FeeAsset, x.Fee));

                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                case OrderStatus.Triggered:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                // CancelledByService keeps the order tracked, whereas CancelledByUser removes it.
                case OrderStatus.CancelledByService:
                    break;
                case OrderStatus.CancelledByUser:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
            }
        }
    }

    /// <summary>
    /// Futures counterpart of OnOrderSpotUpdate, shared by the USDT and USDC streams. The pair is
    /// looked up under MarketType.Futures, and the Cancelled branch leaves Quantity alone and
    /// computes fees inline rather than through CalculateAbsFee.
    /// </summary>
    private void OnOrderFuturesUpdate(DataEvent<BitgetFuturesOrderUpdate[]> obj)
    {
        foreach (var updatedOrder in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedOrder.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Futures);

            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            var existingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updatedOrder, symbol);
            if (existingOrder?.CurrencyPair.ExchangeType != Primitives.Enums.Trade.CommonExchangeType.Bitget)
            {
                // This property is already filtered by the socket client, this is to handle potential edge cases.
                // e.g. when the order is placed and the order update is received before the order response, the response is the one adding the order.
                continue;
            }
            
            existingOrder.OrderStatus = BitgetTradeMapper.ToCommon(updatedOrder.Status);
            switch (updatedOrder.Status)
            {
                case OrderStatus.New:
                    break;
                case OrderStatus.Live:
                    break;
                case OrderStatus.PartiallyFilled:
                    break;
                case OrderStatus.Filled:
                    existingOrder.QuantityFilled = updatedOrder.QuantityFilled;
                    Orders.UpdateItem(existingOrder); // Update the existing order in the dictionary as this is the latest 
                    break;
                case OrderStatus.Cancelled:
                    // The update time of the cancel push becomes the order's FilledTime.
                    existingOrder.FilledTime = updatedOrder.UpdateTime;

                    if (updatedOrder.AveragePrice != null)
                    {
                        existingOrder.Price = updatedOrder.AveragePrice.Value;
                    }

                    // A fee in an asset other than the quote is made positive, multiplied by the
                    // updated Price and floored to QuoteQuantityPrecision, or to PricePrecision
                    // when that is null; a fee of -0.001 BTC at price 50000 becomes 50. A fee
                    // already in the quote asset is added with the sign it arrived with.
                    existingOrder.Fee = updatedOrder.Fees.Sum(x =>
                    {
                        if (!Str.Equals(x.FeeAsset, symbol.QuoteAsset))
                        {
                            // Multiplying the ABS value by price and flooring it is much more correct than calculating it using the multiplication of total fee and price
                            return ExchangeUtils.TryFloorToPrecision(Math.Abs(x.Fee) * existingOrder.Price, symbol.QuoteQuantityPrecision ?? symbol.PricePrecision);
                        }

                        return x.Fee;
                    });

                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                case OrderStatus.Triggered:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                case OrderStatus.CancelledByService:
                    break;
                case OrderStatus.CancelledByUser:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
            }
        }
    }

    /// <summary>
    /// Applies futures trigger-order pushes from both product types. Triggered, Cancelled and
    /// Rejected end tracking of the order; Live and NotTriggered only update its status.
    /// </summary>
    private void OnTriggerOrderFuturesUpdate(DataEvent<BitgetFuturesTriggerOrderUpdate[]> obj)
    {
        foreach (var updatedTriggerOrder in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedTriggerOrder.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Futures);

            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            var existingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updatedTriggerOrder, symbol);
            if (existingOrder?.CurrencyPair.ExchangeType != Primitives.Enums.Trade.CommonExchangeType.Bitget)
            {
                // This property is already filtered by the socket client, this is to handle potential edge cases.
                // e.g. when the order is placed and the order update is received before the order response, the response is the one adding the order.
                continue;
            }

            existingOrder.OrderStatus = BitgetTradeMapper.ToCommon(updatedTriggerOrder.Status);
            switch (updatedTriggerOrder.Status)
            {
                case TriggerOrderStatus.Live:
                    break;
                case TriggerOrderStatus.NotTriggered:
                    break;
                case TriggerOrderStatus.Triggered:
                    // On trigger, the update time is kept as FilledTime, and the trigger price,
                    // when present, replaces Price before the order is removed.
                    existingOrder.FilledTime = updatedTriggerOrder.UpdateTime;
                    if (updatedTriggerOrder.Price != null)
                    {
                        existingOrder.Price = updatedTriggerOrder.Price.Value;
                    }
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                case TriggerOrderStatus.Cancelled:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol);
                    break;
                case TriggerOrderStatus.Rejected:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol);
                    break;
            }
        }
    }

    /// <summary>
    /// Spot version of the trigger-order handler; it differs from the futures one only in the
    /// update type and the MarketType.Spot pair lookup.
    /// </summary>
    private void OnTriggerOrderSpotUpdate(DataEvent<BitgetTriggerOrderUpdate[]> obj)
    {
        foreach (var updatedTriggerOrder in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedTriggerOrder.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Spot);

            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            var existingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updatedTriggerOrder, symbol);
            if (existingOrder?.CurrencyPair.ExchangeType != Primitives.Enums.Trade.CommonExchangeType.Bitget)
            {
                // This property is already filtered by the socket client, this is to handle potential edge cases.
                // e.g. when the order is placed and the order update is received before the order response, the response is the one adding the order.
                continue;
            }

            existingOrder.OrderStatus = BitgetTradeMapper.ToCommon(updatedTriggerOrder.Status);
            switch (updatedTriggerOrder.Status)
            {
                case TriggerOrderStatus.Live:
                    break;
                case TriggerOrderStatus.NotTriggered:
                    break;
                case TriggerOrderStatus.Triggered:
                    existingOrder.FilledTime = updatedTriggerOrder.UpdateTime;
                    if (updatedTriggerOrder.Price != null)
                    {
                        existingOrder.Price = updatedTriggerOrder.Price.Value;
                    }
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol); // Remove the existing order from the dictionary as it is completed
                    break;
                case TriggerOrderStatus.Cancelled:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol);
                    break;
                case TriggerOrderStatus.Rejected:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(existingOrder, symbol);
                    break;
            }
        }
    }

    /// <summary>
    /// Applies live futures position pushes from both product types. A local position is matched by
    /// pair and mapped side, so a long and a short on one pair are separate entries.
    /// </summary>
    private void OnPositionFuturesUpdate(DataEvent<BitgetPositionUpdate[]> obj)
    {
        foreach (var updatedPosition in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedPosition.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Futures);

            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            var existingPosition = Positions.GetFirst(symbol, pos =>
                pos.Side == BitgetTradeMapper.ToCommon(updatedPosition.PositionSide));

            if (existingPosition == null)
            {
                // With no match, the position is handed over as a BitgetTradeMapper factory
                // delegate rather than a built object, and the loop moves on without the field
                // updates below.
                TradeSubServiceOperationsHelper.AddPosition(symbol, () => BitgetTradeMapper.ToCommon(symbol, updatedPosition));
                continue;
            }

            // Every tracked field is overwritten from the push, so the local position mirrors the
            // latest pushed values instead of accumulating changes.
            existingPosition.Quantity = updatedPosition.Total;
            existingPosition.EntryPrice = updatedPosition.AverageOpenPrice;
            existingPosition.LiquidationPrice = updatedPosition.LiquidationPrice;
            existingPosition.UnrealizedPnl = updatedPosition.UnrealizedProfitAndLoss;
            existingPosition.MarginType = BitgetTradeMapper.ToCommon(updatedPosition.MarginMode);
            // The cast to int drops any fractional part of the leverage, so 12.5 becomes 12.
            existingPosition.Leverage = (int)updatedPosition.Leverage;
            // Side is written back with the same value it was matched on.
            existingPosition.Side = BitgetTradeMapper.ToCommon(updatedPosition.PositionSide);
            existingPosition.RealizedPnl = updatedPosition.RealizedProfitAndLoss;
            existingPosition.TotalFeesInQuoteAsset = updatedPosition.TotalFee;
            existingPosition.BreakEvenPrice = updatedPosition.BreakEvenPrice;

            // UpdateItem runs once, after every field has been set.
            Positions.UpdateItem(existingPosition);
        }
    }

    /// <summary>
    /// Handles closed-position history for both futures product types: a local position matched by
    /// pair and side gets its final realized profit and loss, is removed, and price updates for its
    /// pair are stopped.
    /// </summary>
    private void OnPositionHistoryFuturesUpdate(DataEvent<BitgetPositionHistoryUpdate[]> obj)
    {
        if(obj.UpdateType is CryptoExchange.Net.Objects.SocketUpdateType.Snapshot) return; // We want to ingore snapshot to prevent closing non related positions after the socket reconnection
        
        foreach (var updatedPositionHistory in obj.Data)
        {
            var symbol = ExchangeInfoService.GetCurrencyPair(updatedPositionHistory.Symbol,
                Primitives.Enums.Trade.CommonExchangeType.Bitget, Primitives.Enums.Trade.MarketType.Futures);

            if (symbol == null)
            {
                throw new Exception(Strings.CurrencyPairNotFoundInCache);
            }

            // History items with no matching local position are ignored.
            var existingPosition = Positions.GetFirst(symbol, pos =>
                pos.Side == BitgetTradeMapper.ToCommon(updatedPositionHistory.Side));

            if (existingPosition != null)
            {
                // RealizedPnl is set before removal, so the removed position carries the final
                // figure.
                existingPosition.RealizedPnl = updatedPositionHistory.ProfitAndLoss;
                TradeSubServiceOperationsHelper.TryRemovePosition(existingPosition, symbol);
                // StopUpdatingAsync is given the pair rather than the position, and its returned
                // task is not awaited here.
                PriceUpdater.StopUpdatingAsync(symbol);
            }
        }
    }
}
