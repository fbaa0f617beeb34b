/*
 * Connects the HTX trading sub-service to the shared trading base and answers every trading
 * command with a warning notification instead of sending anything to the exchange.
 * InitializeService is the only path that touches the exchange clients: it runs the base cleanup,
 * looks up the active HTX API key and, if one exists, stores the REST and WebSocket clients built
 * for that key's environment before starting subscriptions through the shared subscription
 * manager. The order, placement, cancellation, position and leverage overrides all end in a
 * completed task, so awaiting callers continue as if the call succeeded.
 */
using HTX.Net.Interfaces.Clients;

using Microsoft.Extensions.Logging;

using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HtxSub;

/// <summary>
/// Подсервис работы с биржей HTX (ранее Huobi) для управления торговыми операциями, ордерами и позициями.
/// </summary>
public class HTXTradeSubService : TradeSubServiceBase
{
    /// <summary>
    /// Экземпляр REST-клиента для работы с API биржи HTX.
    /// </summary>
    private IHTXRestClient _restClient;

    /// <summary>
    /// WebSocket-клиент для подключения к стримингу данных биржи HTX.
    /// </summary>
    private IHTXSocketClient _socketClient;

    /// <inheritdoc />
    protected override CommonExchangeType ExchangeType => CommonExchangeType.HTX;

    /// <inheritdoc />
    protected override ExchangeEnvironment SpecialEnvironment { get; }

    /// <summary>
    /// Name of the alternative fee asset, taken from the shared Strings resources rather than
    /// written here as a literal.
    /// </summary>
    protected string AlternativeFeeAsset => Strings.HTX_;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="HTXTradeSubService"/>
    /// с заданными подсервисами, вспомогательными классами, логгером и уведомлениями.
    /// </summary>
    /// <param name="HTXSubscriptionManager">Менеджер подписок на обновления биржи HTX.</param>
    /// <param name="tradingInformationContainer">Контейнер торговой информации.</param>
    /// <param name="ecc">Провайдер REST-клиентов для разных бирж и типов аккаунтов.</param>
    /// <param name="exchangeInfoService">Сервис для получения информации о биржах.</param>
    /// <param name="spotPositionsService">Сервис для управления спотовыми позициями.</param>
    /// <param name="priceUpdater">Сервис для обновления цен активов.</param>
    /// <param name="exchangeWarmUpService">Сервис предварительного прогрева соединений и данных.</param>
    /// <param name="connectionsConfigurationService">Конфигурация подключений к биржевым API.</param>
    /// <param name="tradeSubServiceOperationsHelper">Вспомогательный сервис операций торгового подсервиса.</param>
    /// <param name="notificationManager">Менеджер уведомлений.</param>
    /// <param name="logger">Логгер для записи событий и ошибок подсервиса.</param>
    public HTXTradeSubService(HTXSubscriptionManager HTXSubscriptionManager, TradingInformationContainer tradingInformationContainer,
        ECC ecc, ExchangeInfoService exchangeInfoService, SpotPositionsService spotPositionsService,
        PriceUpdater priceUpdater, ExchangeWarmUpService exchangeWarmUpService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        IHandlingNotificationManager notificationManager,
        ILogger<HTXTradeSubService> logger) : base(HTXSubscriptionManager, tradingInformationContainer,
        ecc, exchangeInfoService, spotPositionsService, priceUpdater, exchangeWarmUpService,
        connectionsConfigurationService, tradeSubServiceOperationsHelper, notificationManager, logger)
    {
        // The clients stay null until InitializeService finds an active API key and assigns both
        // of them.
        _restClient = null;
        _socketClient = null;
    }

    /// <inheritdoc />
    protected override async Task InitializeService(CancellationToken ct)
    {
        // Awaits the base CleanAsync before anything else, so it has finished even when the method
        // then returns early for lack of a key.
        await CleanAsync();

        // The pattern match binds apiKey only when the lookup result is not null; with no active
        // key the method returns, leaving both client fields as they were and starting no
        // subscriptions.
        if (ConnectionsConfigurationService.GetActiveApiKeyByExchangeType(CommonExchangeType.HTX) is not { } apiKey)
            return;

        // The ECC provider returns a REST and socket client pair built for the API-key variant and
        // for the environment stored with that key.
        var (restClient, socketClient) = ECC.HTX(ExchangeClientVariant.ApiKey, apiKey.Environment);

        // Both fields are assigned together from the same tuple, so they always refer to one
        // client pair for one environment.
        _restClient = restClient;
        _socketClient = socketClient;

        // Subscriptions start only after the clients are stored and use the same environment as
        // the key. If SubscriptionManager is the HTXSubscriptionManager passed to the constructor,
        // this completes at once, because its start method does nothing.
        await SubscriptionManager.StartSubscriptionsAsync(apiKey.Environment);
    }

    /// <inheritdoc />
    public override Task CancelOrders(CurrencyPair currencyPair, List<Order> orders)
    {
        // The notification title joins ExchangeType with the not-supported string, so it names
        // HTX. No order is cancelled and nothing is thrown.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task CancelOrders(CurrencyPair currencyPair)
    {
        // Same warning as the overload with an order list; no request reaches the exchange for
        // this pair.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task CancelAllOrders()
    {
        // Only a warning is shown, and the returned task is already complete, so callers waiting
        // for every order to be cancelled continue at once.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task ClosePosition(CurrencyPair currencyPair)
    {
        // No close request is made; the position stays open and the user sees only the warning.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task ReversePosition(CurrencyPair currencyPair)
    {
        // Reversal is not attempted; the method shows the standard warning and returns a finished
        // task.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task ChangeLeverage(CurrencyPair currencyPair, int leverage)
    {
        // The leverage argument is ignored and no range check is made, so any value, zero or
        // negative included, gives the same warning.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task PlaceStopLossTakeProfit(CurrencyPair currencyPair, decimal targetPrice, decimal bestBidPrice,
        decimal bestAskPrice, bool shouldReopen)
    {
        // None of the price arguments or shouldReopen is read; the call only raises the warning.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task PlaceOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType, decimal orderQuantity,
        decimal orderPrice, decimal marketPrice, bool? reduceOnly = null, bool forceMarketOrder = false)
    {
        // Quantity, prices, reduceOnly and forceMarketOrder are all ignored, and no order is
        // placed whatever their values.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Task PlaceStopOrder(CurrencyPair currencyPair, TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity, decimal stopPrice, decimal marketPrice, bool isLimit,
        decimal percentRange)
    {
        // Stop orders, limit or not, only produce the warning; percentRange and stopPrice are
        // never checked.
        NotificationManager.ShowNotification($"{ExchangeType}{Strings.Not_supported}",
            Strings.This_exchange_feature_is_not_supported_yet, NotificationType.Warning);

        return Task.CompletedTask;
    }
}
