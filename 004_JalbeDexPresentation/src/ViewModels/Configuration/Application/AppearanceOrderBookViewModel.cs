/*
 * Builds the order book's color settings for the appearance screen. The constructor asks
 * ColorConfigurationModelsMapper for ten sets of color models taken from the tools theme and
 * spreads them over eight observable groups that the view can bind to. A private flat list holds
 * the output of all ten calls. Each time the area is opened, OnOpened walks that list and calls
 * NotifyThemeChanged on every model. The groups are filled only once, in the constructor, so later
 * openings notify the models already built rather than building new ones.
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
    public class AppearanceOrderBookViewModel : BaseConfigurationAreaViewModel
    {
        private ToolsTheme ToolsTheme => AppConfiguration.ThemesConfiguration.ToolsTheme;

        public EnhancedObservableCollection<ColorConfigurationModel> General { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> Trading { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> OrderBookDepth { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> Ticks { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> Clusters { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> Levels { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> ProfitAndLoss { get; } = [];

        public EnhancedObservableCollection<ColorConfigurationModel> VolumePanel { get; } = [];

        /// <summary>
        /// Flat list of the models from all ten mapper calls, kept so OnOpened can reach them in
        /// one loop instead of walking the eight groups; it is a private plain List, not an
        /// observable collection, so the view does not bind to it.
        /// </summary>
        private List<ColorConfigurationModel> ConfigurationModels { get; } = [];

        public AppearanceOrderBookViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager)
            : base(appConfiguration, notificationManager)
        {
            // The tools theme is read once here, and every mapper call below takes this same
            // instance.
            var themeConfiguration = appConfiguration.ThemesConfiguration.ToolsTheme;

            var generalConfigurationModels = ColorConfigurationModelsMapper.OrderBookCommonColorConfigurationModels(themeConfiguration);
            var generalRulerConfigurationModels = ColorConfigurationModelsMapper.OrderBookRulerColorConfigurationModels(themeConfiguration);
            var levelsConfigurationModels = ColorConfigurationModelsMapper.OrderBookLevelsColorConfigurationModels(themeConfiguration);
            var orderBookConfigurationModels = ColorConfigurationModelsMapper.OrderBookOrderBookColorConfigurationModels(themeConfiguration);
            var volumeConfigurationModels = ColorConfigurationModelsMapper.OrderBookVolumeColorConfigurationModels(themeConfiguration);
            var ordersConfigurationModels = ColorConfigurationModelsMapper.OrderBookOrdersColorConfigurationModels(themeConfiguration);
            var pnlConfigurationModels = ColorConfigurationModelsMapper.OrderBookPnlColorConfigurationModels(themeConfiguration);
            var volumePanelConfigurationModels = ColorConfigurationModelsMapper.OrderBookVolumePanelColorConfigurationModels(themeConfiguration);
            var ticksConfigurationModels = ColorConfigurationModelsMapper.OrderBookTicksColorConfigurationModels(themeConfiguration);
            var clustersConfigurationModels = ColorConfigurationModelsMapper.OrderBookClustersColorConfigurationModels(themeConfiguration);

            // Eight groups come from ten sets: General takes both the common and the ruler colors,
            // and OrderBookDepth takes both the order book and the volume colors, so each of those
            // groups shows two sets one after the other, in the order added.
            General.AddRange(generalConfigurationModels);
            General.AddRange(generalRulerConfigurationModels);
            Levels.AddRange(levelsConfigurationModels);
            OrderBookDepth.AddRange(orderBookConfigurationModels);
            OrderBookDepth.AddRange(volumeConfigurationModels);
            Trading.AddRange(ordersConfigurationModels);
            ProfitAndLoss.AddRange(pnlConfigurationModels);
            VolumePanel.AddRange(volumePanelConfigurationModels);
            Ticks.AddRange(ticksConfigurationModels);
            Clusters.AddRange(clustersConfigurationModels);

            // Adds every set again to the flat list, in its own order, which is also the order in
            // which OnOpened notifies them; a set added to a group but left out here would be
            // shown but not notified on open.
            ConfigurationModels.AddRange(generalConfigurationModels);
            ConfigurationModels.AddRange(generalRulerConfigurationModels);
            ConfigurationModels.AddRange(levelsConfigurationModels);
            ConfigurationModels.AddRange(orderBookConfigurationModels);
            ConfigurationModels.AddRange(volumeConfigurationModels);
            ConfigurationModels.AddRange(ordersConfigurationModels);
            ConfigurationModels.AddRange(pnlConfigurationModels);
            ConfigurationModels.AddRange(volumePanelConfigurationModels);
            ConfigurationModels.AddRange(ticksConfigurationModels);
            ConfigurationModels.AddRange(clustersConfigurationModels);
        }

        /// <summary>
        /// Runs each time the area is opened and only notifies the models built in the constructor;
        /// it does not call the mapper again.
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
