// Stand-in for BloFin.Net (not served here): the BloFin REST and socket clients and their API groups, answering from the stand-in
// exchange market "BloFin"/"Futures" (BloFin here is futures only).
using BloFin.Net.Clients;
using BloFin.Net.Clients.FuturesApi;
using BloFin.Net.Interfaces.Clients;
using BloFin.Net.Objects.Models;
using BloFin.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BloFin.Net.Interfaces.Clients
{
    public interface IBloFinRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        BloFinRestClientAccountApi AccountApi { get; }
        BloFinRestClientFuturesApi FuturesApi { get; }
    }

    public interface IBloFinSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        BloFinSocketClientFuturesApi FuturesApi { get; }
    }
}

namespace BloFin.Net.Clients
{
    public class BloFinRestClient : ExchangeRestClient, IBloFinRestClient
    {
        public BloFinRestClient() : this(null, null, Options.Create(new BloFinRestOptions()))
        {
        }

        /// <summary>
        /// The HttpClient argument is ignored in this stub, unlike the library, which sends its
        /// requests through it.
        /// </summary>
        public BloFinRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BloFinRestOptions> options) : base(loggerFactory, "BloFin")
        {
            ClientOptions = options.Value;
            var market = StandIn.Market("Futures");
            AccountApi = new BloFinRestClientAccountApi(market, () => ApiCredentials);
            FuturesApi = new BloFinRestClientFuturesApi(market, () => ClientOptions.BrokerId);
        }

        public BloFinRestOptions ClientOptions { get; }
        public BloFinRestClientAccountApi AccountApi { get; }
        public BloFinRestClientFuturesApi FuturesApi { get; }
    }

    public class BloFinSocketClient : ExchangeSocketClient, IBloFinSocketClient
    {
        public BloFinSocketClient() : this(Options.Create(new BloFinSocketOptions()), null)
        {
        }

        public BloFinSocketClient(IOptions<BloFinSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "BloFin")
        {
            ClientOptions = options.Value;
            FuturesApi = new BloFinSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public BloFinSocketOptions ClientOptions { get; }
        public BloFinSocketClientFuturesApi FuturesApi { get; }
    }

    /// <summary>Account-wide calls (the API key the client acts with).</summary>
    public class BloFinRestClientAccountApi
    {
        private readonly StandInMarket _market;
        private readonly Func<ApiCredentials?> _credentials;

        internal BloFinRestClientAccountApi(StandInMarket market, Func<ApiCredentials?> credentials)
        {
            _market = market;
            _credentials = credentials;
        }

        /// <summary>The key the client acts with; fails without one. The stand-in exchange has no referral codes.</summary>
        public Task<WebCallResult<BloFinApiKeyInfo>> GetApiKeyInfoAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_credentials()?.Key)
                ? StandInCall.Fail<BloFinApiKeyInfo>(_market, "api/v1/user/query-apikey", new ServerError(152401, new ErrorInfo(ErrorType.Unauthorized, false, "Access key does not exist")))
                : StandInCall.Ok(_market, "api/v1/user/query-apikey", new BloFinApiKeyInfo { ApiKey = _credentials()!.Key! });
    }
}
