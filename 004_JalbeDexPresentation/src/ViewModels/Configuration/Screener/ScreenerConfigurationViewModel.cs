/*
 * Hosts the screener section of the configuration window. The base class receives the screener
 * configuration areas, and ChangeActiveViewModel maps the selected area to the child placed in
 * ActiveViewModel. The only child is a ScreenerGenericConfigurationViewModel built here from the
 * shared configuration, symbol search, notification and clock-speech services, and Dispose passes
 * disposal on to it.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.Presentation.ViewModels.Screener;

namespace JalbeDex.Presentation.ViewModels.Configuration.Screener;

public sealed class ScreenerConfigurationViewModel : BaseConfigurationViewModel
{
	private readonly ILogger<ScreenerConfigurationViewModel> _logger;
	private readonly ScreenerViewModel _screenerViewModel;
	private readonly ScreenerGenericConfigurationViewModel _screenerGenericConfigurationViewModel;

	/// <summary>
	/// A null area, or any area type other than ScreenerGeneric, leaves ActiveViewModel null.
	/// </summary>
	protected override void ChangeActiveViewModel(ConfigurationAreaModel? area)
	{
		ActiveViewModel = area?.Type switch
		{
			ConfigurationAreaType.ScreenerGeneric => _screenerGenericConfigurationViewModel,
			_ => null
		};
	}

	public ScreenerConfigurationViewModel(
		ILogger<ScreenerConfigurationViewModel> logger,
		AppConfiguration appConfiguration,
		SymbolSearchHelper symbolSearchHelper,
		ScreenerService screenerService,
		ScreenerViewModel screenerViewModel,
		IHandlingNotificationManager notificationManager,
		OverlayClockSpeechService overlayClockSpeechService)
		: base(appConfiguration, ConfigurationAreasMapper.ScreenerConfigurationAreas)
	{
		_logger = logger;

		_screenerViewModel = screenerViewModel;
		_screenerGenericConfigurationViewModel = new ScreenerGenericConfigurationViewModel(
			appConfiguration,
			symbolSearchHelper,
			notificationManager,
			overlayClockSpeechService);

		// This runs after the child is created; if it ran before, the switch would return the
		// still-null field even for the ScreenerGeneric area.
		ChangeActiveViewModel(SelectedConfigurationAreaModel);
	}

	public override void Dispose()
	{
		_screenerGenericConfigurationViewModel.Dispose();
	}
}
