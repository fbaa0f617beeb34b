/*
 * Provides the shared lifecycle for one exchange's trading service. Concrete subclasses supply the
 * exchange type, an optional special environment, and the order, position and leverage operations,
 * while this base reacts to API key changes. When a matching key becomes active, it initializes
 * the service and injects the key into spot positions, with up to three attempts, then starts
 * warm-up and fee-asset price updates. When the key goes inactive, it stops warm-up, clears
 * subscriptions and this exchange's trading entries, and clears spot positions. A closed
 * subscription stream deactivates the active key for this exchange.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

public abstract class TradeSubServiceBase : InitializableService, ITradeService, IDisposable
{
    protected readonly ECC ECC;

    protected readonly ExchangeInfoService ExchangeInfoService;
    protected readonly SpotPositionsService SpotPositionsService;

    protected readonly PriceUpdater PriceUpdater;
    protected readonly ExchangeWarmUpService ExchangeWarmUpService;

    protected readonly ConnectionsConfigurationService ConnectionsConfigurationService;

    protected readonly TradeSubServiceOperationsHelper TradeSubServiceOperationsHelper;

    protected readonly IHandlingNotificationManager NotificationManager;
    protected readonly ILogger Logger;

    protected readonly SubscriptionManagerBase SubscriptionManager;

    /// <summary>
    /// Used to filter API key change events and to scope notifications, warm-up and the clearing of
    /// shared collections to this exchange.
    /// </summary>
    protected abstract CommonExchangeType ExchangeType { get; }
    /// <summary>
    /// Non-null only for a subclass serving the TigerX environment; see the environment check in
    /// OnActiveApiKeyChanged.
    /// </summary>
    protected abstract ExchangeEnvironment? SpecialEnvironment { get; }

    /// <summary>
    /// These come from the TradingInformationContainer by deconstruction in the constructor, so
    /// they refer to whatever collections that container holds; CleanAsync removes only entries for
    /// this ExchangeType.
    /// </summary>
    private readonly TradingCollection<Order> orders;
    private readonly TradingCollection<Position> positions;
    private readonly AssetCollection assets;
    private readonly ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> pendingOrders;
    private readonly CumulativeAsset cumulativeAsset;

    protected TradingCollection<Order> Orders => orders;
    protected TradingCollection<Position> Positions => positions;
    protected AssetCollection Assets => assets;
    protected ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> PendingOrders => pendingOrders;
    protected CumulativeAsset CumulativeAsset => cumulativeAsset;

    /// <summary>
    /// Both event subscriptions are made here, so the key-change and stream-closed handlers are
    /// live from construction onward; Dispose removes only the key-change handler.
    /// </summary>
    protected TradeSubServiceBase(SubscriptionManagerBase subscriptionManager,
        TradingInformationContainer tradingInformationContainer,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater,
        ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger logger)
    {
        (orders, positions, assets, pendingOrders, cumulativeAsset) = tradingInformationContainer;

        SubscriptionManager = subscriptionManager;

        ECC = ecc;

        ExchangeInfoService = exchangeInfoService;
        SpotPositionsService = spotPositionsService;

        PriceUpdater = priceUpdater;
        ExchangeWarmUpService = exchangeWarmUpService;

        ConnectionsConfigurationService = connectionsConfigurationService;

        TradeSubServiceOperationsHelper = tradeSubServiceOperationsHelper;

        NotificationManager = notificationManager;
        Logger = logger;

        ConnectionsConfigurationService.ActiveApiKeyChanged += OnActiveApiKeyChanged;
        // The exception argument is ignored; if no key is active for this exchange the closure is
        // dropped silently, otherwise the user is told and the key is deactivated.
        SubscriptionManager.SubscriptionClosed += exception =>
        {
            var configurationModel = ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(ExchangeType);
            if (configurationModel is null)
                return;

            NotificationManager.ShowNotification($"{ExchangeType}", $@"WebSocket stream has been closed. Deactivated apiKey.", NotificationType.Error);
            ConnectionsConfigurationService.DeactivateApiKey(configurationModel);
        };
    }

    /// <summary>
    /// No-op by default so exchanges without adjustable leverage need no override.
    /// </summary>
    public virtual Task RefreshLeverageAsync(CurrencyPair currencyPair) => Task.CompletedTask;

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task CancelOrders(CurrencyPair currencyPair, List<Order> orders);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task CancelOrders(CurrencyPair currencyPair);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task CancelAllOrders();

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task ClosePosition(CurrencyPair currencyPair);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task ReversePosition(CurrencyPair currencyPair);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task ChangeLeverage(CurrencyPair currencyPair, int leverage);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, decimal bestBidPrice, decimal bestAskPrice, bool shouldReopen);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public virtual Task PlaceStopLossAndTakeProfit(CurrencyPair currencyPair, decimal stopLossPrice, decimal takeProfitPrice, decimal bestBidPrice, decimal bestAskPrice) =>
        Task.CompletedTask;

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity, decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public abstract Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit, decimal percentRange);

    /// <remarks>
    /// Should throw exception if failed to place order.
    /// Should set notification if succeeded to place order.
    /// </remarks>
    public virtual Task PlaceTrailingStopOrder(CurrencyPair currencyPair, decimal callbackRatePercent, decimal bestBidPrice, decimal bestAskPrice, decimal? activationPrice = null)
    {
        // Default for exchanges without trailing stops: it warns the user and completes normally
        // instead of throwing, unlike the failure rule stated for the other operations.
        NotificationManager.ShowNotification(
            "Trailing Stop Order",
            $"Trailing stop is not supported for {ExchangeType}",
            NotificationType.Warning);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Receives every key change event but acts only on those for this exchange and a matching
    /// environment; an inactive key triggers teardown, an active key runs the retry loop below.
    /// </summary>
    private async Task OnActiveApiKeyChanged(ActiveApiKeyChangedParams parameters)
    {
        Logger.LogInformation("Processing active API key change for current {CurrentExchangeType} and new {NewExchangeType} ExchangeTypes...", ExchangeType, parameters.ExchangeType);
        var (commonExchangeType, apiKeyConfigurationModel) = parameters;

        // Example: a key whose environment is TigerX is accepted only by a subclass whose
        // SpecialEnvironment equals TigerX; a key with any other environment is accepted only by a
        // subclass whose SpecialEnvironment is null. So a regular service and a TigerX service for
        // the same exchange type never both handle one key.
        if (commonExchangeType != ExchangeType || !(apiKeyConfigurationModel.Environment.Equals(ExchangeEnvironment.TigerX)
                ? SpecialEnvironment is not null && SpecialEnvironment.Equals(apiKeyConfigurationModel.Environment)
                : SpecialEnvironment is null))
            return;

        // Deactivation path: warm-up is stopped before CleanAsync tears down subscriptions and
        // collections, and spot positions for this key are cleared last.
        if (!apiKeyConfigurationModel.IsActive)
        {
            ExchangeWarmUpService.StopWarmingUpExchange(ExchangeType, apiKeyConfigurationModel.Environment);
            await CleanAsync();

            await SpotPositionsService.Clear(apiKeyConfigurationModel);
            return;
        }

        // Counts failed attempts; each pass runs Initialize and then Inject, so a failure in
        // either one repeats both on the next pass.
        var failedAttempts = 0;
        while (true)
        {
            try
            {
                // Success is reached only when both calls finish without throwing, which exits the
                // loop with failedAttempts still below 3.
                await Initialize();
                await SpotPositionsService.Inject(apiKeyConfigurationModel);
                break;
            }
            catch (ExchangeException exchangeException)
            {
                // ExchangeException is caught before the general handler so its exchange-supplied
                // error is shown; any other exception gets a generic message. Both then fall
                // through to the retry bookkeeping.
                NotificationManager.ShowNotification(exchangeException.Error, $"{apiKeyConfigurationModel.ExchangeType}", NotificationType.Error);
                Logger.LogWarning("Failed to inject API key into {ExchangeType}. Exception: {ExceptionMessage}", commonExchangeType, exchangeException.Error?.Message);
            }
            catch (Exception exception)
            {
                NotificationManager.ShowNotification($"{apiKeyConfigurationModel.ExchangeType}", "Failed to inject API key to determined exchange.", NotificationType.Error);
                Logger.LogError(exception, "Failed to inject API key into {ExchangeType} due to unexpected error. Exception: {ExceptionMessage}", apiKeyConfigurationModel.ExchangeType, exception);
            }

            failedAttempts++;
            // At most three attempts: after the first failure it waits 2^1 = 2 s, after the second
            // 2^2 = 4 s, and the third failure exits immediately with failedAttempts equal to 3.
            if (failedAttempts >= 3) break;

            // The delay shown to the user is computed the same way as the Task.Delay below, so the
            // notification matches the actual wait.
            NotificationManager.ShowNotification($"{apiKeyConfigurationModel.ExchangeType}", $"Attempting to reconnect in {Math.Pow(2, failedAttempts)}s.", NotificationType.Error);
            Logger.LogWarning("Failed to connect to exchange with {CommonExchangeType}, retrying in {Duration}s", commonExchangeType, failedAttempts);

            await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, failedAttempts)));
        }

        // A count below 3 can only come from the break after a successful Inject.
        if (failedAttempts < 3)
        {
            // Warm-up and fee-asset price updates start only after a successful injection,
            // mirroring what the deactivation path and CleanAsync stop.
            ExchangeWarmUpService.StartWarmingUpExchange(ExchangeType, apiKeyConfigurationModel.Environment);
            SubscribeToAlternativeFeeAssetPrice(ExchangeType);

            NotificationManager.ShowNotification($"{apiKeyConfigurationModel.ExchangeType}", $"{apiKeyConfigurationModel.ExchangeType} has been activated by {apiKeyConfigurationModel.Name} API Key.", NotificationType.Success);
            Logger.LogInformation("Successfully injected API key into {ExchangeType}", apiKeyConfigurationModel.ExchangeType);
        }
        else
        {
            // After three failures the key is deactivated through the configuration service rather
            // than left marked active without a working connection.
            ConnectionsConfigurationService.DeactivateApiKey(apiKeyConfigurationModel);
            Logger.LogWarning("API key has been deactivated due to unsuccessful reconnection by different reasons for {ExchangeType}", apiKeyConfigurationModel.ExchangeType);
        }
    }

    /// <summary>
    /// Undoes activation: stops fee-asset price updates and all subscriptions, then removes this
    /// exchange's orders, positions and assets; pending orders and the cumulative asset are not
    /// cleared here.
    /// </summary>
    protected async Task CleanAsync()
    {
        UnsubscribeFromAlternativeFeeAssetPrice(ExchangeType);
        await SubscriptionManager.StopSubscriptionsAsync();

        Orders.Clear(ExchangeType);
        Positions.Clear(ExchangeType);
        Assets.Clear(ExchangeType);
    }

    /// <summary>
    /// Looks up the exchange's alternative fee asset pair and, when there is one, starts price
    /// updates for it; a null pair means nothing is subscribed.
    /// </summary>
    private async Task SubscribeToAlternativeFeeAssetPrice(CommonExchangeType exchangeType)
    {
        var alternativeFeeAssetCurrencyPair = ExchangeInfoService.GetAlternativeFeeAssetCurrencyPair(exchangeType);
        if (alternativeFeeAssetCurrencyPair is not null)
            await PriceUpdater.BeginUpdatingAsync(alternativeFeeAssetCurrencyPair);
    }

    /// <summary>
    /// Counterpart of SubscribeToAlternativeFeeAssetPrice, resolving the same pair so the updates
    /// started on activation are the ones stopped.
    /// </summary>
    private async Task UnsubscribeFromAlternativeFeeAssetPrice(CommonExchangeType exchangeType)
    {
        var alternativeFeeAssetCurrencyPair = ExchangeInfoService.GetAlternativeFeeAssetCurrencyPair(exchangeType);
        if (alternativeFeeAssetCurrencyPair is not null)
            await PriceUpdater.StopUpdatingAsync(alternativeFeeAssetCurrencyPair);
    }

    /// <summary>
    /// CleanAsync is started on the thread pool and not awaited, so cleanup may still be running
    /// when Dispose returns.
    /// </summary>
    public virtual void Dispose()
    {
        Task.Run(CleanAsync);
        // Removing this handler stops later key changes from re-initializing this instance after
        // disposal.
        ConnectionsConfigurationService.ActiveApiKeyChanged -= OnActiveApiKeyChanged;

        GC.SuppressFinalize(this);
    }
}
