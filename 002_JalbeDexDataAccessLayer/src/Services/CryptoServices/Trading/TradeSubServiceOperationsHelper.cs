/*
 * Keeps a local, per-pair collection of orders and positions in step with exchange REST responses
 * and websocket updates. When a position opens or closes it places automatic stop-loss,
 * take-profit and cascade orders, plays sounds, records history and updates profit and fee totals.
 * The many public TryGetOrAddOrder overloads either only measure outgoing connectivity for a REST
 * result, or pick an order id plus a mapping delegate and pass them to the private
 * TryGetOrAddOrder(string, ...). That method looks the order up or adds it, and drops any id
 * recorded as locally deleted. Adding and removing orders and positions all take one SemaphoreSlim
 * per exchange type. Position change events debounce auto dollar stop-loss recreation through
 * per-pair cancellation tokens.
 */
using Binance.Net.Objects.Models.Futures.Socket;
using Binance.Net.Objects.Models.Spot.Socket;
using Bitget.Net.Objects.Models.V2;
using Bybit.Net.Objects.Models.V5;
using CryptoExchange.Net.Objects;
using OKX.Net.Objects.Trade;
using Kucoin.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Mexc.Net.Objects.Models;
using Mexc.Net.Objects.Models.Spot;
using Mexc.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using Binance.Net.Objects.Models.Futures;
using GateIo.Net.Objects.Models;
using Aster.Net.Objects.Models;
using BloFin.Net.Objects.Models;
using HyperLiquid.Net.Objects.Models;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;
using JalbeDex.ApplicationCore.Utilities.Mappings.TigerXMap;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX;
using JalbeDex.ApplicationCore.Primitives.Responses.TigerX.WS;
using JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;

public sealed class TradeSubServiceOperationsHelper
{
    private readonly AppConfiguration _config;
    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly SpotPositionsService _spotPositionsService;
    private readonly ExchangeConnectivityService _exchangeConnectivityService;
    private readonly IHandlingNotificationManager _notificationManager;
    /// <summary>
    /// Resolved through the Lazy wrapper, so the TradeService instance is first created or fetched
    /// on the first access from any method here, not in the constructor.
    /// </summary>
    private TradeService TradeService => _tradeService.Value;

    private readonly Lazy<TradeService> _tradeService;
    private readonly OrderHistoryService _orderHistoryService;
    private readonly PositionHistoryService _positionHistoryService;
    private readonly PriceUpdater _priceUpdater;
    /// <summary>
    /// Holds at most one pending debounced auto-SL recreation per pair. OnPositionPropertyChanged
    /// cancels and replaces the entry on each Quantity or EntryPrice change, and TryRemovePosition
    /// cancels and removes it.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, CancellationTokenSource> _cancelPositionAutoSlMonitorBehindStopTokenSources = new();
    /// <summary>
    /// The position's RealizedPnl at the moment AddPosition ran. Auto dollar SL subtracts it from
    /// the live RealizedPnl, so only PnL realized after the position opened changes the SL
    /// distance. For example, 12 stored at open and 9 now gives -3.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, decimal> _currencyPairCumulativeRealizedPnl = new();
    private readonly ILogger<TradeSubServiceOperationsHelper> _logger;

    /// <summary>
    /// Ids of orders removed locally, kept per exchange type. The private TryGetOrAddOrder returns
    /// null for any id in this set, so later REST or stream updates for a removed order are
    /// ignored. Lookups are per exchange, not per pair.
    /// </summary>
    private readonly Dictionary<CommonExchangeType, HashSet<string>> _deletedOrderIds;
    /// <summary>
    /// One semaphore with an initial count of 1 per exchange type. All order and position
    /// add/remove paths on the same exchange are serialized across every pair. SemaphoreSlim is not
    /// reentrant, so a method that already holds it must not call another locking method here for
    /// the same exchange, or it blocks forever.
    /// </summary>
    private readonly Dictionary<CommonExchangeType, SemaphoreSlim> _operationLocks;

    private readonly TradingCollection<Order> _orders;
    private readonly TradingCollection<Position> _positions;

    private readonly ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>> _positionOrders;
    private readonly AssetCollection _assets;
    private readonly CumulativeAsset _cumulativeAsset;

    /// <summary>
    /// Quiet period in milliseconds after the last Quantity or EntryPrice change before the auto
    /// dollar SL is recreated.
    /// </summary>
    private const int PositionSlAutoRecreateGuardDelayMs = 500;

    /// <summary>
    /// Takes the order, position, asset, per-pair order and cumulative-asset collections from the
    /// shared container by deconstruction. They are the same instances other services hold, not
    /// copies.
    /// </summary>
    public TradeSubServiceOperationsHelper(AppConfiguration appConfiguration,
        ExchangeInfoService exchangeInfoService,
        SpotPositionsService spotPositionsService,
        OrderHistoryService orderHistoryService,
        PositionHistoryService positionHistoryService,
        Lazy<TradeService> tradeService,
        PriceUpdater priceUpdater,
        TradingInformationContainer tradingInformationContainer,
        ExchangeConnectivityService exchangeConnectivityService,
        IHandlingNotificationManager notificationManager,
        ILogger<TradeSubServiceOperationsHelper> logger)
    {
        (_orders, _positions, _assets, _positionOrders, _cumulativeAsset) = tradingInformationContainer;

        _config = appConfiguration;
        _exchangeInfoService = exchangeInfoService;
        _spotPositionsService = spotPositionsService;
        _exchangeConnectivityService = exchangeConnectivityService;
        _orderHistoryService = orderHistoryService;
        _positionHistoryService = positionHistoryService;
        _tradeService = tradeService;
        _priceUpdater = priceUpdater;
        _notificationManager = notificationManager;
        _logger = logger;


        // Building both dictionaries from every enum value means indexing by any
        // CommonExchangeType never throws KeyNotFoundException, and no entry is added later.
        var exchangeTypes = Enum.GetValues<CommonExchangeType>();
        // Here, we have to insert all exchanges in order to avoid referencing error
        _deletedOrderIds = exchangeTypes.ToDictionary(x => x, _ => new HashSet<string>());
        // Count 1 makes each semaphore a mutual-exclusion lock; Wait blocks the calling thread
        // rather than awaiting.
        _operationLocks = exchangeTypes.ToDictionary(x => x, _ => new SemaphoreSlim(1));
    }

    /// <summary>
    /// Binance spot placement: connectivity is measured only when the response carries WorkingTime.
    /// The result is always null, so no local order comes from this response.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BinancePlacedOrder> response, CurrencyPair currencyPair)
    {
        // It only works with spot
        if (response.Data.WorkingTime is not null)
        {
            _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);
        }

        return default;
    }

    /// <summary>
    /// Stream overloads like this one convert the exchange id to a string and pass a deferred
    /// mapper; the mapper runs only if no order with that id exists on the pair and the id is not
    /// in the deleted set.
    /// </summary>
    public Order? TryGetOrAddOrder(BinanceStreamOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Futures REST results are both measured and added, so the caller gets the local order
    /// straight from the placement response.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BinanceUsdFuturesOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return TryGetOrAddOrder(response.Data.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, response.Data));
    }

    /// <summary>
    /// Same as the futures order overload but for conditional orders; the local order id is the
    /// conditional order's own Id.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BinanceFuturesConditionalOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return TryGetOrAddOrder(response.Data.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, response.Data));
    }

    public Order? TryGetOrAddOrder(BinanceFuturesStreamOrderUpdateData update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    public Order? TryGetOrAddOrder(BinanceAlgoOrderUpdateOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Non-generic results carry no order data, so only connectivity is measured and null is
    /// returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// Bybit placement returns only an id, so only connectivity is measured and null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BybitOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// Bybit updates already carry a string id, so it is used without conversion.
    /// </summary>
    public Order? TryGetOrAddOrder(BybitOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// OKX placement result is only measured; the result is always null.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<OKXOrderPlaceResponse> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// An OKX update without an OrderId cannot be matched to a local order, so it is dropped with
    /// null.
    /// </summary>
    public Order? TryGetOrAddOrder(OKXOrderUpdate update, CurrencyPair currencyPair)
    {
        if (!update.OrderId.HasValue)
        {
            return null;
        }
        // The id string is computed once and passed to both the lookup and the mapper, so the
        // stored order's Id matches the lookup key exactly.
        var updateId = update.OrderId.Value.ToString();

        return TryGetOrAddOrder(updateId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update, updateId));
    }

    /// <summary>
    /// OKX algo placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<OKXAlgoOrderResponse> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// Only conditional OKX algo orders with an AlgoId are tracked, keyed by AlgoId. Other algo
    /// types and id-less updates return null.
    /// </summary>
    public Order? TryGetOrAddOrder(OKXAlgoOrderUpdate update, CurrencyPair currencyPair)
    {
        if (update.OrderType != OKX.Net.Enums.AlgoOrderType.Conditional) return null;
        if (update.AlgoId == null) return null;
        var id = update.AlgoId;
        return TryGetOrAddOrder(id, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Kucoin placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<KucoinOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// Kucoin new-order and order updates are both keyed by OrderId, so the two message kinds
    /// resolve to the same local order.
    /// </summary>
    public Order? TryGetOrAddOrder(KucoinStreamOrderNewUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    public Order? TryGetOrAddOrder(KucoinStreamOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Kucoin futures updates are keyed by OrderId.
    /// </summary>
    public Order? TryGetOrAddOrder(KucoinStreamFuturesOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }
    /// <summary>
    /// Kucoin futures stop-order updates use Id instead of OrderId as the key.
    /// </summary>
    public Order? TryGetOrAddOrder(KucoinStreamFuturesStopOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Gate id result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<GateIoId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }
    /// <summary>
    /// Gate perpetual placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<GateIoPerpOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }
    /// <summary>
    /// A Gate spot REST order is measured and then added only when AveragePrice has a value;
    /// without it only connectivity is recorded and null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<GateIoOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        if (response.Data.AveragePrice.HasValue)
            return TryGetOrAddOrder(response.Data.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, response.Data));
        return default;
    }

    /// <summary>
    /// Gate spot order update keyed by its string Id.
    /// </summary>
    public Order? TryGetOrAddOrder(GateIoOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Gate perpetual order update keyed by its numeric Id converted to a string.
    /// </summary>
    public Order? TryGetOrAddOrder(GateIoPerpOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Gate perpetual trigger order keyed by Id; the result of ToString is marked non-null with the
    /// null-forgiving operator.
    /// </summary>
    public Order? TryGetOrAddOrder(GateIoPerpTriggerOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString()!, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }
    /// <summary>
    /// Gate spot trigger order update keyed by its Id.
    /// </summary>
    public Order? TryGetOrAddOrder(GateIoTriggerOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Gate perpetual trigger update keyed by Id converted to a string.
    /// </summary>
    public Order? TryGetOrAddOrder(GateIoPerpTriggerOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Bitget placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BitgetOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// The Bitget overloads for spot, futures, trigger and futures trigger updates all key by
    /// OrderId and map through BitgetTradeMapper.
    /// </summary>
    public Order? TryGetOrAddOrder(BitgetOrderUpdate response, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(response.OrderId, currencyPair, () => BitgetTradeMapper.ToCommon(currencyPair, response));
    }

    public Order? TryGetOrAddOrder(BitgetFuturesOrderUpdate response, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(response.OrderId, currencyPair, () => BitgetTradeMapper.ToCommon(currencyPair, response));
    }

    public Order? TryGetOrAddOrder(BitgetTriggerOrderUpdate response, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(response.OrderId, currencyPair, () => BitgetTradeMapper.ToCommon(currencyPair, response));
    }

    public Order? TryGetOrAddOrder(BitgetFuturesTriggerOrderUpdate response, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(response.OrderId, currencyPair, () => BitgetTradeMapper.ToCommon(currencyPair, response));
    }

    /// <summary>
    /// TigerX results: on failure an error notification is shown, false is returned and nothing is
    /// measured. On success connectivity is measured from RequestDuration and true is returned.
    /// </summary>
    public bool ShowErrorOrMeasureOutput<T>(TigerXResult<T> response, CurrencyPair currencyPair)
    {
        if (!response.Success)
        {
            var error = response.ToError(nameof(ShowErrorOrMeasureOutput));
            _notificationManager.ShowNotification(error, error.ErrorDescription, NotificationType.Error);

            return false;
        }

        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response.RequestDuration);

        return true;
    }

    /// <summary>
    /// TigerX order messages are keyed by OrderId and mapped with TigerXTradeMapper.
    /// </summary>
    public Order? TryGetOrAddOrder(OrderData message, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(message.OrderId, currencyPair, () => TigerXTradeMapper.ToCommon(currencyPair, message));
    }

    /// <summary>
    /// TigerX algo messages are keyed by AlgoOrderId, a different id space from plain orders on the
    /// same pair.
    /// </summary>
    public Order? TryGetOrAddOrder(AlgoOrderData message, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(message.AlgoOrderId, currencyPair, () => TigerXTradeMapper.ToCommon(currencyPair, message));
    }

    /// <summary>
    /// This MEXC spot REST overload adds the order without measuring connectivity.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<MexcOrder> response, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(response.Data.OrderId, currencyPair, () => MexcTradeMapper.ToCommon(currencyPair, response.Data));
    }

    public Order? TryGetOrAddOrder(MexcUserOrderUpdate update, CurrencyPair currencyPair)
    {
        // Falls back to ClientOrderId when OrderId is null, so the key can be the client id for
        // such updates.
        var orderId = update.OrderId ?? update.ClientOrderId;
        return TryGetOrAddOrder(orderId, currencyPair, () => MexcTradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// MEXC futures placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<MexcFuturesOrderResult> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// A result carrying only a long is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<long> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }

    /// <summary>
    /// MEXC futures order keyed by OrderId converted to a string.
    /// </summary>
    public Order? TryGetOrAddOrder(MexcFuturesOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId.ToString(), currencyPair, () => MexcTradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// MEXC stop order keyed by Id converted to a string.
    /// </summary>
    public Order? TryGetOrAddOrder(MexcStopOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => MexcTradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// The caller supplies the id and the position side, because both are passed to the mapper
    /// rather than read here.
    /// </summary>
    public Order? TryGetOrAddOrder(string id, MexcTpSlOrder update, CurrencyPair currencyPair, CommonPositionSide positionSide)
    {
        return TryGetOrAddOrder(id, currencyPair, () => MexcTradeMapper.ToCommon(id, currencyPair, update, positionSide));
    }

    /// <summary>
    /// Aster futures REST orders are measured and then added, keyed by Id.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<AsterOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return TryGetOrAddOrder(response.Data.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, response.Data));
    }

    /// <summary>
    /// Aster futures stream updates are keyed by OrderId, which must match the Id used by the REST
    /// overload for the two to meet.
    /// </summary>
    public Order? TryGetOrAddOrder(AsterOrderUpdateData update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Aster spot REST orders are measured and then added, keyed by Id.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<AsterSpotOrder> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return TryGetOrAddOrder(response.Data.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, response.Data));
    }

    /// <summary>
    /// Aster spot stream updates are keyed by Id.
    /// </summary>
    public Order? TryGetOrAddOrder(AsterSpotOrderUpdate update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.Id.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// BloFin placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BloFinOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        return default;
    }


    /// <summary>
    /// BloFin TP/SL placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BloFinTpSlOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);
        return default;
    }

    /// <summary>
    /// BloFin algo placement result is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<BloFinAlgoOrderId> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);
        return default;
    }

    /// <summary>
    /// BloFin order update keyed by OrderId.
    /// </summary>
    public Order? TryGetOrAddOrder(BloFinOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Uses AlgoOrderId unless it is null or empty, otherwise TpslOrderId, so algo and TP/SL
    /// updates share one key slot per order.
    /// </summary>
    public Order? TryGetOrAddOrder(BloFinAlgoOrderUpdate update, CurrencyPair currencyPair)
    {
        var id = !string.IsNullOrEmpty(update.AlgoOrderId) ? update.AlgoOrderId : update.TpslOrderId;

        return TryGetOrAddOrder(id, currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// HyperLiquid result without order context is only measured; null is returned.
    /// </summary>
    public Order? TryGetOrAddOrder(WebCallResult<HyperLiquidOrderResult> response, CurrencyPair currencyPair)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);
        return default;
    }

    /// <summary>
    /// Builds the local HyperLiquid order from the request's own parameters, because the result is
    /// read only for OrderId and FilledQuantity. It returns null when the result has no data or an
    /// OrderId of 0. It also returns null when the id is in the deleted set.
    /// </summary>
    public Order? TryGetOrAddHyperLiquidPlacedOrder(
        WebCallResult<HyperLiquidOrderResult> response,
        CurrencyPair currencyPair,
        CommonOrderType orderType,
        TradingOperationType side,
        decimal price,
        decimal quantity,
        bool reduceOnly)
    {
        _exchangeConnectivityService.MeasureOutgoingConnectivityFor(currencyPair, response);

        var data = response.Data;
        if (data == null || data.OrderId == 0)
        {
            return null;
        }

        // The factory runs only if the id is new; a new order starts Active with FilledQuantity
        // defaulting to 0 when the result has none.
        var order = TryGetOrAddOrder(data.OrderId.ToString(), currencyPair, () => new Order
        {
            CurrencyPair = currencyPair,
            Id = data.OrderId.ToString(),
            OrderStatus = CommonOrderStatus.Active,
            Type = orderType,
            Side = side,
            Price = price,
            Quantity = quantity,
            QuantityFilled = data.FilledQuantity ?? 0,
            ReduceOnly = reduceOnly,
            State = LocalOrderState.Default
        });

        // When the order already existed, for example added first from a stream update, Type, Side
        // and ReduceOnly are overwritten with the requested values. Each is assigned only when it
        // differs. Price and Quantity keep the stored values.
        if (order is not null)
        {
            if (order.Type != orderType)
            {
                order.Type = orderType;
            }

            if (order.Side != side)
            {
                order.Side = side;
            }

            if (order.ReduceOnly != reduceOnly)
            {
                order.ReduceOnly = reduceOnly;
            }
        }

        return order;
    }

    public Order? TryGetOrAddOrder(HyperLiquidOpenOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    public Order? TryGetOrAddOrder(HyperLiquidOrder update, CurrencyPair currencyPair)
    {
        return TryGetOrAddOrder(update.OrderId.ToString(), currencyPair, () => TradeMapper.ToCommon(currencyPair, update));
    }

    /// <summary>
    /// Opens a local position under the exchange lock. It maps it, stores it, starts price updates,
    /// clears that pair's closed-position history and snapshots RealizedPnl before placing auto
    /// SL/TP. Taking the snapshot first makes the dollar-SL calculation see 0 PnL realized since
    /// open. It then places cascade orders, subscribes both change handlers and plays the opened
    /// sound.
    /// </summary>
    public Position AddPosition(CurrencyPair currencyPair, Func<Position> mapFromExchangePosition)
    {
        // locking is required to avoid one position overwrites the second position execution
        _operationLocks[currencyPair.ExchangeType].Wait();
        try
        {
            var localPosition = mapFromExchangePosition();

            _positions.AddItem(localPosition);

            _priceUpdater.BeginUpdatingAsync(currencyPair);

            // Clear position history for new position
            ClearPositionsHistory(currencyPair);
            _currencyPairCumulativeRealizedPnl[currencyPair] = localPosition.RealizedPnl;

            TryPlaceAutoSlTpForFreshPosition(localPosition);
            NotifyPositionFilled(localPosition);
            // Handlers are attached only after the initial SL/TP and cascade placement.
            // TryRemovePosition detaches both.
            localPosition.PropertyChanged += OnPositionPropertyChanged;
            localPosition.PropertyChanged += OnPositionPropertyChangedForFillSound;
            _notificationManager.PlaySound(SoundType.PositionOpened);

            return localPosition;
        }
        finally
        {
            _operationLocks[currencyPair.ExchangeType].Release();
        }
    }

    /// <summary>
    /// Stop-loss and take-profit prices around a target price at the configured auto SL/TP
    /// percents: below/above the target for a long (or no position), mirrored for a short.
    /// </summary>
    public (decimal StopLoss, decimal TakeProfit) CalculateTpSlPrice(CurrencyPair currencyPair, decimal targetPrice, bool shouldReopen)
    {
        // Example: target 100, AutoSlRangePercent 2, AutoTpRangePercent 4 gives offsets 2 and 4,
        // so (98, 104) for a long or no open position and (102, 96) for a short.
        var configModel = _config.OrderBookGenericConfiguration;
        var slOffset = configModel.AutoSlRangePercent * targetPrice / 100;
        var tpOffset = configModel.AutoTpRangePercent * targetPrice / 100;

        return _positions.GetFirst(currencyPair)?.RealPositionSide == RealPositionSide.Short
            ? (targetPrice + slOffset, targetPrice - tpOffset)
            : (targetPrice - slOffset, targetPrice + tpOffset);
    }

    /// <summary>
    /// Computes auto TP and SL trigger prices for a position and places them through TradeService.
    /// It skips a side when an existing TP or SL on the pair already sits beyond entry.
    /// forceSlTpPlacement bypasses only the existing-SL check, not the TP one. It returns early
    /// when no SL mode and no TP mode is enabled, when quantity is zero, or when the side is
    /// unknown.
    /// </summary>
    private void TryPlaceAutoSlTpForFreshPosition(Position localPosition, bool forceSlTpPlacement = false)
    {
        var config = _config;
        var configModel = config.OrderBookGenericConfiguration;

        // SL automation counts as enabled when either the percent SL or the dollar SL option is
        // on.
        var slAutomationEnabled = configModel.UseAutoSl || configModel.UseAutoDollarSl;
        if (!slAutomationEnabled && !configModel.UseAutoTp)
        {
            return;
        }

        var currencyPair = localPosition.CurrencyPair;
        if (localPosition.Quantity == 0m)
        {
            return;
        }

        var entryPrice = localPosition.EntryPrice;

        decimal? autoTpLimitValueActual = null;
        decimal? autoSlLimitValueActual = null;

        var tpAutomationEnabled = configModel.UseAutoTp;
        var slAllowedForSide = slAutomationEnabled;

        // Takes the first TP-market and SL-market orders on the pair regardless of their side.
        // Only their Price relative to entry decides whether automation is suppressed.
        var opposingTakeProfitOrder = _orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.TakeProfitMarket);
        var opposingStopLossOrder = _orders.GetFirst(currencyPair, x => x.Type == CommonOrderType.StopLossMarket);

        // A dollar SL takes precedence over a percent SL. When it cannot be computed,
        // slAllowedForSide becomes false, so no SL is placed even if percent SL is also enabled.
        if (configModel.UseAutoDollarSl)
        {
            // A pair without a snapshot defaults to the position's own RealizedPnl, which makes
            // positionRealizedPnl 0.
            var cumulativeRealizedPnl = _currencyPairCumulativeRealizedPnl.GetValueOrDefault(currencyPair, localPosition.RealizedPnl);
            var positionRealizedPnl = localPosition.RealizedPnl - cumulativeRealizedPnl;
            autoSlLimitValueActual = GetAutoDollarSlLimitValue(localPosition, configModel.AutoDollarSlAmount, positionRealizedPnl);
            if (!autoSlLimitValueActual.HasValue)
            {
                _logger.LogWarning(
                    "Skipping initial auto dollar SL placement for {MarketSymbol}. TargetLossUsdt={TargetLossUsdt}, Quantity={Quantity}, Entry={Entry}, PositionRealizedPnl={PositionRealizedPnl}",
                    currencyPair.Symbol,
                    configModel.AutoDollarSlAmount,
                    localPosition.Quantity,
                    entryPrice,
                    positionRealizedPnl);
                slAllowedForSide = false;
            }
        }

        switch (localPosition.RealPositionSide)
        {
            case RealPositionSide.Long:
                // Long example: entry 200 with AutoTpRangePercent 5 gives TP 210. With
                // AutoSlRangePercent 2 and no dollar SL value, the SL is 196.
                autoTpLimitValueActual = entryPrice + configModel.AutoTpRangePercent * entryPrice / 100;
                if (!autoSlLimitValueActual.HasValue && configModel.UseAutoSl)
                {
                    autoSlLimitValueActual = entryPrice - configModel.AutoSlRangePercent * entryPrice / 100;
                }

                // On a long, an existing TP above entry suppresses the auto TP, and an existing SL
                // below entry suppresses the auto SL unless forced.
                if (opposingTakeProfitOrder is not null && opposingTakeProfitOrder.Price > entryPrice)
                {
                    tpAutomationEnabled = false;
                }

                if (!forceSlTpPlacement && opposingStopLossOrder is not null && opposingStopLossOrder.Price < entryPrice)
                {
                    slAllowedForSide = false;
                }
                break;
            case RealPositionSide.Short:
                // Short mirrors the long case: TP below entry, SL above. Existing orders on those
                // sides suppress automation the same way.
                autoTpLimitValueActual = entryPrice - configModel.AutoTpRangePercent * entryPrice / 100;
                if (!autoSlLimitValueActual.HasValue && configModel.UseAutoSl)
                {
                    autoSlLimitValueActual = entryPrice + configModel.AutoSlRangePercent * entryPrice / 100;
                }

                if (opposingTakeProfitOrder is not null && opposingTakeProfitOrder.Price < entryPrice)
                {
                    tpAutomationEnabled = false;
                }

                if (!forceSlTpPlacement && opposingStopLossOrder is not null && opposingStopLossOrder.Price > entryPrice)
                {
                    slAllowedForSide = false;
                }
                break;
            default:
                _logger.LogWarning("Unknown position side {RealPositionSide}, skipping automatic SL/TP placement", localPosition.RealPositionSide);
                return;
        }

        // Guarantees that whenever slAllowedForSide is true an SL value exists, which the later
        // Value reads on the SL rely on.
        if (slAllowedForSide && !autoSlLimitValueActual.HasValue)
        {
            slAllowedForSide = false;
        }

        if (autoSlLimitValueActual.HasValue)
        {
            // Both prices are rounded to the decimals derived from the pair's tick size.
            // Math.Round on decimal defaults to banker's rounding, so an exact midpoint goes to
            // the even digit.
            autoSlLimitValueActual = Math.Round(
                autoSlLimitValueActual.Value,
                TradeUtilities.GetPrecisionFraction(currencyPair.TickSize));
        }

        if (autoTpLimitValueActual.HasValue)
        {
            autoTpLimitValueActual = Math.Round(
                autoTpLimitValueActual.Value,
                TradeUtilities.GetPrecisionFraction(currencyPair.TickSize));
        }

        bool placeSlTp;

        // Spot with both SL and TP allowed uses one combined call; futures on TigerX or CryptoCom
        // with both allowed use PlaceStopLossAndTakeProfit. Every other case, including only one
        // of SL or TP enabled, falls through to separate calls below. In those separate calls the
        // TP is placed before the SL.
        if (currencyPair.MarketType == MarketType.Spot &&
            slAllowedForSide && tpAutomationEnabled)
        {
            TradeService.PlaceStopLossTakeProfit(currencyPair,
                autoSlLimitValueActual!.Value,
                autoTpLimitValueActual!.Value,
                entryPrice,
                true);

            placeSlTp = false;
        }
        else if (currencyPair.MarketType == MarketType.Futures &&
                 (TradeService.IsTigerX(currencyPair) || currencyPair.ExchangeType == CommonExchangeType.CryptoCom) &&
                 slAllowedForSide && tpAutomationEnabled)
        {
            TradeService.PlaceStopLossAndTakeProfit(currencyPair,
                autoSlLimitValueActual!.Value,
                autoTpLimitValueActual!.Value,
                entryPrice,
                entryPrice);
            placeSlTp = false;
        }
        else
        {
            placeSlTp = true;
        }

        if (tpAutomationEnabled && placeSlTp)
        {
            // Separate TP placement: the TP price is the trigger and entry is passed for the two
            // remaining price arguments.
            TradeService.PlaceStopLossTakeProfit(
                currencyPair,
                autoTpLimitValueActual!.Value,
                entryPrice,
                entryPrice,
                true);
        }

        if (slAllowedForSide && placeSlTp)
        {
            // Separate SL placement, with the same argument pattern as the TP call above.
            TradeService.PlaceStopLossTakeProfit(
                currencyPair,
                autoSlLimitValueActual!.Value,
                entryPrice,
                entryPrice,
                true);
        }
    }

    /// <summary>
    /// Places one cascade limit order per configured item for a freshly opened position when
    /// cascade orders are enabled. Items with a non-positive percent, a negative distance or a
    /// computed price at or below zero are skipped. A distance of 0 places the order at the entry
    /// price.
    /// </summary>
    private void NotifyPositionFilled(Position localPosition)
    {
        var dcaConfiguration = _config.OrderBookGenericConfiguration;
        if (!dcaConfiguration.UseAutoCascadeOrders)
        {
            return;
        }

        var level1Items = dcaConfiguration.AutoCascadeOrderConfigurationModels;
        if (level1Items.Count == 0)
        {
            return;
        }

        var currencyPair = localPosition.CurrencyPair;

        var positionQuantityAbs = Math.Abs(localPosition.Quantity);
        if (positionQuantityAbs <= 0)
        {
            return;
        }

        var avgPrice = localPosition.EntryPrice;
        if (avgPrice <= 0)
        {
            return;
        }

        TradingOperationType dcaOrderSide;
        int distanceVectorSign;
        // A long adds Buy orders above entry (sign +1) and a short adds Sell orders below entry
        // (sign -1). Any other side logs and places nothing.
        switch (localPosition.RealPositionSide)
        {
            case RealPositionSide.Long:
                dcaOrderSide = TradingOperationType.Buy;
                distanceVectorSign = +1;
                break;
            case RealPositionSide.Short:
                dcaOrderSide = TradingOperationType.Sell;
                distanceVectorSign = -1;
                break;
            default:
                _logger.LogWarning("Unknown position side {RealPositionSide}, skipping DCA placement", localPosition.RealPositionSide);
                return;
        }

        var precision = TradeUtilities.GetPrecisionFraction(currencyPair.TickSize);

        foreach (var item in level1Items!)
        {
            var quantityPercent = item.QuantityPercent;
            var distance = item.Distance;

            if (quantityPercent <= 0 || distance < 0)
            {
                continue;
            }

            // Quantity is a percent of the absolute position size; for example, position 0.5 with
            // QuantityPercent 20 gives 0.1.
            var orderQty = positionQuantityAbs * quantityPercent / 100m;
            if (orderQty <= 0)
            {
                continue;
            }

            // Example: avg 100, distance 3 gives 103 for a long and 97 for a short. A short with
            // distance 100 or more yields a price of 0 or below and is skipped.
            var price = avgPrice + distanceVectorSign * avgPrice * distance / 100m;
            if (price <= 0)
            {
                continue;
            }

            price = Math.Round(price, precision);

            TradeService.PlaceOrder(
                currencyPair,
                TradingUnitType.Lot,
                dcaOrderSide,
                orderQty,
                price,
                avgPrice,
                true,
                false);
        }
    }

    /// <summary>
    /// Converts a target dollar loss into an SL trigger price. It adds PnL realized since the
    /// position opened to the allowance and spreads the result over the absolute quantity. It
    /// returns null for zero quantity, a non-positive target, a realized loss that already uses up
    /// the target, or an SL price at or below zero.
    /// </summary>
    private static decimal? GetAutoDollarSlLimitValue(
        Position localPosition,
        decimal targetLossUsdt,
        decimal positionRealizedPnl)
    {
        var positionQuantityAbs = Math.Abs(localPosition.Quantity);
        if (positionQuantityAbs <= 0 || targetLossUsdt <= 0)
        {
            return null;
        }

        // Example: target 50, positionRealizedPnl -10 gives 40; a realized profit of 10 would
        // instead give 60.
        var netLongLoss = targetLossUsdt + positionRealizedPnl;
        if (netLongLoss <= 0)
        {
            return null;
        }

        // Continuing: 40 over quantity 2 is 20 per unit, so entry 1000 gives SL 980 for a long and
        // 1020 for any other side.
        var exactRoundTripLoss = netLongLoss / positionQuantityAbs;
        var slLimitValueActual = localPosition.RealPositionSide == RealPositionSide.Long
            ? localPosition.EntryPrice - exactRoundTripLoss
            : localPosition.EntryPrice + exactRoundTripLoss;

        return slLimitValueActual > 0 ? slLimitValueActual : null;
    }

    /// <summary>
    /// Debounces auto dollar SL recreation on Quantity or EntryPrice changes of an open, non-zero
    /// position. Each change cancels the pending run for the pair and schedules a new one after
    /// PositionSlAutoRecreateGuardDelayMs. For example, three updates 100 ms apart lead to a single
    /// recreation 500 ms after the last one.
    /// </summary>
    private void OnPositionPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (sender is not Position localPosition)
        {
            return;
        }

        if (args.PropertyName != nameof(Position.Quantity) &&
            args.PropertyName != nameof(Position.EntryPrice))
        {
            return;
        }

        if (localPosition.IsClosed || localPosition.Quantity == 0m)
        {
            return;
        }

        if (!_config.OrderBookGenericConfiguration.UseAutoDollarSl)
        {
            return;
        }

        var newTokenSource = new CancellationTokenSource();
        // A new pair gets the fresh source; an existing one is cancelled and disposed and then
        // replaced, so only the latest scheduled run can pass its delay.
        _cancelPositionAutoSlMonitorBehindStopTokenSources.AddOrUpdate(
            localPosition.CurrencyPair,
            newTokenSource,
            (_, previousTokenSource) =>
            {
                previousTokenSource.Cancel();
                previousTokenSource.Dispose();
                return newTokenSource;
            });

        var cancellationToken = newTokenSource.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // A cancelled delay throws TaskCanceledException, which is caught below and ends
                // the run quietly.
                await Task.Delay(PositionSlAutoRecreateGuardDelayMs, cancellationToken);

                // Rechecked after the delay in case cancellation arrived right as the delay
                // completed.
                if (!cancellationToken.IsCancellationRequested)
                {
                    await EnsureAutoStopLossTakeProfitAsync(localPosition);
                }
            }
            catch (TaskCanceledException)
            {
                // expected on rapid quantity updates
            }
            catch (Exception exception)
            {
                // Other failures are logged only; the fire-and-forget task is never awaited, so
                // nothing reaches the caller.
                _logger.LogError(exception, "Failed to compute position SL/TP for {MarketSymbol}", localPosition.CurrencyPair.Symbol);
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Closes a local position under the exchange lock. It detaches handlers, stops pending auto-SL
    /// work, drops the PnL snapshot, cancels trailing stops and optionally all pair orders. It then
    /// marks the position closed, sets closing price and time, records history, removes it, plays a
    /// sound and adds PnL to profit totals for the listed exchanges. A null position is ignored.
    /// </summary>
    public void TryRemovePosition(Position localPosition, CurrencyPair currencyPair,
        ExchangeEnvironment? exchangeEnvironment = default)
    {
        if (localPosition is null)
        {
            return;
        }

        // locking is required to avoid one position overwrites the second position execution
        _operationLocks[currencyPair.ExchangeType].Wait();
        try
        {
            // Detaching first keeps later property updates on this object from triggering SL
            // recreation or fill sounds after close.
            localPosition.PropertyChanged -= OnPositionPropertyChanged;
            localPosition.PropertyChanged -= OnPositionPropertyChangedForFillSound;

            // Stop any auto-computing TP/SL
            if (_cancelPositionAutoSlMonitorBehindStopTokenSources.TryRemove(currencyPair, out var tokenSource))
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
            }

            _currencyPairCumulativeRealizedPnl.TryRemove(currencyPair, out _);

            TradeService.CancelTrailingStopOrders(currencyPair);

            if (_config.OrderBookGenericConfiguration.CancelOrdersAfterPositionClose)
            {
                TradeService.CancelOrders(currencyPair);
            }

            localPosition.IsClosed = true;
            // When cross = true, the position may have been Liquidated. In that case, we don't modify the closing price
            localPosition.TryFinalizeClosingPriceAsync(currencyPair.MarketPrice);
            // ClosingTime is stored as an OLE Automation date double in UTC.
            localPosition.ClosingTime = DateTime.UtcNow.ToOADate();
            _positionHistoryService.RecordExecutedPosition(localPosition);

            _positions.RemoveItem(localPosition);
            _notificationManager.PlaySound(SoundType.PositionClosed);

            // For Binance, update realized PnL from the position fills
            if (currencyPair.ExchangeType == CommonExchangeType.Binance)
            {
                // Binance realized PnL is recomputed from the recorded fills after the position
                // was already recorded to history and removed.
                localPosition.RealizedPnl = localPosition.GetRealizedPnLFromFills();

            }

            // Profit is added for Bybit, OKX, Kucoin, Gate, CryptoCom, Binance and Bitget on any
            // market, and for Coinbase spot. Spot pairs contribute UnrealizedPnl and futures pairs
            // RealizedPnl.
            if (currencyPair is
                {
                    ExchangeType:
                        CommonExchangeType.Bybit or
                        CommonExchangeType.OKX or
                        CommonExchangeType.Kucoin or
                        CommonExchangeType.Gate or
                        CommonExchangeType.CryptoCom or
                        CommonExchangeType.Binance or
                        CommonExchangeType.Bitget
                } or
                {
                    ExchangeType: CommonExchangeType.Binance or CommonExchangeType.Coinbase,
                    MarketType: MarketType.Spot
                } ||
                (currencyPair is {ExchangeType: CommonExchangeType.Binance} &&
                 ExchangeEnvironment.TigerX.Equals(exchangeEnvironment)))
            {
                // Add realized PnL to the total profit
                UpdateAssetTotalProfitAfterClosedPosition(currencyPair,
                    currencyPair.MarketType == MarketType.Spot
                        ? localPosition.UnrealizedPnl
                        : localPosition.RealizedPnl, localPosition.EntryPrice, localPosition.Quantity,
                    localPosition.RealPositionSide, exchangeEnvironment);
            }

            // For Aster, StopMarket orders still listed for the pair are cancelled after close.
            if (currencyPair is {ExchangeType: CommonExchangeType.Aster})
            {
                TradeService.CancelOrders(currencyPair, _orders.GetItems(currencyPair,
                    x => x.Type == CommonOrderType.StopMarket));
            }
        }
        finally
        {
            _operationLocks[currencyPair.ExchangeType].Release();
        }
    }

    public void ClearPositionsHistory(CurrencyPair currencyPair)
    {
        _positionHistoryService.ClearClosedPositionsForPair(currencyPair);
    }

    /// <summary>
    /// Removes a local order under the exchange lock and, by default, records its id as deleted. If
    /// shouldAddToDeletedOrderIds is given and returns false, the id stays eligible for re-adding.
    /// Filled, Closed or Liquidation orders also get a sound, history, fees for the listed
    /// exchanges, a position fill on futures, and a spot position adjustment. Other statuses are
    /// only removed. A null order is ignored.
    /// </summary>
    public void TryRemoveOrder(
        Order? localOrder,
        CurrencyPair currencyPair,
        Func<bool>? shouldAddToDeletedOrderIds = null,
        ExchangeEnvironment? exchangeEnvironment = default)
    {
        if (localOrder is null)
        {
            return;
        }

        // Evaluated before locking; Filled, Closed and Liquidated all count as completed.
        var isOrderCompleted = localOrder.OrderStatus is CommonOrderStatus.Filled or CommonOrderStatus.Closed or CommonOrderStatus.Liquidation;

        // locking is required to avoid one position overwrites the second position execution
        _operationLocks[currencyPair.ExchangeType].Wait();
        try
        {
            if (shouldAddToDeletedOrderIds?.Invoke() ?? true)
            {
                _deletedOrderIds[currencyPair.ExchangeType].Add(localOrder.Id);
            }

            if (isOrderCompleted)
            {
                DealPositionOrder(currencyPair, localOrder);
                _orderHistoryService.RecordExecutedOrder(localOrder);

                // Fees are counted for Bybit, OKX, Kucoin, Gate and Bitget on any market, Binance
                // and Coinbase spot, and Binance under the TigerX environment. CryptoCom is not in
                // this list, unlike the profit list in TryRemovePosition.
                if (currencyPair is
                    {
                        ExchangeType:
                            CommonExchangeType.Bybit or
                            CommonExchangeType.OKX or
                            CommonExchangeType.Kucoin or
                            CommonExchangeType.Gate or
                            CommonExchangeType.Bitget
                    } ||
                    currencyPair is {ExchangeType: CommonExchangeType.Binance, MarketType: MarketType.Spot}
                        or {ExchangeType: CommonExchangeType.Coinbase, MarketType: MarketType.Spot} ||
                    (currencyPair is {ExchangeType: CommonExchangeType.Binance} &&
                     ExchangeEnvironment.TigerX.Equals(exchangeEnvironment)))
                {
                    UpdateAssetTotalFeeAfterFilledOrder(localOrder, exchangeEnvironment);
                }

                if (currencyPair.MarketType == MarketType.Futures)
                {
                    UpdateOpenPositionPnl(currencyPair, localOrder, exchangeEnvironment);
                }
            }

            _orders.RemoveItem(localOrder);
        }
        finally
        {
            _operationLocks[currencyPair.ExchangeType].Release();
        }

        if (isOrderCompleted)
        {
            // Runs after the lock is released, so the spot position update is not serialized with
            // other order and position changes on the exchange.
            _spotPositionsService.AlterSpotPositionIfNeeded(currencyPair, localOrder, exchangeEnvironment);
        }
    }

    /// <summary>
    /// Treats an error as order-already-gone when its code, compared as a string, equals the known
    /// constant, or its message contains the known not-found text case-insensitively. A null error
    /// or a null code gives false even if the message would match.
    /// </summary>
    public static bool IsOrderAlreadyGoneError(Error error)
    {
        if (error?.Code is null)
        {
            return false;
        }

        if (error.Code.ToString() == Constants.ErrorCode.OrderAlreadyGoneOrCanceled)
        {
            return true;
        }

        // Filter by message so that genuinely gone orders are still cleaned up locally.
        return error.Message?.Contains(Constants.ErrorMessages.OrderNotFound, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Removes the order locally on success. On failure, a TP/SL-type order whose error says it is
    /// already gone is removed without a notification. Any other failure shows the error and leaves
    /// the order in place. The type check is false for a null order.
    /// </summary>
    public void TryRemoveOrderIfSuccess<T>(Order? localOrder, CurrencyPair currencyPair, WebCallResult<T> response)
    {
        if (!response.Success)
        {
            // The order is already gone on the exchange: suppress the error toast and
            // remove the stale TP/SL order locally.
            if (IsOrderAlreadyGoneError(response.Error))
            {
                if (localOrder?.Type is CommonOrderType.TakeProfitMarket or
                    CommonOrderType.StopLossMarket or CommonOrderType.StopLimit or CommonOrderType.TakeProfitLimit)
                {
                    TryRemoveOrder(localOrder, currencyPair);
                    return;
                }
            }

            _notificationManager.ShowNotification(response.Error);
            return;
        }

        TryRemoveOrder(localOrder, currencyPair);
    }

    /// <summary>
    /// Same rules as the generic overload, for results that carry no data.
    /// </summary>
    public void TryRemoveOrderIfSuccess(Order? localOrder, CurrencyPair currencyPair, WebCallResult response)
    {
        if (!response.Success)
        {
            // The order is already gone on the exchange: suppress the error toast and
            // remove the stale TP/SL order locally.
            if (IsOrderAlreadyGoneError(response.Error))
            {
                if (localOrder?.Type is CommonOrderType.TakeProfitMarket or
                    CommonOrderType.StopLossMarket or CommonOrderType.StopLimit or CommonOrderType.TakeProfitLimit)
                {
                    TryRemoveOrder(localOrder, currencyPair);
                    return;
                }
            }

            _notificationManager.ShowNotification(response.Error);
            return;
        }

        TryRemoveOrder(localOrder, currencyPair);
    }

    /// <summary>
    /// TigerX failures always show code and message and keep the order; there is no already-gone
    /// check on this path.
    /// </summary>
    public void TryRemoveOrderIfSuccess<T>(Order? localOrder, CurrencyPair currencyPair, TigerXResult<T> response)
    {
        if (!response.Success)
        {
            _notificationManager.ShowNotification($"Error #{response.Code}", response.Message,
                NotificationType.Error);
            return;
        }

        TryRemoveOrder(localOrder, currencyPair);
    }

    /// <summary>
    /// Shows the error and then removes the order regardless, recording its id as deleted.
    /// </summary>
    public void TryRemoveOrderWithError(Order? localOrder, CurrencyPair currencyPair, string? error)
    {
        _notificationManager.ShowNotification("Error", error, NotificationType.Error);
        TryRemoveOrder(localOrder, currencyPair);
    }

    /// <summary>
    /// Bulk removal under the lock: every id is recorded as deleted, then all orders are removed in
    /// one call. Unlike TryRemoveOrder there is no history, fee, sound or position handling here,
    /// whatever the order status.
    /// </summary>
    public void TryRemoveOrders(List<Order> localOrders, CurrencyPair currencyPair)
    {
        // locking is required to avoid one position overwrites the second position execution
        _operationLocks[currencyPair.ExchangeType].Wait();
        try
        {
            foreach (var localOrder in localOrders)
            {
                _deletedOrderIds[currencyPair.ExchangeType].Add(localOrder.Id);
            }

            _orders.RemoveRange(localOrders);
        }
        finally
        {
            _operationLocks[currencyPair.ExchangeType].Release();
        }
    }

    /// <summary>
    /// On failure shows the error and sets each order's State back to Default, so it no longer
    /// displays as pending. The orders stay in the collection. On success they are removed through
    /// TryRemoveOrders.
    /// </summary>
    public void TryRemoveOrdersIfSuccess<T>(List<Order> localOrders, CurrencyPair currencyPair, WebCallResult<T> response)
    {
        if (!response.Success)
        {
            _notificationManager.ShowNotification(response.Error);

            foreach (var localOrder in localOrders)
            {
                localOrder.State = LocalOrderState.Default;
            }

            return;
        }

        TryRemoveOrders(localOrders, currencyPair);
    }

    /// <summary>
    /// Change all orders state in a certain currency pair
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <param name="orders"></param>
    /// <param name="state"></param>
    private void SetOrderState(CurrencyPair currencyPair, IList<Order> orders, LocalOrderState state)
    {
        // RefreshCollection runs once after all states change, rather than once per order.
        foreach (var order in orders)
        {
            order.State = state;
        }

        _orders.RefreshCollection(currencyPair);
    }

    /// <summary>
    /// Add the closed Position's realized profit to the live totals (asset + cumulative)
    /// </summary>
    /// <param name="cp"></param>
    /// <param name="realizedPnl"></param>
    /// <param name="entryPrice"></param>
    /// <param name="quantity"></param>
    public void UpdateAssetTotalProfitAfterClosedPosition(CurrencyPair cp, decimal realizedPnl,
        decimal entryPrice, decimal quantity, RealPositionSide side, ExchangeEnvironment? environment)
    {
        // Adds the given PnL to the pair's asset and to the cumulative asset, each passed through
        // TryFloorToPrecision(2). When no asset matches the pair and environment, neither total
        // changes.
        var foundedAsset = _assets.GetByCurrencyPair(cp, environment);
        if (foundedAsset is null)
        {
            return; // Shouldn't happen at all actually
        }

        var positionRealizedPnl = realizedPnl;
        foundedAsset.TotalProfit =
            (foundedAsset.TotalProfit + positionRealizedPnl).TryFloorToPrecision(2);

        _cumulativeAsset.TotalProfit =
            (_cumulativeAsset.TotalProfit + positionRealizedPnl).TryFloorToPrecision(2);
    }

    #region Fee
    /// <summary>
    /// Update the total accumulated fee for the filled order
    /// </summary>
    /// <param name="filledOrder"></param>
    public void UpdateAssetTotalFeeAfterFilledOrder(Order filledOrder, ExchangeEnvironment? exchangeEnvironment)
    {
        // Reads price, fee asset and fee from the order and delegates to the overload below.
        UpdateAssetTotalFeeAfterFilledOrder(filledOrder.CurrencyPair, filledOrder.Price, filledOrder.FeeAsset, filledOrder.Fee, exchangeEnvironment);
    }

    /// <summary>
    /// Update the total accumulated fee for the filled order   
    /// </summary>
    public void UpdateAssetTotalFeeAfterFilledOrder(CurrencyPair cp, decimal price, string? feeAsset, decimal fee, ExchangeEnvironment? exchangeEnvironment)
    {
        // Converts the fee to a stablecoin amount, adds it to TotalFee and subtracts it from the
        // asset's and the cumulative TotalProfit. Without a matching asset nothing changes,
        // including the cumulative total.
        var founded = _assets.GetByCurrencyPair(cp, exchangeEnvironment);
        if (founded is null)
        {
            return;
        }

        var absFee = CalculateAbsFee(cp, price, feeAsset, fee);
        founded.TotalFee = (founded.TotalFee + absFee).TryFloorToPrecision(2);

        // Fees are debited from total profit
        founded.TotalProfit = (founded.TotalProfit - absFee).TryFloorToPrecision(2);
        _cumulativeAsset.TotalProfit = (_cumulativeAsset.TotalProfit - absFee).TryFloorToPrecision(2);
    }

    /// <summary>
    /// Calculate the fee in USDT amount
    /// </summary>
    /// <param name="filledOrderCurrencyPair"></param>
    /// <param name="filledOrderPrice"></param>
    /// <param name="feeAsset"></param>
    /// <param name="fee"></param>
    /// <returns></returns>
    public decimal CalculateAbsFee(CurrencyPair filledOrderCurrencyPair, decimal filledOrderPrice, string? feeAsset, decimal fee)
    {
        // Picks the fee's stablecoin value by asset. A null or stablecoin asset uses the fee as
        // is. The exchange's alternative fee asset is multiplied by that pair's market price. The
        // traded base asset is multiplied by the fill price. Any other asset counts as 0.
        // Examples: fee 0.5 of the alternative asset priced 300 gives 150; fee 0.001 of the base
        // asset at fill price 30000 gives 30.
        var stableCoinCp = _exchangeInfoService.GetAlternativeFeeAssetCurrencyPair(filledOrderCurrencyPair.ExchangeType);

        decimal absFee;
        if (feeAsset is null || feeAsset.IsStableCoin())
        {
            absFee = Math.Abs(fee);
        }
        // The fee is paid in the exchange's alternative fee asset
        else if (stableCoinCp is not null && Str.Equals(stableCoinCp.BaseAsset, feeAsset))
        {
            absFee = Math.Abs(fee * stableCoinCp.MarketPrice);
        }
        else if (stableCoinCp is not null && Str.NotEquals(stableCoinCp.BaseAsset, feeAsset) && Str.NotEquals(filledOrderCurrencyPair.BaseAsset, feeAsset))
        {
            // Unrecognized fee asset — skip rather than produce a wrong USDT value.
            absFee = 0;
        }
        else if (stableCoinCp is null && Str.NotEquals(filledOrderCurrencyPair.BaseAsset, feeAsset))
        {
            absFee = 0;
        }
        else
        {
            // Reached only when the fee asset equals the order's base asset.
            absFee = Math.Abs(fee * filledOrderPrice);
        }

        return absFee;
    }
    #endregion

    #region Operations
    /// <summary>
    /// Runs inside Executor.AvoidMainThread. It gets the orders to act on; an empty list does
    /// nothing. It starts the operation, marks those orders Pending while it runs, and resets them
    /// to Default in finally. Exceptions from the operation propagate to the caller. If operation
    /// throws before returning a task, Pending is never set but the reset still runs.
    /// </summary>
    public async Task TryExecuteTradingOperation(
        CurrencyPair currencyPair,
        Func<List<Order>> functionMapOrdersToCancel,
        Func<List<Order>, Task> operation)
    {
        await Executor.AvoidMainThread(async () =>
        {
            var mapOrdersToCancel = functionMapOrdersToCancel();
            if (mapOrdersToCancel.Count <= 0)
            {
                return;
            }

            try
            {
                var operationTask = operation(mapOrdersToCancel);
                SetOrderState(currencyPair, mapOrdersToCancel, LocalOrderState.Pending);
                await operationTask;
            }
            finally
            {
                SetOrderState(currencyPair, mapOrdersToCancel, LocalOrderState.Default);
            }
        });
    }

    /// <summary>
    /// Show a temporary pending order while the operation is being executed
    /// </summary>
    public async Task TryExecuteTradingOperation(
        CurrencyPair currencyPair,
        TradingUnitType unitType,
        TradingOperationType operationType,
        decimal orderQuantity,
        decimal orderPrice,
        CommonOrderType type,
        Func<Task> operation)
    {
        // Shows a placeholder order with Id "Pending" in the pair's position-order collection
        // while the operation runs, and removes it in finally. Unlike the other overload,
        // exceptions from the operation are logged and swallowed.
        await Executor.AvoidMainThread(async () =>
        {
            // For non-lot units the quantity is derived from price: 500 at price 25 gives 20. A
            // zero price with a non-lot unit throws before the try block, so no placeholder is
            // added.
            var temporalOrder = new Order
            {
                CurrencyPair = currencyPair,
                Id = "Pending",
                OrderStatus = CommonOrderStatus.Created,
                Side = operationType,
                Type = type,
                Price = orderPrice,
                Quantity = unitType == TradingUnitType.Lot ? orderQuantity : orderQuantity / orderPrice,
                ReduceOnly = false,
                State = LocalOrderState.Pending
            };

            // The per-pair collection is created on first use and is separate from _orders, so the
            // placeholder never enters the main order collection.
            var temporalOrders = _positionOrders.GetOrAdd(currencyPair, _ => new EnhancedObservableCollection<Order>());

            try
            {
                // Request
                var operationTask = operation();

                temporalOrders.Add(temporalOrder);

                // Response
                await operationTask;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to use temporal order to request and respond");
            }
            finally
            {
                temporalOrders.Remove(temporalOrder);
            }
        });
    }

    /// <summary>
    /// This is used often for converting a temperoal order into an actual appearing order
    /// </summary>
    /// <param name="order"></param>
    public void UpdateOrder(Order order)
    {
        // Delegates to the collection's UpdateItem.
        _orders.UpdateItem(order);
    }
    #endregion

    #region Sound
    public void NotifyPositionOpenedSound()
    {
        _notificationManager.PlaySound(SoundType.PositionOpened);
    }

    /// <summary>
    /// Attaches the same fill-sound handler that AddPosition attaches. Each += adds one more
    /// subscription, and each -= in TryRemovePosition detaches one.
    /// </summary>
    public void RegisterPositionForFillSound(Position position)
    {
        position.PropertyChanged += OnPositionPropertyChangedForFillSound;
    }

    /// <summary>
    /// Plays the fill sound on any Quantity change of an open, non-zero position, increases and
    /// decreases alike.
    /// </summary>
    private void OnPositionPropertyChangedForFillSound(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(Position.Quantity))
        {
            return;
        }

        if (sender is not Position position)
        {
            return;
        }

        if (position.IsClosed || position.Quantity == decimal.Zero)
        {
            return;
        }

        _notificationManager.PlaySound(SoundType.OrderFilled);
    }

    /// <summary>
    /// LimitMaker orders are excluded from the fill sound; the currencyPair argument is not read.
    /// </summary>
    private void DealPositionOrder(CurrencyPair currencyPair, Order order)
    {
        if (order.Type == CommonOrderType.LimitMaker)
        {
            return;
        }

        _notificationManager.PlaySound(SoundType.OrderFilled);
    }

    private void UpdateOpenPositionPnl(CurrencyPair currencyPair, Order order, ExchangeEnvironment? exchangeEnvironment)
    {
        // Uses the open position for the pair, otherwise the first position recorded in this
        // week's history. If neither exists, the fill is not added anywhere.
        var position = _positions.GetFirst(currencyPair) ?? _positionHistoryService.GetExecutedPositionsForCurrentWeek(currencyPair).FirstOrDefault();
        position?.AddFill(order, exchangeEnvironment);
    }
    #endregion

    /// <summary>
    /// Recreates the auto dollar SL for a still-open position. It snapshots StopLossMarket and
    /// StopMarket orders under the collection read lock, cancels them, and waits 150 ms before
    /// placing. It rechecks IsClosed after the wait. Forcing placement lets the new SL go out even
    /// if a stop-loss order is still listed for the pair. The TP check is not bypassed, and a new
    /// TP is placed only when none sits beyond entry.
    /// </summary>
    private async Task EnsureAutoStopLossTakeProfitAsync(Position localPosition)
    {
        var currencyPair = localPosition.CurrencyPair;

        if (!_config.OrderBookGenericConfiguration.UseAutoDollarSl || localPosition.IsClosed
            || localPosition.Quantity == decimal.Zero)
        {
            return;
        }

        var opposingStopLossOrders = _orders.LinqWithReadLock(currencyPair, orders => orders
            .Where(x => x.Type is CommonOrderType.StopLossMarket or CommonOrderType.StopMarket)
            .ToList());

        if (opposingStopLossOrders.Count > 0)
        {
            await TradeService.CancelOrders(currencyPair, opposingStopLossOrders);
            await Task.Delay(150);
        }

        if (localPosition.IsClosed)
        {
            return;
        }

        TryPlaceAutoSlTpForFreshPosition(localPosition, forceSlTpPlacement: true);
    }

    #region Tools
    /// <summary>
    /// Ensure/append an order id in the local collection base
    /// </summary>
    /// <param name="id"></param>
    /// <param name="currencyPair"></param>
    /// <param name="createOrderIfNotExist"></param>
    /// <returns></returns>
    private Order? TryGetOrAddOrder(string id, CurrencyPair currencyPair, Func<Order> createOrderIfNotExist)
    {
        // locking is required to avoid one position overwrites the second position execution
        _operationLocks[currencyPair.ExchangeType].Wait();
        // Lookup is by id within the pair; an existing order is returned unchanged and the factory
        // is not called. A new order from the factory is added and returned. Because the lock is
        // released in finally, a throwing factory does not leave the exchange locked.
        try
        {
            // When this contracts are deleted locally, we won't update it or add it. Even if it triggers on the exchange
            if (_deletedOrderIds[currencyPair.ExchangeType].Contains(id))
            {
                return default;
            }

            var order = _orders.GetFirst(currencyPair, x => x.Id == id);
            if (order is not null)
            {
                return order;
            }

            order = createOrderIfNotExist();

            _orders.AddItem(order);
            return order;
        }
        finally
        {
            _operationLocks[currencyPair.ExchangeType].Release();
        }
    }
    #endregion

    #region Multiple Orders
    /// <summary>
    /// Splits a market quantity into chunks no larger than MarketMaxLotFilter, where 0 means a
    /// single chunk. It starts func for every chunk at once and awaits them together. It avoids
    /// leaving a remainder below MarketMinLotFilter when that is possible. A chunk that floors to
    /// zero or below the minimum stops the loop, and the rest is not sent.
    /// </summary>
    public async Task WithMarketQtyChunksAsync(CurrencyPair currencyPair, decimal totalQuantity, Func<decimal, Task> func)
    {
        var tasks = new List<Task>();
        var quantity = totalQuantity;

        while (quantity > 0)
        {
            var quantityPart = currencyPair.MarketMaxLotFilter == 0 ? quantity : Math.Min(quantity, currencyPair.MarketMaxLotFilter);
            var quantityLeft = quantity - quantityPart;

            // Example with max 10, min 3 and total 21: chunk 10 leaves 11; the next chunk 10 would
            // leave 1, below 3. So the chunk shrinks by 3 minus 1 to 8, leaving 3, which becomes
            // the last chunk: 10, 8, 3.
            if (quantityLeft > 0 && quantityLeft < currencyPair.MarketMinLotFilter)
            {
                var temporaryQuantity = currencyPair.MarketMinLotFilter - quantityLeft;
                var subtotalQuantity = quantityPart - temporaryQuantity;

                if (subtotalQuantity >= currencyPair.MarketMinLotFilter)
                {
                    quantityPart = subtotalQuantity;
                }
            }

            // Floors each chunk to the lot step; a null step is passed as 0.
            quantityPart = quantityPart.TryFloorToPrecision(currencyPair.LotQuantityStep ?? 0m);
            if (quantityPart <= 0 || quantityPart < currencyPair.MarketMinLotFilter)
            {
                break;
            }

            tasks.Add(func(quantityPart));
            quantity -= quantityPart;
        }

        // WhenAll waits for all chunks; when several fail, awaiting rethrows the first exception.
        await Task.WhenAll(tasks);
    }
    #endregion
}
