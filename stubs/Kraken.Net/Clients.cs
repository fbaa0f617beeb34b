// Stand-in for Kraken.Net (not served here): the Kraken REST and socket clients (market data only), answering from the stand-in
// exchange markets "Kraken"/"Spot" and "Kraken"/"Futures".
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Kraken.Net.Clients;
using Kraken.Net.Enums;
using Kraken.Net.Interfaces.Clients;
using Kraken.Net.Interfaces.Clients.SpotApi;
using Kraken.Net.Objects.Models;
using Kraken.Net.Objects.Models.Futures;
using Kraken.Net.Objects.Models.Socket;
using Kraken.Net.Objects.Models.Socket.Futures;
using Kraken.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Kraken.Net.Interfaces.Clients
{
    public interface IKrakenRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        IKrakenRestClientSpotApi SpotApi { get; }
        KrakenRestClientFuturesApi FuturesApi { get; }
    }

    public interface IKrakenSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        KrakenSocketClientSpotApi SpotApi { get; }
        KrakenSocketClientFuturesApi FuturesApi { get; }
    }
}

namespace Kraken.Net.Interfaces.Clients.SpotApi
{
    public interface IKrakenRestClientSpotApi
    {
        KrakenRestClientSpotApiExchangeData ExchangeData { get; }
    }
}

namespace Kraken.Net.Clients
{
    public class KrakenRestClient : ExchangeRestClient, IKrakenRestClient
    {
        public KrakenRestClient() : this(null, null, Options.Create(new KrakenRestOptions()))
        {
        }

        /// <summary>
        /// The HttpClient is ignored and the options are only kept in ClientOptions, unlike
        /// Kraken.Net, whose requests go through a given HttpClient and whose options set the
        /// environment and credentials.
        /// </summary>
        public KrakenRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<KrakenRestOptions> options) : base(loggerFactory, "Kraken")
        {
            ClientOptions = options.Value;
            SpotApi = new KrakenRestClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new KrakenRestClientFuturesApi(StandIn.Market("Futures"));
        }

        public KrakenRestOptions ClientOptions { get; }
        public IKrakenRestClientSpotApi SpotApi { get; }
        public KrakenRestClientFuturesApi FuturesApi { get; }
    }

    public class KrakenSocketClient : ExchangeSocketClient, IKrakenSocketClient
    {
        public KrakenSocketClient() : this(Options.Create(new KrakenSocketOptions()), null)
        {
        }

        public KrakenSocketClient(IOptions<KrakenSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Kraken")
        {
            ClientOptions = options.Value;
            SpotApi = new KrakenSocketClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new KrakenSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public KrakenSocketOptions ClientOptions { get; }
        public KrakenSocketClientSpotApi SpotApi { get; }
        public KrakenSocketClientFuturesApi FuturesApi { get; }
    }

    public class KrakenRestClientSpotApi : IKrakenRestClientSpotApi
    {
        internal KrakenRestClientSpotApi(StandInMarket market)
        {
            ExchangeData = new KrakenRestClientSpotApiExchangeData(market);
        }

        public KrakenRestClientSpotApiExchangeData ExchangeData { get; }
    }

    public class KrakenRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal KrakenRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The symbols by name.</summary>
        public Task<WebCallResult<Dictionary<string, KrakenSymbol>>> GetSymbolsAsync(IEnumerable<string>? symbols = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "0/public/AssetPairs", _market.Instruments
                .Where(i => symbols == null || symbols.Contains(i.Symbol, StringComparer.OrdinalIgnoreCase))
                .ToDictionary(i => i.Symbol, i => new KrakenSymbol
                {
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    LotDecimals = i.QuantityPrecision,
                    PriceDecimals = i.PricePrecision,
                    OrderMin = i.MinQuantity,
                    MinValue = i.MinNotional,
                    TickSize = i.TickSize > 0 ? i.TickSize : null,
                    Status = i.Trading ? SymbolStatus.Online : SymbolStatus.CancelOnly
                }));

        /// <summary>
        /// As in every call of this file, the cancellation token is ignored, unlike Kraken.Net,
        /// where it cancels the request or subscription.
        /// </summary>
        public Task<WebCallResult<KrakenKlinesResult>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? since = null, CancellationToken ct = default)
        {
            var klines = _market.Klines(symbol, KrakenMap.Interval(interval.ToString()), since).Select(k => new KrakenKline
            {
                OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
                Volume = k.Volume, TradeCount = k.TradeCount
            }).ToArray();
            return StandInCall.Ok(_market, "0/public/OHLC", new KrakenKlinesResult { Last = klines.LastOrDefault()?.OpenTime ?? since ?? default, Data = klines });
        }

        public Task<WebCallResult<KrakenTradesResult>> GetTradeHistoryAsync(string symbol, DateTime? since = null, int? count = null, CancellationToken ct = default)
        {
            var trades = _market.Trades(symbol, count, since).Select(t => new KrakenTrade
            {
                TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, Side = KrakenMap.Side(t.TakerSide), Timestamp = t.Time
            }).ToArray();
            return StandInCall.Ok(_market, "0/public/Trades", new KrakenTradesResult { Last = trades.LastOrDefault()?.Timestamp ?? since ?? default, Data = trades });
        }
    }

    public class KrakenRestClientFuturesApi
    {
        internal KrakenRestClientFuturesApi(StandInMarket market)
        {
            ExchangeData = new KrakenRestClientFuturesApiExchangeData(market);
        }

        public KrakenRestClientFuturesApiExchangeData ExchangeData { get; }
    }

    public class KrakenRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal KrakenRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// Every instrument gets the type FlexibleFutures, whereas Kraken.Net reports the type
        /// Kraken gives each one.
        /// </summary>
        public Task<WebCallResult<KrakenFuturesSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "derivatives/api/v3/instruments", _market.Instruments.Select(i => new KrakenFuturesSymbol
            {
                Symbol = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                Type = SymbolType.FlexibleFutures,
                LastTradingTime = i.DeliveryTime,
                TickSize = i.TickSize,
                ContractSize = i.ContractSize,
                ContractValueTradePrecision = i.QuantityPrecision,
                Tradeable = i.Trading
            }).ToArray());

        public Task<WebCallResult<KrakenFuturesKlines>> GetKlinesAsync(TickType tickType, string symbol, FuturesKlineInterval interval, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/charts/v1/trade", new KrakenFuturesKlines
            {
                Klines = _market.Klines(symbol, KrakenMap.Interval(interval.ToString()), startTime, endTime, limit).Select(k => new KrakenFuturesKline
                {
                    Timestamp = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice, Volume = k.Volume
                }).ToArray()
            });

        public Task<WebCallResult<KrakenFuturesTrade[]>> GetTradesAsync(string symbol, DateTime? startTime = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "derivatives/api/v3/history", _market.Trades(symbol, null, startTime).Select(t => new KrakenFuturesTrade
            {
                TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, Side = KrakenMap.Side(t.TakerSide), Timestamp = t.Time
            }).ToArray());
    }

    public class KrakenSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal KrakenSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval,
            Action<DataEvent<KrakenKlineUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, KrakenMap.Interval(interval.ToString()), k => handler(new DataEvent<KrakenKlineUpdate[]>(
            [
                new KrakenKlineUpdate
                {
                    Symbol = k.Symbol, OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice, Volume = k.Volume
                }
            ], k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<KrakenTradeUpdate[]>> handler,
            CancellationToken token = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => handler(new DataEvent<KrakenTradeUpdate[]>(
            [
                new KrakenTradeUpdate
                {
                    Symbol = t.Symbol, TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, Side = KrakenMap.Side(t.TakerSide), Timestamp = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    public class KrakenSocketClientFuturesApi
    {
        private readonly StandInMarket _market;

        internal KrakenSocketClientFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<KrakenFuturesTradeUpdate[]>> handler,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => handler(new DataEvent<KrakenFuturesTradeUpdate[]>(
            [
                new KrakenFuturesTradeUpdate
                {
                    Symbol = t.Symbol, TradeId = t.Id, Price = t.Price, Quantity = t.Quantity, Side = KrakenMap.Side(t.TakerSide), Timestamp = t.Time
                }
            ], t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class KrakenMap
    {
        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        /// <summary>The length of an interval of either interval enum (they share member names).</summary>
        public static TimeSpan Interval(string name) => name switch
        {
            "FiveMinutes" => TimeSpan.FromMinutes(5),
            "FifteenMinutes" => TimeSpan.FromMinutes(15),
            "ThirtyMinutes" => TimeSpan.FromMinutes(30),
            "OneHour" => TimeSpan.FromHours(1),
            "FourHours" => TimeSpan.FromHours(4),
            "TwelveHours" => TimeSpan.FromHours(12),
            "OneDay" => TimeSpan.FromDays(1),
            "OneWeek" => TimeSpan.FromDays(7),
            "FifteenDays" => TimeSpan.FromDays(15),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
