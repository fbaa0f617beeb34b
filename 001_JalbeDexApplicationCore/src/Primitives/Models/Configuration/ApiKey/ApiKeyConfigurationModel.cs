using System;
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;

/// <summary>
/// Represents the configuration model for API key setup and management.
/// Contains all necessary information to connect JalbeDex to cryptocurrency exchanges via REST and WebSocket APIs.
/// </summary>
public class ApiKeyConfigurationModel : NotifyPropertyChangedBase
{
    /// <summary>
    /// Passphrase used when an exchange that needs one gets none.
    /// </summary>
    public const string DefaultPassword = "";

    private CommonExchangeType _exchangeType;
    private string _name = string.Empty;
    private ExchangeEnvironment? _environment;
    private string _key = string.Empty;
    private string _secret = string.Empty;
    /// <summary>
    /// Starts as null although typed non-null, so PassPhase can read null until it is set.
    /// </summary>
    private string _passPhrase = null!;
    private TigerXServer? _tigerXServer;
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    private bool _isActive;
    private Guid? _proxyGuid;

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    private ProxyConfigurationModel _proxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

    /// <summary>
    /// Gets or sets the type of the cryptocurrency exchange.
    /// </summary>
    public CommonExchangeType ExchangeType
    {
        get => GetProperty(ref _exchangeType);
        // Changing the exchange also raises a change for EnvironmentsForExchange, since that list
        // depends on the exchange type.
        set => SetProperty(ref _exchangeType, value, () => OnPropertyChanged(nameof(EnvironmentsForExchange)));
    }

    /// <summary>
    /// Gets or sets the user-defined name for this configuration.
    /// </summary>
    public string Name
    {
        get => GetProperty(ref _name);
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// Gets or sets the exchange environment.
    /// </summary>
    public ExchangeEnvironment Environment
    {
        // When unset, this returns the first supported environment of the current exchange without
        // storing it, so the default follows ExchangeType until a value is set, and the lookup
        // throws for an exchange with no entry.
        get => _environment ?? ExchangeEnvironment.SupportedEnvironments[_exchangeType].First();
        set => SetProperty(ref _environment, value);
    }

    /// <summary>
    /// Gets or sets the API key.
    /// </summary>
    public string Key
    {
        get => GetProperty(ref _key);
        set => SetProperty(ref _key, value);
    }

    /// <summary>
    /// Gets or sets the secret key.
    /// </summary>
    public string Secret
    {
        get => GetProperty(ref _secret);
        set => SetProperty(ref _secret, value);
    }

    /// <summary>
    /// Gets or sets the pass phrase for the exchange API key.
    /// </summary>
    public string PassPhase
    {
        get => GetProperty(ref _passPhrase);
        set => SetProperty(ref _passPhrase, value);
    }

    /// <summary>
    /// Gets or sets the TigerX server.
    /// </summary>
    public TigerXServer TigerXServer
    {
        // Falls back to the first listed server without storing it, so the fallback follows the
        // list until a value is set.
        get => _tigerXServer ?? ExchangeUtils.TigerXServers[0];
        set => SetProperty(ref _tigerXServer, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the API key is currently active.
    /// </summary>
    public bool IsActive
    {
        get => GetProperty(ref _isActive);
        set => SetProperty(ref _isActive, value);
    }

    /// <summary>
    /// Gets or sets the unique identifier of the proxy configuration model.
    /// </summary>
    public Guid? ProxyGuid
    {
        // A plain field with no change notification; it is set through ProxyConfigurationModel.
        get => _proxyGuid;
        set => _proxyGuid = value;
    }

    /// <summary>
    /// Gets or sets the proxy server configuration settings to use for connections.
    /// </summary>
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public ProxyConfigurationModel ProxyConfigurationModel
    {
        get => GetProperty(ref _proxyConfigurationModel);
        // Null is refused, and assigning a model also copies its Guid into ProxyGuid so the link
        // is saved.
        set => SetNotNullableProperty(ref _proxyConfigurationModel, value, () =>
        {
            ProxyGuid = value.Guid;
        });
    }

    /// <summary>
    /// Gets all available exchange environments for the currently selected exchange type.
    /// </summary>
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public IEnumerable<ExchangeEnvironment> EnvironmentsForExchange
    {
        get
        {
            // Throws for an exchange type that has no supported environments, so every exchange
            // type in use needs an entry.
            if (!ExchangeEnvironment.SupportedEnvironments.TryGetValue(ExchangeType, out var value))
                throw new NotImplementedException(nameof(ExchangeType));

            return value;
        }
    }
}
