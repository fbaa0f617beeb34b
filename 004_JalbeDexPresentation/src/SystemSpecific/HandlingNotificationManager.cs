/*
 * Shows WPF toast notifications, plays a sound for each toast and keeps an in-memory, newest-first
 * history of what was shown. Generic messages and exchange errors go through the ShowNotification
 * overloads, which map the application's notification type to a toast style, show the toast and
 * then record a history entry deduplicated by message text. Screener alerts follow a different
 * path: they skip filtered currency pairs, deduplicate history by pair symbol, and show a
 * draggable toast and optional speech only the first time a symbol appears. All history changes
 * run synchronously on the dispatcher of Application.Current, so the bound ObservableCollection is
 * only touched on that thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Notification.Wpf;
using Notification.Wpf.Base;
using Notification.Wpf.Base.Options;
using Notification.Wpf.Constants;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Watchlist;
using NotificationType = JalbeDex.ApplicationCore.Primitives.Enums.Notification.NotificationType;


namespace JalbeDex.Presentation.SystemSpecific;


public sealed class HandlingNotificationManager : NotificationManager, IHandlingNotificationManager
{
    /// <summary>
    /// Expiration used whenever a caller passes no time and the toast style is not Alert.
    /// </summary>
    private static readonly TimeSpan DefaultToastVisibleDuration = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Translates the application's notification types into Notification.Wpf toast styles.
    /// Information is shown with the Warning style, and Screener, Signal and HalProtocol all share
    /// the Success style. Indexing with a type that has no entry here throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<NotificationType, Notification.Wpf.NotificationType> NotificationTypeMap = new()
    {
        { NotificationType.Error,    Notification.Wpf.NotificationType.Error   },
        { NotificationType.Information,     Notification.Wpf.NotificationType.Warning },
        { NotificationType.Success,  Notification.Wpf.NotificationType.Success },
        { NotificationType.Warning,  Notification.Wpf.NotificationType.Warning },
        { NotificationType.Alert,    Notification.Wpf.NotificationType.Alert   },
        { NotificationType.Speach,   Notification.Wpf.NotificationType.Speach  },
        { NotificationType.Screener, Notification.Wpf.NotificationType.Success },
        { NotificationType.Signal,   Notification.Wpf.NotificationType.Success },
        { NotificationType.HalProtocol, Notification.Wpf.NotificationType.Success  },
    };

    /// <summary>
    /// Lazy, so the sound manager is created only when the first sound is played.
    /// </summary>
    private readonly Lazy<ISoundManager> _soundManager;
    private readonly AppConfiguration _appConfiguration;
    /// <summary>
    /// Lazy like the sound manager; it is resolved only when a screener alert actually has speech
    /// enabled.
    /// </summary>
    private readonly Lazy<OverlayClockSpeechService> _speechService;

    /// <summary>
    /// Newest entries are inserted at index 0, but an entry that only gets its count bumped keeps
    /// its current position.
    /// </summary>
    public ObservableCollection<NotificationHistoryItem> NotificationHistory { get; }


    public HandlingNotificationManager(
        Lazy<ISoundManager> soundManager,
        AppConfiguration appConfiguration,
        Lazy<OverlayClockSpeechService> speechService) : base(Dispatcher.FromThread(new Thread(_ => { })))
    {
        _soundManager = soundManager;
        _appConfiguration = appConfiguration;
        _speechService = speechService;
        // This is a static member on NotificationConstants, so the three-toast cap applies to
        // every notification manager in the process, not only this instance.
        NotificationConstants.NotificationsOverlayWindowMaxCount = 3;
        NotificationHistory = [];
    }


    /// <summary>
    /// For a futures pair with assets "btc" and "usdt", this gives "BTC USDT &lt;ExchangeType&gt;
    /// (FUTURES)". Any market type other than Futures is labelled "(SPOT)".
    /// </summary>
    private static string FormatScreenerNotificationTitle(CurrencyPair currencyPair) =>
        $"{currencyPair.BaseAsset.ToUpper()} {currencyPair.QuoteAsset.ToUpper()} {currencyPair.ExchangeType} {(currencyPair.MarketType == ApplicationCore.Primitives.Enums.Trade.MarketType.Futures ? "(FUTURES)" : "(SPOT)")}";


    public void ShowNotification(string title, string message,
        NotificationType notificationType = NotificationType.Information, TimeSpan? expirationTime = null)
    {
        ShowNotification(title, message, notificationType, NotificationTypeMap[notificationType], expirationTime);
    }


    public void ShowNotification(string title, string message, CurrencyPair currencyPair,
        NotificationType notificationType = NotificationType.Information, TimeSpan? expirationTime = null)
    {
        ShowNotification(title, message, currencyPair, notificationType, NotificationTypeMap[notificationType], expirationTime);
    }
    

    /// <summary>
    /// There are two message layouts. With no title, the title becomes "Crypto exchange error" and
    /// the code and message go into the body. With a title, the code is appended to the title and
    /// the body falls back from Message to ErrorDescription to ErrorType.
    /// </summary>
    public void ShowNotification(CryptoExchange.Net.Objects.Error error, string? title = null,
        NotificationType notificationType = NotificationType.Information)
    {
        var addExchangeErrorMessage = title == null;
        title ??= "Crypto exchange error";

        if (error == null)
        {
            // A null error always shows as Information, whatever notificationType the caller
            // passed.
            ShowNotification(title, "Unhandled error", NotificationType.Information, NotificationTypeMap[NotificationType.Information]);
            return;
        }

        // The tripled braces give literal braces around the code. Code 429 becomes "{429}", and
        // when Code is null the ErrorCode text is used instead.
        var errorCode = $"{{{error.Code?.ToString() ?? error.ErrorCode}}}";
        
        if (addExchangeErrorMessage)
        {
            ShowNotification(title, $"Error Code: {errorCode} - {error.Message}", notificationType, NotificationTypeMap[notificationType]);
            return;
        }
        
        // For example, title "Order" with code 429 gives "Order Error Code: {429}".
        title = string.Join(" ", [title, "Error Code:", errorCode]);
        var message = error.Message ?? error.ErrorDescription ?? error.ErrorType.ToString();
        ShowNotification(title, message, notificationType, NotificationTypeMap[notificationType]);
    }


    /// <summary>
    /// Shared end point for the public overloads that have no currency pair: it shows the toast,
    /// plays the sound and then records history, in that order. Because the history step uses
    /// Dispatcher.Invoke, the caller blocks until the UI thread has added the entry.
    /// </summary>
    private void ShowNotification(string title, string message, NotificationType localNotificationType,
        Notification.Wpf.NotificationType notificationType = Notification.Wpf.NotificationType.Information, TimeSpan? expirationTime = null)
    {
        // Alert toasts get TimeSpan.MaxValue instead of the five-second default. An explicit
        // expirationTime from the caller always wins.
        expirationTime ??= notificationType == Notification.Wpf.NotificationType.Alert 
            ? TimeSpan.MaxValue : DefaultToastVisibleDuration;

        // The content object is only used to carry values back into the positional base.Show call
        // below. That call does not receive the content object itself.
        var content = new NotificationContent
        {
            Type = notificationType,
            Message = message,
            Title = title,
            CloseOnClick = true
        };

        var closeOnClick = content.CloseOnClick;
        
        base.Show(content.Title, content.Message, content.Type, "", expirationTime, null, null, null, null, null, null, default, 2, closeOnClick, null, null, true, null);
        
        // Speach toasts use the voice-notice sound, and every other style uses the generic
        // notification sound.
        _soundManager.Value.PlaySound(notificationType == Notification.Wpf.NotificationType.Speach ? SoundType.VoiceNotice : SoundType.Notification);
        
        AddAlert(content.Title, content.Message, localNotificationType);
    }

    /// <summary>
    /// Builds the shared toast content for notifications that carry a currency pair.
    /// Both routed-notification and screener-notification paths use this to avoid duplication.
    /// </summary>
    private static NotificationContent BuildCurrencyPairToastContent(
        string title, string message, CurrencyPair currencyPair, Notification.Wpf.NotificationType notificationType)
    {
        return new NotificationContent
        {
            Type = notificationType,
            Message = message,
            Title = title,
            CloseOnClick = true,
            DragDropPayload = currencyPair,
            MessageTextSettings = NotificationConstants.MessageSettings,
            TitleTextSettings = NotificationConstants.TitleSettings,
            RowsCount = 1,
            TrimType = NotificationConstants.DefaulTextTrimType
        };
    }

    /// <summary>
    /// Applies standard expiration and sound logic to a pre-built toast content.
    /// </summary>
    private void ShowToastCore(
        NotificationContent content, Notification.Wpf.NotificationType notificationType,
        TimeSpan? expirationTime)
    {
        // Uses the same expiration rule as the non-pair path: Alert gets TimeSpan.MaxValue,
        // everything else gets five seconds unless the caller supplies a time.
        expirationTime ??= notificationType == Notification.Wpf.NotificationType.Alert
            ? TimeSpan.MaxValue : DefaultToastVisibleDuration;

        // Unlike the other ShowNotification path, this passes the whole content object, so the
        // drag payload and text settings from BuildCurrencyPairToastContent reach the toast. It
        // records no history, so callers must do that themselves.
        base.Show(content, "", expirationTime, null, null, content.CloseOnClick, true);
        _soundManager.Value.PlaySound(notificationType == Notification.Wpf.NotificationType.Speach ? SoundType.VoiceNotice : SoundType.Notification);
    }

    /// <summary>
    /// Shows the toast before writing history. The history entry is marked draggable and carries
    /// the currency pair.
    /// </summary>
    private void ShowNotification(string title, string message, CurrencyPair currencyPair, NotificationType localNotificationType,
        Notification.Wpf.NotificationType notificationType = Notification.Wpf.NotificationType.Information, TimeSpan? expirationTime = null)
    {
        var content = BuildCurrencyPairToastContent(title, message, currencyPair, notificationType);
        ShowToastCore(content, notificationType, expirationTime);
        AddAlert(title, message, currencyPair, localNotificationType);
    }

    /// <summary>
    /// Shows a screener toast with drag-to-open currency pair.
    /// </summary>
    private void ShowScreenerToastWithCurrencyPair(string title, string message, CurrencyPair currencyPair)
    {
        // Always uses the Success style and the default five-second expiration. History has
        // already been written by the screener caller, so none is added here.
        var content = BuildCurrencyPairToastContent(title, message, currencyPair, Notification.Wpf.NotificationType.Success);
        ShowToastCore(content, Notification.Wpf.NotificationType.Success, null);
    }


    /// <inheritdoc/>
    public void PlaySound(SoundType soundType) => _soundManager.Value.PlaySound(soundType);

    /// <summary>
    /// Handlers accumulate through +=, so subscribing the same delegate twice puts it in the
    /// invocation list twice.
    /// </summary>
    private Func<IReadOnlyList<ExchangeAndMarketTypeKey>, System.Threading.Tasks.Task>? _exchangeSelectorSelectionChanged;

    /// <summary>
    /// Starts as an empty list.
    /// </summary>
    public IReadOnlyList<ExchangeAndMarketTypeKey> ChangedExchangeTypeSelector { get; private set; } = [];

    public void SubscribeToChangedExchangeSelectorSelection(Func<IReadOnlyList<ExchangeAndMarketTypeKey>, System.Threading.Tasks.Task> handler)
        => _exchangeSelectorSelectionChanged += handler;


    #region AddAlert
    
    /// <summary>
    /// Deduplicates by message text only, so two alerts with different titles or types but the same
    /// message share one entry. A repeat increments Count and refreshes Timestamp, but keeps the
    /// original title and type.
    /// </summary>
    private void AddAlert(string title, string message, NotificationType type = NotificationType.Information)
    {
        // Invoke runs the update synchronously on the application dispatcher, keeping changes to
        // the bound collection on the UI thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            var existingAlert = NotificationHistory.FirstOrDefault(alert => alert.Message == message);

            if (existingAlert != null)
            {
                existingAlert.Count++;
                existingAlert.Timestamp = DateTime.Now;
            }
            else
            {
                var alert = new NotificationHistoryItem
                {
                    Timestamp = DateTime.Now,
                    Title = title,
                    Message = message,
                    Type = type,
                    IsExpanded = false
                };

                NotificationHistory.Insert(0, alert);
            }
        });
    }

    /// <summary>
    /// Same message-based deduplication as the overload above. When a match exists, its
    /// CurrencyPair and IsDraggableAlert are left as they were rather than replaced.
    /// </summary>
    private void AddAlert(string title, string message, CurrencyPair currencyPair, NotificationType type = NotificationType.Information)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            var existingAlert = NotificationHistory.FirstOrDefault(alert => alert.Message == message);

            if (existingAlert != null)
            {
                existingAlert.Count++;
                existingAlert.Timestamp = DateTime.Now;
            }
            else
            {
                var alert = new NotificationHistoryItem
                {
                    Timestamp = DateTime.Now,
                    Title = title,
                    IsDraggableAlert = true,
                    CurrencyPair = currencyPair,
                    Message = message,
                    Type = type,
                    IsExpanded = false
                };

                NotificationHistory.Insert(0, alert);
            }
        });
    }

    /// <inheritdoc />
    public void ShowAndAddScreenerAlert(Dictionary<string, bool> triggeredMap,
        ScreenerSocketNotificationInternal notification, CurrencyPair currencyPair,
        IReadOnlyCollection<CurrencyPair> filters, NotificationType notificationType = NotificationType.Screener)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Contains relies on CurrencyPair equality, so a pair in the filter list produces no
            // history entry, toast or speech.
            if (filters.Contains(currencyPair))
                return;

            // Only parameters whose flag is true are reported. For example, {"Natr": true,
            // "BtcCorr": false} yields a single NATR line such as "<localized text>: 3.25%".
            var triggeredParameters = triggeredMap
                .Where(kvp => kvp.Value)
                .Select(kvp => FormatTriggeredParameter(kvp.Key, notification))
                .ToList();

            // When no flag is true, nothing is shown or recorded.
            if (triggeredParameters.Count == 0)
                return;

            var message = string.Join(", ", triggeredParameters);
            // Screener history is keyed by Symbol alone. Entries without a pair have a null
            // symbol, so they match only a pair whose Symbol is null. The same symbol on another
            // exchange or market reuses the entry and overwrites its pair.
            var existingAlert = NotificationHistory.FirstOrDefault(alert => alert.CurrencyPair?.Symbol == currencyPair.Symbol);

            if (existingAlert != null)
            {
                // Repeats for a known symbol update the entry silently: no toast or speech is
                // produced, and the title stays the one built at first insert.
                existingAlert.Count++;
                existingAlert.Timestamp = DateTime.Now;
                existingAlert.CurrencyPair = currencyPair;
                existingAlert.Message = message;
            }
            else
            {
                var alert = new NotificationHistoryItem
                {
                    Timestamp = DateTime.Now,
                    CurrencyPair = currencyPair,
                    IsDraggableAlert = true,
                    Title = FormatScreenerNotificationTitle(currencyPair),
                    Message = message,
                    Type = notificationType,
                    IsExpanded = false
                };

                NotificationHistory.Insert(0, alert);
                ShowScreenerToastWithCurrencyPair(alert.Title, alert.Message, currencyPair);
                // Speech follows the toast and is gated by the rule-alert setting.
                EnqueueScreenerSpeechIfEnabled(
                    _appConfiguration.ScreenerGenericConfiguration.SpeakOnRuleAlerts,
                    alert.Title,
                    alert.Message);
            }
        });
    }
    
    /// <inheritdoc />
    public void ShowAndAddScreenerAlert(CurrencyPair currencyPair, string distance, 
        IReadOnlyCollection<CurrencyPair> filters, NotificationType notificationType = NotificationType.Screener)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (filters.Contains(currencyPair))
                return;

            // The distance string is used as given, with only a percent sign appended.
            var message = $"{L.Instance.ScreenerAlertsDensityNearby} {distance}" + "%";
            var existingAlert = NotificationHistory.FirstOrDefault(alert => alert.CurrencyPair?.Symbol == currencyPair.Symbol);

            if (existingAlert != null)
            {
                existingAlert.Count++;
                existingAlert.Timestamp = DateTime.Now;
                existingAlert.CurrencyPair = currencyPair;
                existingAlert.Message = message;
            }
            else
            {
                var alert = new NotificationHistoryItem
                {
                    Timestamp = DateTime.Now,
                    CurrencyPair = currencyPair,
                    IsDraggableAlert = true,
                    Title = FormatScreenerNotificationTitle(currencyPair),
                    Message = message,
                    Type = notificationType,
                    IsExpanded = false
                };

                NotificationHistory.Insert(0, alert);
                ShowScreenerToastWithCurrencyPair(alert.Title, alert.Message, currencyPair);
                // This density-nearby path is gated by its own setting, separate from rule alerts
                // and new-density alerts.
                EnqueueScreenerSpeechIfEnabled(
                    _appConfiguration.ScreenerGenericConfiguration.SpeakOnDensityNearby,
                    alert.Title,
                    alert.Message);
            }
        });
    }

    /// <inheritdoc />
    public void ShowAndAddScreenerNewDensityAlert(ScreenerUpdate update, IReadOnlyCollection<CurrencyPair> filters,
        NotificationType notificationType = NotificationType.Screener)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            var currencyPair = update.CurrencyPair;
            if (filters.Contains(currencyPair))
                return;

            // DistanceFromSpread is treated as a fraction, so 0.0125 becomes 1.25.
            var distPct = 100m * update.DistanceFromSpread;
            // Rounds to two decimals with a culture-independent point, then drops trailing zeros
            // and a bare point. So 1.50 becomes "1.5", 2.00 becomes "2", 1.234 becomes "1.23", and
            // 0 becomes "0".
            var distPctStr = distPct.ToString("F2", CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.');
            // Buyer updates are labelled with the bid-side text, all others with the ask-side
            // text.
            var sideLoc = update.IsBuyer
                ? L.Instance.ScreenerNewDensitySideBid
                : L.Instance.ScreenerNewDensitySideAsk;

            var message = $"{L.Instance.ScreenerAlertsNewDensity} {sideLoc} {distPctStr}%";

            var existingAlert = NotificationHistory.FirstOrDefault(alert => alert.CurrencyPair?.Symbol == currencyPair.Symbol);

            if (existingAlert != null)
            {
                existingAlert.Count++;
                existingAlert.Timestamp = DateTime.Now;
                existingAlert.CurrencyPair = currencyPair;
                existingAlert.Message = message;
            }
            else
            {
                var alert = new NotificationHistoryItem
                {
                    Timestamp = DateTime.Now,
                    CurrencyPair = currencyPair,
                    IsDraggableAlert = true,
                    Title = FormatScreenerNotificationTitle(currencyPair),
                    Message = message,
                    Type = notificationType,
                    IsExpanded = false
                };

                NotificationHistory.Insert(0, alert);
                ShowScreenerToastWithCurrencyPair(alert.Title, alert.Message, currencyPair);
                EnqueueScreenerSpeechIfEnabled(
                    _appConfiguration.ScreenerGenericConfiguration.SpeakOnNewDensity,
                    alert.Title,
                    alert.Message);
            }
        });
    }

    /// <summary>
    /// Called only when a new screener history entry is created, so repeated alerts for a symbol
    /// are spoken once.
    /// </summary>
    private void EnqueueScreenerSpeechIfEnabled(bool enabled, string title, string message)
    {
        if (!enabled)
            return;

        var voice = _appConfiguration.ScreenerGenericConfiguration.TtsVoiceName;
        // A blank or whitespace-only configured voice is passed as null. Otherwise the name is
        // trimmed.
        var voiceName = string.IsNullOrWhiteSpace(voice) ? null : voice.Trim();
        var uiLang = _appConfiguration.LanguageConfiguration.Language;
        // Title and message are joined with ". " and normalized for the current UI language before
        // being queued.
        var spoken = TtsSpeechTextNormalizer.NormalizeScreenerAlertSpeech($"{title}. {message}", uiLang);
        _speechService.Value.EnqueuePlainTts(spoken, voiceName);
    }
    
    /// <summary>
    /// Keys are matched exactly and case-sensitively. An unknown key is returned as its raw name.
    /// Values use two decimals formatted in the current culture; every parameter gets a "%" suffix
    /// except VolumeExpand, which gets "x".
    /// </summary>
    private string FormatTriggeredParameter(string parameterName, ScreenerSocketNotificationInternal notification)
    {
        return parameterName switch
        {
            "Natr" => $"{L.Instance.ScreenerAlertsNatrTriggered}: {notification.Natr:F2}%",
            "BtcCorr" => $"{L.Instance.ScreenerAlertsBtcCorrelationTriggered}: {notification.BtcCorr:F2}%",
            "RelativeVolume" => $"{L.Instance.ScreenerAlertsRelativeVolumeTriggered}: {notification.RelativeVolume:F2}%",
            "ChangePercent1h" => $"{L.Instance.ScreenerAlertsMinChangePercent1hTriggered}: {notification.ChangePercent1h:F2}%",
            "ChangePercent4h" => $"{L.Instance.ScreenerAlertsMinChangePercent4hTriggered}: {notification.ChangePercent4h:F2}%",
            "ChangePercent24h" => $"{L.Instance.ScreenerAlertsMinChangePercent24hTriggered}: {notification.ChangePercent24h:F2}%",
            "Volatility" => $"{L.Instance.ScreenerAlertsVolatilityTriggered}: {notification.Volatility:F2}%",
            "VolatilityExpand" => $"{L.Instance.ScreenerAlertsVolatilityExpandTriggered}: {notification.VolatilityExpand:F2}%",
            "ImpulsePercent" => $"{L.Instance.ScreenerAlertsImpulsePercentTriggered}: {notification.ImpulsePercent:F2}%",
            "VolumeExpand" => $"{L.Instance.ScreenerAlertsVolumeExpandTriggered}: {notification.VolumeExpand:F2}x",
            _ => parameterName
        };
    }


    /// <summary>
    /// Removes by item equality on the UI thread. Passing an item that is not in the history leaves
    /// the collection unchanged.
    /// </summary>
    public void RemoveAlert(NotificationHistoryItem alert)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            NotificationHistory.Remove(alert);
        });
    }


    #endregion
}
