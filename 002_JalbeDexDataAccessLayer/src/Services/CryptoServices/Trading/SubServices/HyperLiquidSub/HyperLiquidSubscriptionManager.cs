/*
 * Keeps one HyperLiquid account's orders, futures positions with margin, and spot balances in step
 * with three websocket subscriptions tied to a single wallet address. StartSubscriptionsAsync
 * stops any running subscriptions, then creates clients for the environment, captures the address,
 * and starts three SubscriptionLifecycle objects, each wrapping a factory that opens one socket
 * subscription. Each subscription sends its events to the HandleDataReceived overload for its data
 * type, which forwards them to the order, position or balance handler. Those handlers write into
 * the base class's shared Positions, Assets and order store through
 * TradeSubServiceOperationsHelper, ExchangeInfoService and PriceUpdater. SetAdditionalInformation
 * has to supply the address before StartSubscriptionsAsync, because the address is only read at
 * start.
 */
using CryptoExchange.Net.Objects.Sockets;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Objects.Models;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using ApplicationCoreCurrencyPair = JalbeDex.ApplicationCore.Primitives.Models.Chart.CurrencyPair;
using ApplicationCorePosition = JalbeDex.ApplicationCore.Primitives.Models.Trading.Position;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HyperLiquidSub;

public class HyperLiquidSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// Null until StartSubscriptionsAsync assigns them. The subscription factories dereference the
    /// socket client with the null-forgiving operator, and only lifecycles created after that
    /// assignment call them.
    /// </summary>
    private IHyperLiquidRestClient? _client;
    private IHyperLiquidSocketClient? _clientSocket;
    /// <summary>
    /// A copy of SubscriptionAdditionalInformation taken at start. The factories use this copy even
    /// on renewals, so a later SetAdditionalInformation only takes effect at the next start.
    /// </summary>
    private string? _address;
    /// <summary>
    /// Each lifecycle wraps one factory: futures wraps order updates, spot wraps futures
    /// balance-and-position updates, and defi wraps spot balance updates. A null field means not
    /// started or already stopped.
    /// </summary>
    private SubscriptionLifecycle _subscriptionManager_futures;
    private SubscriptionLifecycle _subscriptionManager_spot;
    private SubscriptionLifecycle _subscriptionManager_defi;
    private string? _subscriptionAdditionalInformation;

    public HyperLiquidSubscriptionManager(ECC ecc, ExchangeInfoService exchangeInfoService, PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper, TradingInformationContainer tradingInformationContainer) : base(ecc, exchangeInfoService, priceUpdater, tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
        _client = null;
        _clientSocket = null;
    }

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // StopSubscriptionsAsync takes Lock itself, so it is awaited to completion before this
        // method takes the same lock.
        await StopSubscriptionsAsync();

        // Holding the lock while the clients and all three lifecycles are replaced keeps a
        // concurrent stop from seeing a half-built set.
        using var releaser = await Lock.LockAsync();
        {
            (_client, _clientSocket) = ECC.HyperLiquid(ExchangeClientVariant.ApiKey, environment);
            _address = SubscriptionAdditionalInformation;

            // No keep-alive callback is given. When resubscribing after a reconnect fails, the
            // lifecycle reports it to the base class's FailedToSubscribeAfterReconnect.
            _subscriptionManager_futures = new SubscriptionLifecycle(GetOrderSubscription,
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _subscriptionManager_spot = new SubscriptionLifecycle(GetPositionSubscription,
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            _subscriptionManager_defi = new SubscriptionLifecycle(GetBalanceSubscription,
                keepAliveAsync: null, failedToSubscribeAfterReconnect: FailedToSubscribeAfterReconnect);

            // The lifecycles start one after another. If a later StartAsync throws, the earlier
            // ones stay in their fields and keep running until the next StopSubscriptionsAsync
            // stops them.
            await _subscriptionManager_futures.StartAsync();
            await _subscriptionManager_spot.StartAsync();
            await _subscriptionManager_defi.StartAsync();
        }
    }

    public override async Task StopSubscriptionsAsync()
    {
        using var releaser = await Lock.LockAsync();
        {
            // Each lifecycle is checked, stopped and cleared on its own, so a second stop call
            // finds all fields null and does nothing.
            if (_subscriptionManager_futures is not null)
            {
                await _subscriptionManager_futures.StopAsync();
                _subscriptionManager_futures = null;
            }

            if (_subscriptionManager_spot is not null)
            {
                await _subscriptionManager_spot.StopAsync();
                _subscriptionManager_spot = null;
            }

            if (_subscriptionManager_defi is not null)
            {
                await _subscriptionManager_defi.StopAsync();
                _subscriptionManager_defi = null;
            }
        }
    }

    /// <summary>
    /// Set only through SetAdditionalInformation and read by StartSubscriptionsAsync as the wallet
    /// address.
    /// </summary>
    public string? SubscriptionAdditionalInformation
    {
        get => _subscriptionAdditionalInformation;
        private set => _subscriptionAdditionalInformation = value;
    }

    /// <summary>
    /// Only a non-null string is stored; a value of any other type is ignored silently. A null
    /// string fails the pattern match, so it never clears an address that is already set.
    /// </summary>
    public override void SetAdditionalInformation<T>(T information)
    {
        if (information is string info)
        {
            SubscriptionAdditionalInformation = info;
        }
    }
    
    #region Subscriptions

    /// <summary>
    /// Called by its lifecycle with that lifecycle's cancellation token. The socket result goes
    /// through ExchangeException.ThrowIfNotSuccess before its Data is wrapped as a
    /// RenewableSubscription, so a failure reaches the lifecycle as an exception.
    /// </summary>
    private async Task<RenewableSubscription> GetOrderSubscription(CancellationToken cancellationToken)
    {
        var subscriptionResult =
            await _clientSocket!.SpotApi.Trading.SubscribeToOrderUpdatesAsync(_address!, HandleDataReceived,
                cancellationToken);

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);

        return new RenewableSubscription(subscriptionResult.Data);
    }
    
    private async Task<RenewableSubscription> GetBalanceSubscription(CancellationToken cancellationToken)
    {
        var subscriptionResult =
            await _clientSocket!.SpotApi.Account.SubscribeToBalanceUpdatesAsync(_address!, HandleDataReceived,
                cancellationToken);

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);

        return new RenewableSubscription(subscriptionResult.Data);
    }
    
    /// <summary>
    /// Uses the futures API and passes null as the second argument. Its events reach the
    /// HyperLiquidPositionUpdate overload of HandleDataReceived.
    /// </summary>
    private async Task<RenewableSubscription> GetPositionSubscription(CancellationToken cancellationToken)
    {
        var subscriptionResult =
            await _clientSocket!.FuturesApi.Trading.SubscribeToBalanceAndPositionUpdatesAsync(_address!, null,
                HandleDataReceived,
                cancellationToken);

        ExchangeException.ThrowIfNotSuccess(subscriptionResult);

        return new RenewableSubscription(subscriptionResult.Data);
    }

    /// <summary>
    /// Processes every status in the batch on its own. Any symbol type other than Spot counts as
    /// Futures. Orders whose pair is unknown, that the helper cannot get or add, or whose pair is
    /// on another exchange are skipped. The status is always written first, and the switch then
    /// decides on removal; statuses not listed keep the order with its new status.
    /// </summary>
    private void HandleOrderDataReceived(HyperLiquidOrderStatus[] hyperLiquidOrderDatas)
    {
        foreach (var status in hyperLiquidOrderDatas)
        {
            var hyperLiquidOrderData = status.Order;

            MarketType tradingType = hyperLiquidOrderData.SymbolType switch
            {
                HyperLiquid.Net.Enums.SymbolType.Spot => MarketType.Spot,
                _ => MarketType.Futures
            };

            ApplicationCoreCurrencyPair? maybeCurrencyPair =
                ExchangeInfoService.GetCurrencyPair(hyperLiquidOrderData.Symbol, CommonExchangeType.HyperLiquid, tradingType);

            if (maybeCurrencyPair is null)
            {
                continue;
            }

            var maybeOrder = TradeSubServiceOperationsHelper.TryGetOrAddOrder(hyperLiquidOrderData, maybeCurrencyPair);
            if (maybeOrder is null || maybeOrder.CurrencyPair.ExchangeType != CommonExchangeType.HyperLiquid)
            {
                continue;
            }


            maybeOrder.OrderStatus = TradeMapper.ToCommon(status.Status);

            switch (status.Status)
            {
                case HyperLiquid.Net.Enums.OrderStatus.Filled:
                    maybeOrder.FilledTime = status.Timestamp;
                    // The filled amount is derived as ordered minus remaining. For example,
                    // Quantity 5 with QuantityRemaining 2 gives QuantityFilled 3.
                    maybeOrder.QuantityFilled = hyperLiquidOrderData.Quantity - hyperLiquidOrderData.QuantityRemaining;
                    // A zero price from the update leaves the price already stored on the order.
                    if (hyperLiquidOrderData.Price != 0)
                    {
                        maybeOrder.Price = hyperLiquidOrderData.Price;
                    }

                    // Fill time, quantity and price are set on this same object before removal, so
                    // the removed order carries its final values.
                    TradeSubServiceOperationsHelper.TryRemoveOrder(maybeOrder, maybeCurrencyPair);
                    break;

                case HyperLiquid.Net.Enums.OrderStatus.Canceled:
                    // A plain cancel removes the order. Its id is remembered as deleted only for
                    // order types other than Market and Limit, so later updates of a Market or
                    // Limit order may bring it back.
                    TradeSubServiceOperationsHelper.TryRemoveOrder(maybeOrder, maybeCurrencyPair,
                        shouldAddToDeletedOrderIds: () => hyperLiquidOrderData.OrderType is not (HyperLiquid.Net.Enums.OrderType.Market
                            or HyperLiquid.Net.Enums.OrderType.Limit));
                    break;

                // These cancel reasons remove the order without a shouldAddToDeletedOrderIds
                // callback, which leaves the decision to the helper's default.
                case HyperLiquid.Net.Enums.OrderStatus.MarginCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.VaultWithdrawalCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.OpenInterestCapCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.SelfTradeCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.ReduceOnlyCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.SiblingFilledCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.DelistedCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.LiquidatedCanceled:
                case HyperLiquid.Net.Enums.OrderStatus.ScheduledCancel:
                    TradeSubServiceOperationsHelper.TryRemoveOrder(maybeOrder, maybeCurrencyPair);
                    break;

                // Each rejection removes the order with an error text naming the status, such as
                // "Main status: TickRejected".
                case HyperLiquid.Net.Enums.OrderStatus.Rejected:
                case HyperLiquid.Net.Enums.OrderStatus.TickRejected:
                case HyperLiquid.Net.Enums.OrderStatus.MinTradeNtlRejected:
                case HyperLiquid.Net.Enums.OrderStatus.PerpMarginRejected:
                case HyperLiquid.Net.Enums.OrderStatus.PerpMaxPositionRejected:
                case HyperLiquid.Net.Enums.OrderStatus.ReduceOnlyRejected:
                case HyperLiquid.Net.Enums.OrderStatus.BadAloPxRejected:
                case HyperLiquid.Net.Enums.OrderStatus.IocCancelRejected:
                case HyperLiquid.Net.Enums.OrderStatus.BadTriggerPxRejected:
                case HyperLiquid.Net.Enums.OrderStatus.MarketOrderNoLiquidityRejected:
                case HyperLiquid.Net.Enums.OrderStatus.PositionIncreaseAtOpenInterestCapRejected:
                case HyperLiquid.Net.Enums.OrderStatus.PositionFlipAtOpenInterestCapRejected:
                case HyperLiquid.Net.Enums.OrderStatus.TooAggressiveAtOpenInterestCapRejected:
                case HyperLiquid.Net.Enums.OrderStatus.OpenInterestIncreaseRejected:
                case HyperLiquid.Net.Enums.OrderStatus.InsufficientSpotBalanceRejected:
                case HyperLiquid.Net.Enums.OrderStatus.OracleRejected:
                    TradeSubServiceOperationsHelper.TryRemoveOrderWithError(maybeOrder, maybeCurrencyPair, $"Main status: {status.Status}");
                    break;
            }
        }
    }
    
    /// <summary>
    /// The three overloads differ only in event data type. C# picks one by the delegate type each
    /// Subscribe method expects, so all three subscriptions can pass the same method name.
    /// </summary>
    private void HandleDataReceived(DataEvent<HyperLiquidOrderStatus[]> data) =>
        HandleOrderDataReceived(data.Data);

    private void HandleDataReceived(DataEvent<HyperLiquidPositionUpdate> data) =>
        HandlePositionDataReceived(data.Data);

    private void HandleDataReceived(DataEvent<HyperLiquidBalanceUpdate> data) =>
        HandleBalanceDataReceived(data.Data);
    

    /// <summary>
    /// Updates the margin first, then treats the update as the full set of HyperLiquid futures
    /// positions. Positions known before it arrived are snapshotted, each reported position is
    /// closed, added or updated, and any snapshot position the update did not mention is removed
    /// afterwards, along with its price updates.
    /// </summary>
    private void HandlePositionDataReceived(HyperLiquidPositionUpdate data)
    {
        HyperLiquidPositionUpdateData dataEvent = data.Data;
        
        HandleMargin(dataEvent);

        List<ApplicationCorePosition> oldPositions =
            Positions.GetItems(p =>
                p.CurrencyPair.ExchangeType == CommonExchangeType.HyperLiquid &&
                p.CurrencyPair.MarketType == MarketType.Futures);

        // Pairs are recorded here even when their position is closed below, so the stale-position
        // pass at the end does not handle them a second time.
        HashSet<ApplicationCoreCurrencyPair> processedCurrencyPair = [];

        foreach (var hyperLiquidPosition in dataEvent.AssetPositions)
        {
            HyperLiquidPositionInfo position = hyperLiquidPosition.Position;

            ApplicationCoreCurrencyPair? maybeCurrencyPair = ExchangeInfoService.GetCurrencyPair(position.Symbol, CommonExchangeType.HyperLiquid, MarketType.Futures);
            if (maybeCurrencyPair is null)
            {
                continue;
            }

            // A reported leverage is copied onto the shared currency pair before the quantity
            // check, so it is stored even for a position that is being closed.
            var maybeLeverage = position.Leverage;
            if (maybeLeverage is not null)
            {
                maybeCurrencyPair.Leverage = maybeLeverage.Value;
            }

            processedCurrencyPair.Add(maybeCurrencyPair);

            var maybePosition = Positions.GetFirst(maybeCurrencyPair);

            // A missing quantity or entry price counts as zero, and either zero means the position
            // is closed.
            decimal quantity = position.PositionQuantity ?? 0;
            decimal entryPrice = position.AverageEntryPrice ?? 0;

            if (quantity == 0 || entryPrice == 0)
            {
                if (maybePosition is not null)
                {
                    // On close, the last unrealized PnL is kept as RealizedPnl before the position
                    // is removed and price updates for its pair stop.
                    maybePosition.RealizedPnl = hyperLiquidPosition.Position.UnrealizedPnl ?? 0;
                    TradeSubServiceOperationsHelper.TryRemovePosition(maybePosition, maybeCurrencyPair);
                    PriceUpdater.StopUpdatingAsync(maybeCurrencyPair);
                }

                continue;
            }

            if (maybePosition is null)
            {
                // The conversion of the raw update is passed as a factory instead of a built
                // position.
                TradeSubServiceOperationsHelper.AddPosition(
                    maybeCurrencyPair,
                    () =>
                    {
                        return TradeMapper.ToCommon(maybeCurrencyPair, hyperLiquidPosition);
                    });
            }
            else
            {
                maybePosition.Quantity = quantity;
                maybePosition.EntryPrice = entryPrice;
                maybePosition.LiquidationPrice = position.LiquidationPrice ?? 0;
                maybePosition.UnrealizedPnl = position.UnrealizedPnl ?? 0;

                if (maybeLeverage is not null)
                {
                    maybePosition.Leverage = maybeLeverage.Value;
                    maybePosition.MarginType = TradeMapper.ToCommon(maybeLeverage.MarginType);
                }

                // The side comes from the sign of the quantity: 0.5 gives Long and -0.5 gives
                // Short. Zero never gets here because of the earlier check.
                maybePosition.Side = quantity >= 0 ? CommonPositionSide.Long : CommonPositionSide.Short;
                Positions.UpdateItem(maybePosition);
            }
        }

        foreach (var position in oldPositions)
        {
            if (!processedCurrencyPair.Contains(position.CurrencyPair))
            {
                TradeSubServiceOperationsHelper.TryRemovePosition(position, position.CurrencyPair);
                PriceUpdater.StopUpdatingAsync(position.CurrencyPair);
            }
        }
    }

    /// <summary>
    /// Maps the margin summary onto one USDC futures asset. TotalRawUsd becomes WalletBalance, and
    /// unrealized PnL is AccountValue minus TotalRawUsd: 1,050 minus 1,000 gives 50. A missing
    /// summary makes all three summary values zero.
    /// </summary>
    private void HandleMargin(HyperLiquidPositionUpdateData data)
    {
        AssetKey key = new(CommonExchangeType.HyperLiquid, CommonAccountType.Futures, "USDC");

        var maybeMarginData = data.MarginSummary;

        decimal accountValue = maybeMarginData?.TotalRawUsd ?? 0;
        decimal accountBalance = maybeMarginData?.AccountValue ?? 0;
        decimal accountMarginUsed = maybeMarginData?.TotalMarginUsed ?? 0;
        decimal withdrawable = data.Withdrawable;

        decimal unrealizedPnl = accountBalance - accountValue;

        // A nonzero Withdrawable is used directly. Otherwise the available balance is AccountValue
        // minus margin used, floored at zero: 1,050 minus 1,200 gives 0.
        decimal availableBalance = withdrawable != 0 ? withdrawable
            : Math.Max(accountBalance - accountMarginUsed, 0);

        // The first update creates the asset. Later updates overwrite the three balance fields on
        // the existing instance and return it.
        Assets.AddOrUpdate(key,
            _ => new Asset()
            {
                ExchangeType = CommonExchangeType.HyperLiquid,
                AccountType = key.AccountType,
                AssetName = key.AssetName,
                WalletBalance = accountValue,
                AvailableBalance = availableBalance,
                UnrealizedPnl = unrealizedPnl
            },
            (_, asset) =>
            {
                asset.WalletBalance = accountValue;
                asset.AvailableBalance = availableBalance;
                asset.UnrealizedPnl = unrealizedPnl;

                return asset;
            });
    }
    
    /// <summary>
    /// Stores each spot balance as an asset keyed by its asset name, and returns early when Orders
    /// or Balances is null. The available balance is Total minus Hold, floored at zero: Total 10
    /// with Hold 4 gives 6.
    /// </summary>
    private void HandleBalanceDataReceived(HyperLiquidBalanceUpdate data)
    {
        if (data.Orders?.Balances is null)
        {
            return;
        }

        foreach (HyperLiquidBalance hyperLiquidBalance in data.Orders.Balances)
        {
            AssetKey key = new(CommonExchangeType.HyperLiquid, CommonAccountType.Spot, hyperLiquidBalance.Asset);

            // UnrealizedPnl is set to zero only when the asset is created. Updates change just the
            // wallet and available balances.
            Assets.AddOrUpdate(key,
                _ => new Asset()
                {
                    ExchangeType = CommonExchangeType.HyperLiquid,
                    AccountType = key.AccountType,
                    AssetName = key.AssetName,
                    WalletBalance = hyperLiquidBalance.Total,
                    AvailableBalance = Math.Max(hyperLiquidBalance.Total - hyperLiquidBalance.Hold, 0),
                    UnrealizedPnl = 0
                },
                (_, asset) =>
                {
                    asset.WalletBalance = hyperLiquidBalance.Total;
                    asset.AvailableBalance = Math.Max(hyperLiquidBalance.Total - hyperLiquidBalance.Hold, 0);

                    return asset;
                });
        }
    }
    #endregion
}
