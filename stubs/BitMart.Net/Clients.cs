// Stand-in for BitMart.Net (not served here): the BitMart REST and socket clients (market data only), answering from the stand-in
// exchange markets "BitMart"/"Spot" and "BitMart"/"UsdFutures".
using BitMart.Net.Clients;
using BitMart.Net.Enums;
using BitMart.Net.Interfaces.Clients;
using BitMart.Net.Interfaces.Clients.FuturesApi;
using BitMart.Net.Interfaces.Clients.SpotApi;
using BitMart.Net.Objects.Models;
using BitMart.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BitMart.Net.Interfaces.Clients
{
    public interface IBitMartRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        IBitMartRestClientSpotApi SpotApi { get; }
        IBitMartRestClientUsdFuturesApi UsdFuturesApi { get; }
    }

    public interface IBitMartSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        BitMartSocketClientSpotApi SpotApi { get; }
        BitMartSocketClientUsdFuturesApi UsdFuturesApi { get; }
    }
}

namespace BitMart.Net.Interfaces.Clients.SpotApi
{
    public interface IBitMartRestClientSpotApi
    {
        BitMartRestClientSpotApiExchangeData ExchangeData { get; }
    }
}

namespace BitMart.Net.Interfaces.Clients.FuturesApi
{
    public interface IBitMartRestClientUsdFuturesApi
    {
        BitMartRestClientUsdFuturesApiExchangeData ExchangeData { get; }
    }
}

namespace BitMart.Net.Clients
{
    public class BitMartRestClient : ExchangeRestClient, IBitMartRestClient
    {
        public BitMartRestClient() : this(null, null, Options.Create(new BitMartRestOptions()))
        {
        }

        /// <summary>
        /// The HttpClient argument is ignored here, while BitMart.Net sends its requests through
        /// it.
        /// </summary>
        public BitMartRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BitMartRestOptions> options) : base(loggerFactory, "BitMart")
        {
            ClientOptions = options.Value;
            SpotApi = new BitMartRestClientSpotApi(StandIn.Market("Spot"));
            UsdFuturesApi = new BitMartRestClientUsdFuturesApi(StandIn.Market("UsdFutures"));
        }

        public BitMartRestOptions ClientOptions { get; }
        public IBitMartRestClientSpotApi SpotApi { get; }
        public IBitMartRestClientUsdFuturesApi UsdFuturesApi { get; }
    }

    public class BitMartSocketClient : ExchangeSocketClient, IBitMartSocketClient
    {
        public BitMartSocketClient() : this(Options.Create(new BitMartSocketOptions()), null)
        {
        }

        public BitMartSocketClient(IOptions<BitMartSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "BitMart")
        {
            ClientOptions = options.Value;
            SpotApi = new BitMartSocketClientSpotApi(StandIn.Market("Spot"));
            UsdFuturesApi = new BitMartSocketClientUsdFuturesApi(StandIn.Market("UsdFutures"));
        }

        public BitMartSocketOptions ClientOptions { get; }
        public BitMartSocketClientSpotApi SpotApi { get; }
        public BitMartSocketClientUsdFuturesApi UsdFuturesApi { get; }
    }

    public class BitMartRestClientSpotApi : IBitMartRestClientSpotApi
    {
        internal BitMartRestClientSpotApi(StandInMarket market)
        {
            ExchangeData = new BitMartRestClientSpotApiExchangeData(market);
        }

        public BitMartRestClientSpotApiExchangeData ExchangeData { get; }
    }

    public class BitMartRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal BitMartRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// The cancellation token is never observed in these stub calls; BitMart.Net hands it to
        /// the request.
        /// </summary>
        public Task<WebCallResult<BitMartSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "spot/v1/symbols/details", _market.Instruments.Select(i => new BitMartSymbol
            {
                Symbol = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                TradeStatus = i.Trading ? SymbolStatus.Trading : SymbolStatus.Suspended,
                BaseMinQuantity = i.MinQuantity,
                MinBuyQuantity = i.MinNotional,
                QuoteIncrement = i.StepSize,
                PriceMaxPrecision = i.PricePrecision
            }).ToArray());

        public Task<WebCallResult<BitMartKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "spot/quotation/v3/klines", _market.Klines(symbol, BitMartMap.Interval(interval.ToString()), startTime, endTime, limit)
                .Select(BitMartMap.Kline).ToArray());

        public Task<WebCallResult<BitMartTrade[]>> GetTradesAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "spot/quotation/v3/trades", _market.Trades(symbol, limit).Select(t => new BitMartTrade
            {
                Symbol = t.Symbol, Price = t.Price, Quantity = t.Quantity, Side = BitMartMap.Side(t.TakerSide), Timestamp = t.Time
            }).ToArray());
    }

    public class BitMartRestClientUsdFuturesApi : IBitMartRestClientUsdFuturesApi
    {
        internal BitMartRestClientUsdFuturesApi(StandInMarket market)
        {
            ExchangeData = new BitMartRestClientUsdFuturesApiExchangeData(market);
        }

        public BitMartRestClientUsdFuturesApiExchangeData ExchangeData { get; }
    }

    public class BitMartRestClientUsdFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal BitMartRestClientUsdFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<BitMartContract[]>> GetContractsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "contract/public/details", _market.Instruments
                .Where(i => symbol == null || string.Equals(i.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .Select(i => new BitMartContract
                {
                    Symbol = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    ProductType = i.DeliveryTime == null ? ContractType.Perpetual : ContractType.Futures,
                    Status = i.Trading ? ContractStatus.Trading : ContractStatus.Suspended,
                    MinQuantity = i.MinQuantity,
                    MaxQuantity = i.MaxQuantity,
                    QuantityPrecision = i.StepSize,
                    PricePrecision = i.TickSize,
                    ContractQuantity = i.ContractSize
                }).ToArray());

        public Task<WebCallResult<BitMartFuturesKline[]>> GetKlinesAsync(string symbol, FuturesKlineInterval interval, DateTime startTime, DateTime endTime,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "contract/public/kline", _market.Klines(symbol, BitMartMap.Interval(interval.ToString()), startTime, endTime)
                .Select(BitMartMap.FuturesKline).ToArray());

        public Task<WebCallResult<BitMartFuturesTrade[]>> GetRecentTradesAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "contract/public/market-trade", _market.Trades(symbol, limit).Select(t => new BitMartFuturesTrade
            {
                Symbol = t.Symbol, Price = t.Price, Quantity = t.Quantity, IsBuyerMaker = t.TakerSide == StandInSide.Sell, Timestamp = t.Time
            }).ToArray());
    }

    public class BitMartSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal BitMartSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineStreamInterval interval,
            Action<DataEvent<BitMartKlineUpdate[]>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, BitMartMap.Interval(interval.ToString()), k => onMessage(new DataEvent<BitMartKlineUpdate[]>(
                [new BitMartKlineUpdate { Symbol = k.Symbol, Kline = BitMartMap.Kline(k) }], k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BitMartTradeUpdate[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<BitMartTradeUpdate[]>(
            [
                new BitMartTradeUpdate
                {
                    Symbol = t.Symbol, TradeId = t.Id.ToString(), Price = t.Price, Quantity = t.Quantity, Side = BitMartMap.Side(t.TakerSide), Timestamp = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    public class BitMartSocketClientUsdFuturesApi
    {
        private readonly StandInMarket _market;

        internal BitMartSocketClientUsdFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, FuturesStreamKlineInterval interval,
            Action<DataEvent<BitMartFuturesKlineUpdate>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, BitMartMap.Interval(interval.ToString()), k => onMessage(new DataEvent<BitMartFuturesKlineUpdate>(
                new BitMartFuturesKlineUpdate { Symbol = k.Symbol, Klines = [BitMartMap.FuturesKline(k)] }, k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BitMartFuturesTradeUpdate[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<BitMartFuturesTradeUpdate[]>(
            [
                new BitMartFuturesTradeUpdate
                {
                    Symbol = t.Symbol, TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, BuyerIsMaker = t.TakerSide == StandInSide.Sell, Timestamp = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class BitMartMap
    {
        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static BitMartKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
            Volume = k.Volume, QuoteVolume = k.QuoteVolume
        };

        public static BitMartFuturesKline FuturesKline(StandInKline k) => new()
        {
            Timestamp = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice, Volume = k.Volume
        };

        /// <summary>The length of an interval of any of the four interval enums (they share member names).</summary>
        public static TimeSpan Interval(string name) => name switch
        {
            "FiveMinutes" => TimeSpan.FromMinutes(5),
            "FifteenMinutes" => TimeSpan.FromMinutes(15),
            "ThirtyMinutes" => TimeSpan.FromMinutes(30),
            "OneHour" => TimeSpan.FromHours(1),
            "TwoHours" => TimeSpan.FromHours(2),
            "FourHours" => TimeSpan.FromHours(4),
            "OneDay" => TimeSpan.FromDays(1),
            "OneWeek" => TimeSpan.FromDays(7),
            "OneMonth" => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
