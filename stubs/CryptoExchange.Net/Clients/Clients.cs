// Stand-in for CryptoExchange.Net (not served here): the base of every exchange stand-in's REST and socket client. A client keeps
// its credentials and options and names the stand-in exchange it answers from.
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Options;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CryptoExchange.Net.Clients
{
    public abstract class BaseClient : IDisposable
    {
        protected BaseClient(ILoggerFactory? loggerFactory, string exchange)
        {
            Exchange = exchange;
            Logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger(exchange);
        }

        public string Exchange { get; }
        protected ILogger Logger { get; }
        public ApiCredentials? ApiCredentials { get; private set; }
        public ApiProxy? Proxy { get; private set; }
        public ICachedReverseResolverAdapter? ReverseResolver { get; private set; }

        /// <summary>The stand-in exchange this client answers from.</summary>
        public StandInExchange StandIn => StandInExchange.Get(Exchange);

        public void SetApiCredentials(ApiCredentials credentials) => ApiCredentials = credentials?.Copy();

        public void SetReverseResolver(ICachedReverseResolverAdapter? reverseResolver) => ReverseResolver = reverseResolver;

        /// <summary>
        /// RequestTimeout is ignored here, unlike CryptoExchange.Net, which applies it.
        /// </summary>
        public void SetOptions<TCredentials>(UpdateOptions<TCredentials> options) where TCredentials : ApiCredentials
        {
            Proxy = options.Proxy;
            if (options.ApiCredentials != null)
                SetApiCredentials(options.ApiCredentials);
        }

        /// <summary>
        /// Does nothing in this stub; in CryptoExchange.Net disposing a client also disposes its
        /// API clients.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public abstract class BaseRestClient : BaseClient, IRestClient
    {
        protected BaseRestClient(ILoggerFactory? loggerFactory, string exchange) : base(loggerFactory, exchange)
        {
        }

        /// <summary>The options in force: the proxy last set through SetOptions.</summary>
        ExchangeOptions IRestClient.ClientOptions => new RestExchangeOptions { Proxy = Proxy };
    }

    public abstract class BaseSocketClient : BaseClient, ISocketClient
    {
        protected BaseSocketClient(ILoggerFactory? loggerFactory, string exchange) : base(loggerFactory, exchange)
        {
        }
    }

    /// <summary>Base of every <c>&lt;X&gt;RestClient</c>.</summary>
    public abstract class ExchangeRestClient : BaseRestClient
    {
        protected ExchangeRestClient(ILoggerFactory? loggerFactory, string exchange) : base(loggerFactory, exchange)
        {
        }
    }

    /// <summary>Base of every <c>&lt;X&gt;SocketClient</c>.</summary>
    public abstract class ExchangeSocketClient : BaseSocketClient
    {
        protected ExchangeSocketClient(ILoggerFactory? loggerFactory, string exchange) : base(loggerFactory, exchange)
        {
        }
    }
}

namespace CryptoExchange.Net.Interfaces.Clients
{
    public interface IRestClient : IDisposable
    {
        string Exchange { get; }
        CryptoExchange.Net.Objects.Options.ExchangeOptions ClientOptions { get; }
    }

    public interface ISocketClient : IDisposable
    {
        string Exchange { get; }
    }
}
