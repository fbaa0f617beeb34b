// Stand-in for HTX.Net (not served here): the HTX REST and socket clients (market data only), answering from the stand-in exchange
// markets "HTX"/"Spot" and "HTX"/"UsdtFutures".
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using HTX.Net.Clients;
using HTX.Net.Enums;
using HTX.Net.Interfaces.Clients;
using HTX.Net.Objects.Models;
using HTX.Net.Objects.Models.UsdtMarginSwap;
using HTX.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HTX.Net.Interfaces.Clients
{
    public interface IHTXRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        HTXRestClientSpotApi SpotApi { get; }
        HTXRestClientUsdtFuturesApi UsdtFuturesApi { get; }
    }

    public interface IHTXSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        HTXSocketClientSpotApi SpotApi { get; }
        HTXSocketClientUsdtFuturesApi UsdtFuturesApi { get; }
    }
}

namespace HTX.Net.Clients
{
    public class HTXRestClient : ExchangeRestClient, IHTXRestClient
    {
        public HTXRestClient() : this(null, null, Options.Create(new HTXRestOptions()))
        {
        }

        public HTXRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<HTXRestOptions> options) : base(loggerFactory, "HTX")
        {
            ClientOptions = options.Value;
            SpotApi = new HTXRestClientSpotApi(StandIn.Market("Spot"));
            UsdtFuturesApi = new HTXRestClientUsdtFuturesApi(StandIn.Market("UsdtFutures"));
        }

        public HTXRestOptions ClientOptions { get; }
        public HTXRestClientSpotApi SpotApi { get; }
        public HTXRestClientUsdtFuturesApi UsdtFuturesApi { get; }
    }

    public class HTXSocketClient : ExchangeSocketClient, IHTXSocketClient
    {
        public HTXSocketClient() : this(Options.Create(new HTXSocketOptions()), null)
        {
        }

        public HTXSocketClient(IOptions<HTXSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "HTX")
        {
            ClientOptions = options.Value;
            SpotApi = new HTXSocketClientSpotApi(StandIn.Market("Spot"));
            UsdtFuturesApi = new HTXSocketClientUsdtFuturesApi(StandIn.Market("UsdtFutures"));
        }

        public HTXSocketOptions ClientOptions { get; }
        public HTXSocketClientSpotApi SpotApi { get; }
        public HTXSocketClientUsdtFuturesApi UsdtFuturesApi { get; }
    }

    public class HTXRestClientSpotApi
    {
        internal HTXRestClientSpotApi(StandInMarket market)
        {
            ExchangeData = new HTXRestClientSpotApiExchangeData(market);
        }

        public HTXRestClientSpotApiExchangeData ExchangeData { get; }
    }

    public class HTXRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal HTXRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// The cancellation token is ignored by every call in this stub, whereas the library passes
        /// it on to the request.
        /// </summary>
        public Task<WebCallResult<HTXSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "v2/settings/common/symbols", _market.Instruments.Select(i => new HTXSymbol
            {
                Name = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                PricePrecision = i.PricePrecision,
                QuantityPrecision = i.QuantityPrecision,
                SymbolStatus = i.Trading ? SymbolStatus.Online : SymbolStatus.Offline
            }).ToArray());

        public Task<WebCallResult<HTXKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "market/history/kline", _market.Klines(symbol, HTXMap.Interval(interval), limit: limit).Select(HTXMap.Kline).ToArray());

        public Task<WebCallResult<HTXTrade[]>> GetTradeHistoryAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "market/history/trade", _market.Trades(symbol, limit).Select(HTXMap.Trade).ToArray());
    }

    public class HTXRestClientUsdtFuturesApi
    {
        internal HTXRestClientUsdtFuturesApi(StandInMarket market)
        {
            ExchangeData = new HTXRestClientUsdtFuturesApiExchangeData(market);
        }

        public HTXRestClientUsdtFuturesApiExchangeData ExchangeData { get; }
    }

    public class HTXRestClientUsdtFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal HTXRestClientUsdtFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<HTXContractInfo[]>> GetContractsAsync(string? contractCode = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "linear-swap-api/v1/swap_contract_info", _market.Instruments
                .Where(i => contractCode == null || string.Equals(i.Symbol, contractCode, StringComparison.OrdinalIgnoreCase))
                .Select(i => new HTXContractInfo
                {
                    Symbol = i.BaseAsset,
                    ContractCode = i.Symbol,
                    ContractSize = i.ContractSize,
                    PriceTick = i.TickSize,
                    Status = i.Trading ? ContractStatus.Listing : ContractStatus.Suspension
                }).ToArray());

        public Task<WebCallResult<HTXKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "linear-swap-ex/market/history/kline", _market.Klines(symbol, HTXMap.Interval(interval), startTime, endTime, limit)
                .Select(HTXMap.Kline).ToArray());

        public Task<WebCallResult<HTXSwapTrade[]>> GetRecentTradesAsync(string contractCode, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "linear-swap-ex/market/history/trade", _market.Trades(contractCode, limit).Select(t => new HTXSwapTrade
            {
                Id = t.Id, Price = t.Price, Quantity = t.Quantity, Direction = HTXMap.Side(t.TakerSide), Timestamp = t.Time
            }).ToArray());
    }

    public class HTXSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal HTXSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<HTXKline>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, HTXMap.Interval(interval), k => onMessage(new DataEvent<HTXKline>(HTXMap.Kline(k), k.Symbol,
                SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<HTXTrade>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<HTXTrade>(HTXMap.Trade(t), t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    public class HTXSocketClientUsdtFuturesApi
    {
        private readonly StandInMarket _market;

        internal HTXSocketClientUsdtFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string contractCode, KlineInterval interval, Action<DataEvent<HTXKline>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(contractCode, HTXMap.Interval(interval), k => onMessage(new DataEvent<HTXKline>(HTXMap.Kline(k), k.Symbol,
                SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string contractCode, Action<DataEvent<HTXSwapTradesUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(contractCode, t => onMessage(new DataEvent<HTXSwapTradesUpdate>(new HTXSwapTradesUpdate
            {
                Id = t.Id,
                Timestamp = t.Time,
                Trades = [new HTXSwapTradeUpdate { Id = t.Id, Price = t.Price, Quantity = t.Quantity, Side = HTXMap.Side(t.TakerSide), Timestamp = t.Time }]
            }, t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class HTXMap
    {
        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static HTXKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
            Volume = k.Volume, QuoteVolume = k.QuoteVolume, TradeCount = k.TradeCount
        };

        /// <summary>
        /// Each trade here gets exactly one detail, whose Id is the trade Id as text. The exchange
        /// can group several trades under one match.
        /// </summary>
        public static HTXTrade Trade(StandInTrade t) => new()
        {
            Id = t.Id,
            Timestamp = t.Time,
            Details = [new HTXTradeDetails { Id = t.Id.ToString(), Price = t.Price, Quantity = t.Quantity, Side = Side(t.TakerSide), Timestamp = t.Time }]
        };

        /// <summary>
        /// OneMonth is a fixed 30 days here. The exchange's monthly candles follow calendar months.
        /// </summary>
        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.FourHours => TimeSpan.FromHours(4),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            KlineInterval.OneWeek => TimeSpan.FromDays(7),
            KlineInterval.OneMonth => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
