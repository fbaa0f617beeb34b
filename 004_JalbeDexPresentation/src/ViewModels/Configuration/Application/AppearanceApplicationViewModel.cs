/*
 * Exposes the application appearance page: the current tools and application themes, the session
 * status modes, and two groups of color models mapped from the active tools theme. Theme selection
 * goes through the themes configuration. After a tools theme change, every color model in the
 * combined private list is notified, because the models are not rebuilt. Choosing an application
 * theme may return a paired tools theme, which is then applied through the same setter. The create
 * command is always enabled; the rename and delete commands need a custom theme, and restore needs
 * an edited one.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Appearance;
using JalbeDex.ApplicationCore.Configurations.Themes;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Appearance;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Themes;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application
{
	/// <summary>
	/// View model for the Appearance configuration tab. It receives the
	/// application-wide <see cref="AppConfiguration"/> through the base constructor
	/// and resolves the themes configuration from it.
	/// </summary>
	public class AppearanceApplicationViewModel : BaseConfigurationAreaViewModel
	{
		#region Configuration shortcuts

		private ThemesConfiguration ThemesConfiguration
			=> AppConfiguration.ThemesConfiguration;

		public AppearanceGenericConfiguration AppearanceGenericConfiguration
			=> AppConfiguration.AppearanceGenericConfiguration;

		private ToolsTheme ToolsTheme
			=> ThemesConfiguration.ToolsTheme;

		public EnhancedObservableCollection<ToolsThemeConfigurationModel> ToolsThemeConfigurationModels
			=> ThemesConfiguration.ToolsThemeModels;

		public EnhancedObservableCollection<ApplicationThemeConfigurationModel> ApplicationThemeConfigurationModels
			=> ThemesConfiguration.ApplicationThemeModels;

		#endregion

		#region Properties

		private bool _isThemeNameEditing;

		public bool IsThemeNameEditing
		{
			get => _isThemeNameEditing;
			set => SetProperty(ref _isThemeNameEditing, value);
		}

		public ToolsThemeConfigurationModel CurrentToolsTheme
		{
			get => ToolsTheme.ToolsThemeConfigurationModel;
			set
			{
				// Null and re-selecting the same model are ignored, so a binding that writes the
				// current value back does not re-run ChangeTheme or the notifications.
				if (value == null || ToolsTheme.ToolsThemeConfigurationModel == value)
					return;

				ThemesConfiguration.ChangeTheme(value);

				// The color models stay the same instances across theme changes, so each one is
				// told the theme changed.
				foreach (var colorConfigurationModel in ConfigurationModels)
					colorConfigurationModel.NotifyThemeChanged();

				OnPropertyChanged(nameof(CurrentToolsTheme));
			}
		}

		public ApplicationThemeConfigurationModel CurrentApplicationTheme
		{
			get => ThemesConfiguration.ApplicationThemeConfigurationModel;
			set
			{
				if (value == null || ThemesConfiguration.ApplicationThemeConfigurationModel == value)
					return;

				// The out value is a tools theme from ChangeApplicationTheme; when it is not null
				// it goes through CurrentToolsTheme, so the color models are notified as well.
				ThemesConfiguration.ChangeApplicationTheme(
					value,
					out ToolsThemeConfigurationModel? applicationThemeConfigurationModel);

				OnPropertyChanged(nameof(CurrentApplicationTheme));

				if (applicationThemeConfigurationModel != null)
					CurrentToolsTheme = applicationThemeConfigurationModel;
			}
		}

		public List<SessionStatusModeConfigurationModel> SessionStatusModes { get; } = [];

		public EnhancedObservableCollection<ColorConfigurationModel> LevelTriggeredAnimation { get; } = [];
		public EnhancedObservableCollection<ColorConfigurationModel> OverlayClocks { get; } = [];

		/// <summary>
		/// Holds both groups, so theme changes and restores can notify every color model in one
		/// loop.
		/// </summary>
		private List<ColorConfigurationModel> ConfigurationModels { get; } = [];

		#endregion

		#region Constructure

		public AppearanceApplicationViewModel(
			AppConfiguration appConfiguration,
			IHandlingNotificationManager notificationManager)
			: base(appConfiguration, notificationManager)
		{
			// Adds one entry per SessionStatusMode value, in the order Enum.GetValues returns
			// them.
			foreach (SessionStatusMode mode in Enum.GetValues(typeof(SessionStatusMode)))
				SessionStatusModes.Add(new(mode));

			List<ColorConfigurationModel> colorConfigurationModels =
				ColorConfigurationModelsMapper.ApplicationColorConfigurationModels(ToolsTheme);

			LevelTriggeredAnimation.AddRange(colorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			// The same instances are in both the bound group and ConfigurationModels, so notifying
			// the private list reaches the displayed items.
			ConfigurationModels.AddRange(colorConfigurationModels);

			List<ColorConfigurationModel> overlayClocksColorConfigurationModels =
				ColorConfigurationModelsMapper.ApplicationOverlayClocksColorConfigurationModels(ToolsTheme);

			OverlayClocks.AddRange(overlayClocksColorConfigurationModels, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
			ConfigurationModels.AddRange(overlayClocksColorConfigurationModels);

			EditThemeNameCommand = new RelayCommand(
				execute: (parameter) =>
				{
					IsThemeNameEditing = !IsThemeNameEditing;
				},
				canExecute: (parameter) =>
				{
					return CurrentToolsTheme.Type == ThemeType.Custom;
				}
			);

			ApplyThemeNameCommand = new RelayCommand(
				execute: (parameter) =>
				{
					// The parameter is cast to string, so the command must be invoked with the new
					// name; a non-string parameter throws InvalidCastException.
					CurrentToolsTheme.Name = (string)parameter;
					IsThemeNameEditing = false;
				},
				canExecute: (parameter) =>
				{
					return CurrentToolsTheme.Type == ThemeType.Custom;
				}
			);

			CreateThemeCommand = new RelayCommand(
				execute: (parameter) =>
				{
					CurrentToolsTheme = appConfiguration.ThemesConfiguration.CreateCustomTheme();
				},
				canExecute: (parameter) =>
				{
					return true;
				}
			);

			DeleteThemeCommand = new RelayCommand(
				execute: (parameter) =>
				{
					// The index before the current theme is taken before deletion, so the
					// selection falls back to the preceding theme. For example, deleting index 3
					// selects index 2, and deleting index 0 gives -1, which clamps to 0.
					int index = ToolsThemeConfigurationModels.IndexOf(CurrentToolsTheme);

					--index;

					// If the configuration reports that the theme was not deleted, the selection
					// is left unchanged.
					if (!appConfiguration.ThemesConfiguration.DeleteCustomTheme(CurrentToolsTheme))
						return;

					// Deleting the last remaining theme leaves nothing to select, so the setter is
					// not called.
					if (ToolsThemeConfigurationModels.Count == 0)
						return;

					index = index > 0 ? index : 0;

					CurrentToolsTheme = ToolsThemeConfigurationModels[index];
				},
				canExecute: (parameter) =>
				{
					return CurrentToolsTheme.Type == ThemeType.Custom;
				}
			);

			RestoreThemeCommand = new RelayCommand(
				execute: (parameter) =>
				{
					// Restoring keeps the same current theme, so the CurrentToolsTheme setter does
					// not run and the models are notified here.
					appConfiguration.ThemesConfiguration.RestoreTheme(CurrentToolsTheme);

					foreach (var colorConfigurationModel in ConfigurationModels)
						colorConfigurationModel.NotifyThemeChanged();
				},
				canExecute: (parameter) =>
				{
					return CurrentToolsTheme.IsEdited;
				}
			);
		}

		#endregion

		#region Commands

		public ICommand RestoreThemeCommand { get; }
		public ICommand ApplyThemeNameCommand { get; }
		public ICommand EditThemeNameCommand { get; }

		public ICommand CreateThemeCommand { get; }
		public ICommand DeleteThemeCommand { get; }

		#endregion
	}
}
