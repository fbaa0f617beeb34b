/*
 * Handles local integration API requests to open trading workspaces. Each public method looks up
 * the instrument by display symbol, exchange and market, and returns an error result without
 * touching the UI if the instrument is unknown. The rest of the work goes through
 * Executor.UseMainThread, and whatever the delegate assigns to the local result is returned. Both
 * paths find a workspace manager view model, preferring the active window, and report
 * NoWorkspaceWindow when none is found. The single-instrument path also picks a linked model and
 * queues a dock layout update once the UI is idle.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;
using System.Windows;

namespace JalbeDex.Presentation.SystemServices
{
	/// <summary>
	/// Opens workspace tabs from local integration API requests on the UI thread.
	/// </summary>
	public sealed class IntegrationWorkspaceOpener : IIntegrationWorkspaceOpener
	{
		private readonly LinkingService _linkingService;
		private readonly ExchangeInfoService _exchangeInfoService;
		private readonly ApplicationStateService _applicationStateService;

		public IntegrationWorkspaceOpener(
			LinkingService linkingService,
			ExchangeInfoService exchangeInfoService,
			ApplicationStateService applicationStateService)
		{
			_linkingService = linkingService;
			_exchangeInfoService = exchangeInfoService;
			_applicationStateService = applicationStateService;
		}

		public IntegrationWorkspaceResult TryOpenInstrumentSet(
			CommonExchangeType exchange,
			MarketType marketType,
			string symbol,
			LinkType? linkingType)
		{
			var currencyPair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(symbol, exchange, marketType);
			if (currencyPair is null)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.UnknownSymbolOrMarket,
					"Instrument was not found for the requested exchange and market.");
			}

			// The link is resolved on the calling thread; only the workspace changes run inside
			// the main-thread delegate.
			var linkedModel = ResolveLinkedModel(linkingType);
			IntegrationWorkspaceResult result = default;
			Executor.UseMainThread(() => result = OpenInstrumentSet(currencyPair, linkedModel));
			return result;
		}

		public IntegrationWorkspaceResult TryOpenAggregatedInstrumentSet(
			CommonExchangeType exchange,
			MarketType marketType,
			string symbol,
			string? title)
		{
			var currencyPair = _exchangeInfoService.GetCurrencyPairByDisplaySymbol(symbol, exchange, marketType);
			if (currencyPair is null)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.UnknownSymbolOrMarket,
					"Instrument was not found for the requested exchange and market.");
			}

			// Each entry pairs the instrument on one exchange with a checked flag; an empty list
			// fails the request before any UI work.
			var exchanges = _exchangeInfoService.GetAllExchangesByCurrencyPair(currencyPair);
			if (exchanges.Count == 0)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.NoExchangesForPair,
					"No supported exchanges were found for the instrument.");
			}

			IntegrationWorkspaceResult result = default;
			Executor.UseMainThread(() => result = OpenAggregatedInstrumentSet(currencyPair, exchanges, title));
			return result;
		}

		/// <summary>
		/// A null or LinkAuto request takes an available link; None opens unlinked; any other type
		/// reuses the existing model of that type, or null if none exists.
		/// </summary>
		private LinkedModel? ResolveLinkedModel(LinkType? linkingType)
		{
			if (linkingType is null or LinkType.LinkAuto)
				return _linkingService.GetAvailableLinkedModel(null);

			if (linkingType == LinkType.None)
				return null;

			return _linkingService.LinkedModels.FirstOrDefault(model => model.LinkType == linkingType);
		}

		private IntegrationWorkspaceResult OpenInstrumentSet(CurrencyPair currencyPair, LinkedModel? linkedModel)
		{
			var workspaceManagerViewModel = ResolveWorkspaceManagerViewModel();
			if (workspaceManagerViewModel is null)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.NoWorkspaceWindow,
					"JalbeDex workspace window is not available.");
			}

			// This reuses the active tab or creates one, and the chart position comes from the
			// workspace configuration.
			var workspaceTab = workspaceManagerViewModel.GetOrCreateActiveWorkspaceTabForIntegration();
			var chartPosition = workspaceManagerViewModel.AppConfiguration.WorkspaceGenericConfiguration.ChartPosition;

			var result = workspaceTab.CreateSetOfInstruments(
				controlsLayoutType: ControlsLayoutType.FormAndChart,
				currencyPair,
				linkedModel: linkedModel,
				chartPosition: chartPosition);

			// A null return from CreateSetOfInstruments is the only failure signal checked here.
			if (result is null)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.InstrumentSetCreationFailed,
					"Failed to open the instrument workspace.");
			}

			// The layout update for this tab is queued for when the main thread is idle, so
			// success is returned without waiting for it.
			Executor.DeferToMainThreadWhenIdle(() => DockManagerService.Instance.UpdateLayout(workspaceTab.Guid));

			return IntegrationWorkspaceResult.Success();
		}

		private IntegrationWorkspaceResult OpenAggregatedInstrumentSet(
			CurrencyPair currencyPair,
			List<(CurrencyPair currencyPair, bool isChecked)> exchanges,
			string? title)
		{
			var workspaceManagerViewModel = ResolveWorkspaceManagerViewModel();
			if (workspaceManagerViewModel is null)
			{
				return IntegrationWorkspaceResult.Error(
					IntegrationApiErrorCode.NoWorkspaceWindow,
					"JalbeDex workspace window is not available.");
			}

			// For example, a null or whitespace title gives the pair's DisplaySymbol, and "  My
			// set  " becomes "My set".
			var displayName = string.IsNullOrWhiteSpace(title)
				? currencyPair.DisplaySymbol
				: title.Trim();

			// Unlike the single-instrument path, no result is checked here: success is returned
			// once this call returns.
			workspaceManagerViewModel.CreateSetOfAllExchangesByPair(displayName, exchanges);
			return IntegrationWorkspaceResult.Success();
		}

		private WorkspaceManagerViewModel? ResolveWorkspaceManagerViewModel()
		{
			// Lookup order is the active WPF window whose DataContext is a workspace manager, then
			// Application.MainWindow, then the windows tracked by ApplicationStateService.
			var app = Application.Current;
			if (app is not null)
			{
				var activeWorkspaceWindow = app.Windows
					.OfType<Window>()
					.FirstOrDefault(window => window.IsActive);

				if (activeWorkspaceWindow?.DataContext is WorkspaceManagerViewModel activeViewModel)
					return activeViewModel;

				if (app.MainWindow?.DataContext is WorkspaceManagerViewModel mainViewModel)
					return mainViewModel;
			}

			// Also reached when there is no current WPF Application; ToList takes one snapshot for
			// both the active search and the first-entry fallback.
			var windows = _applicationStateService.GetWorkspaceWindows().ToList();
			var activeWindow = windows.FirstOrDefault(entry => entry.window.IsActive);

			// When no tracked window is active, FirstOrDefault yields the default tuple, whose
			// model is null, so this check also covers the no-match case.
			if (activeWindow.model is not null)
				return activeWindow.model;

			if (_applicationStateService.MainWindow?.DataContext is WorkspaceManagerViewModel mainDataContext)
				return mainDataContext;

			// With no active or main match, the first tracked window is used; an empty list yields
			// null.
			return windows.Count > 0 ? windows[0].model : null;
		}
	}
}
