// Stand-in for CryptoCom.Net (not served here): the Crypto.com REST and socket clients (market data only). Crypto.com lists spot and
// perpetual symbols in one exchange API: a symbol answers from the stand-in exchange market "CryptoCom"/"Spot" when that market lists
// it, else from "CryptoCom"/"Perpetual".
using CryptoCom.Net.Clients;
using CryptoCom.Net.Enums;
using CryptoCom.Net.Interfaces.Clients;
using CryptoCom.Net.Objects.Models;
using CryptoCom.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CryptoCom.Net.Interfaces.Clients
{
    public interface ICryptoComRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        CryptoComRestClientExchangeApi ExchangeApi { get; }
    }

    public interface ICryptoComSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        CryptoComSocketClientExchangeApi ExchangeApi { get; }
    }
}

namespace CryptoCom.Net.Clients
{
    public class CryptoComRestClient : ExchangeRestClient, ICryptoComRestClient
    {
        public CryptoComRestClient() : this(null, null, Options.Create(new CryptoComRestOptions()))
        {
        }

        public CryptoComRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<CryptoComRestOptions> options)
            : base(loggerFactory, "CryptoCom")
        {
            ClientOptions = options.Value;
            ExchangeApi = new CryptoComRestClientExchangeApi(new CryptoComMarkets(StandIn));
        }

        public CryptoComRestOptions ClientOptions { get; }
        public CryptoComRestClientExchangeApi ExchangeApi { get; }
    }

    public class CryptoComSocketClient : ExchangeSocketClient, ICryptoComSocketClient
    {
        public CryptoComSocketClient() : this(Options.Create(new CryptoComSocketOptions()), null)
        {
        }

        public CryptoComSocketClient(IOptions<CryptoComSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "CryptoCom")
        {
            ClientOptions = options.Value;
            ExchangeApi = new CryptoComSocketClientExchangeApi(new CryptoComMarkets(StandIn));
        }

        public CryptoComSocketOptions ClientOptions { get; }
        public CryptoComSocketClientExchangeApi ExchangeApi { get; }
    }

    public class CryptoComRestClientExchangeApi
    {
        internal CryptoComRestClientExchangeApi(CryptoComMarkets markets)
        {
            ExchangeData = new CryptoComRestClientExchangeApiExchangeData(markets);
        }

        public CryptoComRestClientExchangeApiExchangeData ExchangeData { get; }
    }

    public class CryptoComRestClientExchangeApiExchangeData
    {
        private readonly CryptoComMarkets _markets;

        internal CryptoComRestClientExchangeApiExchangeData(CryptoComMarkets markets)
        {
            _markets = markets;
        }

        public Task<WebCallResult<CryptoComSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_markets.Spot, "public/get-instruments",
                _markets.Spot.Instruments.Select(i => Symbol(i, SymbolType.Spot))
                    .Concat(_markets.Perpetual.Instruments.Select(i => Symbol(i, SymbolType.Perpetual))).ToArray());

        public Task<WebCallResult<CryptoComKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
        {
            var market = _markets.Of(symbol);
            return StandInCall.Ok(market, "public/get-candlestick", market.Klines(symbol, CryptoComMarkets.Interval(interval), startTime, endTime, limit)
                .Select(CryptoComMarkets.Kline).ToArray());
        }

        public Task<WebCallResult<CryptoComTrade[]>> GetTradeHistoryAsync(string symbol, int? limit = null, DateTime? startTime = null, DateTime? endTime = null,
            CancellationToken ct = default)
        {
            var market = _markets.Of(symbol);
            return StandInCall.Ok(market, "public/get-trades", market.Trades(symbol, limit, startTime, endTime).Select(CryptoComMarkets.Trade).ToArray());
        }

        private static CryptoComSymbol Symbol(StandInInstrument i, SymbolType type) => new()
        {
            Symbol = i.Symbol,
            SymbolType = type,
            BaseAsset = i.BaseAsset,
            QuoteAsset = i.QuoteAsset,
            PriceDecimals = i.PricePrecision,
            QuantityDecimals = i.QuantityPrecision,
            PriceTickSize = i.TickSize,
            QuantityTickSize = i.StepSize,
            Tradable = i.Trading
        };
    }

    public class CryptoComSocketClientExchangeApi
    {
        private readonly CryptoComMarkets _markets;

        internal CryptoComSocketClientExchangeApi(CryptoComMarkets markets)
        {
            _markets = markets;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<CryptoComKline[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_markets.Of(symbol).OnKline(symbol, CryptoComMarkets.Interval(interval), k => onMessage(new DataEvent<CryptoComKline[]>(
                [CryptoComMarkets.Kline(k)], k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<CryptoComTrade[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_markets.Of(symbol).OnTrade(symbol, t => onMessage(new DataEvent<CryptoComTrade[]>([CryptoComMarkets.Trade(t)], t.Symbol,
                SocketUpdateType.Update, t.Time))));
    }

    /// <summary>The two stand-in markets behind the one Crypto.com exchange API.</summary>
    internal sealed class CryptoComMarkets
    {
        public CryptoComMarkets(StandInExchange exchange)
        {
            Spot = exchange.Market("Spot");
            Perpetual = exchange.Market("Perpetual");
        }

        public StandInMarket Spot { get; }
        public StandInMarket Perpetual { get; }

        public StandInMarket Of(string symbol) => Spot.Instrument(symbol) != null ? Spot : Perpetual;

        public static CryptoComKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice, Volume = k.Volume
        };

        public static CryptoComTrade Trade(StandInTrade t) => new()
        {
            Symbol = t.Symbol, TradeId = t.Id.ToString(), Side = t.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell, Price = t.Price,
            Quantity = t.Quantity, Timestamp = t.Time
        };

        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.TwoHours => TimeSpan.FromHours(2),
            KlineInterval.FourHours => TimeSpan.FromHours(4),
            KlineInterval.TwelveHours => TimeSpan.FromHours(12),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            KlineInterval.SevenDays => TimeSpan.FromDays(7),
            KlineInterval.FourteenDays => TimeSpan.FromDays(14),
            KlineInterval.OneMonth => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
