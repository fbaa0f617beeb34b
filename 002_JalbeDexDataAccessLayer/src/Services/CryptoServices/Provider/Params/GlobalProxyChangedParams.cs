using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

/// <param name="ExchangeType">작동 중인 Exchange Type</param>
public record GlobalProxyChangedParams(CommonExchangeType ExchangeType, ProxyConfigurationModel? Proxy);
