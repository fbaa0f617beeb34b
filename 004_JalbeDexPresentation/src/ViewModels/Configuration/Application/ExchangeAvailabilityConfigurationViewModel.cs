/*
 * Exposes the exchange availability models and a proxy list for selection, with a default entry
 * first and then the configured proxies. It provides two commands that either reconnect an
 * exchange or apply its selected proxy, running the service call away from the UI thread. Both
 * commands share IsLoading: while it is true, their can-execute returns false. Each command resets
 * IsLoading in a finally block, so a failing service call still re-enables them. When the
 * connection service's proxy collection changes, any exchange still using a proxy that has
 * disappeared is switched back to the default, and then ProxyModels is rebuilt.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ExchangeAvailabilityConfigurationViewModel : BaseConfigurationAreaViewModel
{
    public IReadOnlyCollection<ExchangeAvailabilityModel> ExchangeAvailabilityModels { get; init; }

    public EnhancedObservableCollection<ProxyConfigurationModel> ProxyModels { get; } = [];

    public AsyncRelayCommand<ExchangeAvailabilityModel>? ReconnectExchange { get; }

    public AsyncRelayCommand<ExchangeAvailabilityModel>? SelectedProxyChanged { get; }
    
    private bool _isLoading;
    
    public bool IsLoading
    {
        get => GetProperty(ref _isLoading);
        set => SetProperty(ref _isLoading, value);
    }
    
    public ExchangeAvailabilityConfigurationViewModel(
        ExchangeAvailabilityService exchangeAvailabilityService,
        ConnectionsConfigurationService connectionsConfigurationService,
        AppConfiguration appConfiguration,
        IHandlingNotificationManager notificationManager)
        : base(appConfiguration, notificationManager)
    {
        ExchangeAvailabilityModels = exchangeAvailabilityService.ExchangeAvailabilityModels;
    
        // The default instance is always placed first, so with two configured proxies the list
        // holds three entries.
        ProxyModels.Reset([ProxyConfigurationModelDefaults.Instance, ..connectionsConfigurationService.ProxyModels]);
    
        connectionsConfigurationService.ProxyModels.CollectionChanged += (_, _) =>
        {
            // Except is run against the service list as it stands after the change, so this finds
            // a proxy that was removed. The default is filtered out because it is never in the
            // service list. Only the first removed proxy is handled per event.
            var pm = ProxyModels.Except(connectionsConfigurationService.ProxyModels)
                .FirstOrDefault(pm => !ReferenceEquals(pm, ProxyConfigurationModelDefaults.Instance));
    
            if (pm is not null)
            {
                // ReferenceEquals matches the exact proxy object an exchange holds, not an
                // equal-looking copy.
                var foundEam = exchangeAvailabilityService.ExchangeAvailabilityModels
                    .Where(eam => ReferenceEquals(eam.ProxyConfigurationModel, pm));
    
                if (foundEam is not null)
                {
                    foreach (var eam in foundEam)
                    {
                        IsLoading = true;
                        SelectedProxyChanged?.NotifyCanExecuteChanged();
                        
                        Executor.AvoidMainThread(() =>
                        {
                            exchangeAvailabilityService.ProxyChanged(eam.ExchangeType, ProxyConfigurationModelDefaults.Instance);
    
                            return Task.CompletedTask;
                        }, CancellationToken.None);
                        
                        IsLoading = false;
                        SelectedProxyChanged?.NotifyCanExecuteChanged();
                    }
                }
            }
    
            // The rebuild comes after the lookup above, because Except needs the old contents of
            // ProxyModels to spot the removed entry.
            ProxyModels.SafeReset([ProxyConfigurationModelDefaults.Instance, ..connectionsConfigurationService.ProxyModels]);
        };

        // Can-execute ignores its argument and reads only IsLoading.
        ReconnectExchange = new AsyncRelayCommand<ExchangeAvailabilityModel>(async model =>
        {
            // A null parameter makes the command a no-op that leaves IsLoading untouched.
            if (model is null) return;

            IsLoading = true;
            // This makes bound controls re-query can-execute, so they disable while the reconnect
            // runs.
            ReconnectExchange?.NotifyCanExecuteChanged();

            try
            {
                await Executor.AvoidMainThread(async () =>
                {
                    await exchangeAvailabilityService.ReinitializeExchange(model);
                }, CancellationToken.None);
            }
            finally
            {
                // Running in finally ensures an exception from ReinitializeExchange cannot leave
                // the commands disabled.
                IsLoading = false;
                ReconnectExchange?.NotifyCanExecuteChanged();
            }
        }, model => !IsLoading);

        SelectedProxyChanged = new AsyncRelayCommand<ExchangeAvailabilityModel>(async exchangeAvailabilityModel =>
        {
            if (exchangeAvailabilityModel is null) return;

            IsLoading = true;
            SelectedProxyChanged?.NotifyCanExecuteChanged();

            try
            {
                await Executor.AvoidMainThread(() =>
                {
                    // This uses the proxy already stored on the model, so the binding must set
                    // ProxyConfigurationModel before the command runs.
                    exchangeAvailabilityService.ProxyChanged(exchangeAvailabilityModel.ExchangeType, exchangeAvailabilityModel.ProxyConfigurationModel);

                    return Task.CompletedTask;
                }, CancellationToken.None);
            }
            finally
            {
                IsLoading = false;
                SelectedProxyChanged?.NotifyCanExecuteChanged();
            }
        }, model => !IsLoading);
    }
}
