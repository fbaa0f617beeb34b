// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid spot API groups, answering from the stand-in exchange market
// "HyperLiquid"/"Spot" (open orders and order updates cover the futures market "HyperLiquid"/"Futures" too, as one account does).
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Clients;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Objects;
using HyperLiquid.Net.Objects.Models;

namespace HyperLiquid.Net.Clients.SpotApi
{
    /// <summary>
    /// None of the calls in this stub act on their cancellation token, unlike HyperLiquid.Net,
    /// which passes it to the request.
    /// </summary>
    public class HyperLiquidRestClientSpotApi
    {
        internal HyperLiquidRestClientSpotApi(StandInMarket spot, StandInMarket futures)
        {
            Account = new HyperLiquidRestClientSpotApiAccount(spot);
            ExchangeData = new HyperLiquidRestClientSpotApiExchangeData(spot);
            Trading = new HyperLiquidRestClientSpotApiTrading(spot, futures);
        }

        public HyperLiquidRestClientSpotApiAccount Account { get; }
        public HyperLiquidRestClientSpotApiExchangeData ExchangeData { get; }
        public HyperLiquidRestClientSpotApiTrading Trading { get; }
    }

    public class HyperLiquidRestClientSpotApiAccount
    {
        private readonly StandInMarket _market;

        internal HyperLiquidRestClientSpotApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<HyperLiquidBalance[]>> GetBalancesAsync(string? address = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "info/spotClearinghouseState", HyperLiquidMap.Balances(_market), HttpMethod.Post);
    }

    public class HyperLiquidRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal HyperLiquidRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<HyperLiquidExchangeInfoAndTickers>> GetExchangeInfoAndTickersAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "info/spotMetaAndAssetCtxs", new HyperLiquidExchangeInfoAndTickers
            {
                ExchangeInfo = new HyperLiquidExchangeInfo
                {
                    Symbols = _market.Instruments.Select(i => new HyperLiquidSymbol
                    {
                        Name = i.Symbol,
                        ExchangeName = $"{i.BaseAsset}/{i.QuoteAsset}",
                        IsCanonical = true,
                        BaseAsset = new HyperLiquidAsset { Name = i.BaseAsset, QuantityDecimals = i.QuantityPrecision, IsCanonical = true },
                        QuoteAsset = new HyperLiquidAsset { Name = i.QuoteAsset, IsCanonical = true }
                    }).ToArray()
                },
                Tickers = _market.Tickers().Select(HyperLiquidMap.Ticker<HyperLiquidTicker>).ToArray()
            }, HttpMethod.Post);

        public Task<WebCallResult<HyperLiquidKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime startTime, DateTime endTime,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "info/candleSnapshot", _market.Klines(symbol, HyperLiquidMap.Interval(interval), startTime, endTime)
                .Select(HyperLiquidMap.Kline).ToArray(), HttpMethod.Post);
    }

    public class HyperLiquidRestClientSpotApiTrading : HyperLiquidRestClientTradingBase
    {
        private readonly StandInMarket _futures;

        internal HyperLiquidRestClientSpotApiTrading(StandInMarket spot, StandInMarket futures) : base(spot)
        {
            _futures = futures;
        }

        /// <summary>The open orders of the account, spot and futures.</summary>
        public Task<WebCallResult<HyperLiquidOpenOrder[]>> GetOpenOrdersAsync(string? address = null, CancellationToken ct = default)
            => StandInCall.Ok(Market, "info/openOrders", Market.OpenOrders().Select(o => HyperLiquidMap.OpenOrder(o, SymbolType.Spot))
                .Concat(_futures.OpenOrders().Select(o => HyperLiquidMap.OpenOrder(o, SymbolType.Futures))).ToArray(), HttpMethod.Post);
    }

    public class HyperLiquidSocketClientSpotApi
    {
        internal HyperLiquidSocketClientSpotApi(StandInMarket spot, StandInMarket futures)
        {
            Account = new HyperLiquidSocketClientSpotApiAccount(spot);
            ExchangeData = new HyperLiquidSocketClientExchangeData(spot);
            Trading = new HyperLiquidSocketClientSpotApiTrading(spot, futures);
        }

        public HyperLiquidSocketClientSpotApiAccount Account { get; }
        public HyperLiquidSocketClientExchangeData ExchangeData { get; }
        public HyperLiquidSocketClientSpotApiTrading Trading { get; }
    }

    public class HyperLiquidSocketClientSpotApiAccount
    {
        private readonly StandInMarket _market;

        internal HyperLiquidSocketClientSpotApiAccount(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The spot balances as they stand, each time one of them changes.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(string? address, Action<DataEvent<HyperLiquidBalanceUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnBalance(b => onMessage(new DataEvent<HyperLiquidBalanceUpdate>(new HyperLiquidBalanceUpdate
            {
                Orders = new HyperLiquidBalanceUpdateData { Balances = HyperLiquidMap.Balances(_market) }
            }, null, SocketUpdateType.Update, b.UpdateTime))));
    }

    public class HyperLiquidSocketClientSpotApiTrading
    {
        private readonly StandInMarket _spot;
        private readonly StandInMarket _futures;

        internal HyperLiquidSocketClientSpotApiTrading(StandInMarket spot, StandInMarket futures)
        {
            _spot = spot;
            _futures = futures;
        }

        /// <summary>Each change of an order of the account, spot and futures.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(string? address, Action<DataEvent<HyperLiquidOrderStatus[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(UpdateSubscription.Combine(
                _spot.OnOrder(o => onMessage(Event(o, SymbolType.Spot))),
                _futures.OnOrder(o => onMessage(Event(o, SymbolType.Futures)))));

        private static DataEvent<HyperLiquidOrderStatus[]> Event(StandInOrder o, SymbolType symbolType)
            => new([new HyperLiquidOrderStatus { Order = HyperLiquidMap.Order(o, symbolType), Status = HyperLiquidMap.Status(o), Timestamp = o.UpdateTime }],
                o.Symbol, SocketUpdateType.Update, o.UpdateTime);
    }

    /// <summary>Market data streams of one market (spot or futures).</summary>
    public class HyperLiquidSocketClientExchangeData
    {
        private readonly StandInMarket _market;

        internal HyperLiquidSocketClientExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<HyperLiquidTrade[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<HyperLiquidTrade[]>([HyperLiquidMap.Trade(t)], t.Symbol,
                SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<HyperLiquidKline>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, HyperLiquidMap.Interval(interval), k => onMessage(new DataEvent<HyperLiquidKline>(
                HyperLiquidMap.Kline(k), k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));
    }
}
