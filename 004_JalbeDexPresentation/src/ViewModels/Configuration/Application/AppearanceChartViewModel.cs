/*
 * Builds the nine color groups of the chart appearance page, from General through Volumes. Each
 * group is mapped once, in the constructor, from the tools theme active at that moment. The same
 * model instances go into the bound collection for their group and into a private combined list.
 * Each time the page is opened, every model in that list is notified of a theme change instead of
 * the groups being rebuilt.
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
	/// <summary>
	/// View model for the Chart appearance page. Resolves its themed slices from the
	/// <see cref="AppConfiguration"/> supplied via the base constructor.
	/// </summary>
	public class AppearanceChartViewModel : BaseConfigurationAreaViewModel
	{
		#region Configuration shortcuts

		/// <summary>
		/// This is re-read on every access, so it follows the currently active theme. The
		/// constructor instead captures one theme in a local.
		/// </summary>
		private ToolsTheme ToolsTheme
			=> AppConfiguration.ThemesConfiguration.ToolsTheme;

		#endregion

		#region Properties

		public EnhancedObservableCollection<ColorConfigurationModel> General { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> StatusBar { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Ruler { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Trading { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> TradingPanel { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Drawings { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Candles { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Screener { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> Volumes { get; } = [];

		/// <summary>
		/// Holds all nine groups' models, which lets OnOpened reach every displayed item with a
		/// single loop.
		/// </summary>
		private List<ColorConfigurationModel> ConfigurationModels { get; } = [];

		#endregion

		#region Constructure

		public AppearanceChartViewModel(
			AppConfiguration appConfiguration,
			IHandlingNotificationManager notificationManager)
			: base(appConfiguration, notificationManager)
		{
			// Every mapper below receives this one instance, so all nine groups come from the same
			// theme object.
			ToolsTheme toolsTheme = appConfiguration.ThemesConfiguration.ToolsTheme;

			List<ColorConfigurationModel> generalColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartGeneralColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> statusBarColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartStatusBarColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> rulerColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartRulerColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> tradingColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartTradingColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> tradingPanelColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartTradingPanelColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> drawingsColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartDrawingsColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> candlesColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartCandlesColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> screenerColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartScreenerColorConfigurationModels(toolsTheme);

			List<ColorConfigurationModel> volumesColorConfigurationModels =
				ColorConfigurationModelsMapper.ChartVolumesColorConfigurationModels(toolsTheme);

			// Each group is filled by one bulk add that passes Reset as the change action, rather
			// than by adding items one at a time.
			General.AddRange(generalColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			StatusBar.AddRange(statusBarColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Ruler.AddRange(rulerColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Trading.AddRange(tradingColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			TradingPanel.AddRange(tradingPanelColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Drawings.AddRange(drawingsColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Candles.AddRange(candlesColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Screener.AddRange(screenerColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			Volumes.AddRange(volumesColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

			// The combined list keeps the same instances in group order, with General first and
			// Volumes last.
			ConfigurationModels.AddRange(generalColorConfigurationModels);
			ConfigurationModels.AddRange(statusBarColorConfigurationModels);
			ConfigurationModels.AddRange(rulerColorConfigurationModels);
			ConfigurationModels.AddRange(tradingColorConfigurationModels);
			ConfigurationModels.AddRange(tradingPanelColorConfigurationModels);
			ConfigurationModels.AddRange(drawingsColorConfigurationModels);
			ConfigurationModels.AddRange(candlesColorConfigurationModels);
			ConfigurationModels.AddRange(screenerColorConfigurationModels);
			ConfigurationModels.AddRange(volumesColorConfigurationModels);
		}

		#endregion

		#region Options page lifecycle

		/// <summary>
		/// Notifies on every opening of the page. The application page instead notifies right after
		/// its own theme commands run.
		/// </summary>
		public override void OnOpened()
		{
			foreach (ColorConfigurationModel colorConfigurationModel in ConfigurationModels)
				colorConfigurationModel.NotifyThemeChanged();
		}

		#endregion
	}
}
