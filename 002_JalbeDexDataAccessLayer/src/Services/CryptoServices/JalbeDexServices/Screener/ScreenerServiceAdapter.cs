/*
 * Forwards ScreenerService activity to the IScreenerRefreshService passed to BeginUpdating: book
 * updates, new snapshots and filtered-pair changes. BeginUpdating starts the screener only if some
 * market is enabled, then pushes an initial snapshot. After that, toggling IsAnyMarketEnabled
 * starts or stops the screener through UpdateServiceState. StopUpdating clears the refresh
 * service, unsubscribes from configuration changes and stops the screener if this adapter started
 * it. The book and collection subscriptions made in the constructor stay attached, so later events
 * are dropped by the null checks on refreshService.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Screener;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Models;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;


#nullable enable

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;

public class ScreenerServiceAdapter
{
	private readonly ScreenerService screenerService;

	private readonly ScreenerGenericConfiguration screenerConfig;

	/// <summary>
	/// Null before BeginUpdating and after StopUpdating, and every forwarding handler checks it
	/// first.
	/// </summary>
	private IScreenerRefreshService? refreshService;

	/// <summary>
	/// Records that this adapter ran Initialize, so StopAsync is only called for a screener it
	/// started.
	/// </summary>
	private bool isScreenerServiceStarted;

	/// <summary>
	/// Read through the service on each access rather than cached.
	/// </summary>
	private IScreenerBook ScreenerBook => screenerService.ScreenerBook;

	public ScreenerServiceAdapter(ScreenerService screenerService, AppConfiguration appConfiguration)
	{
		this.screenerService = screenerService;
		screenerConfig = appConfiguration.ScreenerGenericConfiguration;

		ScreenerBook.OnUpdate += ScreenerService_OnUpdate;
		ScreenerBook.OnNewSnapshot += ScreenerBook_OnNewSnapshot;

		screenerService.FilteredCurrencyPairs.CollectionChanged += ScreenerService_FilteredCurrencyPairsChanged;
	}

	private void ScreenerService_FilteredCurrencyPairsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		refreshService?.RefreshFilteredCurrencyPairs(screenerService.FilteredCurrencyPairs);
	}

	public async Task BeginUpdating(IScreenerRefreshService refreshService)
	{
		this.refreshService = refreshService;

		// Removing before adding keeps a single handler attached when BeginUpdating is called more
		// than once.
		screenerConfig.PropertyChanged -= ScreenerGenericConfiguration_PropertyChanged;
		screenerConfig.PropertyChanged += ScreenerGenericConfiguration_PropertyChanged;

		if (screenerConfig.IsAnyMarketEnabled)
		{
			await screenerService.Initialize();
			isScreenerServiceStarted = true;

			refreshService.AddSnapshot(ScreenerBook, screenerService.FilteredCurrencyPairs);
		}
	}

	private void ScreenerGenericConfiguration_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) 
	{
		if (e.PropertyName != nameof(screenerConfig.IsAnyMarketEnabled)) return;
		if(refreshService is null) return;
		// The returned task is not awaited, so the handler returns before the start or stop
		// finishes.
		UpdateServiceState();
	}

	private async Task UpdateServiceState()
	{
		// A local copy keeps AddSnapshot working even if StopUpdating nulls the field while
		// Initialize is being awaited.
		var currentRefreshService = refreshService;
		if (currentRefreshService is null) return;

		if (screenerConfig.IsAnyMarketEnabled)
		{
			await screenerService.Initialize();
			isScreenerServiceStarted = true;
			currentRefreshService.AddSnapshot(ScreenerBook, screenerService.FilteredCurrencyPairs);
		}
		else if(isScreenerServiceStarted)
		{
			await screenerService.StopAsync();
			isScreenerServiceStarted = false;
		}
	}

	private void ScreenerBook_OnNewSnapshot()
	{
		refreshService?.AddSnapshot(ScreenerBook, screenerService.FilteredCurrencyPairs);
	}

	public async Task StopUpdating()
	{
		screenerConfig.PropertyChanged -= ScreenerGenericConfiguration_PropertyChanged;

		// Cleared before stopping, so updates raised during StopAsync are ignored.
		refreshService = null;

		if (isScreenerServiceStarted)
		{
			await screenerService.StopAsync();
			isScreenerServiceStarted = false;
		}
	}

	/// <summary>
	/// The tuple is passed on unchanged and synchronously, and the method always returns a
	/// completed task.
	/// </summary>
	private Task ScreenerService_OnUpdate((List<ScreenerUpdate>, List<ScreenerUpdate>) updateTuple)
	{
		if (refreshService == null) return Task.CompletedTask;
		refreshService.RefreshUpdate(updateTuple);
		return Task.CompletedTask;
	}
}
