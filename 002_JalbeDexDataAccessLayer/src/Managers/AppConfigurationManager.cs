/*
 * Loads, saves, imports, exports and resets the application's settings, keeping a local store in
 * step with a remote configuration server. At start-up it reads the local store, may fetch the
 * server copy, and applies the local sections and then the server sections to the shared
 * AppConfiguration. Only after that does it subscribe to change events. Changed areas are
 * collected in a dirty set and flushed after a 10-second quiet period, or at once for forced
 * saves. A single-slot semaphore serializes every flush, import and reset.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Extensions;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Services.Save;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows;

namespace JalbeDex.DataAccessLayer.Managers;

/// <summary>
/// Holds no settings of its own; it moves data between the AppConfiguration sections, the
/// configuration provider's store and the remote server's endpoints.
/// </summary>
public class AppConfigurationManager : InitializableService
{
    private readonly ExchangeAvailabilityService _exchangeAvailabilityService;
    private readonly ExchangeInfoService _exchangeInfoService;
    private readonly RemoteEncryptionService _remoteEncryptionService;
    private readonly IConfigurationServiceProvider _configurationServiceProvider;
    private readonly HttpClient _httpClient;
    private readonly AppConfiguration _appConfiguration;
    private readonly ISystemFontsAdder _systemFontsAdder;
    private readonly ILogger<AppConfigurationManager> _logger;
    private bool _isAppWasClosedWhenRemoteConfigurationAvailable;
    private readonly System.Timers.Timer _saveTimer;
    /// <summary>
    /// Initial count 1, so it acts as a lock over _dirtyAreas, the timer restarts, and every save,
    /// import and reset path. This lets a change that arrives mid-save wait and land in the next
    /// batch.
    /// </summary>
    private readonly SemaphoreSlim _saveSemaphore = new(1);
    /// <summary>
    /// Areas changed since the last flush; a set, so repeated changes to one area are saved once.
    /// </summary>
    private readonly HashSet<SavableConfigurationType> _dirtyAreas = [];

    public AppConfigurationManager(ExchangeInfoService exchangeInfoService, ExchangeAvailabilityService exchangeAvailabilityService, RemoteEncryptionService remoteEncryptionService, IConfigurationServiceProvider configurationServiceProvider, HttpClient httpClient, AppConfiguration appConfiguration, ISystemFontsAdder systemFontsAdder, ILogger<AppConfigurationManager> logger)
    {
        _exchangeInfoService = exchangeInfoService;
        _exchangeAvailabilityService = exchangeAvailabilityService;
        _remoteEncryptionService = remoteEncryptionService;
        _configurationServiceProvider = configurationServiceProvider;
        _httpClient = httpClient;
        _appConfiguration = appConfiguration;
        _systemFontsAdder = systemFontsAdder;
        _logger = logger;
        // One-shot 10-second timer: AutoReset is false, so it fires once per Start and MarkDirty
        // restarts it on every change.
        _saveTimer = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds) { AutoReset = false };
        // The handler is an async lambda with no caller to observe it, which is why
        // SaveOnTimerAsync catches and logs every exception itself.
        _saveTimer.Elapsed += async (_, _) => await SaveOnTimerAsync();
    }

    protected async override Task InitializeService(CancellationToken ct = default)
    {
        // System fonts are added before any stored font configuration is loaded, so
        // OnLoadLocalConfiguration can apply a saved font choice on top of them.
        await _appConfiguration.FontFamilyConfiguration.AddSystemFonts(_systemFontsAdder);
        _appConfiguration.ApplicationVersion = _configurationServiceProvider.GetApplicationVersion();

        // The out flag tells whether the previous session ended before the server copy was brought
        // up to date; when it is set, the remote fetch below is skipped and the locally cached
        // server sections are used.
        var configs = _configurationServiceProvider.Load(out bool isClosedBeforeAppRemoteConfigUpdated, out var loadedDirtyAreas);
        // Set only when the server answered 404 Not Found, meaning it holds no configuration for
        // this client yet.
        bool isClosedBeforeAppRemoteConfigUpdatedBecauseOfException = false;

        ConfigurationDTO? serverConfigurationDto;
        // Example: flag false and the server returns a DTO, so serverDto becomes that DTO. Flag
        // false and the fetch fails or returns a non-404 error, so the cached
        // configs.Configuration is used instead.
        if (!isClosedBeforeAppRemoteConfigUpdated)
            (serverConfigurationDto, isClosedBeforeAppRemoteConfigUpdatedBecauseOfException) = await TryGetRemoteConfiguration();
        else
            serverConfigurationDto = null;

        if (serverConfigurationDto != null)
            _isAppWasClosedWhenRemoteConfigurationAvailable = true;

        var localDto = configs.LocalConfiguration;
        // Both branches fall back to the cached copy; the remote DTO wins only when it was fetched
        // and is non-null.
        var serverDto = !isClosedBeforeAppRemoteConfigUpdated ? (serverConfigurationDto ?? configs.Configuration) :
            configs.Configuration;

        // Local sections are applied before server sections. This order matters where a server
        // section depends on local state such as fonts or workspace.
        await OnLoadLocalConfiguration(localDto);

        try
        {
            // A failure to apply server sections is logged and rethrown, so initialization fails
            // instead of running with partly applied settings.
            OnLoadConfiguration(serverDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to load server configuration , process will be exited now");
            throw;
        }

        // Server has no configuration: the settings now in memory, whether cached or default, are
        // serialized and posted to the load endpoint, and the flag records whether the server
        // accepted them.
        if (isClosedBeforeAppRemoteConfigUpdatedBecauseOfException)
        {
            // A fresh DTO is filled with every server-side area from memory, not with the cached
            // DTO.
            serverDto = new ConfigurationDTO();
            await ExportServerConfigurationOnly(serverDto);
            _isAppWasClosedWhenRemoteConfigurationAvailable = await TryLoadServerConfiguration((ServerConfigurationDTO)serverDto);
        }
        else if (isClosedBeforeAppRemoteConfigUpdated)
        {
            // Previous session ended before the server was updated: ask the server to force-save,
            // then write the in-memory server sections to the local store and push them to the
            // server's load endpoint. The force-save result is not checked.
            await TryForceSaveServerConfiguration();
            var aggregateConfiguration = new AggregateConfigurationDTO();
            await ExportServerConfigurationOnly(aggregateConfiguration.Configuration);
            _configurationServiceProvider.Save(aggregateConfiguration);
            await TryLoadServerConfiguration((ServerConfigurationDTO)aggregateConfiguration.Configuration);
        }

        // Subscribed after the initial load so that later availability reloads refresh the
        // currency pairs loaded on the next line.
        _exchangeAvailabilityService.ExchangeReloadFinished += OnExchangeAvailabilityReloaded;
        await _exchangeInfoService.LoadCurrencyPairsAsync();

        // Change events are subscribed only after all Load calls above. Any change events raised
        // while loading therefore reach none of these handlers and do not schedule a save.
        SubscribeConfigurationSavableEvents();
        // Runs after subscribing because it can mark McpLocal dirty, which must start the save
        // timer.
        OnAfterLoadLocalConfiguration(localDto, serverDto);
    }

    /// <summary>
    /// One-time migration: when the local store has no MCP section, tries to import one from the
    /// server's Cerberus section. On success it marks McpLocal dirty so the debounced save writes
    /// it to the local store.
    /// </summary>
    private void OnAfterLoadLocalConfiguration(LocalConfigurationDTO? localConfigurationDto, ConfigurationDTO? configurationDto)
    {
        if (localConfigurationDto?.McpLocalConfiguration != null)
            return;
        if (!_appConfiguration.McpLocalConfiguration.TryImportLegacyFromCerberusDto(configurationDto?.CerberusGenericConfiguration))
            return;
        HandleConfigurationSavableEvent(_appConfiguration.McpLocalConfiguration, SavableConfigurationType.McpLocal);
    }

    /// <summary>
    /// Starts the currency-pair reload without awaiting it and returns at once, so whoever raises
    /// the event is not held up by the reload.
    /// </summary>
    private Task OnExchangeAvailabilityReloaded(ExchangeAvailabilityModel availability)
    {
        _ = _exchangeInfoService.LoadCurrencyPairsAsync();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies each server-side section only when present. A missing section leaves that area's
    /// current in-memory values untouched, and a null DTO applies nothing.
    /// </summary>
    private void OnLoadConfiguration(ConfigurationDTO configurationDto)
    {
        if (configurationDto?.AppearanceConfiguration != null)
            _appConfiguration.AppearanceGenericConfiguration.Load(configurationDto.AppearanceConfiguration);

        if (configurationDto?.LanguageConfiguration != null)
            _appConfiguration.LanguageConfiguration.Load(configurationDto.LanguageConfiguration);

        if (configurationDto?.ThemeConfiguration != null)
            _appConfiguration.ThemesConfiguration.Load(configurationDto.ThemeConfiguration);

        if (configurationDto?.ChartConfiguration != null)
            _appConfiguration.ChartGenericConfiguration.Load(configurationDto.ChartConfiguration);

        if (configurationDto?.OrderBookConfiguration != null)
            _appConfiguration.OrderBookGenericConfiguration.Load(configurationDto.OrderBookConfiguration);

        if (configurationDto?.ScreenerConfiguration != null)
            _appConfiguration.ScreenerGenericConfiguration.Load(configurationDto.ScreenerConfiguration);

        if (configurationDto?.OrderBookPairsConfiguration != null)
            _appConfiguration.OrderBookPresetsConfiguration.Load(configurationDto.OrderBookPairsConfiguration);

        if (configurationDto?.HotkeyConfiguration != null)
            _appConfiguration.HotKeysConfiguration.Load(configurationDto.HotkeyConfiguration);

        if (configurationDto?.CerberusGenericConfiguration != null)
            _appConfiguration.CerberusGenericConfiguration.Load(configurationDto.CerberusGenericConfiguration);

        if (configurationDto?.WatchlistConfiguration != null)
            _appConfiguration.WatchlistGenericConfiguration.Load(configurationDto.WatchlistConfiguration);
    }

    /// <summary>
    /// Local-only counterpart of OnLoadConfiguration with the same rule that missing sections are
    /// skipped. Credentials and availability are not loaded here.
    /// </summary>
    private async Task OnLoadLocalConfiguration(LocalConfigurationDTO? localConfigurationDto)
    {
        if (localConfigurationDto?.WatchlistPairsConfiguration != null)
            _appConfiguration.WatchlistModelsConfiguration.Load(localConfigurationDto.WatchlistPairsConfiguration);

        // Sound settings are reached through an interface cast on the sound manager rather than a
        // dedicated configuration property.
        if (localConfigurationDto?.SoundsConfiguration != null)
            ((ISoundConfigurationSavable)_appConfiguration.SoundManager).Load(localConfigurationDto.SoundsConfiguration);

        if (localConfigurationDto?.Drawings != null)
            _appConfiguration.DrawingDataConfiguration.Load(localConfigurationDto.Drawings);

        if (localConfigurationDto?.FontFamilyConfiguration != null)
            _appConfiguration.FontFamilyConfiguration.Load(localConfigurationDto.FontFamilyConfiguration);

        if (localConfigurationDto?.TimeConfiguration != null)
            _appConfiguration.TimeConfiguration.Load(localConfigurationDto.TimeConfiguration);

        if (localConfigurationDto?.WorkspaceConfiguration != null)
            _appConfiguration.WorkspaceGenericConfiguration.Load(localConfigurationDto.WorkspaceConfiguration);

        if (localConfigurationDto?.OverlayClocksConfiguration != null)
            _appConfiguration.OverlayClocksConfiguration.Load(localConfigurationDto.OverlayClocksConfiguration);

        if (localConfigurationDto?.McpLocalConfiguration != null)
            _appConfiguration.McpLocalConfiguration.Load(localConfigurationDto.McpLocalConfiguration);

        if (localConfigurationDto?.ChartHeatmapPairFiltersConfiguration != null)
            _appConfiguration.ChartHeatmapPairFiltersConfiguration.Load(localConfigurationDto.ChartHeatmapPairFiltersConfiguration);

        if (localConfigurationDto?.ChartTradingPanelGenericConfiguration != null)
            _appConfiguration.ChartTradingPanelGenericConfiguration.Load(localConfigurationDto.ChartTradingPanelGenericConfiguration);

        if (localConfigurationDto?.ChartTradingPanelThemeConfiguration != null)
            _appConfiguration.ChartTradingPanelThemeConfiguration.Load(localConfigurationDto.ChartTradingPanelThemeConfiguration);

    }

    /// <summary>
    /// Serializes only the server-side areas present in areaTypes and nulls every other server
    /// section. Local-only types in the set are ignored here. The result is true when at least one
    /// section came out non-null. Example: {Language, Sounds} fills only LanguageConfiguration and
    /// returns true, while {Sounds} alone returns false.
    /// </summary>
    private async Task<bool> OnSaveConfiguration(ConfigurationDTO configurationDto, HashSet<SavableConfigurationType> areaTypes)
    {
        var isSaved = false;
        // The section Save calls run on a pool thread, off the caller's thread.
        await Task.Run(() =>
        {
            configurationDto.AppearanceConfiguration = areaTypes.Contains(SavableConfigurationType.Appearance) ? _appConfiguration.AppearanceGenericConfiguration.Save() : null;
            configurationDto.LanguageConfiguration = areaTypes.Contains(SavableConfigurationType.Language) ? _appConfiguration.LanguageConfiguration.Save() : null;
            configurationDto.ThemeConfiguration = areaTypes.Contains(SavableConfigurationType.Themes) ? _appConfiguration.ThemesConfiguration.Save() : null;
            configurationDto.ChartConfiguration = areaTypes.Contains(SavableConfigurationType.ChartGeneric) ? _appConfiguration.ChartGenericConfiguration.Save() : null;
            configurationDto.OrderBookConfiguration = areaTypes.Contains(SavableConfigurationType.OrderBookGeneric) ? _appConfiguration.OrderBookGenericConfiguration.Save() : null;
            configurationDto.ScreenerConfiguration = areaTypes.Contains(SavableConfigurationType.ScreenerGeneric) ? _appConfiguration.ScreenerGenericConfiguration.Save() : null;
            configurationDto.OrderBookPairsConfiguration = areaTypes.Contains(SavableConfigurationType.OrderBookPresets) ? _appConfiguration.OrderBookPresetsConfiguration.Save() : null;
            configurationDto.HotkeyConfiguration = areaTypes.Contains(SavableConfigurationType.Hotkeys) ? _appConfiguration.HotKeysConfiguration.Save() : null;
            configurationDto.CerberusGenericConfiguration = areaTypes.Contains(SavableConfigurationType.CerberusGeneric) ? _appConfiguration.CerberusGenericConfiguration.Save() : null;
            configurationDto.WatchlistConfiguration = areaTypes.Contains(SavableConfigurationType.WatchlistGeneric) ? _appConfiguration.WatchlistGenericConfiguration.Save() : null;

            // Checks the outputs rather than the set, so an area that was requested but whose Save
            // returned null does not count as saved.
            isSaved |= configurationDto.AppearanceConfiguration != null;
            isSaved |= configurationDto.LanguageConfiguration != null;
            isSaved |= configurationDto.ThemeConfiguration != null;
            isSaved |= configurationDto.ChartConfiguration != null;
            isSaved |= configurationDto.OrderBookConfiguration != null;
            isSaved |= configurationDto.ScreenerConfiguration != null;
            isSaved |= configurationDto.OrderBookPairsConfiguration != null;
            isSaved |= configurationDto.HotkeyConfiguration != null;
            isSaved |= configurationDto.CerberusGenericConfiguration != null;
            isSaved |= configurationDto.WatchlistConfiguration != null;
        });
        return isSaved;
    }

    /// <summary>
    /// Local-side counterpart of OnSaveConfiguration. It also encrypts credentials through the
    /// remote encryption service before they go into the DTO.
    /// </summary>
    private async Task<bool> OnSaveLocalConfiguration(LocalConfigurationDTO localConfigurationDto, HashSet<SavableConfigurationType> areaTypes)
    {
        var isSaved = false;
        await Task.Run(async () =>
        {
            // A password change forces the credentials to be saved even when the Credentials area
            // itself was not marked. The flag is passed on to EncryptAsync.
            var isPasswordChanged = areaTypes.Contains(SavableConfigurationType.CredentialsPassword);
            var credentials = isPasswordChanged || areaTypes.Contains(SavableConfigurationType.Credentials)
                ? _appConfiguration.CredentialsConfiguration.Save()
                : null;
            // ExchangeCredentials is assigned only when credentials were produced; otherwise it
            // keeps whatever value the DTO already held.
            if (credentials != null)
            {
                var encryptedCredentials = await _remoteEncryptionService.EncryptAsync(credentials, isPasswordChanged);
                localConfigurationDto.ExchangeCredentials = new ExchangeCredentialsDTO { EncryptedCredentials = encryptedCredentials };
            }

            localConfigurationDto.AvailabilityConfiguration = areaTypes.Contains(SavableConfigurationType.Availability) ? _appConfiguration.AvailabilityConfiguration.Save() : null;
            // Watchlist presets and drawings are saved with the list of currently unavailable
            // exchanges passed to their Save methods.
            localConfigurationDto.WatchlistPairsConfiguration = areaTypes.Contains(SavableConfigurationType.WatchlistPresets) ? _appConfiguration.WatchlistModelsConfiguration.Save(_exchangeAvailabilityService.GetUnavailableExchanges()) : null;
            localConfigurationDto.SoundsConfiguration = areaTypes.Contains(SavableConfigurationType.Sounds) ? ((ISoundConfigurationSavable)_appConfiguration.SoundManager).Save() : null;
            localConfigurationDto.Drawings = areaTypes.Contains(SavableConfigurationType.Drawings) ? _appConfiguration.DrawingDataConfiguration.Save(_exchangeAvailabilityService.GetUnavailableExchanges()) : null;
            localConfigurationDto.FontFamilyConfiguration = areaTypes.Contains(SavableConfigurationType.FontFamily) ? _appConfiguration.FontFamilyConfiguration.Save() : null;
            localConfigurationDto.TimeConfiguration = areaTypes.Contains(SavableConfigurationType.Time) ? _appConfiguration.TimeConfiguration.Save() : null;
            localConfigurationDto.WorkspaceConfiguration = areaTypes.Contains(SavableConfigurationType.WorkspaceGeneric) ? _appConfiguration.WorkspaceGenericConfiguration.Save() : null;
            localConfigurationDto.OverlayClocksConfiguration = areaTypes.Contains(SavableConfigurationType.OverlayClocks) ? _appConfiguration.OverlayClocksConfiguration.Save() : null;
            localConfigurationDto.McpLocalConfiguration = areaTypes.Contains(SavableConfigurationType.McpLocal) ? _appConfiguration.McpLocalConfiguration.Save() : null;
            localConfigurationDto.ChartHeatmapPairFiltersConfiguration = areaTypes.Contains(SavableConfigurationType.ChartHeatmapPairFilters) ? _appConfiguration.ChartHeatmapPairFiltersConfiguration.Save() : null;
            localConfigurationDto.ChartTradingPanelGenericConfiguration = areaTypes.Contains(SavableConfigurationType.ChartTradingPanelGeneric) ? _appConfiguration.ChartTradingPanelGenericConfiguration.Save() : null;
            localConfigurationDto.ChartTradingPanelThemeConfiguration = areaTypes.Contains(SavableConfigurationType.ChartTradingPanelTheme) ? _appConfiguration.ChartTradingPanelThemeConfiguration.Save() : null;

            // Same any-section-non-null rule as the server side; this result decides whether the
            // local store is written.
            isSaved |= localConfigurationDto.ExchangeCredentials != null;
            isSaved |= localConfigurationDto.AvailabilityConfiguration != null;
            isSaved |= localConfigurationDto.WatchlistPairsConfiguration != null;
            isSaved |= localConfigurationDto.SoundsConfiguration != null;
            isSaved |= localConfigurationDto.Drawings != null;
            isSaved |= localConfigurationDto.FontFamilyConfiguration != null;
            isSaved |= localConfigurationDto.TimeConfiguration != null;
            isSaved |= localConfigurationDto.WorkspaceConfiguration != null;
            isSaved |= localConfigurationDto.OverlayClocksConfiguration != null;
            isSaved |= localConfigurationDto.McpLocalConfiguration != null;
            isSaved |= localConfigurationDto.ChartHeatmapPairFiltersConfiguration != null;
            isSaved |= localConfigurationDto.ChartTradingPanelGenericConfiguration != null;
            isSaved |= localConfigurationDto.ChartTradingPanelThemeConfiguration != null;
        });
        return isSaved;
    }

    /// <summary>
    /// Posts the server sections as JSON to the update endpoint. A thrown exception is written to
    /// the console and the method still returns true; every shown caller discards the result.
    /// </summary>
    private async Task<bool> TryUpdateRemoteConfiguration(ServerConfigurationDTO serverConfigurationDto)
    {
        StringContent? content = new(JsonSerializer.Serialize(serverConfigurationDto), Encoding.UTF8, RuntimeURLs.RemoteServerContentType);
        try
        {
            await _httpClient.PostAsync(RuntimeURLs.RemoteServerClientConfigurationPostAddress, content);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }

        return true;
    }

    /// <summary>
    /// Returns (DTO, false) on success, (null, true) on 404 Not Found, and (null, false) for any
    /// other status or exception. Only the 404 case makes InitializeService seed the server.
    /// </summary>
    private async Task<(ConfigurationDTO? Configuration, bool IsNotExists)> TryGetRemoteConfiguration()
    {
        try
        {
            var remoteConfigurationResponse = await _httpClient.GetAsync(RuntimeURLs.RemoteServerClientConfigurationGetAddress);
            if (remoteConfigurationResponse.StatusCode == HttpStatusCode.NotFound)
                return (null!, true);

            return remoteConfigurationResponse.IsSuccessStatusCode
                ? (JsonSerializer.Deserialize<ConfigurationDTO>(await remoteConfigurationResponse.Content.ReadAsStringSafeAsync()), false)
                : (null!, false);
        }
        catch (Exception ex)
        {
            // Network or parse failure is not fatal at start-up; InitializeService falls back to
            // the locally cached server sections.
            _logger.LogWarning(ex, "Failed to get remote configuration, local cache will be used");
            return (null!, false);
        }
    }

    /// <summary>
    /// Posts the given sections to the load endpoint and reports whether the server returned a
    /// success status. Exceptions from PostAsync are not caught here.
    /// </summary>
    private async Task<bool> TryLoadServerConfiguration(ServerConfigurationDTO serverConfigurationDto)
    {
        var content = new StringContent(JsonSerializer.Serialize(serverConfigurationDto), Encoding.UTF8, RuntimeURLs.RemoteServerContentType);
        var responseMessage = await _httpClient.PostAsync(RuntimeURLs.RemoteServerClientLoadConfigurationPostAddress, content);
        return responseMessage.IsSuccessStatusCode;
    }

    /// <summary>
    /// Bodyless post to the force-save endpoint; success status is the result.
    /// ResetConfigurationAsync only proceeds when this returns true.
    /// </summary>
    private async Task<bool> TryForceSaveServerConfiguration()
    {
        var responseMessage = await _httpClient.PostAsync(RuntimeURLs.RemoteServerForceSaveConfigurationPostAddress, null);
        return responseMessage.IsSuccessStatusCode;
    }

    /// <summary>
    /// Builds a set of every SavableConfigurationType value, so OnSaveConfiguration serializes all
    /// server-side areas regardless of what is dirty. Local areas are not touched because that
    /// method ignores them.
    /// </summary>
    private async Task ExportServerConfigurationOnly(ConfigurationDTO configurationDto)
    {
        var areaTypes = new HashSet<SavableConfigurationType>();
        foreach (var type in Enum.GetValues<SavableConfigurationType>())
            areaTypes.Add(type);

        _ = await OnSaveConfiguration(configurationDto, areaTypes);
    }

    /// <summary>
    /// Must stay an exact mirror of UnsubscribeConfigurationSavableEvents. Import and reset
    /// unsubscribe and then resubscribe, and any mismatch would leave a handler attached twice,
    /// marking or saving that area twice per change.
    /// </summary>
    private void SubscribeConfigurationSavableEvents()
    {
        _appConfiguration.AppearanceGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.TimeConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.LanguageConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ThemesConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ChartGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.OrderBookGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.OrderBookPresetsConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.HotKeysConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.CredentialsConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.AvailabilityConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistModelsConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        ((IConfigurationSavableBase)_appConfiguration.SoundManager).ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.DrawingDataConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.CerberusGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ScreenerGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        // Screener and generic watchlist also raise a force event that bypasses the 10-second
        // debounce and saves at once.
        _appConfiguration.ScreenerGenericConfiguration.ForceConfigurationAreaChanged += HandleForceConfigurationSavableEvent;
        _appConfiguration.FontFamilyConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistGenericConfiguration.ForceConfigurationAreaChanged += HandleForceConfigurationSavableEvent;
        _appConfiguration.WorkspaceGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.OverlayClocksConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.McpLocalConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ChartHeatmapPairFiltersConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ChartTradingPanelGenericConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
        _appConfiguration.ChartTradingPanelThemeConfiguration.ConfigurationAreaChanged += HandleConfigurationSavableEvent;
    }

    private void UnsubscribeConfigurationSavableEvents()
    {
        _appConfiguration.AppearanceGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.TimeConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.LanguageConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ThemesConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ChartGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.OrderBookGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.OrderBookPresetsConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.HotKeysConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.CredentialsConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.AvailabilityConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistModelsConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        ((IConfigurationSavableBase)_appConfiguration.SoundManager).ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.DrawingDataConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.CerberusGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ScreenerGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ScreenerGenericConfiguration.ForceConfigurationAreaChanged -= HandleForceConfigurationSavableEvent;
        _appConfiguration.FontFamilyConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.WatchlistGenericConfiguration.ForceConfigurationAreaChanged -= HandleForceConfigurationSavableEvent;
        _appConfiguration.WorkspaceGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.OverlayClocksConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.McpLocalConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ChartHeatmapPairFiltersConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ChartTradingPanelGenericConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
        _appConfiguration.ChartTradingPanelThemeConfiguration.ConfigurationAreaChanged -= HandleConfigurationSavableEvent;
    }

    /// <summary>
    /// The returned task is discarded, so the event raiser never waits on the semaphore.
    /// </summary>
    private void HandleConfigurationSavableEvent(object? sender, SavableConfigurationType e) => _ = MarkDirty(e);

    /// <summary>
    /// Saves the given area immediately on a pool thread. Any other pending dirty areas are flushed
    /// in the same pass, because SaveConfigurationAreasAsync merges them.
    /// </summary>
    private void HandleForceConfigurationSavableEvent(object? sender, SavableConfigurationType e)
    {
        _ = Task.Run(async () => await SaveConfigurationAreasAsync([e]));
    }

    /// <summary>
    /// Debounce: each mark restarts the one-shot timer. Example: a change at 0 s and another at 4 s
    /// give one save at 14 s containing both areas.
    /// </summary>
    private async Task MarkDirty(SavableConfigurationType type)
    {
        // Waits for any save in progress; the area then lands in the freshly cleared set and is
        // flushed in the next batch.
        await _saveSemaphore.WaitAsync();
        try
        {
            _dirtyAreas.Add(type);
            _saveTimer.Stop();
            _saveTimer.Start();
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Timer callback entry point. Because nothing awaits it, exceptions are logged here instead of
    /// escaping the timer thread.
    /// </summary>
    private async Task SaveOnTimerAsync()
    {
        try
        {
            await SaveDirtyAreasAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save configuration on timer");
        }
    }

    /// <summary>
    /// Flushes the dirty areas gathered by MarkDirty. The set is copied and cleared under the
    /// semaphore, so marks arriving during the save go into the next batch.
    /// </summary>
    private async Task SaveDirtyAreasAsync()
    {
        await _saveSemaphore.WaitAsync();
        try
        {
            var dirtyAreas = new HashSet<SavableConfigurationType>(_dirtyAreas);
            _dirtyAreas.Clear();

            var aggregateConfigurationDto = new AggregateConfigurationDTO();
            var serverSaved = await OnSaveConfiguration(aggregateConfigurationDto.Configuration, dirtyAreas);
            var localSaved = await OnSaveLocalConfiguration(aggregateConfigurationDto.LocalConfiguration, dirtyAreas);

            await Task.Run(async () =>
            {
                // The local store is written if any section of either kind was produced, but the
                // server is contacted only when a server-side section changed.
                if (localSaved || serverSaved)
                    _configurationServiceProvider.Save(aggregateConfigurationDto);

                if (serverSaved)
                    await TryUpdateRemoteConfiguration((ServerConfigurationDTO)aggregateConfigurationDto.Configuration);
            });
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Forces an immediate save of the screener area, which reaches the server through the normal
    /// remote update. Cancellation is checked only before the save starts.
    /// </summary>
    public async Task PushScreenerConfigurationToServerAsync(CancellationToken cancellationToken = default!)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await SaveConfigurationAreasAsync([
            SavableConfigurationType.ScreenerGeneric
        ]);
    }

    /// <summary>
    /// Immediate save path: stops the pending timer, merges forcedAreaTypes into the dirty set,
    /// then saves the union. Example: dirty {Themes} with forced [Credentials] saves both, writing
    /// the store and posting to the server because Themes is server-side.
    /// </summary>
    private async Task SaveConfigurationAreasAsync(List<SavableConfigurationType>? forcedAreaTypes = null)
    {
        await _saveSemaphore.WaitAsync();
        try
        {
            // Stopping the timer is safe because every area it would have flushed is included in
            // this pass.
            _saveTimer.Stop();

            if (forcedAreaTypes != null)
            {
                foreach (var type in forcedAreaTypes)
                    _dirtyAreas.Add(type);
            }

            var dirtyAreas = new HashSet<SavableConfigurationType>(_dirtyAreas);
            _dirtyAreas.Clear();

            var aggregateConfigurationDto = new AggregateConfigurationDTO();
            var serverSaved = await OnSaveConfiguration(aggregateConfigurationDto.Configuration, dirtyAreas);
            var localSaved = await OnSaveLocalConfiguration(aggregateConfigurationDto.LocalConfiguration, dirtyAreas);

            await Task.Run(async () =>
            {
                if (localSaved || serverSaved)
                    _configurationServiceProvider.Save(aggregateConfigurationDto);

                if (serverSaved)
                    await TryUpdateRemoteConfiguration((ServerConfigurationDTO)aggregateConfigurationDto.Configuration);
            });
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Writes every server-side area to filePath through the provider. Local sections such as
    /// credentials and drawings are not filled in, and the semaphore is not taken.
    /// </summary>
    public async Task ExportAsync(string filePath)
    {
        await Task.Run(async () =>
        {
            var aggregateConfigurationDto = new AggregateConfigurationDTO();
            await ExportServerConfigurationOnly(aggregateConfigurationDto.Configuration);

            _configurationServiceProvider.Export(aggregateConfigurationDto, filePath);
        });
    }

    /// <summary>
    /// Replaces the server-side settings with those from a file, then persists them locally and
    /// pushes them to the server.
    /// </summary>
    public async Task ImportAsync(string filePath)
    {
        await Task.Run(async () =>
        {
            // The file is read before the semaphore is taken, so a slow or failing read does not
            // block saves.
            var aggregateConfigurationDto = _configurationServiceProvider.Import(filePath);
            await _saveSemaphore.WaitAsync();

            try
            {
                // Change events are detached first, so the resets and loads below do not mark
                // areas dirty or start the timer. Any pending changes are discarded.
                UnsubscribeConfigurationSavableEvents();
                _saveTimer.Stop();
                _dirtyAreas.Clear();

                // Every section is reset before loading, so areas missing from the file end at
                // defaults instead of keeping old values. Both steps run on the UI thread through
                // Dispatcher.Invoke.
                ReloadAllAppSettingsOnUiThread();
                Application.Current.Dispatcher.Invoke(() => OnLoadConfiguration(aggregateConfigurationDto.Configuration));

                // The live state after import, not the file's DTO, is re-exported, so the stored
                // copy reflects what was actually applied.
                var savedConfigurationDto = new AggregateConfigurationDTO();
                await ExportServerConfigurationOnly(savedConfigurationDto.Configuration);
                _configurationServiceProvider.Save(savedConfigurationDto);

                await TryUpdateRemoteConfiguration((ServerConfigurationDTO)savedConfigurationDto.Configuration);
            }
            finally
            {
                // Runs even if the import throws, so change tracking and the semaphore are always
                // restored.
                SubscribeConfigurationSavableEvents();
                _saveSemaphore.Release();
            }
        });
    }

    /// <summary>
    /// Resets the listed sections synchronously on the UI thread. Credentials, availability,
    /// sounds, drawings and MCP settings are not among those reset.
    /// </summary>
    private void ReloadAllAppSettingsOnUiThread()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _appConfiguration.AppearanceGenericConfiguration.Reset();
            _appConfiguration.TimeConfiguration.Reset();
            _appConfiguration.OverlayClocksConfiguration.Reset();
            _appConfiguration.LanguageConfiguration.Reset();
            _appConfiguration.ThemesConfiguration.Reset();
            _appConfiguration.ChartGenericConfiguration.Reset();
            _appConfiguration.OrderBookGenericConfiguration.Reset();
            _appConfiguration.OrderBookPresetsConfiguration.Reset();
            _appConfiguration.ScreenerGenericConfiguration.Reset();
            _appConfiguration.CerberusGenericConfiguration.Reset();
            _appConfiguration.HotKeysConfiguration.Reset();
            _appConfiguration.FontFamilyConfiguration.Reset();
            _appConfiguration.WatchlistModelsConfiguration.Reset();
            _appConfiguration.WatchlistGenericConfiguration.Reset();
            _appConfiguration.WorkspaceGenericConfiguration.Reset();
            _appConfiguration.ChartHeatmapPairFiltersConfiguration.Reset();
            _appConfiguration.ChartTradingPanelGenericConfiguration.Reset();
            _appConfiguration.ChartTradingPanelThemeConfiguration.Reset();
        });
    }

    /// <summary>
    /// Runs the reset on a pool thread; the work and its locking are in ResetConfigurationAsync.
    /// </summary>
    public async Task ResetAsync()
    {
        await Task.Run(async () => await ResetConfigurationAsync());
    }

    /// <summary>
    /// Resets settings only after the server accepts the force-save request. If it does not,
    /// nothing is reset, but pending dirty areas are still dropped and the timer stopped.
    /// </summary>
    private async Task ResetConfigurationAsync()
    {
        await _saveSemaphore.WaitAsync();
        try
        {
            UnsubscribeConfigurationSavableEvents();
            _saveTimer.Stop();
            _dirtyAreas.Clear();

            var isReloaded = await TryForceSaveServerConfiguration();
            if (isReloaded)
            {
                ReloadAllAppSettingsOnUiThread();
                var aggregateConfigurationDto = new AggregateConfigurationDTO();
                await ExportServerConfigurationOnly(aggregateConfigurationDto.Configuration);
                // Besides all server-side areas, only the FontFamily local area is written back
                // after the reset.
                _ = await OnSaveLocalConfiguration(aggregateConfigurationDto.LocalConfiguration,
                    new HashSet<SavableConfigurationType> { SavableConfigurationType.FontFamily });

                _configurationServiceProvider.Save(aggregateConfigurationDto);

                // Pushes the defaults to the server's load endpoint. The finally block still
                // resubscribes if any step here throws.
                await TryLoadServerConfiguration((ServerConfigurationDTO)aggregateConfigurationDto.Configuration);
            }
        }
        finally
        {
            SubscribeConfigurationSavableEvents();
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Flushes only the areas already marked dirty; nothing is forced.
    /// </summary>
    public async Task SaveAsync()
    {
        await Task.Run(async () => await SaveConfigurationAreasAsync());
    }

    /// <summary>
    /// Forces these local areas to be written on exit even if they were never marked, together with
    /// anything still pending. Credentials are included, so they are encrypted during this save.
    /// </summary>
    public async Task SaveAsyncOnClosing()
    {
        await Task.Run(async () => await SaveConfigurationAreasAsync([
            SavableConfigurationType.Credentials,
            SavableConfigurationType.Availability,
            SavableConfigurationType.WatchlistPresets,
            SavableConfigurationType.Drawings,
            SavableConfigurationType.Sounds,
            SavableConfigurationType.OverlayClocks,
            SavableConfigurationType.McpLocal,
            SavableConfigurationType.ChartHeatmapPairFilters
        ]));
    }
}
