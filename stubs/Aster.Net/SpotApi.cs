// Stand-in for Aster.Net (not served here): the Aster spot API groups (REST: account, exchange data, trading; socket: trades,
// klines, user data), answering from the stand-in exchange market "Aster"/"Spot".
using Aster.Net.Enums;
using Aster.Net.Objects;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;

namespace Aster.Net.Clients.SpotApi
{
    /// <summary>
    /// In every API group here the cancellation token is ignored and each call completes at once,
    /// whereas Aster.Net passes the token on to its request.
    /// </summary>
    public class AsterRestClientSpotApi
    {
        internal AsterRestClientSpotApi(StandInMarket market)
        {
            Account = new AsterRestClientSpotApiAccount(market);
            ExchangeData = new AsterRestClientSpotApiExchangeData(market);
            Trading = new AsterRestClientSpotApiTrading(market);
        }

        public AsterRestClientSpotApiAccount Account { get; }
        public AsterRestClientSpotApiExchangeData ExchangeData { get; }
        public AsterRestClientSpotApiTrading Trading { get; }
    }

    public class AsterRestClientSpotApiAccount
    {
        private readonly StandInMarket _market;

        internal AsterRestClientSpotApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterSpotAccountInfo>> GetAccountInfoAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/account", new AsterSpotAccountInfo
            {
                Balances = _market.Balances.Select(b => new AsterSpotBalance { Asset = b.Asset, Free = b.Available, Locked = b.Total - b.Available }).ToArray()
            });

        public Task<WebCallResult<string>> StartUserStreamAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/listenKey", AsterListenKeys.Start(_market), HttpMethod.Post);

        public Task<WebCallResult<object>> KeepAliveUserStreamAsync(string listenKey, CancellationToken ct = default)
            => AsterListenKeys.IsValid(_market, listenKey)
                ? StandInCall.Ok(_market, "api/v1/listenKey", new object(), HttpMethod.Put)
                : StandInCall.Fail<object>(_market, "api/v1/listenKey", new ServerError(-1125, new ErrorInfo(ErrorType.Unauthorized, false, "This listenKey does not exist.")), HttpMethod.Put);
    }

    public class AsterRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal AsterRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterSpotExchangeInfo>> GetExchangeInfoAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/exchangeInfo", new AsterSpotExchangeInfo
            {
                Symbols = _market.Instruments.Select(i => new AsterSpotSymbol
                {
                    Name = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = i.Trading ? SymbolStatus.Trading : SymbolStatus.Break,
                    QuantityPrecision = i.QuantityPrecision,
                    QuoteAssetPrecision = i.PricePrecision,
                    LotSizeFilter = new AsterSymbolLotSizeFilter { MinQuantity = i.MinQuantity, MaxQuantity = i.MaxQuantity, StepSize = i.StepSize },
                    MinNotionalFilter = new AsterSymbolMinNotionalFilter { MinNotional = i.MinNotional },
                    PriceFilter = new AsterSymbolPriceFilter { TickSize = i.TickSize }
                }).ToArray()
            });

        public Task<WebCallResult<AsterPrice>> GetPriceAsync(string symbol, CancellationToken ct = default)
        {
            var price = _market.LastPrice(symbol);
            return price == null
                ? StandInCall.Fail<AsterPrice>(_market, "api/v1/ticker/price", new ServerError(-1121, new ErrorInfo(ErrorType.UnknownSymbol, false, $"Invalid symbol {symbol}")))
                : StandInCall.Ok(_market, "api/v1/ticker/price", new AsterPrice { Symbol = symbol, Price = price.Value });
        }

        public Task<WebCallResult<AsterKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/klines", _market.Klines(symbol, AsterMap.Interval(interval), startTime, endTime, limit)
                .Select(k => new AsterKline
                {
                    OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
                    Volume = k.Volume, QuoteVolume = k.QuoteVolume
                }).ToArray());
    }

    public class AsterRestClientSpotApiTrading
    {
        private readonly StandInMarket _market;

        internal AsterRestClientSpotApiTrading(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterSpotOrder>> PlaceOrderAsync(string symbol, OrderSide side, OrderType type, decimal? quantity = null,
            decimal? quoteQuantity = null, string? newClientOrderId = null, decimal? price = null, TimeInForce? timeInForce = null,
            decimal? stopPrice = null, CancellationToken ct = default)
        {
            // A quote quantity alone is turned into a base quantity at the last price: 100 at a
            // last price of 25 gives 4. With no positive last price, the quantity stays null.
            // Aster.Net instead sends the quote quantity to the exchange as it is.
            if (quantity == null && quoteQuantity != null && _market.LastPrice(symbol) is { } last && last > 0)
                quantity = quoteQuantity / last;
            return StandInCall.From(_market, "api/v1/order", _market.PlaceOrder(symbol, AsterMap.Side(side), AsterMap.Type(type), quantity, price, stopPrice,
                AsterMap.TimeInForce(timeInForce), clientOrderId: newClientOrderId), Map);
        }

        public Task<WebCallResult<AsterSpotOrder>> CancelOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null, CancellationToken ct = default)
            => StandInCall.From(_market, "api/v1/order", _market.CancelOrder(symbol, orderId, origClientOrderId), Map, HttpMethod.Delete);

        public Task<WebCallResult<AsterSpotOrder[]>> CancelAllOrdersAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/allOpenOrders", _market.CancelAllOrders(symbol).Select(Map).ToArray(), HttpMethod.Delete);

        public Task<WebCallResult<AsterSpotOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/openOrders", _market.OpenOrders(symbol).Select(Map).ToArray());

        public Task<WebCallResult<AsterUserTrade[]>> GetUserTradesAsync(string symbol, long? orderId = null, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/userTrades", _market.Fills(symbol, orderId)
                .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime))
                .TakeLast(limit is > 0 ? limit.Value : int.MaxValue)
                .Select(f => new AsterUserTrade
                {
                    Symbol = f.Symbol, OrderId = f.OrderId, Price = f.Price, Quantity = f.Quantity, Fee = f.Fee, FeeAsset = f.FeeAsset,
                    Buyer = f.Side == StandInSide.Buy, Timestamp = f.Time
                }).ToArray());

        internal static AsterSpotOrder Map(StandInOrder o) => new()
        {
            Id = o.Id,
            Symbol = o.Symbol,
            ClientOrderId = o.ClientOrderId,
            Side = AsterMap.Side(o.Side),
            Type = AsterMap.Type(o.Type),
            Status = AsterMap.Status(o.Status),
            Price = o.Price ?? 0,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            StopPrice = o.StopPrice
        };
    }

    public class AsterSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal AsterSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol, Action<DataEvent<AsterAggregatedTradeUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<AsterAggregatedTradeUpdate>(new AsterAggregatedTradeUpdate
            {
                Symbol = t.Symbol, Price = t.Price, Quantity = t.Quantity, TradeTime = t.Time, BuyerIsMaker = t.TakerSide == StandInSide.Sell
            }, t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<AsterStreamKlineData>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, AsterMap.Interval(interval), k => onMessage(new DataEvent<AsterStreamKlineData>(new AsterStreamKlineData
            {
                Symbol = k.Symbol,
                Data = new AsterKline
                {
                    OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
                    Volume = k.Volume, QuoteVolume = k.QuoteVolume
                }
            }, k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(string listenKey, Action<DataEvent<AsterSpotAccountUpdate>>? onAccountUpdate = null,
            Action<DataEvent<AsterSpotOrderUpdate>>? onOrderUpdate = null, CancellationToken ct = default)
        {
            if (!AsterListenKeys.IsValid(_market, listenKey))
                return Task.FromResult(new CallResult<UpdateSubscription>(new ServerError(-1125, new ErrorInfo(ErrorType.Unauthorized, false, "This listenKey does not exist."))));
            var subscriptions = new[]
            {
                _market.OnBalance(b => onAccountUpdate?.Invoke(new DataEvent<AsterSpotAccountUpdate>(new AsterSpotAccountUpdate
                {
                    EventTime = b.UpdateTime,
                    Balances = [new AsterSpotBalance { Asset = b.Asset, Free = b.Available, Locked = b.Total - b.Available }]
                }, null, SocketUpdateType.Update, b.UpdateTime))),
                _market.OnOrder(o => onOrderUpdate?.Invoke(new DataEvent<AsterSpotOrderUpdate>(new AsterSpotOrderUpdate
                {
                    EventTime = o.UpdateTime,
                    Id = o.Id,
                    Symbol = o.Symbol,
                    Side = AsterMap.Side(o.Side),
                    Type = AsterMap.Type(o.Type),
                    Status = AsterMap.Status(o.Status),
                    Price = o.Price ?? 0,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    StopPrice = o.StopPrice ?? 0,
                    LastPriceFilled = o.LastFill?.Price ?? 0,
                    Fee = o.LastFill?.Fee ?? 0,
                    FeeAsset = o.LastFill?.FeeAsset,
                    UpdateTime = o.UpdateTime
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime)))
            };
            return StandInCall.Subscribed(UpdateSubscription.Combine(subscriptions));
        }
    }
}
