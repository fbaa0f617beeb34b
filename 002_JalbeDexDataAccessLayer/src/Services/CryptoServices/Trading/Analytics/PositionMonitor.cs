/*
 * Watches the positions of one currency pair for a set of monitored objects and runs an object's
 * action when its condition picks out a position. Adding the first object creates a fresh
 * cancellation source and subscribes OnPositionsCollectionChanged to the positions for the pair.
 * Removing the last object cancels that source and unsubscribes. Each change notification is
 * handed to Executor.AvoidMainThread, where untriggered objects are checked in turn. Add, remove
 * and that handler all take one single-slot semaphore, so they run one at a time, and this class
 * changes the shared collection only through the WPF dispatcher.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;

public class PositionMonitor
{
    private readonly AppConfiguration appConfiguration;
    private readonly CurrencyPair currencyPair;
    /// <summary>
    /// Supplied by the caller and changed here only through Application.Current.Dispatcher; its
    /// count decides when the subscription to positions starts and stops.
    /// </summary>
    private readonly EnhancedObservableCollection<PositionMonitoredObject> monitoredObjects;
    private readonly TradingCollection<Position> positions;
    private readonly TradingCollection<Order> orders;
    /// <summary>
    /// Created when the count reaches one and cancelled when it drops to zero; its token is read at
    /// each notification and passed to Executor.AvoidMainThread, so notifications after the last
    /// removal carry a cancelled token.
    /// </summary>
    private CancellationTokenSource? positionMonitorCancellationTokenSource;
    /// <summary>
    /// An initial count of 1 makes this a mutual-exclusion lock for the add path, the remove path
    /// and the notification handler; SemaphoreSlim is not reentrant, so code already holding it
    /// must not wait on it again.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1);
    private readonly ILogger<AnalyticsService> logger;
    /// <summary>
    /// Side of the position that last started an action; null until the first action runs, and
    /// shared by every monitored object rather than kept per object.
    /// </summary>
    private RealPositionSide? lastMonitoringObjectRealPostionSide;

    /// <summary>
    /// Orders and positions are taken from the container once here; the logged count shows any
    /// objects the supplied collection already holds.
    /// </summary>
    public PositionMonitor(
        TradingInformationContainer tradingInformationContainer,
        AppConfiguration appConfiguration,
        CurrencyPair currencyPair,
        EnhancedObservableCollection<PositionMonitoredObject> monitoredObjects,
        ILogger<AnalyticsService> logger)
    {
        orders = tradingInformationContainer.Orders;
        positions = tradingInformationContainer.Positions;
        this.appConfiguration = appConfiguration;
        this.currencyPair = currencyPair;
        this.monitoredObjects = monitoredObjects;
        this.logger = logger;
        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] PositionMonitor created, Monitored objects: {Count}",
            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, monitoredObjects.Count);
    }

    /// <summary>
    /// Runs the add on the thread pool so the caller never blocks its own thread on the semaphore;
    /// exceptions rethrown inside reach the caller through the awaited task.
    /// </summary>
    public async Task AddMonitoredObject(PositionMonitoredObject positionMonitoredObject)
    {
        await Task.Run(() => AddAMonitoringObjectAsync(positionMonitoredObject));
    }

    public async Task RemoveMonitoredObject(PositionMonitoredObject positionMonitoredObject)
    {
        // The first 8 of the 32 hex digits of a GUID formatted with "N" tag every log line of this
        // one removal, so interleaved removals can be told apart.
        string correlationId = Guid.NewGuid().ToString("N")[..8];
        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]RemoveMonitoredObject called, type: {Type}, Current count: {Count}",
            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId, positionMonitoredObject.Type, monitoredObjects.Count);
        // Writes the full caller stack at warning level so each removal can be traced back to its
        // origin.
        logger.LogWarning("[{ExchangeType}][{MarketType}][{Symbol}] RemoveMonitoredObject called from: \n{StackTrace}",
            currencyPair.ExchangeType, currencyPair.MarketType, currencyPair.Symbol, Environment.StackTrace);
        await Task.Run(() => RemoveAMonitoringObjectAsync(positionMonitoredObject, correlationId));
    }

    /// <summary>
    /// Holds the semaphore so a removal never interleaves with an add or a running handler;
    /// failures are logged with the correlation id and rethrown to the awaiting caller.
    /// </summary>
    private async Task RemoveAMonitoringObjectAsync(PositionMonitoredObject positionMonitoredObject, string correlationId)
    {
        await semaphore.WaitAsync();
        try
        {
            // Passing false clears IsTriggered on the object as it leaves the collection.
            RemoveMonitoredObject(positionMonitoredObject, false);

            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]Monitored object removed, Triggered reset, New count: {Count}",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId, monitoredObjects.Count);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]Error in RemoveMonitoredObject",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId);
            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }
    /// <summary>
    /// The caller must already hold the semaphore, because the count check below relies on no other
    /// add or remove running at the same time.
    /// </summary>
    private void AddMonitoredObjectInternal(PositionMonitoredObject positionMonitoredObject)
    {
        // Dispatcher.Invoke waits until the UI thread has added the item, so the count read on the
        // next lines already includes it.
        Application.Current.Dispatcher.Invoke(
            () => monitoredObjects.Add(positionMonitoredObject)
        );
        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] Monitored object added, New count: {Count}",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, monitoredObjects.Count);
        // The subscription starts only when an add brings the count to exactly 1: an empty
        // collection plus one add gives 1 and subscribes, while a second add gives 2 and reuses
        // the existing subscription.
        if (monitoredObjects.Count == 1)
        {
            // A new source is needed on each restart, because the previous one was cancelled when
            // the last object was removed and a cancelled source stays cancelled.
            positionMonitorCancellationTokenSource = new();
            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] Subscribing to positions for monitoring",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
            // The returned collection is not used; only the handler registration matters here.
            positions.SubscribeAndGetObservableCollectionForKey(
                currencyPair,
                OnPositionsCollectionChanged);
        }
    }

    /// <summary>
    /// The correlation id and the opening log are written before the semaphore wait, so the logged
    /// count is the one seen before waiting.
    /// </summary>
    private async Task AddAMonitoringObjectAsync(PositionMonitoredObject positionMonitoredObject)
    {
        string correlationId = Guid.NewGuid().ToString("N")[..8];
        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]AddMonitoredObject called, type: {Type}, Triggered: {IsTriggered}, Current count: {Count}",
            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId, positionMonitoredObject.Type, positionMonitoredObject.IsTriggered, monitoredObjects.Count);

        await semaphore.WaitAsync();
        try
        {
            AddMonitoredObjectInternal(positionMonitoredObject);
            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]Monitored object added, New count: {Count}",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId, monitoredObjects.Count);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}]Error in AddMonitoredObject",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, correlationId);
            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// The caller must hold the semaphore; the flag is written before the removal, so the object
    /// leaves the collection carrying the given state.
    /// </summary>
    private void RemoveMonitoredObject(
    PositionMonitoredObject positionMonitoredObject,
    Boolean isTriggered = false)
    {
        positionMonitoredObject.IsTriggered = isTriggered;
        Application.Current.Dispatcher.Invoke(
            () => monitoredObjects.Remove(positionMonitoredObject)
        );

        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] Monitored object removed, New count: {Count}, Triggered: {IsTriggered}",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, monitoredObjects.Count, isTriggered);
        // Cancelling before unsubscribing means any notification still arriving for this pair
        // picks up a cancelled token.
        if (monitoredObjects.Count <= 0)
        {
            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] Last monitored object removed, unsubscribing from positions",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
            positionMonitorCancellationTokenSource!.Cancel();
            positions.UnsubscribeObservableCollectionForKey(
                currencyPair,
                OnPositionsCollectionChanged);
        }
    }

    /// <summary>
    /// Runs on whichever thread raises the notification; only the opening log is written there, and
    /// all further work is passed to Executor.AvoidMainThread.
    /// </summary>
    private void OnPositionsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        string invocationId = Guid.NewGuid().ToString("N")[..8];
        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{InvocationId}] OnPositionsCollectionChanged  Action:{Action}, NewItems: {NewItems}, OldItems: {OldItems}, MonitoredObjects: {MonitoredObjects}, StopLoss: {LastRealPositionSide}",
            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId,
            e.Action, e.NewItems?.Count ?? 0, e.OldItems?.Count ?? 0, monitoredObjects.Count,
            lastMonitoringObjectRealPostionSide?.ToString() ?? "null");

        Executor.AvoidMainThread(async () =>
        {
            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Starting handler execution",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId);

            // Waiting here makes notifications run one after another, never while an add or
            // removal is in progress.
            await semaphore.WaitAsync();
            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Acquired semaphore",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId);

            try
            {
                RealPositionSide? sideBeforeNotification = lastMonitoringObjectRealPostionSide;
                // Triggered objects are skipped; since add and remove also need the semaphore held
                // here, this class does not change the collection during the loop.
                foreach (var monitoredObject in monitoredObjects.Where(x => !x.IsTriggered))
                {
                    logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] operating for type: {Type}, Triggered: {IsTriggered}",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type, monitoredObject.IsTriggered);
                    Position? targetedPosition = null;
                    try
                    {
                        // Condition gets the pair and the whole positions collection and returns
                        // the position to act on, or null when there is none; an exception skips
                        // only this object.
                        targetedPosition = monitoredObject.PositionMonitoringActions.Condition(currencyPair, positions);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Error executing position monitoring condition for type: {Type}",
                            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type);
                        continue;
                    }

                    if (targetedPosition == null)
                    {
                        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Position monitoring condition for type: {Type} not met",
                            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type);
                        continue;
                    }

                    logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Position found, " +
                        "Side: {Side}, Qty: {Quantity}, Entry: {EntryPrice}, " +
                        "LastMonitoringObjectRealPostionSide: {LastMonitoringObjectRealPostionSide}",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId,
                        targetedPosition.RealPositionSide, targetedPosition.Quantity, targetedPosition.EntryPrice,
                        lastMonitoringObjectRealPostionSide?.ToString() ?? "null");


                    // An Add notification, or a side other than the one recorded, starts the action;
                    // while no side is recorded yet (a position already open when watching
                    // started), any notification does. The field is shared by every monitored
                    // object, so each object compares against the side recorded before this
                    // notification.
                    bool shouldExecuteAction = e.Action == NotifyCollectionChangedAction.Add
                        || sideBeforeNotification != targetedPosition.RealPositionSide;
                    logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Decision evaluation for type: {Type}, Event: {Action}, " +
                        "ShouldExecute: {ShouldExecute}, " +
                        "NotificationIsList: {NotificationIsAdd}, RealSideIsDifferent: {RealSideIsDifferent}",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId,
                        monitoredObject.Type, e.Action, shouldExecuteAction,
                        e.Action == NotifyCollectionChangedAction.Add,
                        sideBeforeNotification != targetedPosition.RealPositionSide);

                    // Example: the recorded side is Long and a Replace notification yields a Short
                    // position. The first object runs and records Short, but the second still
                    // compares Long with Short and runs too. A later Replace that again yields
                    // Short runs neither.
                    if (shouldExecuteAction)
                    {
                        // The side is recorded before the action is awaited, so it stays recorded
                        // even if the action fails or is cancelled; a later non-Add notification
                        // with the same side will not run it again.
                        lastMonitoringObjectRealPostionSide = targetedPosition.RealPositionSide;
                        logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Executing action for type: {Type}, " +
                            "Condition met - PositionSide: {Side}, Quantity: {Quantity}, EntryPrice: {EntryPrice}",
                            currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId,
                            monitoredObject.Type, targetedPosition.RealPositionSide, targetedPosition.Quantity, targetedPosition.EntryPrice);

                        // The elapsed time is logged on success, cancellation and failure alike.
                        Stopwatch actionStopwatch = Stopwatch.StartNew();
                        try
                        {
                            await monitoredObject.PositionMonitoringActions.ActionAsync(currencyPair, targetedPosition, orders);
                            logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Action completed successfully for type: {Type}, Duration: {Duration}ms",
                                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type, actionStopwatch.ElapsedMilliseconds);
                        }
                        catch (OperationCanceledException ex)
                        {
                            // Cancellation is rethrown, so the remaining objects are not processed
                            // for this notification, while the finally block below still releases
                            // the semaphore.
                            logger.LogWarning(ex, "[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Action cancelled for type: {Type}, Duration: {Duration}ms",
                                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type, actionStopwatch.ElapsedMilliseconds);
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Other failures are only logged, and the loop moves on to the next
                            // object.
                            logger.LogError(ex, "[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Action failed for type: {Type}, Duration: {Duration}ms",
                                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId, monitoredObject.Type, actionStopwatch.ElapsedMilliseconds);
                            continue;
                        }
                    }
                }
                logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Handler execution completed",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId);
            }
            finally
            {
                // Releasing in finally keeps adds and removals from blocking for good after an
                // exception or cancellation in the loop.
                semaphore.Release();
                logger.LogInformation("[{ExchangeType}][{MarketType}][{Symbol}] [{CorrelationId}] Released semaphore",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, invocationId);
            }
        }, positionMonitorCancellationTokenSource!.Token);
    }
}
