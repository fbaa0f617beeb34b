// Stand-in for Coinbase.Net (not served here): the Coinbase REST and socket clients (Advanced Trade API market data only), answering
// from the stand-in exchange market "Coinbase"/"Spot".
using Coinbase.Net.Clients;
using Coinbase.Net.Enums;
using Coinbase.Net.Interfaces.Clients;
using Coinbase.Net.Objects.Models;
using Coinbase.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Coinbase.Net.Interfaces.Clients
{
    public interface ICoinbaseRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        CoinbaseRestClientAdvancedTradeApi AdvancedTradeApi { get; }
    }

    public interface ICoinbaseSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        CoinbaseSocketClientAdvancedTradeApi AdvancedTradeApi { get; }
    }
}

namespace Coinbase.Net.Clients
{
    public class CoinbaseRestClient : ExchangeRestClient, ICoinbaseRestClient
    {
        public CoinbaseRestClient() : this(null, null, Options.Create(new CoinbaseRestOptions()))
        {
        }

        public CoinbaseRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<CoinbaseRestOptions> options) : base(loggerFactory, "Coinbase")
        {
            ClientOptions = options.Value;
            AdvancedTradeApi = new CoinbaseRestClientAdvancedTradeApi(StandIn.Market("Spot"));
        }

        public CoinbaseRestOptions ClientOptions { get; }
        public CoinbaseRestClientAdvancedTradeApi AdvancedTradeApi { get; }
    }

    public class CoinbaseSocketClient : ExchangeSocketClient, ICoinbaseSocketClient
    {
        public CoinbaseSocketClient() : this(Options.Create(new CoinbaseSocketOptions()), null)
        {
        }

        public CoinbaseSocketClient(IOptions<CoinbaseSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Coinbase")
        {
            ClientOptions = options.Value;
            AdvancedTradeApi = new CoinbaseSocketClientAdvancedTradeApi(StandIn.Market("Spot"));
        }

        public CoinbaseSocketOptions ClientOptions { get; }
        public CoinbaseSocketClientAdvancedTradeApi AdvancedTradeApi { get; }
    }

    public class CoinbaseRestClientAdvancedTradeApi
    {
        internal CoinbaseRestClientAdvancedTradeApi(StandInMarket market)
        {
            ExchangeData = new CoinbaseRestClientAdvancedTradeApiExchangeData(market);
        }

        public CoinbaseRestClientAdvancedTradeApiExchangeData ExchangeData { get; }
    }

    public class CoinbaseRestClientAdvancedTradeApiExchangeData
    {
        private readonly StandInMarket _market;

        internal CoinbaseRestClientAdvancedTradeApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<CoinbaseSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/brokerage/market/products", _market.Instruments.Select(i => new CoinbaseSymbol
            {
                Symbol = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                MinOrderQuantity = i.MinQuantity,
                MaxOrderQuantity = i.MaxQuantity,
                QuoteMinQuantity = i.MinNotional,
                PriceStep = i.TickSize,
                QuantityStep = i.StepSize,
                SymbolStatus = i.Trading ? SymbolStatus.Online : SymbolStatus.Offline,
                TradingDisabled = !i.Trading
            }).ToArray());

        public Task<WebCallResult<CoinbaseKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/brokerage/market/products/candles", _market.Klines(symbol, CoinbaseMap.Interval(interval), startTime, endTime, limit)
                .Select(CoinbaseMap.Kline).ToArray());
    }

    public class CoinbaseSocketClientAdvancedTradeApi
    {
        /// <summary>The candle length of the kline stream.</summary>
        private static readonly TimeSpan StreamInterval = TimeSpan.FromMinutes(5);
        private readonly StandInMarket _market;

        internal CoinbaseSocketClientAdvancedTradeApi(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The current five minute candle of the symbol each time a trade extends it.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, Action<DataEvent<CoinbaseKline[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, StreamInterval, k => onMessage(new DataEvent<CoinbaseKline[]>([CoinbaseMap.Kline(k)], k.Symbol,
                SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<CoinbaseTrade[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<CoinbaseTrade[]>(
            [
                new CoinbaseTrade
                {
                    Symbol = t.Symbol, TradeId = t.Id.ToString(), OrderSide = t.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                    Price = t.Price, Quantity = t.Quantity, Timestamp = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class CoinbaseMap
    {
        public static CoinbaseKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice, Volume = k.Volume
        };

        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.TwoHour => TimeSpan.FromHours(2),
            KlineInterval.SixHour => TimeSpan.FromHours(6),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
