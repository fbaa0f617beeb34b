/*
 * Keeps Aster spot and futures account state (asset balances, open positions, open orders and
 * leverage) in step with the exchange's user data streams. StartSubscriptionsAsync stops anything
 * already running. Under the shared lock it then gets a REST and socket client pair for the
 * environment and builds one SubscriptionLifecycle per market, each with a subscribe callback, a
 * renew callback and the base class's failure handler. Each subscribe callback opens a listen key
 * over REST and subscribes the socket with it, and each renew callback keeps that key alive. The
 * socket handlers resolve symbols through ExchangeInfoService and write into the Assets, Positions
 * and Orders collections inherited from SubscriptionManagerBase.
 */
using Aster.Net.Clients;
using Aster.Net.Enums;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects.Sockets;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.AsterSub
{
    /// <summary>
    /// Adds nothing to construction; every dependency is passed straight to the base class, and all
    /// Aster-specific work happens in the start, stop and stream callbacks.
    /// </summary>
    public class AsterSubscriptionManager : SubscriptionManagerBase
    {
        /// <summary>
        /// Null until the first StartSubscriptionsAsync; the subscribe and renew callbacks
        /// dereference these with the null-forgiving operator, so they must be assigned before any
        /// lifecycle starts.
        /// </summary>
        private AsterRestClient? asterRestClient = null;
        private AsterSocketClient? asterSocketClient = null;

        /// <summary>
        /// One lifecycle per market, null whenever that market is stopped;
        /// AsterAlternativEventsProcessing reads the margin one to restart the futures stream.
        /// </summary>
        private SubscriptionLifecycle? _asterMarginLifecycle = null;
        private SubscriptionLifecycle? _asterCryptoLifecycle = null;

        public AsterSubscriptionManager(
            ECC ecc,
            ExchangeInfoService exchangeInfoService,
            PriceUpdater priceUpdater,
            TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
            TradingInformationContainer tradingInformationContainer
        ) : base(
            ecc,
            exchangeInfoService,
            priceUpdater,
            tradeSubServiceOperationsHelper,
            tradingInformationContainer
        ) { }

        public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
        {
            // StopSubscriptionsAsync takes Lock itself, so it is awaited before this method
            // acquires the lock rather than inside the locked region.
            await StopSubscriptionsAsync();

            using var _ = await Lock.LockAsync();

            (asterRestClient, asterSocketClient) = ECC.Aster(ExchangeClientVariant.ApiKey, environment);

            // Spot is built and started before futures, and both lifecycles report failures
            // through the same FailedToSubscribeAfterReconnect handler.
            _asterCryptoLifecycle = new SubscriptionLifecycle(SubscribeAsterCryptoAsync, RenewAsterCryptoSubscriptionAsync, FailedToSubscribeAfterReconnect);
            _asterMarginLifecycle = new SubscriptionLifecycle(SubscribeAsterMarginAsync, RenewAsterMarginSubscriptionAsync, FailedToSubscribeAfterReconnect);

            await _asterCryptoLifecycle.StartAsync();
            await _asterMarginLifecycle.StartAsync();
        }

        public override async Task StopSubscriptionsAsync()
        {
            using var _ = await Lock.LockAsync();

            // Each lifecycle is stopped and then cleared, so with nothing running this method does
            // nothing; that keeps the stop at the start of StartSubscriptionsAsync harmless on the
            // first start.
            if (_asterCryptoLifecycle is not null)
            {
                await _asterCryptoLifecycle.StopAsync();
                _asterCryptoLifecycle = null;
            }

            if (_asterMarginLifecycle is not null)
            {
                await _asterMarginLifecycle.StopAsync();
                _asterMarginLifecycle = null;
            }
        }

        /// <summary>
        /// ThrowIfNotSuccess turns a failed REST or socket result into an exception for the
        /// lifecycle to handle. The listen key is stored with the socket subscription so the renew
        /// callback can send it back later.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeAsterCryptoAsync(CancellationToken ct)
        {
            var listenKeyResult = await asterRestClient!.SpotApi.Account.StartUserStreamAsync(ct);
            ExchangeException.ThrowIfNotSuccess(listenKeyResult);

            var listenKey = listenKeyResult.Data;

            var sub = await asterSocketClient!.SpotApi.SubscribeToUserDataUpdatesAsync(
                listenKey,
                AsterSpotAccountProcessing,
                AsterSpotOrderProcessing,
                ct
            );

            ExchangeException.ThrowIfNotSuccess(sub);

            return new RenewableSubscription(sub.Data, listenKey);
        }

        /// <summary>
        /// Same sequence as the spot subscription but against FuturesApi; the socket call takes
        /// five handlers in order: config, one that is ignored, account, order and alternative
        /// events.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeAsterMarginAsync(CancellationToken ct)
        {
            var listenKeyResult = await asterRestClient!.FuturesApi.Account.StartUserStreamAsync(ct);
            ExchangeException.ThrowIfNotSuccess(listenKeyResult);

            var listenKey = listenKeyResult.Data;

            var sub = await asterSocketClient!.FuturesApi.SubscribeToUserDataUpdatesAsync(
                listenKey,
                AsterConfigUpadte,
                _ => { },
                AsterAccountUpdateProcessing,
                AsterOrderUpdateProcessing,
                AsterAlternativEventsProcessing,
                ct
            );

            ExchangeException.ThrowIfNotSuccess(sub);

            return new RenewableSubscription(sub.Data, listenKey);
        }

        /// <summary>
        /// Keeps the spot listen key alive with a keep-alive call; both subscribe methods store a
        /// key, and a subscription without one throws ArgumentNullException before any request is
        /// made.
        /// </summary>
        private async Task RenewAsterCryptoSubscriptionAsync(RenewableSubscription subscription, CancellationToken ct)
        {
            System.ArgumentNullException.ThrowIfNull(subscription.ListenKey, nameof(subscription.ListenKey));

            var result = await asterRestClient!.SpotApi.Account.KeepAliveUserStreamAsync(subscription.ListenKey, ct);
            ExchangeException.ThrowIfNotSuccess(result);
        }

        private async Task RenewAsterMarginSubscriptionAsync(RenewableSubscription subscription, CancellationToken ct)
        {
            System.ArgumentNullException.ThrowIfNull(subscription.ListenKey, nameof(subscription.ListenKey));

            var result = await asterRestClient!.FuturesApi.Account.KeepAliveUserStreamAsync(subscription.ListenKey, ct);
            ExchangeException.ThrowIfNotSuccess(result);
        }

        /// <summary>
        /// Only leverage changes are applied; an event without leverage data or with a blank symbol
        /// is dropped, while a symbol that resolves to no futures pair throws.
        /// </summary>
        private void AsterConfigUpadte(DataEvent<AsterConfigUpdate> data)
        {
            var update = data.Data.LeverageUpdateData;
            if (update is null || string.IsNullOrWhiteSpace(update.Symbol)) return;

            var cp = ExchangeInfoService.GetCurrencyPair(update.Symbol, CommonExchangeType.Aster, MarketType.Futures)
                 ?? throw new Exception(LogMessages.InternalErrorOccurredCheckLogs);

            cp.Leverage = update.Leverage;
        }

        /// <summary>
        /// Balances are applied before positions. A new asset takes the wallet balance, with the
        /// cross wallet balance as its available amount; an existing one is overwritten in place.
        /// </summary>
        private void AsterAccountUpdateProcessing(DataEvent<AsterAccountUpdate> data)
        {
            var updateData = data.Data.UpdateData;
            var reason = updateData.Reason;

            foreach (var rawAsset in updateData.Balances)
            {
                var key = new AssetKey(CommonExchangeType.Aster, CommonAccountType.Futures, rawAsset.Asset);

                Assets.AddOrUpdate(key,
                    _ => new Asset
                    {
                        ExchangeType = CommonExchangeType.Aster,
                        AccountType = key.AccountType,
                        AssetName = key.AssetName,
                        WalletBalance = rawAsset.WalletBalance,
                        AvailableBalance = rawAsset.CrossWalletBalance
                    },
                    (key, asset) =>
                    {
                        // The profit delta must be read before WalletBalance is overwritten below.
                        // Example: a stored 100 and an incoming 103.5 on an Order update add 3.5
                        // to the asset's and to CumulativeAsset's TotalProfit, while other reasons
                        // change only the balances.
                        if (reason == AccountUpdateReason.Order)
                        {
                            var deltaProfit = rawAsset.WalletBalance - asset.WalletBalance;

                            asset.TotalProfit += deltaProfit;

                            CumulativeAsset.TotalProfit += deltaProfit;
                        }

                        asset.WalletBalance = rawAsset.WalletBalance;
                        asset.AvailableBalance = rawAsset.CrossWalletBalance;

                        return asset;
                    }
                );
            }

            // Each position is matched to a tracked one by currency pair and mapped side, so long
            // and short positions on the same symbol stay separate.
            foreach (var rawPosition in updateData.Positions)
            {
                var cp = ExchangeInfoService.GetCurrencyPair(
                    rawPosition.Symbol,
                    CommonExchangeType.Aster,
                    MarketType.Futures
                ) ?? throw new Exception(LogMessages.InternalErrorOccurredCheckLogs);

                var position = Positions.GetFirst(cp,
                    pos => pos.Side == TradeMapper.ToCommon(rawPosition.PositionSide)
                );

                // A zero entry price is taken as a closed position: a tracked one is removed and
                // its price updates stop, and an untracked one is ignored.
                if (rawPosition.EntryPrice == 0m)
                {
                    if (position is not null)
                    {
                        TradeSubServiceOperationsHelper.TryRemovePosition(position, cp);
                        PriceUpdater.StopUpdatingAsync(cp);
                    }

                    continue;
                }

                // AddPosition receives a factory, so the mapping from the raw position runs inside
                // the helper rather than here.
                if (position is null)
                    TradeSubServiceOperationsHelper.AddPosition(cp, () => TradeMapper.ToCommon(cp, rawPosition));
                else
                {
                    position.Side = TradeMapper.ToCommon(rawPosition.PositionSide);
                    position.EntryPrice = rawPosition.EntryPrice;
                    position.Quantity = rawPosition.Quantity;
                    position.MarginType = TradeMapper.ToCommon(rawPosition.MarginType);
                    position.UnrealizedPnl = rawPosition.UnrealizedPnl;
                    position.RealizedPnl = rawPosition.RealizedPnl;
                    position.BreakEvenPrice = rawPosition.BreakEvenPrice;

                    Positions.UpdateItem(position);
                }
            }
        }

        /// <summary>
        /// A null result from TryGetOrAddOrder, or an order belonging to another exchange, is
        /// ignored.
        /// </summary>
        private void AsterOrderUpdateProcessing(DataEvent<AsterOrderUpdate> data)
        {
            var updateData = data.Data.UpdateData;

            var cp = ExchangeInfoService.GetCurrencyPair(
                updateData.Symbol,
                CommonExchangeType.Aster,
                MarketType.Futures
            ) ?? throw new Exception(LogMessages.InternalErrorOccurredCheckLogs);

            var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, cp);
            if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Aster) return;

            // The status is set before the switch, so every branch, including New, leaves the
            // order carrying this update's status, and the Expired predicate below sees the new
            // value.
            order.OrderStatus = TradeMapper.ToCommon(updateData.Status);

            switch (updateData.Status)
            {
                case OrderStatus.New:
                    break;
                case OrderStatus.PartiallyFilled:
                    // The exchange sends the cumulative filled quantity, so it replaces the stored
                    // value: fills of 0.3 and then 0.2 arrive as 0.3 and then 0.5.
                    order.QuantityFilled = updateData.AccumulatedQuantityOfFilledTrades;
                    Orders.UpdateItem(order);
                    break;
                case OrderStatus.Filled:
                    // Fill time, quantity, average price and fee are written before TryRemoveOrder
                    // is called.
                    order.FilledTime = updateData.UpdateTime;
                    order.QuantityFilled = updateData.AccumulatedQuantityOfFilledTrades;
                    order.Price = updateData.AveragePrice;
                    order.Fee = updateData.Fee;
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp);
                    break;
                case OrderStatus.Canceled:
                case OrderStatus.Rejected:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp);
                    break;
                case OrderStatus.Expired:
                    // Every expiry removes the order. A stop order whose execution type is Expired
                    // has fired, so its id is not marked deleted and the later updates under that
                    // id (the triggered order) are still taken; every other expiry marks it.
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp,
                        () => !TradeMapper.IsStopOrder(order)
                            || order.OrderStatus != CommonOrderStatus.Expired
                            || updateData.ExecutionType != ExecutionType.Expired);
                    break;
                // Insurance and ADL updates end the order the same way a cancel does.
                case OrderStatus.Insurance:
                case OrderStatus.Adl:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp);
                    break;
            }
        }

        /// <summary>
        /// Spot balances carry no profit tracking; the wallet balance is free plus locked. Example:
        /// free 2 and locked 0.5 give a wallet balance of 2.5 and an available balance of 2.
        /// </summary>
        private void AsterSpotAccountProcessing(DataEvent<AsterSpotAccountUpdate> data)
        {
            foreach (var rawAsset in data.Data.Balances)
            {
                var key = new AssetKey(CommonExchangeType.Aster, CommonAccountType.Spot, rawAsset.Asset);

                Assets.AddOrUpdate(key,
                    _ => new Asset
                    {
                        ExchangeType = CommonExchangeType.Aster,
                        AccountType = key.AccountType,
                        AssetName = key.AssetName,
                        WalletBalance = rawAsset.Free + rawAsset.Locked,
                        AvailableBalance = rawAsset.Free
                    },
                    (_, asset) =>
                    {
                        asset.WalletBalance = rawAsset.Free + rawAsset.Locked;
                        asset.AvailableBalance = rawAsset.Free;
                        return asset;
                    }
                );
            }
        }

        /// <summary>
        /// Unlike the futures handler, fee and fee asset are copied on every status before the
        /// switch, and Expired removes the order with no predicate.
        /// </summary>
        private void AsterSpotOrderProcessing(DataEvent<AsterSpotOrderUpdate> data)
        {
            var updateData = data.Data;

            var cp = ExchangeInfoService.GetCurrencyPair(
                updateData.Symbol,
                CommonExchangeType.Aster,
                MarketType.Spot
            ) ?? throw new Exception(LogMessages.InternalErrorOccurredCheckLogs);

            var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, cp);
            if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Aster) return;

            order.OrderStatus = TradeMapper.ToCommon(updateData.Status);
            order.Fee = updateData.Fee;
            order.FeeAsset = updateData.FeeAsset;

            switch (updateData.Status)
            {
                case OrderStatus.New:
                    break;
                case OrderStatus.PartiallyFilled:
                    // Filled quantity and price are overwritten from this update and then pushed
                    // to the collection with UpdateItem.
                    order.QuantityFilled = updateData.QuantityFilled;
                    order.Price = updateData.Price;
                    Orders.UpdateItem(order);
                    break;
                case OrderStatus.Filled:
                    order.FilledTime = updateData.UpdateTime;
                    order.QuantityFilled = updateData.QuantityFilled;
                    // On a full fill the last filled price, not an average, becomes the order
                    // price before removal.
                    order.Price = updateData.LastPriceFilled;
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp);
                    break;
                case OrderStatus.Canceled:
                case OrderStatus.Rejected:
                case OrderStatus.Expired:
                case OrderStatus.Insurance:
                case OrderStatus.Adl:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, cp);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any non-null socket event on the futures stream restarts the whole futures subscription,
        /// with a new listen key. The lifecycle field is read once, so a concurrent stop cannot null
        /// it between the check and the call. Being async void, an exception thrown by RestartAsync
        /// is caught here and passed to FailedToSubscribeAfterReconnect.
        /// </summary>
        private async void AsterAlternativEventsProcessing(DataEvent<AsterSocketEvent> data)
        {
            var lifecycle = _asterMarginLifecycle;
            if (lifecycle is not null)
            {
                try
                {
                    await lifecycle.RestartAsync();
                }
                catch (Exception ex)
                {
                    FailedToSubscribeAfterReconnect(ex);
                }
            }
        }
    }
}
