/*
 * Builds the watchlist's color settings for the appearance screen. The constructor takes two sets
 * of models from the spreadsheet methods of ColorConfigurationModelsMapper, using the tools theme.
 * It puts them in two bindable groups, General and PairsAndValues, and in a private flat list.
 * OnOpened calls NotifyThemeChanged on every model in that list whenever the area is opened,
 * without rebuilding the groups.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Themes;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using System.Collections.Generic;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application
{
    public class AppearanceWatchlistViewModel : BaseConfigurationAreaViewModel
    {
        private ToolsTheme ToolsTheme => AppConfiguration.ThemesConfiguration.ToolsTheme;

        public EnhancedObservableCollection<ColorConfigurationModel> General { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> PairsAndValues { get; } = [];

        private List<ColorConfigurationModel> ConfigurationModels { get; } = [];

        public AppearanceWatchlistViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
            : base(appConfiguration, notificationManager)
        {
            var themeConfiguration = appConfiguration.ThemesConfiguration.ToolsTheme;

            // Both sets come from the spreadsheet mapper methods, and both read the one theme
            // instance taken just above.
            var generalConfigurationModels = ColorConfigurationModelsMapper.SpreadsheetGeneralColorConfigurationModels(themeConfiguration);
            var pairsAndValuesConfigurationModels = ColorConfigurationModelsMapper.SpreadsheetPairsAndValuesColorConfigurationModels(themeConfiguration);

            General.AddRange(generalConfigurationModels);
            PairsAndValues.AddRange(pairsAndValuesConfigurationModels);

            ConfigurationModels.AddRange(generalConfigurationModels);
            ConfigurationModels.AddRange(pairsAndValuesConfigurationModels);
        }

        /// <summary>
        /// Notifies in list order, the General models first and then PairsAndValues.
        /// </summary>
        public override void OnOpened()
        {
            foreach (var configurationModel in ConfigurationModels)
            {
                configurationModel.NotifyThemeChanged();
            }
        }
    }
}
