using Binance.Net.Enums;
using Binance.Net.Objects.Models.Futures;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;

/// <summary>
/// The private half of the Binance sub-service: state, loaders, protection orders and the
/// cancel helpers BinanceTradeSubService.cs calls.
/// </summary>
public sealed partial class BinanceTradeSubService
{
    private const int MIN_LEVERAGE = 1;
    private const int MAX_LEVERAGE = 125;

    /// <summary>USDⓈ-M futures margin asset; it always has an entry, even at zero.</summary>
    private const string MarginAsset = "USDT";

    /// <summary>Binance asks for a user-stream keep-alive at least once an hour.</summary>
    private static readonly TimeSpan ListenKeyKeepAliveInterval = TimeSpan.FromMinutes(30);

    /// <summary>Serialises the spot and futures asset updates of the initial load.</summary>
    private readonly SemaphoreSlim balanceLocker = new(1, 1);

    /// <summary>Environment of the API key the service was initialised with.</summary>
    private ExchangeEnvironment environment;

    /// <summary>Listen key of the futures user stream taken when the account streams started.</summary>
    private string? oldListenKey;

    private enum Network
    {
        Spot,
        Futures
    }

    private CurrencyPair GetCurrencyPair(string symbol, MarketType marketType) =>
        ExchangeInfoService.GetCurrencyPair(symbol, ExchangeType, marketType)
        ?? throw new InvalidOperationException($"{ExchangeType} {marketType} pair {symbol} is not in the exchange info cache");

    /// <summary>
    /// Spot and futures balances each keep their own entry per asset, under the account type
    /// AssetCollection.GetByCurrencyPair reads that market's balances by.
    /// </summary>
    private CommonAccountType AssetAccountType(MarketType marketType) => TradeMapper.MapCommon(marketType, ExchangeType, environment);

    private Asset NewAsset(CommonAccountType accountType, string assetName, decimal walletBalance, decimal availableBalance) => new()
    {
        ExchangeType = ExchangeType,
        AccountType = accountType,
        AssetName = assetName,
        WalletBalance = walletBalance,
        AvailableBalance = availableBalance
    };

    private static Task JoinAll(IEnumerable<Order> orders, Func<Order, Task> action) =>
        Task.WhenAll(orders.Select(action));

    /// <summary>
    /// Runs the action only for orders of the given network (market); the others are skipped.
    /// </summary>
    private static Func<Order, Task> FilterCast(Network network, Func<Order, Task> action) =>
        order => order.CurrencyPair.MarketType == (network == Network.Futures ? MarketType.Futures : MarketType.Spot)
            ? action(order)
            : Task.CompletedTask;

    /// <summary>
    /// Open spot orders, each under its spot pair.
    /// </summary>
    private async Task RefreshSpotOpenOrdersAsync()
    {
        var result = await restClient.SpotApi.Trading.GetOpenOrdersAsync();
        ExchangeException.ThrowIfNotSuccess(result);

        foreach (var group in result.Data.GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Spot)))
        {
            Orders.AddRange(group.Select(order => TradeMapper.ToCommon(group.Key, order)).ToList());
        }
    }

    /// <summary>
    /// Open futures orders and open conditional orders, each under its futures pair.
    /// </summary>
    private async Task RefreshFuturesOpenOrdersAsync()
    {
        var ordersTask = restClient.UsdFuturesApi.Trading.GetOpenOrdersAsync();
        var conditionalOrdersTask = restClient.UsdFuturesApi.Trading.GetOpenConditionalOrdersAsync();
        await Task.WhenAll(ordersTask, conditionalOrdersTask);
        ExchangeException.ThrowIfNotSuccess(ordersTask.Result);
        ExchangeException.ThrowIfNotSuccess(conditionalOrdersTask.Result);

        foreach (var group in ordersTask.Result.Data.GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Futures)))
        {
            Orders.AddRange(group.Select(order => TradeMapper.ToCommon(group.Key, order)).ToList());
        }

        foreach (var group in conditionalOrdersTask.Result.Data.GroupBy(x => GetCurrencyPair(x.Symbol, MarketType.Futures)))
        {
            Orders.AddRange(group.Select(order => TradeMapper.ToCommon(group.Key, order)).ToList());
        }
    }

    /// <summary>
    /// Stores each futures pair's leverage from the account's symbol configuration.
    /// </summary>
    private async Task UpdateFundingPositionAsync(List<CurrencyPair> currencyPairs)
    {
        var result = await restClient.UsdFuturesApi.Account.GetSymbolConfigurationAsync();
        if (!result.Success)
        {
            Logger.LogWarning("Failed to load {ExchangeType} symbol configuration: {Error}", ExchangeType, result.Error?.Message);
            return;
        }

        foreach (var configuration in result.Data)
        {
            var pair = currencyPairs.FirstOrDefault(x => Str.Equals(x.Symbol, configuration.Symbol));
            if (pair is not null && configuration.Leverage > 0)
            {
                pair.Leverage = configuration.Leverage;
            }
        }
    }

    /// <summary>
    /// Starts the account streams (the subscription manager opens the user streams and renews
    /// them) and returns the futures listen key they run on.
    /// </summary>
    private async Task<string?> AccountUpdateProcessing()
    {
        await SubscriptionManager.StartSubscriptionsAsync(environment);

        var listenKey = await restClient.UsdFuturesApi.Account.StartUserStreamAsync();
        return listenKey.Success ? listenKey.Data : null;
    }

    /// <summary>
    /// Keeps the futures listen key alive until the token is cancelled.
    /// </summary>
    private async Task Transmission(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && oldListenKey is not null)
        {
            await Task.Delay(ListenKeyKeepAliveInterval, ct);

            var result = await restClient.UsdFuturesApi.Account.KeepAliveUserStreamAsync(oldListenKey, ct);
            if (!result.Success)
            {
                Logger.LogWarning("Failed to keep the {ExchangeType} listen key alive: {Error}", ExchangeType, result.Error?.Message);
            }
        }
    }

    /// <summary>
    /// A stop order is a conditional order on Binance: it is cancelled as one and leaves the local
    /// list once the exchange confirms.
    /// </summary>
    private async Task CancelStopOrder(Order order)
    {
        if (!long.TryParse(order.Id, out var orderId))
        {
            return;
        }

        var result = await restClient.UsdFuturesApi.Trading.CancelConditionalOrderAsync(orderId);
        TradeSubServiceOperationsHelper.TryRemoveOrderIfSuccess(order, order.CurrencyPair, result);
    }

    /// <summary>
    /// A target above the market price is a take-profit for a long and a stop-loss for a short,
    /// and the other way round below it. Both close the whole position when triggered. With
    /// reopen set, an existing order of the same kind is cancelled first so the pair keeps one.
    /// </summary>
    private async Task PlaceStopLossTakeProfitOrdersAsync(CurrencyPair currencyPair, Position position, decimal targetPrice, bool shouldReopen)
    {
        var marketPrice = currencyPair.MarketPrice;
        if (targetPrice == marketPrice)
        {
            NotificationManager.ShowNotification(TradingConstants.PositionStrings.StopLossTakeProfitErrorDefaultTitle,
                TradingConstants.PositionStrings.PriceEqualToMarketUseTrailingStopLoss, NotificationType.Warning);
            return;
        }

        var isLong = position.RealPositionSide == RealPositionSide.Long;
        var isTakeProfit = isLong ? targetPrice > marketPrice : targetPrice < marketPrice;
        var commonType = isTakeProfit ? CommonOrderType.TakeProfitMarket : CommonOrderType.StopLossMarket;

        if (shouldReopen)
        {
            var existingOrder = Orders.GetFirst(currencyPair, x => x.Type == commonType);
            if (existingOrder is not null)
            {
                await CancelStopOrder(existingOrder);
            }
        }

        var result = await restClient.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(
            currencyPair.Symbol,
            isLong ? OrderSide.Sell : OrderSide.Buy,
            isTakeProfit ? ConditionalOrderType.TakeProfitMarket : ConditionalOrderType.StopMarket,
            quantity: null,
            triggerPrice: ExchangeUtils.TryFloorToPrecision(targetPrice, currencyPair.TickSize),
            workingType: WorkingType.Mark,
            closePosition: true);

        if (!result.Success)
        {
            NotificationManager.ShowNotification(result.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
    }

    /// <summary>
    /// After a reversal the stop-loss and take-profit orders keep their distance from the previous
    /// entry price, mirrored to the new side: a stop 5 below an entry of 100 for a long becomes a
    /// stop at 105 for the short.
    /// </summary>
    private async Task RestoreProtectionOrdersAsync(CurrencyPair currencyPair, Position newPosition, decimal previousEntryPrice, bool shouldReopen)
    {
        var protectionOrders = Orders.GetItems(currencyPair,
            x => x.Type is CommonOrderType.StopLossMarket or CommonOrderType.TakeProfitMarket);

        foreach (var order in protectionOrders)
        {
            await CancelStopOrder(order);
        }

        var isLong = newPosition.RealPositionSide == RealPositionSide.Long;
        foreach (var order in protectionOrders)
        {
            var distance = Math.Abs(order.Price - previousEntryPrice);
            var isStopLoss = order.Type == CommonOrderType.StopLossMarket;
            var targetPrice = isStopLoss == isLong ? previousEntryPrice - distance : previousEntryPrice + distance;
            if (targetPrice <= 0)
            {
                continue;
            }

            await PlaceStopLossTakeProfitOrdersAsync(currencyPair, newPosition, targetPrice, shouldReopen);
        }
    }

    /// <summary>
    /// A stop order with a range is a stop-limit whose limit lies percentRange percent beyond the
    /// stop price (above it for a buy, below it for a sell, so it can still fill once the stop fires);
    /// without a range it is a stop-market order.
    /// </summary>
    private async Task PlaceRangedStopOrderAsync(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, decimal percentRange)
    {
        var isLimit = percentRange > 0;
        var quantity = ExchangeUtils.GetLotOrderQuantity(currencyPair, operationType, unitType, orderQuantity, stopPrice, marketPrice, !isLimit);
        if (quantity <= 0)
        {
            return;
        }

        decimal? limitPrice = null;
        if (isLimit)
        {
            var offset = stopPrice * percentRange / 100;
            limitPrice = Math.Round(stopPrice + (operationType == TradingOperationType.Buy ? offset : -offset),
                TradeUtilities.GetPrecisionFraction(stopPrice));
        }

        var result = await restClient.UsdFuturesApi.Trading.PlaceConditionalOrderAsync(
            currencyPair.Symbol,
            operationType == TradingOperationType.Sell ? OrderSide.Sell : OrderSide.Buy,
            isLimit ? ConditionalOrderType.Stop : ConditionalOrderType.StopMarket,
            quantity,
            price: limitPrice,
            triggerPrice: stopPrice);

        if (!result.Success)
        {
            NotificationManager.ShowNotification(result.Error);
            return;
        }

        TradeSubServiceOperationsHelper.TryGetOrAddOrder(result, currencyPair);
    }
}
