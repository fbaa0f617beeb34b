/*
 * Manages per-pair order-book watchers that fire when the resting quantity at one price level
 * shrinks by a configured percentage, either placing an order or raising a signal notification.
 * Callers register monitored objects, and each object pairs a trigger predicate with an action.
 * All objects for a currency pair are funnelled into a single OrderBookMonitor, which shares its
 * collection with the public OrderBookMonitoredObjects dictionary. Signal monitors can also be
 * mirrored as Cerberus levels, and those levels are read back and re-registered from the
 * constructor and before bulk stops. A set of level ids already handled keeps each level from
 * being registered twice.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.SystemServices;
using CryptoExchange.Net.Interfaces;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;

public class AnalyticsService : InitializableService
{
    private readonly TradeService _tradeService;
    private readonly ICerberusService _cerberusService;
    private readonly OrderBookFactory _orderBookFactory;
    private readonly AppConfiguration _appConfiguration;
    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly TradingInformationContainer _tradingInformationContainer;
    private readonly IHandlingNotificationManager _handlingNotificationManager;
    private readonly DrawingDataService _drawingDataService;
    private readonly ILogger<AnalyticsService> _logger;

    /// <summary>
    /// One monitor per currency pair; it is created lazily on the first registration for that pair
    /// and reused afterwards.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, OrderBookMonitor> _orderBookMonitors = new();
    /// <summary>
    /// Holds the Cerberus level ids already turned into monitored objects, whether created here or
    /// read back, so the restore pass skips them; HashSet.Add returning false is the duplicate
    /// test.
    /// </summary>
    private readonly HashSet<string> _restoredCerberusLevelIds = [];

    /// <summary>
    /// Exposed per-pair collections; each is the same instance handed to that pair's
    /// OrderBookMonitor.
    /// </summary>
    public ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<OrderBookMonitoredObject>> OrderBookMonitoredObjects { get; } = new();

    public AnalyticsService(
        TradeService tradeService,
        OrderBookFactory orderBookFactory,
        AppConfiguration appConfiguration,
        ExchangeInfoService exchangeInfoService,
        TradingInformationContainer tradingInformationContainer,
        IHandlingNotificationManager handlingNotificationManager,
        ICerberusService cerberusService,
        DrawingDataService drawingDataService,
        ILogger<AnalyticsService> logger)
    {
        _tradeService = tradeService;
        _orderBookFactory = orderBookFactory;
        _appConfiguration = appConfiguration;
        _exchangeInfoService = exchangeInfoService;
        _tradingInformationContainer = tradingInformationContainer;
        _handlingNotificationManager = handlingNotificationManager;
        _cerberusService = cerberusService;
        _drawingDataService = drawingDataService;
        _logger = logger;

        // The restore runs without being awaited, so construction returns before the Cerberus
        // levels are read back.
        _ = RestoreMonitoredObjectsFromConfigurationAsync();
    }

    /// <summary>
    /// No startup work here; restoring is started from the constructor instead.
    /// </summary>
    protected override Task InitializeService(CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// Registers a one-price watcher whose action places an order of orderQuantity once the level
    /// at targetPrice has shrunk by DensityChangePlaceMarketOrderPercent relative to
    /// initialQuantity.
    /// </summary>
    public void BeginMonitoringDensityChangeToPlaceMarket(CurrencyPair currencyPair, decimal targetPrice, decimal initialQuantity, TradingUnitType unitType, TradingOperationType operationType, decimal orderQuantity, bool shouldUseAsksAsTargetCollection)
    {
        var monitoredObject = new OrderBookMonitoredObject
        {
            Type = MonitoredObjectType.OnDensityChangePlaceMarketOrder,
            TargetPrice = targetPrice,
            MonitoredObjectParams = new MonitoredObjectParams(initialQuantity, unitType, operationType, orderQuantity, targetPrice),
            OrderBookMonitoringActions = new OrderBookMonitoringActions(
                update =>
                {
                    // The flag selects which side of the book holds the watched level; if the
                    // price is absent from that side, the predicate reports not triggered.
                    var entries = shouldUseAsksAsTargetCollection ? update.Asks : update.Bids;
                    var target = entries.FirstOrDefault(e => e.Price == targetPrice);
                    if (target is null)
                        return false;

                    return IsDensityChangeTriggered(initialQuantity, target.Quantity, _appConfiguration.OrderBookGenericConfiguration.DensityChangePlaceMarketOrderPercent);
                },
                async update =>
                {
                    // A buy takes the current best bid price and a sell the best ask, read from
                    // the same update that fired the trigger.
                    var price = operationType == TradingOperationType.Buy ? update.BestBid.Price : update.BestAsk.Price;
                    await _tradeService.PlaceOrder(currencyPair, unitType, operationType, orderQuantity, price, price, null, true);
                }),
            IsTriggered = false,
            OnDensityChangePlaceMarketOrderParams = new OnDensityChangePlaceMarketOrderParams(initialQuantity, unitType, operationType, orderQuantity)
        };

        AddOrderBookMonitoredObject(currencyPair, monitoredObject);
    }

    /// <summary>
    /// When the volume-change signal is enabled and the pair is on Binance, it first tries to
    /// create a backing Cerberus level, then registers the local watcher either way.
    /// </summary>
    public async Task BeginMonitoringDensityChangeToSignal(CurrencyPair currencyPair, decimal targetPrice, decimal initialQuantity, bool? shouldUseAsksAsTargetCollection)
    {
        CerberusCreatedLevel? createdLevel = null;

        if (_appConfiguration.CerberusGenericConfiguration.EnableDensityVolumeChangeSignal && currencyPair.ExchangeType == CommonExchangeType.Binance)
        {
            // Signal-monitors are backed by Cerberus level storage so they survive bot restarts.
            var cerberusLevel = new CerberusLevel
            {
                Pair = currencyPair.Symbol,
                ExchangeType = currencyPair.ExchangeType,
                MarketType = currencyPair.MarketType,
                PriceLevel = targetPrice,
                PriceVolume = initialQuantity,
                TriggerParams = new TriggerParams
                {
                    TriggerByDistance = false,
                    TriggerByVolumeChange = true,
                    TriggerVolumeChangePercent = _appConfiguration.CerberusGenericConfiguration.DensityVolumeChangeSignalPercent
                }
            };

            try
            {
                createdLevel = await _cerberusService.StartCerberus(cerberusLevel);
            }
            catch (Exception ex)
            {
                // A failure to create the level is only logged with the pair and target price; the
                // local monitor is still registered without Cerberus ids.
                _logger.LogWarning(ex, a.vk.걘걬(),
                    currencyPair.Symbol, currencyPair.ExchangeType, currencyPair.MarketType, targetPrice);
            }
        }

        if (createdLevel is not null)
        {
            // Recording the new id here stops a later restore pass from registering the same level
            // a second time.
            _restoredCerberusLevelIds.Add(createdLevel.LevelID);
        }

        await BeginMonitoringDensityChangeToSignalCore(currencyPair, targetPrice, initialQuantity, shouldUseAsksAsTargetCollection, createdLevel);
    }

    /// <summary>
    /// Builds the signal watcher; createdLevel, when present, supplies the ids later used to stop
    /// the backing Cerberus level.
    /// </summary>
    private async Task BeginMonitoringDensityChangeToSignalCore(CurrencyPair currencyPair, decimal targetPrice, decimal initialQuantity, bool? shouldUseAsksAsTargetCollection, CerberusCreatedLevel? createdLevel)
    {
        var monitoredObject = new OrderBookMonitoredObject
        {
            Type = MonitoredObjectType.OnDensityChangeSignal,
            TargetPrice = targetPrice,
            OrderBookMonitoringActions = new OrderBookMonitoringActions(
                update =>
                {
                    // true searches asks, false bids, null both sides with asks first; restored
                    // monitors pass null.
                    var target = (shouldUseAsksAsTargetCollection is true
                        ? update.Asks
                        : shouldUseAsksAsTargetCollection is false
                            ? update.Bids
                            : update.Asks.Concat(update.Bids)).FirstOrDefault(e => e.Price == targetPrice);
                    if (target is null)
                        return false;

                    return IsDensityChangeTriggered(initialQuantity, target.Quantity, _appConfiguration.OrderBookGenericConfiguration.DensityChangeSignalPercent);
                },
                update =>
                {
                    // The price is shown in invariant culture with trailing zeros and a trailing
                    // dot removed, so 1.2500 becomes 1.25 and 100.0 becomes 100.
                    _handlingNotificationManager.ShowNotification(Constants.NEXT_CORE_WORDING1 + currencyPair.Symbol,
                        $"{Constants.NEXT_CORE_WORDING2}{targetPrice.ToString(System.Globalization.CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.')}{Constants.NEXT_CORE_WORDING3}{_appConfiguration.OrderBookGenericConfiguration.DensityChangeSignalPercent}{Constants.NEXT_CORE_WORDING4}", currencyPair, NotificationType.Signal);

                    // Also tells the drawing service so the level can be marked on the chart.
                    _drawingDataService.NotifyDensityTriggered(currencyPair, targetPrice);
                    return Task.CompletedTask;
                }),
            IsTriggered = false,
            CerberusId = createdLevel?.CerberusID,
            CerberusLevelId = createdLevel?.LevelID
        };

        AddOrderBookMonitoredObject(currencyPair, monitoredObject);
    }

    private void AddOrderBookMonitoredObject(CurrencyPair currencyPair, OrderBookMonitoredObject monitoredObject)
    {
        // The add path creates the pair's collection if needed and a new monitor around it; the
        // update path only appends to the existing monitor.
        _orderBookMonitors.AddOrUpdate(currencyPair,
            _ =>
            {
                var collection = OrderBookMonitoredObjects.GetOrAdd(currencyPair, _ => new EnhancedObservableCollection<OrderBookMonitoredObject>());
                var monitor = new OrderBookMonitor(_orderBookFactory, _appConfiguration, currencyPair, collection);
                monitor.AddMonitoredObject(monitoredObject);
                return monitor;
            },
            (_, existing) =>
            {
                existing.AddMonitoredObject(monitoredObject);
                return existing;
            });
    }

    /// <summary>
    /// Removes the given objects from the pair's local monitor, then asks Cerberus to stop each
    /// backing level that has both ids set.
    /// </summary>
    public void StopMonitoring(CurrencyPair currencyPair, IReadOnlyList<OrderBookMonitoredObject> monitoredObjects)
    {
        StopCerberusMonitoringCore(currencyPair, monitoredObjects);
        StopCerberusMonitoringForBackingLevels(monitoredObjects);
    }

    private void StopCerberusMonitoringCore(CurrencyPair currencyPair, IReadOnlyList<OrderBookMonitoredObject> monitoredObjects)
    {
        // With no monitor for the pair nothing is removed locally, but backing levels are still
        // stopped by the next step.
        if (!_orderBookMonitors.TryGetValue(currencyPair, out var monitor))
            return;

        foreach (var monitoredObject in monitoredObjects)
        {
            monitor.RemoveMonitoredObject(monitoredObject);
        }
    }

    private void StopCerberusMonitoringForBackingLevels(IReadOnlyList<OrderBookMonitoredObject> monitoredObjects)
    {
        foreach (var monitoredObject in monitoredObjects)
        {
            // Objects without both Cerberus ids were never backed by a level, so there is nothing
            // remote to stop.
            if (string.IsNullOrEmpty(monitoredObject.CerberusLevelId) || string.IsNullOrEmpty(monitoredObject.CerberusId))
                continue;

            _cerberusService.StopCerberus(new CerberusDeleteLevel
            {
                CerberusID = monitoredObject.CerberusId,
                LevelID = monitoredObject.CerberusLevelId
            });
        }
    }

    /// <summary>
    /// Removes every object of the given type from the pair's monitor and, if any of them was
    /// Cerberus-backed, clears all Cerberus levels for the pair in one call.
    /// </summary>
    public async Task StopMonitoringAllOrderBookMonitors(CurrencyPair currencyPair, MonitoredObjectType monitoredObjectType)
    {
        if (currencyPair is null)
            return;

        // Restoring first brings in levels not yet registered locally, so they are included in the
        // removal below.
        await RestoreMonitoredObjectsFromConfigurationAsync();

        if (!_orderBookMonitors.TryGetValue(currencyPair, out var monitor))
            return;

        // The list is copied before removal so that removing items does not modify the sequence
        // being iterated.
        var monitoredObjects = OrderBookMonitoredObjects.GetOrAdd(currencyPair, new EnhancedObservableCollection<OrderBookMonitoredObject>()).Where(e => e.Type == monitoredObjectType).ToList();
        // Checked before removal; the bulk Cerberus call works per pair, not per object, so one
        // backed object is enough to trigger it.
        var hasCerberusBackedObjects = monitoredObjects.Any(e => !string.IsNullOrEmpty(e.CerberusLevelId) && !string.IsNullOrEmpty(e.CerberusId));
        foreach (var monitoredObject in monitoredObjects)
        {
            monitor.RemoveMonitoredObject(monitoredObject);
        }

        if (hasCerberusBackedObjects)
        {
            var error = await _cerberusService.StopAllCerberusForPair(new CerberusDeleteAllLevels
            {
                Pair = currencyPair.Symbol,
                ExchangeType = currencyPair.ExchangeType,
                MarketType = currencyPair.MarketType
            });

            // The call reports failure through a returned error string, which is only logged.
            if (!string.IsNullOrEmpty(error))
            {
                _logger.LogError(a.vk.걘걧(),
                    currencyPair.ExchangeType, currencyPair.MarketType, currencyPair.Symbol, error);
            }
        }
    }

    /// <summary>
    /// Reads all Cerberus levels and turns each volume-change-only level into a local signal
    /// monitor, replacing a local object at the same price that points to a different level.
    /// </summary>
    private async Task RestoreMonitoredObjectsFromConfigurationAsync()
    {
        var (levels, error) = await _cerberusService.GetLevels();
        // On any error or a missing list, the whole restore is skipped silently.
        if (!string.IsNullOrEmpty(error) || levels is null)
            return;

        var restoredLevels = levels.Where(e => e.TriggerParams?.TriggerByVolumeChange is true && e.TriggerParams?.TriggerByDistance is false);
        foreach (var restored in restoredLevels)
        {
            // CerberusID is expected as exchange-type id, market-type id and symbol separated by
            // colons, for example 1:2:BTCUSDT; any other shape is skipped.
            var parts = restored.CerberusID.Split(':');
            if (parts.Length != 3 ||
                !int.TryParse(parts[0], out var exchangeTypeId) ||
                !int.TryParse(parts[1], out var marketTypeId))
            {
                continue;
            }

            // The symbol is lowercased before lookup; an unknown pair yields null and the level is
            // ignored.
            var currencyPair = _exchangeInfoService.GetCurrencyPair(new CurrencyPairKey(parts[2].ToLower(), (CommonExchangeType)exchangeTypeId, (MarketType)marketTypeId));
            // Add is called only for resolved pairs, so a level whose pair is unknown is not
            // recorded and is tried again on the next pass.
            if (currencyPair is not null && _restoredCerberusLevelIds.Add(restored.LevelID))
            {
                var existingObject = OrderBookMonitoredObjects.GetOrAdd(currencyPair, new EnhancedObservableCollection<OrderBookMonitoredObject>()).FirstOrDefault(e => e.TargetPrice == restored.PriceLevel);
                if (existingObject is not null)
                {
                    // The object already represents this level, so nothing is replaced.
                    if (existingObject.CerberusLevelId == restored.LevelID)
                        continue;

                    // A different object at the same price is removed, and its own backing level
                    // is stopped if it has one.
                    StopMonitoring(currencyPair, [existingObject]);
                }

                // The fetched level supplies both Cerberus ids; the side is unknown, so both sides
                // of the book are searched.
                _ = BeginMonitoringDensityChangeToSignalCore(currencyPair, restored.PriceLevel, restored.PriceVolume, null, restored);
            }
        }
    }

    /// <summary>
    /// Fires only on a drop: a non-positive starting quantity or any unchanged or grown quantity
    /// returns false.
    /// </summary>
    private static bool IsDensityChangeTriggered(decimal initialQuantity, decimal currentQuantity, decimal changePercent)
    {
        if (initialQuantity <= 0)
            return false;

        if (currentQuantity >= initialQuantity)
            return false;

        // Example: initial 200, current 80 gives (200 - 80) / 200 * 100 = 60, which fires for a
        // threshold of 50 and also for exactly 60.
        var dropPercent = (initialQuantity - currentQuantity) / initialQuantity * 100m;
        return dropPercent >= changePercent;
    }
}
