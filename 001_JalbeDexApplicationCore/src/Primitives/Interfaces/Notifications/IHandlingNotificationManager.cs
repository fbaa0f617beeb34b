/*
 * Central notification contract. It shows notifications with an optional pair and expiry, records
 * screener alerts into an observable history that RemoveAlert trims, plays sounds, and tracks the
 * exchange selector choice. Handlers registered with SubscribeToChangedExchangeSelectorSelection
 * are asynchronous, each returning a Task for every new selection.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Sounds;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications
{
    public interface IHandlingNotificationManager
    {
        /// <summary>
        /// Being an ObservableCollection, it raises CollectionChanged, so bound views see each
        /// alert that is added or removed.
        /// </summary>
        ObservableCollection<NotificationHistoryItem> NotificationHistory { get; }

        /// <summary>
        /// A null expirationTime leaves the expiry to the implementation; the type defaults to
        /// Information.
        /// </summary>
        void ShowNotification(string title, string message, NotificationType notificationType = NotificationType.Information, TimeSpan? expirationTime = null);
        void ShowNotification(string title, string message, CurrencyPair currencyPair, NotificationType notificationType = NotificationType.Information, TimeSpan? expirationTime = null);
        /// <summary>
        /// An overload built from a CryptoExchange.Net Error; the title is optional and may be
        /// null.
        /// </summary>
        void ShowNotification(CryptoExchange.Net.Objects.Error error, string? title = null, NotificationType notificationType = NotificationType.Information);
        /// <summary>
        /// triggeredMap maps string keys to flags, and filters is the pair collection passed along
        /// with the alert; the type defaults to Screener.
        /// </summary>
        void ShowAndAddScreenerAlert(System.Collections.Generic.Dictionary<string, bool> triggeredMap, ScreenerSocketNotificationInternal notification, CurrencyPair currencyPair, IReadOnlyCollection<CurrencyPair> filters, NotificationType type = NotificationType.Screener);
        /// <summary>
        /// Here the distance arrives as a string that has already been formatted, not as a number.
        /// </summary>
        void ShowAndAddScreenerAlert(CurrencyPair currencyPair, string distance, IReadOnlyCollection<CurrencyPair> filters, NotificationType notificationType = NotificationType.Screener);

        /// <summary>
        /// Builds a new density alert from a ScreenerUpdate, with the same filters collection and
        /// the same Screener default.
        /// </summary>
        void ShowAndAddScreenerNewDensityAlert(ScreenerUpdate update, IReadOnlyCollection<CurrencyPair> filters, NotificationType notificationType = NotificationType.Screener);
        void RemoveAlert(NotificationHistoryItem alert);
        void PlaySound(SoundType soundType);
        /// <summary>
        /// The markets last chosen in the exchange selector; the handler hears each new choice.
        /// </summary>
        IReadOnlyList<JalbeDex.ApplicationCore.Primitives.Models.Watchlist.ExchangeAndMarketTypeKey> ChangedExchangeTypeSelector { get; }
        void SubscribeToChangedExchangeSelectorSelection(Func<IReadOnlyList<JalbeDex.ApplicationCore.Primitives.Models.Watchlist.ExchangeAndMarketTypeKey>, System.Threading.Tasks.Task> handler);
    }
}
