// Stand-in for BingX.Net (not served here): the BingX REST and socket clients (market data only), answering from the stand-in exchange
// markets "BingX"/"Spot" and "BingX"/"PerpetualFutures".
using BingX.Net.Clients;
using BingX.Net.Enums;
using BingX.Net.Interfaces.Clients;
using BingX.Net.Objects.Models;
using BingX.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BingX.Net.Interfaces.Clients
{
    public interface IBingXRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        BingXRestClientSpotApi SpotApi { get; }
        BingXRestClientPerpetualFuturesApi PerpetualFuturesApi { get; }
    }

    public interface IBingXSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        BingXSocketClientSpotApi SpotApi { get; }
        BingXSocketClientPerpetualFuturesApi PerpetualFuturesApi { get; }
    }
}

namespace BingX.Net.Clients
{
    public class BingXRestClient : ExchangeRestClient, IBingXRestClient
    {
        public BingXRestClient() : this(null, null, Options.Create(new BingXRestOptions()))
        {
        }

        /// <summary>
        /// httpClient is never used here, unlike the real BingX.Net client, which sends its
        /// requests through the given HttpClient.
        /// </summary>
        public BingXRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BingXRestOptions> options) : base(loggerFactory, "BingX")
        {
            ClientOptions = options.Value;
            SpotApi = new BingXRestClientSpotApi(StandIn.Market("Spot"));
            PerpetualFuturesApi = new BingXRestClientPerpetualFuturesApi(StandIn.Market("PerpetualFutures"));
        }

        public BingXRestOptions ClientOptions { get; }
        public BingXRestClientSpotApi SpotApi { get; }
        public BingXRestClientPerpetualFuturesApi PerpetualFuturesApi { get; }
    }

    public class BingXSocketClient : ExchangeSocketClient, IBingXSocketClient
    {
        public BingXSocketClient() : this(Options.Create(new BingXSocketOptions()), null)
        {
        }

        public BingXSocketClient(IOptions<BingXSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "BingX")
        {
            ClientOptions = options.Value;
            SpotApi = new BingXSocketClientSpotApi(StandIn.Market("Spot"));
            PerpetualFuturesApi = new BingXSocketClientPerpetualFuturesApi(StandIn.Market("PerpetualFutures"));
        }

        public BingXSocketOptions ClientOptions { get; }
        public BingXSocketClientSpotApi SpotApi { get; }
        public BingXSocketClientPerpetualFuturesApi PerpetualFuturesApi { get; }
    }

    public class BingXRestClientSpotApi
    {
        internal BingXRestClientSpotApi(StandInMarket market)
        {
            ExchangeData = new BingXRestClientSpotApiExchangeData(market);
        }

        public BingXRestClientSpotApiExchangeData ExchangeData { get; }
    }

    public class BingXRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal BingXRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// Every REST call and subscription in this file ignores its cancellation token; the real
        /// BingX.Net calls pass it on and stop when it is cancelled.
        /// </summary>
        public Task<WebCallResult<BingXSymbol[]>> GetSymbolsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/spot/v1/common/symbols", _market.Instruments
                .Where(i => symbol == null || string.Equals(i.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .Select(i => new BingXSymbol
                {
                    Name = i.Symbol,
                    Status = i.Trading ? SymbolStatus.Online : SymbolStatus.Offline,
                    MinOrderQuantity = i.MinQuantity,
                    MaxOrderQuantity = i.MaxQuantity,
                    StepSize = i.StepSize,
                    TickSize = i.TickSize
                }).ToArray());

        public Task<WebCallResult<BingXKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/spot/v2/market/kline", _market.Klines(symbol, BingXMap.Interval(interval), startTime, endTime, limit)
                .Select(BingXMap.Kline).ToArray());

        public Task<WebCallResult<BingXTrade[]>> GetTradeHistoryAsync(string symbol, int? limit = null, long? fromId = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/market/his/v1/trade", _market.Trades(symbol).Where(t => fromId == null || t.Id >= fromId)
                .TakeLast(limit is > 0 ? limit.Value : int.MaxValue)
                .Select(t => new BingXTrade
                {
                    Id = t.Id.ToString(), Price = t.Price, Quantity = t.Quantity, BuyerIsMaker = t.TakerSide == StandInSide.Sell, Timestamp = t.Time
                }).ToArray());
    }

    public class BingXRestClientPerpetualFuturesApi
    {
        internal BingXRestClientPerpetualFuturesApi(StandInMarket market)
        {
            ExchangeData = new BingXRestClientPerpetualFuturesApiExchangeData(market);
        }

        public BingXRestClientPerpetualFuturesApiExchangeData ExchangeData { get; }
    }

    public class BingXRestClientPerpetualFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal BingXRestClientPerpetualFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<BingXContract[]>> GetContractsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/swap/v2/quote/contracts", _market.Instruments
                .Where(i => symbol == null || string.Equals(i.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .Select(i => new BingXContract
                {
                    Symbol = i.Symbol,
                    Asset = i.BaseAsset,
                    Currency = i.QuoteAsset,
                    Status = i.Trading ? SymbolStatus.Online : SymbolStatus.Offline,
                    MinOrderQuantity = i.MinQuantity,
                    QuantityPrecision = i.QuantityPrecision,
                    PricePrecision = i.PricePrecision,
                    ContractSize = i.ContractSize
                }).ToArray());

        public Task<WebCallResult<BingXFuturesKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/swap/v3/quote/klines", _market.Klines(symbol, BingXMap.Interval(interval), startTime, endTime, limit)
                .Select(BingXMap.FuturesKline).ToArray());

        public Task<WebCallResult<BingXFuturesTrade[]>> GetTradeHistoryAsync(string symbol, long? fromId = null, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "openApi/swap/v1/market/historicalTrades", _market.Trades(symbol).Where(t => fromId == null || t.Id >= fromId)
                .TakeLast(limit is > 0 ? limit.Value : int.MaxValue)
                .Select(t => new BingXFuturesTrade
                {
                    TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, BuyerIsMaker = t.TakerSide == StandInSide.Sell, Timestamp = t.Time
                }).ToArray());

        /// <summary>The open interest of a symbol: the size of the open positions the stand-in exchange holds on it.</summary>
        public Task<WebCallResult<BingXOpenInterest>> GetOpenInterestAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? StandInCall.Fail<BingXOpenInterest>(_market, "openApi/swap/v2/quote/openInterest",
                    new ServerError(109400, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.UnknownSymbol, false,
                        $"Unknown symbol {symbol}")))
                : StandInCall.Ok(_market, "openApi/swap/v2/quote/openInterest", new BingXOpenInterest
                {
                    Symbol = symbol, OpenInterest = _market.Positions(symbol).Sum(p => Math.Abs(p.Quantity)), Timestamp = DateTime.UtcNow
                });
    }

    public class BingXSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal BingXSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BingXKlineUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, BingXMap.Interval(interval), k => onMessage(new DataEvent<BingXKlineUpdate>(
                new BingXKlineUpdate { Symbol = k.Symbol, Kline = BingXMap.Kline(k) }, k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BingXTradeUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<BingXTradeUpdate>(new BingXTradeUpdate
            {
                Symbol = t.Symbol, TradeId = t.Id.ToString(), Price = t.Price, Quantity = t.Quantity, BuyerIsMaker = t.TakerSide == StandInSide.Sell,
                TradeTime = t.Time
            }, t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    public class BingXSocketClientPerpetualFuturesApi
    {
        private readonly StandInMarket _market;

        internal BingXSocketClientPerpetualFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval,
            Action<DataEvent<BingXFuturesKline[]>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, BingXMap.Interval(interval), k => onMessage(new DataEvent<BingXFuturesKline[]>(
                [BingXMap.FuturesKline(k)], k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BingXFuturesTradeUpdate[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<BingXFuturesTradeUpdate[]>(
            [
                new BingXFuturesTradeUpdate
                {
                    Symbol = t.Symbol, Price = t.Price, Quantity = t.Quantity, BuyerIsMaker = t.TakerSide == StandInSide.Sell, TradeTime = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class BingXMap
    {
        public static BingXKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
            Volume = k.Volume, QuoteVolume = k.QuoteVolume
        };

        public static BingXFuturesKline FuturesKline(StandInKline k) => new()
        {
            Timestamp = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice, Volume = k.Volume
        };

        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.ThreeMinutes => TimeSpan.FromMinutes(3),
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.TwoHours => TimeSpan.FromHours(2),
            KlineInterval.FourHours => TimeSpan.FromHours(4),
            KlineInterval.SixHours => TimeSpan.FromHours(6),
            KlineInterval.EightHours => TimeSpan.FromHours(8),
            KlineInterval.TwelveHours => TimeSpan.FromHours(12),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            KlineInterval.ThreeDays => TimeSpan.FromDays(3),
            KlineInterval.OneWeek => TimeSpan.FromDays(7),
            KlineInterval.OneMonth => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
