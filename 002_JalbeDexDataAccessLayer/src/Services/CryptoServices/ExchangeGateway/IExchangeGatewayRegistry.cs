using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using CryptoExchange.Net.Interfaces.Clients;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;

/// <summary>
/// Lazily built gateways, one per exchange, keyed by the exchange's REST/socket client pair.
/// </summary>
public interface IExchangeGatewayRegistry
{
    /// <summary>Raised when an exchange's clients were rebuilt and its charts must re-create their sub-services.</summary>
    event Action<CommonExchangeType>? ChartClientsShouldReinitialize;

    IExchangeGateway<TRestClient, TSocketClient> Get<TRestClient, TSocketClient>(CommonExchangeType exchangeType)
        where TRestClient : class, IRestClient, IDisposable
        where TSocketClient : class, ISocketClient, IDisposable;
}
