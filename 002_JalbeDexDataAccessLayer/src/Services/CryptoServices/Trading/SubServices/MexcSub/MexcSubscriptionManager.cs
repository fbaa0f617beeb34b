/*
 * Keeps MEXC orders, positions, fees and balances in step with the exchange by holding spot and
 * futures websocket subscriptions and writing each pushed update into the Orders, Positions and
 * Assets collections. StartSubscriptionsAsync first stops any running subscriptions. It then
 * builds API-key clients for the chosen environment under Lock and wraps each stream in a
 * SubscriptionLifecycle, which pairs a subscribe delegate with an optional keep-alive and a
 * reconnect-failure callback. The three spot streams each open their own listen key through REST
 * and are awaited together. The futures user-data stream needs no listen key and is started in the
 * background with a 20-second limit. The handlers resolve symbols through ExchangeInfoService and
 * add, update or remove items through TradeSubServiceOperationsHelper.
 */
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;
using CryptoExchange.Net.Objects.Sockets;
using Mexc.Net.Clients;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects;
using Mexc.Net.Objects.Models;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.MexcSub;

/// <summary>
/// MEXC-specific manager; the client and lifecycle fields stay null until StartSubscriptionsAsync
/// has run.
/// </summary>
public class MexcSubscriptionManager : SubscriptionManagerBase
{
    public MexcSubscriptionManager(ECC ecc, ExchangeInfoService exchangeInfoService, PriceUpdater priceUpdater, TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper, TradingInformationContainer tradingInformationContainer)
        : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
    }

    /// <summary>
    /// Assigned by StartSubscriptionsAsync and never cleared; the subscribe and keep-alive
    /// delegates dereference both clients with !, so they may only run after a start.
    /// </summary>
    private IMexcRestClient? _mexcRestClient;
    private IMexcSocketClient? _mexcSocketClient;
    /// <summary>
    /// One lifecycle per stream, replaced on every start and set to null on stop, so a repeated
    /// stop finds nothing to do.
    /// </summary>
    private SubscriptionLifecycle? _spotOrderSubscriptionLifecycle;
    private SubscriptionLifecycle? _spotAccountSubscriptionLifecycle;
    private SubscriptionLifecycle? _spotTradeSubscriptionLifecycle;
    private SubscriptionLifecycle? _futuresAccountSubscriptionLifecycle;

    /// <summary>
    /// Keep-alive shared by the three spot lifecycles: it renews the listen key held in the given
    /// subscription through REST. A subscription without a key makes it throw
    /// ArgumentNullException. An unsuccessful response becomes an exception through
    /// ThrowIfNotSuccess.
    /// </summary>
    private async Task KeepAlive(RenewableSubscription renewableSubscription, CancellationToken ct)
    {
        var r = await _mexcRestClient!.SpotApi.Account.KeepAliveUserStreamAsync(renewableSubscription.ListenKey ?? throw new ArgumentNullException(nameof(renewableSubscription.ListenKey)), ct);
        ExchangeException.ThrowIfNotSuccess(r);
    }

    /// <summary>
    /// Asks for a new listen key instead of sharing one, so each spot stream owns its own key and
    /// KeepAlive renews each key separately. The key is returned together with the socket
    /// subscription so that later renewals can find it.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeSpotAccountUpdates(CancellationToken ct)
    {
        var listenKeyR = await _mexcRestClient!.SpotApi.Account.StartUserStreamAsync(ct);
        ExchangeException.ThrowIfNotSuccess(listenKeyR);

        var r = await _mexcSocketClient!.SpotApi.SubscribeToAccountUpdatesAsync(
            listenKeyR.Data,
            HandleCommonAssetUpdate,
            ct: ct);
        ExchangeException.ThrowIfNotSuccess(r);

        return new RenewableSubscription(r.Data, listenKeyR.Data);
    }

    /// <summary>
    /// Same listen-key pattern as the account stream, but routes order events to
    /// HandleSpotOrderUpdate.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeSpotOrderUpdates(CancellationToken ct)
    {
        var listenKeyR = await _mexcRestClient!.SpotApi.Account.StartUserStreamAsync(ct);
        ExchangeException.ThrowIfNotSuccess(listenKeyR);

        var r = await _mexcSocketClient!.SpotApi.SubscribeToOrderUpdatesAsync(
            listenKeyR.Data,
            HandleSpotOrderUpdate,
            ct);
        ExchangeException.ThrowIfNotSuccess(r);

        return new RenewableSubscription(r.Data, listenKeyR.Data);
    }

    /// <summary>
    /// Same listen-key pattern; user trade events feed only fee bookkeeping in
    /// HandleSpotTradeUpdate.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeSpotUserTradesUpdates(CancellationToken ct)
    {
        var listenKeyR = await _mexcRestClient!.SpotApi.Account.StartUserStreamAsync(ct);
        ExchangeException.ThrowIfNotSuccess(listenKeyR);

        var r = await _mexcSocketClient!.SpotApi.SubscribeToUserTradeUpdatesAsync(
            listenKeyR.Data,
            HandleSpotTradeUpdate,
            ct);
        ExchangeException.ThrowIfNotSuccess(r);

        return new RenewableSubscription(r.Data, listenKeyR.Data);
    }

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync takes Lock itself, so it is called before this method takes the
        // lock.
        await StopSubscriptionsAsync();

        using var lockReleaser = await Lock.LockAsync();

        // Overwriting the client fields means that every later subscribe, resubscribe and
        // keep-alive call uses the clients for this environment.
        var (restClient, socketClient) = ECC.Mexc(ExchangeClientVariant.ApiKey, environment);
        _mexcRestClient = restClient;
        _mexcSocketClient = socketClient;

        _spotOrderSubscriptionLifecycle = new SubscriptionLifecycle(
            SubscribeSpotOrderUpdates,
            KeepAlive,
            FailedToSubscribeAfterReconnect
        );

        _spotAccountSubscriptionLifecycle = new SubscriptionLifecycle(
            SubscribeSpotAccountUpdates,
            KeepAlive,
            FailedToSubscribeAfterReconnect
        );

        _spotTradeSubscriptionLifecycle = new SubscriptionLifecycle(
            SubscribeSpotUserTradesUpdates,
            KeepAlive,
            FailedToSubscribeAfterReconnect
        );

        // The futures lifecycle gets no keep-alive because SubscribeFuturesAccountUpdates returns
        // a subscription without a listen key, which KeepAlive would reject.
        _futuresAccountSubscriptionLifecycle = new SubscriptionLifecycle(
            SubscribeFuturesAccountUpdates, 
            null, 
            FailedToSubscribeAfterReconnect
        );

        // Start the spot subscription lifecycles in parallel
        await Task.WhenAll(
            new[]
            {
                _spotOrderSubscriptionLifecycle.StartAsync(),
                _spotAccountSubscriptionLifecycle.StartAsync(),
                _spotTradeSubscriptionLifecycle.StartAsync(),
            }
        );

        // A local copy lets the background task keep working with this exact lifecycle even if a
        // later stop sets the field to null or a restart replaces it.
        var futuresAccountSubscriptionLifecycle = _futuresAccountSubscriptionLifecycle;
        // Not awaited: the method returns once the spot streams have started, and the futures
        // start runs independently. Every exception inside this task is swallowed.
        _ = Task.Run(async () =>
        {
            try
            {
                // The token cancels only the delay and not StartAsync. If the start finishes
                // within 20 seconds, WhenAny returns startTask. Otherwise the cancelled delay wins
                // and the lifecycle is stopped. For example, a start taking 5 s is kept, and one
                // still pending at 20 s is stopped.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                var startTask = futuresAccountSubscriptionLifecycle.StartAsync();
                if (await Task.WhenAny(startTask, Task.Delay(Timeout.Infinite, cts.Token)) == startTask)
                {
                    // Awaiting the finished task rethrows any failure it ended with, which the
                    // outer catch then discards.
                    await startTask;
                    return;
                }

                try
                {
                    await futuresAccountSubscriptionLifecycle.StopAsync();
                }
                catch
                {
                }
            }
            catch
            {
            }
        });
    }

    /// <summary>
    /// Stops the lifecycles in a fixed order: spot order, spot account, spot trade, futures. If one
    /// StopAsync throws, the lifecycles after it are not stopped and their fields stay set.
    /// </summary>
    public override async Task StopSubscriptionsAsync()
    {
        using var _ = await Lock.LockAsync();
        
        if (_spotOrderSubscriptionLifecycle != null)
        {
            await _spotOrderSubscriptionLifecycle.StopAsync();
            _spotOrderSubscriptionLifecycle = null;
        }

        if (_spotAccountSubscriptionLifecycle != null)
        {
            await _spotAccountSubscriptionLifecycle.StopAsync();
            _spotAccountSubscriptionLifecycle = null;
        }

        if (_spotTradeSubscriptionLifecycle != null)
        {
            await _spotTradeSubscriptionLifecycle.StopAsync();
            _spotTradeSubscriptionLifecycle = null;
        }
        
        if (_futuresAccountSubscriptionLifecycle != null)
        {
            await _futuresAccountSubscriptionLifecycle.StopAsync();
            _futuresAccountSubscriptionLifecycle = null;
        }
    }

    #region Spot

    /// <summary>
    /// Applies a spot order event: it gets or creates the tracked order, sets the mapped status,
    /// and then either updates the order or hands it to TryRemoveOrder, depending on how final the
    /// status is.
    /// </summary>
    private void HandleSpotOrderUpdate(DataEvent<MexcUserOrderUpdate> @event)
    {
        var data = @event.Data;
        // A missing symbol is looked up as an empty string. An unknown pair throws here, whereas
        // the futures handlers simply return.
        var currencyPair = ExchangeInfoService.GetCurrencyPair(@event.Symbol ?? string.Empty, CommonExchangeType.Mexc, MarketType.Spot) ?? throw new Exception($"Mexc {nameof(HandleSpotOrderUpdate)} unhandled ");
        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(data, currencyPair);

        // Orders the helper cannot supply, or that belong to a pair of another exchange, are
        // ignored.
        if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Mexc)
            return;

        // The status is set before the switch, so an order passed to TryRemoveOrder already
        // carries its final status.
        order.OrderStatus = MexcTradeMapper.ToCommon(data.Status);

        switch (data.Status)
        {
            case Mexc.Net.Enums.OrderStatus.Canceled:
            {
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;
            }
            case Mexc.Net.Enums.OrderStatus.PartiallyCanceled:
            {
                // The filled amount is derived from the remainder, e.g. Quantity 10 and
                // QuantityRemaining 4 give QuantityFilled 6.
                order.QuantityFilled = data.Quantity - data.QuantityRemaining;
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;
            }
            // A new order needs nothing beyond what TryGetOrAddOrder already did.
            case Mexc.Net.Enums.OrderStatus.New:
            {
                break;
            }
            case Mexc.Net.Enums.OrderStatus.PartiallyFilled:
            {
                order.QuantityFilled = data.Quantity - data.QuantityRemaining;
                // A partial fill stays tracked and is republished through UpdateItem, while the
                // final states go through TryRemoveOrder.
                Orders.UpdateItem(order);
                break;
            }
            case Mexc.Net.Enums.OrderStatus.Filled:
            {
                order.FilledTime = @event.DataTime;
                order.QuantityFilled = data.Quantity - data.QuantityRemaining;
                // Without an average fill price, the order's own price is used instead.
                order.Price = data.AveragePrice ?? data.Price;
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;
            }
        }
    }

    /// <summary>
    /// Spot trade events only adjust the fee total: the trade price, fee asset and fee amount are
    /// passed to the helper, with null as the last argument.
    /// </summary>
    private void HandleSpotTradeUpdate(DataEvent<MexcUserTradeUpdate> @event)
    {
        var data = @event.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(@event.Symbol ?? string.Empty, CommonExchangeType.Mexc, MarketType.Spot) ?? throw new Exception($"Mexc {nameof(HandleSpotOrderUpdate)} unhandled ");
        TradeSubServiceOperationsHelper.UpdateAssetTotalFeeAfterFilledOrder(currencyPair, data.Price, data.FeeAsset, data.Fee, null);
    }

    /// <summary>
    /// Spot balances are keyed by the upper-cased asset name, so "usdt" and "USDT" share one entry,
    /// while AssetName keeps the casing of the first update.
    /// </summary>
    private void HandleCommonAssetUpdate(DataEvent<MexcAccountUpdate> @event)
    {
        var data = @event.Data;

        var assetKey = new AssetKey(CommonExchangeType.Mexc, CommonAccountType.Spot, data.Asset.ToUpper());
        Assets.AddOrUpdate(
            assetKey,
            _ =>
            {
                // The wallet balance includes frozen funds, e.g. free 8 and frozen 2 give an
                // available balance of 8 and a wallet balance of 10.
                var a = new Asset
                {
                    ExchangeType = CommonExchangeType.Mexc,
                    AccountType = CommonAccountType.Spot,
                    AssetName = data.Asset,
                    AvailableBalance = data.Free,
                    UnrealizedPnl = 0m,
                    WalletBalance = data.Free + data.Frozen
                };
                return a;
            },
            (_, existing) =>
            {
                // The update branch leaves UnrealizedPnl and AssetName as they were.
                existing.WalletBalance = data.Free + data.Frozen;
                existing.AvailableBalance = data.Free;
                return existing;
            });
    }

    #endregion

    #region Futures

    /// <summary>
    /// A single socket subscription delivers six kinds of futures events to their own handlers. It
    /// is stored without a listen key, which is why this lifecycle has no keep-alive.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeFuturesAccountUpdates(CancellationToken ct)
    {
        var r = await _mexcSocketClient!.FuturesApi.SubscribeToUserDataUpdatesAsync(
            onBalanceUpdate: HandleFuturesBalanceUpdate,
            onOrderUpdate: HandleFuturesOrderUpdate,
            onPositionUpdate: HandleFuturesPositionUpdate,
            onRiskLimitUpdate: HandleFuturesRiskLimitUpdate,
            onStopOrderUpdate: HandleFuturesStopOrderUpdate,
            onTpSlUpdate: HandleFuturesTpSlUpdate,
            ct: ct);
        ExchangeException.ThrowIfNotSuccess(r);

        return new RenewableSubscription(r.Data);
    }

    private void HandleFuturesBalanceUpdate(DataEvent<MexcFuturesBalanceUpdate> @event)
    {
        var data = @event.Data;
        // Uses the same upper-casing rule as the spot balances, but under the Futures account
        // type, so spot and futures balances of one asset stay separate.
        var assetKey = new AssetKey(CommonExchangeType.Mexc, CommonAccountType.Futures, data.Asset.ToUpper());
        Assets.AddOrUpdate(
            assetKey,
            _ =>
            {
                var a = new Asset
                {
                    ExchangeType = CommonExchangeType.Mexc,
                    AccountType = CommonAccountType.Futures,
                    AssetName = data.Asset,
                    AvailableBalance = data.AvailableBalance,
                    WalletBalance = data.AvailableBalance + data.FrozenBalance + data.PositionMargin,
                    UnrealizedPnl = 0m 
                };
                return a;
            },
            (_, existing) =>
            {
                existing.AvailableBalance = data.AvailableBalance;
                existing.WalletBalance = data.AvailableBalance + data.FrozenBalance + data.PositionMargin;
                return existing;
            });
    }

    private void HandleFuturesOrderUpdate(DataEvent<MexcFuturesOrder> @event)
    {
        var data = @event.Data;
        // Symbols with no known futures pair are dropped silently.
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
        if (currencyPair is null)
            return;

        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(data, currencyPair);

        if (order is null || order.CurrencyPair.ExchangeType != CommonExchangeType.Mexc)
            return;
        
        order.OrderStatus = MexcTradeMapper.ToCommon(data.Status);
        // A missing fee becomes 0, and an empty fee asset becomes null.
        order.Fee = data.TotalFee ?? 0;
        order.FeeAsset = string.IsNullOrEmpty(data.FeeAsset) ? null : data.FeeAsset;

        // Filled quantity arrives in contracts and is scaled by ContractMultiplier, e.g. 3
        // contracts × 0.01 = 0.03.
        var base_qty = data.QuantityFilled * currencyPair.ContractMultiplier;
        order.QuantityFilled = base_qty;
        
        // Statuses not listed here keep the fields set above but neither republish nor remove the
        // order.
        switch (data.Status)
        {
            case Mexc.Net.Enums.FuturesOrderStatus.Untriggered:
                Orders.UpdateItem(order);
                break;
            case Mexc.Net.Enums.FuturesOrderStatus.Filled:
                order.FilledTime = @event.DataTime;
                // A missing or zero average price keeps the order's existing price.
                if (data.AveragePrice is not null && data.AveragePrice != 0)
                    order.Price = data.AveragePrice.Value;
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;
            case Mexc.Net.Enums.FuturesOrderStatus.Canceled:
            case Mexc.Net.Enums.FuturesOrderStatus.Invalid:
                TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                break;
        }
    }

    private void HandleFuturesPositionUpdate(DataEvent<MexcPosition> @event)
    {
        var data = @event.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
        if (currencyPair is null)
            return;

        // Only the first tracked position for the pair is considered.
        var position = Positions.GetFirst(currencyPair);

        // A closed status or a zero size ends the position: realized PnL is recorded, the position
        // is removed and price updates for the pair stop. If no position is tracked, nothing
        // happens.
        if (data.Status == Mexc.Net.Enums.PositionStatus.Closed || data.PositionSize == 0)
        {
            if (position is null)
                return;

            position.RealizedPnl = @data.RealisedPnl;
            TradeSubServiceOperationsHelper.TryRemovePosition(position, currencyPair);
            PriceUpdater.StopUpdatingAsync(currencyPair);
            return;
        }

        if (position is null)
        {
            // An unknown open position is created by the mapper from the whole event, and none of
            // the field updates below are applied to it.
            TradeSubServiceOperationsHelper.AddPosition(currencyPair, () => MexcTradeMapper.ToCommon(currencyPair, data));
            return;
        }

        var side = MexcTradeMapper.ToCommon(data.PositionSide);
        // Quantity is signed by side, e.g. 5 contracts × 0.1 = 0.5, stored as 0.5 for a long
        // position and -0.5 for a short one.
        var positionSizeInQuote = data.PositionSize * currencyPair.ContractMultiplier;
        position.Quantity = side == CommonPositionSide.Long ? positionSizeInQuote : -positionSizeInQuote;
        position.EntryPrice = data.HoldAveragePrice;
        position.LiquidationPrice = data.LiquidationPrice;
        // A missing PnL is stored as 0.
        position.UnrealizedPnl = data.Pnl ?? 0;
        position.MarginType = MexcTradeMapper.ToCommon(data.MarginType);
        position.Leverage = data.Leverage;
        position.Side = side;
        position.RealizedPnl = data.RealisedPnl;
        position.TotalFeesInQuoteAsset = data.Fee;

        Positions.UpdateItem(position);
    }

    private void HandleFuturesRiskLimitUpdate(DataEvent<MexcRiskLimit> @event)
    {
        var data = @event.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
        if (currencyPair is null)
            return;

        // Leverage is written onto the currency pair returned by ExchangeInfoService.
        currencyPair.Leverage = data.Leverage;
    }

    private void HandleFuturesStopOrderUpdate(DataEvent<MexcStopOrder> @event)
    {
        var data = @event.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
        if (currencyPair is null)
            return;

        var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(data, currencyPair);
        if (order is null)
            return;

        // A stop order stays tracked only while it is unfinished and still Untriggered; any other
        // state removes it.
        if (data.IsFinished || data.Status != Mexc.Net.Enums.TpSlStatus.Untriggered)
        {
            TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
            return;
        }

        Orders.UpdateItem(order);
    }

    /// <summary>
    /// One take-profit/stop-loss event can carry both legs, so each leg is tracked as its own
    /// order, with the event id plus "_tp" or "_sl" as its id.
    /// </summary>
    private void HandleFuturesTpSlUpdate(DataEvent<MexcTpSlOrder> @event)
    {
        var data = @event.Data;
        var currencyPair = ExchangeInfoService.GetCurrencyPair(data.Symbol, CommonExchangeType.Mexc, MarketType.Futures);
        if (currencyPair is null)
            return;

        var positionSide = MexcTradeMapper.ToCommon(data.PositionSide);

        // Handle Take-Profit part of the order
        if (data.TakeProfitPrice.HasValue)
        {
            var tpOrderId = data.Id + "_tp"; // Suffix to distinguish from SL part of the same event
            var tpOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(tpOrderId, data, currencyPair, positionSide);
            // A null result leaves the whole handler, so the stop-loss leg of this event is not
            // processed either.
            if (tpOrder is null)
                return;

            tpOrder.OrderStatus = MexcTradeMapper.ToCommon(data.Status);
            tpOrder.Price = data.TakeProfitPrice.Value;
            // The leg is republished before a possible removal, so its final status and price are
            // published before TryRemoveOrder runs.
            Orders.UpdateItem(tpOrder);

            if (data.IsFinished || data.Status != Mexc.Net.Enums.TpSlStatus.Untriggered)
            {
                TradeSubServiceOperationsHelper.TryRemoveOrder(tpOrder, currencyPair, () => false);
            }
        }
        else
        {
            // If the TP part of the order is removed, find and remove the specific order from helper
            var tpOrder = Orders.GetFirst(currencyPair, o => o.Id == data.Id + "_tp");
            if (tpOrder is not null) 
                TradeSubServiceOperationsHelper.TryRemoveOrder(tpOrder, currencyPair, () => false);
        }

        // Handle Stop-Loss part of the order
        if (data.StopLossPrice.HasValue)
        {
            var slOrderId = data.Id + "_sl"; // Suffix to distinguish from TP part of the same event
            var slOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(slOrderId, data, currencyPair, positionSide);
            // This return happens after the take-profit leg has already been handled.
            if (slOrder is null)
                return;

            slOrder.OrderStatus = MexcTradeMapper.ToCommon(data.Status);
            slOrder.Price = data.StopLossPrice.Value;
            Orders.UpdateItem(slOrder);

            if (data.IsFinished || data.Status != Mexc.Net.Enums.TpSlStatus.Untriggered)
            {
                TradeSubServiceOperationsHelper.TryRemoveOrder(slOrder, currencyPair, () => false);
            }
        }
        else
        {
            // If the SL part of the order is removed, find and remove the specific order from helper
            var slOrder = Orders.GetFirst(currencyPair, o => o.Id == data.Id + "_sl");
            if (slOrder is not null) TradeSubServiceOperationsHelper.TryRemoveOrder(slOrder, currencyPair, () => false);
        }
    }
    #endregion
}
