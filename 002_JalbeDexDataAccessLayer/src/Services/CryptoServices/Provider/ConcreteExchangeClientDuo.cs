/*
 * Holds the REST and socket client pair that each exchange's Create override returns.
 */
using CryptoExchange.Net.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public record ConcreteExchangeClientDuo<TRest, TSocket>(TRest Rest, TSocket Socket)
    where TRest : BaseRestClient
    where TSocket : BaseSocketClient
{ }
