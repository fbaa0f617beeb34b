/*
 * Drives the proxy settings area. A draft ProxyConfigurationModel is edited in the view and saved
 * through the connections configuration service. After a successful add, the draft is replaced
 * with a fresh one. The proxy list is the service's own ProxyModels collection, so adds and
 * removals show up there without this class touching it. Delete, validate and mode-change commands
 * act on a model passed in from the view. The service reports failures as the second case of a
 * two-case result, and these are shown as error notifications.
 */
using System.Collections.Specialized;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ProxyConnectionsConfigurationViewModel : BaseConfigurationAreaViewModel
{
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;

    private bool _isLoading;

    private ProxyConfigurationModel _proxyConfigurationModel;

    public ProxyConnectionsConfigurationViewModel(
        AppConfiguration appConfiguration,
        ConnectionsConfigurationService connectionsConfigurationService,
        IHandlingNotificationManager notificationManager)
        : base(appConfiguration, notificationManager)
    {
        _connectionsConfigurationService = connectionsConfigurationService;
        // Both enum lists are filled once at construction. ProtocolTypes uses a bulk add that
        // raises a single Reset notification instead of one per value.
        ProtocolTypes.AddRange(Enum.GetValues<ProtocolType>(), NotifyCollectionChangedAction.Reset);
        ProxyConfigurationModel = new ProxyConfigurationModel();
        foreach (var proxyMode in Enum.GetValues<ProxyMode>())
            ProxyModes.Add(proxyMode);

        SaveProxyConfigurationModelCommand = new AsyncRelayCommand(
            async () =>
            {
                // Fields are trimmed before the length check. So "  ab  " counts as 2 characters
                // and is rejected, while any name of 3 to 20 characters after trimming passes.
                ProxyConfigurationModel.Name = ProxyConfigurationModel.Name.Trim();
                ProxyConfigurationModel.Host = ProxyConfigurationModel.Host.Trim();
                ProxyConfigurationModel.Login = ProxyConfigurationModel.Login.Trim();
                ProxyConfigurationModel.Password = ProxyConfigurationModel.Password.Trim();
                if (ProxyConfigurationModel.Name.Length < 3 || ProxyConfigurationModel.Name.Length > 20)
                {
                    notificationManager.ShowNotification("Unable to add new proxy server",
                        "Proxy name must be in the range of 3 and 20 symbols",
                        NotificationType.Error);
                    return;
                }

                // IsLoading is set only after the name check passes, so a rejected name never
                // shows the busy state.
                IsLoading = true;
                var result =
                    await _connectionsConfigurationService.AddProxy(ProxyConfigurationModel);

                // IsT1 marks the error case, and AsT1 holds its message. On success the draft is
                // swapped for a new empty model, so bindings move to a blank draft.
                if (result.IsT1)
                    notificationManager.ShowNotification(
                        "Unable to add proxy server",
                        result.AsT1,
                        NotificationType.Error);
                else
                    ProxyConfigurationModel = new ProxyConfigurationModel();

                IsLoading = false;
            });

        DeleteProxyConfigurationModelCommand =
            new AsyncRelayCommand<ProxyConfigurationModel>(
                async proxyConfigurationModel =>
                {
                    IsLoading = true;
                    // A null parameter still toggles IsLoading but skips the service call.
                    if (proxyConfigurationModel != null)
                        await _connectionsConfigurationService.RemoveProxy(proxyConfigurationModel);
                    IsLoading = false;
                });

        ValidateProxyConfigurationModelCommand = new AsyncRelayCommand<ProxyConfigurationModel>(
            async proxyConfigurationModel =>
            {
                IsLoading = true;
                if (proxyConfigurationModel != null)
                {
                    var result =
                        await _connectionsConfigurationService.ValidateProxy(proxyConfigurationModel);
                    if (result.IsT1)
                        notificationManager.ShowNotification(
                            "Unable to establish connection to proxy server",
                            result.AsT1,
                            NotificationType.Error);
                }

                IsLoading = false;
            });

        ChangeProxyModeCommand = new(
            async proxyConfigurationModel =>
            {
                IsLoading = true;
                // ChangeProxyMode is run through Task.Run, so its work happens off the calling
                // thread while the command awaits it.
                if (proxyConfigurationModel != null)
                    await Task.Run(() =>
                        connectionsConfigurationService.ChangeProxyMode(proxyConfigurationModel));
                IsLoading = false;
            });
    }

    /// <summary>
    /// Set to true and back to false around each command's service call.
    /// </summary>
    public bool IsLoading
    {
        get => GetProperty(ref _isLoading);
        set => SetProperty(ref _isLoading, value);
    }

    /// <summary>
    /// The setter is private, so only construction and a successful save replace the draft.
    /// </summary>
    public ProxyConfigurationModel ProxyConfigurationModel
    {
        get => GetProperty(ref _proxyConfigurationModel);
        private set => SetProperty(ref _proxyConfigurationModel, value);
    }

    /// <summary>
    /// Returns the service's collection directly, so this view model and the service share one list
    /// instance.
    /// </summary>
    public EnhancedObservableCollection<ProxyConfigurationModel> ProxyModels =>
        _connectionsConfigurationService.ProxyModels;

    public EnhancedObservableCollection<ProxyMode> ProxyModes { get; } =
        new();

    public EnhancedObservableCollection<ProtocolType> ProtocolTypes { get; } =
        new();

    public ICommand ValidateProxyConfigurationModelCommand { get; }

    public ICommand SaveProxyConfigurationModelCommand { get; }

    public ICommand DeleteProxyConfigurationModelCommand { get; }

    public AsyncRelayCommand<ProxyConfigurationModel> ChangeProxyModeCommand { get; }
}
