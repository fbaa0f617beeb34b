/*
 * Keeps a screener subscription open over a shared websocket while callers hold leases and the
 * paywall grants access. Initialization and StopAsync change a lease count under one semaphore:
 * the session starts when a lease exists with access, and it stops when the last lease is
 * released. Incoming socket messages are parsed into density items, resolved to currency pairs and
 * split into buyer and seller updates for the ScreenerBook. Notifications are filtered by the
 * configuration for their market and passed to the notification manager. Reconnects and remote
 * config reloads clear the book and send a fresh subscription, and SetAccessAsync starts or stops
 * the session without changing the lease count.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Screener.Socket;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Common;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using System.Net.WebSockets;
using Websocket.Client;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class ScreenerService : InitializableService, JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall.IPaywallAware
{
    private readonly ExchangeInfoService exchangeInfoService;
    private readonly JalbeDexSharedWebsocketContainer jalbeDexSharedWebsocketContainer;
    private readonly ScreenerGenericConfiguration screenerGenericConfiguration;
    private readonly IHandlingNotificationManager notificationManager;
    /// <summary>
    /// A count of one lets only one lifecycle step run at a time; the same instance is also handed
    /// to the paywall coordinator factory.
    /// </summary>
    private readonly SemaphoreSlim lifecycleSemaphore = new(1, 1);
    private readonly JalbeDex.ApplicationCore.Helpers.PaywallAccessCoordinator paywallAccessCoordinator;
    private readonly JalbeDex.ApplicationCore.Services.IAuthenticator authenticator;
    private readonly ScreenerBook screenerBook;
    /// <summary>
    /// Counts initializations minus stops; the session is meant to stay up while this is above
    /// zero.
    /// </summary>
    private int lifecycleLeaseCount;
    /// <summary>
    /// Becomes true only after the websocket start call returns, and false after the stop and the
    /// book clear complete.
    /// </summary>
    private bool isSessionActive;

    public ScreenerBook ScreenerBook => screenerBook;

    public EnhancedObservableCollection<CurrencyPair> FilteredCurrencyPairs => screenerGenericConfiguration.FilteredCurrencyPairs;

    public ScreenerService(
        AppConfiguration appConfiguration,
        ExchangeInfoService exchangeInfoService,
        JalbeDexSharedWebsocketContainer jalbeDexSharedWebsocketContainer,
        JalbeDex.ApplicationCore.Services.IAuthenticator authenticator,
        IHandlingNotificationManager handlingNotificationManager,
        JalbeDex.ApplicationCore.Helpers.CreatePaywallAccessCoordinator createPaywallAccessCoordinator)
    {
        this.exchangeInfoService = exchangeInfoService;
        this.jalbeDexSharedWebsocketContainer = jalbeDexSharedWebsocketContainer;
        this.authenticator = authenticator;
        this.notificationManager = handlingNotificationManager;
        // The book and the service read the same configuration object, so filters and market
        // settings stay consistent between them.
        screenerBook = new ScreenerBook(appConfiguration.ScreenerGenericConfiguration, handlingNotificationManager);
        screenerGenericConfiguration = appConfiguration.ScreenerGenericConfiguration;
        // The coordinator receives this service as its IPaywallAware target along with the
        // lifecycle semaphore.
        paywallAccessCoordinator = createPaywallAccessCoordinator(this, lifecycleSemaphore);
    }

    public async Task EnsureActiveSessionAfterRemoteConfigAsync(CancellationToken ct = default)
    {
        // Without access nothing happens, so a config reload never opens a session for a locked
        // user.
        if (!paywallAccessCoordinator.HasAccess)
            return;

        // A running session is resubscribed in place, and one that is not running goes through the
        // normal initialization path.
        if (isSessionActive)
            await RestartSessionAsync(ct).ConfigureAwait(false);
        else
            await Initialize(ct).ConfigureAwait(false);
    }

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        await lifecycleSemaphore.WaitAsync(ct).ConfigureAwait(false);

        try
        {
            // The lease is counted before the access check, so a caller without access still holds
            // a lease, and a later grant through SetAccessAsync can start the session for it.
            lifecycleLeaseCount++;

            if (!paywallAccessCoordinator.HasAccess)
                return;

            if (!isSessionActive)
                await Task.Run(async () => await StartAsyncInternal(ct), ct).ConfigureAwait(false);
        }
        finally
        {
            lifecycleSemaphore.Release();
        }
    }

    public async Task StopAsync()
    {
        await lifecycleSemaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            lifecycleLeaseCount--;

            // With two leases, the first stop drops the count to 1 and returns; the second drops
            // it to 0 and tears the session down.
            if (lifecycleLeaseCount > 0)
                return;

            if (!isSessionActive)
            {
                // Resets the count if it went below zero, for example when StopAsync is called
                // with no matching initialization.
                lifecycleLeaseCount = 0;
                return;
            }

            await Task.Run(StopAsyncInternal).ConfigureAwait(false);

            lifecycleLeaseCount = 0;
        }
        finally
        {
            lifecycleSemaphore.Release();
        }
    }

    private async Task StartAsyncInternal(CancellationToken cancellationToken = default)
    {
        // Removing the handler before adding it keeps exactly one subscription even when start
        // runs twice.
        jalbeDexSharedWebsocketContainer.OnMessage -= HandleMessage;
        jalbeDexSharedWebsocketContainer.OnMessage += HandleMessage;

        // Clearing before subscribing keeps rows from a previous session out of the new snapshot.
        await screenerBook.Clear().ConfigureAwait(false);

        await jalbeDexSharedWebsocketContainer.StartAsync(new ScreenerSocketMessage
        {
            Method = ScreenerMethod.Subscription
        }, cancellationToken, true).ConfigureAwait(false);

        isSessionActive = true;

        // The reconnect handler is attached only once the session is marked active, and it is
        // removed again on stop.
        jalbeDexSharedWebsocketContainer.OnReconnect -= RestartSessionAsync;
        jalbeDexSharedWebsocketContainer.OnReconnect += RestartSessionAsync;
    }

    private async Task StopAsyncInternal()
    {
        // Handlers are detached before the abort and the clear, so no late message repopulates the
        // book after it is emptied.
        jalbeDexSharedWebsocketContainer.OnMessage -= HandleMessage;
        jalbeDexSharedWebsocketContainer.OnReconnect -= RestartSessionAsync;

        await jalbeDexSharedWebsocketContainer.StopAsync(new ScreenerSocketMessage
        {
            Method = ScreenerMethod.AbortSession
        }).ConfigureAwait(false);

        await screenerBook.Clear().ConfigureAwait(false);

        isSessionActive = false;
    }

    public async Task SetAccessAsync(bool currentAccess, bool previousAccess)
    {
        // Access alone does not start a session; a caller must still hold a lease, and a session
        // that is already running is left alone.
        if (currentAccess && lifecycleLeaseCount > 0 && !isSessionActive)
        {
            await Task.Run(async () => await StartAsyncInternal()).ConfigureAwait(false);
            return;
        }

        // Losing access stops the session but keeps the lease count, so access returning later can
        // restart it.
        if (!currentAccess && isSessionActive)
            await Task.Run(async () => await StopAsyncInternal()).ConfigureAwait(false);
    }

    private void HandleMessage(ResponseMessage message)
    {
        // Close frames carry no screener data.
        if (message.MessageType == WebSocketMessageType.Close)
            return;

        var screenerMessage = ScreenerSocketMessage.FromResponseMessage(message);

        // Messages that do not parse into a screener message are dropped.
        if (screenerMessage == null)
            return;

        switch (screenerMessage.Method)
        {
            // Snapshot and incremental density messages are handled the same way; methods not
            // listed here are ignored.
            case ScreenerMethod.Subscription:
                var allItems = screenerMessage.ScreenerSocketParams?.ScreenerSocketInternalParams.ScreenerSocketMessages;

                if (allItems == null)
                    return;

                screenerBook.ProcessScreenerUpdate(ProcessScreenerItems(allItems));
                break;

            case ScreenerMethod.NewDensity:
                var items = screenerMessage.ScreenerSocketParams?.ScreenerSocketInternalParams.ScreenerSocketMessages;

                if (items == null)
                    return;

                screenerBook.ProcessScreenerUpdate(ProcessScreenerItems(items));
                break; 

            case ScreenerMethod.NewNotification:
                var notifications = screenerMessage.ScreenerSocketParams?.ScreenerSocketInternalParams.ScreenerSocketNotifications;

                if (notifications == null)
                    return;

                ProcessScreenerNotifications(notifications);
                break;
        }
    }

    private (List<ScreenerUpdate> buyers, List<ScreenerUpdate> sellers) ProcessScreenerItems(List<ScreenerSocketMessageInternal> items)
    {
        List<ScreenerUpdate> buyers = new();
        List<ScreenerUpdate> sellers = new();

        // Only items strictly away from the spread count: a distance of 0.5 is kept, while 0 or a
        // negative value is dropped.
        var validItems = items.Where(x => x.DistanceFromSpreadPercent > 0);

        foreach (var item in validItems)
        {
            // The pair is found by display symbol, exchange and market type, with futures chosen
            // when IsFutures is set; items whose pair is unknown are skipped silently.
            var currencyPair = exchangeInfoService.GetCurrencyPairByDisplaySymbol(
                item.Symbol,
                item.Exchange,
                item.IsFutures ? MarketType.Futures : MarketType.Spot
            );

            if (currencyPair != null)
            {
                var screenerUpdateModel = new ScreenerUpdate(
                    currencyPair,
                    item.PriceLevel,
                    item.PriceLevelVolume,
                    item.BaseVolume,
                    item.DistanceFromSpreadPercent,
                    item.FoundTimestamp,
                    item.IsBuyer,
                    item.Volatility,
                    item.Delta,
                    item.DeltaTime,
                    item.DensityErosionTime,
                    item.PercentageDelta
                );

                // Each item goes to exactly one side list based on its IsBuyer flag.
                if (item.IsBuyer)
                    buyers.Add(screenerUpdateModel);
                else
                    sellers.Add(screenerUpdateModel);
            }
        }

        return (buyers, sellers);
    }

    private void ProcessScreenerNotifications(List<ScreenerSocketNotificationInternal> notifications)
    {
        // Entries carrying the dummy asset symbol are skipped before any lookup.
        foreach (var notification in notifications.Where(x => x.Symbol != Assets.Dummy))
        {
            var currencyPair = exchangeInfoService.GetCurrencyPairByDisplaySymbol(notification.Symbol, notification.Exchange,  notification.IsFutures ? MarketType.Futures : MarketType.Spot);

            if (currencyPair == null)
                continue;

            var marketType = notification.IsFutures ? MarketType.Futures : MarketType.Spot;
            var config = screenerGenericConfiguration.GetMarketConfiguration(notification.Exchange, marketType);
            
            // An alert is shown only when its market configuration exists and both the market and
            // its notifications are enabled.
            if (config == null || !config.IsNotificationsEnabled || !config.IsEnabled)
                continue;

            // The triggered alerts are computed from the notification checked against that
            // market's configuration.
            var triggered = AlertTriggerEvaluator.MapTriggeredAlerts(notification, config);

            notificationManager.ShowAndAddScreenerAlert(
                triggered,
                notification,
                currencyPair,
                FilteredCurrencyPairs,
                NotificationType.Screener);
        }
    }

    private async Task RestartSessionAsync(
        CancellationToken cancellationToken)
    {
        // This early check avoids waiting on the semaphore when no caller holds a lease; the
        // conditions are checked again after acquiring it because they can change while waiting.
        if (lifecycleLeaseCount <= 0)
            return;

        await lifecycleSemaphore.WaitAsync(cancellationToken)
            .ConfigureAwait(false);

        try
        {
            if (lifecycleLeaseCount <= 0 || !paywallAccessCoordinator.HasAccess || !isSessionActive)
                return;

            // The book is emptied before resubscribing so the new subscription starts from an
            // empty book; this path passes false as the final start argument, while the first
            // start passes true.
            await screenerBook.Clear().ConfigureAwait(false);

            await jalbeDexSharedWebsocketContainer.StartAsync(new ScreenerSocketMessage
            {
                Method = ScreenerMethod.Subscription
            }, cancellationToken, false).ConfigureAwait(false);
        }
        finally
        {
            lifecycleSemaphore.Release();
        }
    }
}
