/*
 * Keeps an availability flag for each exchange type in the availability collection from the app
 * configuration, and passes each exchange's chosen proxy to _ecc. The constructor links each
 * stored model to a proxy by Guid and sends non-default proxies on. It then adds an available
 * entry for any CommonExchangeType that has no stored model. After that, the notify methods set
 * flags and the query methods filter the same collection.
 */
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeAvailability;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

public class ExchangeAvailabilityService
{
  private readonly ECC _ecc;
  private readonly AppConfiguration _appConfiguration;
  private readonly IHandlingNotificationManager _handlingNotificationManager;
  public readonly EnhancedObservableCollection<ExchangeAvailabilityModel> ExchangeAvailabilityModels;
  public EnhancedObservableCollection<ProxyConfigurationModel> ProxyModels => _appConfiguration.CredentialsConfiguration.Proxies;
  public Func<ExchangeAvailabilityModel, Task>? ExchangeReloadStarted;
  public Func<ExchangeAvailabilityModel, Task>? ExchangeReloadFinished;

  public async Task ReinitializeExchange(ExchangeAvailabilityModel exchangeAvailabilityModel)
  {
    // Both hooks are optional, and a null one is skipped. Started is always awaited before
    // Finished, and this method does no other work between them.
    if (ExchangeReloadStarted != null)
      await ExchangeReloadStarted(exchangeAvailabilityModel);
    if (ExchangeReloadFinished != null)
      await ExchangeReloadFinished(exchangeAvailabilityModel);
  }

  public ExchangeAvailabilityService(ECC ecc, AppConfiguration appConfiguration, IHandlingNotificationManager handlingNotificationManager)
  {
    _ecc = ecc;
    _appConfiguration = appConfiguration;
    _handlingNotificationManager = handlingNotificationManager;
    ExchangeAvailabilityModels = _appConfiguration.AvailabilityConfiguration.AvailabilityModels;
    // The first proxy with a matching Guid wins. With no match, the model falls back to the
    // defaults instance, so ProxyConfigurationModel is set before the check in the next loop
    // compares against that instance.
    foreach (var exchangeAvailabilityModel in ExchangeAvailabilityModels) exchangeAvailabilityModel.ProxyConfigurationModel = ProxyModels.FirstOrDefault(p => p.Guid == exchangeAvailabilityModel.ProxyGuid) ?? ProxyConfigurationModelDefaults.Instance;
    foreach (var exchangeType in Enum.GetValues<CommonExchangeType>())
    {
      var exchangeAvailabilityModel = ExchangeAvailabilityModels.FirstOrDefault(e => e.ExchangeType == exchangeType);
      if (exchangeAvailabilityModel != null)
      {
        // Only a non-default proxy is sent to _ecc, so exchanges left on the defaults instance
        // make no SetGlobalProxy call here.
        if(exchangeAvailabilityModel.ProxyConfigurationModel!=ProxyConfigurationModelDefaults.Instance)ProxyChanged(exchangeAvailabilityModel.ExchangeType, exchangeAvailabilityModel.ProxyConfigurationModel);
        continue;
      }
      // A type with no stored entry starts as available. After this loop every enum value has an
      // entry, so the First calls below can find one. If two entries share a type, only the first
      // is ever read or changed.
      ExchangeAvailabilityModels.Add(new(exchangeType, true));
    }
  }

  public void ProxyChanged(CommonExchangeType commonExchangeType, ProxyConfigurationModel proxyConfigurationModel)
  {
    _ecc.SetGlobalProxy(commonExchangeType, proxyConfigurationModel);
  }
  
  public void NotifyExchangeUnavailable(CommonExchangeType exchangeType)
  {
    // The title is the exchange name followed by a localized label. The notification is shown
    // before the flag is cleared.
    _handlingNotificationManager.ShowNotification($"{exchangeType} {Languages.Localization.Common.DataAccessLayer.Services.CryptoServices.ExchangeAvailability}", Languages.Localization.Common.DataAccessLayer.Services.CryptoServices.UnavailabilityNotificationMessage, NotificationType.Error);

    // First throws if no entry has this type, for example for a value outside the enum.
    ExchangeAvailabilityModels.First(e => e.ExchangeType == exchangeType).IsAvailable = false;
  }
  public void NotifyExchangeAvailable(CommonExchangeType exchangeType)
  {
    ExchangeAvailabilityModels.First(e => e.ExchangeType == exchangeType).IsAvailable = true;
  }
  
  public bool IsAvailable(CommonExchangeType exchangeType)
  {
    return ExchangeAvailabilityModels.First(e => e.ExchangeType == exchangeType).IsAvailable;
  }
  /// <summary>
  /// The query is deferred, so it reads the flags at the time it is enumerated, not at the time of
  /// this call.
  /// </summary>
  public IEnumerable<CommonExchangeType> GetUnavailableExchanges()
  {
    return ExchangeAvailabilityModels.Where(b => !b.IsAvailable)
      .Select(b => b.ExchangeType);
  }
  public IEnumerable<CommonExchangeType> GetAvailableExchanges()
  {
    return ExchangeAvailabilityModels.Where(b => b.IsAvailable)
      .Select(b => b.ExchangeType);
  }
}
