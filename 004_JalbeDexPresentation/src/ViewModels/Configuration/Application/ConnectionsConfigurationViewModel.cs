/*
 * Backs a connections settings screen: the view edits a draft API key model, lists the stored keys
 * and proxies, and raises commands that pass the work to ConnectionsConfigurationService. Each
 * command that reaches the service sets IsLoading, runs the service call inside
 * Executor.AvoidMainThread, and clears IsLoading in a finally block. The proxy list is rebuilt
 * from the service's proxy collection whenever that collection changes, and the default proxy
 * entry always comes first. After a key is added successfully, the draft is replaced with a new
 * model through the application dispatcher.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.Presentation.ViewModels.Configuration.Base;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class ConnectionsConfigurationViewModel : BaseConfigurationAreaViewModel
{
    #region Private Fields

    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    private bool _isLoading;
    /// <summary>
    /// The draft that the add form edits. The constructor assigns it, and it is replaced only after
    /// a successful add, which is why the getter can use the null-forgiving operator.
    /// </summary>
    private ApiKeyConfigurationModel _apiKeyConfigurationModel;

    #endregion
    
    #region Public Properties

    public bool IsLoading
    {
        get => GetProperty(ref _isLoading);
        set => SetProperty(ref _isLoading, value);
    }

    public ApiKeyConfigurationModel ApiKeyConfigurationModel
    {
        get => GetProperty(ref _apiKeyConfigurationModel)!;
        private set => SetProperty(ref _apiKeyConfigurationModel, value);
    }

    /// <summary>
    /// Assigned once in the constructor from the service's ApiKeys, so the view lists whatever that
    /// collection holds.
    /// </summary>
    public EnhancedObservableCollection<ApiKeyConfigurationModel> ApiKeys { get; }

    /// <summary>
    /// The fixed set of seven exchanges offered for a new key, in display order.
    /// </summary>
    public ObservableCollection<CommonExchangeType> ExchangeTypes { get; } = new()
    {
        CommonExchangeType.Binance,
        CommonExchangeType.TigerX,
        CommonExchangeType.Bybit,
        CommonExchangeType.Kucoin,
        CommonExchangeType.OKX,
        CommonExchangeType.Bitget,
        CommonExchangeType.HTX
    };

    public IReadOnlyList<TigerXServer> TigerXServers { get; } = ExchangeUtils.TigerXServers;

    /// <summary>
    /// Starts empty and is filled in the constructor. It is then rebuilt on every change to the
    /// service's proxy collection.
    /// </summary>
    public EnhancedObservableCollection<ProxyConfigurationModel> ProxyModels { get; } = new();

    #endregion

    #region Constructors

    public ConnectionsConfigurationViewModel(AppConfiguration appConfiguration,
        ConnectionsConfigurationService connectionsConfigurationService,
        IHandlingNotificationManager notificationManager) : base(appConfiguration, notificationManager)
    {
        _connectionsConfigurationService = connectionsConfigurationService;
        ApiKeyConfigurationModel = new ApiKeyConfigurationModel();
        ApiKeys = _connectionsConfigurationService.ApiKeys;
        // The default proxy is placed ahead of the service's proxies. For example, if the service
        // holds P1 and P2, the list becomes [default, P1, P2].
        ProxyModels.Reset(new[] { ProxyConfigurationModelDefaults.Instance }
            .Concat(_connectionsConfigurationService.ProxyModels));

        // Any change to the service's collection rebuilds the whole list rather than applying the
        // single change. The default entry therefore stays first.
        _connectionsConfigurationService.ProxyModels.CollectionChanged += (sender, args) =>
        {
            ProxyModels.SafeReset(new[] { ProxyConfigurationModelDefaults.Instance }
                .Concat(_connectionsConfigurationService.ProxyModels));
        };
        AddApiKeyConfigurationModelCommand = new AsyncRelayCommand(async () =>
        {
            // The fields are trimmed before the length check, so surrounding whitespace does not
            // count. PassPhase is the only field treated as possibly null.
            ApiKeyConfigurationModel.Name = ApiKeyConfigurationModel.Name.Trim();
            ApiKeyConfigurationModel.Key = ApiKeyConfigurationModel.Key.Trim();
            ApiKeyConfigurationModel.Secret = ApiKeyConfigurationModel.Secret.Trim();
            ApiKeyConfigurationModel.PassPhase = ApiKeyConfigurationModel.PassPhase?.Trim();

            // The trimmed name must be 3 to 20 characters long. For example, "  ab " trims to "ab"
            // (length 2) and is rejected, a 20-character name passes, and a 21-character name is
            // rejected.
            var connectionNameLength = ApiKeyConfigurationModel.Name.Length;
            if (connectionNameLength is < 3 or > 20)
            {
                notificationManager.ShowNotification("Unable to add new connection",
                    "Connection name must be in the range of 3 and 20 symbols");
                return;
            }

            // IsLoading is only raised after validation, so a rejected name never sets it.
            IsLoading = true;
            try
            {
                await Executor.AvoidMainThread(async () =>
                {
                    // The draft is replaced only when AddApiKey returns true. On false, the
                    // entered values stay in the form.
                    if (await _connectionsConfigurationService.AddApiKey(ApiKeyConfigurationModel))
                    {
                        // The replacement of the bound draft property is routed through the
                        // application dispatcher.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ApiKeyConfigurationModel = new ApiKeyConfigurationModel();
                        });
                    }
                });
            }
            finally
            {
                // Reset also when the background work throws, so the flag never stays set.
                IsLoading = false;
            }
        });
        ApiKeyActivationStateChanged = new AsyncRelayCommand<ApiKeyConfigurationModel>(async apiKeyConfigurationModel =>
        {
            // A null parameter returns before IsLoading is touched.
            if (apiKeyConfigurationModel is null)
            {
                return;
            }

            IsLoading = true;
            try
            {
                await Executor.AvoidMainThread(async () =>
                {
                    // The model's current IsActive value decides whether the key is activated or
                    // deactivated.
                    if (apiKeyConfigurationModel.IsActive)
                    {
                        await _connectionsConfigurationService.ActivateApiKey(apiKeyConfigurationModel);
                    }
                    else
                    {
                        await _connectionsConfigurationService.DeactivateApiKey(apiKeyConfigurationModel);
                    }
                });
            }
            finally
            {
                IsLoading = false;
            }
        });
        SelectedProxyStateChanged = new AsyncRelayCommand<ApiKeyConfigurationModel>(async apiKeyConfigurationModel =>
        {
            if (apiKeyConfigurationModel is null)
            {
                return;
            }

            IsLoading = true;
            try
            {
                // Only active keys have their proxy change sent to the service. For an inactive
                // key, the command only toggles IsLoading.
                if (apiKeyConfigurationModel.IsActive)
                {
                    await Executor.AvoidMainThread(async () =>
                    {
                        var operationResult = await _connectionsConfigurationService.ChangeActiveApiProxy(apiKeyConfigurationModel);
                        // When the result holds its second case, that value is shown as the
                        // notification text. Other outcomes are not reported.
                        if (operationResult.IsT1)
                        {
                            notificationManager.ShowNotification("Unable to change proxy connection", operationResult.AsT1);
                        }
                    });
                }
            }
            finally
            {
                IsLoading = false;
            }
        });
        DeleteApiKey = new AsyncRelayCommand<ApiKeyConfigurationModel>(async apiKeyConfigurationModel =>
        {
            if (apiKeyConfigurationModel is null)
            {
                return;
            }

            IsLoading = true;
            try
            {
                await Executor.AvoidMainThread(async () =>
                {
                    // Removal goes through the service. The view is not updated here; the list
                    // reflects whatever the service's ApiKeys collection does.
                    await _connectionsConfigurationService.DeleteApiKey(apiKeyConfigurationModel);
                });
            }
            finally
            {
                IsLoading = false;
            }
        });
    }

    #endregion

    #region Public Commands

    /// <summary>
    /// These parameterised commands take the API key model row they act on, and each one ignores a
    /// null argument.
    /// </summary>
    public AsyncRelayCommand<ApiKeyConfigurationModel> ApiKeyActivationStateChanged { get; }

    public AsyncRelayCommand<ApiKeyConfigurationModel> SelectedProxyStateChanged { get; }
    
    public AsyncRelayCommand AddApiKeyConfigurationModelCommand { get; }
    
    public AsyncRelayCommand<ApiKeyConfigurationModel> DeleteApiKey { get; }

    #endregion
}
