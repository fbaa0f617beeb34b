// Stand-in for CryptoExchange.Net (not served here): client options. Per-client options derive from RestExchangeOptions /
// SocketExchangeOptions; the DI-wide options of a library derive from LibraryOptions<TSelf, ExchangeSocketOptions>.
using CryptoExchange.Net.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace CryptoExchange.Net.Objects.Options
{
    public class ExchangeOptions
    {
        public ApiProxy? Proxy { get; set; }
        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public bool OutputOriginalData { get; set; }
    }

    /// <summary>Options of one REST client.</summary>
    public class RestExchangeOptions : ExchangeOptions
    {
        public bool AutoTimestamp { get; set; }
        public TimeSpan TimestampRecalculationInterval { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan HttpKeepAliveInterval { get; set; } = TimeSpan.FromSeconds(15);
        public Version HttpVersion { get; set; } = new(1, 1);
        public RateLimitingBehaviour RateLimitingBehaviour { get; set; } = RateLimitingBehaviour.Wait;
        public ApiCredentials? ApiCredentials { get; set; }
    }

    /// <summary>Options of one socket client.</summary>
    public class SocketExchangeOptions : ExchangeOptions
    {
        public bool AutoTimestamp { get; set; }
        public bool AutoReconnect { get; set; } = true;
        public ReconnectPolicy ReconnectPolicy { get; set; } = ReconnectPolicy.FixedDelay;
        public TimeSpan ReconnectInterval { get; set; } = TimeSpan.FromSeconds(5);
        public ApiCredentials? ApiCredentials { get; set; }
    }

    /// <summary>The REST part of a library's DI-wide options.</summary>
    public class LibraryRestOptions
    {
        public RateLimitingBehaviour RateLimitingBehaviour { get; set; } = RateLimitingBehaviour.Wait;
        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(20);
    }

    /// <summary>The socket part of a library's DI-wide options.</summary>
    public class ExchangeSocketOptions
    {
        public bool AutoReconnect { get; set; } = true;
        public ReconnectPolicy ReconnectPolicy { get; set; } = ReconnectPolicy.FixedDelay;
        public TimeSpan ReconnectInterval { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
    }

    /// <summary>
    /// A library's DI-wide options (the <c>&lt;X&gt;Options</c> classes): REST and socket parts, the lifetime of the socket client.
    /// An exchange whose REST part has more settings keeps a derived LibraryRestOptions in <see cref="Rest"/>.
    /// </summary>
    public class LibraryOptions<TSelf, TSocketOptions>
        where TSelf : LibraryOptions<TSelf, TSocketOptions>
        where TSocketOptions : ExchangeSocketOptions, new()
    {
        public LibraryRestOptions Rest { get; set; } = new();
        public TSocketOptions Socket { get; set; } = new();
        public ServiceLifetime? SocketClientLifeTime { get; set; }
        public ApiCredentials? ApiCredentials { get; set; }
    }

    /// <summary>Settings pushed onto a client after it was built (SetOptions).</summary>
    public class UpdateOptions<TCredentials> where TCredentials : ApiCredentials
    {
        public ApiProxy? Proxy { get; set; }
        public TCredentials? ApiCredentials { get; set; }
        public TimeSpan? RequestTimeout { get; set; }
    }

    /// <summary>Options of a symbol order book.</summary>
    public class OrderBookOptions
    {
        /// <summary>Milliseconds between updates the book asks for.</summary>
        public int? UpdateInterval { get; set; }

        /// <summary>How long StartAsync waits for the first book.</summary>
        public TimeSpan? InitialDataTimeout { get; set; }

        /// <summary>Number of levels per side kept (null = all).</summary>
        public int? Limit { get; set; }
    }
}
