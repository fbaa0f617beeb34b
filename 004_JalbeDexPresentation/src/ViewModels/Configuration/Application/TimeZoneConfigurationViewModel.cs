/*
 * Offers the machine's time zones for selection and writes the chosen zone into the shared
 * configuration's time settings. The list is read once at construction; if reading it throws, the
 * error is logged and the list stays empty. Both commands replace the configured zone and then
 * raise a change for the watermark so the bound display name refreshes.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using System;
using System.Collections.Generic;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application
{
    public class TimeZoneConfigurationViewModel : BaseConfigurationAreaViewModel
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Read from the configuration on every access, so views only see a new value after
        /// TimeZoneWatermark's change is raised.
        /// </summary>
        public string TimeZoneWatermark => AppConfiguration.TimeConfiguration.TimeZone.DisplayName;

        public OverlayClocksConfigurationViewModel OverlayClocksViewModel { get; }
        public List<TimeZoneInfo> TimeZones { get; }
        public IRelayCommand<TimeZoneInfo> TimeZoneSelectionChanged { get; }

        public IRelayCommand SetLocalTimeZone { get; }

        public TimeZoneConfigurationViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager, ILogger logger,
            OverlayClocksConfigurationViewModel overlayClocksViewModel) : base(appConfiguration, notificationManager)
        {
            _logger = logger;
            OverlayClocksViewModel = overlayClocksViewModel;

            try
            {
                TimeZones = [.. TimeZoneInfo.GetSystemTimeZones()];
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to get system time zones: {Exception}", ex.Message);
                TimeZones = [];
            }

            TimeZoneSelectionChanged = new RelayCommand<TimeZoneInfo>(tz =>
            {
                // A null selection is ignored, leaving the configured zone unchanged.
                if(tz is null)
                    return;

                appConfiguration.TimeConfiguration.TimeZone = tz;
                OnPropertyChanged(nameof(TimeZoneWatermark));
            });

            SetLocalTimeZone = new RelayCommand(() =>
            {
                // Resets to the machine's current local zone.
                appConfiguration.TimeConfiguration.TimeZone = TimeZoneInfo.Local;
                OnPropertyChanged(nameof(TimeZoneWatermark));
            });
        }
    }
}
