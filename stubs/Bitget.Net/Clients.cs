// Stand-in for Bitget.Net (not served here): the Bitget V2 REST and socket clients. The spot API answers from the stand-in exchange
// "Bitget" market "Spot"; the futures API from one market per product type ("UsdtFutures", "UsdcFutures", "CoinFutures"). Records are
// mapped onto the Bitget models; socket subscriptions are called back by the stand-in exchange. Trigger and take-profit/stop-loss
// orders are stand-in trigger orders; positions are one-way (long or short by the sign of the stand-in position).
using Bitget.Net.Clients.FuturesApiV2;
using Bitget.Net.Clients.SpotApiV2;
using Bitget.Net.Enums;
using Bitget.Net.Enums.V2;
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Objects.Models.V2;
using Bitget.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Bitget.Net.Interfaces.Clients
{
    public interface IBitgetRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        BitgetRestClientSpotApiV2 SpotApiV2 { get; }
        BitgetRestClientFuturesApiV2 FuturesApiV2 { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IBitgetSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        BitgetSocketClientSpotApiV2 SpotApiV2 { get; }
        BitgetSocketClientFuturesApiV2 FuturesApiV2 { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace Bitget.Net.Interfaces.Clients.SpotApiV2
{
    // The project imports this namespace; the spot API group types live in Bitget.Net.Clients.SpotApiV2.
    internal static class NamespaceAnchor
    {
    }
}

namespace Bitget.Net.Clients
{
    public class BitgetRestClient : ExchangeRestClient, IBitgetRestClient
    {
        public BitgetRestClient() : this(null, null, null)
        {
        }

        /// <summary>
        /// The HttpClient argument is ignored here, while Bitget.Net sends its requests through it.
        /// </summary>
        public BitgetRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BitgetRestOptions>? options) : base(loggerFactory, "Bitget")
        {
            ClientOptions = options?.Value ?? new BitgetRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApiV2 = new BitgetRestClientSpotApiV2(this);
            FuturesApiV2 = new BitgetRestClientFuturesApiV2(this);
        }

        public BitgetRestOptions ClientOptions { get; }
        public BitgetRestClientSpotApiV2 SpotApiV2 { get; }
        public BitgetRestClientFuturesApiV2 FuturesApiV2 { get; }
    }

    public class BitgetSocketClient : ExchangeSocketClient, IBitgetSocketClient
    {
        public BitgetSocketClient() : this(null, null)
        {
        }

        public BitgetSocketClient(IOptions<BitgetSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Bitget")
        {
            ClientOptions = options?.Value ?? new BitgetSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApiV2 = new BitgetSocketClientSpotApiV2(StandIn.Market("Spot"));
            FuturesApiV2 = new BitgetSocketClientFuturesApiV2(StandIn);
        }

        public BitgetSocketOptions ClientOptions { get; }
        public BitgetSocketClientSpotApiV2 SpotApiV2 { get; }
        public BitgetSocketClientFuturesApiV2 FuturesApiV2 { get; }
    }

    /// <summary>Maps stand-in exchange records onto the Bitget models.</summary>
    internal static class BitgetMap
    {
        /// <summary>The kind of a trigger order and the order type it was placed with.</summary>
        public sealed record TriggerTag(TriggerOrderPlanType PlanType, OrderType OrderType);

        public static StandInMarket Futures(StandInExchange exchange, BitgetProductTypeV2 productType) => exchange.Market(productType.ToString());

        public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool IsPendingTrigger(StandInOrder order) => order.StopPrice != null && !order.Triggered && order.IsOpen;

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static StandInTimeInForce TimeInForce(Enums.V2.TimeInForce? timeInForce) => timeInForce switch
        {
            Enums.V2.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
            Enums.V2.TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
            Enums.V2.TimeInForce.PostOnly => StandInTimeInForce.PostOnly,
            _ => StandInTimeInForce.GoodTillCanceled
        };

        public static OrderType Type(StandInOrder o)
            => o.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit ? OrderType.Limit : OrderType.Market;

        public static OrderStatus Status(StandInOrder o) => o.Status switch
        {
            StandInOrderStatus.New => OrderStatus.Live,
            StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
            StandInOrderStatus.Filled => OrderStatus.Filled,
            StandInOrderStatus.Rejected => OrderStatus.Rejected,
            _ => OrderStatus.Cancelled
        };

        public static TriggerOrderStatus TriggerStatus(StandInOrder o)
            => o.Triggered || o.Status is StandInOrderStatus.Filled or StandInOrderStatus.PartiallyFilled ? TriggerOrderStatus.Executed
                : o.IsOpen ? TriggerOrderStatus.NotTriggered
                : o.Status == StandInOrderStatus.Rejected ? TriggerOrderStatus.Failed
                : TriggerOrderStatus.Cancelled;

        /// <summary>The stand-in order type of a trigger order firing when the price reaches <paramref name="trigger"/> from <paramref name="last"/>.</summary>
        public static StandInOrderType TriggerType(OrderSide side, decimal trigger, decimal? last, bool limit)
        {
            var rises = last == null || trigger >= last;
            var stop = rises == (side == OrderSide.Buy);
            return (stop, limit) switch
            {
                (true, false) => StandInOrderType.StopMarket,
                (true, true) => StandInOrderType.StopLimit,
                (false, false) => StandInOrderType.TakeProfitMarket,
                _ => StandInOrderType.TakeProfitLimit
            };
        }

        public static BitgetOrderId OrderId(StandInOrder o) => new() { OrderId = o.Id.ToString(), ClientOrderId = o.ClientOrderId };

        public static BitgetFee[] Fees(StandInOrder o) => o.LastFill == null ? [] : [new BitgetFee { Fee = -o.LastFill.Fee, TotalFee = -o.LastFill.Fee, FeeAsset = o.LastFill.FeeAsset }];

        public static T Kline<T>(StandInKline k) where T : BitgetKline, new() => new()
        {
            OpenTime = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            QuoteVolume = k.QuoteVolume
        };

        public static T Ticker<T>(StandInTicker t) where T : BitgetTicker, new() => new()
        {
            Symbol = t.Symbol,
            LastPrice = t.LastPrice,
            OpenUtcPrice = t.OpenPrice,
            HighPrice = t.HighPrice,
            LowPrice = t.LowPrice,
            Volume = t.Volume,
            QuoteVolume = t.QuoteVolume,
            ChangePercentage24H = t.PriceChangePercent,
            Timestamp = t.Time
        };

        public static BitgetTrade Trade(StandInTrade t) => new()
        {
            TradeId = t.Id.ToString(),
            Symbol = t.Symbol,
            Price = t.Price,
            Quantity = t.Quantity,
            Side = t.TakerSide == StandInSide.Buy ? BitgetOrderSide.Buy : BitgetOrderSide.Sell,
            Timestamp = t.Time
        };

        public static BitgetTradeUpdate TradeUpdate(StandInTrade t) => new()
        {
            TradeId = t.Id.ToString(),
            Price = t.Price,
            Quantity = t.Quantity,
            Side = Side(t.TakerSide),
            Timestamp = t.Time
        };

        /// <summary>
        /// Margin mode is always Crossed in this stub; Bitget reports each position's own mode.
        /// </summary>
        public static T Position<T>(StandInPosition p) where T : BitgetPosition, new() => new()
        {
            Symbol = p.Symbol,
            MarginAsset = p.MarginAsset,
            PositionSide = p.Quantity >= 0 ? PositionSide.Long : PositionSide.Short,
            MarginMode = MarginMode.Crossed,
            Total = Math.Abs(p.Quantity),
            AverageOpenPrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealizedProfitAndLoss = p.UnrealizedPnl,
            Leverage = p.Leverage,
            UpdateTime = p.UpdateTime
        };

        public static BitgetFuturesTriggerOrder FuturesTrigger(StandInMarket market, StandInOrder o)
        {
            var tag = StandInOrderTags.Get<TriggerTag>(market, o);
            var kind = tag?.PlanType ?? TriggerOrderPlanType.NormalPlan;
            return new BitgetFuturesTriggerOrder
            {
                OrderId = o.Id.ToString(),
                Symbol = o.Symbol,
                Side = Side(o.Side),
                OrderType = tag?.OrderType ?? Type(o),
                PlanType = kind,
                Status = TriggerStatus(o),
                Quantity = o.Quantity,
                Price = o.Price,
                AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                TriggerPrice = o.StopPrice,
                TakeProfitPrice = kind == TriggerOrderPlanType.TakeProfit ? o.StopPrice : null,
                StopLossPrice = kind == TriggerOrderPlanType.StopLoss ? o.StopPrice : null,
                CreateTime = o.CreateTime
            };
        }

        /// <summary>One subscription over several: closing it closes them all, and their connection events are its own.</summary>
        public static UpdateSubscription All(IReadOnlyList<UpdateSubscription> subscriptions)
            => subscriptions.Count == 1 ? subscriptions[0] : UpdateSubscription.Combine([.. subscriptions]);

        public static Task<WebCallResult<T>> Fail<T>(StandInMarket market, string path, string message, ErrorType type = ErrorType.InvalidParameter)
            => StandInCall.Fail<T>(market, path, new ServerError(40000, new ErrorInfo(type, false, message)), HttpMethod.Post);
    }
}

namespace Bitget.Net.Clients.SpotApiV2
{
    public class BitgetRestClientSpotApiV2
    {
        internal BitgetRestClientSpotApiV2(BaseClient client)
        {
            var market = client.StandIn.Market("Spot");
            ExchangeData = new BitgetRestClientSpotApiV2ExchangeData(market);
            Account = new BitgetRestClientSpotApiV2Account(client, market);
            Trading = new BitgetRestClientSpotApiV2Trading(market);
        }

        public BitgetRestClientSpotApiV2ExchangeData ExchangeData { get; }
        public BitgetRestClientSpotApiV2Account Account { get; }
        public BitgetRestClientSpotApiV2Trading Trading { get; }
    }

    public class BitgetRestClientSpotApiV2ExchangeData
    {
        private readonly StandInMarket _market;

        internal BitgetRestClientSpotApiV2ExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// This gives the local UTC clock, not the server's time as Bitget.Net does.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/public/time", DateTime.UtcNow);

        public Task<WebCallResult<BitgetSymbol[]>> GetSymbolsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/spot/public/symbols", _market.Instruments
                .Where(i => symbol == null || BitgetMap.Same(i.Symbol, symbol))
                .Select(i => new BitgetSymbol
                {
                    Symbol = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = i.Trading ? SymbolStatus.Online : SymbolStatus.Halt,
                    MinOrderQuantity = i.MinQuantity,
                    MaxOrderQuantity = i.MaxQuantity,
                    MinOrderValue = i.MinNotional,
                    PricePrecision = i.PricePrecision,
                    QuantityPrecision = i.QuantityPrecision,
                    QuoteQuantityPrecision = i.PricePrecision
                }).ToArray());

        public Task<WebCallResult<BitgetTicker[]>> GetTickersAsync(string? symbol = null, CancellationToken ct = default)
        {
            var tickers = symbol == null ? _market.Tickers() : new[] { _market.Ticker(symbol) }.OfType<StandInTicker>().ToList();
            return StandInCall.Ok(_market, "api/v2/spot/market/tickers", tickers.Select(BitgetMap.Ticker<BitgetTicker>).ToArray());
        }

        public Task<WebCallResult<BitgetKline[]>> GetKlinesAsync(string symbol, Enums.V2.KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/spot/market/candles", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Select(BitgetMap.Kline<BitgetKline>).ToArray());

        public Task<WebCallResult<BitgetTrade[]>> GetTradesAsync(string symbol, DateTime? startTime = null, DateTime? endTime = null, int? limit = null,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/spot/market/fills-history", _market.Trades(symbol, limit, startTime, endTime).Select(BitgetMap.Trade).ToArray());
    }

    public class BitgetRestClientSpotApiV2Account
    {
        private readonly BaseClient _client;
        private readonly StandInMarket _market;

        internal BitgetRestClientSpotApiV2Account(BaseClient client, StandInMarket market)
        {
            _client = client;
            _market = market;
        }

        /// <summary>The account of the API key; the stand-in exchange has one account and refuses a client without key.</summary>
        public Task<WebCallResult<BitgetAccountInfo>> GetAccountInfoAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_client.ApiCredentials?.Key)
                ? StandInCall.Fail<BitgetAccountInfo>(_market, "api/v2/spot/account/info", new ServerError(40006, new ErrorInfo(ErrorType.Unauthorized, false, "Invalid ACCESS_KEY")))
                : StandInCall.Ok(_market, "api/v2/spot/account/info", new BitgetAccountInfo { UserId = "1" });

        public Task<WebCallResult<BitgetBalance[]>> GetSpotBalancesAsync(string? asset = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/spot/account/assets", _market.Balances
                .Where(b => asset == null || BitgetMap.Same(b.Asset, asset))
                .Select(b => new BitgetBalance { Asset = b.Asset, Available = b.Available, Locked = b.Total - b.Available }).ToArray());
    }

    public class BitgetRestClientSpotApiV2Trading
    {
        private readonly StandInMarket _market;

        internal BitgetRestClientSpotApiV2Trading(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// The cancellation token is never observed in these stub calls; Bitget.Net hands it to the
        /// request.
        /// </summary>
        public Task<WebCallResult<BitgetOrderId>> PlaceOrderAsync(string symbol, OrderSide side, OrderType orderType, decimal quantity,
            Enums.V2.TimeInForce? timeInForce = null, decimal? price = null, string? clientOrderId = null, CancellationToken ct = default)
            => StandInCall.From(_market, "api/v2/spot/trade/place-order", _market.PlaceOrder(symbol, BitgetMap.Side(side),
                orderType == OrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit, quantity, price, null, BitgetMap.TimeInForce(timeInForce),
                clientOrderId: clientOrderId), BitgetMap.OrderId);

        /// <summary>Cancels an order by id or client id (one of them is needed).</summary>
        public Task<WebCallResult<BitgetOrderId>> CancelOrderAsync(string symbol, string? orderId = null, string? clientOrderId = null,
            CancellationToken ct = default)
        {
            if (orderId == null && clientOrderId == null)
                return BitgetMap.Fail<BitgetOrderId>(_market, "api/v2/spot/trade/cancel-order", "Either orderId or clientOid is required");
            return StandInCall.From(_market, "api/v2/spot/trade/cancel-order",
                _market.CancelOrder(symbol, long.TryParse(orderId, out var id) ? id : null, clientOrderId), BitgetMap.OrderId);
        }

        public Task<WebCallResult<BitgetOrderId>> CancelTriggerOrderAsync(string orderId, CancellationToken ct = default)
        {
            var order = _market.OpenOrders().FirstOrDefault(o => o.Id.ToString() == orderId && BitgetMap.IsPendingTrigger(o));
            return order == null
                ? BitgetMap.Fail<BitgetOrderId>(_market, "api/v2/spot/trade/cancel-plan-order", $"Order {orderId} does not exist", ErrorType.UnknownOrder)
                : StandInCall.From(_market, "api/v2/spot/trade/cancel-plan-order", _market.CancelOrder(order.Symbol, order.Id), BitgetMap.OrderId);
        }

        /// <summary>Cancels every waiting trigger order of the symbols.</summary>
        public Task<WebCallResult<BitgetOrderId[]>> CancelAllTriggerOrdersAsync(IEnumerable<string> symbols, CancellationToken ct = default)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            var cancelled = _market.OpenOrders().Where(o => wanted.Contains(o.Symbol) && BitgetMap.IsPendingTrigger(o))
                .Select(o => _market.CancelOrder(o.Symbol, o.Id)).Where(r => r.Success).Select(r => BitgetMap.OrderId(r.Data)).ToArray();
            return StandInCall.Ok(_market, "api/v2/spot/trade/batch-cancel-plan-order", cancelled, HttpMethod.Post);
        }

        public Task<WebCallResult<BitgetOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v2/spot/trade/unfilled-orders", _market.OpenOrders(symbol).Where(o => !BitgetMap.IsPendingTrigger(o))
                .Select(o => new BitgetOrder
                {
                    OrderId = o.Id.ToString(),
                    ClientOrderId = o.ClientOrderId,
                    Symbol = o.Symbol,
                    Side = BitgetMap.Side(o.Side),
                    OrderType = BitgetMap.Type(o),
                    Status = BitgetMap.Status(o),
                    Price = o.Price,
                    AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                    TriggerPrice = o.StopPrice,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    CreateTime = o.CreateTime
                }).ToArray());

        public Task<WebCallResult<BitgetUserTrade[]>> GetUserTradesAsync(string symbol, string? orderId = null, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var fills = _market.Fills(symbol, long.TryParse(orderId, out var id) ? id : null)
                .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime)).ToList();
            if (limit is > 0)
                fills = fills.TakeLast(limit.Value).ToList();
            return StandInCall.Ok(_market, "api/v2/spot/trade/fills", fills.Select(f => new BitgetUserTrade
            {
                TradeId = f.Id.ToString(),
                OrderId = f.OrderId.ToString(),
                Symbol = f.Symbol,
                Side = BitgetMap.Side(f.Side),
                Price = f.Price,
                Quantity = f.Quantity,
                Fees = new BitgetFee { Fee = -f.Fee, TotalFee = -f.Fee, FeeAsset = f.FeeAsset },
                CreateTime = f.Time
            }).ToArray());
        }
    }

    public class BitgetSocketClientSpotApiV2
    {
        private readonly StandInMarket _market;

        internal BitgetSocketClientSpotApiV2(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<BitgetTickerUpdate[]>> handler,
            CancellationToken ct = default)
            => SubscribeToTickerUpdatesAsync([symbol], handler, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<BitgetTickerUpdate[]>> handler,
            CancellationToken ct = default)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(_market.OnTicker(wanted.Count == 1 ? wanted.First() : null, t =>
            {
                if (wanted.Contains(t.Symbol))
                    handler(new DataEvent<BitgetTickerUpdate[]>([new BitgetTickerUpdate
                    {
                        Symbol = t.Symbol,
                        LastPrice = t.LastPrice,
                        BaseVolume = t.Volume,
                        QuoteVolume = t.QuoteVolume,
                        ChangePercentage = t.PriceChangePercent,
                        Timestamp = t.Time
                    }], t.Symbol, SocketUpdateType.Update, t.Time));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BitgetTradeUpdate[]>> handler,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => handler(new DataEvent<BitgetTradeUpdate[]>([BitgetMap.TradeUpdate(t)], t.Symbol,
                SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, BitgetStreamKlineIntervalV2 interval,
            Action<DataEvent<BitgetKlineUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => handler(new DataEvent<BitgetKlineUpdate[]>(
                [BitgetMap.Kline<BitgetKlineUpdate>(k)], symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(Action<DataEvent<BitgetBalanceUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnBalance(b => handler(new DataEvent<BitgetBalanceUpdate[]>([new BitgetBalanceUpdate
            {
                Asset = b.Asset,
                Available = b.Available,
                Locked = b.Total - b.Available,
                UpdateTime = b.UpdateTime
            }], null, SocketUpdateType.Update, b.UpdateTime))));

        /// <summary>Updates of the account's spot orders (trigger orders once triggered).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(Action<DataEvent<BitgetOrderUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (o.StopPrice != null && !o.Triggered && o.Status is StandInOrderStatus.New or StandInOrderStatus.Canceled)
                    return;
                handler(new DataEvent<BitgetOrderUpdate[]>([new BitgetOrderUpdate
                {
                    OrderId = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = BitgetMap.Side(o.Side),
                    OrderType = BitgetMap.Type(o),
                    Status = BitgetMap.Status(o),
                    Price = o.Price,
                    AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                    OrderQuantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    Fees = BitgetMap.Fees(o),
                    UpdateTime = o.UpdateTime
                }], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        /// <summary>Updates of the account's spot trigger orders.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTriggerOrderUpdatesAsync(Action<DataEvent<BitgetTriggerOrderUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (o.StopPrice == null)
                    return;
                handler(new DataEvent<BitgetTriggerOrderUpdate[]>([new BitgetTriggerOrderUpdate
                {
                    OrderId = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = BitgetMap.Side(o.Side),
                    OrderType = BitgetMap.Type(o),
                    Status = BitgetMap.TriggerStatus(o),
                    TriggerPrice = o.StopPrice.Value,
                    Price = o.Price,
                    Quantity = o.Quantity,
                    ActualQuantity = o.QuantityFilled,
                    UpdateTime = o.UpdateTime
                }], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
    }
}

namespace Bitget.Net.Clients.FuturesApiV2
{
    public class BitgetRestClientFuturesApiV2
    {
        internal BitgetRestClientFuturesApiV2(BaseClient client)
        {
            ExchangeData = new BitgetRestClientFuturesApiV2ExchangeData(client.StandIn);
            Account = new BitgetRestClientFuturesApiV2Account(client.StandIn);
            Trading = new BitgetRestClientFuturesApiV2Trading(client.StandIn);
        }

        public BitgetRestClientFuturesApiV2ExchangeData ExchangeData { get; }
        public BitgetRestClientFuturesApiV2Account Account { get; }
        public BitgetRestClientFuturesApiV2Trading Trading { get; }
    }

    public class BitgetRestClientFuturesApiV2ExchangeData
    {
        private readonly StandInExchange _exchange;

        internal BitgetRestClientFuturesApiV2ExchangeData(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>
        /// This gives the local UTC clock, not the server's time as Bitget.Net does.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_exchange.Market("Spot"), "api/v2/public/time", DateTime.UtcNow);

        public Task<WebCallResult<BitgetContract[]>> GetContractsAsync(BitgetProductTypeV2 productType, string? symbol = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/market/contracts", market.Instruments
                .Where(i => symbol == null || BitgetMap.Same(i.Symbol, symbol))
                .Select(i => new BitgetContract
                {
                    Symbol = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = i.Trading ? FuturesSymbolStatus.Normal : FuturesSymbolStatus.Maintain,
                    ContractType = i.DeliveryTime == null ? ContractType.Perpetual : ContractType.Delivery,
                    MinOrderQuantity = i.MinQuantity,
                    MinTradeValue = i.MinNotional,
                    PriceDecimals = i.PricePrecision,
                    PriceStep = i.TickSize,
                    QuantityDecimals = i.QuantityPrecision,
                    SizeMultiplier = i.StepSize,
                    MaxLeverage = i.MaxLeverage > 0 ? i.MaxLeverage : null
                }).ToArray());
        }

        public Task<WebCallResult<BitgetFuturesTicker[]>> GetTickersAsync(BitgetProductTypeV2 productType, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/market/tickers", market.Tickers().Select(t => Ticker(market, t)).ToArray());
        }

        public Task<WebCallResult<BitgetFuturesTicker>> GetTickerAsync(BitgetProductTypeV2 productType, string symbol, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            var ticker = market.Ticker(symbol);
            return ticker == null
                ? BitgetMap.Fail<BitgetFuturesTicker>(market, "api/v2/mix/market/ticker", $"Symbol {symbol} has no price", ErrorType.UnknownSymbol)
                : StandInCall.Ok(market, "api/v2/mix/market/ticker", Ticker(market, ticker));
        }

        public Task<WebCallResult<BitgetFuturesKline[]>> GetKlinesAsync(BitgetProductTypeV2 productType, string symbol, BitgetFuturesKlineInterval interval,
            DateTime? startTime = null, DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/market/candles", market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Select(BitgetMap.Kline<BitgetFuturesKline>).ToArray());
        }

        public Task<WebCallResult<BitgetTrade[]>> GetTradesAsync(BitgetProductTypeV2 productType, string symbol, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/market/fills-history", market.Trades(symbol, limit, startTime, endTime).Select(BitgetMap.Trade).ToArray());
        }

        /// <summary>Open interest: the size the stand-in account holds in the symbol.</summary>
        public Task<WebCallResult<BitgetOpenInterest>> GetOpenInterestAsync(BitgetProductTypeV2 productType, string symbol, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return market.Instrument(symbol) == null
                ? BitgetMap.Fail<BitgetOpenInterest>(market, "api/v2/mix/market/open-interest", $"Symbol {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(market, "api/v2/mix/market/open-interest", new BitgetOpenInterest
                {
                    Symbol = symbol,
                    Quantity = market.Positions(symbol).Sum(p => Math.Abs(p.Quantity)),
                    Timestamp = DateTime.UtcNow
                });
        }

        /// <summary>The stand-in exchange's mark price is its last price; the funding is what was fed for the symbol.</summary>
        private static BitgetFuturesTicker Ticker(StandInMarket market, StandInTicker t)
        {
            var ticker = BitgetMap.Ticker<BitgetFuturesTicker>(t);
            ticker.MarkPrice = t.LastPrice;
            ticker.FundingRate = market.Funding(t.Symbol)?.Rate;
            ticker.NextFundingTime = market.Funding(t.Symbol)?.NextFundingTime;
            return ticker;
        }
    }

    public class BitgetRestClientFuturesApiV2Account
    {
        private readonly StandInExchange _exchange;

        internal BitgetRestClientFuturesApiV2Account(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<WebCallResult<BitgetFuturesBalance[]>> GetBalancesAsync(BitgetProductTypeV2 productType, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/account/accounts", market.Balances.Select(b => Balance(market, b, null)).ToArray());
        }

        /// <summary>The margin asset's balance as seen from one symbol (with the symbol's leverage).</summary>
        public Task<WebCallResult<BitgetFuturesBalance>> GetBalanceAsync(BitgetProductTypeV2 productType, string symbol, string marginAsset,
            CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return market.Instrument(symbol) == null
                ? BitgetMap.Fail<BitgetFuturesBalance>(market, "api/v2/mix/account/account", $"Symbol {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(market, "api/v2/mix/account/account", Balance(market, market.Balance(marginAsset), symbol));
        }

        public Task<WebCallResult> SetLeverageAsync(BitgetProductTypeV2 productType, string symbol, string marginAsset, int leverage,
            PositionSide? side = null, CancellationToken ct = default)
        {
            // The margin asset and side are ignored here; Bitget.Net sends them with the request.
            var market = BitgetMap.Futures(_exchange, productType);
            return Dataless(StandInCall.From(market, "api/v2/mix/account/set-leverage", market.SetLeverage(symbol, leverage), l => l, HttpMethod.Post));
        }

        private static BitgetFuturesBalance Balance(StandInMarket market, StandInBalance balance, string? symbol)
        {
            var unrealized = market.Positions().Where(p => BitgetMap.Same(p.MarginAsset, balance.Asset)).Sum(p => p.UnrealizedPnl);
            return new BitgetFuturesBalance
            {
                MarginAsset = balance.Asset,
                Available = balance.Available,
                Locked = balance.Total - balance.Available,
                Equity = balance.Total + unrealized,
                UnrealizedProfitAndLoss = unrealized,
                CrossMarginLeverage = symbol == null ? null : market.Leverage(symbol)
            };
        }

        private static async Task<WebCallResult> Dataless<T>(Task<WebCallResult<T>> call) => (await call).AsDataless();
    }

    public class BitgetRestClientFuturesApiV2Trading
    {
        private readonly StandInExchange _exchange;

        internal BitgetRestClientFuturesApiV2Trading(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<WebCallResult<BitgetOrderId>> PlaceOrderAsync(BitgetProductTypeV2 productType, string symbol, string marginCoin, OrderSide side,
            OrderType orderType, MarginMode marginMode, decimal quantity, decimal? price = null, Enums.V2.TimeInForce? timeInForce = null,
            bool? reduceOnly = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            // The margin coin and margin mode are ignored here; Bitget.Net sends them with the
            // order.
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.From(market, "api/v2/mix/order/place-order", market.PlaceOrder(symbol, BitgetMap.Side(side),
                orderType == OrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit, quantity, price, null, BitgetMap.TimeInForce(timeInForce),
                reduceOnly ?? false, clientOrderId: clientOrderId), BitgetMap.OrderId);
        }

        /// <summary>A trigger order: fires when the price reaches the trigger price from where it stands now.</summary>
        public Task<WebCallResult<BitgetOrderId>> PlaceTriggerOrderAsync(BitgetProductTypeV2 productType, string symbol, string marginCoin,
            TriggerPlanType planType, MarginMode marginMode, OrderSide side, OrderType orderType, decimal quantity, decimal triggerPrice,
            decimal? price = null, TriggerPriceType? triggerType = null, bool? reduceOnly = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            // The margin coin, margin mode, plan type and trigger price type are ignored here, so
            // every order is tagged NormalPlan; Bitget.Net sends all of them.
            var market = BitgetMap.Futures(_exchange, productType);
            var limit = orderType == OrderType.Limit;
            var type = BitgetMap.TriggerType(side, triggerPrice, market.LastPrice(symbol), limit);
            var result = StandInOrderTags.Placing(market, symbol, new BitgetMap.TriggerTag(TriggerOrderPlanType.NormalPlan, orderType),
                () => market.PlaceOrder(symbol, BitgetMap.Side(side), type, quantity, limit ? price : null, triggerPrice, reduceOnly: reduceOnly ?? false,
                    clientOrderId: clientOrderId));
            return StandInCall.From(market, "api/v2/mix/order/place-plan-order", result, BitgetMap.OrderId);
        }

        /// <summary>
        /// A take profit or stop loss on the position held on <paramref name="side"/>: a reduce-only market order on the other side once
        /// the price reaches the trigger (the whole position when no quantity is given).
        /// </summary>
        public Task<WebCallResult<BitgetOrderId>> PlaceTpSlOrderAsync(BitgetProductTypeV2 productType, string symbol, string marginCoin, PlanType planType,
            decimal triggerPrice, TriggerPriceType? triggerType = null, OrderSide side = OrderSide.Buy, decimal? quantity = null, decimal? price = null,
            CancellationToken ct = default)
        {
            // The trigger price type and price are ignored here, so the order is always a market
            // order; Bitget.Net sends both.
            var market = BitgetMap.Futures(_exchange, productType);
            var takeProfit = planType == PlanType.PositionTakeProfit;
            var closing = side == OrderSide.Buy ? StandInSide.Sell : StandInSide.Buy;
            var type = takeProfit ? StandInOrderType.TakeProfitMarket : StandInOrderType.StopMarket;
            var tag = new BitgetMap.TriggerTag(takeProfit ? TriggerOrderPlanType.TakeProfit : TriggerOrderPlanType.StopLoss, OrderType.Market);
            var result = StandInOrderTags.Placing(market, symbol, tag, () => market.PlaceOrder(symbol, closing, type, quantity ?? 0, null, triggerPrice,
                reduceOnly: true, closePosition: quantity == null));
            return StandInCall.From(market, "api/v2/mix/order/place-tpsl-order", result, BitgetMap.OrderId);
        }

        public Task<WebCallResult<BitgetOrderId>> CancelOrderAsync(BitgetProductTypeV2 productType, string symbol, string? orderId = null,
            string? clientOrderId = null, string? marginCoin = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            if (orderId == null && clientOrderId == null)
                return BitgetMap.Fail<BitgetOrderId>(market, "api/v2/mix/order/cancel-order", "Either orderId or clientOid is required");
            return StandInCall.From(market, "api/v2/mix/order/cancel-order",
                market.CancelOrder(symbol, long.TryParse(orderId, out var id) ? id : null, clientOrderId), BitgetMap.OrderId);
        }

        /// <summary>Cancels waiting trigger orders of a symbol: the listed ones, or all of the plan type when none are listed.</summary>
        public Task<WebCallResult<BitgetOrderId[]>> CancelTriggerOrdersAsync(BitgetProductTypeV2 productType, CancelTriggerPlanTypeFilter? planType = null,
            string? symbol = null, string? marginCoin = null, IEnumerable<BitgetCancelOrderRequest>? orders = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            var ids = orders?.Select(o => o.OrderId).ToHashSet();
            var pending = market.OpenOrders(symbol).Where(BitgetMap.IsPendingTrigger).Where(o =>
            {
                if (ids != null)
                    return ids.Contains(o.Id.ToString());
                var kind = StandInOrderTags.Get<BitgetMap.TriggerTag>(market, o)?.PlanType ?? TriggerOrderPlanType.NormalPlan;
                return planType switch
                {
                    CancelTriggerPlanTypeFilter.Profit => kind == TriggerOrderPlanType.TakeProfit,
                    CancelTriggerPlanTypeFilter.Loss => kind == TriggerOrderPlanType.StopLoss,
                    CancelTriggerPlanTypeFilter.NormalPlan => kind == TriggerOrderPlanType.NormalPlan,
                    _ => true
                };
            }).ToList();
            if (ids != null && pending.Count < ids.Count)
                return BitgetMap.Fail<BitgetOrderId[]>(market, "api/v2/mix/order/cancel-plan-order", "Order does not exist", ErrorType.UnknownOrder);
            var cancelled = pending.Select(o => market.CancelOrder(o.Symbol, o.Id)).Where(r => r.Success).Select(r => BitgetMap.OrderId(r.Data)).ToArray();
            return StandInCall.Ok(market, "api/v2/mix/order/cancel-plan-order", cancelled, HttpMethod.Post);
        }

        public Task<WebCallResult<BitgetFuturesOrders>> GetOpenOrdersAsync(BitgetProductTypeV2 productType, string? symbol = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/order/orders-pending", new BitgetFuturesOrders
            {
                Orders = market.OpenOrders(symbol).Where(o => !BitgetMap.IsPendingTrigger(o)).Select(o => new BitgetFuturesOrder
                {
                    OrderId = o.Id.ToString(),
                    ClientOrderId = o.ClientOrderId,
                    Symbol = o.Symbol,
                    Side = BitgetMap.Side(o.Side),
                    OrderType = BitgetMap.Type(o),
                    Status = BitgetMap.Status(o),
                    Price = o.Price,
                    AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    ReduceOnly = o.ReduceOnly,
                    CreateTime = o.CreateTime
                }).ToArray()
            });
        }

        /// <summary>Waiting trigger orders: the plain ones (Normal) or the take profits and stop losses.</summary>
        public Task<WebCallResult<BitgetFuturesTriggerOrders>> GetOpenTriggerOrdersAsync(BitgetProductTypeV2 productType, TriggerPlanTypeFilter planType,
            string? symbol = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/order/orders-plan-pending", new BitgetFuturesTriggerOrders
            {
                Orders = market.OpenOrders(symbol).Where(BitgetMap.IsPendingTrigger).Select(o => BitgetMap.FuturesTrigger(market, o))
                    .Where(o => (o.PlanType == TriggerOrderPlanType.NormalPlan) == (planType == TriggerPlanTypeFilter.Normal)).ToArray()
            });
        }

        public Task<WebCallResult<BitgetPosition[]>> GetPositionsAsync(BitgetProductTypeV2 productType, string? marginAsset = null, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Ok(market, "api/v2/mix/position/all-position", market.Positions()
                .Where(p => marginAsset == null || BitgetMap.Same(p.MarginAsset, marginAsset))
                .Select(BitgetMap.Position<BitgetPosition>).ToArray());
        }
    }

    public class BitgetSocketClientFuturesApiV2
    {
        private readonly StandInExchange _exchange;

        internal BitgetSocketClientFuturesApiV2(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>The stand-in exchange's mark price is its last price.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(BitgetProductTypeV2 productType, string symbol,
            Action<DataEvent<BitgetFuturesTickerUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnTicker(symbol, t => handler(new DataEvent<BitgetFuturesTickerUpdate[]>(
                [new BitgetFuturesTickerUpdate
                {
                    Symbol = t.Symbol,
                    LastPrice = t.LastPrice,
                    MarkPrice = t.LastPrice,
                    BaseVolume = t.Volume,
                    ChangePercentage = t.PriceChangePercent,
                    Timestamp = t.Time
                }], t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(BitgetProductTypeV2 productType, string symbol,
            Action<DataEvent<BitgetTradeUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnTrade(symbol, t => handler(new DataEvent<BitgetTradeUpdate[]>(
                [BitgetMap.TradeUpdate(t)], t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(BitgetProductTypeV2 productType, string symbol, BitgetStreamKlineIntervalV2 interval,
            Action<DataEvent<BitgetKlineUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnKline(symbol, TimeSpan.FromSeconds((int)interval),
                k => handler(new DataEvent<BitgetKlineUpdate[]>([BitgetMap.Kline<BitgetKlineUpdate>(k)], symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(BitgetProductTypeV2 productType, Action<DataEvent<BitgetFuturesBalanceUpdate[]>> handler,
            CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Subscribed(market.OnBalance(b => handler(new DataEvent<BitgetFuturesBalanceUpdate[]>([new BitgetFuturesBalanceUpdate
            {
                MarginAsset = b.Asset,
                Available = b.Available,
                Frozen = b.Total - b.Available,
                UnrealizedPnl = market.Positions().Where(p => BitgetMap.Same(p.MarginAsset, b.Asset)).Sum(p => p.UnrealizedPnl)
            }], null, SocketUpdateType.Update, b.UpdateTime))));
        }

        /// <summary>Updates of the product type's orders (trigger orders once triggered).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(BitgetProductTypeV2 productType, Action<DataEvent<BitgetFuturesOrderUpdate[]>> handler,
            CancellationToken ct = default)
            => StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnOrder(o =>
            {
                if (o.StopPrice != null && !o.Triggered && o.Status is StandInOrderStatus.New or StandInOrderStatus.Canceled)
                    return;
                handler(new DataEvent<BitgetFuturesOrderUpdate[]>([new BitgetFuturesOrderUpdate
                {
                    OrderId = o.Id.ToString(),
                    Symbol = o.Symbol,
                    Side = BitgetMap.Side(o.Side),
                    OrderType = BitgetMap.Type(o),
                    Status = BitgetMap.Status(o),
                    Price = o.Price,
                    AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                    Quantity = o.Quantity,
                    QuantityFilled = o.QuantityFilled,
                    ReduceOnly = o.ReduceOnly,
                    Fees = BitgetMap.Fees(o),
                    UpdateTime = o.UpdateTime
                }], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        /// <summary>Updates of the product type's trigger, take-profit and stop-loss orders.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTriggerOrderUpdatesAsync(BitgetProductTypeV2 productType,
            Action<DataEvent<BitgetFuturesTriggerOrderUpdate[]>> handler, CancellationToken ct = default)
        {
            var market = BitgetMap.Futures(_exchange, productType);
            return StandInCall.Subscribed(market.OnOrder(o =>
            {
                if (o.StopPrice == null)
                    return;
                var order = BitgetMap.FuturesTrigger(market, o);
                handler(new DataEvent<BitgetFuturesTriggerOrderUpdate[]>([new BitgetFuturesTriggerOrderUpdate
                {
                    OrderId = order.OrderId,
                    Symbol = order.Symbol,
                    Side = order.Side,
                    OrderType = order.OrderType,
                    PlanType = order.PlanType switch
                    {
                        TriggerOrderPlanType.TakeProfit => UpdatePlanType.TakeProfit,
                        TriggerOrderPlanType.StopLoss => UpdatePlanType.StopLoss,
                        _ => UpdatePlanType.NormalPlan
                    },
                    Status = order.Status,
                    TriggerPrice = order.TriggerPrice,
                    Price = order.Price,
                    TakeProfitTriggerPrice = order.TakeProfitPrice,
                    StopLossTriggerPrice = order.StopLossPrice,
                    Quantity = o.Quantity,
                    ActualQuantity = o.QuantityFilled,
                    UpdateTime = o.UpdateTime
                }], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        /// <summary>Open positions as they change (a closed position is reported by the position history stream).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(BitgetProductTypeV2 productType, Action<DataEvent<BitgetPositionUpdate[]>> handler,
            CancellationToken ct = default)
            => StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnPosition(p =>
            {
                if (p.Quantity == 0)
                    return;
                var update = BitgetMap.Position<BitgetPositionUpdate>(p);
                update.RealizedProfitAndLoss = p.RealizedPnl;
                handler(new DataEvent<BitgetPositionUpdate[]>([update], p.Symbol, SocketUpdateType.Update, p.UpdateTime));
            }));

        /// <summary>A position closed: its side and the profit realised since it was opened.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToPositionHistoryUpdatesAsync(BitgetProductTypeV2 productType,
            Action<DataEvent<BitgetPositionHistoryUpdate[]>> handler, CancellationToken ct = default)
        {
            var open = new Dictionary<string, (bool Long, decimal RealizedAtOpen)>(StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(BitgetMap.Futures(_exchange, productType).OnPosition(p =>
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
                handler(new DataEvent<BitgetPositionHistoryUpdate[]>([new BitgetPositionHistoryUpdate
                {
                    Symbol = p.Symbol,
                    Side = was.Long ? PositionSide.Long : PositionSide.Short,
                    ProfitAndLoss = p.RealizedPnl - was.RealizedAtOpen,
                    UpdateTime = p.UpdateTime
                }], p.Symbol, SocketUpdateType.Update, p.UpdateTime));
            }));
        }
    }
}
