// Stand-in for Upbit.Net (not served here): the Upbit REST and socket clients (spot market data only), answering from the stand-in
// exchange market "Upbit"/"Spot".
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Upbit.Net.Clients;
using Upbit.Net.Enums;
using Upbit.Net.Interfaces.Clients;
using Upbit.Net.Objects.Models;
using Upbit.Net.Objects.Options;

namespace Upbit.Net.Interfaces.Clients
{
    public interface IUpbitRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        UpbitRestClientSpotApi SpotApi { get; }
    }

    public interface IUpbitSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        UpbitSocketClientSpotApi SpotApi { get; }
    }
}

namespace Upbit.Net.Clients
{
    public class UpbitRestClient : ExchangeRestClient, IUpbitRestClient
    {
        public UpbitRestClient() : this(null, null, Options.Create(new UpbitRestOptions()))
        {
        }

        public UpbitRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<UpbitRestOptions> options) : base(loggerFactory, "Upbit")
        {
            ClientOptions = options.Value;
            SpotApi = new UpbitRestClientSpotApi(StandIn.Market("Spot"));
        }

        public UpbitRestOptions ClientOptions { get; }
        public UpbitRestClientSpotApi SpotApi { get; }
    }

    public class UpbitSocketClient : ExchangeSocketClient, IUpbitSocketClient
    {
        public UpbitSocketClient() : this(Options.Create(new UpbitSocketOptions()), null)
        {
        }

        public UpbitSocketClient(IOptions<UpbitSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Upbit")
        {
            ClientOptions = options.Value;
            SpotApi = new UpbitSocketClientSpotApi(StandIn.Market("Spot"));
        }

        public UpbitSocketOptions ClientOptions { get; }
        public UpbitSocketClientSpotApi SpotApi { get; }
    }

    public class UpbitRestClientSpotApi
    {
        internal UpbitRestClientSpotApi(StandInMarket market)
        {
            ExchangeData = new UpbitRestClientSpotApiExchangeData(market);
        }

        public UpbitRestClientSpotApiExchangeData ExchangeData { get; }
    }

    public class UpbitRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal UpbitRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<UpbitSymbol[]>> GetSymbolsAsync(bool? details = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "v1/market/all", _market.Instruments.Where(i => i.Trading)
                .Select(i => new UpbitSymbol { Symbol = i.Symbol, BaseAsset = i.BaseAsset, QuoteAsset = i.QuoteAsset }).ToArray());

        /// <summary>The configuration of the symbols in a comma separated list; fails when one of them is unknown.</summary>
        public Task<WebCallResult<UpbitSymbolConfig[]>> GetSymbolConfigAsync(string symbols, CancellationToken ct = default)
        {
            var configs = new List<UpbitSymbolConfig>();
            foreach (var symbol in symbols.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var instrument = _market.Instrument(symbol);
                if (instrument == null)
                    return StandInCall.Fail<UpbitSymbolConfig[]>(_market, "v1/orderbook/instruments",
                        new ServerError(404, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.UnknownSymbol, false,
                            $"Code not found: {symbol}")));
                configs.Add(new UpbitSymbolConfig { Symbol = instrument.Symbol, TickQuantity = instrument.TickSize });
            }
            return StandInCall.Ok(_market, "v1/orderbook/instruments", configs.ToArray());
        }

        public Task<WebCallResult<UpbitKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? endTime = null, int? limit = null,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "v1/candles", _market.Klines(symbol, UpbitMap.Interval(interval), null, endTime, limit).Select(UpbitMap.Kline).ToArray());

        public Task<WebCallResult<UpbitTrade[]>> GetTradeHistoryAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "v1/trades/ticks", _market.Trades(symbol, limit).Select(t => new UpbitTrade
            {
                Symbol = t.Symbol, SequentialId = t.Id, OrderSide = UpbitMap.Side(t.TakerSide), Price = t.Price, Quantity = t.Quantity, Timestamp = t.Time
            }).ToArray());
    }

    public class UpbitSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal UpbitSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<UpbitKline>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, UpbitMap.Interval(interval), k => onMessage(new DataEvent<UpbitKline>(UpbitMap.Kline(k), k.Symbol,
                SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<UpbitTradeUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<UpbitTradeUpdate>(new UpbitTradeUpdate
            {
                Symbol = t.Symbol, SequentialId = t.Id, OrderSide = UpbitMap.Side(t.TakerSide), Price = t.Price, Quantity = t.Quantity, Timestamp = t.Time
            }, t.Symbol, SocketUpdateType.Update, t.Time))));
    }

    internal static class UpbitMap
    {
        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static UpbitKline Kline(StandInKline k) => new()
        {
            Symbol = k.Symbol, OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
            Volume = k.Volume, QuoteVolume = k.QuoteVolume
        };

        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.OneSecond => TimeSpan.FromSeconds(1),
            KlineInterval.ThreeMinutes => TimeSpan.FromMinutes(3),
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
