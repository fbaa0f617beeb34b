/*
 * Keeps local trading state in step with a KuCoin account through the KuCoin.Net socket API.
 * StartSubscriptionsAsync tears down any earlier set of streams, builds REST and socket clients
 * through ECC for the chosen environment, and starts seven SubscriptionLifecycle objects. Each
 * lifecycle wraps one Subscribe...Async method that opens a stream and returns it as a
 * RenewableSubscription. The stream handlers map symbols to currency pairs through
 * ExchangeInfoService and write into the shared Assets, Orders and Positions collections and into
 * the pairs themselves, using TradeSubServiceOperationsHelper to add and remove orders and
 * positions. Start and stop both run under the base Lock, and some handlers call back into the
 * REST client, so _rest and _socket must be set by StartSubscriptionsAsync before any stream
 * delivers data.
 */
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
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using Kucoin.Net.Clients;
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot.Socket;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;

/// <summary>
/// KuCoin-specific subscription manager; every lifecycle field is null until
/// StartSubscriptionsAsync and null again after StopSubscriptionsAsync, which is how stopping knows
/// what to tear down.
/// </summary>
public class KucoinSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// Assigned in StartSubscriptionsAsync; handlers use it for ticker, order lookup and cancel
    /// requests, so it must not be read before a start.
    /// </summary>
    private IKucoinRestClient _rest;
    /// <summary>
    /// Comes from the same ECC call as _rest; every Subscribe...Async method opens its stream
    /// through it.
    /// </summary>
    private IKucoinSocketClient _socket;

    /// <summary>
    /// One lifecycle per stream; a non-null field means that stream has been started and not yet
    /// stopped.
    /// </summary>
    private SubscriptionLifecycle? _balanceSubscription;
    private SubscriptionLifecycle? _orderSubscription;
    private SubscriptionLifecycle? _stopOrderSubscription;
    private SubscriptionLifecycle? _positionSubscription;
    private SubscriptionLifecycle? _crossMarginLeverageSubscription;
    private SubscriptionLifecycle? _futuresOrderSubscription;
    private SubscriptionLifecycle? _futuresBalanceSubscription;

    public KucoinSubscriptionManager(
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer)
        : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
        // The clients depend on the environment passed at start, so they are filled in by
        // StartSubscriptionsAsync rather than here.
        _rest = null!;
        _socket = null!;
    }

    // API:

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync acquires Lock on its own, so it is awaited before this method
        // takes the lock; a restart therefore stops every running stream first, then builds fresh
        // clients and lifecycles.
        await StopSubscriptionsAsync();
        // Under the lock the clients are replaced for the requested environment before any
        // lifecycle is created, since the subscribe delegates read _socket and _rest when they
        // run.
        using (await Lock.LockAsync())
        {
            (_rest, _socket) = ECC.Kucoin(ExchangeClientVariant.ApiKey, environment);

            // Each lifecycle gets a delegate that opens its stream given a cancellation token, no
            // keep-alive, and the base class's FailedToSubscribeAfterReconnect as the reconnect
            // failure handler; no stream is opened until StartAsync is called.
            _orderSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToOrderUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _futuresOrderSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToFuturesOrderUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _stopOrderSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToStopOrderUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _positionSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToPositionUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _balanceSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToBalanceUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _futuresBalanceSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToFuturesBalanceUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );

            _crossMarginLeverageSubscription = new SubscriptionLifecycle(
                async ct => await SubscribeToCrossMarginLeverageUpdatesAsync(ct),
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect
            );


            // The seven streams start concurrently; all fields are assigned beforehand, so if any
            // StartAsync throws, Task.WhenAll rethrows after the others finish and a later
            // StopSubscriptionsAsync can still stop each of them.
            await Task.WhenAll
            (
                _orderSubscription.StartAsync(),
                _futuresOrderSubscription.StartAsync(),
                _stopOrderSubscription.StartAsync(),
                _positionSubscription.StartAsync(),
                _balanceSubscription.StartAsync(),
                _futuresBalanceSubscription.StartAsync(),
                _crossMarginLeverageSubscription.StartAsync()
            );
        }
    }

    /// <summary>
    /// Stops the streams one after another under Lock and nulls each field afterwards, so a second
    /// call, or a call before any start, skips the fields that are already null.
    /// </summary>
    public override async Task StopSubscriptionsAsync()
    {
        using (await Lock.LockAsync())
        {
            if (_orderSubscription != null)
            {
                // The field is cleared only after StopAsync completes; if StopAsync throws, this
                // field and the ones after it stay set.
                await _orderSubscription.StopAsync();
                _orderSubscription = null;
            }

            if (_futuresOrderSubscription != null)
            {
                await _futuresOrderSubscription.StopAsync();
                _futuresOrderSubscription = null;
            }

            if (_stopOrderSubscription != null)
            {
                await _stopOrderSubscription.StopAsync();
                _stopOrderSubscription = null;
            }

            if (_positionSubscription != null)
            {
                await _positionSubscription.StopAsync();
                _positionSubscription = null;
            }

            if (_balanceSubscription != null)
            {
                await _balanceSubscription.StopAsync();
                _balanceSubscription = null;
            }

            if (_futuresBalanceSubscription != null)
            {
                await _futuresBalanceSubscription.StopAsync();
                _futuresBalanceSubscription = null;
            }

            if (_crossMarginLeverageSubscription != null)
            {
                await _crossMarginLeverageSubscription.StopAsync();
                _crossMarginLeverageSubscription = null;
            }
        }
    }

    /// <summary>
    /// Spot balance stream: each update carries one asset's total and available amounts, stored
    /// under a Kucoin/Spot key in Assets.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToBalanceUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.SpotApi.SubscribeToBalanceUpdatesAsync(
                data =>
                {
                    var updateData = data.Data;
                    AssetKey key = new
                        (
                            CommonExchangeType.Kucoin,
                            CommonAccountType.Spot,
                            updateData.Asset
                        );
                    // The first update for an asset creates an Asset; later ones change the
                    // existing object in place and return it, so any holder of that Asset sees the
                    // new balances. Example: Total 10 and Available 7 give WalletBalance 10 and
                    // AvailableBalance 7.
                    Assets.AddOrUpdate
                    (
                        key,
                        _ => new Asset
                        {
                            ExchangeType = CommonExchangeType.Kucoin,
                            AccountType = key.AccountType,
                            AssetName = key.AssetName,
                            WalletBalance = updateData.Total,
                            AvailableBalance = updateData.Available
                        },
                        (_, asset) =>
                        {
                            asset.WalletBalance = updateData.Total;
                            asset.AvailableBalance = updateData.Available;
                            return asset;
                        }
                    );
                }, ct);

        // A failed subscribe call throws here, so the lifecycle gets an exception instead of a
        // RenewableSubscription; on success the socket subscription is wrapped with null as the
        // second argument.
        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Futures balance stream; the first three callbacks are left empty, and only the fourth, which
    /// carries available, held and unrealized PnL amounts, writes into Assets under a
    /// Kucoin/Futures key.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToFuturesBalanceUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.FuturesApi.SubscribeToBalanceUpdatesAsync(
                _ =>
                {
                },
                _ =>
                {
                },
                _ =>
                {
                },
                data =>
                {
                    var updateData = data.Data;
                    AssetKey key = new
                        (
                            CommonExchangeType.Kucoin,
                            CommonAccountType.Futures,
                            updateData.Asset
                        );
                    // Wallet balance is derived as available plus held, e.g. AvailableBalance 80
                    // and HoldBalance 20 give 100; unrealized PnL adds the isolated and cross
                    // parts, e.g. 5 and -2 give 3.
                    Assets.AddOrUpdate
                    (
                        key,
                        _ => new Asset
                        {
                            ExchangeType = CommonExchangeType.Kucoin,
                            AccountType = key.AccountType,
                            AssetName = key.AssetName,
                            WalletBalance = updateData.AvailableBalance + updateData.HoldBalance,
                            AvailableBalance = updateData.AvailableBalance,
                            UnrealizedPnl = updateData.IsolatedUnrealizedPnl + updateData.CrossUnrealizedPnl
                        },
                        (_, asset) =>
                        {
                            // The update path repeats the create path's formulas, so both must be
                            // changed together.
                            asset.WalletBalance = updateData.AvailableBalance + updateData.HoldBalance;
                            asset.AvailableBalance = updateData.AvailableBalance;
                            asset.UnrealizedPnl = updateData.IsolatedUnrealizedPnl + updateData.CrossUnrealizedPnl;
                            return asset;
                        }
                    );
                }, ct);

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Spot order stream with three callbacks: the first only registers orders, the second applies
    /// status changes, and the third adds fees from match data.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToOrderUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.SpotApi
                         .SubscribeToOrderUpdatesAsync
                         (
                             data =>
                             {
                                 var updateData = data.Data;
                                 // An unknown symbol throws instead of returning, so the update is
                                 // not applied.
                                 var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol,
                                     CommonExchangeType.Kucoin, MarketType.Spot)
                                     ?? throw new Exception("Currency pair not found");
                                 // Updates with no status, or already Done, are not registered;
                                 // all others go through TryGetOrAddOrder, and its return value is
                                 // dropped.
                                 if (updateData.Status is null or ExtendedOrderStatus.Done)
                                     return;

                                 _ = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, currencyPair);
                             },
                             data =>
                             {
                                 var updateData = data.Data;
                                 var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol,
                                     CommonExchangeType.Kucoin, MarketType.Spot)
                                     ?? throw new Exception("Currency pair not found");
                                 var order =
                                     TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, currencyPair);
                                 // The property pattern also rejects null, so a missing order or
                                 // an order on another exchange is skipped.
                                 if (order is not { CurrencyPair.ExchangeType: CommonExchangeType.Kucoin })
                                     return;

                                 // Status is overwritten only when present; a null status keeps
                                 // the current OrderStatus and matches no case below.
                                 if (updateData.Status.HasValue)
                                     order.OrderStatus = TradeMapper.ToCommon(updateData.Status.Value);

                                 // Active and New only refresh the filled quantity and publish it
                                 // through Orders.UpdateItem; Done removes the order, and any
                                 // other status only changes OrderStatus.
                                 switch (updateData.Status)
                                 {
                                     case ExtendedOrderStatus.Active:
                                         order.QuantityFilled = updateData.QuantityFilled;
                                         Orders.UpdateItem(order);
                                         break;
                                     case ExtendedOrderStatus.New:
                                         order.QuantityFilled = updateData.QuantityFilled;
                                         Orders.UpdateItem(order);
                                         break;
                                     case ExtendedOrderStatus.Done:
                                         // A Done order with some filled quantity is treated as
                                         // executed; with zero filled it is marked Rejected,
                                         // replacing the status mapped above, and removed.
                                         if (updateData.QuantityFilled > 0)
                                         {
                                             // A nonzero stored price is replaced by the price in
                                             // the update; a zero price instead takes the best bid
                                             // for a buy or the best ask for a sell from the REST
                                             // ticker.
                                             if (order.Price != 0)
                                                 order.Price = updateData.Price;
                                             else
                                            {
                                                // GetResult waits for the ticker inside the handler;
                                                // if the request fails, the price stays 0.
                                                var result = _rest.SpotApi.ExchangeData.GetTickerAsync(currencyPair.Symbol, ct).GetAwaiter().GetResult();
                                                if(result.Success)
                                                    order.Price = order.Side == TradingOperationType.Buy
                                                                      ? result.Data.BestBidPrice ?? 0
                                                                      : result.Data.BestAskPrice ?? 0;
                                            }

                                            // When the update has no original quantity but a price
                                            // is known, quantity is derived from the original
                                            // value, e.g. OriginalValue 100 at Price 25 gives 4,
                                            // which then goes through TryFloorToPrecision with the
                                            // pair's lot step (0 if unset); otherwise the original
                                            // quantity is taken as is.
                                            order.Quantity = updateData.OriginalQuantity == 0 && order.Price != 0
                                                                 ? (updateData.OriginalValue / order.Price)
                                                                   .TryFloorToPrecision(
                                                                       currencyPair.LotQuantityStep ?? 0m)
                                                                 : updateData.OriginalQuantity;
                                            // Fill time and filled quantity are written before the
                                            // order is handed to TryRemoveOrder.
                                            order.FilledTime = updateData.Timestamp;
                                            order.QuantityFilled = updateData.QuantityFilled;
                                            TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair,
                                                null, null);
                                         }
                                         else
                                         {
                                             order.OrderStatus = CommonOrderStatus.Rejected;
                                             TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair,
                                                 null, null);
                                         }

                                         break;
                                 }
                             },
                             data =>
                             {
                                 var updateData = data.Data;
                                 var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol,
                                     CommonExchangeType.Kucoin, MarketType.Spot)
                                     ?? throw new Exception("Currency pair not found");
                                 // Fees are only added to an order already in Orders; unlike the
                                 // other two callbacks, this one never creates an order.
                                 var order =
                                     Orders.GetFirst(currencyPair, o => o.Id == updateData.OrderId);
                                 if (order is not { CurrencyPair.ExchangeType: CommonExchangeType.Kucoin })
                                     return;

                                 // Without fee data on the pair, no fee is recorded for the match.
                                 if (currencyPair.Fee == null)
                                     return;

                                 // Fee types other than maker and taker count as a zero rate.
                                 decimal feeRate =
                                     updateData.FeeType switch
                                     {
                                         FeeType.Maker => currencyPair.Fee.MakerFee,
                                         FeeType.Taker => currencyPair.Fee.TakerFee,
                                         _ => 0
                                     };

                                 // Fee accumulates across matches: the raw fee is rate × match
                                 // price × match quantity, e.g. 0.001 × 20 × 3 = 0.06. It is
                                 // passed to CalculateAbsFee with the order price and the pair's
                                 // fee asset, and the result is added to order.Fee.
                                 order.Fee +=
                                     TradeSubServiceOperationsHelper.CalculateAbsFee(currencyPair, order.Price,
                                         currencyPair.Fee.FeeAsset, feeRate * updateData.MatchPrice * updateData.MatchQuantity);
                             },
                             ct
                         );

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Futures order stream; quantities arrive in contracts and are converted to base units with
    /// the pair's ContractMultiplier before being stored.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToFuturesOrderUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.FuturesApi
                         .SubscribeToOrderUpdatesAsync
                         (
                             null,
                             data =>
                             {
                                 var updateData = data.Data;
                                 var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol,
                                     CommonExchangeType.Kucoin, MarketType.Futures)
                                     ?? throw new Exception("Currency pair not found");
                                 var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, currencyPair);
                                 if (order is not { CurrencyPair.ExchangeType: CommonExchangeType.Kucoin })
                                     return;

                                 // Unlike the spot handler, the status here is not nullable and is
                                 // always mapped.
                                 order.OrderStatus = TradeMapper.ToCommon(updateData.Status);
                                 switch (updateData.Status)
                                 {
                                     case ExtendedOrderStatus.Active:
                                         // Example: 5 contracts filled with a multiplier of 0.001
                                         // store QuantityFilled as 0.005.
                                         order.QuantityFilled = updateData.QuantityFilled * currencyPair.ContractMultiplier;
                                         Orders.UpdateItem(order);
                                         break;
                                     case ExtendedOrderStatus.New:
                                         order.QuantityFilled = updateData.QuantityFilled * currencyPair.ContractMultiplier;
                                         Orders.UpdateItem(order);
                                         break;
                                     case ExtendedOrderStatus.Done:
                                         if (updateData.QuantityFilled > 0)
                                         {
                                             // The update price is used only when it is present
                                             // and the order already has a nonzero price;
                                             // otherwise the pair's current MarketPrice is stored
                                             // at once.
                                             if (updateData.Price.HasValue && order.Price != 0)
                                                 order.Price = updateData.Price.Value;
                                             else
                                             {
                                                 order.Price = currencyPair.MarketPrice;
                                                 // A background task, not awaited, asks REST for the
                                                 // order and, on success, overwrites Price with the
                                                 // average price (0 if absent) whenever the reply
                                                 // arrives.
                                                 _ = Task.Run(async () =>
                                                 {
                                                     var t = await _rest.FuturesApi.Trading.GetOrderAsync(updateData.OrderId, ct);
                                                     if(t.Success)
                                                        order.Price = t.Data.AveragePrice ?? 0;
                                                 }, ct);
                                             }

                                             order.FilledTime = updateData.Timestamp;
                                             order.QuantityFilled = updateData.QuantityFilled * currencyPair.ContractMultiplier;
                                             // Fee is rate × price × contracts × multiplier, using
                                             // the price as it stands at this moment, so
                                             // MarketPrice while the average is still being
                                             // fetched; e.g. taker 0.0006 × 30000 × 5 × 0.001 =
                                             // 0.09. A missing fee entry or other fee type adds 0.
                                             order.Fee +=
                                                 updateData.FeeType switch
                                                 {
                                                     FeeType.Maker => currencyPair.Fee?.MakerFee ?? 0,
                                                     FeeType.Taker => currencyPair.Fee?.TakerFee ?? 0,
                                                     _ => 0
                                                 } * order.Price * updateData.QuantityFilled * currencyPair.ContractMultiplier;
                                             TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair,
                                                null, null);
                                         }
                                         else
                                         {
                                             // Zero filled on Done means no execution, so the
                                             // order is marked Rejected and removed.
                                             order.OrderStatus = CommonOrderStatus.Rejected;
                                             TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair,
                                                null, null);
                                         }

                                         break;
                                 }
                             },
                             ct
                         );

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Handler for futures stop-order events: resolves the pair, gets or adds the order, maps the
    /// event type to the order status, and removes the order when the event ends it.
    /// </summary>
    private void On(DataEvent<KucoinStreamFuturesStopOrderUpdate> data)
    {
        var updateData = data.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol, CommonExchangeType.Kucoin,
            MarketType.Futures) ?? throw new Exception("Currency pair not found");
        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, currencyPair);
        if (order is not { CurrencyPair.ExchangeType: CommonExchangeType.Kucoin })
            return;

        order.OrderStatus = TradeMapper.ToCommon(updateData.Type);

        switch (updateData.Type)
        {
            case StopOrderEvent.Done:
                {
                    // Done without an error keeps the update's order price when given and removes
                    // the order, passing a callback that is true only for LimitStop orders; with
                    // an error, removal goes through TryRemoveOrderWithError with that error.
                    if (updateData.Error == null)
                    {
                        if (updateData.OrderPrice.HasValue)
                            order.Price = updateData.OrderPrice.Value;

                        TradeSubServiceOperationsHelper.TryRemoveOrder(
                            order, currencyPair, () => updateData.OrderType == OrderType.LimitStop, null);
                    }
                    else
                    {
                        TradeSubServiceOperationsHelper.TryRemoveOrderWithError(order, currencyPair, updateData.Error);
                    }

                    break;
                }
            // Execute also removes the order, without a price update or callback.
            case StopOrderEvent.Execute:
                {
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair, null, null);
                    break;
                }
            // Placed and any other event leave the order in place with only its status updated.
            case StopOrderEvent.Placed:
            default:
                break;
        }
    }

    /// <summary>
    /// Routes every stop-order event to On.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToStopOrderUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.FuturesApi
                         .SubscribeToStopOrderUpdatesAsync(
                             On,
                             ct
                         );

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Futures position stream; only the first callback is used, and the remaining ones are passed
    /// as null.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToPositionUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.FuturesApi
                         .SubscribeToPositionUpdatesAsync
                         (
                             data =>
                             {
                                 var updateData = data.Data;
                                 var currencyPair = ExchangeInfoService.GetCurrencyPair(updateData.Symbol,
                                     CommonExchangeType.Kucoin, MarketType.Futures)
                                     ?? throw new Exception("Currency pair not found");

                                 // Without a side in the update, the first position for the pair
                                 // is taken regardless of side; with a side, only a position on
                                 // the mapped side matches.
                                 var position = updateData.PositionSide == null
                                                    ? Positions.GetFirst(currencyPair)
                                                    : Positions.GetFirst(currencyPair,
                                                        position => position.Side ==
                                                                    TradeMapper.ToCommon(updateData.PositionSide.Value));

                                 // A closed position that is unknown locally is ignored; a known
                                 // one gets its realized PnL, is removed, and triggers cleanup.
                                 if (!updateData.IsOpen)
                                 {
                                     if (position == null)
                                         return;

                                     position.RealizedPnl = updateData.RealizedPnl;

                                     TradeSubServiceOperationsHelper.TryRemovePosition(
                                         position, currencyPair, null);

                                     // Price updates for the pair are stopped, and the returned
                                     // task is discarded, so this handler does not wait for it.
                                     _ = PriceUpdater.StopUpdatingAsync(currencyPair);

                                     // Each stop-loss and take-profit market order on the pair is
                                     // cancelled through REST, and each request is started without
                                     // awaiting it.
                                     var orders = Orders.GetItems(currencyPair
                                         , order => order.Type is CommonOrderType.StopLossMarket
                                             or CommonOrderType.TakeProfitMarket);

                                     foreach (var order in orders)
                                         _ = _rest.FuturesApi.Trading.CancelOrderAsync(order.Id, ct);
                                 }
                                 else if (position == null)
                                 {
                                     // An open position not yet known is created through the
                                     // mapper from the update.
                                     TradeSubServiceOperationsHelper.AddPosition(currencyPair,
                                         () => TradeMapper.ToCommon(currencyPair, updateData));
                                 }
                                 else
                                 {
                                     // An existing open position is refreshed in place; quantity
                                     // converts contracts to base units, e.g. 10 × 0.01 = 0.1.
                                     position.Quantity = updateData.CurrentQuantity * currencyPair.ContractMultiplier;
                                     position.EntryPrice = updateData.AverageEntryPrice;
                                     position.LiquidationPrice = updateData.LiquidationPrice;
                                     position.UnrealizedPnl = updateData.UnrealizedPnl;
                                     position.MarginType = TradeMapper.ToCommon(updateData.MarginMode.Value);
                                     // Leverage defaults to 1 when absent and passes through int,
                                     // so any fraction is dropped: 2.5 would become 2.
                                     position.Leverage = (decimal)(int)(updateData.Leverage ?? 1);
                                     position.Side = TradeMapper.ToCommon(updateData.PositionSide.Value);
                                     position.RealizedPnl = updateData.RealizedPnl;

                                     // UpdateItem is called only after every field has been set.
                                     Positions.UpdateItem(position);
                                 }
                             },
                             null,
                             null,
                             null,
                             ct
                         );

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }

    /// <summary>
    /// Cross-margin leverage stream: one message can carry several symbols, and each one sets the
    /// matching pair's Leverage.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToCrossMarginLeverageUpdatesAsync(CancellationToken ct)
    {
        var subscriptionResult =
            await _socket.FuturesApi
                         .SubscribeToCrossMarginLeverageUpdatesAsync(
                             data =>
                             {
                                 foreach (var (symbol, update) in data.Data)
                                 {
                                     var currencyPair = ExchangeInfoService.GetCurrencyPair(symbol,
                                         CommonExchangeType.Kucoin, MarketType.Futures)
                                         ?? throw new Exception("Currency pair not found");

                                     // The cast to int drops any fractional part of the reported
                                     // leverage.
                                     currencyPair.Leverage = (int)update.Leverage;
                                 }
                             },
                             ct
                         );

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);
        return new RenewableSubscription(subscriptionResult.Data, null);
    }
}
