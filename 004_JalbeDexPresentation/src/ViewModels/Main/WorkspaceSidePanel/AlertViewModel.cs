/*
 * Shows the notification manager's history through a filtered WPF view, where the selected alert
 * type picks which entries are visible and a null type shows all of them. The constructor builds
 * the type list and creates the view on the UI thread before any command exists. The clear and
 * remove commands change the same collection the view wraps, and they always do so on the
 * dispatcher captured at construction. Clearing follows the current filter, so it removes only
 * what the user can see.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Notifications;
using JalbeDex.Presentation.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel
{
    public class AlertViewModel : ViewModelBase, ISavableViewModel
    {
        /// <summary>
        /// Captured once from the running application; every view refresh and history change is
        /// sent to this dispatcher when the caller is on another thread.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _ui;
        /// <summary>
        /// Holds the collection the manager's NotificationHistory returned at construction; the
        /// filtered view and both commands act on that same collection.
        /// </summary>
        public ObservableCollection<NotificationHistoryItem> NotificationHistory { get; }

        public readonly IHandlingNotificationManager NotificationManager;

        /// <summary>
        /// The default view from CollectionViewSource, so its filter applies to every control bound
        /// to NotificationHistory that has no view of its own.
        /// </summary>
        private ICollectionView NotificationsView { get; set; }

        /// <summary>
        /// True only while the constructor builds the type list and the view, so the
        /// SelectedAlertType setter does not refresh a view that is not ready.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// One drop-down entry: a null Type stands for all notification types, and DisplayName is
        /// the localized label.
        /// </summary>
        public class AlertTypeItem
        {
            public NotificationType? Type { get; }
            public string DisplayName { get; }

            public AlertTypeItem(NotificationType? type, string displayName)
            {
                Type = type;
                DisplayName = displayName;
            }
        }
        public ObservableCollection<AlertTypeItem> AlertTypes { get; }

        private AlertTypeItem _selectedAlertType;
        /// <summary>
        /// A new selection reruns the filter; off the UI thread the refresh is queued with
        /// BeginInvoke, so the setter can return before the view updates.
        /// </summary>
        public AlertTypeItem SelectedAlertType
        {
            get => _selectedAlertType;
            set
            {
                SetProperty(ref _selectedAlertType, value);
                if (_isInitializing) return;

                if (_ui.CheckAccess())
                    NotificationsView?.Refresh();
                else
                    _ui.BeginInvoke(new Action(() => NotificationsView?.Refresh()));
            }
        }

        public IRelayCommand ClearAlertsCommand { get; }
        public IRelayCommand<NotificationHistoryItem> RemoveAlertCommand { get; }

        public AlertViewModel(
            ILogger<AlertViewModel> logger,
            AppConfiguration appConfiguration,
            IHandlingNotificationManager notificationManager,
            InternalTabViewModel parent)
        {
            _ui = Application.Current.Dispatcher;
            NotificationHistory = notificationManager.NotificationHistory;
            NotificationManager = notificationManager;

            _isInitializing = true;

            var l = L.Instance;
            // The list order is the display order, and the first entry, with a null type, is the
            // show-all option.
            AlertTypes = new ObservableCollection<AlertTypeItem>(new[]
            {
                (null,                             l.AllNotificationTypes),
                ((NotificationType?)NotificationType.Information, l.InformationNotificationTypes),
                ((NotificationType?)NotificationType.Success,     l.SuccessNotificationTypes),
                ((NotificationType?)NotificationType.Warning,     l.WarningNotificationTypes),
                ((NotificationType?)NotificationType.Error,       l.ErrorNotificationTypes),
                ((NotificationType?)NotificationType.Notification,l.NotificationNotificationTypes),
                ((NotificationType?)NotificationType.Screener,    l.ScreenerNotificationTypes),
            }.Select(x => new AlertTypeItem(x.Item1, x.Item2)));

            // Set through the field and not the property, so no change notification or refresh
            // fires before the view exists.
            _selectedAlertType = AlertTypes.First();

            // Invoke blocks until the UI thread has created and filtered the view, so
            // NotificationsView is set before the constructor goes on.
            _ui.Invoke(() =>
            {
                NotificationsView = CollectionViewSource.GetDefaultView(NotificationHistory);

                // Reads the selected type each time it runs, so a Refresh picks up the new choice;
                // with Warning selected, an Error entry returns false and is hidden.
                NotificationsView.Filter = o =>
                {
                    var t = _selectedAlertType?.Type;
                    if (t is null) return true;
                    return ((NotificationHistoryItem)o).Type == t.Value;
                };

                NotificationsView.Refresh();
            });

            _isInitializing = false;

            // Runs ClearCore directly on the UI thread, or otherwise waits for it there through
            // Invoke.
            ClearAlertsCommand = new RelayCommand(() =>
            {
                if (_ui.CheckAccess())
                    ClearCore();
                else
                    _ui.Invoke(ClearCore);
            });

            // A null item is ignored; otherwise the entry leaves the shared history and so
            // disappears from the view.
            RemoveAlertCommand = new RelayCommand<NotificationHistoryItem>(item =>
            {
                if (item is null) return;

                if (_ui.CheckAccess())
                    NotificationHistory.Remove(item);
                else
                    _ui.Invoke(() => NotificationHistory.Remove(item));
            });
        }

        /// <summary>
        /// With no type selected, the whole history is cleared; otherwise only entries of the
        /// selected type are removed. The ToList snapshot is needed because removing items while
        /// enumerating the collection itself would throw.
        /// </summary>
        private void ClearCore()
        {
            var t = SelectedAlertType?.Type;

            if (t is null)
            {
                NotificationHistory.Clear();
            }
            else
            {
                foreach (var x in NotificationHistory.Where(x => x.Type == t.Value).ToList())
                    NotificationHistory.Remove(x);
            }
        }

        private void OnSelectedAlertTypeChanged()
            => NotificationsView?.Refresh();
    }
}
