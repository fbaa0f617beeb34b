// Stand-in for Kucoin.Net (not served here): the KuCoin REST and socket clients. The spot API answers from the stand-in exchange
// "Kucoin" market "Spot", the futures API from market "Futures" (quantities in contracts, i.e. lots of the instrument's contract
// size). Records are mapped onto the KuCoin models; socket subscriptions are called back by the stand-in exchange. Stop orders are
// stand-in trigger orders.
using Kucoin.Net.Clients.FuturesApi;
using Kucoin.Net.Clients.SpotApi;
using Kucoin.Net.Enums;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Models;
using Kucoin.Net.Objects.Models.Futures;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Kucoin.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Kucoin.Net.Interfaces.Clients
{
    public interface IKucoinRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        KucoinRestClientSpotApi SpotApi { get; }
        KucoinRestClientFuturesApi FuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IKucoinSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        KucoinSocketClientSpotApi SpotApi { get; }
        KucoinSocketClientFuturesApi FuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace Kucoin.Net.Clients
{
    public class KucoinRestClient : ExchangeRestClient, IKucoinRestClient
    {
        public KucoinRestClient() : this(null, null, null)
        {
        }

        /// <summary>
        /// The HttpClient argument is never read here, whereas Kucoin.Net sends its requests
        /// through it.
        /// </summary>
        public KucoinRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<KucoinRestOptions>? options) : base(loggerFactory, "Kucoin")
        {
            ClientOptions = options?.Value ?? new KucoinRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new KucoinRestClientSpotApi(this);
            FuturesApi = new KucoinRestClientFuturesApi(this);
        }

        public KucoinRestOptions ClientOptions { get; }
        public KucoinRestClientSpotApi SpotApi { get; }
        public KucoinRestClientFuturesApi FuturesApi { get; }
    }

    public class KucoinSocketClient : ExchangeSocketClient, IKucoinSocketClient
    {
        public KucoinSocketClient() : this(null, null)
        {
        }

        public KucoinSocketClient(IOptions<KucoinSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Kucoin")
        {
            ClientOptions = options?.Value ?? new KucoinSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new KucoinSocketClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new KucoinSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public KucoinSocketOptions ClientOptions { get; }
        public KucoinSocketClientSpotApi SpotApi { get; }
        public KucoinSocketClientFuturesApi FuturesApi { get; }
    }

    /// <summary>Maps stand-in exchange records onto the KuCoin models.</summary>
    internal static class KucoinMap
    {
        /// <summary>Raised when a futures symbol's cross-margin leverage is set (symbol, leverage).</summary>
        public static event Action<string, decimal>? LeverageSet;

        public static void OnLeverageSet(string symbol, decimal leverage) => LeverageSet?.Invoke(symbol, leverage);

        public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static bool IsPendingStop(StandInOrder o) => o.StopPrice != null && !o.Triggered && o.IsOpen;

        public static bool IsLimit(StandInOrder o) => o.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit;

        /// <summary>Whether a stop order fires on the way up.</summary>
        public static bool Rises(StandInOrder o) => (o.Type is StandInOrderType.StopMarket or StandInOrderType.StopLimit) == (o.Side == StandInSide.Buy);

        public static ExtendedOrderStatus Extended(StandInOrder o) => o.Status switch
        {
            StandInOrderStatus.New => ExtendedOrderStatus.New,
            StandInOrderStatus.PartiallyFilled => ExtendedOrderStatus.Active,
            _ => ExtendedOrderStatus.Done
        };

        public static KucoinOrderId OrderId(StandInOrder o) => new() { Id = o.Id.ToString(), ClientOrderId = o.ClientOrderId };

        public static KucoinPaginated<T> Page<T>(IReadOnlyList<T> items, int? currentPage, int? pageSize)
        {
            var size = pageSize is > 0 ? pageSize.Value : 50;
            var page = currentPage is > 0 ? currentPage.Value : 1;
            return new KucoinPaginated<T> { CurrentPage = page, PageSize = size, TotalItems = items.Count, Items = items.Skip((page - 1) * size).Take(size).ToArray() };
        }

        public static T Kline<T>(StandInKline k) where T : KucoinKline, new() => new()
        {
            OpenTime = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            QuoteVolume = k.QuoteVolume
        };

        public static T Position<T>(StandInPosition p, bool open) where T : KucoinPosition, new() => new()
        {
            Symbol = p.Symbol,
            PositionSide = PositionSide.Both,
            MarginMode = FuturesMarginMode.Cross,
            IsOpen = open,
            CurrentQuantity = p.Quantity,
            AverageEntryPrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealizedPnl = p.UnrealizedPnl,
            RealizedPnl = p.RealizedPnl,
            Leverage = p.Leverage
        };

        public static KucoinFuturesOrder FuturesOrder(StandInOrder o) => new()
        {
            Id = o.Id.ToString(),
            ClientOrderId = o.ClientOrderId,
            Symbol = o.Symbol,
            Side = Side(o.Side),
            Type = o.StopPrice != null ? OrderType.Stop : IsLimit(o) ? OrderType.Limit : OrderType.Market,
            Status = o.IsOpen ? OrderStatus.Active : OrderStatus.Done,
            Price = IsLimit(o) ? o.Price : null,
            AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
            StopPrice = o.StopPrice,
            StopOrderType = o.StopPrice == null ? null : Rises(o) ? StopCondition.Up : StopCondition.Down,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            ReduceOnly = o.ReduceOnly,
            CreateTime = o.CreateTime
        };

        /// <summary>One subscription over several: closing it closes them all, and their connection events are its own.</summary>
        public static UpdateSubscription All(IReadOnlyList<UpdateSubscription> subscriptions)
            => subscriptions.Count == 1 ? subscriptions[0] : UpdateSubscription.Combine([.. subscriptions]);

        public static Task<WebCallResult<T>> Fail<T>(StandInMarket market, string path, string message, ErrorType type = ErrorType.InvalidParameter)
            => StandInCall.Fail<T>(market, path, new ServerError(400100, new ErrorInfo(type, false, message)), HttpMethod.Post);

        public static async Task<WebCallResult> Dataless<T>(Task<WebCallResult<T>> call) => (await call).AsDataless();
    }
}

namespace Kucoin.Net.Clients.SpotApi
{
    /// <summary>
    /// The CancellationToken arguments in this file are never read, so a cancelled token does not
    /// stop a call here, unlike Kucoin.Net.
    /// </summary>
    public class KucoinRestClientSpotApi
    {
        internal KucoinRestClientSpotApi(BaseClient client)
        {
            var market = client.StandIn.Market("Spot");
            ExchangeData = new KucoinRestClientSpotApiExchangeData(market);
            Account = new KucoinRestClientSpotApiAccount(client, market);
            Trading = new KucoinRestClientSpotApiTrading(market);
        }

        public KucoinRestClientSpotApiExchangeData ExchangeData { get; }
        public KucoinRestClientSpotApiAccount Account { get; }
        public KucoinRestClientSpotApiTrading Trading { get; }
    }

    public class KucoinRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal KucoinRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// Gives the local clock, while Kucoin.Net asks KuCoin's server for its time.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/timestamp", DateTime.UtcNow);

        public Task<WebCallResult<KucoinSymbol[]>> GetSymbolsAsync(string? market = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/symbols", _market.Instruments
                .Where(i => market == null || KucoinMap.Same(i.QuoteAsset, market))
                .Select(i => new KucoinSymbol
                {
                    Symbol = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    FeeAsset = i.QuoteAsset,
                    BaseMinQuantity = i.MinQuantity,
                    BaseMaxQuantity = i.MaxQuantity,
                    QuoteMinQuantity = i.MinNotional,
                    BaseIncrement = i.StepSize,
                    QuoteIncrement = i.TickSize,
                    PriceIncrement = i.TickSize,
                    EnableTrading = i.Trading
                }).ToArray());

        public Task<WebCallResult<KucoinTick>> GetTickerAsync(string symbol, CancellationToken ct = default)
        {
            var ticker = _market.Ticker(symbol);
            return ticker == null
                ? KucoinMap.Fail<KucoinTick>(_market, "api/v1/market/orderbook/level1", $"Symbol {symbol} has no price", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/market/orderbook/level1", new KucoinTick
                {
                    Symbol = symbol,
                    LastPrice = ticker.LastPrice,
                    LastQuantity = _market.Trades(symbol, 1).LastOrDefault()?.Quantity,
                    BestBidPrice = ticker.BestBid?.Price,
                    BestAskPrice = ticker.BestAsk?.Price,
                    Timestamp = ticker.Time
                });
        }

        public Task<WebCallResult<Kucoin24HourStat>> Get24HourStatsAsync(string symbol, CancellationToken ct = default)
        {
            var ticker = _market.Ticker(symbol);
            return ticker == null
                ? KucoinMap.Fail<Kucoin24HourStat>(_market, "api/v1/market/stats", $"Symbol {symbol} has no price", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/market/stats", new Kucoin24HourStat
                {
                    Symbol = symbol,
                    LastPrice = ticker.LastPrice,
                    HighPrice = ticker.HighPrice,
                    LowPrice = ticker.LowPrice,
                    Volume = ticker.Volume,
                    QuoteVolume = ticker.QuoteVolume,
                    ChangePrice = ticker.PriceChange,
                    ChangePercentage = ticker.PriceChangePercent
                });
        }

        public Task<WebCallResult<KucoinKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/market/candles", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime)
                .Select(KucoinMap.Kline<KucoinKline>).ToArray());

        public Task<WebCallResult<KucoinTrade[]>> GetTradeHistoryAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/market/histories", _market.Trades(symbol, 100).Select(t => new KucoinTrade
            {
                Sequence = t.Id,
                Price = t.Price,
                Quantity = t.Quantity,
                Side = KucoinMap.Side(t.TakerSide),
                Timestamp = t.Time
            }).ToArray());
    }

    public class KucoinRestClientSpotApiAccount
    {
        private readonly BaseClient _client;
        private readonly StandInMarket _market;

        internal KucoinRestClientSpotApiAccount(BaseClient client, StandInMarket market)
        {
            _client = client;
            _market = market;
        }

        /// <summary>The API key of the client; the stand-in exchange refuses a client without key.</summary>
        public Task<WebCallResult<KucoinApiKeyInfo>> GetApiKeyInfoAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_client.ApiCredentials?.Key)
                ? StandInCall.Fail<KucoinApiKeyInfo>(_market, "api/v1/user/api-key", new ServerError(400003, new ErrorInfo(ErrorType.Unauthorized, false, "KC-API-KEY not exists")))
                : StandInCall.Ok(_market, "api/v1/user/api-key", new KucoinApiKeyInfo { ApiKey = _client.ApiCredentials!.Key! });

        /// <summary>The balances of the trade account (the stand-in spot market's account).</summary>
        public Task<WebCallResult<KucoinAccount[]>> GetAccountsAsync(string? asset = null, AccountType? accountType = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/accounts", accountType is null or AccountType.Trade
                ? _market.Balances.Where(b => asset == null || KucoinMap.Same(b.Asset, asset)).Select(b => new KucoinAccount
                {
                    Asset = b.Asset,
                    Type = AccountType.Trade,
                    Total = b.Total,
                    Available = b.Available,
                    Holds = b.Total - b.Available
                }).ToArray()
                : []);

        /// <summary>The fee rates of a symbol: the stand-in market's fee rate for maker and taker.</summary>
        public Task<WebCallResult<KucoinTradeFee[]>> GetSymbolTradingFeesAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? KucoinMap.Fail<KucoinTradeFee[]>(_market, "api/v1/trade-fees", $"Symbol {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/trade-fees", new[] { new KucoinTradeFee { Symbol = symbol, MakerFeeRate = _market.FeeRate, TakerFeeRate = _market.FeeRate } });
    }

    public class KucoinRestClientSpotApiTrading
    {
        private readonly StandInMarket _market;

        internal KucoinRestClientSpotApiTrading(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>Places an order of <paramref name="quantity"/> base (or, for a market order, <paramref name="quoteQuantity"/> quote).</summary>
        public Task<WebCallResult<KucoinOrderId>> PlaceOrderAsync(string symbol, OrderSide side, NewOrderType type, decimal? quantity = null, decimal? price = null,
            decimal? quoteQuantity = null, TimeInForce? timeInForce = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            // Here a quote amount becomes a base quantity from the last price, floored to the step
            // size: 100 quote at a last price of 30 with step 0.1 gives 3.333…, which is placed as
            // 3.3. Kucoin.Net passes the amount to KuCoin as funds, and the exchange spends it.
            if (quantity == null && quoteQuantity != null)
            {
                var last = _market.LastPrice(symbol);
                if (last is not > 0)
                    return KucoinMap.Fail<KucoinOrderId>(_market, "api/v1/orders", $"No last price for {symbol} to size the order", ErrorType.RejectedOrder);
                var step = _market.Instrument(symbol)?.StepSize ?? 0;
                quantity = quoteQuantity / last.Value;
                if (step > 0)
                    quantity = Math.Floor(quantity.Value / step) * step;
            }
            return StandInCall.From(_market, "api/v1/orders", _market.PlaceOrder(symbol, KucoinMap.Side(side),
                type == NewOrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit, quantity, price, null,
                timeInForce switch
                {
                    TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
                    TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
                    _ => StandInTimeInForce.GoodTillCanceled
                }, clientOrderId: clientOrderId), KucoinMap.OrderId);
        }

        /// <summary>
        /// A one-cancels-the-other sell or buy: a limit at <paramref name="price"/> and a stop at <paramref name="stopPrice"/> (limit at
        /// <paramref name="limitPrice"/>, market when 0). The stand-in exchange keeps the leg the price has not passed yet.
        /// </summary>
        public Task<WebCallResult<KucoinOrderId>> PlaceOcoOrderAsync(string symbol, OrderSide side, decimal quantity, decimal price, decimal stopPrice,
            decimal limitPrice, string? clientOrderId = null, CancellationToken ct = default)
        {
            // Only one order is placed here. With a sell at price 110 and a last price of 100,
            // only a take-profit limit at 110 is placed and stopPrice is dropped. A KuCoin OCO
            // order keeps both legs open and cancels one when the other executes.
            var last = _market.LastPrice(symbol);
            var profitSide = side == OrderSide.Sell ? price >= last : price <= last;
            var result = profitSide
                ? _market.PlaceOrder(symbol, KucoinMap.Side(side), StandInOrderType.TakeProfitLimit, quantity, price, price, clientOrderId: clientOrderId)
                : _market.PlaceOrder(symbol, KucoinMap.Side(side), limitPrice > 0 ? StandInOrderType.StopLimit : StandInOrderType.StopMarket, quantity,
                    limitPrice > 0 ? limitPrice : null, stopPrice, clientOrderId: clientOrderId);
            return StandInCall.From(_market, "api/v3/oco/order", result, KucoinMap.OrderId);
        }

        public Task<WebCallResult<KucoinOrderId>> CancelOrderAsync(string orderId, CancellationToken ct = default)
        {
            var order = _market.OpenOrders().FirstOrDefault(o => o.Id.ToString() == orderId);
            return order == null
                ? KucoinMap.Fail<KucoinOrderId>(_market, "api/v1/orders", $"Order {orderId} does not exist", ErrorType.UnknownOrder)
                : StandInCall.From(_market, "api/v1/orders", _market.CancelOrder(order.Symbol, order.Id), KucoinMap.OrderId, HttpMethod.Delete);
        }

        public Task<WebCallResult<KucoinOrderId[]>> CancelAllOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/orders", _market.CancelAllOrders(symbol).Select(KucoinMap.OrderId).ToArray(), HttpMethod.Delete);

        public Task<WebCallResult<KucoinPaginated<KucoinOrder>>> GetOrdersAsync(string? symbol = null, OrderSide? side = null, OrderStatus? status = null,
            int? currentPage = null, int? pageSize = null, CancellationToken ct = default)
        {
            var orders = (status == OrderStatus.Done ? _market.Orders(symbol).Where(o => !o.IsOpen).ToList() : _market.OpenOrders(symbol))
                .Where(o => side == null || KucoinMap.Side(o.Side) == side)
                .Select(o => new KucoinOrder
                {
                    Id = o.Id.ToString(),
                    ClientOrderId = o.ClientOrderId,
                    Symbol = o.Symbol,
                    Side = KucoinMap.Side(o.Side),
                    Type = KucoinMap.IsLimit(o) ? OrderType.Limit : OrderType.Market,
                    Price = o.Price,
                    StopPrice = o.StopPrice,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    IsActive = o.IsOpen,
                    CreateTime = o.CreateTime
                }).ToList();
            return StandInCall.Ok(_market, "api/v1/orders", KucoinMap.Page(orders, currentPage, pageSize));
        }

        public Task<WebCallResult<KucoinPaginated<KucoinUserTrade>>> GetUserTradesAsync(string? symbol = null, OrderSide? side = null, OrderType? type = null,
            DateTime? startTime = null, DateTime? endTime = null, string? orderId = null, TradeType? tradeType = null, int? currentPage = null,
            int? pageSize = null, CancellationToken ct = default)
        {
            var fills = _market.Fills(symbol, long.TryParse(orderId, out var id) ? id : null)
                .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime))
                .Where(f => side == null || KucoinMap.Side(f.Side) == side)
                .Reverse()
                .Select(f => new KucoinUserTrade
                {
                    Id = f.Id.ToString(),
                    OrderId = f.OrderId.ToString(),
                    Symbol = f.Symbol,
                    Side = KucoinMap.Side(f.Side),
                    Price = f.Price,
                    Quantity = f.Quantity,
                    Fee = f.Fee,
                    FeeAsset = f.FeeAsset,
                    Timestamp = f.Time
                }).ToList();
            return StandInCall.Ok(_market, "api/v1/fills", KucoinMap.Page(fills, currentPage, pageSize));
        }
    }

    public class KucoinSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal KucoinSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToSnapshotUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamSnapshot>> onData,
            CancellationToken ct = default)
            => SubscribeToSnapshotUpdatesAsync([symbol], onData, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToSnapshotUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<KucoinStreamSnapshot>> onData,
            CancellationToken ct = default)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(_market.OnTicker(wanted.Count == 1 ? wanted.First() : null, t =>
            {
                if (wanted.Contains(t.Symbol))
                    onData(new DataEvent<KucoinStreamSnapshot>(new KucoinStreamSnapshot
                    {
                        Symbol = t.Symbol,
                        LastPrice = t.LastPrice,
                        MarketChange24h = new KucoinStreamMarketChange
                        {
                            ChangePrice = t.PriceChange,
                            ChangeRate = t.PriceChangePercent,
                            Volume = t.Volume,
                            VolumeValue = t.QuoteVolume
                        }
                    }, t.Symbol, SocketUpdateType.Update, t.Time));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamMatch>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onData(new DataEvent<KucoinStreamMatch>(new KucoinStreamMatch
            {
                Sequence = t.Id,
                Symbol = t.Symbol,
                Price = t.Price,
                Quantity = t.Quantity,
                Side = KucoinMap.Side(t.TakerSide),
                Timestamp = t.Time
            }, t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<KucoinStreamCandle>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => onData(new DataEvent<KucoinStreamCandle>(
                new KucoinStreamCandle { Symbol = symbol, Candles = KucoinMap.Kline<KucoinKline>(k) }, symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(Action<DataEvent<KucoinBalanceUpdate>> onBalanceChange, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnBalance(b => onBalanceChange(new DataEvent<KucoinBalanceUpdate>(new KucoinBalanceUpdate
            {
                Asset = b.Asset,
                Total = b.Total,
                Available = b.Available,
                Hold = b.Total - b.Available,
                Timestamp = b.UpdateTime
            }, null, SocketUpdateType.Update, b.UpdateTime))));

        /// <summary>
        /// Updates of the account's spot orders: a placed order (<paramref name="onNewOrder"/>), each change (<paramref name="onOrderData"/>)
        /// and each fill (<paramref name="onTradeData"/>).
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(Action<DataEvent<KucoinStreamOrderNewUpdate>>? onNewOrder = null,
            Action<DataEvent<KucoinStreamOrderUpdate>>? onOrderData = null, Action<DataEvent<KucoinStreamOrderMatchUpdate>>? onTradeData = null,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (KucoinMap.IsPendingStop(o) || o.StopPrice != null && !o.Triggered && o.Status == StandInOrderStatus.Canceled)
                    return;
                var type = KucoinMap.IsLimit(o) ? OrderType.Limit : OrderType.Market;
                if (o.Status == StandInOrderStatus.New && o.QuantityFilled == 0)
                {
                    onNewOrder?.Invoke(new DataEvent<KucoinStreamOrderNewUpdate>(new KucoinStreamOrderNewUpdate
                    {
                        OrderId = o.Id.ToString(),
                        Symbol = o.Symbol,
                        Side = KucoinMap.Side(o.Side),
                        OrderType = type,
                        Status = ExtendedOrderStatus.New,
                        Price = o.Price ?? 0,
                        OriginalQuantity = o.Quantity,
                        Timestamp = o.UpdateTime
                    }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                    return;
                }
                if (o.LastFill != null)
                    onTradeData?.Invoke(new DataEvent<KucoinStreamOrderMatchUpdate>(new KucoinStreamOrderMatchUpdate
                    {
                        OrderId = o.Id.ToString(),
                        Symbol = o.Symbol,
                        MatchPrice = o.LastFill.Price,
                        MatchQuantity = o.LastFill.Quantity,
                        FeeType = type == OrderType.Limit ? FeeType.Maker : FeeType.Taker,
                        Timestamp = o.LastFill.Time
                    }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                onOrderData?.Invoke(new DataEvent<KucoinStreamOrderUpdate>(new KucoinStreamOrderUpdate
                {
                    OrderId = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = KucoinMap.Side(o.Side),
                    OrderType = type,
                    Status = KucoinMap.Extended(o),
                    Price = o.QuantityFilled > 0 ? o.AveragePrice : o.Price ?? 0,
                    Quantity = o.Quantity - o.QuantityFilled,
                    OriginalQuantity = o.Quantity,
                    OriginalValue = o.Quantity * (o.Price ?? o.AveragePrice),
                    QuantityFilled = o.QuantityFilled,
                    Timestamp = o.UpdateTime
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
    }
}

namespace Kucoin.Net.Clients.FuturesApi
{
    public class KucoinRestClientFuturesApi
    {
        internal KucoinRestClientFuturesApi(BaseClient client)
        {
            var market = client.StandIn.Market("Futures");
            ExchangeData = new KucoinRestClientFuturesApiExchangeData(market);
            Account = new KucoinRestClientFuturesApiAccount(market);
            Trading = new KucoinRestClientFuturesApiTrading(market);
        }

        public KucoinRestClientFuturesApiExchangeData ExchangeData { get; }
        public KucoinRestClientFuturesApiAccount Account { get; }
        public KucoinRestClientFuturesApiTrading Trading { get; }
    }

    public class KucoinRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal KucoinRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/timestamp", DateTime.UtcNow);

        public Task<WebCallResult<KucoinContract[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contracts/active", _market.Instruments.Select(Contract).ToArray());

        public Task<WebCallResult<KucoinContract>> GetContractAsync(string symbol, CancellationToken ct = default)
        {
            var instrument = _market.Instrument(symbol);
            return instrument == null
                ? KucoinMap.Fail<KucoinContract>(_market, "api/v1/contracts", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/contracts", Contract(instrument));
        }

        public Task<WebCallResult<KucoinFuturesKline[]>> GetKlinesAsync(string symbol, FuturesKlineInterval interval, DateTime? startTime = null,
            DateTime? endTime = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/kline/query", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime)
                .Select(KucoinMap.Kline<KucoinFuturesKline>).ToArray());

        public Task<WebCallResult<KucoinFuturesTrade[]>> GetTradeHistoryAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/trade/history", _market.Trades(symbol, 100).Select(t => new KucoinFuturesTrade
            {
                Sequence = t.Id,
                Price = t.Price,
                Quantity = t.Quantity,
                Side = KucoinMap.Side(t.TakerSide),
                Timestamp = t.Time
            }).ToArray());

        /// <summary>The stand-in exchange's mark price is its last price; the funding is what was fed for the contract.</summary>
        private KucoinContract Contract(StandInInstrument i)
        {
            var ticker = _market.Ticker(i.Symbol);
            return new KucoinContract
            {
                Symbol = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                Multiplier = i.ContractSize,
                LotSize = i.StepSize,
                TickSize = i.TickSize,
                MaxLeverage = i.MaxLeverage,
                MarkPrice = ticker?.LastPrice,
                LastTradePrice = ticker?.LastPrice,
                Volume24H = ticker?.Volume ?? 0,
                PriceChangePercentage = ticker?.PriceChangePercent ?? 0,
                FundingFeeRate = _market.Funding(i.Symbol)?.Rate,
                NextFundingRateTime = _market.Funding(i.Symbol)?.NextFundingTime
            };
        }
    }

    public class KucoinRestClientFuturesApiAccount
    {
        private readonly StandInMarket _market;

        internal KucoinRestClientFuturesApiAccount(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The futures account in one margin asset (USDT when none is given).</summary>
        public Task<WebCallResult<KucoinAccountOverview>> GetAccountOverviewAsync(string? asset = null, CancellationToken ct = default)
        {
            var balance = _market.Balance(asset ?? "USDT");
            var unrealized = _market.Positions().Where(p => KucoinMap.Same(p.MarginAsset, balance.Asset)).Sum(p => p.UnrealizedPnl);
            return StandInCall.Ok(_market, "api/v1/account-overview", new KucoinAccountOverview
            {
                Asset = balance.Asset,
                AccountEquity = balance.Total + unrealized,
                AvailableBalance = balance.Available,
                UnrealizedPnl = unrealized,
                MarginBalance = balance.Total
            });
        }

        public Task<WebCallResult<KucoinPosition[]>> GetPositionsAsync(string? asset = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/positions", _market.Positions()
                .Where(p => asset == null || KucoinMap.Same(p.MarginAsset, asset))
                .Select(p => KucoinMap.Position<KucoinPosition>(p, true)).ToArray());

        /// <summary>The stand-in exchange margins every position across the account (cross); isolated margin is refused.</summary>
        public Task<WebCallResult<KucoinMarginMode>> GetMarginModeAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? KucoinMap.Fail<KucoinMarginMode>(_market, "api/v2/position/getMarginMode", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v2/position/getMarginMode", new KucoinMarginMode { Symbol = symbol, MarginMode = FuturesMarginMode.Cross });

        public Task<WebCallResult<KucoinMarginMode>> SetMarginModeAsync(string symbol, FuturesMarginMode marginMode, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? KucoinMap.Fail<KucoinMarginMode>(_market, "api/v2/position/changeMarginMode", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : marginMode != FuturesMarginMode.Cross
                    ? KucoinMap.Fail<KucoinMarginMode>(_market, "api/v2/position/changeMarginMode", "The stand-in exchange has cross margin only")
                    : StandInCall.Ok(_market, "api/v2/position/changeMarginMode", new KucoinMarginMode { Symbol = symbol, MarginMode = marginMode }, HttpMethod.Post);

        public Task<WebCallResult<KucoinLeverage>> GetCrossMarginLeverageAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? KucoinMap.Fail<KucoinLeverage>(_market, "api/v2/getCrossUserLeverage", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v2/getCrossUserLeverage", new KucoinLeverage { Symbol = symbol, Leverage = _market.Leverage(symbol) });

        public Task<WebCallResult> SetCrossMarginLeverageAsync(string symbol, decimal leverage, CancellationToken ct = default)
        {
            // The leverage is cut to a whole number here, so 2.5 is set as 2. Kucoin.Net sends the
            // value as given.
            var result = _market.SetLeverage(symbol, (int)leverage);
            if (result.Success)
                KucoinMap.OnLeverageSet(symbol, result.Data);
            return KucoinMap.Dataless(StandInCall.From(_market, "api/v2/changeCrossUserLeverage", result, l => l, HttpMethod.Post));
        }
    }

    public class KucoinRestClientFuturesApiTrading
    {
        private readonly StandInMarket _market;

        internal KucoinRestClientFuturesApiTrading(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// Places a futures order of <paramref name="quantity"/> contracts, or of <paramref name="quantityInBaseAsset"/> base or
        /// <paramref name="quantityInQuoteAsset"/> quote turned into contracts; with <paramref name="stopType"/> it waits for the price to
        /// rise (Up) or fall (Down) to <paramref name="stopPrice"/>. A close order closes the whole position.
        /// </summary>
        public Task<WebCallResult<KucoinOrderId>> PlaceOrderAsync(string symbol, OrderSide side, NewOrderType type, decimal leverage, int? quantity = null,
            decimal? price = null, TimeInForce? timeInForce = null, bool? postOnly = null, bool? hidden = null, bool? iceberg = null,
            decimal? visibleSize = null, string? remark = null, StopType? stopType = null, StopPriceType? stopPriceType = null, decimal? stopPrice = null,
            bool? reduceOnly = null, bool? closeOrder = null, bool? forceHold = null, string? clientOrderId = null, string? selfTradePrevention = null,
            FuturesMarginMode? marginMode = null, decimal? quantityInBaseAsset = null, decimal? quantityInQuoteAsset = null, CancellationToken ct = default)
        {
            // Here leverage, hidden, iceberg, visibleSize, remark, stopPriceType, forceHold and
            // selfTradePrevention are never read, and a FillOrKill time in force is placed as
            // good-till-cancelled. Kucoin.Net sends all of these to KuCoin.
            const string path = "api/v1/orders";
            var instrument = _market.Instrument(symbol);
            if (instrument == null)
                return KucoinMap.Fail<KucoinOrderId>(_market, path, $"Contract {symbol} does not exist", ErrorType.UnknownSymbol);
            if (marginMode == FuturesMarginMode.Isolated)
                return KucoinMap.Fail<KucoinOrderId>(_market, path, "The stand-in exchange has cross margin only");
            var size = instrument.ContractSize > 0 ? instrument.ContractSize : 1m;
            decimal? contracts = quantity;
            if (contracts == null && quantityInBaseAsset != null)
                contracts = quantityInBaseAsset / size;
            if (contracts == null && quantityInQuoteAsset != null)
            {
                var reference = price ?? _market.LastPrice(symbol);
                if (reference is not > 0)
                    return KucoinMap.Fail<KucoinOrderId>(_market, path, $"No price for {symbol} to size the order", ErrorType.RejectedOrder);
                contracts = quantityInQuoteAsset / (reference.Value * size);
            }
            if (contracts != null && instrument.StepSize > 0)
                contracts = Math.Floor(contracts.Value / instrument.StepSize) * instrument.StepSize;

            var limit = type == NewOrderType.Limit;
            var standInType = limit ? StandInOrderType.Limit : StandInOrderType.Market;
            if (stopType != null)
            {
                var stop = (stopType == StopType.Up) == (side == OrderSide.Buy);
                standInType = (stop, limit) switch
                {
                    (true, false) => StandInOrderType.StopMarket,
                    (true, true) => StandInOrderType.StopLimit,
                    (false, false) => StandInOrderType.TakeProfitMarket,
                    _ => StandInOrderType.TakeProfitLimit
                };
            }
            return StandInCall.From(_market, stopType == null ? path : "api/v1/st-orders", _market.PlaceOrder(symbol, KucoinMap.Side(side), standInType,
                contracts ?? 0, limit ? price : null, stopType == null ? null : stopPrice,
                timeInForce == TimeInForce.ImmediateOrCancel ? StandInTimeInForce.ImmediateOrCancel
                    : postOnly == true ? StandInTimeInForce.PostOnly : StandInTimeInForce.GoodTillCanceled,
                reduceOnly == true || closeOrder == true, closeOrder == true, clientOrderId: clientOrderId), KucoinMap.OrderId);
        }

        public Task<WebCallResult<KucoinOrderId>> CancelOrderAsync(string orderId, CancellationToken ct = default)
        {
            var order = _market.OpenOrders().FirstOrDefault(o => o.Id.ToString() == orderId);
            return order == null
                ? KucoinMap.Fail<KucoinOrderId>(_market, "api/v1/orders", $"Order {orderId} does not exist", ErrorType.UnknownOrder)
                : StandInCall.From(_market, "api/v1/orders", _market.CancelOrder(order.Symbol, order.Id), KucoinMap.OrderId, HttpMethod.Delete);
        }

        /// <summary>Cancels the open orders (not the waiting stop orders) of a symbol, or of every symbol.</summary>
        public Task<WebCallResult<KucoinOrderId[]>> CancelAllOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/orders", _market.OpenOrders(symbol).Where(o => !KucoinMap.IsPendingStop(o))
                .Select(o => _market.CancelOrder(o.Symbol, o.Id)).Where(r => r.Success).Select(r => KucoinMap.OrderId(r.Data)).ToArray(), HttpMethod.Delete);

        /// <summary>Cancels the waiting stop orders of a symbol, or of every symbol.</summary>
        public Task<WebCallResult<KucoinOrderId[]>> CancelAllStopOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/stopOrders", _market.OpenOrders(symbol).Where(KucoinMap.IsPendingStop)
                .Select(o => _market.CancelOrder(o.Symbol, o.Id)).Where(r => r.Success).Select(r => KucoinMap.OrderId(r.Data)).ToArray(), HttpMethod.Delete);

        public Task<WebCallResult<KucoinFuturesOrder>> GetOrderAsync(string orderId, CancellationToken ct = default)
        {
            var order = _market.Orders().LastOrDefault(o => o.Id.ToString() == orderId);
            return order == null
                ? KucoinMap.Fail<KucoinFuturesOrder>(_market, "api/v1/orders", $"Order {orderId} does not exist", ErrorType.UnknownOrder)
                : StandInCall.Ok(_market, "api/v1/orders", KucoinMap.FuturesOrder(order));
        }

        public Task<WebCallResult<KucoinPaginated<KucoinFuturesOrder>>> GetOrdersAsync(string? symbol = null, OrderStatus? status = null, int? currentPage = null,
            int? pageSize = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/orders", KucoinMap.Page(
                (status == OrderStatus.Done ? _market.Orders(symbol).Where(o => !o.IsOpen).ToList() : _market.OpenOrders(symbol))
                    .Where(o => !KucoinMap.IsPendingStop(o)).Select(KucoinMap.FuturesOrder).ToList(), currentPage, pageSize));

        public Task<WebCallResult<KucoinPaginated<KucoinFuturesOrder>>> GetUntriggeredStopOrdersAsync(string? symbol = null, int? currentPage = null,
            int? pageSize = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/stopOrders", KucoinMap.Page(
                _market.OpenOrders(symbol).Where(KucoinMap.IsPendingStop).Select(KucoinMap.FuturesOrder).ToList(), currentPage, pageSize));
    }

    public class KucoinSocketClientFuturesApi
    {
        private readonly StandInMarket _market;

        internal KucoinSocketClientFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeTo24HTickerUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamTransactionStatisticsUpdate>> onData,
            CancellationToken ct = default)
            => SubscribeTo24HourSnapshotUpdatesAsync([symbol], onData, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeTo24HourSnapshotUpdatesAsync(IEnumerable<string> symbols,
            Action<DataEvent<KucoinStreamTransactionStatisticsUpdate>> onData, CancellationToken ct = default)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(_market.OnTicker(wanted.Count == 1 ? wanted.First() : null, t =>
            {
                if (wanted.Contains(t.Symbol))
                    onData(new DataEvent<KucoinStreamTransactionStatisticsUpdate>(new KucoinStreamTransactionStatisticsUpdate
                    {
                        Symbol = t.Symbol,
                        LastPrice = t.LastPrice,
                        Volume = t.Volume,
                        Turnover = t.QuoteVolume,
                        PriceChangePercentage = t.PriceChangePercent,
                        Timestamp = t.Time
                    }, t.Symbol, SocketUpdateType.Update, t.Time));
            }));
        }

        /// <summary>Mark/index price updates (the stand-in exchange's last price; it has no index) and the funding rates fed for the contract.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToSymbolUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamFuturesMarkIndexPrice>> onMarkIndexPriceUpdate,
            Action<DataEvent<KucoinStreamFuturesFundingRate>>? onFundingRateUpdate = null, CancellationToken ct = default)
            => StandInCall.Subscribed(UpdateSubscription.Combine(_market.OnTicker(symbol, t => onMarkIndexPriceUpdate(new DataEvent<KucoinStreamFuturesMarkIndexPrice>(
                new KucoinStreamFuturesMarkIndexPrice { Symbol = t.Symbol, MarkPrice = t.LastPrice, Timestamp = t.Time }, t.Symbol, SocketUpdateType.Update, t.Time))),
                _market.OnFunding(symbol, f => onFundingRateUpdate?.Invoke(new DataEvent<KucoinStreamFuturesFundingRate>(
                    new KucoinStreamFuturesFundingRate { Symbol = f.Symbol, FundingRate = f.Rate }, f.Symbol, SocketUpdateType.Update, DateTime.UtcNow)))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<KucoinStreamFuturesMatch>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onData(new DataEvent<KucoinStreamFuturesMatch>(new KucoinStreamFuturesMatch
            {
                Sequence = t.Id,
                Symbol = t.Symbol,
                Price = t.Price,
                Quantity = t.Quantity,
                Side = KucoinMap.Side(t.TakerSide),
                Timestamp = t.Time
            }, t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, FuturesKlineInterval interval, Action<DataEvent<KucoinStreamFuturesKline>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => onData(new DataEvent<KucoinStreamFuturesKline>(
                new KucoinStreamFuturesKline
                {
                    Symbol = symbol,
                    OpenTime = k.OpenTime,
                    OpenPrice = k.OpenPrice,
                    HighPrice = k.HighPrice,
                    LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice,
                    Volume = k.Volume
                }, symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        /// <summary>
        /// Balance changes of the futures account (<paramref name="onBalanceUpdate"/>); the stand-in exchange has no separate order
        /// margin, withdrawable or available-balance events, so the first three callbacks are not called.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(Action<DataEvent<KucoinStreamOrderMarginUpdate>>? onOrderMarginUpdate,
            Action<DataEvent<KucoinStreamWithdrawableUpdate>>? onWithdrawableUpdate, Action<DataEvent<KucoinStreamAvailableBalanceUpdate>>? onAvailableBalanceUpdate,
            Action<DataEvent<KucoinStreamFuturesBalanceUpdate>>? onBalanceUpdate, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnBalance(b => onBalanceUpdate?.Invoke(new DataEvent<KucoinStreamFuturesBalanceUpdate>(new KucoinStreamFuturesBalanceUpdate
            {
                Asset = b.Asset,
                AvailableBalance = b.Available,
                HoldBalance = b.Total - b.Available,
                CrossUnrealizedPnl = _market.Positions().Where(p => KucoinMap.Same(p.MarginAsset, b.Asset)).Sum(p => p.UnrealizedPnl),
                Timestamp = b.UpdateTime
            }, null, SocketUpdateType.Update, b.UpdateTime))));

        /// <summary>Updates of the account's futures orders (stop orders once triggered), of one symbol or all.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(string? symbol, Action<DataEvent<KucoinStreamFuturesOrderUpdate>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (symbol != null && !KucoinMap.Same(symbol, o.Symbol) || KucoinMap.IsPendingStop(o)
                    || o.StopPrice != null && !o.Triggered && o.Status == StandInOrderStatus.Canceled)
                    return;
                onData(new DataEvent<KucoinStreamFuturesOrderUpdate>(new KucoinStreamFuturesOrderUpdate
                {
                    OrderId = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = KucoinMap.Side(o.Side),
                    OrderType = KucoinMap.IsLimit(o) ? OrderType.Limit : OrderType.Market,
                    Status = KucoinMap.Extended(o),
                    Price = KucoinMap.IsLimit(o) ? o.Price : null,
                    MatchPrice = o.LastFill?.Price,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    FeeType = o.LastFill == null ? null : KucoinMap.IsLimit(o) ? FeeType.Maker : FeeType.Taker,
                    Timestamp = o.UpdateTime
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        /// <summary>Updates of the account's stop orders: open, triggered, cancelled.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToStopOrderUpdatesAsync(Action<DataEvent<KucoinStreamFuturesStopOrderUpdate>> onData,
            CancellationToken ct = default)
        {
            var executed = new HashSet<long>();
            return StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (o.StopPrice == null)
                    return;
                var fired = o.Triggered || o.Status is StandInOrderStatus.Filled or StandInOrderStatus.PartiallyFilled;
                StopOrderEvent type;
                lock (executed)
                {
                    if (fired && !executed.Add(o.Id))
                        return;
                    type = fired ? StopOrderEvent.Triggered
                        : o.IsOpen ? StopOrderEvent.Open
                        : o.Status == StandInOrderStatus.Rejected ? StopOrderEvent.TriggerFailed
                        : StopOrderEvent.Canceled;
                }
                onData(new DataEvent<KucoinStreamFuturesStopOrderUpdate>(new KucoinStreamFuturesStopOrderUpdate
                {
                    Id = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Type = type,
                    OrderSide = KucoinMap.Side(o.Side),
                    OrderType = KucoinMap.IsLimit(o) ? OrderType.Limit : OrderType.Market,
                    OrderPrice = KucoinMap.IsLimit(o) ? o.Price : null,
                    Quantity = o.Quantity,
                    Stop = KucoinMap.Rises(o) ? StopCondition.Up : StopCondition.Down,
                    StopPrice = o.StopPrice.Value,
                    Error = type == StopOrderEvent.TriggerFailed ? o.RejectReason : null,
                    Timestamp = o.UpdateTime
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        /// <summary>
        /// Position changes (a closed position comes with IsOpen false); the stand-in exchange keeps no separate mark price, funding or
        /// risk limit events, so the other callbacks are not called.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(Action<DataEvent<KucoinPositionUpdate>> onPositionUpdate,
            Action<DataEvent<KucoinStreamFuturesMarkIndexPrice>>? onMarkPriceUpdate = null,
            Action<DataEvent<KucoinPositionFundingSettlementUpdate>>? onFundingSettlementUpdate = null,
            Action<DataEvent<KucoinPositionRiskAdjustUpdate>>? onRiskAdjustUpdate = null, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnPosition(p => onPositionUpdate(new DataEvent<KucoinPositionUpdate>(
                KucoinMap.Position<KucoinPositionUpdate>(p, p.Quantity != 0), p.Symbol, SocketUpdateType.Update, p.UpdateTime))));

        /// <summary>The cross-margin leverage of symbols as it is set.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToCrossMarginLeverageUpdatesAsync(Action<DataEvent<Dictionary<string, KucoinLeverageUpdate>>> onData,
            CancellationToken ct = default)
        {
            // Only leverage set through SetCrossMarginLeverageAsync in this process is reported.
            // The event is static, so a change made by any client reaches every subscriber, while
            // KuCoin pushes the account's changes from its server.
            void OnSet(string symbol, decimal leverage)
                => onData(new DataEvent<Dictionary<string, KucoinLeverageUpdate>>(new Dictionary<string, KucoinLeverageUpdate>
                {
                    [symbol] = new KucoinLeverageUpdate { Leverage = leverage }
                }, symbol, SocketUpdateType.Update, DateTime.UtcNow));
            KucoinMap.LeverageSet += OnSet;
            return StandInCall.Subscribed(new UpdateSubscription(() => KucoinMap.LeverageSet -= OnSet));
        }
    }
}
