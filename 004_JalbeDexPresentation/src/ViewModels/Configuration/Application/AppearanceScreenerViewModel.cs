/*
 * Builds the screener's color settings for the appearance screen from the tools theme, in two
 * bindable groups, General and Densities. The constructor fills both groups and a private flat
 * list from two mapper calls. Each time the area opens, OnOpened calls NotifyThemeChanged on every
 * model in that list.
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
    public class AppearanceScreenerViewModel : BaseConfigurationAreaViewModel
    {
        private ToolsTheme ToolsTheme => AppConfiguration.ThemesConfiguration.ToolsTheme;

        public EnhancedObservableCollection<ColorConfigurationModel> General { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> Densities { get; } = [];

        private List<ColorConfigurationModel> ConfigurationModels { get; } = [];

        public AppearanceScreenerViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
            : base(appConfiguration, notificationManager)
        {
            // The theme is read once, and both mapper calls take the same instance.
            var themeConfiguration = appConfiguration.ThemesConfiguration.ToolsTheme;

            var generalConfigurationModels = ColorConfigurationModelsMapper.ScreenerGeneralColorConfigurationModels(themeConfiguration);
            var densitiesConfigurationModels = ColorConfigurationModelsMapper.ScreenerDensitiesColorConfigurationModels(themeConfiguration);

            General.AddRange(generalConfigurationModels);
            Densities.AddRange(densitiesConfigurationModels);

            // The flat list repeats both sets so OnOpened can reach every model in one loop; a set
            // added to a group but not here would not be notified.
            ConfigurationModels.AddRange(generalConfigurationModels);
            ConfigurationModels.AddRange(densitiesConfigurationModels);
        }

        public override void OnOpened()
        {
            foreach (var configurationModel in ConfigurationModels)
            {
                configurationModel.NotifyThemeChanged();
            }
        }
    }
}
