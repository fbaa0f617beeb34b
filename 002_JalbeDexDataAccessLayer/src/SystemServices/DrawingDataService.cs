/*
 * Keeps the drawn levels (lines, rectangles, densities, trigger zones) for each currency pair,
 * together with the subscribers watching that pair, inside a dictionary owned by the application
 * configuration. Each change runs through Executor.AvoidMainThread, updates the lists under _gate,
 * pushes copied lists to subscribers through RefreshLevels, and then calls
 * NotifyConfigurationChanged so the configuration can save them. ValidateLevels compares a new
 * price against the stored levels, marks crossed ones as triggered, shows one signal notification
 * and raises LevelTriggered on the main thread. Density levels are also registered with the
 * Cerberus service; moving or removing them stops the matching Cerberus block. InitializeService
 * fills the dictionary from levels loaded with the configuration.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Cerberus;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;

namespace JalbeDex.DataAccessLayer.SystemServices;

/// <summary>
///     Сервис для управления уровнями стакана
/// </summary>
public class DrawingDataService(
    AppConfiguration appConfiguration,
    ExchangeInfoService exchangeInfoService,
    ISoundManager soundManager,
    ICerberusService cerberusService,
    IHandlingNotificationManager notificationManager,
    ILogger<DrawingDataService> logger) : InitializableService
{
    /// <summary>
    /// Reverse index from subscriber to the one pair it is attached to, so UnsubscribeFromUpdates
    /// can find the right subscriber list without scanning every pair.
    /// </summary>
    private readonly ConcurrentDictionary<ILevelsSubscriber, CurrencyPair>
        _subscribersMap = new();

    /// <summary>
    ///     Вызывается после срабатывания уровней, чтобы подсветить инструмент и вкладку.
    /// </summary>
    public event EventHandler<(CurrencyPair, IReadOnlyList<GenericLevel> retainedLevels, bool canPlaySounds,
        bool notifyPerLevel, int repeatCount)>? LevelTriggered;

    /// <summary>
    /// Serializes every read and change of the level and subscriber lists. The dictionary is
    /// concurrent, but the lists inside it are plain List&lt;T&gt;, so they are only touched inside
    /// EnterScope blocks.
    /// </summary>
    private readonly Lock _gate = new();

    /// <summary>
    /// Tuple of (levels, subscribers) per pair. It lives in the configuration object, which is why
    /// each change here is followed by NotifyConfigurationChanged. The null-forgiving operator at
    /// each use expects the configuration to have created it before any call.
    /// </summary>
    private ConcurrentDictionary<CurrencyPair, (List<GenericLevel>, List<ILevelsSubscriber>)>?
        Data => appConfiguration.DrawingDataConfiguration.Levels;

    /// <summary>
    /// Time of the last Cerberus registration request, used to throttle
    /// ReRegisterDensityInCerberusAsync. It is read and written outside _gate.
    /// </summary>
    private DateTime _lastCerberusSignalRequestTime = DateTime.MinValue;

    /// <summary>
    /// Shared by all pairs, so signal notifications from ValidateLevels are spaced at least 1.5
    /// seconds apart across the whole service, not per pair.
    /// </summary>
    private DateTime _lastLevelSoundHintTime = DateTime.MinValue;

    /// <summary>
    ///     Типы уровней, которые при включённых «вечных» уровнях не помечаются сработавшими
    /// </summary>
    private static readonly HashSet<GenericLevelType> AllowedFamilyTypes =
        [GenericLevelType.Density, GenericLevelType.Line, GenericLevelType.Rectangle, GenericLevelType.TriggerZone];

    /// <summary>
    /// LoadLevels runs on the thread pool, and initialization completes when every loaded pair has
    /// been placed in Data.
    /// </summary>
    protected override Task InitializeService(CancellationToken ct = default)
    {
        return Task.Run(LoadLevels);
    }

    /// <summary>
    ///     Подписывается на обновления уровней
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <param name="subscriber"></param>
    /// <returns></returns>
    public Task SubscribeToUpdates(CurrencyPair currencyPair,
        ILevelsSubscriber subscriber)
    {
        // The body runs under _gate, so subscribing cannot interleave with a level change for the
        // same pair.
        return Executor.AvoidMainThread(() =>
        {
            using (_gate.EnterScope())
            {
                // Creates empty lists for a pair not seen before, so a subscriber can attach
                // before any level exists. Later calls to AddLevel reuse these same lists.
                var (levels, levelsSubscribers) = Data!.GetOrAdd(currencyPair, ([], []));

                // A repeated subscription to the same pair is a no-op and does not resend the
                // current levels.
                if (levelsSubscribers.Contains(subscriber)) return Task.CompletedTask;
                levelsSubscribers.Add(subscriber);

                // The map keeps one pair per subscriber. Subscribing the same subscriber to a
                // second pair repoints the map and takes it out of the first pair's list.
                if (_subscribersMap.TryGetValue(subscriber, out var oldPair) && !oldPair.Equals(currencyPair) && Data!.TryGetValue(oldPair, out var oldItem))
                    oldItem.Item2.Remove(subscriber);
                // After the map is repointed, the subscriber gets the cached levels as both the
                // full list and the new-levels list. NotifyUpdatesUi sends copies, so the
                // subscriber never holds Data's own list.
                _subscribersMap.AddOrUpdate(subscriber, currencyPair,
                    (_, _) => currencyPair);

                // Отдаём сразу то, что уже есть в кеше
                NotifyUpdatesUi(subscriber, levels, levels);
                return Task.CompletedTask;
            }
        });
    }

    /// <summary>
    ///     Отписывает подписчика от обновлений
    /// </summary>
    /// <returns></returns>
    public Task UnsubscribeFromUpdates(ILevelsSubscriber subscriber)
    {
        // A null subscriber returns before taking the lock.
        if (subscriber is null) return Task.CompletedTask;

        return Executor.AvoidMainThread(() =>
        {
            using (_gate.EnterScope())
            {
                // A subscriber that never subscribed, or was already removed, leaves everything
                // unchanged.
                if (!_subscribersMap.TryGetValue(subscriber, out var currencyPair)) return Task.CompletedTask;
                // Removes the subscriber only from the pair recorded in the map.
                // SubscribeToUpdates keeps it in at most one pair's list.
                if (Data!.TryGetValue(currencyPair, out var item))
                    if (item.Item2.Contains(subscriber))
                        item.Item2.Remove(subscriber);

                // Удаляем мапинг пары для подписчика
                _subscribersMap.TryRemove(subscriber, out _);
                return Task.CompletedTask;
            }
        });
    }

    /// <summary>
    ///     Уведомляет подписчиков об обновлениях
    /// </summary>
    /// <param name="b"></param>
    /// <param name="e"></param>
    /// <param name="newLevels"></param>
    /// <param name="removedLevels"></param>
    /// <param name="movedLevels"></param>
    private static void NotifyUpdates(ILevelsSubscriber b,
        List<GenericLevel> e,
        List<GenericLevel>? newLevels = null,
        List<GenericLevel>? removedLevels = null,
        List<GenericLevel>? movedLevels = null)
    {
        // Hands the lists to RefreshLevels without copying them. Copies are made by the two
        // callers of this overload.
        b.RefreshLevels(e, newLevels, removedLevels, movedLevels);
    }

    /// <summary>
    ///     Уведомляет подписчика об обновлениях, передавая копии списков
    /// </summary>
    /// <param name="b"></param>
    /// <param name="e"></param>
    /// <param name="newLevels"></param>
    /// <param name="removedLevels"></param>
    /// <param name="movedLevels"></param>
    private static void NotifyUpdatesUi(ILevelsSubscriber b,
        List<GenericLevel> e,
        List<GenericLevel>? newLevels = null,
        List<GenericLevel>? removedLevels = null,
        List<GenericLevel>? movedLevels = null)
    {
        // ToList gives new lists holding the same GenericLevel references. Adding or removing
        // levels in Data later does not change what the subscriber received, but changes made to a
        // level object are still visible to it.
        e = e.ToList();
        newLevels = newLevels?.ToList();
        removedLevels = removedLevels?.ToList();
        movedLevels = movedLevels?.ToList();

        NotifyUpdates(b, e, newLevels, removedLevels, movedLevels);
    }

    /// <summary>
    ///     Уведомляет подписчиков об обновлениях
    /// </summary>
    /// <param name="levelsSubscribers"></param>
    /// <param name="e"></param>
    /// <param name="newLevels"></param>
    /// <param name="removedLevels"></param>
    /// <param name="movedLevels"></param>
    private static void NotifyUpdates(List<ILevelsSubscriber> levelsSubscribers,
        List<GenericLevel> e,
        List<GenericLevel>? newLevels = null,
        List<GenericLevel>? removedLevels = null,
        List<GenericLevel>? movedLevels = null)
    {
        // One copy is made before the loop, and every subscriber in this call receives the same
        // list instances.
        e = e.ToList();
        newLevels = newLevels?.ToList();
        removedLevels = removedLevels?.ToList();
        movedLevels = movedLevels?.ToList();

        foreach (var x in levelsSubscribers) NotifyUpdates(x, e, newLevels, removedLevels, movedLevels);
    }

    /// <summary>
    ///     Получает уровни для валютной пары
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <returns></returns>
    public List<GenericLevel> GetLevels(CurrencyPair currencyPair)
    {
        // Returns Data's live list without taking _gate. A pair with no entry gets a fresh empty
        // list that is not stored.
        return Data!.TryGetValue(currencyPair, out var item) ? item.Item1 : [];
    }

    /// <summary>
    ///     Проверяет уровни на их соответствие текущей цене
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <param name="price"></param>
    /// <returns></returns>
    public async Task ValidateLevels(CurrencyPair currencyPair, decimal price)
    {
        // Assigned inside the lambda only when at least one level was crossed. It drives the
        // LevelTriggered event after the locked section.
        List<GenericLevel>? retainedLevels = null;

        await Executor.AvoidMainThread(() =>
        {
            (List<GenericLevel>, List<ILevelsSubscriber>)? updatedItem = null;

            using (_gate.EnterScope())
            {
                // An unknown pair gets an empty entry. Its level list is empty, so the check below
                // returns right away.
                if (!Data!.TryGetValue(currencyPair, out var item))
                {
                    item = ([], []);
                    Data!.TryAdd(currencyPair, item);
                }

                // One UTC instant is used for every level in the batch, so all sloped trigger
                // zones are evaluated at the same moment.
                var triggerTime = DateTime.UtcNow;

                // Skips levels already triggered. A Sell level fires when the price is at or below
                // its trigger price, and a Buy level fires when the price is at or above it. For
                // example, a Buy level at 100 fires at a price of 100.5 but not at 99.
                var validatedLevels = item.Item1.Where(level => !level.IsTriggered)
                    .Where(level =>
                        (level.Side == TradingOperationType.Sell && price <= GetLevelTriggerPrice(level, triggerTime)) || (level.Side == TradingOperationType.Buy && price >= GetLevelTriggerPrice(level, triggerTime)))
                    .ToList();

                // When nothing crossed, there is no notification, no save and no event, and
                // retainedLevels stays null.
                if (validatedLevels.Count == 0) return Task.CompletedTask;
                // Takes the snapshot before the loop. The copies hold the same level objects, so
                // the IsTriggered changes below still reach subscribers.
                updatedItem = (item.Item1.ToList(), item.Item2.ToList());
                retainedLevels = validatedLevels;

                var shouldNotify = false;
                var now = DateTime.Now;
                // Uses local time, unlike the UTC triggerTime. The 1.5-second spacing is measured
                // against the shared _lastLevelSoundHintTime.
                var canPlaySound = (now - _lastLevelSoundHintTime).TotalSeconds >= 1.5;
                var cfgChanged = false;

                // Shows at most one notification per call, for the first Density or TriggerZone
                // level in the batch. For example, with a batch of [Line, Density, TriggerZone],
                // the notification uses the level title and header. Line and Rectangle levels
                // never produce a notification here.
                foreach (var level in validatedLevels)
                {
                    if ((level.Type is GenericLevelType.Density or GenericLevelType.TriggerZone)
                        && !shouldNotify
                        && canPlaySound)
                    {
                        shouldNotify = true;
                        _lastLevelSoundHintTime = now;
                        // A TriggerZone level picks the zone texts, and any other type here
                        // (Density) picks the level texts.
                        var title = level.Type == GenericLevelType.TriggerZone
                            ? SignalData.SignalZoneTriggered
                            : SignalData.SignalLevelTriggered;
                        var header = level.Type == GenericLevelType.TriggerZone
                            ? SignalData.SignalTypeZone
                            : SignalData.SignalTypeLevel;
                        // The price is formatted with the invariant culture, and trailing zeros
                        // are trimmed before a trailing dot. For example, 101.2500 becomes
                        // "101.25" and 100.000 becomes "100".
                        notificationManager.ShowNotification(title,
                            $"{header}{SignalData.SignalTickerLabel}{currencyPair.DisplaySymbol}{SignalData.SignalExchangeLabel}{currencyPair.ExchangeType}{SignalData.SignalMarketTypeLabel}{currencyPair.MarketType}{SignalData.SignalPriceLabel}{price.ToString(CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.')}",
                            currencyPair, notificationType: NotificationType.Signal);
                    }

                    // With EternalLevels on, a level whose type is in AllowedFamilyTypes keeps
                    // IsTriggered false and matches again on the next call. It still counts toward
                    // the notification and the event, but it does not set cfgChanged.
                    if (appConfiguration.OrderBookGenericConfiguration.EternalLevels &&
                        AllowedFamilyTypes.Contains(level.Type)) continue;
                    level.IsTriggered = true;
                    cfgChanged = true;
                }

                // Сохраняем факт срабатывания в конфигурацию один раз за пакет уровней,
                // чтобы Triggered-флаг переживал перезапуск приложения
                if (cfgChanged)
                    appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();
            }

            // Subscribers are notified outside the lock with the snapshot and no delta lists. This
            // also happens when every crossed level was eternal.
            if (updatedItem is { } updated)
                NotifyUpdates(updated.Item2, updated.Item1);

            return Task.CompletedTask;
        });

        // Returns when the locked section found no crossed level.
        if (retainedLevels is null || retainedLevels.Count == 0) return;

        var highlightInstrument = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredInstrumentHighlight;
        var highlightTab = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabHighlight;
        var openTab = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabOpen;
        var repeatCount = appConfiguration.WorkspaceGenericConfiguration.LevelTriggeredHighlightRepeatCount;

        // When all three workspace options are off, LevelTriggered is not raised. openTab only
        // gates the event; it is not passed in the tuple.
        if (!highlightInstrument && !highlightTab && !openTab)
            return;

        // Сообщаем о сработавших уровнях на главном потоке
        Executor.UseMainThread(() =>
        {
            // The tuple's canPlaySounds slot receives the instrument-highlight option, and its
            // notifyPerLevel slot receives the tab-highlight option.
            LevelTriggered?.Invoke(this, (currencyPair, retainedLevels, highlightInstrument, highlightTab,
                repeatCount));
        });
    }

    /// <summary>
    ///     Оповещает о срабатывании плотности, полученном из Cerberus.
    /// </summary>
    /// <param name="currencyPair">Валютная пара</param>
    /// <param name="targetPrice">Цена для уровня</param>
    public void NotifyDensityTriggered(CurrencyPair currencyPair, decimal targetPrice)
    {
        // Uses the same three-option gate as ValidateLevels. The level built below is not added to
        // Data, and subscribers are not notified.
        var canPlaySound = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredInstrumentHighlight;
        var canPlayTabSound = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabHighlight;
        var canOpenTab = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabOpen;
        var repeatCount = appConfiguration.WorkspaceGenericConfiguration.LevelTriggeredHighlightRepeatCount;

        if (!canPlaySound && !canPlayTabSound && !canOpenTab)
            return;

        // A synthetic Buy Density level that is already triggered and carries the Cerberus target
        // price, so handlers can treat it like a crossed level.
        var level = new GenericLevel
        {
            Price = targetPrice,
            TimeStamp = DateTime.UtcNow,
            Type = GenericLevelType.Density,
            Side = TradingOperationType.Buy,
            IsTriggered = true
        };

        // The list is built inside the main-thread callback and passed as the event's retained
        // levels.
        Executor.UseMainThread(() =>
        {
            var retainedLevels = new List<GenericLevel> { level };
            LevelTriggered?.Invoke(this, (currencyPair, retainedLevels, canPlaySound, canPlayTabSound,
                repeatCount));
        });
    }

    /// <summary>
    ///     Отправляет намерение уведомить о триггере последствий ставки финансирования.
    /// </summary>
    /// <param name="currencyPair">Валютная пара</param>
    public void NotifyFundingTriggered(CurrencyPair currencyPair)
    {
        // Unlike NotifyDensityTriggered, no option gates this method, so the event is raised
        // whatever the options are set to.
        var canPlaySound = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredInstrumentHighlight;
        var canPlayTabSound = appConfiguration.WorkspaceGenericConfiguration.EnableLevelTriggeredTabHighlight;
        var repeatCount = appConfiguration.WorkspaceGenericConfiguration.LevelTriggeredHighlightRepeatCount;
        // The synthetic level has a price of zero and is not stored in Data.
        var level = new GenericLevel
        {
            Price = 0M,
            TimeStamp = DateTime.UtcNow,
            Type = GenericLevelType.Density,
            Side = TradingOperationType.Buy,
            IsTriggered = true
        };

        // Raises the event on the main thread with a single-element list.
        Executor.UseMainThread(() =>
        {
            LevelTriggered?.Invoke(this,
                (currencyPair, [level], canPlaySound, canPlayTabSound, repeatCount));
        });
    }

    /// <summary>
    ///     Перемещает уровень в указанное место
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <param name="newPrice"></param>
    /// <param name="level"></param>
    /// <param name="timeStampCoords"></param>
    /// <returns></returns>
    public async Task MoveLevel(CurrencyPair currencyPair, decimal newPrice,
        GenericLevel level, DateTime? timeStampCoords)
    {
        await Executor.AvoidMainThread(() =>
        {
            CerberusDeleteLevel? densityToDelete = null;

            using (_gate.EnterScope())
            {
                // A missing timestamp becomes the current UTC time.
                var timeStamp = timeStampCoords ?? DateTime.UtcNow;

                // GetOrAdd creates an empty entry for an unknown pair. The Contains check then
                // fails, so nothing else happens.
                var item = Data!.GetOrAdd(currencyPair, ([], []));

                // Only a level that is still in this pair's list is moved. Otherwise there is no
                // change, no notification and no save.
                if (item.Item1.Contains(level))
                {
                    // Блок Cerberus привязан к прежней цене — снимаем его
                    if (level is
                        {
                            // A density counts as registered only when both Cerberus ids are set.
                            // Clearing them leaves the level unregistered; registration at the new
                            // price happens in ReRegisterSignalLevelInCerberus, not here.
                            Type: GenericLevelType.Density, CerberusLevelId: not null, CerberusId: not null
                        })
                    {
                        // The ids are captured before they are cleared, so the stop request still
                        // names the old block.
                        densityToDelete = new CerberusDeleteLevel
                        {
                            CerberusID = level.CerberusId,
                            LevelID = level.CerberusLevelId
                        };
                        level.CerberusId = null;
                        level.CerberusLevelId = null;
                    }

                    // Обновляем физические координаты
                    level.TimeStamp = timeStamp;
                    // The second point (Price2, TimeStamp2) is left as it is. MoveTrendLevel moves
                    // both points.
                    level.Price = newPrice;

                    // Сбрасываем флаг срабатывания при перемещении уровня
                    level.IsTriggered = false;

                    // Публикуем изменение для всех подписчиков
                    NotifyUpdates(item.Item2, item.Item1, movedLevels: [level]);

                    // Saves the configuration while still holding the lock.
                    appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();
                }
            }

            // StopCerberus is called after the lock is released, and its result is neither awaited
            // nor checked.
            if (densityToDelete is not null)
                cerberusService.StopCerberus(densityToDelete);

            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     Перемещает фигуру-зону без потери её формы.
    /// </summary>
    public async Task MoveTrendLevel(CurrencyPair currencyPair, GenericLevel level,
        decimal newPrice, DateTime newTimeStamp,
        decimal newPrice2, DateTime newTimeStamp2)
    {
        // Uses the same lock-then-notify pattern as MoveLevel, but sets both points so a zone
        // keeps its shape.
        await Executor.AvoidMainThread(() =>
        {
            using (_gate.EnterScope())
            {
                // An unknown pair gets an empty entry, and the Contains check below then returns
                // early.
                var item = Data!.GetOrAdd(currencyPair, ([], []));

                // A level that is not in this pair's list is ignored.
                if (!item.Item1.Contains(level))
                    return Task.CompletedTask;

                // Cerberus ids are left untouched here, unlike in MoveLevel.
                level.TimeStamp = newTimeStamp;
                level.Price = newPrice;
                level.TimeStamp2 = newTimeStamp2;
                level.Price2 = newPrice2;

                // Сбрасываем флаг срабатывания при перемещении
                level.IsTriggered = false;

                // Публикуем изменение для всех подписчиков
                NotifyUpdates(item.Item2, item.Item1, movedLevels: [level]);

                // Saves only after a real move, while still holding the lock.
                appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();
            }

            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     Перерегистрирует сигнальный блок в Cerberus после перетаскивания его кластера по биржевому стакану.
    ///     Блок привязан к цене кластера, поэтому после перемещения его нужно заводить уже на новой цене.
    ///     Обычные горизонтали и зоны (Line/Rectangle/Triggerzone) у Cerberus регистрации не имеют — для них метод ничего не делает.
    /// </summary>
    /// <param name="currencyPair">Валютная пара уровня</param>
    /// <param name="level">Перемещённый уровень</param>
    public Task ReRegisterSignalLevelInCerberus(CurrencyPair currencyPair, GenericLevel level)
    {
        // Every type other than Density returns a completed task without touching Cerberus.
        if (level.Type != GenericLevelType.Density)
            return Task.CompletedTask;

        // The task returned here finishes after Cerberus answers and the ids are stored, or after
        // a failure is swallowed.
        return ReRegisterDensityInCerberusAsync(currencyPair, level);
    }

    /// <summary>
    ///     Добавляет уровень в конфигурацию и публикует обновление для всех подписчиков
    /// </summary>
    /// <param name="currencyPair">Валютная пара</param>
    /// <param name="price">Цена уровня</param>
    /// <param name="side">Сторона уровня</param>
    public async Task AddLevel(CurrencyPair currencyPair, decimal price, TradingOperationType side, GenericLevelType type, DateTime? timeStampCoords = null, Guid? figureId = null, bool? canDrag = null, string? customStrokeColorHex = null, float? customStrokeWidth = null, DateTime? secondTimestamp = null, decimal? secondPrice = null)
    {
        await Executor.AvoidMainThread(() =>
        {
            GenericLevel level;
            (List<GenericLevel> levels, List<ILevelsSubscriber> levelsSubscribers) item;

            using (_gate.EnterScope())
            {
                // Creates the pair entry if needed, so the first level for a pair can be added
                // before anyone subscribes.
                item = Data!.GetOrAdd(currencyPair, ([], []));

                // A FigureId that is missing or Guid.Empty is replaced with a new Guid. CanDrag
                // defaults to true.
                level = new GenericLevel
                {
                    TimeStamp = timeStampCoords ?? DateTime.UtcNow,
                    Price = price,
                    Side = side,
                    Type = type,
                    FigureId = figureId is { } fid && fid != Guid.Empty ? fid : Guid.NewGuid(),
                    CanDrag = canDrag ?? true,
                    CustomStrokeColorHex = customStrokeColorHex,
                    CustomStrokeWidth = customStrokeWidth,
                    TimeStamp2 = secondTimestamp,
                    Price2 = secondPrice
                };

                // After the add, item is replaced with copies so the notification below runs
                // outside the lock on a stable snapshot.
                item.levels.Add(level);
                item = (item.levels.ToList(), item.levelsSubscribers.ToList());
            }

            // The full list is sent together with the new level as the only entry in newLevels.
            NotifyUpdates(item.levelsSubscribers, item.levels, [level]);

            // Registration is fire-and-forget, so AddLevel finishes before Cerberus answers. The
            // ids arrive later through a movedLevels notification, and exceptions are caught
            // inside that method.
            if (type == GenericLevelType.Density)
                _ = ReRegisterDensityInCerberusAsync(currencyPair, level);

            // Saves outside the lock, after subscribers have been notified.
            appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();

            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     Применяет только визуальный стиль фигуры.
    /// </summary>
    public async Task UpdateLevelFigureStyle(CurrencyPair currencyPair, GenericLevel level,
        bool canDrag, string? customStrokeColorHex, float? customStrokeWidth)
    {
        await Executor.AvoidMainThread(() =>
        {
            using (_gate.EnterScope())
            {
                // TryGetValue is used here, so an unknown pair does not get an entry created for
                // it.
                if (!Data!.TryGetValue(currencyPair, out var item) || !item.Item1.Contains(level))
                    return Task.CompletedTask;

                // Only the drag flag and stroke style change. Position and triggered state are
                // left as they are.
                level.CanDrag = canDrag;
                level.CustomStrokeColorHex = customStrokeColorHex;
                level.CustomStrokeWidth = customStrokeWidth;

                // Notifies while holding the lock. The list overload of NotifyUpdates copies
                // Data's live lists first.
                NotifyUpdates(item.Item2, item.Item1, movedLevels: [level]);
            }

            // Reached only when the level was found, so no save happens for a missing level.
            appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();

            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     Переносит загруженные из конфигурации уровни в коллекцию уровней по валютным парам.
    /// </summary>
    private void LoadLevels()
    {
        // Each stored key is resolved to a CurrencyPair. Keys that GetCurrencyPair cannot resolve
        // are skipped, and their levels are not loaded.
        foreach (var kvp in appConfiguration.DrawingDataConfiguration.LoadedLevels)
        {
            var cp = exchangeInfoService.GetCurrencyPair(kvp.Key);
            if (cp == null) continue;

            // GetOrAdd keeps any entry that already exists for the pair, and in that case the
            // loaded list is not used.
            Data!.GetOrAdd(cp, (kvp.Value, new List<ILevelsSubscriber>()));
        }
    }

    /// <summary>
    ///     Заводит сигнальный блок в Cerberus под актуальную цену кластера и сохраняет возвращённые идентификаторы.
    /// </summary>
    /// <param name="currencyPair">Валютная пара уровня</param>
    /// <param name="level">Сигнальный блок, которому нужны идентификаторы Cerberus</param>
    private async Task ReRegisterDensityInCerberusAsync(CurrencyPair currencyPair, GenericLevel level)
    {
        // Registers only when the distance signal is enabled and the pair is on Binance. Otherwise
        // the level keeps no Cerberus ids.
        if (!appConfiguration.CerberusGenericConfiguration.EnableDistanceSignal ||
            currencyPair.ExchangeType != CommonExchangeType.Binance)
            return;

        // A request sent within 0.2 milliseconds of the previous one is dropped, and that level
        // stays unregistered.
        var now = DateTime.Now;

        // Ограничиваем частоту запросов к Cerberus
        if ((now - _lastCerberusSignalRequestTime).TotalMilliseconds < 0.2)
            return;

        // The timestamp is updated before the request is sent, so a request that fails still
        // counts toward the throttle.
        _lastCerberusSignalRequestTime = now;

        try
        {
            // Rounds the price to the precision derived from the tick size using Math.Round's
            // default banker's rounding. For example, with 2 decimals, 101.235 becomes 101.24 and
            // 101.225 becomes 101.22.
            var fraction = TradeUtilities.GetPrecisionFraction(currencyPair.TickSize);
            var rounded = Math.Round(level.Price, fraction);

            // A volume of 1 with TriggerByVolumeChange off means the block fires only by distance,
            // set as a percent from the configuration.
            var density = new CerberusLevel
            {
                Pair = currencyPair.Symbol,
                ExchangeType = currencyPair.ExchangeType,
                MarketType = currencyPair.MarketType,
                PriceLevel = rounded,
                PriceVolume = 1,
                TriggerParams = new TriggerParams
                {
                    TriggerByDistance = true,
                    TriggerDistance = appConfiguration.CerberusGenericConfiguration.DensityDistanceSignalPercent,
                    TriggerByVolumeChange = false
                }
            };

            // Awaited outside _gate, so other level operations can run while Cerberus answers.
            var created = await cerberusService.StartCerberus(density);

            using (_gate.EnterScope())
            {
                // The level may have been removed, or the pair entry may be gone, during the
                // await. In that case the returned ids are dropped and no stop request is sent.
                if (!Data!.TryGetValue(currencyPair, out var item) || !item.Item1.Contains(level)) return;

                level.CerberusId = created.CerberusID;
                level.CerberusLevelId = created.LevelID;

                // Sent as a moved level so subscribers pick up the new ids without a full reload.
                NotifyUpdates(item.Item2, item.Item1, movedLevels: [level]);

                appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();
            }
        }
        catch (Exception)
        {
            // идентификаторы Cerberus — вспомогательная привязка: если сервис Cerberus недоступен
            // или вернул ошибку, уровень должен остаться рабочим
        }
    }

    /// <summary>
    ///     Удаляет уровни из конфигурации
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <param name="levels"></param>
    /// <returns></returns>
    public async Task RemoveLevels(CurrencyPair currencyPair,
        List<GenericLevel> levels)
    {
        // An empty request returns before any thread switch.
        if (levels.Count == 0) return;

        await Executor.AvoidMainThread(() =>
        {
            // Works on a copy of the caller's list, so the loop below can remove items from Data's
            // list safely.
            var requestedLevels = levels.ToList();
            if (requestedLevels.Count == 0) return Task.CompletedTask;

            var densitiesToDelete = new List<CerberusDeleteLevel>();

            List<GenericLevel> removedLevelsList;
            (List<GenericLevel>, List<ILevelsSubscriber>) item;

            using (_gate.EnterScope())
            {
                // An unknown pair is left alone, and no notification is sent.
                if (!Data!.TryGetValue(currencyPair, out item))
                    return Task.CompletedTask;

                removedLevelsList = [];

                // Contains is checked lazily for each element, so a level listed twice is removed
                // once and then skipped. Levels that are not in this pair's list are ignored.
                foreach (var level in requestedLevels.Where(item.Item1.Contains))
                {
                    // Only densities that hold both Cerberus ids produce a stop request.
                    if (level is
                        {
                            Type: GenericLevelType.Density, CerberusLevelId: not null, CerberusId: not null
                        })
                        densitiesToDelete.Add(new CerberusDeleteLevel
                        {
                            CerberusID = level.CerberusId,
                            LevelID = level.CerberusLevelId
                        });

                    removedLevelsList.Add(level);
                    item.Item1.Remove(level);
                }
                // Snapshot taken after removal, so subscribers receive the remaining levels plus
                // the removed ones as a delta.
                item = (item.Item1.ToList(), item.Item2.ToList());
            }

            if (removedLevelsList.Count > 0)
                NotifyUpdates(item.Item2, item.Item1, removedLevels: removedLevelsList);

            // Stop requests go out after subscribers are notified and outside the lock. Their
            // results are not awaited.
            foreach (var cerberusLevel in densitiesToDelete) cerberusService.StopCerberus(cerberusLevel);

            // Nothing is saved when none of the requested levels was present.
            if (removedLevelsList.Count > 0)
                appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();

            return Task.CompletedTask;
        });
    }

    /// <summary>
    ///     Удаляет все уровни из конфигурации
    /// </summary>
    /// <param name="currencyPair"></param>
    /// <returns></returns>
    public async Task RemoveAllLevels(CurrencyPair currencyPair)
    {
        // A null pair returns before any thread switch.
        if (currencyPair is null) return;

        // The lambda is async because it awaits the bulk Cerberus stop.
        await Executor.AvoidMainThread(async () =>
        {
            List<GenericLevel> removedLevels;
            (List<GenericLevel>, List<ILevelsSubscriber>) item;
            bool densitiesExist;

            using (_gate.EnterScope())
            {
                if (!Data!.TryGetValue(currencyPair, out item))
                    return;

                removedLevels = item.Item1.ToList();
                // Checks only CerberusLevelId, not CerberusId, to decide whether the bulk stop is
                // needed.
                densitiesExist = removedLevels.Any(x => x is
                    { Type: GenericLevelType.Density, CerberusLevelId: not null });
                // Clear empties the same list object that stays in Data, so the pair entry and its
                // subscribers survive.
                item.Item1.Clear();
                item = (item.Item1.ToList(), item.Item2.ToList());
            }

            if (removedLevels.Count > 0)
                NotifyUpdates(item.Item2, item.Item1, removedLevels: removedLevels);

            // Удалять плотности в cerberus
            if (densitiesExist)
            {
                // A single request stops every Cerberus block for this pair, instead of one
                // request per level.
                var cerberusInput = new CerberusDeleteAllLevels
                {
                    Pair = currencyPair.Symbol,
                    ExchangeType = currencyPair.ExchangeType,
                    MarketType = currencyPair.MarketType
                };

                // A non-empty error string is logged. The levels stay removed locally whatever
                // Cerberus reports.
                var error = await cerberusService.StopAllCerberusForPair(cerberusInput);
                if (!string.IsNullOrEmpty(error))
                    logger.LogError(
                        ServiceLogs
                            .DrawingDataService_RemoveAllLevels_Failed_to_stop_densities_in_cerberus_Error___0,
                        currencyPair.ExchangeType, currencyPair.MarketType, currencyPair.Symbol, error);
            }

            // Saves only when something was actually removed.
            if (removedLevels.Count > 0)
                appConfiguration.DrawingDataConfiguration.NotifyConfigurationChanged();
        });
    }

    /// <summary>
    ///     Возвращает фактическую цену пересечения уровня в момент проверки
    /// </summary>
    private static decimal GetLevelTriggerPrice(GenericLevel level, DateTime timeStamp)
    {
        // Only a TriggerZone with both second-point values gets a sloped price. Every other case
        // uses the flat Price.
        if (level.Type == GenericLevelType.TriggerZone && level.TimeStamp2 is { } timeStamp2 &&
            level.Price2 is { } price2)
        {
            // Цена на линии между двумя точками зоны в момент проверки;
            // при совпадении времени точек берётся базовая цена
            var t1 = level.TimeStamp.ToOADate();
            // The time difference is measured in days, because OADate values count days.
            var dt = timeStamp2.ToOADate() - t1;
            // Two points at the same instant would give an undefined slope, so the base price is
            // used.
            if (Math.Abs(dt) < 1e-12) return level.Price;

            // The slope is price change per day, computed in double. For example, Price 100 at t1
            // and Price2 110 one day later give a slope of 10.
            var slope = ((double)price2 - (double)level.Price) / dt;
            var x = timeStamp.ToOADate();
            // Half a day after t1 this gives 105. The line also extends past the second point, so
            // two days after t1 gives 120.
            return (decimal)((double)level.Price + slope * (x - t1));
        }

        // For non-zone levels, and for zones without a second point, the trigger price is the
        // level's own price.
        return level.Price;
    }
}
