/*
 * Keeps a watchlist's live market data flowing over a shared spreadsheet websocket.
 * Client-requested exchange/market keys and counted overlay holds are merged into one wire
 * subscription list. A register or abort message is sent only when that list changes, and incoming
 * socket rows are mapped to currency pairs and passed to the filtered book. Subscription and
 * socket-lifetime changes run under _paywallGate. The socket is started by InitializeService, by
 * an overlay hold, or when access returns while work is pending; it is stopped when both the
 * session count and the overlay holds reach zero, or when access is lost.
 */
using System.Net.WebSockets;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Spreadsheet;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist.Socket;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Common;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using Websocket.Client;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;

public class WatchlistFiltersService : InitializableService, IPaywallAware
{
    public WatchlistFilteredBook WatchlistFilteredBook => _watchlistFilteredBook;

    public EnhancedObservableCollection<CurrencyPair> FilteredCurrencyPairs
        => _screenerGenericConfiguration.FilteredCurrencyPairs;

    private readonly ExchangeInfoService _exchangeInfoService;

    private readonly JalbeDexSharedWebsocketContainer _jalbeDexSharedWebsocketContainer;

    private readonly ScreenerGenericConfiguration _screenerGenericConfiguration;

    private readonly IHandlingNotificationManager _handlingNotificationManager;

    private readonly IAuthenticator _authenticator;

    private readonly PaywallAccessCoordinator _paywallAccessCoordinator;

    private readonly IFundingService _fundingService;

    private readonly WatchlistFilteredBook _watchlistFilteredBook;

    /// <summary>
    /// Starts out holding every SpreadsheetMethod value.
    /// </summary>
    private HashSet<SpreadsheetMethod> _registeredMethods = Enum.GetValues<SpreadsheetMethod>().ToHashSet();

    /// <summary>
    /// A SemaphoreSlim with count 1, used as an async lock. Methods whose names end in "Locked"
    /// expect the caller to already hold it. The lock is not reentrant, so calling a gated public
    /// method from inside a locked section would wait forever.
    /// </summary>
    private readonly SemaphoreSlim _paywallGate = new(1);

    /// <summary>
    /// Incremented by InitializeService and decremented by StopAsync. Together with
    /// _mcpTotalOverlayHolds, it decides whether the socket may be stopped.
    /// </summary>
    private int _activeSessionRefCount;

    /// <summary>
    /// Set to true in StartSocketConnectionAsync before the first register, and back to false in
    /// StopSocketConnectionAsync. It records that the handlers are attached and subscriptions are
    /// being managed.
    /// </summary>
    private bool _socketConnected;

    /// <summary>
    /// True after a Subscription register has been sent with no AbortSession since. It decides
    /// whether a re-register must abort the old session first.
    /// </summary>
    private bool _socketRegistered;

    /// <summary>Merged market subscriptions currently sent on the spreadsheet socket.</summary>
    private List<MarketSubscriptionDto> _trackedMarketSubscriptions = [];

    /// <summary>Grid keys for which this client may request live watchlist data; drives merged socket subscriptions.</summary>
    private readonly HashSet<ExchangeAndMarketTypeKey> _clientSubscribedMarketKeys = [];

    /// <summary>
    /// Per-(exchange, market) count of <see cref="McpAddOverlayMarketAsync"/> holds layered on
    /// top of <see cref="_clientSubscribedMarketKeys"/>.
    /// </summary>
    private readonly Dictionary<ExchangeAndMarketTypeKey, int> _mcpVirtualSubscriptionsByKey = new();

    /// <summary>
    /// The sum of all holds across keys. It is decremented only while positive and is reset
    /// together with the dictionary when the socket stops.
    /// </summary>
    private int _mcpTotalOverlayHolds;

    public WatchlistFiltersService(AppConfiguration appConfiguration,
        ExchangeInfoService exchangeInfoService,
        JalbeDexSharedWebsocketContainer jalbeDexSharedWebsocketContainer,
        IAuthenticator authenticator,
        IHandlingNotificationManager handlingNotificationManager,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator,
        IFundingService fundingService,
        WatchlistNotifier watchlistNotifier,
        PriceUpdater priceUpdater)
    {
        _exchangeInfoService = exchangeInfoService;
        _jalbeDexSharedWebsocketContainer = jalbeDexSharedWebsocketContainer;
        _authenticator = authenticator;
        _handlingNotificationManager = handlingNotificationManager;
        _fundingService = fundingService;
        // The book is created here rather than injected, so each service instance owns its own
        // book.
        _watchlistFilteredBook = new WatchlistFilteredBook(appConfiguration.WatchlistGenericConfiguration,
            handlingNotificationManager, fundingService, watchlistNotifier, priceUpdater);
        _screenerGenericConfiguration = appConfiguration.ScreenerGenericConfiguration;
        // The coordinator receives this instance and the same gate that every locked method here
        // waits on.
        _paywallAccessCoordinator = createPaywallAccessCoordinator(this, _paywallGate);
    }

    /// <summary>
    /// The watchlist last handed to Filter.
    /// </summary>
    public WatchlistModel WatchlistModel { get; private set; } = null!;

    /// <summary>
    /// Makes the watchlist the filtered one: its enabled markets and the adders' markets go to the
    /// socket, then its filtered pairs are rebuilt from the book. IsFiltering stays set meanwhile.
    /// </summary>
    public void Filter(WatchlistModel watchlistModel)
    {
        WatchlistModel = watchlistModel;
        watchlistModel.IsFiltering = true;
        _watchlistFilteredBook.IsFiltering = true;

        // The task is discarded, so callers cannot await it. IsFiltering is the only sign that the
        // work has finished.
        _ = Task.Run(async () =>
        {
            try
            {
                // Union drops duplicates. For example, enabled {A,B} plus additional {B,C} gives
                // [A,B,C].
                var keys = watchlistModel.EnabledExchangeAndMarketTypeKeys
                    .Union(_watchlistFilteredBook.AdditionalCryptoExchangeAndMarketKeys)
                    .ToList();
                // This replaces the whole client key set, so switching watchlists drops the
                // previous watchlist's keys, while overlay holds are kept.
                await SyncMarketSubscriptionsAsync(keys);
                // The snapshot is taken only after the subscriptions have been synced.
                watchlistModel.FilteredCurrencyPairs = await _watchlistFilteredBook.SubscribeAndGetSnapshot(watchlistModel);
            }
            finally
            {
                // This runs in finally, so the flags are cleared even when the sync or the
                // snapshot throws.
                watchlistModel.IsFiltering = false;
                _watchlistFilteredBook.IsFiltering = false;
            }
        });
    }

    /// <summary>
    /// Filters the current watchlist again, e.g. after the adders changed.
    /// </summary>
    public void NotifyFiltered()
    {
        // WatchlistModel stays null until Filter is first called, so this does nothing before
        // then.
        if (WatchlistModel != null)
            Filter(WatchlistModel);
    }

    public async Task SyncMarketSubscriptionsAsync(
        IReadOnlyList<ExchangeAndMarketTypeKey> subscriptions,
        CancellationToken ct = default)
    {
        await _paywallGate.WaitAsync(ct);
        try
        {
            // The keys are stored even when the socket is down or access is missing.
            // StartSocketConnectionAsync later reads them through BuildEffectiveMarketKeySet.
            _clientSubscribedMarketKeys.Clear();
            foreach (var key in subscriptions)
                _clientSubscribedMarketKeys.Add(key);
            if (!_socketConnected || !_paywallAccessCoordinator.HasAccess)
                return;

            await ApplyCombinedMarketSubscriptionsToWebSocketLockedAsync(ct);
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    /// <summary>
    /// Adds a hold for the given exchange and market so that it stays part of the merged
    /// socket subscriptions; starts the socket when it is not yet connected.
    /// </summary>
    public async Task<bool> McpAddOverlayMarketAsync(ExchangeAndMarketTypeKey key, CancellationToken ct = default)
    {
        await _paywallGate.WaitAsync(ct);
        try
        {
            // Without access, no hold is recorded and the caller gets false.
            if (!_paywallAccessCoordinator.HasAccess)
                return false;

            // TryGetValue leaves before at 0 for a missing key, so the first hold stores 1.
            _mcpVirtualSubscriptionsByKey.TryGetValue(key, out var before);
            _mcpVirtualSubscriptionsByKey[key] = before + 1;
            _mcpTotalOverlayHolds++;
            if (!_socketConnected)
            {
                // Starting the socket applies the combined subscriptions itself, including this
                // new hold. The hold does not raise _activeSessionRefCount.
                await StartSocketConnectionAsync(ct);
                return true;
            }

            await ApplyCombinedMarketSubscriptionsToWebSocketLockedAsync(ct);
            return true;
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    public async Task McpRemoveOverlayMarketAsync(ExchangeAndMarketTypeKey key,
        CancellationToken ct = default)
    {
        await _paywallGate.WaitAsync(ct);
        try
        {
            // Removing a key that has no holds does nothing, and the total is left untouched.
            if (!_mcpVirtualSubscriptionsByKey.TryGetValue(key, out var current))
                return;

            current--;
            if (current <= 0)
                _mcpVirtualSubscriptionsByKey.Remove(key);
            else
                _mcpVirtualSubscriptionsByKey[key] = current;

            // This guard keeps the total from going below zero.
            if (_mcpTotalOverlayHolds > 0)
                _mcpTotalOverlayHolds--;

            // When disconnected or without access, only the counts change and nothing is sent.
            if (!_socketConnected || !_paywallAccessCoordinator.HasAccess)
                return;

            await ApplyCombinedMarketSubscriptionsToWebSocketLockedAsync(ct);
            // The socket stops only after the reduced set has been applied, and only when no
            // session and no hold remain. Usage that relies on overlays alone therefore ends with
            // the last removal.
            if (_activeSessionRefCount <= 0 && _mcpTotalOverlayHolds <= 0)
                await StopSocketConnectionAsync();
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    /// <summary>
    /// The client keys plus every key holding a positive overlay count. Duplicates collapse in the
    /// set.
    /// </summary>
    private HashSet<ExchangeAndMarketTypeKey> BuildEffectiveMarketKeySet()
    {
        var keys = new HashSet<ExchangeAndMarketTypeKey>(_clientSubscribedMarketKeys);
        foreach (var kv in _mcpVirtualSubscriptionsByKey)
            if (kv.Value > 0)
                keys.Add(kv.Key);
        return keys;
    }

    /// <summary>
    /// The mapper turns the effective key set into the wire list that is compared and sent below.
    /// </summary>
    private List<MarketSubscriptionDto> BuildDesiredMarketSubscriptions() =>
        WatchlistMarketSubscriptionMapper.AggregateFromKeys(BuildEffectiveMarketKeySet());

    /// <summary>Recomputes merged spreadsheet socket subscriptions and re-registers when the wire set changes.</summary>
    private async Task ApplyCombinedMarketSubscriptionsToWebSocketLockedAsync(CancellationToken ct)
    {
        var desired = BuildDesiredMarketSubscriptions();
        // The comparison depends on order. If the mapper returns the same subscriptions in a
        // different order, that counts as a change and forces a re-register.
        if (MarketSubscriptionListsEqual(_trackedMarketSubscriptions, desired))
            return;

        // Keeps its own copy as the baseline for the next comparison.
        _trackedMarketSubscriptions = CloneMarketSubscriptions(desired);
        // The book is cleared, and given the current effective keys, before the new register
        // message goes out.
        await _watchlistFilteredBook.Clear(BuildEffectiveMarketKeySet().ToList());
        await SendRegisterWebSocketMessageLockedAsync(desired, ct);
    }

    /// <summary>(Re)sends the register message; unregisters when the wire set is empty.</summary>
    private async Task SendRegisterWebSocketMessageLockedAsync(
        IReadOnlyList<MarketSubscriptionDto> marketSubs,
        CancellationToken ct)
    {
        // An empty set is expressed as an AbortSession through StopAsync rather than as an empty
        // Subscription message.
        if (marketSubs.Count == 0)
        {
            await _jalbeDexSharedWebsocketContainer.StopAsync(new WatchlistSocketMessage
            {
                Method = SpreadsheetMethod.AbortSession
            }, ct);
            _socketRegistered = false;
        }
        else
        {
            // The old session is aborted first, so only one registration is active when the new
            // one is started.
            if (_socketRegistered)
            {
                await _jalbeDexSharedWebsocketContainer.StopAsync(new WatchlistSocketMessage
                {
                    Method = SpreadsheetMethod.AbortSession
                }, ct);
                _socketRegistered = false;
            }

            await _jalbeDexSharedWebsocketContainer.StartAsync(CreateRegisterMessage(marketSubs), ct, true);
            _socketRegistered = true;
        }

        // The funding service receives the same list on every path, including an empty one.
        _fundingService.SyncQuotesStreamFuturesSubscriptions(marketSubs);
    }

    /// <summary>Sends the tracked subscriptions again, e.g. after the socket reconnected.</summary>
    private async Task ResendTrackedMarketSubscriptionsLockedAsync(CancellationToken ct)
    {
        // Nothing is recomputed here; the last tracked list is sent as it stands. Unlike the apply
        // path, there is no abort first, and the third argument follows _socketRegistered.
        var marketSubs = CloneMarketSubscriptions(_trackedMarketSubscriptions);
        if (marketSubs.Count == 0)
        {
            await _jalbeDexSharedWebsocketContainer.StopAsync(new WatchlistSocketMessage
            {
                Method = SpreadsheetMethod.AbortSession
            }, ct);
            _socketRegistered = false;
        }
        else
        {
            await _jalbeDexSharedWebsocketContainer.StartAsync(CreateRegisterMessage(marketSubs), ct, !_socketRegistered);
            _socketRegistered = true;
        }

        _trackedMarketSubscriptions = CloneMarketSubscriptions(marketSubs);
        _fundingService.SyncQuotesStreamFuturesSubscriptions(marketSubs);
    }

    /// <summary>
    /// Carries only the market subscriptions, with no recipients and no internal messages.
    /// </summary>
    private static WatchlistSocketMessage CreateRegisterMessage(IReadOnlyList<MarketSubscriptionDto> marketSubs) =>
        new()
        {
            Method = SpreadsheetMethod.Subscription,
            SpreadsheetSocketParams = new WatchlistSocketParams
            {
                Recipients = [],
                WatchlistSocketInternalParams = new WatchlistSocketInternalParams
                {
                    SpreadsheetSocketInternalMessages = null,
                    MarketSubscriptions = marketSubs.ToList()
                }
            }
        };

    protected override async Task InitializeService(CancellationToken ct = default)
    {
        await _paywallGate.WaitAsync(ct);
        try
        {
            // The count is raised before the access check. A session opened without access still
            // counts, so SetAccessAsync can start the socket once access arrives.
            _activeSessionRefCount++;
            if (!_paywallAccessCoordinator.HasAccess || _socketConnected)
                return;

            // Awaited while the gate is still held, so no other gated call can run until the start
            // finishes.
            await Task.Run(async () => await StartSocketConnectionAsync(ct), ct);
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    public async Task StopAsync()
    {
        await _paywallGate.WaitAsync();
        try
        {
            _activeSessionRefCount--;
            // Other sessions still need the socket.
            if (_activeSessionRefCount > 0)
                return;
            if (!_socketConnected)
            {
                // With no socket running, the count is reset to zero so extra StopAsync calls
                // leave no leftover.
                _activeSessionRefCount = 0;
                return;
            }

            // Remaining overlay holds keep the socket up. McpRemoveOverlayMarketAsync stops it
            // after the last hold, once the count is at or below zero.
            if (_mcpTotalOverlayHolds > 0)
                return;

            await Task.Run(async () => await StopSocketConnectionAsync());
            _activeSessionRefCount = 0;
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    private async Task StopSocketConnectionAsync()
    {
        // The handlers are detached first, so no message or reconnect handling runs during
        // teardown.
        _jalbeDexSharedWebsocketContainer.OnMessage -= HandleMessage;
        _jalbeDexSharedWebsocketContainer.OnReconnect -= HandleReconnectAsync;
        await _jalbeDexSharedWebsocketContainer.StopAsync(new WatchlistSocketMessage
        {
            Method = SpreadsheetMethod.AbortSession
        }, default);

        _socketRegistered = false;
        // Emptying the tracked list makes the next start compare against an empty baseline, which
        // forces a fresh register.
        _trackedMarketSubscriptions.Clear();
        await _watchlistFilteredBook.Clear();
        _fundingService.SyncQuotesStreamFuturesSubscriptions([]);
        _socketConnected = false;
        // Stopping, including on lost access, discards all overlay holds. Callers must add them
        // again afterwards.
        _mcpTotalOverlayHolds = 0;
        _mcpVirtualSubscriptionsByKey.Clear();
    }

    public async Task SetAccessAsync(bool currentAccess, bool previousAccess)
    {
        // Regaining access restarts the socket only when a session or a hold is waiting for it.
        // Losing access stops a running socket.
        if (currentAccess && (_activeSessionRefCount > 0 || _mcpTotalOverlayHolds > 0) && !_socketConnected)
            await Task.Run(async () => await StartSocketConnectionAsync());
        else if (!currentAccess && _socketConnected)
            await StopSocketConnectionAsync();
    }

    private void HandleMessage(ResponseMessage socketMessage)
    {
        // Close frames carry no data and are ignored.
        if (socketMessage.MessageType == WebSocketMessageType.Close)
            return;

        var result = WatchlistSocketMessage.FromResponseMessage(socketMessage);
        if (result is null)
            return;

        // Subscription and SpreadsheetNewUpdate are handled the same way: rows are mapped and
        // pushed into the book. Every other method is ignored.
        switch (result.Method)
        {
            case SpreadsheetMethod.Subscription:
            {
                var spreadsheetSocketInternalMessages = result.SpreadsheetSocketParams?.WatchlistSocketInternalParams?.SpreadsheetSocketInternalMessages;
                if (spreadsheetSocketInternalMessages is null)
                    return;

                var mappedMessages = MapInternalMessagesToCurrencyPairs(spreadsheetSocketInternalMessages);
                _watchlistFilteredBook.ProcessWatchlistUpdate(mappedMessages);
                break;
            }
            case SpreadsheetMethod.SpreadsheetNewUpdate:
            {
                var spreadsheetSocketInternalSummaryMessages = result.SpreadsheetSocketParams?.WatchlistSocketInternalParams?.SpreadsheetSocketInternalMessages;
                if (spreadsheetSocketInternalSummaryMessages is null)
                    return;
                
                var mappedMessages = MapInternalMessagesToCurrencyPairs(spreadsheetSocketInternalSummaryMessages);
                _watchlistFilteredBook.ProcessWatchlistUpdate(mappedMessages);
                break;
            }
        }
    }

    private List<MappedWatchlistSocketInternalMessage> MapInternalMessagesToCurrencyPairs(
        List<WatchlistSocketInternalMessage> messages)
    {
        var mapped = new List<MappedWatchlistSocketInternalMessage>();

        foreach (var message in messages)
        {
            // The IsFutures flag chooses Futures; otherwise the row is treated as Spot.
            var marketType = message.IsFutures ? MarketType.Futures : MarketType.Spot;
            var currencyPair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(message.Symbol, message.Exchange,
                marketType);

            if (currencyPair is null)
            {
                // For Binance, only the display-symbol lookup is used, and rows that miss it are
                // skipped.
                var skipRawLookup = message.Exchange is CommonExchangeType.Binance;

                currencyPair = skipRawLookup ? null : _exchangeInfoService.GetCurrencyPair(
                    message.Symbol,
                    message.Exchange,
                    marketType);
            }

            // Rows whose symbol matches no currency pair are dropped, so the result can be shorter
            // than the input.
            if (currencyPair is not null)
            {
                mapped.Add(new MappedWatchlistSocketInternalMessage(currencyPair, message));
            }
        }

        return mapped;
    }

    private async Task HandleReconnectAsync(CancellationToken ct)
    {
        // A quick check without the gate avoids waiting when nothing is active. It is repeated
        // inside the gate because the state can change while waiting.
        if (_activeSessionRefCount <= 0 && _mcpTotalOverlayHolds <= 0)
            return;

        await _paywallGate.WaitAsync(ct);
        try
        {
            if (_activeSessionRefCount <= 0 && _mcpTotalOverlayHolds <= 0)
                return;

            if (!_paywallAccessCoordinator.HasAccess)
                return;

            if (!_socketConnected)
                return;

            // The book is cleared before the tracked list is resent, so data from before the
            // reconnect does not mix with the new data.
            await _watchlistFilteredBook.Clear();
            await ResendTrackedMarketSubscriptionsLockedAsync(ct);
        }
        finally
        {
            _paywallGate.Release();
        }
    }

    private async Task StartSocketConnectionAsync(CancellationToken ct = default)
    {
        // Removing the handler before adding it keeps a single subscription when start runs more
        // than once.
        _jalbeDexSharedWebsocketContainer.OnMessage -= HandleMessage;
        _jalbeDexSharedWebsocketContainer.OnMessage += HandleMessage;
        await _watchlistFilteredBook.Clear();

        _jalbeDexSharedWebsocketContainer.OnReconnect -= HandleReconnectAsync;
        _jalbeDexSharedWebsocketContainer.OnReconnect += HandleReconnectAsync;

        // The flag is set before applying. Because the tracked list is empty after a stop, any
        // non-empty key set registers right away; an empty one sends nothing until keys are
        // supplied.
        _socketConnected = true;
        await ApplyCombinedMarketSubscriptionsToWebSocketLockedAsync(ct);
    }

    private static List<MarketSubscriptionDto> CloneMarketSubscriptions(
        IReadOnlyList<MarketSubscriptionDto> source)
    {
        if (source.Count == 0)
            return [];

        // Builds new DTOs carrying Exchange and MarketType, so the copy shares no objects with the
        // source.
        return source.Select(m => new MarketSubscriptionDto
        {
            Exchange = m.Exchange,
            MarketType = m.MarketType
        }).ToList();
    }

    private static bool MarketSubscriptionListsEqual(
        IReadOnlyList<MarketSubscriptionDto> left,
        IReadOnlyList<MarketSubscriptionDto> right)
    {
        var leftEmpty = left.Count == 0;
        var rightEmpty = right.Count == 0;
        if (leftEmpty && rightEmpty)
            return true;
        if (leftEmpty != rightEmpty || left.Count != right.Count)
            return false;

        // Compares position by position. For example, [(X,Spot),(Y,Futures)] against
        // [(Y,Futures),(X,Spot)] fails at i=0 and returns false.
        for (var i = 0; i < left.Count; i++)
        {
            if (left[i].Exchange != right[i].Exchange || left[i].MarketType != right[i].MarketType)
                return false;
        }

        return true;
    }
}
