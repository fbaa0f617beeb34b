/*
 * Keeps the shared order, position and asset collections in step with a Bybit account through
 * three private socket streams: orders, positions and wallet. StartSubscriptionsAsync stops any
 * earlier subscriptions, then, under the shared lock, takes an API-key client pair for the chosen
 * environment and starts one SubscriptionLifecycle per stream, in that order. Each handler walks a
 * pushed batch, skips entries it does not track, resolves the currency pair through
 * ExchangeInfoService and writes into state inherited from the base class. StopSubscriptionsAsync
 * stops and clears only the lifecycles that exist, so calling it before any start is harmless.
 */
using Bybit.Net.Clients;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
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

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BybitSub;
public class BybitSubscriptionManager : SubscriptionManagerBase
{
    private IBybitRestClient? _restClient = null;
    /// <summary>
    /// Assigned in StartSubscriptionsAsync; the subscribe methods dereference it with `!`, so they
    /// must only run after a start has set it.
    /// </summary>
    private IBybitSocketClient? _privateSocketClient = null;
    /// <summary>
    /// Null while stopped; StopSubscriptionsAsync checks these for null to decide what to stop.
    /// </summary>
    private SubscriptionLifecycle? _orderSubscription;
    private SubscriptionLifecycle? _positionSubscription;
    private SubscriptionLifecycle? _walletSubscription;

    public BybitSubscriptionManager(
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer)
        : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
    }

    /// <summary>
    /// Handed to SubscriptionLifecycle as its subscribe factory. A failed exchange response becomes
    /// an ExchangeException rather than an empty subscription, and success returns the socket
    /// subscription wrapped in a RenewableSubscription.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToOrderUpdatesAsync(CancellationToken ct)
    {
        var orderSubscribtionResponse = await _privateSocketClient!.V5PrivateApi.SubscribeToOrderUpdatesAsync(OrderUpdatesHandler, ct);
        ExchangeException.ThrowIfNotSuccess(orderSubscribtionResponse);

        return new RenewableSubscription(orderSubscribtionResponse.Data);
    }

    /// <summary>
    /// Same pattern as the order stream, routing pushes to PositionUpdatesHandler.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToPositionUpdatesAsync(CancellationToken ct)
    {
        var positionSubscribeResponse = await _privateSocketClient!.V5PrivateApi.SubscribeToPositionUpdatesAsync(PositionUpdatesHandler, ct);
        ExchangeException.ThrowIfNotSuccess(positionSubscribeResponse);

        return new RenewableSubscription(positionSubscribeResponse.Data);
    }

    /// <summary>
    /// Same pattern, routing balance pushes to WalletUpdatesHandler.
    /// </summary>
    private async Task<RenewableSubscription> SubscribeToWalletUpdatesAsync(CancellationToken ct)
    {
        var walletSubscribeResponse = await _privateSocketClient!.V5PrivateApi.SubscribeToWalletUpdatesAsync(WalletUpdatesHandler, ct);
        ExchangeException.ThrowIfNotSuccess(walletSubscribeResponse);

        return new RenewableSubscription(walletSubscribeResponse.Data);
    }

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync takes Lock itself, so it runs before this method acquires the
        // lock rather than inside it.
        await StopSubscriptionsAsync();
        using (await Lock.LockAsync())
        {
            // A fresh API-key client pair is created on each start, so switching environment means
            // calling this again.
            var (rest, socket) = ECC.Bybit(ExchangeClientVariant.ApiKey, environment);
            _restClient = rest;
            _privateSocketClient = socket;

            // FailedToSubscribeAfterReconnect comes from the base class and is shared by all three
            // lifecycles.
            _orderSubscription = new SubscriptionLifecycle(SubscribeToOrderUpdatesAsync, null, FailedToSubscribeAfterReconnect);
            _positionSubscription = new SubscriptionLifecycle(SubscribeToPositionUpdatesAsync, null, FailedToSubscribeAfterReconnect);
            _walletSubscription = new SubscriptionLifecycle(SubscribeToWalletUpdatesAsync, null, FailedToSubscribeAfterReconnect);

            // Started one after another; if one StartAsync throws, the later ones never start,
            // although all three fields are already assigned.
            await _orderSubscription.StartAsync();
            await _positionSubscription.StartAsync();
            await _walletSubscription.StartAsync();
        }
    }

    public override async Task StopSubscriptionsAsync()
    {
        using (await Lock.LockAsync())
        {
            if (_orderSubscription != null)
            {
                await _orderSubscription.StopAsync();
                _orderSubscription = null;
            }

            if (_positionSubscription != null)
            {
                await _positionSubscription.StopAsync();
                _positionSubscription = null;
            }

            if (_walletSubscription != null)
            {
                await _walletSubscription.StopAsync();
                _walletSubscription = null;
            }
        }
    }

    /// <summary>
    /// Updates tracked orders from an order push; each update runs through the status switch
    /// independently.
    /// </summary>
    private void OrderUpdatesHandler(DataEvent<BybitOrderUpdate[]> data)
    {
        foreach (var bybitOrderUpdate in data.Data)
        {
            MarketType marketType = default;
            // Only Linear and Spot orders are mapped; `continue` in the default branch moves to
            // the next update in the batch, skipping other categories.
            switch (bybitOrderUpdate.Category)
            {
                case Bybit.Net.Enums.Category.Linear:
                case Bybit.Net.Enums.Category.Spot:
                    marketType = TradeMapper.ToCommon(bybitOrderUpdate.Category);
                    break;

                default:
                    continue;
            }

            // An unknown symbol throws, which abandons the remaining updates in this batch.
            var currencyPair = ExchangeInfoService.GetCurrencyPair(bybitOrderUpdate.Symbol, CommonExchangeType.Bybit, marketType)
                ?? throw new Exception(AC.ConvertationExceptionCurrencyPair);

            var order = TradeSubServiceOperationsHelper.TryGetOrAddOrder(bybitOrderUpdate, currencyPair);
            // Skips updates for which no order is returned, and orders that belong to another
            // exchange.
            if (order == null || order.CurrencyPair.ExchangeType != CommonExchangeType.Bybit) continue;

            // Status and fee are written before the switch, so every status reaching this point
            // refreshes them.
            order.OrderStatus = TradeMapper.ToCommon(bybitOrderUpdate.Status);

            order.Fee = bybitOrderUpdate.ExecutedFee.GetValueOrDefault();
            order.FeeAsset = bybitOrderUpdate.FeeAsset;
            switch (bybitOrderUpdate.Status)
            {
                case Bybit.Net.Enums.OrderStatus.Created:
                case Bybit.Net.Enums.OrderStatus.New:
                case Bybit.Net.Enums.OrderStatus.Active:
                    break;

                case Bybit.Net.Enums.OrderStatus.Rejected:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                    break;

                case Bybit.Net.Enums.OrderStatus.PartiallyFilled:
                    // Only partial fills publish a change through Orders.UpdateItem while the
                    // order is kept.
                    order.QuantityFilled = bybitOrderUpdate.QuantityFilled.GetValueOrDefault();
                    Orders.UpdateItem(order);
                    break;

                case Bybit.Net.Enums.OrderStatus.PartiallyFilledCanceled:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                    break;

                case Bybit.Net.Enums.OrderStatus.Filled:
                    // The stored price is replaced by the average fill price when Bybit sends one.
                    // The quantity becomes the filled amount, falling back to the ordered quantity
                    // when no filled amount is sent.
                    order.FilledTime = bybitOrderUpdate.UpdateTime;

                    if (bybitOrderUpdate.AveragePrice is not null)
                        order.Price = bybitOrderUpdate.AveragePrice.Value;
                    order.Quantity = bybitOrderUpdate.QuantityFilled is not null ? bybitOrderUpdate.QuantityFilled.GetValueOrDefault() : bybitOrderUpdate.Quantity;
                    order.Fee = bybitOrderUpdate.ExecutedFee.GetValueOrDefault();

                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                    break;

                case Bybit.Net.Enums.OrderStatus.Cancelled:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                    break;

                case Bybit.Net.Enums.OrderStatus.Triggered:
                    // Removal of a triggered order depends on the predicate: it is true only for
                    // non-limit orders without a stop order type. A triggered limit order
                    // therefore stays tracked.
                    TradeSubServiceOperationsHelper.TryRemoveOrder(
                        order,
                        currencyPair,
                        () => bybitOrderUpdate.OrderType != Bybit.Net.Enums.OrderType.Limit && bybitOrderUpdate.StopOrderType is null
                    );
                    break;

                case Bybit.Net.Enums.OrderStatus.Deactivated:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(order, currencyPair);
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Mirrors Bybit positions into Positions, handling only linear positions in one-way mode
    /// (MergedSingle); hedge-mode legs are skipped.
    /// </summary>
    private void PositionUpdatesHandler(DataEvent<BybitPositionUpdate[]> data)
    {
        foreach (var bybitPosition in data.Data)
        {
            if (bybitPosition.Category != Bybit.Net.Enums.Category.Linear ||
                bybitPosition.PositionIdx != Bybit.Net.Enums.PositionIdx.MergedSingle) continue;

            var marketType = TradeMapper.ToCommon(bybitPosition.Category);

            var currencyPair = ExchangeInfoService.GetCurrencyPair(bybitPosition.Symbol, CommonExchangeType.Bybit, marketType)
                ?? throw new Exception(AC.ConvertationExceptionCurrencyPair);

            var currentPosition = Positions.GetFirst(currencyPair);
            // A null or zero average price is treated as a closed position. Any tracked position
            // is removed and its price updates are stopped without awaiting the returned task.
            if (bybitPosition.AveragePrice == null || bybitPosition.AveragePrice == 0)
            {
                if (currentPosition != null)
                {
                    TradeSubServiceOperationsHelper.TryRemovePosition(currentPosition, currencyPair);
                    _ = PriceUpdater.StopUpdatingAsync(currencyPair);
                }
            }
            else if (currentPosition == null)
            {
                // A new position is built by the mapper delegate, which AddPosition invokes.
                TradeSubServiceOperationsHelper.AddPosition(
                    currencyPair,
                    () => TradeMapper.ToCommon(currencyPair, bybitPosition));
            }
            else
            {
                // An existing position is updated in place and then published through
                // Positions.UpdateItem.
                currentPosition.Quantity = bybitPosition.Quantity;
                currentPosition.EntryPrice = bybitPosition.AveragePrice.GetValueOrDefault();
                currentPosition.LiquidationPrice = bybitPosition.LiquidationPrice.GetValueOrDefault();
                currentPosition.UnrealizedPnl = bybitPosition.UnrealizedPnl.GetValueOrDefault();
                currentPosition.MarginType = TradeMapper.ToCommon(bybitPosition.TradeMode);
                // A missing leverage defaults to 1, and the int cast truncates, so 2.5 becomes 2.
                currentPosition.Leverage = (int)(bybitPosition.Leverage ?? 1);
                currentPosition.Side = TradeMapper.ToCommon(bybitPosition.Side.GetValueOrDefault(Bybit.Net.Enums.PositionSide.None));
                currentPosition.RealizedPnl = bybitPosition.RealizedPnl.GetValueOrDefault();
                Positions.UpdateItem(currentPosition);
            }
        }
    }

    /// <summary>
    /// Updates per-asset balances from wallet pushes and feeds realized-profit changes into
    /// CumulativeAsset.
    /// </summary>
    private void WalletUpdatesHandler(DataEvent<BybitBalance[]> data)
    {
        foreach (var balance in data.Data)
        {
            var accountType = balance.AccountType;
            foreach (var asset in balance.Assets)
            {
                // The key is exchange, account type and asset name, so the same coin in two
                // account types is tracked separately.
                AssetKey assetKey = new(CommonExchangeType.Bybit, TradeMapper.ToCommon(accountType), asset.Asset);
                // On first sight an asset is created with no profit bookkeeping; only later
                // updates compare realized PnL.
                Assets.AddOrUpdate(assetKey, _ =>
                {
                    return new Asset
                    {
                        ExchangeType = CommonExchangeType.Bybit,
                        AccountType = assetKey.AccountType,
                        AssetName = assetKey.AssetName,
                        WalletBalance = asset.WalletBalance.GetValueOrDefault(),
                        AvailableBalance = (asset.Equity - asset.TotalOrderInitialMargin - asset.TotalPositionInitialMargin - asset.TotalPositionMaintenanceMargin).GetValueOrDefault(),
                        UnrealizedPnl = asset.UnrealizedPnl.GetValueOrDefault(),
                        RealizedPnl = asset.RealizedPnl.GetValueOrDefault()
                    };
                }, (_, existingAsset) =>
                {
                    // Runs only when realized PnL differs from the stored value; a missing new
                    // value counts as 0.
                    if (existingAsset.RealizedPnl != (asset.RealizedPnl ?? 0))
                    {
                        // A null or zero USD value or equity is replaced with 1, so the division
                        // below never divides by zero.
                        var usdValue = (asset.UsdValue is not null && asset.UsdValue != 0) ? asset.UsdValue.Value : 1;
                        var equity = (asset.Equity is not null && asset.Equity != 0) ? asset.Equity.Value : 1;
                        // Stablecoins use a rate of 1. Other assets use USD value per unit of
                        // equity; for example, equity 2 with USD value 120000 gives 60000. Both
                        // the old and the new realized PnL are converted at this rate before being
                        // passed on.
                        var exchangeRate = (ExchangeUtils.IsStableCoin(existingAsset.AssetName)) ? 1
                            : usdValue / equity;
                        ExchangeUtils.UpdateTotalProfitIfNeeded(
                            existingAsset.RealizedPnl * exchangeRate,
                            (asset.RealizedPnl ?? 0) * exchangeRate,
                            existingAsset,
                            CumulativeAsset);
                    }

                    // These assignments come after the profit comparison so that the old
                    // RealizedPnl is read before it is overwritten.
                    existingAsset.WalletBalance = asset.WalletBalance.GetValueOrDefault();
                    existingAsset.AvailableBalance = (asset.Equity - asset.TotalOrderInitialMargin - asset.TotalPositionInitialMargin - asset.TotalPositionMaintenanceMargin).GetValueOrDefault();
                    existingAsset.UnrealizedPnl = asset.UnrealizedPnl.GetValueOrDefault();
                    existingAsset.RealizedPnl = asset.RealizedPnl.GetValueOrDefault();

                    return existingAsset;
                });
            }
        }
    }

}
