/*
 * Records whether one exchange is available and which proxy configuration it uses. The proxy model
 * itself is excluded from both JSON serializers. Only its Guid is kept, copied into ProxyGuid by
 * the ProxyConfigurationModel setter, so ProxyGuid is the serialized record of the choice.
 */
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;

using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using System.Text.Json.Serialization;
using Enums.Trade;

public class ExchangeAvailabilityModel : NotifyPropertyChangedBase
{
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    private ProxyConfigurationModel _proxyConfigurationModel = ProxyConfigurationModelDefaults.Instance;

    private bool _isAvailable;

    public CommonExchangeType ExchangeType { get; init; }
    /// <summary>
    /// Stays null until ProxyConfigurationModel is set, even though the backing field starts at the
    /// defaults instance.
    /// </summary>
    public Guid? ProxyGuid { get; set; } = null;

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public ProxyConfigurationModel ProxyConfigurationModel
    {
        get => GetProperty(ref _proxyConfigurationModel);
        set => SetNotNullableProperty(ref _proxyConfigurationModel,
            value,
            () => ProxyGuid = value.Guid
            );
    }

    public bool IsAvailable
    {
        get => GetProperty(ref _isAvailable);
        set => SetProperty(ref _isAvailable, value);
    }

    public ExchangeAvailabilityModel(
        CommonExchangeType exchangeType,
        bool isAvailable
    )
    {
        ExchangeType = exchangeType;
        IsAvailable = isAvailable;
    }
}
