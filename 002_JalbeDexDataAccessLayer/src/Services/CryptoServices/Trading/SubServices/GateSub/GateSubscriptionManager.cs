/*
 * Keeps the app's local orders, trigger orders, positions and asset balances in step with Gate
 * websocket streams for one API-key account. StartSubscriptionsAsync first stops whatever is
 * running, then takes fresh REST and socket clients from ECC, builds one SubscriptionLifecycle per
 * stream and starts them together. Spot streams always start; USDT-settled and BTC-settled futures
 * streams start only when their credentials were passed in through SetAdditionalInformation
 * beforehand. Each Subscribe method opens one socket subscription whose callback is a handler
 * here. The handler resolves the currency pair and then updates the inherited Orders, Positions or
 * Assets collections, mostly through TradeSubServiceOperationsHelper.
 */
using CryptoExchange.Net.Objects.Sockets;
using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub
{
    /// <summary>
    /// ECC, Lock, Orders, Positions, Assets, PriceUpdater, ExchangeInfoService,
    /// TradeSubServiceOperationsHelper and FailedToSubscribeAfterReconnect are used here but not
    /// declared, so they come from SubscriptionManagerBase. The constructor forwards its services
    /// to that base.
    /// </summary>
    public class GateSubscriptionManager : SubscriptionManagerBase
    {
        /// <summary>
        /// Holds no usable client until StartSubscriptionsAsync assigns one. Only the
        /// position-close handlers use it, to send trigger-order cancellations over REST.
        /// </summary>
        private IGateIoRestClient _restClient;
        /// <summary>
        /// Every Subscribe method below reads this client, so a lifecycle can subscribe only after
        /// StartSubscriptionsAsync has assigned it.
        /// </summary>
        private IGateIoSocketClient _socketClient;
        /// <summary>
        /// Spot lifecycles are the non-generic kind because their subscribe methods take no
        /// account. The futures ones are SubscriptionLifecycle&lt;GateIoFuturesAccount&gt;, and the
        /// account given to StartAsync reaches the subscribe delegate. All of them are null until a
        /// start and set back to null by StopSubscriptionsAsync.
        /// </summary>
        private SubscriptionLifecycle _spotOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle _spotTriggerOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _inverseSwapOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _usdtSwapOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _inverseSwapTriggerOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _usdtSwapTriggerOrdersSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _inverseSwapPositionsSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _usdtSwapPositionsSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _inverseSwapCloseOrderSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _usdtSwapCloseOrderSubscriptionLifecycle;
        private SubscriptionLifecycle _spotBalancesSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _inverseSwapAccountBalancesSubscriptionLifecycle;
        private SubscriptionLifecycle<GateIoFuturesAccount> _usdtSwapAccountBalancesSubscriptionLifecycle;
        /// <summary>
        /// A null value means the USDT-settled futures streams are not started. The field is read
        /// only when StartSubscriptionsAsync runs.
        /// </summary>
        private GateIoFuturesAccount? _usdtSwapCredentials = null;
        /// <summary>
        /// Works the same way as the USDT field, for the BTC-settled streams.
        /// </summary>
        private GateIoFuturesAccount? _inverseSwapCredentials = null;

        /// <summary>
        /// Acts only when the argument is a GateSubscriptionManagerParams, which is deconstructed
        /// into both credential fields at once. Any other type is ignored and the earlier values
        /// stay. A null in the params turns that settlement off. Running streams are not touched,
        /// so a change takes effect on the next StartSubscriptionsAsync.
        /// </summary>
        public override void SetAdditionalInformation<T>(T information)
        {
            if (information is GateSubscriptionManagerParams value)
            {
                (_usdtSwapCredentials, _inverseSwapCredentials) = value;
            }
        }

        /// <summary>
        /// Both clients are set to null with the null-forgiving operator only to satisfy nullable
        /// analysis. Real clients arrive in StartSubscriptionsAsync.
        /// </summary>
        public GateSubscriptionManager(ECC ecc, ExchangeInfoService exchangeInfoService,
            PriceUpdater priceUpdater, TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
            TradingInformationContainer tradingInformationContainer) : base(ecc, exchangeInfoService, priceUpdater,
            tradeSubServiceOperationsHelper,
            tradingInformationContainer)
        {
            _restClient = null!;
            _socketClient = null!;
        }

        /// <summary>
        /// StopSubscriptionsAsync takes Lock itself, so it is awaited before this method enters the
        /// lock rather than from inside it.
        /// </summary>
        public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
        {
            await StopSubscriptionsAsync();
            using (await Lock.LockAsync())
            {
                (_restClient, _socketClient) = ECC.Gate(ExchangeClientVariant.ApiKey, environment);
                // Each lifecycle gets its subscribe delegate, null as the second argument, and the
                // base FailedToSubscribeAfterReconnect callback. All thirteen are built even when
                // no futures credentials are set, so StopSubscriptionsAsync later finds them
                // non-null.
                _spotOrdersSubscriptionLifecycle = new SubscriptionLifecycle(SubscribeToSpotOrderUpdateAsync, null,
                    FailedToSubscribeAfterReconnect);
                _spotTriggerOrdersSubscriptionLifecycle = new SubscriptionLifecycle(SubscribeToSpotTriggerOrderUpdateAsync, null,
                    FailedToSubscribeAfterReconnect);
                _inverseSwapOrdersSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToInverseSwapOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _usdtSwapOrdersSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToUsdtSwapOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _usdtSwapTriggerOrdersSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToUsdtSwapTriggerOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _inverseSwapTriggerOrdersSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToInverseSwapTriggerOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _inverseSwapPositionsSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToInverseSwapPositionUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _usdtSwapPositionsSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToUsdtSwapPositionUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _inverseSwapCloseOrderSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToInverseSwapCloseOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _usdtSwapCloseOrderSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToUsdtSwapCloseOrderUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _spotBalancesSubscriptionLifecycle = new SubscriptionLifecycle(SubscribeToSpotBalanceUpdateAsync, null,
                    FailedToSubscribeAfterReconnect);
                _inverseSwapAccountBalancesSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToInverseSwapAccountBalanceUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);
                _usdtSwapAccountBalancesSubscriptionLifecycle =
                    new SubscriptionLifecycle<GateIoFuturesAccount>(SubscribeToUsdtSwapAccountBalanceUpdateAsync, null,
                        FailedToSubscribeAfterReconnect);

                // The three spot streams always start. Their tasks run at the same time and are
                // awaited together below.
                var result = new List<Task>(3)
                {
                    _spotOrdersSubscriptionLifecycle.StartAsync(false),
                    _spotTriggerOrdersSubscriptionLifecycle.StartAsync(false),
                    _spotBalancesSubscriptionLifecycle.StartAsync(false)
                };
                // Five USDT-settled streams are added: orders, trigger orders, positions, position
                // closes and balances. All share the same credentials object.
                if (_usdtSwapCredentials is not null)
                {
                    result.AddRange([
                        _usdtSwapOrdersSubscriptionLifecycle.StartAsync(_usdtSwapCredentials, false),
                        _usdtSwapTriggerOrdersSubscriptionLifecycle.StartAsync(_usdtSwapCredentials, false),
                        _usdtSwapPositionsSubscriptionLifecycle.StartAsync(_usdtSwapCredentials, false),
                        _usdtSwapCloseOrderSubscriptionLifecycle.StartAsync(_usdtSwapCredentials, false),
                        _usdtSwapAccountBalancesSubscriptionLifecycle.StartAsync(_usdtSwapCredentials, false)
                    ]);
                }
                // The same five kinds of stream, this time for the BTC-settled account.
                if (_inverseSwapCredentials is not null)
                {
                    result.AddRange([
                        _inverseSwapOrdersSubscriptionLifecycle.StartAsync(_inverseSwapCredentials, false),
                        _inverseSwapTriggerOrdersSubscriptionLifecycle.StartAsync(_inverseSwapCredentials, false),
                        _inverseSwapPositionsSubscriptionLifecycle.StartAsync(_inverseSwapCredentials, false),
                        _inverseSwapCloseOrderSubscriptionLifecycle.StartAsync(_inverseSwapCredentials, false),
                        _inverseSwapAccountBalancesSubscriptionLifecycle.StartAsync(_inverseSwapCredentials, false)
                    ]);
                }
                // Task.WhenAll finishes only after every start has finished, and it rethrows if
                // any failed. Because this happens inside the lock, a concurrent stop waits until
                // all the starts have settled.
                await Task.WhenAll(result);
            }
        }

        /// <summary>
        /// Under Lock, each existing lifecycle is stopped in turn and its field is then cleared.
        /// The null checks mean a call before any start, or a second call in a row, finds nothing
        /// to stop. Lifecycles built but never started still get StopAsync.
        /// </summary>
        public override async Task StopSubscriptionsAsync()
        {
            using (await Lock.LockAsync())
            {
                // Clearing the field after the stop means a later StopSubscriptionsAsync skips
                // this lifecycle. A later StartSubscriptionsAsync replaces it.
                if (_spotOrdersSubscriptionLifecycle is not null) {
                    await _spotOrdersSubscriptionLifecycle.StopAsync();
                    _spotOrdersSubscriptionLifecycle = null!;
                }
                if (_inverseSwapOrdersSubscriptionLifecycle is not null) {
                    await _inverseSwapOrdersSubscriptionLifecycle.StopAsync();
                    _inverseSwapOrdersSubscriptionLifecycle = null!;
                }
                if (_usdtSwapOrdersSubscriptionLifecycle is not null) {
                    await _usdtSwapOrdersSubscriptionLifecycle.StopAsync();
                    _usdtSwapOrdersSubscriptionLifecycle = null!;
                }
                if (_usdtSwapTriggerOrdersSubscriptionLifecycle is not null) {
                    await _usdtSwapTriggerOrdersSubscriptionLifecycle.StopAsync();
                    _usdtSwapTriggerOrdersSubscriptionLifecycle = null!;
                }
                if (_inverseSwapTriggerOrdersSubscriptionLifecycle is not null) {
                    await _inverseSwapTriggerOrdersSubscriptionLifecycle.StopAsync();
                    _inverseSwapTriggerOrdersSubscriptionLifecycle = null!;
                }
                if (_spotTriggerOrdersSubscriptionLifecycle is not null) {
                    await _spotTriggerOrdersSubscriptionLifecycle.StopAsync();
                    _spotTriggerOrdersSubscriptionLifecycle = null!;
                }
                if (_inverseSwapPositionsSubscriptionLifecycle is not null) {
                    await _inverseSwapPositionsSubscriptionLifecycle.StopAsync();
                    _inverseSwapPositionsSubscriptionLifecycle = null!;
                }
                if (_usdtSwapPositionsSubscriptionLifecycle is not null) {
                    await _usdtSwapPositionsSubscriptionLifecycle.StopAsync();
                    _usdtSwapPositionsSubscriptionLifecycle = null!;
                }
                if (_inverseSwapCloseOrderSubscriptionLifecycle is not null) {
                    await _inverseSwapCloseOrderSubscriptionLifecycle.StopAsync();
                    _inverseSwapCloseOrderSubscriptionLifecycle = null!;
                }
                if (_usdtSwapCloseOrderSubscriptionLifecycle is not null) {
                    await _usdtSwapCloseOrderSubscriptionLifecycle.StopAsync();
                    _usdtSwapCloseOrderSubscriptionLifecycle = null!;
                }
                if (_spotBalancesSubscriptionLifecycle is not null) {
                    await _spotBalancesSubscriptionLifecycle.StopAsync();
                    _spotBalancesSubscriptionLifecycle = null!;
                }
                if (_inverseSwapAccountBalancesSubscriptionLifecycle is not null) {
                    await _inverseSwapAccountBalancesSubscriptionLifecycle.StopAsync();
                    _inverseSwapAccountBalancesSubscriptionLifecycle = null!;
                }
                if (_usdtSwapAccountBalancesSubscriptionLifecycle is not null) {
                    await _usdtSwapAccountBalancesSubscriptionLifecycle.StopAsync();
                    _usdtSwapAccountBalancesSubscriptionLifecycle = null!;
                }
            }
        }

        /// <summary>
        /// Every Subscribe method follows one pattern. It calls the socket API with a callback and
        /// the lifecycle's token, ThrowIfNotSuccess turns a failed call result into an
        /// ExchangeException, and result.Data is wrapped in a RenewableSubscription for the
        /// lifecycle to manage.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToSpotOrderUpdateAsync(CancellationToken ct)
        {
            var result = await _socketClient.SpotApi.SubscribeToOrderUpdatesAsync((data) => SpotOrderUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Each spot trigger-order push carries one order, not an array, and goes to
        /// SpotConditionalOrderUpdate.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToSpotTriggerOrderUpdateAsync(CancellationToken ct)
        {
            var result = await _socketClient.SpotApi.SubscribeToTriggerOrderUpdatesAsync((data) => SpotConditionalOrderUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// BTC settlement selects the inverse contracts. Both position streams feed the same
        /// SwapPositionUpdate, so that handler cannot tell which settlement an update came from.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToInverseSwapPositionUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result = await _socketClient.PerpetualFuturesApi.SubscribeToPositionUpdatesAsync(
                account.UserId,
                GateSettlementAssets.Btc,
                (data) => SwapPositionUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// The USDT-settled counterpart of the position subscription above. The account's UserId
        /// selects the user.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToUsdtSwapPositionUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result = await _socketClient.PerpetualFuturesApi.SubscribeToPositionUpdatesAsync(
                account.UserId,
                GateSettlementAssets.Usdt,
                (data) => SwapPositionUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Both order streams, inverse and USDT, go to the same SwapOrderUpdate handler.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToInverseSwapOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result = 
                await _socketClient.PerpetualFuturesApi.SubscribeToOrderUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Btc,
                    (data) => SwapOrderUpdate(data), 
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        private async Task<RenewableSubscription> SubscribeToUsdtSwapOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result = 
                await _socketClient.PerpetualFuturesApi.SubscribeToOrderUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Usdt,
                    (data) => SwapOrderUpdate(data), 
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Inverse trigger orders go to SwapConditionalOrderUpdate. The USDT stream below uses
        /// UsdtSwapConditionalOrderUpdate, which also rounds the order quantity.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToInverseSwapTriggerOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToTriggerOrderUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Btc,
                    (data) => SwapConditionalOrderUpdate(data),
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        private async Task<RenewableSubscription> SubscribeToUsdtSwapTriggerOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToTriggerOrderUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Usdt,
                    (data) => UsdtSwapConditionalOrderUpdate(data),
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// The subscription token ct is captured in the callback. The close handler uses it later
        /// for its REST cancel requests.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToInverseSwapCloseOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToPositionCloseUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Btc,
                    (data) => SwapCloseOrderUpdate(data, ct),
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// The USDT close stream goes to UsdtSwapCloseOrderUpdate. That handler matches positions
        /// by side name, while the inverse one matches by numeric side value.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToUsdtSwapCloseOrderUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToPositionCloseUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Usdt,
                    (data) => UsdtSwapCloseOrderUpdate(data, ct),
                    ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Spot balances need no account, matching the non-generic lifecycle that calls this
        /// method.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToSpotBalanceUpdateAsync(CancellationToken ct)
        {
            var result =
                await _socketClient.SpotApi.SubscribeToBalanceUpdatesAsync(
                    (data) => SpotBalancesUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Inverse balances go to SwapBalancesUpdate and USDT balances to UsdtSwapBalancesUpdate.
        /// Both write under the Contract account type.
        /// </summary>
        private async Task<RenewableSubscription> SubscribeToInverseSwapAccountBalanceUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToBalanceUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Btc,
                    (data) => SwapBalancesUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        private async Task<RenewableSubscription> SubscribeToUsdtSwapAccountBalanceUpdateAsync(GateIoFuturesAccount account, CancellationToken ct)
        {
            var result =
                await _socketClient.PerpetualFuturesApi.SubscribeToBalanceUpdatesAsync(
                    account.UserId,
                    GateSettlementAssets.Usdt,
                    (data) => UsdtSwapBalancesUpdate(data), ct);
            ExchangeException.ThrowIfNotSuccess(result);
            return new(result.Data);
        }

        /// <summary>
        /// Handles each spot order in the batch. An unknown symbol throws inside the socket
        /// callback. TryGetOrAddOrder returns the tracked order, or registers a new one. An update
        /// is not applied when no order comes back or when the order belongs to another exchange.
        /// Status, fee and fee asset are copied on every update, before the finish type is checked.
        /// </summary>
        private void SpotOrderUpdate(DataEvent<GateIoOrderUpdate[]> updates)
        {
            foreach (var order in updates.Data)
            {
                var currencyPair = ExchangeInfoService.GetCurrencyPair(order.Symbol, CommonExchangeType.Gate, MarketType.Spot);
                if (currencyPair is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }

                if (TradeSubServiceOperationsHelper.TryGetOrAddOrder(order, currencyPair) is not { } resultOrder
                    || resultOrder.CurrencyPair.ExchangeType != CommonExchangeType.Gate) { return; }

                resultOrder.OrderStatus = TradeMapper.ToCommon(order.FinishType);
                resultOrder.Fee = order.Fee;
                resultOrder.FeeAsset = order.FeeAsset;

                // Open and Filled keep the order in the collection. Every other listed finish type
                // removes it through TryRemoveOrder.
                switch (order.FinishType)
                {
                    case OrderFinishType.Open:
                        break;
                    case OrderFinishType.Filled:
                        // The filled amount is derived from the remaining amount. For example,
                        // Quantity 10 with QuantityRemaining 4 gives QuantityFilled 6. UpdateItem
                        // then publishes the changed order.
                        resultOrder.QuantityFilled = order.Quantity - order.QuantityRemaining;
                        Orders.UpdateItem(resultOrder);
                        break;
                    case OrderFinishType.Canceled:
                        // A canceled order's Quantity shrinks to what actually filled. For
                        // example, an order of 10 with 3 filled is kept as 3, priced at the
                        // average fill price when one is reported.
                        resultOrder.Quantity = order.QuantityFilled;
                        resultOrder.FilledTime = order.UpdateTime;
                        if (order.AveragePrice.HasValue)
                        {
                            resultOrder.Price = order.AveragePrice.Value;
                        }
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    // These finish types change nothing else beyond the status and fee already
                    // set. They only drop the order.
                    case OrderFinishType.LiquidateCanceled:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.DepthNotEnough:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.ImmediateOrCancel:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.PostOnlyCancel:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.FillOrKill:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.SelfTradePrevention:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.Unknown:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                }
            }
        }

        /// <summary>
        /// Spot trigger updates arrive one at a time. Pair lookup and the order lookup or add work
        /// as in SpotOrderUpdate.
        /// </summary>
        private void SpotConditionalOrderUpdate(DataEvent<GateIoTriggerOrderUpdate> update)
        {
            var data = update.Data;
            var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Gate, MarketType.Spot);
            if (currencyPair is null)
            {
                throw new Exception(
                    Strings.CurrencyPairNotFoundInCache);
            }

            if (TradeSubServiceOperationsHelper.TryGetOrAddOrder(data, currencyPair) is not { } resultOrder
                || resultOrder.CurrencyPair.ExchangeType != CommonExchangeType.Gate) { return; }

            // A FiredOrderId of zero gives status New and leaves the order in place. A nonzero id
            // sets Filled, records the fire time and a price, then removes the order.
            resultOrder.OrderStatus = data.FiredOrderId == 0 ? CommonOrderStatus.Created : CommonOrderStatus.Filled;
            if (data.FiredOrderId != 0)
            {
                resultOrder.FilledTime = data.FireTime;
                // Stop orders take StopPrice and fall back to TriggerPrice. Others take Price and
                // fall back to TriggerPrice. For example, a non-stop order with no Price and a
                // TriggerPrice of 100 is recorded at 100.
                resultOrder.Price = data.IsStopOrder
                    ? (data.StopPrice ?? data.TriggerPrice)
                    : (data.Price ?? data.TriggerPrice);
                TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
            }
        }

        /// <summary>
        /// Futures orders are looked up by contract in the Futures market. Status comes from
        /// FinishedAs, which may be null while the order is live.
        /// </summary>
        private void SwapOrderUpdate(DataEvent<GateIoPerpOrder[]> updates)
        {
            foreach (var order in updates.Data)
            {
                var currencyPair =
                    ExchangeInfoService.GetCurrencyPair(order.Contract, CommonExchangeType.Gate,
                        MarketType.Futures);
                if (currencyPair is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }

                if (TradeSubServiceOperationsHelper.TryGetOrAddOrder(order, currencyPair) is not { } resultOrder
                    || resultOrder.CurrencyPair.ExchangeType != CommonExchangeType.Gate) { return; }

                resultOrder.OrderStatus = TradeMapper.ToCommon(order.FinishedAs);
                // With no finish type, the plain Status decides: Closed or Canceled removes the
                // order and Open keeps it. The later switch on a null FinishedAs matches no case,
                // so only this block acts.
                if (order.FinishedAs is null)
                {
                    switch (order.Status)
                    {
                        case OrderStatus.Open:
                            break;
                        case OrderStatus.Closed:
                            TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                            break;
                        case OrderStatus.Canceled:
                            TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                            break;
                    }
                }

                switch (order.FinishedAs)
                {
                    case OrderFinishType.Open:
                        break;
                    case OrderFinishType.Filled:
                        // Quantity minus QuantityRemaining is cast to decimal. For example, 5
                        // minus 2 records 3 as filled. The order stays in the collection and
                        // UpdateItem publishes it.
                        resultOrder.QuantityFilled = (decimal)(order.Quantity - order.QuantityRemaining);
                        Orders.UpdateItem(resultOrder);
                        break;
                    case OrderFinishType.Canceled:
                        // On cancel, the finish time and any fill price are recorded. Fee takes
                        // MakerFee, then TakerFee, then 0, and the order is then removed.
                        resultOrder.FilledTime = order.FinishTime;
                        if (order.FillPrice.HasValue)
                        {
                            resultOrder.Price = order.FillPrice.Value;
                        }
                        resultOrder.Fee = order.MakerFee ?? order.TakerFee ?? 0;
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    // All the other finish types, including the futures-only ones from
                    // TraderNotEnough to ReduceOut, only remove the order.
                    case OrderFinishType.LiquidateCanceled:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.DepthNotEnough:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.ImmediateOrCancel:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.PostOnlyCancel:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.FillOrKill:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.SelfTradePrevention:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.Unknown:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.TraderNotEnough:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.Small:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.Liquidated:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.AutoDeleveraged:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.ReduceOnly:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case OrderFinishType.ReduceOut:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                }
            }
        }

        /// <summary>
        /// Used for BTC-settled trigger orders. Open keeps the order. Finished records the trigger
        /// price and removes it. Inactive and Invalid remove it without changing the price.
        /// </summary>
        private void SwapConditionalOrderUpdate(DataEvent<GateIoPerpTriggerOrderUpdate[]> updates)
        {
            foreach (var update in updates.Data)
            {
                var currencyPair =
                    ExchangeInfoService.GetCurrencyPair(update.Order.Contract, CommonExchangeType.Gate,
                        MarketType.Futures);
                if (currencyPair is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }
                
                if (TradeSubServiceOperationsHelper.TryGetOrAddOrder(update, currencyPair) is not { } resultOrder
                    || resultOrder.CurrencyPair.ExchangeType != CommonExchangeType.Gate) { return; }

                resultOrder.OrderStatus = TradeMapper.ToCommon(update.Status);
                switch (update.Status)
                {
                    case FuturesTriggerOrderStatus.Open:
                        break;
                    case FuturesTriggerOrderStatus.Finished:
                        resultOrder.Price = update.Trigger.Price;
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case FuturesTriggerOrderStatus.Inactive:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case FuturesTriggerOrderStatus.Invalid:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                }
            }
        }

        /// <summary>
        /// Behaves like SwapConditionalOrderUpdate, except that it rounds the tracked quantity to
        /// the pair's lot precision before the status switch.
        /// </summary>
        private void UsdtSwapConditionalOrderUpdate(DataEvent<GateIoPerpTriggerOrderUpdate[]> updates)
        {
            foreach (var update in updates.Data)
            {
                var currencyPair =
                    ExchangeInfoService.GetCurrencyPair(update.Order.Contract, CommonExchangeType.Gate,
                        MarketType.Futures);
                if (currencyPair is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }

                if (TradeSubServiceOperationsHelper.TryGetOrAddOrder(update, currencyPair) is not { } resultOrder
                    || resultOrder.CurrencyPair.ExchangeType != CommonExchangeType.Gate) { return; }

                resultOrder.OrderStatus = TradeMapper.ToCommon(update.Status);
                // Math.Round on a decimal rounds halves to even by default. For example, at
                // precision 2, 1.2345 becomes 1.23 and 0.125 becomes 0.12. A precision outside 0
                // to 28 throws ArgumentOutOfRangeException.
                resultOrder.Quantity = Math.Round(resultOrder.Quantity, currencyPair.LotQuantityPrecision);
                switch (update.Status)
                {
                    case FuturesTriggerOrderStatus.Open:
                        break;
                    case FuturesTriggerOrderStatus.Finished:
                        resultOrder.Price = update.Trigger.Price;
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case FuturesTriggerOrderStatus.Inactive:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                    case FuturesTriggerOrderStatus.Invalid:
                        TradeSubServiceOperationsHelper.TryRemoveOrder(resultOrder, currencyPair);
                        break;
                }
            }
        }

        /// <summary>
        /// For each close event, the matching position on the pair gets its realized PnL and is
        /// removed. Price updates for the pair are then stopped, and each StopMarket or
        /// TakeProfitMarket order on it gets a REST cancel request. If no position matches, nothing
        /// happens.
        /// </summary>
        private void SwapCloseOrderUpdate(DataEvent<GateIoPerpPositionCloseUpdate[]> updates, CancellationToken ct)
        {
            foreach (var update in updates.Data)
            {
                var currency = ExchangeInfoService.GetCurrencyPair(update.Contract, CommonExchangeType.Gate,
                    MarketType.Futures);
                if (currency is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }
                // The side is matched on the numeric values of the two enums, so the match depends
                // on Gate's side enum and the common side enum keeping aligned values.
                if (Positions.GetFirst(currency, p => (int)p.Side == (int)update.Side) is { } resultPosition)
                {
                    resultPosition.RealizedPnl = update.ProfitAndLoss;
                    TradeSubServiceOperationsHelper.TryRemovePosition(resultPosition, currency);
                    PriceUpdater.StopUpdatingAsync(currency);
                    var ordersToCancel = Orders.GetItems(currency, p => p.Type is CommonOrderType.StopMarket or CommonOrderType.TakeProfitMarket);
                    foreach (var order in ordersToCancel)
                    {
                        // The pair's quote asset is passed as the settlement, and the tracked id
                        // is parsed as a long. long.Parse throws FormatException if an id is not
                        // numeric.
                        _ = _restClient.PerpetualFuturesApi.Trading.CancelTriggerOrderAsync(currency.QuoteAsset, long.Parse(order.Id), ct);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same flow as SwapCloseOrderUpdate, used for USDT-settled closes.
        /// </summary>
        private void UsdtSwapCloseOrderUpdate(DataEvent<GateIoPerpPositionCloseUpdate[]> updates, CancellationToken ct)
        {
            foreach (var update in updates.Data)
            {
                var currency = ExchangeInfoService.GetCurrencyPair(update.Contract, CommonExchangeType.Gate,
                    MarketType.Futures);
                if (currency is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }
                // The side is matched by enum name with an ordinal, case-sensitive string
                // comparison. A position whose RealPositionSide prints "Long" matches only an
                // update side that also prints "Long".
                if (Positions.GetFirst(currency, p =>  string.Equals(p.RealPositionSide.ToString(), update.Side.ToString())) is { } resultPosition)
                {
                    resultPosition.RealizedPnl = update.ProfitAndLoss;
                    TradeSubServiceOperationsHelper.TryRemovePosition(resultPosition, currency);
                    PriceUpdater.StopUpdatingAsync(currency);
                    var ordersToCancel = Orders.GetItems(currency, p => p.Type is CommonOrderType.StopMarket or CommonOrderType.TakeProfitMarket);
                    foreach (var order in ordersToCancel)
                    {
                        _ = _restClient.PerpetualFuturesApi.Trading.CancelTriggerOrderAsync(currency.QuoteAsset, long.Parse(order.Id), ct);
                    }
                }
            }
        }

        /// <summary>
        /// Position updates of size zero are skipped, so this handler never removes a position.
        /// Removal happens in the close handlers. A pair with no matching position gets a new one
        /// built by TradeMapper. Otherwise the existing one is overwritten field by field and
        /// published.
        /// </summary>
        private void SwapPositionUpdate(DataEvent<GateIoPositionUpdate[]> updates)
        {
            foreach (var position in updates.Data)
            {
                if (position.Size == 0) { continue; }
                var currency = ExchangeInfoService.GetCurrencyPair(position.Contract, CommonExchangeType.Gate,
                    MarketType.Futures);
                if (currency is null)
                {
                    throw new Exception(Strings.CurrencyPairNotFoundInCache);
                }

                // Without a position mode, the first position on the pair is taken. With one, the
                // side mapped from that mode must match.
                var existingPosition = position.PositionMode is null
                    ? Positions.GetFirst(currency)
                    : Positions.GetFirst(currency, p => p.Side == TradeMapper.ToCommon(position.PositionMode));
                if (existingPosition is null)
                {
                    TradeSubServiceOperationsHelper.AddPosition(currency, () => TradeMapper.ToCommon(currency, position));
                    continue;
                }
                // Size is multiplied by the pair's contract multiplier. For example, 3 contracts
                // at a multiplier of 0.01 give a quantity of 0.03.
                existingPosition.Quantity = position.Size * currency.ContractMultiplier;
                existingPosition.EntryPrice = position.EntryPrice ?? 0;
                existingPosition.LiquidationPrice = position.LiquidationPrice ?? 0;
                // Unrealized PnL is reset to 0 on each update rather than read from the message.
                existingPosition.UnrealizedPnl = 0;
                // A leverage of 0 stands for cross margin. For example, leverage 0 with
                // CrossLeverageLimit 20 gives Cross at 20, and leverage 10 gives Isolated at 10.
                existingPosition.MarginType = position.Leverage == 0 ? CommonMarginType.Cross : CommonMarginType.Isolated;
                existingPosition.Side = TradeMapper.ToCommon(position.PositionMode);
                existingPosition.Leverage = position.Leverage == 0 
                    ? position.CrossLeverageLimit ?? 0 
                    : position.Leverage;
                Positions.UpdateItem(existingPosition);
            }
        }

        /// <summary>
        /// Asset names are upper-cased for the key, so "usdt" and "USDT" share one spot entry. A
        /// new entry is built from Total and Available. An existing entry is changed in place and
        /// returned.
        /// </summary>
        private void SpotBalancesUpdate(DataEvent<GateIoBalanceUpdate[]> data)
        {
            foreach (var balance in data.Data)
            {
                var key = new AssetKey(CommonExchangeType.Gate, CommonAccountType.Spot, balance.Asset.ToUpper());
                Assets.AddOrUpdate(key, (AssetKey _) => new Asset
                {
                    ExchangeType = CommonExchangeType.Gate,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = balance.Total,
                    AvailableBalance = balance.Available
                }, (_, oldAsset) =>
                {
                    oldAsset.WalletBalance = balance.Total;
                    oldAsset.AvailableBalance = balance.Available;
                    return oldAsset;
                });
            }
        }

        /// <summary>
        /// Used for BTC-settled futures balances. New entries leave UnrealizedPnl unassigned, and
        /// only updates of an existing entry set it.
        /// </summary>
        private void SwapBalancesUpdate(DataEvent<GateIoPerpBalanceUpdate[]> data)
        {
            foreach (var balance in data.Data)
            {
                var key = new AssetKey(CommonExchangeType.Gate, CommonAccountType.Contract, balance.Asset.ToUpper());
                // Swap balances report one figure, so wallet and available balance are both set to
                // it. Inverse and USDT balances share the Contract account key, so the same asset name
                // from either stream overwrites the same entry.
                Assets.AddOrUpdate(key, (AssetKey _) => new Asset
                {
                    ExchangeType = CommonExchangeType.Gate,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = balance.Balance,
                    AvailableBalance = balance.Balance
                }, (_, oldAsset) =>
                {
                    // An update overwrites both balances with the one reported figure and sets
                    // unrealized PnL to 0.
                    oldAsset.WalletBalance = balance.Balance;
                    oldAsset.AvailableBalance = balance.Balance;
                    oldAsset.UnrealizedPnl = 0;
                    return oldAsset;
                });
            }
        }

        /// <summary>
        /// Has the same body as SwapBalancesUpdate and writes the same Contract key, so
        /// USDT-settled balance pushes update the same entries for a shared asset name.
        /// </summary>
        private void UsdtSwapBalancesUpdate(DataEvent<GateIoPerpBalanceUpdate[]> data)
        {
            foreach (var balance in data.Data)
            {
                var key = new AssetKey(CommonExchangeType.Gate, CommonAccountType.Contract, balance.Asset.ToUpper());
                Assets.AddOrUpdate(key, (AssetKey _) => new Asset
                {
                    ExchangeType = CommonExchangeType.Gate,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = balance.Balance,
                    AvailableBalance = balance.Balance
                }, (_, oldAsset) =>
                {
                    // As in SwapBalancesUpdate, one reported figure sets both balances, and
                    // unrealized PnL is reset to 0.
                    oldAsset.WalletBalance = balance.Balance;
                    oldAsset.AvailableBalance = balance.Balance;
                    oldAsset.UnrealizedPnl = 0;
                    return oldAsset;
                });
            }
        }
    }
}
