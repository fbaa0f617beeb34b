// Stand-in for Aster.Net (not served here): the Aster REST and socket clients. Spot calls answer from the stand-in exchange market
// "Aster"/"Spot", futures calls from "Aster"/"Futures"; results are mapped onto the Aster models, subscriptions are called back by
// the market.
using Aster.Net.Clients.FuturesApi;
using Aster.Net.Clients.SpotApi;
using Aster.Net.Interfaces.Clients;
using Aster.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Aster.Net.Interfaces.Clients
{
    public interface IAsterRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        AsterRestClientSpotApi SpotApi { get; }
        AsterRestClientFuturesApi FuturesApi { get; }
    }

    public interface IAsterSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        AsterSocketClientSpotApi SpotApi { get; }
        AsterSocketClientFuturesApi FuturesApi { get; }
    }
}

namespace Aster.Net.Clients
{
    public class AsterRestClient : ExchangeRestClient, IAsterRestClient
    {
        public AsterRestClient() : this(null, null, Options.Create(new AsterRestOptions()))
        {
        }

        public AsterRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<AsterRestOptions> options) : base(loggerFactory, "Aster")
        {
            ClientOptions = options.Value;
            SpotApi = new AsterRestClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new AsterRestClientFuturesApi(StandIn.Market("Futures"));
        }

        public AsterRestOptions ClientOptions { get; }
        public AsterRestClientSpotApi SpotApi { get; }
        public AsterRestClientFuturesApi FuturesApi { get; }
    }

    public class AsterSocketClient : ExchangeSocketClient, IAsterSocketClient
    {
        public AsterSocketClient() : this(Options.Create(new AsterSocketOptions()), null)
        {
        }

        public AsterSocketClient(IOptions<AsterSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Aster")
        {
            ClientOptions = options.Value;
            SpotApi = new AsterSocketClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new AsterSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public AsterSocketOptions ClientOptions { get; }
        public AsterSocketClientSpotApi SpotApi { get; }
        public AsterSocketClientFuturesApi FuturesApi { get; }
    }
}
