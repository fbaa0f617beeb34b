// Stand-in for GateIo.Net (not served here): the Gate.io REST and socket clients. The spot API answers from the stand-in exchange
// "GateIo" market "Spot"; the perpetual-futures API from one market per settle asset ("PerpetualUSDT", "PerpetualBTC", ...), where
// quantities are contracts (as in the stand-in exchange), negative for a sell. Records are mapped onto the Gate.io models;
// socket subscriptions are called back by the stand-in exchange. Trigger orders are stand-in trigger orders.
using GateIo.Net.Clients.PerpetualFuturesApi;
using GateIo.Net.Clients.SpotApi;
using GateIo.Net.Clients.UnifiedApi;
using GateIo.Net.Enums;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Models;
using GateIo.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GateIo.Net.Interfaces.Clients
{
    public interface IGateIoRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        GateIoRestClientSpotApi SpotApi { get; }
        GateIoRestClientPerpetualFuturesApi PerpetualFuturesApi { get; }
        GateIoRestClientUnifiedApi UnifiedApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IGateIoSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        GateIoSocketClientSpotApi SpotApi { get; }
        GateIoSocketClientPerpetualFuturesApi PerpetualFuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace GateIo.Net.Clients
{
    public class GateIoRestClient : ExchangeRestClient, IGateIoRestClient
    {
        public GateIoRestClient() : this(null, null, null)
        {
        }

        /// <summary>
        /// The httpClient argument is ignored here. The real client sends its requests through it.
        /// </summary>
        public GateIoRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<GateIoRestOptions>? options) : base(loggerFactory, "GateIo")
        {
            ClientOptions = options?.Value ?? new GateIoRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new GateIoRestClientSpotApi(this);
            PerpetualFuturesApi = new GateIoRestClientPerpetualFuturesApi(this);
            UnifiedApi = new GateIoRestClientUnifiedApi(this);
        }

        public GateIoRestOptions ClientOptions { get; }
        public GateIoRestClientSpotApi SpotApi { get; }
        public GateIoRestClientPerpetualFuturesApi PerpetualFuturesApi { get; }
        public GateIoRestClientUnifiedApi UnifiedApi { get; }
    }

    public class GateIoSocketClient : ExchangeSocketClient, IGateIoSocketClient
    {
        public GateIoSocketClient() : this(null, null)
        {
        }

        public GateIoSocketClient(IOptions<GateIoSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "GateIo")
        {
            ClientOptions = options?.Value ?? new GateIoSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new GateIoSocketClientSpotApi(StandIn.Market("Spot"));
            PerpetualFuturesApi = new GateIoSocketClientPerpetualFuturesApi(StandIn);
        }

        public GateIoSocketOptions ClientOptions { get; }
        public GateIoSocketClientSpotApi SpotApi { get; }
        public GateIoSocketClientPerpetualFuturesApi PerpetualFuturesApi { get; }
    }
}

namespace GateIo.Net.Clients.SpotApi
{
    public class GateIoRestClientSpotApi
    {
        internal GateIoRestClientSpotApi(BaseClient client)
        {
            var market = client.StandIn.Market("Spot");
            ExchangeData = new GateIoRestClientSpotApiExchangeData(market);
            Account = new GateIoRestClientSpotApiAccount(client, market);
            Trading = new GateIoRestClientSpotApiTrading(market);
        }

        public GateIoRestClientSpotApiExchangeData ExchangeData { get; }
        public GateIoRestClientSpotApiAccount Account { get; }
        public GateIoRestClientSpotApiTrading Trading { get; }
    }

    public class GateIoRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal GateIoRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// No call in these stubs reads its cancellation token. The real client passes it on with
        /// each request.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/time", DateTime.UtcNow);

        public Task<WebCallResult<GateIoSymbol[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/currency_pairs", _market.Instruments.Select(i => new GateIoSymbol
            {
                Name = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                MinBaseQuantity = i.MinQuantity,
                MaxBaseQuantity = i.MaxQuantity > 0 ? i.MaxQuantity : null,
                MinQuoteQuantity = i.MinNotional,
                PricePrecision = i.PricePrecision,
                QuantityPrecision = i.QuantityPrecision,
                TradeStatus = i.Trading ? SymbolStatus.Tradable : SymbolStatus.Untradable
            }).ToArray());

        public Task<WebCallResult<GateIoTicker[]>> GetTickersAsync(string? symbol = null, CancellationToken ct = default)
        {
            var tickers = symbol == null ? _market.Tickers() : new[] { _market.Ticker(symbol) }.OfType<StandInTicker>().ToList();
            return StandInCall.Ok(_market, "api/v4/spot/tickers", tickers.Select(t => new GateIoTicker
            {
                Symbol = t.Symbol,
                LastPrice = t.LastPrice,
                HighPrice = t.HighPrice,
                LowPrice = t.LowPrice,
                BaseVolume = t.Volume,
                QuoteVolume = t.QuoteVolume,
                ChangePercentage24h = t.PriceChangePercent,
                BestBidPrice = t.BestBid?.Price,
                BestAskPrice = t.BestAsk?.Price
            }).ToArray());
        }

        public Task<WebCallResult<GateIoKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/candlesticks", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Select(k => GateMap.Kline<GateIoKline>(k)).ToArray());

        /// <summary>The latest trades (at most <paramref name="limit"/>) between <paramref name="from"/> and <paramref name="to"/>.</summary>
        public Task<WebCallResult<GateIoTrade[]>> GetTradesAsync(string symbol, int? limit = null, string? lastId = null, bool? reverse = null,
            DateTime? from = null, DateTime? to = null, int? page = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/trades", _market.Trades(symbol, limit, from, to)
                .Where(t => lastId == null || !long.TryParse(lastId, out var last) || (reverse == true ? t.Id < last : t.Id > last))
                .Select(t => new GateIoTrade
                {
                    Id = t.Id,
                    Symbol = t.Symbol,
                    CreateTime = t.Time,
                    Side = t.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                    Price = t.Price,
                    Quantity = t.Quantity
                }).ToArray());
    }

    public class GateIoRestClientSpotApiAccount
    {
        private readonly BaseClient _client;
        private readonly StandInMarket _market;

        internal GateIoRestClientSpotApiAccount(BaseClient client, StandInMarket market)
        {
            _client = client;
            _market = market;
        }

        public Task<WebCallResult<GateIoBalance[]>> GetBalancesAsync(string? asset = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/accounts", _market.Balances
                .Where(b => asset == null || GateMap.Same(b.Asset, asset))
                .Select(b => new GateIoBalance { Asset = b.Asset, Available = b.Available, Locked = b.Total - b.Available }).ToArray());

        /// <summary>The spot balances (the same as <see cref="GetBalancesAsync"/> for every asset).</summary>
        public Task<WebCallResult<GateIoBalance[]>> GetAccountBalancesAsync(CancellationToken ct = default) => GetBalancesAsync(null, ct);

        /// <summary>The account of the API key; the stand-in exchange has one account (user id 1) and refuses a client without key.</summary>
        public Task<WebCallResult<GateIoAccountInfo>> GetAccountInfoAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_client.ApiCredentials?.Key)
                ? StandInCall.Fail<GateIoAccountInfo>(_market, "api/v4/account/detail", new ServerError("INVALID_KEY", new ErrorInfo(ErrorType.Unauthorized, false, "Invalid key provided")))
                : StandInCall.Ok(_market, "api/v4/account/detail", new GateIoAccountInfo { UserId = GateMap.UserId });
    }

    public class GateIoRestClientSpotApiTrading
    {
        private readonly StandInMarket _market;

        internal GateIoRestClientSpotApiTrading(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<GateIoOrder>> PlaceOrderAsync(string symbol, OrderSide side, NewOrderType type, decimal quantity, decimal? price = null,
            TimeInForce? timeInForce = null, string? text = null, SpotAccountType? accountType = null, CancellationToken ct = default)
        {
            var standInType = type is NewOrderType.Market or NewOrderType.StopMarket ? StandInOrderType.Market : StandInOrderType.Limit;
            var result = _market.PlaceOrder(symbol, side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell, standInType, quantity, price, null,
                GateMap.TimeInForce(timeInForce), clientOrderId: text);
            return StandInCall.From(_market, "api/v4/spot/orders", result, GateMap.SpotOrder);
        }

        public Task<WebCallResult<GateIoOrder>> CancelOrderAsync(string symbol, long orderId, CancellationToken ct = default)
            => StandInCall.From(_market, "api/v4/spot/orders", _market.CancelOrder(symbol, orderId), GateMap.SpotOrder, HttpMethod.Delete);

        /// <summary>Open spot orders of every symbol (trigger orders waiting for their price are not orders yet).</summary>
        public Task<WebCallResult<GateIoOrder[]>> GetOpenOrdersAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v4/spot/open_orders", _market.OpenOrders().Where(o => !GateMap.IsPendingTrigger(o)).Select(GateMap.SpotOrder).ToArray());

        public Task<WebCallResult<GateIoUserTrade[]>> GetUserTradesAsync(string? symbol = null, long? orderId = null, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var fills = _market.Fills(symbol, orderId).Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime)).ToList();
            if (limit is > 0)
                fills = fills.TakeLast(limit.Value).ToList();
            return StandInCall.Ok(_market, "api/v4/spot/my_trades", fills.Select(f => new GateIoUserTrade
            {
                Id = f.Id,
                Symbol = f.Symbol,
                OrderId = f.OrderId,
                Side = f.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                Price = f.Price,
                Quantity = f.Quantity,
                Fee = f.Fee,
                FeeAsset = f.FeeAsset,
                CreateTime = f.Time
            }).ToArray());
        }
    }

    public class GateIoSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal GateIoSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<GateIoTickerUpdate>> onMessage,
            CancellationToken ct = default)
            => SubscribeToTickerUpdatesAsync([symbol], onMessage, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<GateIoTickerUpdate>> onMessage,
            CancellationToken ct = default)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(_market.OnTicker(wanted.Count == 1 ? wanted.First() : null, t =>
            {
                if (wanted.Contains(t.Symbol))
                    onMessage(new DataEvent<GateIoTickerUpdate>(new GateIoTickerUpdate
                    {
                        Symbol = t.Symbol,
                        LastPrice = t.LastPrice,
                        HighPrice = t.HighPrice,
                        LowPrice = t.LowPrice,
                        BaseVolume = t.Volume,
                        QuoteVolume = t.QuoteVolume,
                        ChangePercentage24h = t.PriceChangePercent
                    }, t.Symbol, SocketUpdateType.Update, t.Time));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<GateIoTradeUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<GateIoTradeUpdate>(new GateIoTradeUpdate
            {
                Id = t.Id,
                Symbol = t.Symbol,
                CreateTime = t.Time,
                Side = t.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                Price = t.Price,
                Quantity = t.Quantity
            }, t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<GateIoKlineUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k =>
            {
                var update = GateMap.Kline<GateIoKlineUpdate>(k);
                update.Symbol = symbol;
                update.Final = k.Final;
                onMessage(new DataEvent<GateIoKlineUpdate>(update, symbol, SocketUpdateType.Update, DateTime.UtcNow));
            }));

        /// <summary>Updates of the account's spot orders (trigger orders once triggered).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(Action<DataEvent<GateIoOrderUpdate[]>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (GateMap.IsPendingTrigger(o) || o.StopPrice != null && !o.Triggered && o.Status == StandInOrderStatus.Canceled)
                    return;
                var order = GateMap.SpotOrder(o);
                onMessage(new DataEvent<GateIoOrderUpdate[]>([new GateIoOrderUpdate
                {
                    Id = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = order.Side,
                    OrderType = order.Type,
                    FinishType = GateMap.FinishType(o) ?? OrderFinishType.Open,
                    Price = order.Price,
                    Quantity = order.Quantity,
                    QuantityFilled = order.QuantityFilled,
                    QuantityRemaining = order.QuantityRemaining,
                    AveragePrice = order.AveragePrice,
                    Fee = o.LastFill?.Fee ?? 0,
                    FeeAsset = o.LastFill?.FeeAsset,
                    UpdateTime = o.UpdateTime
                }], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        /// <summary>Updates of the account's spot trigger orders.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTriggerOrderUpdatesAsync(Action<DataEvent<GateIoTriggerOrderUpdate>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (o.StopPrice == null)
                    return;
                var fired = o.Triggered || o.Status is StandInOrderStatus.Filled or StandInOrderStatus.PartiallyFilled;
                onMessage(new DataEvent<GateIoTriggerOrderUpdate>(new GateIoTriggerOrderUpdate
                {
                    Id = o.Id.ToString(),
                    Symbol = o.Symbol,
                    OrderSide = o.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                    OrderType = o.Price == null ? OrderType.Market : OrderType.Limit,
                    TriggerType = GateMap.Rises(o) ? TriggerType.GreaterThanOrEqual : TriggerType.LessThanOrEqual,
                    TriggerPrice = o.StopPrice.Value,
                    Price = o.Price,
                    IsStopOrder = o.Type is StandInOrderType.StopMarket or StandInOrderType.StopLimit,
                    StopPrice = o.Type is StandInOrderType.StopMarket or StandInOrderType.StopLimit ? o.StopPrice : null,
                    Quantity = o.Quantity,
                    FiredOrderId = fired ? o.Id : 0,
                    FireTime = fired ? o.UpdateTime : null
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(Action<DataEvent<GateIoBalanceUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var last = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(_market.OnBalance(b =>
            {
                decimal change;
                lock (last)
                {
                    change = b.Total - last.GetValueOrDefault(b.Asset);
                    last[b.Asset] = b.Total;
                }
                onMessage(new DataEvent<GateIoBalanceUpdate[]>([new GateIoBalanceUpdate
                {
                    Asset = b.Asset,
                    Total = b.Total,
                    Available = b.Available,
                    Change = change,
                    Timestamp = b.UpdateTime
                }], null, SocketUpdateType.Update, b.UpdateTime));
            }));
        }
    }
}

namespace GateIo.Net.Clients.PerpetualFuturesApi
{
    public class GateIoRestClientPerpetualFuturesApi
    {
        internal GateIoRestClientPerpetualFuturesApi(BaseClient client)
        {
            ExchangeData = new GateIoRestClientPerpetualFuturesApiExchangeData(client.StandIn);
            Account = new GateIoRestClientPerpetualFuturesApiAccount(client);
            Trading = new GateIoRestClientPerpetualFuturesApiTrading(client.StandIn);
        }

        public GateIoRestClientPerpetualFuturesApiExchangeData ExchangeData { get; }
        public GateIoRestClientPerpetualFuturesApiAccount Account { get; }
        public GateIoRestClientPerpetualFuturesApiTrading Trading { get; }
    }

    public class GateIoRestClientPerpetualFuturesApiExchangeData
    {
        private readonly StandInExchange _exchange;

        internal GateIoRestClientPerpetualFuturesApiExchangeData(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_exchange.Market("Spot"), "api/v4/spot/time", DateTime.UtcNow);

        public Task<WebCallResult<GateIoPerpFuturesContract[]>> GetContractsAsync(string settlementAsset, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/contracts", market.Instruments.Select(i =>
            {
                return new GateIoPerpFuturesContract
                {
                    Name = i.Symbol,
                    Multiplier = i.ContractSize,
                    OrderPriceStep = i.TickSize,
                    MarkPriceStep = i.TickSize,
                    MinOrderQuantity = i.MinQuantity,
                    MaxOrderQuantity = i.MaxQuantity,
                    MaxLeverage = i.MaxLeverage,
                    LastPrice = market.LastPrice(i.Symbol)
                };
            }).ToArray());
        }

        public Task<WebCallResult<GateIoPerpTicker[]>> GetTickersAsync(string settlementAsset, string? contract = null, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var tickers = contract == null ? market.Tickers() : new[] { market.Ticker(contract) }.OfType<StandInTicker>().ToList();
            // MarkPrice is the last price here, and the same holds in the socket ticker updates.
            // Gate.io reports a mark price of its own.
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/tickers", tickers.Select(t => new GateIoPerpTicker
            {
                Contract = t.Symbol,
                LastPrice = t.LastPrice,
                MarkPrice = t.LastPrice,
                HighPrice = t.HighPrice,
                LowPrice = t.LowPrice,
                ChangePercentage = t.PriceChangePercent,
                Volume24Hours = t.Volume,
                BaseVolume = t.Volume,
                QuoteVolume = t.QuoteVolume,
                FundingRate = market.Funding(t.Symbol)?.Rate ?? 0
            }).ToArray());
        }

        public Task<WebCallResult<GateIoPerpKline[]>> GetKlinesAsync(string settlementAsset, string contract, KlineInterval interval, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/candlesticks",
                market.Klines(contract, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit).Select(k => GateMap.PerpKline<GateIoPerpKline>(k)).ToArray());
        }

        /// <summary>The latest trades (at most <paramref name="limit"/>) between <paramref name="from"/> and <paramref name="to"/>.</summary>
        public Task<WebCallResult<GateIoPerpTrade[]>> GetTradesAsync(string settlementAsset, string contract, int? limit = null, int? offset = null,
            string? lastId = null, DateTime? from = null, DateTime? to = null, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/trades", market.Trades(contract, limit, from, to)
                .Where(t => lastId == null || !long.TryParse(lastId, out var last) || t.Id < last)
                .Select(t => GateMap.PerpTrade<GateIoPerpTrade>(t)).ToArray());
        }
    }

    public class GateIoRestClientPerpetualFuturesApiAccount
    {
        private readonly BaseClient _client;

        internal GateIoRestClientPerpetualFuturesApiAccount(BaseClient client)
        {
            _client = client;
        }

        /// <summary>The futures account of a settle asset; the stand-in exchange has one account (user id 1).</summary>
        public Task<WebCallResult<GateIoFuturesAccount>> GetAccountAsync(string settlementAsset, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_client.StandIn, settlementAsset);
            if (string.IsNullOrEmpty(_client.ApiCredentials?.Key))
                return StandInCall.Fail<GateIoFuturesAccount>(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/accounts",
                    new ServerError("INVALID_KEY", new ErrorInfo(ErrorType.Unauthorized, false, "Invalid key provided")));
            var balance = market.Balance(settlementAsset.ToUpperInvariant());
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/accounts", new GateIoFuturesAccount
            {
                UserId = GateMap.UserId,
                Asset = balance.Asset,
                Total = balance.Total,
                Available = balance.Available,
                UnrealisedPnl = market.Positions().Where(p => GateMap.Same(p.MarginAsset, balance.Asset)).Sum(p => p.UnrealizedPnl)
            });
        }
    }

    public class GateIoRestClientPerpetualFuturesApiTrading
    {
        private readonly StandInExchange _exchange;

        internal GateIoRestClientPerpetualFuturesApiTrading(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>Places an order of <paramref name="quantity"/> contracts; no price (or 0) is a market order.</summary>
        public Task<WebCallResult<GateIoPerpOrder>> PlaceOrderAsync(string settlementAsset, string contract, OrderSide orderSide, int quantity,
            decimal? price = null, bool? closePosition = null, bool? reduceOnly = null, TimeInForce? timeInForce = null, string? text = null,
            CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var market0 = price is null or 0;
            var result = market.PlaceOrder(contract, orderSide == OrderSide.Sell ? StandInSide.Sell : StandInSide.Buy,
                market0 ? StandInOrderType.Market : StandInOrderType.Limit, Math.Abs(quantity),
                market0 ? null : price, null, GateMap.TimeInForce(market0 ? TimeInForce.ImmediateOrCancel : timeInForce), reduceOnly ?? false,
                closePosition ?? false, clientOrderId: text);
            return StandInCall.From(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/orders", result, o => GateMap.PerpOrder(market, o));
        }

        /// <summary>
        /// Places a trigger order: when the price rises to (GreaterThanOrEqual) or falls to (LessThanOrEqual) the trigger price it orders
        /// <paramref name="quantity"/> contracts (0: the whole position) at <paramref name="orderPrice"/> (market when none or 0).
        /// </summary>
        public Task<WebCallResult<GateIoId>> PlaceTriggerOrderAsync(string settlementAsset, string contract, OrderSide orderSide, int quantity,
            TriggerType triggerType, decimal triggerPrice, decimal? orderPrice = null, bool? closePosition = null, bool? reduceOnly = null,
            CloseSide? closeSide = null, PriceType? priceType = null, TimeInForce? timeInForce = null, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var buy = closeSide switch
            {
                CloseSide.CloseLong => false,
                CloseSide.CloseShort => true,
                _ => orderSide != OrderSide.Sell
            };
            var rises = triggerType == TriggerType.GreaterThanOrEqual;
            var limit = orderPrice is > 0;
            var stop = rises == buy;
            var type = (stop, limit) switch
            {
                (true, false) => StandInOrderType.StopMarket,
                (true, true) => StandInOrderType.StopLimit,
                (false, false) => StandInOrderType.TakeProfitMarket,
                _ => StandInOrderType.TakeProfitLimit
            };
            var whole = quantity == 0 || closePosition == true;
            var tag = new GateMap.TriggerTag(triggerType, priceType ?? PriceType.LastPrice, closeSide, timeInForce ?? TimeInForce.GoodTillCancel);
            var result = StandInOrderTags.Placing(market, contract, tag, () => market.PlaceOrder(contract, buy ? StandInSide.Buy : StandInSide.Sell, type,
                Math.Abs(quantity), limit ? orderPrice : null, triggerPrice, reduceOnly: reduceOnly ?? whole,
                closePosition: whole));
            return StandInCall.From(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/price_orders", result, o => new GateIoId { Id = o.Id });
        }

        public Task<WebCallResult<GateIoPerpOrder>> CancelOrderAsync(string settlementAsset, long orderId, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var order = market.OpenOrders().FirstOrDefault(o => o.Id == orderId && !GateMap.IsPendingTrigger(o));
            return order == null
                ? StandInCall.Fail<GateIoPerpOrder>(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/orders", GateMap.OrderNotFound(orderId), HttpMethod.Delete)
                : StandInCall.From(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/orders", market.CancelOrder(order.Symbol, orderId),
                    o => GateMap.PerpOrder(market, o), HttpMethod.Delete);
        }

        public Task<WebCallResult<GateIoPerpTriggerOrder>> CancelTriggerOrderAsync(string settlementAsset, long orderId, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var order = market.OpenOrders().FirstOrDefault(o => o.Id == orderId && GateMap.IsPendingTrigger(o));
            return order == null
                ? StandInCall.Fail<GateIoPerpTriggerOrder>(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/price_orders", GateMap.OrderNotFound(orderId), HttpMethod.Delete)
                : StandInCall.From(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/price_orders", market.CancelOrder(order.Symbol, orderId),
                    o => GateMap.PerpTrigger<GateIoPerpTriggerOrder>(market, o), HttpMethod.Delete);
        }

        /// <summary>Open orders (status Open) or the finished ones.</summary>
        public Task<WebCallResult<GateIoPerpOrder[]>> GetOrdersAsync(string settlementAsset, OrderStatus status, string? contract = null, int? limit = null,
            CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var orders = (status == OrderStatus.Open ? market.OpenOrders(contract) : market.Orders(contract).Where(o => !o.IsOpen).ToList())
                .Where(o => !GateMap.IsPendingTrigger(o) && !(o.StopPrice != null && !o.Triggered && !o.IsOpen))
                .Select(o => GateMap.PerpOrder(market, o)).ToList();
            if (limit is > 0)
                orders = orders.TakeLast(limit.Value).ToList();
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/orders", orders.ToArray());
        }

        /// <summary>Trigger orders waiting for their price (status Open) or the finished ones.</summary>
        public Task<WebCallResult<GateIoPerpTriggerOrder[]>> GetTriggerOrdersAsync(string settlementAsset, bool open, string? contract = null,
            CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var orders = market.Orders(contract).Where(o => o.StopPrice != null && GateMap.IsPendingTrigger(o) == open)
                .Select(o => GateMap.PerpTrigger<GateIoPerpTriggerOrder>(market, o)).ToArray();
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/price_orders", orders);
        }

        public Task<WebCallResult<GateIoPosition[]>> GetPositionsAsync(string settlementAsset, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Ok(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/positions",
                market.Positions().Select(p => GateMap.Position<GateIoPosition>(market, p)).ToArray());
        }

        public Task<WebCallResult<GateIoPosition>> UpdatePositionLeverageAsync(string settlementAsset, string contract, decimal leverage,
            decimal? crossLeverageLimit = null, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            // Leverage is cut to a whole number here. The real client sends the decimal value as
            // given.
            var result = market.SetLeverage(contract, (int)(leverage == 0 ? crossLeverageLimit ?? 0 : leverage));
            return StandInCall.From(market, $"api/v4/futures/{settlementAsset.ToLowerInvariant()}/positions/{contract}/leverage", result,
                _ => market.Positions(contract).Select(p => GateMap.Position<GateIoPosition>(market, p)).FirstOrDefault()
                     ?? new GateIoPosition { Contract = contract, CrossLeverageLimit = market.Leverage(contract) });
        }
    }

    public class GateIoSocketClientPerpetualFuturesApi
    {
        private readonly StandInExchange _exchange;

        internal GateIoSocketClientPerpetualFuturesApi(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string settlementAsset, string contract,
            Action<DataEvent<GateIoPerpTickerUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnTicker(contract, t => onMessage(new DataEvent<GateIoPerpTickerUpdate[]>([new GateIoPerpTickerUpdate
            {
                Contract = t.Symbol,
                LastPrice = t.LastPrice,
                MarkPrice = t.LastPrice,
                ChangePercentage = t.PriceChangePercent,
                BaseVolume = t.Volume
            }], t.Symbol, SocketUpdateType.Update, t.Time))));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string settlementAsset, string contract,
            Action<DataEvent<GateIoPerpTradeUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnTrade(contract, t =>
                onMessage(new DataEvent<GateIoPerpTradeUpdate[]>([GateMap.PerpTrade<GateIoPerpTradeUpdate>(t)], t.Symbol, SocketUpdateType.Update, t.Time))));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string settlementAsset, string contract, KlineInterval interval,
            Action<DataEvent<GateIoPerpKlineUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnKline(contract, TimeSpan.FromSeconds((int)interval), k =>
            {
                var update = GateMap.PerpKline<GateIoPerpKlineUpdate>(k);
                update.Contract = contract;
                onMessage(new DataEvent<GateIoPerpKlineUpdate[]>([update], contract, SocketUpdateType.Update, DateTime.UtcNow));
            }));
        }

        /// <summary>Updates of the orders of the settle asset's account (trigger orders once triggered).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(long userId, string settlementAsset, Action<DataEvent<GateIoPerpOrder[]>> onMessage,
            CancellationToken ct = default)
        {
            // userId is ignored by these subscriptions. The real client sends it in the
            // subscription request.
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnOrder(o =>
            {
                if (GateMap.IsPendingTrigger(o) || o.StopPrice != null && !o.Triggered && o.Status == StandInOrderStatus.Canceled)
                    return;
                onMessage(new DataEvent<GateIoPerpOrder[]>([GateMap.PerpOrder(market, o)], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        /// <summary>Updates of the trigger orders of the settle asset's account.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTriggerOrderUpdatesAsync(long userId, string settlementAsset,
            Action<DataEvent<GateIoPerpTriggerOrderUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnOrder(o =>
            {
                if (o.StopPrice != null)
                    onMessage(new DataEvent<GateIoPerpTriggerOrderUpdate[]>([GateMap.PerpTrigger<GateIoPerpTriggerOrderUpdate>(market, o)], o.Symbol,
                        SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(long userId, string settlementAsset,
            Action<DataEvent<GateIoPositionUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            return StandInCall.Subscribed(market.OnPosition(p =>
                onMessage(new DataEvent<GateIoPositionUpdate[]>([GateMap.Position<GateIoPositionUpdate>(market, p)], p.Symbol, SocketUpdateType.Update, p.UpdateTime))));
        }

        /// <summary>A position closed: its side and the profit realised since it was opened.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToPositionCloseUpdatesAsync(long userId, string settlementAsset,
            Action<DataEvent<GateIoPerpPositionCloseUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var open = new Dictionary<string, (bool Long, decimal RealizedAtOpen)>(StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(market.OnPosition(p =>
            {
                (bool Long, decimal RealizedAtOpen) was;
                lock (open)
                {
                    var known = open.TryGetValue(p.Symbol, out was);
                    if (p.Quantity != 0)
                    {
                        if (!known || was.Long != p.Quantity > 0)
                            open[p.Symbol] = (p.Quantity > 0, p.RealizedPnl);
                        return;
                    }
                    if (!known)
                        return;
                    open.Remove(p.Symbol);
                }
                onMessage(new DataEvent<GateIoPerpPositionCloseUpdate[]>([new GateIoPerpPositionCloseUpdate
                {
                    Contract = p.Symbol,
                    Side = was.Long ? PositionSide.Long : PositionSide.Short,
                    ProfitAndLoss = p.RealizedPnl - was.RealizedAtOpen,
                    Time = p.UpdateTime
                }], p.Symbol, SocketUpdateType.Update, p.UpdateTime));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(long userId, string settlementAsset,
            Action<DataEvent<GateIoPerpBalanceUpdate[]>> onMessage, CancellationToken ct = default)
        {
            var market = GateMap.Perpetual(_exchange, settlementAsset);
            var last = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(market.OnBalance(b =>
            {
                decimal change;
                lock (last)
                {
                    change = b.Total - last.GetValueOrDefault(b.Asset);
                    last[b.Asset] = b.Total;
                }
                onMessage(new DataEvent<GateIoPerpBalanceUpdate[]>([new GateIoPerpBalanceUpdate { Asset = b.Asset, Balance = b.Total, Change = change, Time = b.UpdateTime }],
                    null, SocketUpdateType.Update, b.UpdateTime));
            }));
        }
    }
}

namespace GateIo.Net.Clients
{
    /// <summary>Maps stand-in exchange records onto the Gate.io models.</summary>
    internal static class GateMap
    {
        /// <summary>The stand-in exchange has one account.</summary>
        public const long UserId = 1;

        public sealed record TriggerTag(TriggerType TriggerType, PriceType PriceType, CloseSide? CloseSide, TimeInForce TimeInForce);

        public static StandInMarket Perpetual(StandInExchange exchange, string settlementAsset) => exchange.Market("Perpetual" + settlementAsset.ToUpperInvariant());


        public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool IsPendingTrigger(StandInOrder order) => order.StopPrice != null && !order.Triggered && order.IsOpen;

        /// <summary>Whether a trigger order fires on the way up.</summary>
        public static bool Rises(StandInOrder order)
            => (order.Type is StandInOrderType.StopMarket or StandInOrderType.StopLimit) == (order.Side == StandInSide.Buy);

        public static ServerError OrderNotFound(long id) => new("ORDER_NOT_FOUND", new ErrorInfo(ErrorType.UnknownOrder, false, $"Order {id} not found"));

        public static StandInTimeInForce TimeInForce(TimeInForce? timeInForce) => timeInForce switch
        {
            Enums.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
            Enums.TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
            Enums.TimeInForce.PendingOrCancel => StandInTimeInForce.PostOnly,
            _ => StandInTimeInForce.GoodTillCanceled
        };

        /// <summary>How a finished order ended; null while it is open.</summary>
        public static OrderFinishType? FinishType(StandInOrder o) => o.Status switch
        {
            StandInOrderStatus.New or StandInOrderStatus.PartiallyFilled => null,
            StandInOrderStatus.Filled => OrderFinishType.Filled,
            StandInOrderStatus.Canceled => OrderFinishType.Canceled,
            StandInOrderStatus.Expired => o.TimeInForce == StandInTimeInForce.FillOrKill ? OrderFinishType.FillOrKill : OrderFinishType.ImmediateOrCancel,
            StandInOrderStatus.Rejected when o.TimeInForce == StandInTimeInForce.PostOnly => OrderFinishType.PostOnlyCancel,
            _ => OrderFinishType.Failed
        };

        public static T Kline<T>(StandInKline k) where T : GateIoKline, new() => new()
        {
            OpenTime = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            BaseVolume = k.Volume,
            QuoteVolume = k.QuoteVolume
        };

        public static T PerpKline<T>(StandInKline k) where T : GateIoPerpKline, new() => new()
        {
            OpenTime = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            QuoteVolume = k.QuoteVolume
        };

        public static T PerpTrade<T>(StandInTrade t) where T : GateIoPerpTrade, new() => new()
        {
            Id = t.Id,
            Contract = t.Symbol,
            CreateTime = t.Time,
            Price = t.Price,
            Quantity = (t.TakerSide == StandInSide.Buy ? 1 : -1) * t.Quantity
        };

        public static GateIoOrder SpotOrder(StandInOrder o) => new()
        {
            Id = o.Id,
            ClientOrderId = o.ClientOrderId,
            Symbol = o.Symbol,
            Side = o.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
            Type = o.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit ? OrderType.Limit : OrderType.Market,
            Status = o.Status switch
            {
                StandInOrderStatus.New or StandInOrderStatus.PartiallyFilled => OrderStatus.Open,
                StandInOrderStatus.Filled => OrderStatus.Closed,
                _ => OrderStatus.Canceled
            },
            TimeInForce = o.TimeInForce switch
            {
                StandInTimeInForce.ImmediateOrCancel => Enums.TimeInForce.ImmediateOrCancel,
                StandInTimeInForce.FillOrKill => Enums.TimeInForce.FillOrKill,
                StandInTimeInForce.PostOnly => Enums.TimeInForce.PendingOrCancel,
                _ => Enums.TimeInForce.GoodTillCancel
            },
            Price = o.Price,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            QuantityRemaining = o.Quantity - o.QuantityFilled,
            AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
            CreateTime = o.CreateTime,
            UpdateTime = o.UpdateTime
        };

        /// <summary>
        /// TimeInForce keeps only immediate-or-cancel here, so fill-or-kill and post-only orders
        /// read back as good-till-cancel. Gate.io reports them as they were placed.
        /// </summary>
        public static GateIoPerpOrder PerpOrder(StandInMarket market, StandInOrder o)
        {
            var sign = o.Side == StandInSide.Buy ? 1 : -1;
            var fee = o.LastFill?.Fee;
            return new GateIoPerpOrder
            {
                Id = o.Id,
                Contract = o.Symbol,
                Quantity = sign * o.Quantity,
                QuantityRemaining = sign * (o.Quantity - o.QuantityFilled),
                Price = o.Price ?? 0,
                FillPrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                Status = o.IsOpen ? OrderStatus.Open : OrderStatus.Closed,
                FinishedAs = FinishType(o),
                TimeInForce = o.TimeInForce == StandInTimeInForce.ImmediateOrCancel ? Enums.TimeInForce.ImmediateOrCancel : Enums.TimeInForce.GoodTillCancel,
                IsReduceOnly = o.ReduceOnly,
                IsClose = o.ClosePosition,
                TakerFee = fee,
                CreateTime = o.CreateTime,
                FinishTime = o.IsOpen ? null : o.UpdateTime
            };
        }

        public static T PerpTrigger<T>(StandInMarket market, StandInOrder o) where T : GateIoPerpTriggerOrder, new()
        {
            var tag = StandInOrderTags.Get<TriggerTag>(market, o);
            var sign = o.Side == StandInSide.Buy ? 1 : -1;
            return new T
            {
                Id = o.Id,
                Status = o.Triggered || o.Status == StandInOrderStatus.Filled ? FuturesTriggerOrderStatus.Finished
                    : o.IsOpen ? FuturesTriggerOrderStatus.Open
                    : o.Status == StandInOrderStatus.Rejected ? FuturesTriggerOrderStatus.Failed
                    : FuturesTriggerOrderStatus.Canceled,
                Trigger = new GateIoTriggerInfo
                {
                    TriggerType = tag?.TriggerType ?? (Rises(o) ? TriggerType.GreaterThanOrEqual : TriggerType.LessThanOrEqual),
                    PriceType = tag?.PriceType ?? PriceType.LastPrice,
                    Price = o.StopPrice ?? 0
                },
                Order = new GateIoPerpTriggerOrderDetails
                {
                    Contract = o.Symbol,
                    Quantity = o.ClosePosition ? 0 : sign * o.Quantity,
                    Price = o.Price ?? 0,
                    CloseSide = tag?.CloseSide,
                    ReduceOnly = o.ReduceOnly,
                    TimeInForce = tag?.TimeInForce ?? Enums.TimeInForce.GoodTillCancel
                },
                CreateTime = o.CreateTime,
                FinishTime = o.IsOpen && !o.Triggered ? null : o.UpdateTime
            };
        }

        /// <summary>
        /// Leverage is always 0 (cross) here, and the position's leverage goes to
        /// CrossLeverageLimit. Gate.io reports an isolated leverage where one is set.
        /// </summary>
        public static T Position<T>(StandInMarket market, StandInPosition p) where T : GateIoPosition, new() => new()
        {
            Contract = p.Symbol,
            Size = p.Quantity,
            EntryPrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealisedPnl = p.UnrealizedPnl,
            RealisedPnl = p.RealizedPnl,
            Leverage = 0,
            CrossLeverageLimit = p.Leverage,
            PositionMode = p.PositionSide switch
            {
                "Long" => PositionMode.DualLong,
                "Short" => PositionMode.DualShort,
                _ => PositionMode.Single
            },
            UpdateTime = p.UpdateTime
        };
    }
}
