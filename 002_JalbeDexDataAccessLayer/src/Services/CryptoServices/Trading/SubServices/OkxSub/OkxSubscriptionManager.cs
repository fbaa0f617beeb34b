/*
 * Keeps locally tracked orders, positions and asset balances in step with an OKX account through
 * seven socket streams: spot and swap orders, spot, margin and swap algo orders, swap positions,
 * and account balances. StartSubscriptionsAsync first stops any running streams. It then gets a
 * socket client for the given environment and wraps each subscribe method in a
 * SubscriptionLifecycle that shares one reconnect-failure handler, and starts them all at once.
 * Each subscribe method registers a callback. Each callback resolves the symbol to a currency pair
 * and then adds, updates or removes entries in Orders, Positions and Assets, or goes through
 * TradeSubServiceOperationsHelper. Start and stop both run under the shared Lock, so they never
 * overlap each other.
 */
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using OKX.Net.Clients;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Account;
using OKX.Net.Objects.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.OkxSub;

public class OkxSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// Both clients are assigned as a pair in StartSubscriptionsAsync; the subscribe methods read
    /// _socket whenever their lifecycle invokes them.
    /// </summary>
    private IOKXRestClient? _rest = null!;
    private IOKXSocketClient? _socket = null!;

    /// <summary>
    /// One lifecycle per stream; StopSubscriptionsAsync resets each to null, and its null checks
    /// decide which streams still need stopping.
    /// </summary>
    private SubscriptionLifecycle _ordersSwapLifecycle = null!;
    private SubscriptionLifecycle _ordersSpotLifecycle = null!;
    private SubscriptionLifecycle _algoOrdersSpotLifecycle = null!;
    private SubscriptionLifecycle _algoOrdersMarginLifecycle = null!;
    private SubscriptionLifecycle _algoOrdersSwapLifecycle = null!;
    private SubscriptionLifecycle _positionLifecycle = null!;
    private SubscriptionLifecycle _accountLifecycle = null!;

    /// <summary>
    /// Only passes the shared services to the base; the clients stay null until
    /// StartSubscriptionsAsync runs.
    /// </summary>
    public OkxSubscriptionManager(ECC ecc, ExchangeInfoService exchangeInfoService, PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer) : base(ecc, exchangeInfoService, priceUpdater,
        tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
        _rest = null!;
        _socket = null!;
    }

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // Stop is awaited before the lock is taken here, because StopSubscriptionsAsync acquires
        // the same Lock itself.
        await StopSubscriptionsAsync();
        using var _ = await Lock.LockAsync();

        (_rest, _socket) = ECC.OKX(ExchangeClientVariant.ApiKey, environment);
        // Every lifecycle gets its subscribe delegate, no keep-alive callback, and the same
        // FailedToSubscribeAfterReconnect handler.
        _ordersSwapLifecycle = new SubscriptionLifecycle(SubscribeToOrdersSwapAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
        _ordersSpotLifecycle = new SubscriptionLifecycle(SubscribeToOrdersSpotAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
        _algoOrdersSpotLifecycle = new SubscriptionLifecycle(SubscribeToAlgoOrdersSpotAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
        _algoOrdersMarginLifecycle = new SubscriptionLifecycle(SubscribeToAlgoOrdersMarginAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
        _algoOrdersSwapLifecycle = new SubscriptionLifecycle(SubscribeToAlgoOrdersSwapAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

        _positionLifecycle = new SubscriptionLifecycle(SubscribeToPositionAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);
        _accountLifecycle = new SubscriptionLifecycle(SubscribeToAccountAsync,
            keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

        // The streams start concurrently. If one start fails, WhenAll still waits for the rest and
        // then rethrows. All seven fields are already assigned, so a later StopSubscriptionsAsync
        // still stops every stream.
        await Task.WhenAll(
            _ordersSwapLifecycle.StartAsync(),
            _ordersSpotLifecycle.StartAsync(),
            _algoOrdersSpotLifecycle.StartAsync(),
            _algoOrdersMarginLifecycle.StartAsync(),
            _algoOrdersSwapLifecycle.StartAsync(),
            _positionLifecycle.StartAsync(),
            _accountLifecycle.StartAsync()
        );
    }

    /// <summary>
    /// Stops the streams one after another in a fixed order. A call before any start, or a repeated
    /// call, finds every field null and only takes the lock.
    /// </summary>
    public override async Task StopSubscriptionsAsync()
    {
        using var _ = await Lock.LockAsync();

        if (_ordersSwapLifecycle is not null)
        {
            await _ordersSwapLifecycle.StopAsync();
            // Clearing the field keeps a later stop or restart from stopping this lifecycle a
            // second time.
            _ordersSwapLifecycle = null!;
        }

        if (_ordersSpotLifecycle is not null)
        {
            await _ordersSpotLifecycle.StopAsync();

            _ordersSpotLifecycle = null!;
        }

        if (_algoOrdersSpotLifecycle is not null)
        {
            await _algoOrdersSpotLifecycle.StopAsync();

            _algoOrdersSpotLifecycle = null!;
        }

        if (_algoOrdersMarginLifecycle is not null)
        {
            await _algoOrdersMarginLifecycle.StopAsync();

            _algoOrdersMarginLifecycle = null!;
        }

        if (_algoOrdersSwapLifecycle is not null)
        {
            await _algoOrdersSwapLifecycle.StopAsync();

            _algoOrdersSwapLifecycle = null!;
        }

        if (_positionLifecycle is not null)
        {
            await _positionLifecycle.StopAsync();

            _positionLifecycle = null!;
        }

        if (_accountLifecycle is not null)
        {
            await _accountLifecycle.StopAsync();

            _accountLifecycle = null!;
        }
    }

    /// <summary>
    /// Each subscribe method has the same shape: call the socket API with the lifecycle's token,
    /// let ThrowIfNotSuccess turn a failed call result into an ExchangeException, and wrap the
    /// returned subscription handle so the lifecycle can manage it.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToOrdersSwapAsync(CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToOrderUpdatesAsync(OKX.Net.Enums.InstrumentType.Swap,
                onUpdate: OnSwapOrderUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToOrdersSpotAsync(CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToOrderUpdatesAsync(OKX.Net.Enums.InstrumentType.Spot,
                onUpdate: OnSpotOrderUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToAlgoOrdersSpotAsync(
        CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToAlgoOrderUpdatesAsync(OKX.Net.Enums.InstrumentType.Spot,
                onUpdate: OnSpotAlgoOrderUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToAlgoOrdersMarginAsync(
        CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToAlgoOrderUpdatesAsync(OKX.Net.Enums.InstrumentType.Margin,
                onUpdate: OnMarginAlgoOrderUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToAlgoOrdersSwapAsync(
        CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToAlgoOrderUpdatesAsync(OKX.Net.Enums.InstrumentType.Swap,
                onUpdate: OnSwapAlgoOrderUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToPositionAsync(CancellationToken cancellationToken = default)
    {
        // Positions are requested for Swap instruments only, which is why OnPositionUpdated
        // resolves them among Futures pairs.
        var subscribeCallResult =
            await _socket.UnifiedApi.Trading.SubscribeToPositionUpdatesAsync(OKX.Net.Enums.InstrumentType.Swap,
                onUpdate: OnPositionUpdated, ct: cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    private async Task<RenewableSubscription> SubscribeToAccountAsync(CancellationToken cancellationToken = default)
    {
        var subscribeCallResult =
            await _socket.UnifiedApi.Account.SubscribeToAccountUpdatesAsync(null, false,
                OnAccountOrSubAccountUpdated, cancellationToken);
        ExchangeException.ThrowIfNotSuccess(subscribeCallResult);
        return new RenewableSubscription(subscribeCallResult.Data);
    }

    /// <summary>
    /// Swap order symbols are resolved among Futures pairs. The order is fetched or added through
    /// the helper, its status is mapped, and the exchange state decides whether it is updated,
    /// removed or left alone.
    /// </summary>
    private void OnSwapOrderUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXOrderUpdate> data)
    {
        var order = data.Data;

        var currencyPair = ExchangeInfoService.GetCurrencyPair(order.Symbol,
            CommonExchangeType.OKX,
            MarketType.Futures
        );

        // The exception is thrown from inside the socket callback, so an update for a symbol
        // missing from ExchangeInfoService is not applied.
        if (currencyPair is null)
        {
            throw new Exception(AppMessages.PairNotFoundBinance);
        }

        var tradingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(
            order,
            currencyPair
        );

        // A null result, or an order whose pair belongs to another exchange, ends the handling
        // with no change.
        if (tradingOrder is null || tradingOrder.CurrencyPair.ExchangeType != CommonExchangeType.OKX)
        {
            return;
        }

        // Status is mapped before the switch, so states with no case of their own still record
        // their common status.
        tradingOrder.OrderStatus = TradeMapper.ToCommon(order.OrderState);

        switch (order.OrderState)
        {
            case OKX.Net.Enums.OrderStatus.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;

            case OKX.Net.Enums.OrderStatus.PartiallyFilled:
                // A missing filled quantity becomes 0. Then UpdateItem is called, because the
                // order stays tracked while it is partially filled.
                tradingOrder.QuantityFilled = order.QuantityFilled ?? 0m;
                Orders.UpdateItem(tradingOrder);
                break;

            case OKX.Net.Enums.OrderStatus.Filled:
                // On a fill, the average fill price replaces the order price; a limit order at 100
                // that fills at an average of 99.5 ends with Price 99.5. When no average is
                // reported, the original price is kept.
                tradingOrder.FilledTime = order.UpdateTime;
                if (order.AveragePrice.HasValue)
                {
                    tradingOrder.Price = order.AveragePrice.Value;
                }

                // Fee and fill details are written before TryRemoveOrder, so whatever handles the
                // removal sees the final values.
                tradingOrder.Fee = order.Fee ?? 0m;

                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;

            case OKX.Net.Enums.OrderStatus.Live:
                break;
        }
    }

    /// <summary>
    /// Spot differs from swap in two ways: fee and fee asset are copied on every update, not just
    /// on a fill, and a fill also rewrites Quantity.
    /// </summary>
    private void OnSpotOrderUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXOrderUpdate> data)
    {
        var order = data.Data;

        var currencyPair = ExchangeInfoService.GetCurrencyPair(order.Symbol,
            CommonExchangeType.OKX,
            MarketType.Spot
        );

        if (currencyPair is null)
        {
            throw new Exception(AppMessages.PairNotFoundBinance);
        }

        var tradingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(
            order,
            currencyPair
        );

        if (tradingOrder is null || tradingOrder.CurrencyPair.ExchangeType != CommonExchangeType.OKX)
        {
            return;
        }

        tradingOrder.OrderStatus = TradeMapper.ToCommon(order.OrderState);
        tradingOrder.Fee = order.Fee ?? 0m;
        tradingOrder.FeeAsset = order.FeeAsset!;

        switch (order.OrderState)
        {
            case OKX.Net.Enums.OrderStatus.Live:
                break;

            case OKX.Net.Enums.OrderStatus.PartiallyFilled:
                tradingOrder.QuantityFilled = order.QuantityFilled ?? 0m;
                Orders.UpdateItem(tradingOrder);
                break;

            case OKX.Net.Enums.OrderStatus.Filled:
                tradingOrder.FilledTime = order.UpdateTime;
                if (order.AveragePrice.HasValue)
                {
                    tradingOrder.Price = order.AveragePrice.Value;
                }

                tradingOrder.Fee = order.Fee ?? 0m;
                tradingOrder.FeeAsset = order.FeeAsset!;
                // Quantity becomes the accumulated fill amount when it is reported; an order for
                // 1.0 that reports 0.98 accumulated ends with Quantity 0.98. Otherwise the
                // previous quantity stays.
                tradingOrder.Quantity = order.AccumulatedFillQuantity ?? tradingOrder.Quantity;

                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;

            case OKX.Net.Enums.OrderStatus.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;
        }
    }

    /// <summary>
    /// Shared by the three algo-order wrappers below; each wrapper chooses the market type used for
    /// the pair lookup.
    /// </summary>
    private void OnAlgoOrderUpdated(MarketType marketType,
        CryptoExchange.Net.Objects.Sockets.DataEvent<OKXAlgoOrderUpdate> data)
    {
        var order = data.Data;

        var currencyPair = ExchangeInfoService.GetCurrencyPair(order.Symbol,
            CommonExchangeType.OKX,
            marketType
        );

        if (currencyPair is null)
        {
            throw new Exception(AppMessages.PairNotFoundBinance);
        }

        var tradingOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(
            order,
            currencyPair
        );

        if (tradingOrder is null || tradingOrder.CurrencyPair.ExchangeType != CommonExchangeType.OKX)
        {
            return;
        }

        tradingOrder.OrderStatus = TradeMapper.ToCommon(order.State);

        switch (order.State)
        {
            // Both Canceled and Effective remove the algo order from tracking; every other state
            // only updates its status.
            case OKX.Net.Enums.AlgoOrderState.Canceled:
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;

            case OKX.Net.Enums.AlgoOrderState.Effective:
                TradeSubServiceOperationsHelper.TryRemoveOrder(
                    tradingOrder,
                    currencyPair
                );
                break;
        }
    }

    /// <summary>
    /// Spot algo updates are resolved among Spot pairs.
    /// </summary>
    private void OnSpotAlgoOrderUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXAlgoOrderUpdate> data)
    {
        OnAlgoOrderUpdated(MarketType.Spot, data);
    }

    private void OnMarginAlgoOrderUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXAlgoOrderUpdate> data)
    {
        OnAlgoOrderUpdated(MarketType.Spot, data);
    }

    /// <summary>
    /// Swap algo updates are resolved among Futures pairs, as swap orders and positions are.
    /// </summary>
    private void OnSwapAlgoOrderUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXAlgoOrderUpdate> data)
    {
        OnAlgoOrderUpdated(MarketType.Futures, data);
    }

    /// <summary>
    /// One event can carry several positions. Each is matched to a tracked position by currency
    /// pair and side, then closed, created or updated.
    /// </summary>
    private void OnPositionUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXPosition[]> data)
    {
        var positions = data.Data;

        foreach (var position in positions)
        {
            var currencyPair = ExchangeInfoService.GetCurrencyPair(position.Symbol, CommonExchangeType.OKX,
                MarketType.Futures
            );

            if (currencyPair is null)
            {
                throw new Exception(AppMessages.PairNotFoundBinance);
            }

            // Matching on side as well as pair lets a long and a short on the same symbol be
            // tracked separately.
            var tradePosition = Positions.GetFirst(
                currencyPair,
                p => p.Side == TradeMapper.ToCommon(position.PositionSide)
            );

            // A missing or zero average price is treated as a closed position. It is removed only
            // if it was being tracked; otherwise it is ignored.
            if (position.AveragePrice is null || position.AveragePrice == 0)
            {
                if (tradePosition is not null)
                {
                    // The final realized PnL is stored before removal. Price updating for the pair
                    // then stops.
                    tradePosition.RealizedPnl = position.RealizedPnl ?? 0m;

                    TradeSubServiceOperationsHelper.TryRemovePosition(
                        tradePosition,
                        currencyPair
                    );

                    PriceUpdater.StopUpdatingAsync(currencyPair);
                }
            }
            else
            {
                if (tradePosition is null)
                {
                    // The factory builds the new position from the OKX data through TradeMapper
                    // only when the helper calls it.
                    TradeSubServiceOperationsHelper.AddPosition(
                        currencyPair, () => TradeMapper.ToCommon(currencyPair, position)
                    );
                }
                else
                {
                    // The exchange reports contracts, so the count is scaled by the pair's
                    // multiplier; 5 contracts with a multiplier of 0.01 give a Quantity of 0.05. A
                    // missing count gives 0.
                    tradePosition.Quantity = (position.PositionsQuantity ?? 0m) * currencyPair.ContractMultiplier;
                    tradePosition.EntryPrice = position.AveragePrice!.Value;
                    tradePosition.LiquidationPrice = position.LiquidationPrice ?? 0m;
                    tradePosition.UnrealizedPnl = position.UnrealizedPnl ?? 0m;
                    tradePosition.MarginType = TradeMapper.ToCommon(position.MarginMode);
                    // The cast truncates fractional leverage, so 2.5 becomes 2; a missing leverage
                    // becomes 1.
                    tradePosition.Leverage = (int)(position.Leverage ?? 1);
                    tradePosition.Side = TradeMapper.ToCommon(position.PositionSide);
                    tradePosition.RealizedPnl = position.RealizedPnl ?? 0m;
                    tradePosition.TotalFeesInQuoteAsset = position.Fee;
                    tradePosition.BreakEvenPrice = position.BreakEvenPrice;

                    // UpdateItem runs once, after every field is set, so readers get the whole
                    // update together.
                    Positions.UpdateItem(tradePosition);
                }
            }
        }
    }

    /// <summary>
    /// Copies each asset in the balance update into Assets, creating entries for assets seen for
    /// the first time.
    /// </summary>
    private void OnAccountOrSubAccountUpdated(CryptoExchange.Net.Objects.Sockets.DataEvent<OKXAccountBalance> data)
    {
        var balances = data.Data;

        foreach (var symbol in balances.Details)
        {
            // Every OKX balance is stored under the Futures account type, keyed by asset name, as the
            // trade sub-service loads it and readers look it up.
            var assetKey = new AssetKey(CommonExchangeType.OKX,
                CommonAccountType.Futures,
                symbol.Asset
            );

            // Wallet balance is available plus frozen; 80 available and 20 frozen give 100. The
            // add branch and the update branch compute the same three values, with missing figures
            // counted as 0.
            Assets.AddOrUpdate(assetKey,
                addValueFactory: key => new Asset
                {
                    ExchangeType = CommonExchangeType.OKX,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = (symbol.AvailableBalance ?? 0) + (symbol.FrozenBalance ?? 0),
                    AvailableBalance = symbol.AvailableBalance ?? 0,
                    UnrealizedPnl = symbol.UnrealizedProfitAndLoss ?? 0,
                },
                (key, asset) =>
                {
                    asset.WalletBalance = (symbol.AvailableBalance ?? 0) + (symbol.FrozenBalance ?? 0);
                    asset.AvailableBalance = symbol.AvailableBalance ?? 0;
                    asset.UnrealizedPnl = symbol.UnrealizedProfitAndLoss ?? 0;

                    // The existing Asset instance is changed in place and returned, so references
                    // already held by readers see the new values.
                    return asset;
                });
        }
    }
}
