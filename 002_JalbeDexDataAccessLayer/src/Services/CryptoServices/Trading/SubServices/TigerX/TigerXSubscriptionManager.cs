/*
 * Keeps the shared order, position and asset collections in step with two TigerX websocket
 * streams: an ordinary client for trades, orders, crossed orders and account balances, and an algo
 * client for algo orders and their crossed sub-orders. StartSubscriptionsAsync stops both clients,
 * creates fresh login completion sources, starts both clients and waits up to 30 seconds for both
 * login replies; a timeout or a nonzero reply code throws an ExchangeException. Each received
 * message is parsed as JSON. A message without a type field is treated as a possible login reply
 * and completes the matching completion source. A typed message is passed to a handler that
 * deserializes it with the shared options and updates the collections.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Constants;
using JalbeDex.ApplicationCore.Exceptions;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.DTO;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;

public class TigerXSubscriptionManager : SubscriptionManagerBase
{
    /// <summary>
    /// Created once and reused for every incoming message. A null naming policy matches JSON names
    /// exactly as the DTO properties declare them, numbers may arrive quoted as strings, and enums
    /// are read from their string names.
    /// </summary>
    private static readonly JsonSerializerOptions SharedSerializerOptions = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Resolved by the "ordinary" key. The algo client below uses the "algo" key, and each client
    /// has its own login completion source.
    /// </summary>
    private readonly TigerXWebsocketApi _client;
    private readonly TigerXWebsocketApi _algoClient;
    private readonly SpotPositionsService _spotPositionsService;
    private readonly IHandlingNotificationManager _notificationManager;
    private readonly ILogger _logger;
    /// <summary>
    /// Guards the two completion-source fields, because StartSubscriptionsAsync replaces them while
    /// the socket callbacks may be reading and completing them at the same moment.
    /// </summary>
    private readonly Lock _loginInitializersLock = new();
    /// <summary>
    /// Completed with the integer from the login reply's data field. StartSubscriptionsAsync treats
    /// 0 as success and any other value as an error code.
    /// </summary>
    private TaskCompletionSource<int> _loginInitializer;
    private TaskCompletionSource<int> _algoLoginInitializer;

    public TigerXSubscriptionManager(
        [FromKeyedServices("ordinary")] TigerXWebsocketApi client,
        [FromKeyedServices("algo")] TigerXWebsocketApi algoClient,
        SpotPositionsService spotPositionsService,
        ILogger<TigerXSubscriptionManager> logger,
        IHandlingNotificationManager notificationManager,
        ECC ecc,
        ExchangeInfoService exchangeInfoService,
        PriceUpdater priceUpdater,
        TradeSubServiceOperationsHelper tradeSubServiceOperationsHelper,
        TradingInformationContainer tradingInformationContainer)
        : base(ecc, exchangeInfoService, priceUpdater,
            tradeSubServiceOperationsHelper, tradingInformationContainer)
    {
        _client = client;
        _algoClient = algoClient;
        _spotPositionsService = spotPositionsService;
        _logger = logger;
        _notificationManager = notificationManager;

        // Handlers are attached once, in the constructor, and stay attached through every
        // Start/Stop cycle of this manager.
        _client.MessageReceived += OnWebSocketMessageReceived;
        _algoClient.MessageReceived += OnAlgoWebSocketMessageReceived;
        _client.Connected += OnClientReconnected;
        _algoClient.Connected += OnAlgoClientReconnected;
        _client.Disconnected += OnClientDisconnected;
        _algoClient.Disconnected += OnAlgoClientDisconnected;
    }

    public override async Task StartSubscriptionsAsync(ExchangeEnvironment environment)
    {
        // Called before taking Lock, because StopSubscriptionsAsync takes the same lock itself, so
        // the two calls must not nest.
        await StopSubscriptionsAsync();

        using (await Lock.LockAsync())
        {
            lock (_loginInitializersLock)
            {
                // RunContinuationsAsynchronously keeps TrySetResult, which runs inside the socket
                // callback while _loginInitializersLock is held, from running the awaiting code
                // below inline on that thread.
                _loginInitializer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                _algoLoginInitializer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            // The completion sources already exist at this point, so a login reply that arrives
            // right after a connection opens is not lost.
            await _client.StartAsync();
            await _algoClient.StartAsync();

            var loginTask = Task.WhenAll(_loginInitializer.Task, _algoLoginInitializer.Task);
            // The 30-second delay is not cancelled when login finishes first; it simply runs out
            // unobserved.
            var completedTask = await Task.WhenAny(
                loginTask,
                Task.Delay(TimeSpan.FromSeconds(30)));

            // Reading .Result is non-blocking here because loginTask has completed. If both codes
            // are nonzero, the ordinary client's code is used, e.g. ordinary 5, algo 7 gives error
            // 5. After a throw the clients stay started, and the next Start call stops them first.
            if (completedTask != loginTask)
                ExchangeException.ThrowWithError(new ServerError(ErrorMapping.WebsocketNotOpenedCode,
                    new ErrorInfo(ErrorType.NotAvailable, false), null)
                {
                    Message = Strings.TigerX_OnRestoreConnectionsAsync_TimeoutExceed(),
                    ErrorDescription = Strings.TigerX_ExceptionErrorDescriptionCheckLogs()
                });
            else if (_loginInitializer.Task.Result != 0 ||
                _algoLoginInitializer.Task.Result != 0)
                ExchangeException.ThrowWithError(new ServerError(
                    _loginInitializer.Task.Result != 0
                        ? _loginInitializer.Task.Result
                        : _algoLoginInitializer.Task.Result,
                    new ErrorInfo(ErrorType.NotAvailable, false), null)
                {
                    Message = Strings.TigerX_OnRestoreConnectionsAsync_LoginError(),
                    ErrorDescription = Strings.TigerX_ExceptionErrorDescriptionCheckLogs()
                });
        }
    }

    public override async Task StopSubscriptionsAsync()
    {
        using (await Lock.LockAsync())
        {
            await _client.StopAsync();
            await _algoClient.StopAsync();
        }
    }

    /// <summary>
    /// Runs on the ordinary client's receive callback. The handlers called below work synchronously
    /// despite their Async suffix.
    /// </summary>
    private void OnWebSocketMessageReceived(string message)
    {
        var doc = JsonDocument.Parse(message);

        if (!doc.RootElement.TryGetProperty(SubscriptionTypeMapping.JsonType, out var eventType))
        {
            // A login reply needs both a code and a data property. Any other untyped message is
            // dropped.
            if (!doc.RootElement.TryGetProperty(CommonParameters.Code, out var codeProperty) ||
                !doc.RootElement.TryGetProperty(CommonParameters.Data, out var payloadMessage)) return;

            lock (_loginInitializersLock)
            {
                // Read under the lock so a concurrent Start cannot swap the field between the null
                // check and TrySetResult.
                var initializer = _loginInitializer;

                if (initializer == null ||
                    codeProperty.GetString() != SubscriptionTypeMapping.JsonLogin)
                {
                    return;
                }

                // GetInt32 throws if data is not a JSON number. TrySetResult ignores later login
                // replies, so the first reply after each Start fixes the result.
                initializer.TrySetResult(payloadMessage.GetInt32());
            }

            return;
        }

        // Types without a case are ignored.
        switch (eventType.GetString())
        {
            case SubscriptionTypeMapping.JsonTrades:

                OnTradeReceivedAsync(message);
                break;
            case SubscriptionTypeMapping.JsonOrders:

                OnOrderReceivedAsync(message);
                break;
            case SubscriptionTypeMapping.JsonOrdersCrossed:

                OnPositionReceivedAsync(message);
                break;
            case SubscriptionTypeMapping.JsonAccount:

                OnBalanceReceivedAsync(message);
                break;
        }
    }

    /// <summary>
    /// Same login handling as OnWebSocketMessageReceived, but it completes the algo source and
    /// routes only the two algo event types.
    /// </summary>
    private void OnAlgoWebSocketMessageReceived(string message)
    {
        var doc = JsonDocument.Parse(message);

        if (!doc.RootElement.TryGetProperty(SubscriptionTypeMapping.JsonType, out var eventType))
        {
            if (!doc.RootElement.TryGetProperty(CommonParameters.Code, out var codeProperty) ||
                !doc.RootElement.TryGetProperty(CommonParameters.Data, out var payloadMessage)) return;

            lock (_loginInitializersLock)
            {
                var initializer = _algoLoginInitializer;

                if (initializer == null ||
                    codeProperty.GetString() != SubscriptionTypeMapping.JsonLogin)
                {
                    return;
                }

                initializer.TrySetResult(payloadMessage.GetInt32());
            }

            return;
        }

        switch (eventType.GetString())
        {
            case SubscriptionTypeMapping.JsonOrdersAlgo:

                OnAlgoOrderReceivedAsync(message);
                break;
            case SubscriptionTypeMapping.JsonOrdersAlgoCrossed:

                OnSubOrderReceivedAsync(message);
                break;
        }
    }

    /// <summary>
    /// This and the next three handlers only write a log line; they do not restart the login wait
    /// or touch any collection.
    /// </summary>
    private void OnClientReconnected()
    {
        _logger.LogInformation(Strings.SubscriptionManager_IsWebsocketReconnection);
    }

    private void OnAlgoClientReconnected()
    {
        _logger.LogInformation(Strings.SubscriptionManager_IsWebsocketReconnection);
    }

    private void OnClientDisconnected()
    {
        _logger.LogInformation(Strings.SubscriptionManager_IsWebsocketReconnection);
    }

    private void OnAlgoClientDisconnected()
    {
        _logger.LogInformation(Strings.SubscriptionManager_IsWebsocketReconnection);
    }

    /// <summary>
    /// Trade fills adjust spot positions only. A pair that is not found, or that is not spot, ends
    /// the handler.
    /// </summary>
    private void OnTradeReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<TradeData>>(message, SharedSerializerOptions);

        if (updateEvent.Data == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        var pair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(updateEvent.InstrumentId);
        if (pair == null)
        {
            _logger.LogWarning(Strings.CurrencyPairIsNotFoundInTheDatabase, updateEvent.InstrumentId);
            return;
        }

        if (pair.MarketType != MarketType.Spot) return;

        // Runs on the thread pool without being awaited, so the socket callback is not held up and
        // any exception thrown in there does not reach this handler.
        _ = Task.Run(() =>
        {
            _spotPositionsService.AlterSpotPositionIfNeeded(pair, updateEvent.Data.Price, 0,
                updateEvent.Data.TradingFeeCoin,
                updateEvent.Data.TradingFee, updateEvent.Data.Side, 0, ExchangeEnvironment.TigerX);
        });
    }

    /// <summary>
    /// Unlike the other handlers, an unknown instrument here throws instead of logging a warning.
    /// </summary>
    private void OnOrderReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<OrderData>>(message, SharedSerializerOptions);

        var updateData = updateEvent.Data;

        if (updateData == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        var pair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(updateEvent.InstrumentId);
        if (pair == null)
        {
            throw new Exception(Strings.TigerX_PairIsNotFoundInsideTheDatabaseSubManager());
        }

        // Returns the tracked order or adds one. Orders belonging to another exchange are left
        // untouched.
        var orderData = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, pair);
        if (orderData == null || orderData.CurrencyPair.ExchangeType != CommonExchangeType.TigerX) return;

        // Status and fee are copied for every state before the switch. States with no case keep
        // only these changes, and no UpdateItem call is made for them.
        orderData.OrderStatus = TigerXTradeMapper.MapOrderStatus(updateData.OrderState);
        orderData.Fee = updateData.Fee;
        orderData.FeeAsset = updateData.FeeCoin;

        switch (updateData.OrderState)
        {
            case OrderState.Cancelled:

                TradeSubServiceOperationsHelper.TryRemoveOrder(orderData, pair, null, ExchangeEnvironment.TigerX);

                break;
            case OrderState.Filled:

                // The epoch milliseconds become a UTC clock time; DateTimeOffset.DateTime returns
                // it with an Unspecified kind.
                orderData.FilledTime = DateTimeOffset.FromUnixTimeMilliseconds(updateData.UpdateAt).DateTime;
                orderData.QuantityFilled = updateData.ExecutedQty;
                orderData.Price = updateData.ExecutedAvgPrice;

                TradeSubServiceOperationsHelper.TryRemoveOrder(orderData, pair, null, ExchangeEnvironment.TigerX);

                break;
            case OrderState.PartiallyFilled:

                // Partial fills read ExecutedAmount, while the Filled case reads ExecutedQty.
                orderData.QuantityFilled = updateData.ExecutedAmount;

                Orders.UpdateItem(orderData);

                break;
            case OrderState.Reject:

                // The exchange's rejection reason is shown to the user before the order is
                // dropped.
                _notificationManager.ShowNotification(Strings.NotificationError, updateData.Reason,
                    NotificationType.Error);

                TradeSubServiceOperationsHelper.TryRemoveOrder(orderData, pair, null, ExchangeEnvironment.TigerX);
                break;
            case OrderState.Expired:

                TradeSubServiceOperationsHelper.TryRemoveOrder(orderData, pair, null, ExchangeEnvironment.TigerX);
                break;
        }
    }

    private void OnAlgoOrderReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<AlgoOrderData>>(message, SharedSerializerOptions);

        var updateData = updateEvent.Data;

        if (updateData == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        var pair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(updateEvent.InstrumentId);
        if (pair == null)
        {
            _logger.LogWarning(Strings.CurrencyPairIsNotFoundInTheDatabase, updateEvent.InstrumentId);
            return;
        }

        List<Order> ordersOfState;
        // The update is treated as a take-profit/stop-loss pair only when both trigger prices are
        // present and positive; a null price fails the pattern.
        var tpSlOrderIds = updateData.TpTriggerPrice is > 0 && updateData.SlTriggerPrice is > 0;

        if (tpSlOrderIds)
        {
            ordersOfState = Orders.GetItems(pair, order => order.Id == updateData.AlgoOrderId);

            if (ordersOfState.Count == 0)
            {
                // The mapper may produce several common orders for one algo order. They are
                // re-read afterwards so the list holds the stored instances, filtered by
                // AlgoOrderId.
                var orders = TigerXTradeMapper.ToCommonOrders(pair, updateData);
                Orders.AddRange(orders);

                ordersOfState = Orders.GetItems(pair, order => order.Id == updateData.AlgoOrderId);
            }
        }
        else
        {
            var orderData = TradeSubServiceOperationsHelper.TryGetOrAddOrder(updateData, pair);
            ordersOfState = orderData != null ? [orderData] : [];
        }

        // The exchange check looks only at the first order, since every order in the list shares
        // the same pair.
        if (ordersOfState.Count == 0 || ordersOfState[0].CurrencyPair.ExchangeType != CommonExchangeType.TigerX) return;

        var status = TigerXTradeMapper.MapOrderStatus(updateData.OrderState);

        foreach (var orderData in ordersOfState) orderData.OrderStatus = status;

        switch (updateData.OrderState)
        {
            // Failed is handled like Completed: the fill time, the executed amount and the average
            // price are written to each order before all of them are removed.
            case AlgoOrderState.Failed:
            case AlgoOrderState.Completed:
                var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(updateData.UpdateAt).DateTime;

                foreach (var orderData in ordersOfState)
                {
                    orderData.FilledTime = dateTime;
                    orderData.QuantityFilled = updateData.ExecutedAmount;
                    orderData.Price = updateData.ExecutedAvgPrice;

                    Orders.UpdateItem(orderData);
                }

                TradeSubServiceOperationsHelper.TryRemoveOrders(ordersOfState, pair);
                break;

            case AlgoOrderState.Cancelled:
            case AlgoOrderState.Expired:
                TradeSubServiceOperationsHelper.TryRemoveOrders(ordersOfState, pair);
                break;
        }
    }

    /// <summary>
    /// Leverage values are cast to int, which truncates (e.g. 12.7 becomes 12), and only positive
    /// results replace the pair's values.
    /// </summary>
    private void OnPositionReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<PositionData>>(message, SharedSerializerOptions);

        var updateData = updateEvent.Data;

        if (updateData == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        var pair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(updateEvent.InstrumentId);
        if (pair == null)
        {
            _logger.LogWarning(Strings.CurrencyPairIsNotFoundInTheDatabase, updateEvent.InstrumentId);
            return;
        }

        var leverage = (int)updateData.Leverage;
        if (leverage > 0) pair.Leverage = leverage;

        var maxLeverage = (int)updateData.MaxLeverage;
        if (maxLeverage > 0) pair.MaxLeverage = maxLeverage;

        // Positions are matched by side, so each pair holds at most one tracked position per side
        // through this handler.
        var existingPosition =
            Positions.GetFirst(pair, pos => pos.Side == TigerXTradeMapper.ToCommon(updateData.PositionSide));
        // An average price of 0 marks a closed position. The last unrealized PnL becomes the
        // realized PnL, the position is removed, and price updating for the pair is stopped
        // without being awaited. If no position is tracked, nothing happens.
        if (updateData.AvgPrice == 0)
        {
            if (existingPosition != null)
            {
                existingPosition.RealizedPnl = existingPosition.UnrealizedPnl;

                TradeSubServiceOperationsHelper.TryRemovePosition(existingPosition, pair, ExchangeEnvironment.TigerX);
                PriceUpdater.StopUpdatingAsync(pair);
                return;
            }
            else if (existingPosition == null)
            {
                return;
            }
        }

        if (existingPosition == null)
        {
            // New positions are built lazily through the factory passed to AddPosition.
            TradeSubServiceOperationsHelper.AddPosition(pair,
                () => TigerXTradeMapper.ToCommon(pair, updateData));
            return;
        }

        existingPosition.Side = TigerXTradeMapper.ToCommon(updateData.PositionSide);
        existingPosition.EntryPrice = updateData.AvgPrice;
        existingPosition.Quantity = updateData.PositionQty;
        existingPosition.UnrealizedPnl = updateData.UnrealizedPnl;

        Positions.UpdateItem(existingPosition);
    }

    /// <summary>
    /// Any crossed algo sub-order event removes its parent algo order. A missing AlgoOrderId or an
    /// untracked order is ignored.
    /// </summary>
    private void OnSubOrderReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<SubOrderData>>(message, SharedSerializerOptions);

        var updateData = updateEvent.Data;

        if (updateData == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        var pair = ExchangeInfoService.GetCurrencyPairFromTigerXSymbol(updateEvent.InstrumentId);
        if (pair == null)
        {
            _logger.LogWarning(Strings.CurrencyPairIsNotFoundInTheDatabase, updateEvent.InstrumentId);
            return;
        }

        var algoOrderId = updateData.AlgoOrderId;
        if (algoOrderId == null) return;

        var orderData = Orders.GetFirst(pair, order => order.Id == algoOrderId);
        if (orderData == null) return;

        TradeSubServiceOperationsHelper.TryRemoveOrder(orderData, pair, null, ExchangeEnvironment.TigerX);
    }

    private void OnBalanceReceivedAsync(string message)
    {
        var updateEvent =
            JsonSerializer.Deserialize<TigerXWebSocketResult<List<AssetData>>>(message, SharedSerializerOptions);

        var updateData = updateEvent.Data;

        if (updateData == null)
        {
            _logger.LogWarning(Strings.UpdateEventDataIsNull, updateEvent);
            return;
        }

        foreach (var assetData in updateData)
        {
            // Every balance is keyed with the Unknown account type, so each coin maps to one
            // TigerX asset entry.
            var assetKey = new AssetKey(CommonExchangeType.TigerX, CommonAccountType.Unknown, assetData.Coin);

            // Debt is subtracted from both figures, e.g. balance 10, available 7, debt 2.5 gives a
            // wallet balance of 7.5 and an available balance of 4.5.
            Assets.AddOrUpdate(assetKey,
                _ => new Asset
                {
                    ExchangeType = CommonExchangeType.TigerX,
                    AccountType = assetKey.AccountType,
                    AssetName = assetKey.AssetName,
                    WalletBalance = assetData.Balance - assetData.Debt,
                    AvailableBalance = assetData.Available - assetData.Debt,
                },
                (_, asset) =>
                {
                    // The existing asset is changed in place and returned, so anything holding
                    // that instance sees the new balances.
                    asset.WalletBalance = assetData.Balance - assetData.Debt;
                    asset.AvailableBalance = assetData.Available - assetData.Debt;

                    return asset;
                }
            );
        }
    }
}
