#region

using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CryptoExchange.Net.Objects;
using Microsoft.Extensions.Logging;
using OneOf;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

#endregion

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;

public class ConnectionsConfigurationService : InitializableService
{
    #region Fields

    /// <summary>
    /// Target of SetSettings and SetGlobalProxy for each exchange.
    /// </summary>
    private readonly ECC ecc;
    private readonly ExchangeAvailabilityService exchangeAvailabilityService;
    /// <summary>
    /// Single-entry lock serializing ActivateApiKey and DeactivateApiKey, including their await on
    /// the settings change and listeners.
    /// </summary>
    private readonly SemaphoreSlim asyncLock = new(1);
    private readonly AppConfiguration appConfiguration;
    private readonly ExchangeApiKeyService exchangeApiKeyService;
    private readonly ExchangeProxyService exchangeProxyService;
    private readonly IHandlingNotificationManager notificationManager;
    private readonly ILogger<ConnectionsConfigurationService> logger;

    /// <summary>
    /// A dictionary that stores active API key configurations for each supported exchange type.
    /// Each entry maps an exchange type to its corresponding API key configuration model.
    /// Protected by the accompanying SemaphoreSlim (`asyncLock`) for thread-safe access.
    /// </summary>
    private readonly ConcurrentDictionary<CommonExchangeType, ApiKeyConfigurationModel?> activeApiKeysCache;

    public EnhancedObservableCollection<ApiKeyConfigurationModel> ApiKeys => appConfiguration.CredentialsConfiguration.ApiKeys;
    public EnhancedObservableCollection<ProxyConfigurationModel> ProxyModels => appConfiguration.CredentialsConfiguration.Proxies;

    #endregion

    #region Constructors

    public ConnectionsConfigurationService
    (ECC ecc,
        ExchangeAvailabilityService exchangeAvailabilityService,
        AppConfiguration appConfiguration,
        ExchangeApiKeyService exchangeApiKeyService,
        ExchangeProxyService exchangeProxyService,
        IHandlingNotificationManager notificationManager,
        ILogger<ConnectionsConfigurationService> logger)
    {
        this.ecc = ecc;
        this.exchangeAvailabilityService = exchangeAvailabilityService;
        this.notificationManager = notificationManager;
        this.logger = logger;
        this.exchangeApiKeyService = exchangeApiKeyService;
        this.exchangeProxyService = exchangeProxyService;
        this.appConfiguration = appConfiguration;
        // Every CommonExchangeType is seeded with null up front, so the indexer reads in IsActive
        // and GetActiveApiKeyByExchangeType never throw for an unknown key. A null entry means no
        // key has been activated for that exchange yet.
        activeApiKeysCache = new ConcurrentDictionary<CommonExchangeType, ApiKeyConfigurationModel?>(Enum.GetValues<CommonExchangeType>()
            .Select(x => new KeyValuePair<CommonExchangeType, ApiKeyConfigurationModel?>(x, null)));

        this.exchangeAvailabilityService.ExchangeReloadFinished += OnExchangeReloadFinishedAsync;
    }

    #endregion

    /// <summary>
    /// Sets the proxy settings for exchanges based on the provided proxy configuration model.
    /// </summary>
    /// <param name="proxyConfigurationModel">The proxy configuration model to apply to exchanges.</param>
    public Task ChangeProxyMode(ProxyConfigurationModel proxyConfigurationModel)
    {
        // Models are matched to the proxy by reference. DistinctBy ensures each exchange gets the
        // proxy set only once even if it appears several times.
        var availableExchanges = exchangeAvailabilityService.ExchangeAvailabilityModels
            .Where(x => x.ProxyConfigurationModel == proxyConfigurationModel)
            .DistinctBy(x => x.ExchangeType);

        foreach (var exchangeAvailabilityModel in availableExchanges)
        {
            logger.LogInformation("Changing proxy mode for {ExchangeType} to {ProxyMode} with GUID {Guid}",
                exchangeAvailabilityModel.ExchangeType, proxyConfigurationModel.ProxyMode, proxyConfigurationModel.Guid);

            ecc.SetGlobalProxy(exchangeAvailabilityModel.ExchangeType, proxyConfigurationModel);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the proxy of the specified <see cref="ApiKeyConfigurationModel"/>.
    /// The proxy is validated first; if it is missing or invalid, the API key falls back to the default proxy.
    /// The settings of the API key are then applied on the <see cref="ECC"/> instance.
    /// </summary>
    /// <param name="apiKeyConfigurationModel">The API key configuration model whose proxy is applied.</param>
    /// <returns>
    /// True if the proxy was applied, otherwise the validation result or an error message.
    /// </returns>
    public async Task<OneOf<bool, string>> ChangeActiveApiProxy(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // The default proxy is compared by reference and skips validation altogether. That makes
        // this the branch RemoveProxy relies on after resetting a key.
        if (apiKeyConfigurationModel.ProxyConfigurationModel == ProxyConfigurationModelDefaults.Instance)
        {
            await ChangeActiveApiKeyByExchangeTypeAsync(apiKeyConfigurationModel.ExchangeType,
                apiKeyConfigurationModel);

            return true;
        }

        var proxy = apiKeyConfigurationModel.ProxyConfigurationModel;

        // A proxy without an ApiProxy still gets the key applied, now over the default proxy. The
        // returned message signals that fallback.
        if (proxy.ApiProxy is null)
        {
            apiKeyConfigurationModel.ProxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

            await ChangeActiveApiKeyByExchangeTypeAsync(apiKeyConfigurationModel.ExchangeType,
                apiKeyConfigurationModel);

            return "Api Proxy is null";
        }

        var result = await exchangeProxyService.ValidateProxy(apiKeyConfigurationModel.ExchangeType,
            proxy, apiKeyConfigurationModel.Environment);

        // A validation message or a false result resets the key to the default proxy but does not
        // reapply the key's settings. The caller gets the raw validation result back.
        if (result.IsT1 || (result.IsT0 && result.AsT0 == false))
        {
            apiKeyConfigurationModel.ProxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

            return result;
        }

        await ChangeActiveApiKeyByExchangeTypeAsync(apiKeyConfigurationModel.ExchangeType,
            apiKeyConfigurationModel);

        return result;
    }

    /// <summary>
    /// Validates a given proxy configuration against a specific exchange and API endpoint.
    /// Determines the connectivity status of the proxy and updates its reachability.
    /// </summary>
    /// <param name="proxyConfigurationModel">
    /// The proxy configuration model containing the proxy address, port, and additional settings.
    /// </param>
    /// <returns>
    /// A task representing the asynchronous operation. The task result indicates whether
    /// the proxy is valid and reachable.
    /// </returns>
    public async Task<OneOf<bool, string>> ValidateProxy(ProxyConfigurationModel proxyConfigurationModel)
    {
        if (proxyConfigurationModel.ApiProxy is not null)
        {
            // Proxies are always validated against Binance here, whatever exchange they are later
            // used for.
            var result = await exchangeProxyService.ValidateProxy(CommonExchangeType.Binance,
                proxyConfigurationModel);

            return result;
        }

        proxyConfigurationModel.ConnectivityEntity.IsReachable = false;

        return "Api Proxy is null";
    }

    /// <summary>
    /// Validates a proxy configuration and adds a copy of it to the configuration collection if it is valid.
    /// </summary>
    /// <param name="proxyConfigurationModel">The proxy configuration model to be added.</param>
    /// <returns>The validation result, or an error message if the API proxy is missing.</returns>
    public async Task<OneOf<bool, string>> AddProxy(ProxyConfigurationModel proxyConfigurationModel)
    {
        if (proxyConfigurationModel.ApiProxy is null)
        {
            return "Api Proxy is null";
        }

        var result = await exchangeProxyService.ValidateProxy(CommonExchangeType.Binance,
            proxyConfigurationModel);

        if (result.IsT0 && result.AsT0)
        {
            // A copy with a fresh Guid is stored, not the caller's instance. Later removal or
            // matching must use the stored copy, because proxies are compared by reference.
            var addProxyConfigurationModel = new ProxyConfigurationModel(proxyConfigurationModel, Guid.NewGuid());

            ProxyModels.Add(addProxyConfigurationModel);
        }

        return result;
    }

    /// <summary>
    /// Removes the specified proxy configuration model from the collection and reverts
    /// the API keys and exchanges that used it to the default proxy.
    /// </summary>
    /// <param name="proxyConfigurationModel">
    /// The proxy configuration model to be removed.
    /// </param>
    public async Task RemoveProxy(ProxyConfigurationModel proxyConfigurationModel)
    {
        // apiKeys is evaluated lazily inside the foreach. Each matching key is reset to the
        // default proxy before ChangeActiveApiProxy runs, so those calls take the default branch
        // and never validate.
        ProxyModels.Remove(proxyConfigurationModel);

        var apiKeys = ApiKeys.Where(x => x.ProxyConfigurationModel == proxyConfigurationModel);

        var tasks = new List<Task>();

        foreach (var apiKey in apiKeys)
        {
            apiKey.ProxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

            if (apiKey.IsActive)
            {
                tasks.Add(ChangeActiveApiProxy(apiKey));
            }
        }

        var availableExchanges = exchangeAvailabilityService.ExchangeAvailabilityModels
            .Where(x => x.ProxyConfigurationModel == proxyConfigurationModel);

        foreach (var exchangeAvailabilityModel in availableExchanges)
        {
            // Every exchange that used the removed proxy is reset. Only the available ones are
            // told about the change.
            exchangeAvailabilityModel.ProxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

            if (exchangeAvailabilityModel.IsAvailable)
            {
                exchangeAvailabilityService.ProxyChanged(exchangeAvailabilityModel.ExchangeType,
                    exchangeAvailabilityModel.ProxyConfigurationModel);
            }
        }

        // The key updates are awaited only after all exchanges have been reverted. As a result,
        // exchange resets are not delayed by the key updates.
        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Adds a new API key configuration if it is validly reachable with the associated exchange
    /// and access permissions provided.
    /// </summary>
    /// <param name="apiKeyConfigurationModel">
    /// An instance of <see cref="ApiKeyConfigurationModel"/> containing the details of the API key to be added,
    /// including exchange type, API key, and secret key.
    /// </param>
    /// <returns>
    /// Returns true if the API key is valid, reachable, and successfully added; otherwise, false.
    /// </returns>
    public async Task<bool> AddApiKey(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        var (isTradeEnabled, error) = await exchangeApiKeyService.CheckApiKeyValidity(apiKeyConfigurationModel);

        if (isTradeEnabled)
        {
            // ApiKeys is an observable collection, so it is changed through the WPF dispatcher.
            // Adding a key does not activate it.
            Application.Current.Dispatcher.Invoke(() => { ApiKeys.Add(apiKeyConfigurationModel); });

            return true;
        }

        notificationManager.ShowNotification(error,
            $"Failed to add {apiKeyConfigurationModel.ExchangeType} API key",
            NotificationType.Warning);

        return false;
    }

    /// <summary>
    /// Activates the specified API key configuration model after checking the availability of the exchange
    /// and the validity of the key, then updates the cache and applies the key settings.
    /// Other API keys of the same exchange are deactivated.
    /// </summary>
    /// <param name="apiKeyConfigurationModel">The API key configuration model to be activated.
    /// This includes details about the exchange type, API key, and other relevant configuration parameters.</param>
    /// <returns>
    /// Returns true if the API key activation is successful and all required updates are completed;
    /// otherwise, returns false in case of any errors or validation issues.
    /// </returns>
    public async Task<bool> ActivateApiKey(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        // All activations and deactivations run one at a time through this lock. The concurrent
        // calls from ActivateActiveApiKeysAsync therefore still execute sequentially.
        await asyncLock.WaitAsync();

        try
        {
            if (!exchangeAvailabilityService.IsAvailable(apiKeyConfigurationModel.ExchangeType))
            {
                notificationManager.ShowNotification(
                    $"Failed to activate {apiKeyConfigurationModel.ExchangeType} API key",
                    $"{apiKeyConfigurationModel.ExchangeType} is currently unavailable",
                    NotificationType.Warning);

                apiKeyConfigurationModel.IsActive = false;

                return false;
            }

            var (isValid, error) = await exchangeApiKeyService.CheckApiKeyValidity(apiKeyConfigurationModel);

            if (!isValid)
            {
                notificationManager.ShowNotification(error,
                    $"Failed to activate {apiKeyConfigurationModel.ExchangeType} API key",
                    NotificationType.Warning);

                apiKeyConfigurationModel.IsActive = false;

                return false;
            }

            // The other keys of this exchange are switched off only once the availability and
            // validity checks pass, so a failed activation leaves the previous key active. Their
            // cache entry is replaced below.
            var oldApiKeys = ApiKeys.Where(x => x.ExchangeType == apiKeyConfigurationModel.ExchangeType
                                                && x != apiKeyConfigurationModel);

            foreach (var oldApiKeysModel in oldApiKeys)
            {
                oldApiKeysModel.IsActive = false;
            }

            apiKeyConfigurationModel.IsActive = true;

            // The cache holds at most one key per exchange. A later activation for the same
            // exchange replaces this entry.
            activeApiKeysCache[apiKeyConfigurationModel.ExchangeType] = apiKeyConfigurationModel;

            await ChangeActiveApiKeyByExchangeTypeAsync(apiKeyConfigurationModel.ExchangeType,
                apiKeyConfigurationModel);

            return true;
        }
        finally
        {
            asyncLock.Release();
        }
    }

    /// <summary>
    /// Deactivates all API keys of the exchange of the specified API key configuration model
    /// and applies the change. This method ensures thread-safe operations
    /// using a semaphore lock.
    /// </summary>
    /// <param name="apiKeyConfigurationModel">The API key configuration model to deactivate.
    /// This should include details such as the exchange type, API key, and secret key.</param>
    public async Task DeactivateApiKey(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        await asyncLock.WaitAsync();

        try
        {
            // This also matches the passed key itself, so every key of the exchange ends up
            // inactive. The cache entry stays in place, and the readers report it as inactive
            // through its flag.
            var oldApiKeys = ApiKeys.Where(x => x.ExchangeType == apiKeyConfigurationModel.ExchangeType);

            foreach (var oldApiKeysModel in oldApiKeys)
            {
                oldApiKeysModel.IsActive = false;
            }

            await ChangeActiveApiKeyByExchangeTypeAsync(apiKeyConfigurationModel.ExchangeType,
                apiKeyConfigurationModel);
        }
        finally
        {
            asyncLock.Release();
        }
    }

    /// <summary>
    /// Deletes the specified API key configuration model from the credentials.
    /// If the API key is active, it will first be deactivated. Removes the API key from the shared observable collection.
    /// </summary>
    /// <param name="apiKeyConfigurationModel">The API key configuration model to be deleted.</param>
    public async Task DeleteApiKey(ApiKeyConfigurationModel apiKeyConfigurationModel)
    {
        if (apiKeyConfigurationModel.IsActive)
        {
            await DeactivateApiKey(apiKeyConfigurationModel);
        }

        // The key is deactivated before removal, so listeners are notified while it is still in
        // the collection.
        Application.Current.Dispatcher.Invoke(() => { ApiKeys.Remove(apiKeyConfigurationModel); });
    }

    /// <summary>
    /// Assigns the stored proxies to the API keys, validates in the background the proxies
    /// not used by active API keys and starts activating the active API keys.
    /// </summary>
    protected override async Task InitializeService(CancellationToken ct = new())
    {
        foreach (var apiKey in ApiKeys)
        {
            // A key whose stored ProxyGuid has no matching proxy, or no Guid at all, falls back to
            // the default proxy.
            apiKey.ProxyConfigurationModel = ProxyModels.FirstOrDefault(y => y.Guid == apiKey.ProxyGuid)
                                             ?? ProxyConfigurationModelDefaults.Instance;
        }

        var uniqueProxyGuids = ApiKeys.Where(x => x is not null && x.IsActive && x.ProxyGuid.HasValue)
            .Select(x => x.ProxyGuid)
            .Distinct();

        // Proxies referenced by active keys are left out of the background validation below. Only
        // the rest have their reachability refreshed.
        var usedProxies = ProxyModels.Where(x => uniqueProxyGuids.Contains(x.Guid))
            .ToList();

        var unusedProxies = ProxyModels.Except(usedProxies)
            .ToList();

        // Fire-and-forget: validation results and exceptions are discarded. Initialization also
        // returns before the active keys finish activating.
        _ = Task.Run(() =>
        {
            foreach (var proxy in unusedProxies)
            {
                _ = ValidateProxy(proxy);
            }
        });

        _ = ActivateActiveApiKeysAsync();
    }

    public bool IsActive(CommonExchangeType exchangeType)
    {
        // True only when a key was activated for this exchange and is still flagged active.
        return activeApiKeysCache[exchangeType]?.IsActive == true;
    }

    /// <summary>
    /// Retrieves the active API key configuration for the specified exchange type.
    /// </summary>
    /// <param name="exchangeType">The type of exchange for which to retrieve the API key configuration.</param>
    /// <returns>Returns an ApiKeyConfigurationModel object containing active API key configuration for the exchange, or null if the configuration does not exist or is not active.</returns>
    [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
    [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract")]
    public ApiKeyConfigurationModel? GetActiveApiKeyByExchangeType(CommonExchangeType exchangeType)
    {
        var apiKeyModel = activeApiKeysCache[exchangeType];

        return apiKeyModel?.IsActive == true ? apiKeyModel : null;
    }

    /// <summary>
    /// Activates all API keys that are marked as active.
    /// </summary>
    private async Task ActivateActiveApiKeysAsync()
    {
        await Task.WhenAll(ApiKeys.Where(x => x.IsActive).Select(ActivateApiKey));
    }

    /// <summary>
    /// Handles the event when exchange reloading is finished. This method ensures that active API keys
    /// associated with the specified exchange are properly deactivated when the exchange is unavailable.
    /// </summary>
    /// <param name="exchangeAvailabilityModel">
    /// The model containing exchange availability information, including its type and availability status.
    /// </param>
    private async Task OnExchangeReloadFinishedAsync(ExchangeAvailabilityModel exchangeAvailabilityModel)
    {
        if (!exchangeAvailabilityModel.IsAvailable)
        {
            // The snapshot keeps the iteration fixed. Because DeactivateApiKey switches off every
            // key of the exchange, with n keys the whole deactivation and notification runs n
            // times.
            var apiKeys = ApiKeys.Where(x => x.ExchangeType == exchangeAvailabilityModel.ExchangeType).ToList();

            foreach (var apiKey in apiKeys)
            {
                await DeactivateApiKey(apiKey);
            }
        }
    }

    /// <summary>
    /// Change the active Api key by exchange type
    /// </summary>
    private async Task ChangeActiveApiKeyByExchangeTypeAsync(CommonExchangeType exchangeType,
        ApiKeyConfigurationModel apiKeyConfigurationModel, ApiOptionsChangeType changeType = default)
    {
        await Executor.AvoidMainThread(async () =>
        {
            // For an active key, the settings are applied before listeners run. If SetSettings
            // returns false, the listeners are never told of the change.
            if (apiKeyConfigurationModel.IsActive
                && !ecc.SetSettings(apiKeyConfigurationModel.ExchangeType,
                    new VariantEnvironmentKey(ExchangeClientVariant.ApiKey, apiKeyConfigurationModel.Environment),
                    null, apiKeyConfigurationModel, null))
            {
                return;
            }

            // Each handler is called separately so that every returned Task is awaited. Invoking
            // the multicast delegate directly would hand back only the last handler's Task.
            var invocationList = ActiveApiKeyChanged?.GetInvocationList();

            if (invocationList is null)
            {
                return;
            }

            var invokeTasks = invocationList.Cast<Func<ActiveApiKeyChangedParams, Task>>()
                .Select(x => x(new ActiveApiKeyChangedParams(exchangeType, apiKeyConfigurationModel)));

            await Task.WhenAll(invokeTasks);

            // For a deactivated key, the order is reversed: listeners are notified first and the
            // settings are applied only after all of them finish. While they run, the previous
            // client settings are still in place.
            if (!apiKeyConfigurationModel.IsActive)
            {
                ecc.SetSettings(apiKeyConfigurationModel.ExchangeType,
                    new VariantEnvironmentKey(ExchangeClientVariant.ApiKey, apiKeyConfigurationModel.Environment),
                    null, apiKeyConfigurationModel, null);
            }
        });
    }


    /// <summary>
    /// Handlers are awaited together. A handler that throws makes the awaiting activation or
    /// deactivation call fail.
    /// </summary>
    public event Func<ActiveApiKeyChangedParams, Task>? ActiveApiKeyChanged;
}
