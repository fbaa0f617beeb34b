// Stand-in for Mexc.Net (not served here): the MEXC REST and socket clients. The spot API answers from the stand-in exchange "Mexc"
// market "Spot", the futures API from market "Futures" (quantities in contracts). Records are mapped onto the MEXC models; socket
// subscriptions are called back by the stand-in exchange. Plan, trailing and take-profit/stop-loss orders are stand-in trigger
// orders; a position's take profit and stop loss are one MEXC order made of two stand-in orders.
using System.Collections.Concurrent;
using Mexc.Net.Clients.FuturesApi;
using Mexc.Net.Clients.SpotApi;
using Mexc.Net.Enums;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Models;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using Mexc.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mexc.Net.Interfaces.Clients
{
    public interface IMexcRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        MexcRestClientSpotApi SpotApi { get; }
        MexcRestClientFuturesApi FuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IMexcSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        MexcSocketClientSpotApi SpotApi { get; }
        MexcSocketClientFuturesApi FuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace Mexc.Net.Clients
{
    public class MexcRestClient : ExchangeRestClient, IMexcRestClient
    {
        public MexcRestClient() : this(null, null, null)
        {
        }

        public MexcRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<MexcRestOptions>? options) : base(loggerFactory, "Mexc")
        {
            ClientOptions = options?.Value ?? new MexcRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new MexcRestClientSpotApi(this);
            FuturesApi = new MexcRestClientFuturesApi(this);
        }

        public MexcRestOptions ClientOptions { get; }
        public MexcRestClientSpotApi SpotApi { get; }
        public MexcRestClientFuturesApi FuturesApi { get; }
    }

    public class MexcSocketClient : ExchangeSocketClient, IMexcSocketClient
    {
        public MexcSocketClient() : this(null, null)
        {
        }

        public MexcSocketClient(IOptions<MexcSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Mexc")
        {
            ClientOptions = options?.Value ?? new MexcSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new MexcSocketClientSpotApi(StandIn.Market("Spot"));
            FuturesApi = new MexcSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public MexcSocketOptions ClientOptions { get; }
        public MexcSocketClientSpotApi SpotApi { get; }
        public MexcSocketClientFuturesApi FuturesApi { get; }
    }

    /// <summary>Maps stand-in exchange records onto the MEXC models and keeps what MEXC has beyond them (position ids, TP/SL pairs).</summary>
    internal static class MexcMap
    {
        private static readonly ConcurrentDictionary<string, long> PositionIds = new(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<long, TpSl> TpSls = new();
        private static long _lastId;

        /// <summary>What kind of MEXC order a stand-in trigger order is (plan, trailing, or one leg of a TP/SL) and the side it was placed with.</summary>
        public sealed record OrderTag(string Kind, FuturesOrderSide Side, long? TpSlId = null);

        /// <summary>A position's take profit and stop loss: the stand-in orders of its legs.</summary>
        public sealed class TpSl
        {
            public long Id { get; init; }
            public required string Symbol { get; init; }
            public long PositionId { get; init; }
            public PositionSide PositionSide { get; init; }
            public decimal? Quantity { get; set; }
            public long? TakeProfitOrderId { get; set; }
            public decimal? TakeProfitPrice { get; set; }
            public long? StopLossOrderId { get; set; }
            public decimal? StopLossPrice { get; set; }
        }

        /// <summary>Raised when the leverage of a futures symbol is set (symbol, leverage).</summary>
        public static event Action<string, int>? LeverageSet;

        public static void OnLeverageSet(string symbol, int leverage) => LeverageSet?.Invoke(symbol, leverage);

        public static long NextId() => Interlocked.Increment(ref _lastId);

        /// <summary>The id of the position of a symbol (one per symbol in one-way mode), the same for the life of the process.</summary>
        public static long PositionId(string symbol) => PositionIds.GetOrAdd(symbol, _ => NextId());

        public static string? SymbolOfPosition(long positionId) => PositionIds.FirstOrDefault(p => p.Value == positionId).Key;

        public static TpSl? FindTpSl(long id) => TpSls.GetValueOrDefault(id);

        public static IEnumerable<TpSl> TpSlsOfPosition(long positionId) => TpSls.Values.Where(t => t.PositionId == positionId);

        public static IEnumerable<TpSl> AllTpSls => TpSls.Values;

        public static void Keep(TpSl tpSl) => TpSls[tpSl.Id] = tpSl;

        public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool IsPendingTrigger(StandInOrder o) => o.StopPrice != null && !o.Triggered && o.IsOpen || o.Type == StandInOrderType.TrailingStopMarket && o.IsOpen;

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static StandInSide Side(FuturesOrderSide side) => side is FuturesOrderSide.OpenLong or FuturesOrderSide.CloseShort ? StandInSide.Buy : StandInSide.Sell;

        public static bool Closes(FuturesOrderSide side) => side is FuturesOrderSide.CloseLong or FuturesOrderSide.CloseShort;

        /// <summary>The MEXC side of a stand-in order: a reduce-only order closes, any other opens.</summary>
        public static FuturesOrderSide FuturesSide(StandInOrder o) => (o.Side, o.ReduceOnly || o.ClosePosition) switch
        {
            (StandInSide.Buy, false) => FuturesOrderSide.OpenLong,
            (StandInSide.Buy, true) => FuturesOrderSide.CloseShort,
            (StandInSide.Sell, false) => FuturesOrderSide.OpenShort,
            _ => FuturesOrderSide.CloseLong
        };

        public static bool IsLimit(StandInOrder o) => o.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit;

        public static TpSlStatus TriggerStatus(StandInOrder o)
            => o.Triggered || o.Status is StandInOrderStatus.Filled or StandInOrderStatus.PartiallyFilled ? TpSlStatus.Executed
                : o.IsOpen ? TpSlStatus.Untriggered
                : o.Status == StandInOrderStatus.Rejected ? TpSlStatus.Failed
                : TpSlStatus.Cancelled;

        public static MexcOrder SpotOrder(StandInOrder o) => new()
        {
            OrderId = o.Id.ToString(),
            ClientOrderId = o.ClientOrderId,
            Symbol = o.Symbol,
            Side = Side(o.Side),
            OrderType = o.TimeInForce switch
            {
                StandInTimeInForce.PostOnly => OrderType.LimitMaker,
                StandInTimeInForce.ImmediateOrCancel => OrderType.ImmediateOrCancel,
                StandInTimeInForce.FillOrKill => OrderType.FillOrKill,
                _ => IsLimit(o) ? OrderType.Limit : OrderType.Market
            },
            Status = SpotStatus(o),
            Price = o.Price ?? 0,
            StopPrice = o.StopPrice,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            Timestamp = o.UpdateTime
        };

        public static OrderStatus SpotStatus(StandInOrder o) => o.Status switch
        {
            StandInOrderStatus.New => OrderStatus.New,
            StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
            StandInOrderStatus.Filled => OrderStatus.Filled,
            _ when o.QuantityFilled > 0 => OrderStatus.PartiallyCanceled,
            _ => OrderStatus.Canceled
        };

        public static MexcFuturesOrder FuturesOrder(StandInOrder o) => new()
        {
            OrderId = o.Id,
            Symbol = o.Symbol,
            OrderSide = FuturesSide(o),
            OrderType = o.TimeInForce switch
            {
                StandInTimeInForce.PostOnly => FuturesOrderType.PostOnly,
                StandInTimeInForce.ImmediateOrCancel => FuturesOrderType.ImmediateOrCancel,
                StandInTimeInForce.FillOrKill => FuturesOrderType.FillOrKill,
                _ => IsLimit(o) ? FuturesOrderType.Limit : FuturesOrderType.Market
            },
            Status = o.Status switch
            {
                StandInOrderStatus.New or StandInOrderStatus.PartiallyFilled => FuturesOrderStatus.Untriggered,
                StandInOrderStatus.Filled => FuturesOrderStatus.Filled,
                StandInOrderStatus.Canceled => FuturesOrderStatus.Canceled,
                _ => FuturesOrderStatus.Invalid
            },
            Price = IsLimit(o) ? o.Price : null,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
            ReduceOnly = o.ReduceOnly,
            TotalFee = o.LastFill?.Fee,
            FeeAsset = o.LastFill?.FeeAsset,
            CreateTime = o.CreateTime,
            UpdateTime = o.UpdateTime
        };

        /// <summary>
        /// Margin type is always Cross here, while MEXC reports the position's own margin type,
        /// isolated included.
        /// </summary>
        public static T Position<T>(StandInPosition p) where T : MexcPosition, new() => new()
        {
            PositionId = PositionId(p.Symbol),
            Symbol = p.Symbol,
            PositionSide = p.Quantity >= 0 ? PositionSide.Long : PositionSide.Short,
            Status = p.Quantity == 0 ? PositionStatus.Closed : PositionStatus.Holding,
            MarginType = MarginType.Cross,
            PositionSize = Math.Abs(p.Quantity),
            HoldAveragePrice = p.EntryPrice,
            Leverage = p.Leverage,
            Pnl = p.UnrealizedPnl,
            RealisedPnl = p.RealizedPnl,
            UpdateTime = p.UpdateTime
        };

        /// <summary>The TP/SL order as its legs stand now (with <paramref name="current"/>, a leg that may still be being placed).</summary>
        public static MexcTpSlOrder TpSlOrder(StandInMarket market, TpSl tpSl, StandInOrder? current = null)
        {
            var legs = new[] { tpSl.TakeProfitOrderId, tpSl.StopLossOrderId }.OfType<long>()
                .Select(id => market.Order(tpSl.Symbol, id)).OfType<StandInOrder>().ToList();
            if (current != null && legs.All(l => l.Id != current.Id))
                legs.Add(current);
            var statuses = legs.Select(TriggerStatus).ToList();
            var status = statuses.Contains(TpSlStatus.Executed) ? TpSlStatus.Executed
                : statuses.Contains(TpSlStatus.Untriggered) ? TpSlStatus.Untriggered
                : statuses.Contains(TpSlStatus.Failed) ? TpSlStatus.Failed
                : TpSlStatus.Cancelled;
            return new MexcTpSlOrder
            {
                Id = tpSl.Id,
                PositionId = tpSl.PositionId,
                Symbol = tpSl.Symbol,
                PositionSide = tpSl.PositionSide,
                TakeProfitPrice = tpSl.TakeProfitPrice,
                StopLossPrice = tpSl.StopLossPrice,
                Quantity = tpSl.Quantity,
                Status = status,
                IsFinished = legs.Count > 0 && legs.All(l => !l.IsOpen)
            };
        }

        public static MexcStopOrder StopOrder(StandInMarket market, StandInOrder o)
        {
            var tag = StandInOrderTags.Get<OrderTag>(market, o);
            var status = TriggerStatus(o);
            return new MexcStopOrder
            {
                Id = o.Id,
                Symbol = o.Symbol,
                Side = tag?.Side ?? FuturesSide(o),
                Quantity = o.Quantity,
                Price = IsLimit(o) ? o.Price : null,
                TriggerPrice = o.StopPrice ?? o.ActivationPrice,
                ReduceOnly = o.ReduceOnly,
                Status = status,
                IsFinished = status != TpSlStatus.Untriggered
            };
        }

        /// <summary>One subscription over several: closing it closes them all, and their connection events are its own.</summary>
        public static UpdateSubscription All(IReadOnlyList<UpdateSubscription> subscriptions)
            => subscriptions.Count == 1 ? subscriptions[0] : UpdateSubscription.Combine([.. subscriptions]);

        public static Task<WebCallResult<T>> Fail<T>(StandInMarket market, string path, string message, ErrorType type = ErrorType.InvalidParameter)
            => StandInCall.Fail<T>(market, path, new ServerError(600, new ErrorInfo(type, false, message)), HttpMethod.Post);

        public static async Task<WebCallResult> Dataless<T>(Task<WebCallResult<T>> call) => (await call).AsDataless();
    }
}

namespace Mexc.Net.Clients.SpotApi
{
    public class MexcRestClientSpotApi
    {
        internal MexcRestClientSpotApi(BaseClient client)
        {
            var market = client.StandIn.Market("Spot");
            ExchangeData = new MexcRestClientSpotApiExchangeData(market);
            Account = new MexcRestClientSpotApiAccount(client, market);
            Trading = new MexcRestClientSpotApiTrading(market);
        }

        public MexcRestClientSpotApiExchangeData ExchangeData { get; }
        public MexcRestClientSpotApiAccount Account { get; }
        public MexcRestClientSpotApiTrading Trading { get; }
    }

    public class MexcRestClientSpotApiExchangeData
    {
        private readonly StandInMarket _market;

        internal MexcRestClientSpotApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>
        /// The time is this machine's clock, not the exchange's as Mexc.Net would fetch it, so a
        /// clock offset never shows here. The cancellation token is ignored in this call and in
        /// every other call of these clients, while Mexc.Net cancels the request with it.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/time", DateTime.UtcNow);

        public Task<WebCallResult<MexcExchangeInfo>> GetExchangeInfoAsync(IEnumerable<string>? symbols = null, CancellationToken ct = default)
        {
            var wanted = symbols?.ToHashSet(StringComparer.OrdinalIgnoreCase);
            return StandInCall.Ok(_market, "api/v3/exchangeInfo", new MexcExchangeInfo
            {
                Symbols = _market.Instruments.Where(i => wanted == null || wanted.Contains(i.Symbol)).Select(i => new MexcSymbol
                {
                    Name = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = i.Trading ? SymbolStatus.Trading : SymbolStatus.BreakingTrading,
                    BaseAssetPrecision = i.QuantityPrecision,
                    QuoteAssetPrecision = i.PricePrecision,
                    QuoteQuantityPrecisionMarket = i.MinNotional
                }).ToArray()
            });
        }

        public Task<WebCallResult<MexcTicker>> GetTickerAsync(string symbol, CancellationToken ct = default)
        {
            var ticker = _market.Ticker(symbol);
            return ticker == null
                ? MexcMap.Fail<MexcTicker>(_market, "api/v3/ticker/24hr", $"Invalid symbol {symbol}", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v3/ticker/24hr", Ticker(ticker));
        }

        public Task<WebCallResult<MexcTicker[]>> GetTickersAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/ticker/24hr", _market.Tickers().Select(Ticker).ToArray());

        public Task<WebCallResult<MexcKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/klines", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit).Select(k => new MexcKline
            {
                OpenTime = k.OpenTime,
                OpenPrice = k.OpenPrice,
                HighPrice = k.HighPrice,
                LowPrice = k.LowPrice,
                ClosePrice = k.ClosePrice,
                Volume = k.Volume,
                QuoteVolume = k.QuoteVolume
            }).ToArray());

        public Task<WebCallResult<MexcAggregatedTrade[]>> GetAggregatedTradeHistoryAsync(string symbol, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/aggTrades", _market.Trades(symbol, limit, startTime, endTime).Select(t => new MexcAggregatedTrade
            {
                Id = t.Id,
                Price = t.Price,
                Quantity = t.Quantity,
                IsBuyerMaker = t.TakerSide == StandInSide.Sell,
                Timestamp = t.Time
            }).ToArray());

        private static MexcTicker Ticker(StandInTicker t) => new()
        {
            Symbol = t.Symbol,
            LastPrice = t.LastPrice,
            OpenPrice = t.OpenPrice,
            HighPrice = t.HighPrice,
            LowPrice = t.LowPrice,
            Volume = t.Volume,
            QuoteVolume = t.QuoteVolume,
            PriceChange = t.PriceChange,
            PriceChangePercentage = t.PriceChangePercent
        };
    }

    public class MexcRestClientSpotApiAccount
    {
        private readonly BaseClient _client;
        private readonly StandInMarket _market;

        internal MexcRestClientSpotApiAccount(BaseClient client, StandInMarket market)
        {
            _client = client;
            _market = market;
        }

        /// <summary>
        /// Only that an API key is set is checked here; MEXC checks the request signature made with
        /// key and secret, so a wrong secret passes here and fails there.
        /// </summary>
        public Task<WebCallResult<MexcAccountInfo>> GetAccountInfoAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_client.ApiCredentials?.Key)
                ? StandInCall.Fail<MexcAccountInfo>(_market, "api/v3/account", new ServerError(10072, new ErrorInfo(ErrorType.Unauthorized, false, "Api key info invalid")))
                : StandInCall.Ok(_market, "api/v3/account", new MexcAccountInfo
                {
                    Balances = _market.Balances.Select(b => new MexcAccountBalance { Asset = b.Asset, Available = b.Available, Locked = b.Total - b.Available, Total = b.Total }).ToArray()
                });

        /// <summary>A listen key for the user data streams (the stand-in exchange checks only that the client has an API key).</summary>
        public Task<WebCallResult<string>> StartUserStreamAsync(CancellationToken ct = default)
            => string.IsNullOrEmpty(_client.ApiCredentials?.Key)
                ? StandInCall.Fail<string>(_market, "api/v3/userDataStream", new ServerError(10072, new ErrorInfo(ErrorType.Unauthorized, false, "Api key info invalid")), HttpMethod.Post)
                : StandInCall.Ok(_market, "api/v3/userDataStream", $"standin-{MexcMap.NextId()}", HttpMethod.Post);

        /// <summary>
        /// Any non-empty listen key is kept alive here; MEXC refuses a key it does not know.
        /// </summary>
        public Task<WebCallResult> KeepAliveUserStreamAsync(string listenKey, CancellationToken ct = default)
            => MexcMap.Dataless(string.IsNullOrEmpty(listenKey)
                ? MexcMap.Fail<string>(_market, "api/v3/userDataStream", "Listen key is required")
                : StandInCall.Ok(_market, "api/v3/userDataStream", listenKey, HttpMethod.Put));
    }

    public class MexcRestClientSpotApiTrading
    {
        private readonly StandInMarket _market;

        internal MexcRestClientSpotApiTrading(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<MexcOrder>> PlaceOrderAsync(string symbol, OrderSide side, OrderType type, decimal? quantity = null, decimal? quoteQuantity = null,
            decimal? price = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            // MEXC fills a market order by quote amount itself; here the amount becomes a base
            // quantity at the given or last price (100 quote at a price of 25 gives 4), so what
            // fills can differ once the price moves.
            if (quantity == null && quoteQuantity != null)
            {
                var last = price ?? _market.LastPrice(symbol);
                if (last is not > 0)
                    return MexcMap.Fail<MexcOrder>(_market, "api/v3/order", $"No price for {symbol} to size the order", ErrorType.RejectedOrder);
                quantity = quoteQuantity / last.Value;
            }
            var standInType = type is OrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit;
            var timeInForce = type switch
            {
                OrderType.LimitMaker => StandInTimeInForce.PostOnly,
                OrderType.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
                OrderType.FillOrKill => StandInTimeInForce.FillOrKill,
                _ => StandInTimeInForce.GoodTillCanceled
            };
            return StandInCall.From(_market, "api/v3/order", _market.PlaceOrder(symbol, MexcMap.Side(side), standInType, quantity, price, null, timeInForce,
                clientOrderId: clientOrderId), MexcMap.SpotOrder);
        }

        public Task<WebCallResult<MexcOrder>> CancelOrderAsync(string symbol, string? orderId = null, string? clientOrderId = null, CancellationToken ct = default)
            => StandInCall.From(_market, "api/v3/order", _market.CancelOrder(symbol, long.TryParse(orderId, out var id) ? id : null, clientOrderId),
                MexcMap.SpotOrder, HttpMethod.Delete);

        public Task<WebCallResult<MexcOrder[]>> CancelAllOrdersAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/openOrders", _market.CancelAllOrders(symbol).Select(MexcMap.SpotOrder).ToArray(), HttpMethod.Delete);

        /// <summary>Open orders of a symbol (of every symbol when it is empty).</summary>
        public Task<WebCallResult<MexcOrder[]>> GetOpenOrdersAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v3/openOrders", _market.OpenOrders(string.IsNullOrEmpty(symbol) ? null : symbol).Select(MexcMap.SpotOrder).ToArray());

        public Task<WebCallResult<MexcUserTrade[]>> GetUserTradesAsync(string symbol, string? orderId = null, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
        {
            var fills = _market.Fills(symbol, long.TryParse(orderId, out var id) ? id : null)
                .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime)).ToList();
            if (limit is > 0)
                fills = fills.TakeLast(limit.Value).ToList();
            return StandInCall.Ok(_market, "api/v3/myTrades", fills.Select(f => new MexcUserTrade
            {
                TradeId = f.Id.ToString(),
                OrderId = f.OrderId.ToString(),
                Symbol = f.Symbol,
                IsBuyer = f.Side == StandInSide.Buy,
                Price = f.Price,
                Quantity = f.Quantity,
                Fee = f.Fee,
                FeeAsset = f.FeeAsset,
                Timestamp = f.Time
            }).ToArray());
        }
    }

    public class MexcSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal MexcSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<MexcStreamKline>> onData,
            CancellationToken ct = default)
            => SubscribeToKlineUpdatesAsync([symbol], interval, onData, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(IEnumerable<string> symbols, KlineInterval interval,
            Action<DataEvent<MexcStreamKline>> onData, CancellationToken ct = default)
            => StandInCall.Subscribed(MexcMap.All(symbols.Distinct(StringComparer.OrdinalIgnoreCase).Select(symbol =>
                _market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => onData(new DataEvent<MexcStreamKline>(new MexcStreamKline
                {
                    Symbol = symbol,
                    Interval = interval,
                    StartTime = k.OpenTime,
                    EndTime = k.CloseTime,
                    OpenPrice = k.OpenPrice,
                    HighPrice = k.HighPrice,
                    LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice,
                    Volume = k.Volume,
                    QuoteVolume = k.QuoteVolume
                }, symbol, SocketUpdateType.Update, DateTime.UtcNow)))).ToList()));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<MexcStreamTrade[]>> onData, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onData(new DataEvent<MexcStreamTrade[]>([new MexcStreamTrade
            {
                Price = t.Price,
                Quantity = t.Quantity,
                Side = MexcMap.Side(t.TakerSide),
                Timestamp = t.Time
            }], t.Symbol, SocketUpdateType.Update, t.Time))));

        /// <summary>
        /// The listen key is ignored here, as in the order and trade subscriptions below: every
        /// subscriber gets the account's updates, where MEXC streams only to a valid key.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToAccountUpdatesAsync(string listenKey, Action<DataEvent<MexcAccountUpdate>> onAccountUpdate,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnBalance(b => onAccountUpdate(new DataEvent<MexcAccountUpdate>(new MexcAccountUpdate
            {
                Asset = b.Asset,
                Free = b.Available,
                Frozen = b.Total - b.Available,
                Timestamp = b.UpdateTime
            }, null, SocketUpdateType.Update, b.UpdateTime))));

        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(string listenKey, Action<DataEvent<MexcUserOrderUpdate>> onOrderUpdate,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o => onOrderUpdate(new DataEvent<MexcUserOrderUpdate>(new MexcUserOrderUpdate
            {
                OrderId = o.Id.ToString(),
                ClientOrderId = o.ClientOrderId,
                Side = MexcMap.Side(o.Side),
                OrderType = MexcMap.SpotOrder(o).OrderType,
                Status = MexcMap.SpotStatus(o),
                Price = o.Price ?? 0,
                AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                Quantity = o.Quantity,
                QuantityRemaining = o.Quantity - o.QuantityFilled,
                Timestamp = o.UpdateTime
            }, o.Symbol, SocketUpdateType.Update, o.UpdateTime))));

        public Task<CallResult<UpdateSubscription>> SubscribeToUserTradeUpdatesAsync(string listenKey, Action<DataEvent<MexcUserTradeUpdate>> onTradeUpdate,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (o.LastFill is not { } fill)
                    return;
                onTradeUpdate(new DataEvent<MexcUserTradeUpdate>(new MexcUserTradeUpdate
                {
                    TradeId = fill.Id.ToString(),
                    OrderId = fill.OrderId.ToString(),
                    Price = fill.Price,
                    Quantity = fill.Quantity,
                    Fee = fill.Fee,
                    FeeAsset = fill.FeeAsset,
                    Timestamp = fill.Time
                }, o.Symbol, SocketUpdateType.Update, fill.Time));
            }));
    }
}

namespace Mexc.Net.Clients.FuturesApi
{
    public class MexcRestClientFuturesApi
    {
        internal MexcRestClientFuturesApi(BaseClient client)
        {
            var market = client.StandIn.Market("Futures");
            ExchangeData = new MexcRestClientFuturesApiExchangeData(market);
            Account = new MexcRestClientFuturesApiAccount(market);
            Trading = new MexcRestClientFuturesApiTrading(market);
        }

        public MexcRestClientFuturesApiExchangeData ExchangeData { get; }
        public MexcRestClientFuturesApiAccount Account { get; }
        public MexcRestClientFuturesApiTrading Trading { get; }
    }

    public class MexcRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal MexcRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contract/ping", DateTime.UtcNow);

        public Task<WebCallResult<MexcContract[]>> GetSymbolsAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contract/detail", _market.Instruments.Select(i => new MexcContract
            {
                Symbol = i.Symbol,
                DisplayName = i.Symbol,
                BaseAsset = i.BaseAsset,
                QuoteAsset = i.QuoteAsset,
                ContractSize = i.ContractSize,
                MinQuantity = i.MinQuantity,
                MaxQuantity = i.MaxQuantity,
                PriceScale = i.TickSize,
                PriceUnit = i.TickSize,
                QuantityScale = i.StepSize,
                MaxLeverage = i.MaxLeverage,
                ContractStatus = !i.Trading ? ContractStatus.Offline : i.ListedTime > DateTime.UtcNow ? ContractStatus.WaitingOpen : ContractStatus.Enabled
            }).ToArray());

        /// <summary>Tickers with the funding rate fed for each contract (0 when none was).</summary>
        public Task<WebCallResult<MexcFuturesTicker[]>> GetTickersAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contract/ticker", _market.Tickers().Select(t => new MexcFuturesTicker
            {
                Symbol = t.Symbol,
                LastPrice = t.LastPrice,
                FairPrice = t.LastPrice,
                Volume24 = t.Volume,
                Volume24h = t.Volume,
                Amount24 = t.QuoteVolume,
                RiseFallRate = t.PriceChangePercent / 100m,
                ChangePercentage = t.PriceChangePercent,
                FundingRate = _market.Funding(t.Symbol)?.Rate ?? 0,
                Timestamp = t.Time
            }).ToArray());

        public Task<WebCallResult<MexcFuturesKline[]>> GetKlinesAsync(string symbol, FuturesKlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contract/kline", _market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime).Select(k => new MexcFuturesKline
            {
                OpenTime = k.OpenTime,
                OpenPrice = k.OpenPrice,
                HighPrice = k.HighPrice,
                LowPrice = k.LowPrice,
                ClosePrice = k.ClosePrice,
                Volume = k.Volume,
                QuoteVolume = k.QuoteVolume
            }).ToArray());

        public Task<WebCallResult<MexcFuturesTrade[]>> GetRecentTradesAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/contract/deals", _market.Trades(symbol, limit).Select(t => new MexcFuturesTrade
            {
                Price = t.Price,
                Quantity = t.Quantity,
                Side = MexcMap.Side(t.TakerSide),
                Timestamp = t.Time
            }).ToArray());

        /// <summary>The funding rate and settlement time fed for the contract (rate 0 and no time when none was).</summary>
        public Task<WebCallResult<MexcFundingRate>> GetFundingRateAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? MexcMap.Fail<MexcFundingRate>(_market, "api/v1/contract/funding_rate", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/contract/funding_rate", new MexcFundingRate
                {
                    Symbol = symbol, FundingRate = _market.Funding(symbol)?.Rate ?? 0, NextSettleTime = _market.Funding(symbol)?.NextFundingTime
                });

        /// <summary>The stand-in exchange keeps no index price: null.</summary>
        public Task<WebCallResult<MexcIndexPrice>> GetIndexPriceAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? MexcMap.Fail<MexcIndexPrice>(_market, "api/v1/contract/index_price", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/contract/index_price", new MexcIndexPrice { Symbol = symbol });
    }

    public class MexcRestClientFuturesApiAccount
    {
        private readonly StandInMarket _market;

        internal MexcRestClientFuturesApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<MexcFuturesBalance[]>> GetBalancesAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/private/account/assets", _market.Balances.Select(b =>
            {
                var unrealized = _market.Positions().Where(p => MexcMap.Same(p.MarginAsset, b.Asset)).Sum(p => p.UnrealizedPnl);
                return new MexcFuturesBalance
                {
                    Asset = b.Asset,
                    AvailableBalance = b.Available,
                    FrozenBalance = b.Total - b.Available,
                    Equity = b.Total + unrealized,
                    UnrealizedPnl = unrealized
                };
            }).ToArray());

        /// <summary>
        /// Both sides get the symbol's one leverage and Cross margin, while MEXC reports each
        /// side's own leverage and margin type.
        /// </summary>
        public Task<WebCallResult<MexcLeverage[]>> GetLeverageAsync(string symbol, CancellationToken ct = default)
            => _market.Instrument(symbol) == null
                ? MexcMap.Fail<MexcLeverage[]>(_market, "api/v1/private/position/leverage", $"Contract {symbol} does not exist", ErrorType.UnknownSymbol)
                : StandInCall.Ok(_market, "api/v1/private/position/leverage", new[] { PositionSide.Long, PositionSide.Short }.Select(side => new MexcLeverage
                {
                    Symbol = symbol,
                    PositionType = side,
                    Leverage = _market.Leverage(symbol),
                    MarginType = MarginType.Cross
                }).ToArray());

        /// <summary>Sets the leverage of a symbol (or of the symbol of a position).</summary>
        public Task<WebCallResult> SetLeverageAsync(int leverage, long? positionId = null, MarginType? marginType = null, string? symbol = null,
            PositionSide? positionSide = null, CancellationToken ct = default)
        {
            symbol ??= positionId == null ? null : MexcMap.SymbolOfPosition(positionId.Value);
            if (symbol == null)
                return MexcMap.Dataless(MexcMap.Fail<int>(_market, "api/v1/private/position/change_leverage", "A symbol or position is needed"));
            var result = _market.SetLeverage(symbol, leverage);
            if (result.Success)
                MexcMap.OnLeverageSet(symbol, result.Data);
            return MexcMap.Dataless(StandInCall.From(_market, "api/v1/private/position/change_leverage", result, l => l, HttpMethod.Post));
        }

        /// <summary>The stand-in exchange keeps one position per symbol (one-way); hedge mode is refused.</summary>
        public Task<WebCallResult> SetPositionModeAsync(PositionMode positionMode, CancellationToken ct = default)
            => MexcMap.Dataless(positionMode == PositionMode.OneWay
                ? StandInCall.Ok(_market, "api/v1/private/position/change_position_mode", positionMode, HttpMethod.Post)
                : MexcMap.Fail<PositionMode>(_market, "api/v1/private/position/change_position_mode", "The stand-in exchange keeps one-way positions only"));
    }

    public class MexcRestClientFuturesApiTrading
    {
        private readonly StandInMarket _market;

        internal MexcRestClientFuturesApiTrading(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>Places an order of <paramref name="quantity"/> contracts; a close side only reduces the position.</summary>
        public Task<WebCallResult<MexcFuturesOrderResult>> PlaceOrderAsync(string symbol, FuturesOrderSide side, FuturesOrderType type, decimal quantity,
            int leverage, MarginType marginType, decimal? price = null, bool? reduceOnly = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            // Leverage and margin type are ignored here, while Mexc.Net sends them with the order.
            var timeInForce = type switch
            {
                FuturesOrderType.PostOnly => StandInTimeInForce.PostOnly,
                FuturesOrderType.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
                FuturesOrderType.FillOrKill => StandInTimeInForce.FillOrKill,
                _ => StandInTimeInForce.GoodTillCanceled
            };
            var result = _market.PlaceOrder(symbol, MexcMap.Side(side), type == FuturesOrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit,
                quantity, type == FuturesOrderType.Market ? null : price, null, timeInForce, reduceOnly == true || MexcMap.Closes(side), clientOrderId: clientOrderId);
            return StandInCall.From(_market, "api/v1/private/order/submit", result, o => new MexcFuturesOrderResult { OrderId = o.Id, ClientOrderId = o.ClientOrderId });
        }

        /// <summary>A plan order: fires when the price rises to (GreaterThanOrEqual) or falls to (LessThanOrEqual) the trigger.</summary>
        public Task<WebCallResult<long>> PlacePlanOrderAsync(string symbol, FuturesOrderSide side, FuturesOrderType type, decimal quantity, MarginType marginType,
            decimal triggerPrice, TriggerType triggerType, ExecuteCycle executeCycle, TriggerPriceType triggerPriceType, int leverage, decimal? price = null,
            CancellationToken ct = default)
        {
            // Execute cycle, trigger price type, leverage and margin type are ignored here, while
            // Mexc.Net sends them with the plan order.
            var buy = MexcMap.Side(side) == StandInSide.Buy;
            var limit = type != FuturesOrderType.Market;
            var stop = (triggerType == TriggerType.GreaterThanOrEqual) == buy;
            var standInType = (stop, limit) switch
            {
                (true, false) => StandInOrderType.StopMarket,
                (true, true) => StandInOrderType.StopLimit,
                (false, false) => StandInOrderType.TakeProfitMarket,
                _ => StandInOrderType.TakeProfitLimit
            };
            var result = StandInOrderTags.Placing(_market, symbol, new MexcMap.OrderTag("plan", side), () => _market.PlaceOrder(symbol, MexcMap.Side(side), standInType,
                quantity, limit ? price : null, triggerPrice, reduceOnly: MexcMap.Closes(side)));
            return StandInCall.From(_market, "api/v1/private/planorder/place", result, o => o.Id);
        }

        /// <summary>A trailing order: once the price reaches the activation price it follows it and fires when it turns back by the callback rate (percent).</summary>
        public Task<WebCallResult<long>> PlaceTrailingOrderAsync(string symbol, FuturesOrderSide side, decimal quantity, int leverage, MarginType marginType,
            TriggerPriceType triggerPriceType, CallbackType callbackType, decimal callbackRate, PositionMode positionMode, bool reduceOnly = false,
            decimal? activationPrice = null, CancellationToken ct = default)
        {
            // Trigger price type, position mode and leverage are ignored here, while Mexc.Net
            // sends them with the order.
            if (callbackType != CallbackType.Percentage)
                return MexcMap.Fail<long>(_market, "api/v1/private/trackorder/place", "The stand-in exchange takes the callback as a percentage");
            var result = StandInOrderTags.Placing(_market, symbol, new MexcMap.OrderTag("trailing", side), () => _market.PlaceOrder(symbol, MexcMap.Side(side),
                StandInOrderType.TrailingStopMarket, quantity, reduceOnly: reduceOnly || MexcMap.Closes(side), activationPrice: activationPrice, callbackRate: callbackRate));
            return StandInCall.From(_market, "api/v1/private/trackorder/place", result, o => o.Id);
        }

        /// <summary>
        /// The take profit and/or stop loss of a position: a reduce-only market order on the closing side for each price given, of
        /// <paramref name="volume"/> contracts (the whole position when none is given).
        /// </summary>
        public Task<WebCallResult<long>> PlaceTpSlOrderAsync(long positionId, decimal? volume = null, TriggerPriceType? tpTriggerPriceType = null,
            TriggerPriceType? slTriggerPriceType = null, decimal? stopLossPrice = null, decimal? takeProfitPrice = null, VolumeType? volumeType = null,
            CancellationToken ct = default)
        {
            // Both trigger price types and the volume type are ignored here, while Mexc.Net sends
            // them with the order.
            const string path = "api/v1/private/stoporder/place";
            var symbol = MexcMap.SymbolOfPosition(positionId);
            var position = symbol == null ? null : _market.Positions(symbol).FirstOrDefault();
            if (position == null)
                return MexcMap.Fail<long>(_market, path, $"Position {positionId} does not exist");
            var tpSl = new MexcMap.TpSl
            {
                Id = MexcMap.NextId(),
                Symbol = position.Symbol,
                PositionId = positionId,
                PositionSide = position.Quantity > 0 ? PositionSide.Long : PositionSide.Short,
                Quantity = volume
            };
            var error = PlaceLegs(tpSl, position, takeProfitPrice, stopLossPrice);
            return error != null ? MexcMap.Fail<long>(_market, path, error) : StandInCall.Ok(_market, path, tpSl.Id, HttpMethod.Post);
        }

        /// <summary>Moves the prices of a take-profit/stop-loss order: its legs are placed anew.</summary>
        public Task<WebCallResult> EditTpSlOrderAsync(long stopPlanOrderId, TriggerPriceType? tpTriggerPriceType = null, TriggerPriceType? slTriggerPriceType = null,
            decimal? stopLossPrice = null, decimal? takeProfitPrice = null, CancellationToken ct = default)
        {
            // Both trigger price types are ignored here, while Mexc.Net sends them with the
            // change.
            const string path = "api/v1/private/stoporder/change_plan_price";
            var tpSl = MexcMap.FindTpSl(stopPlanOrderId);
            var position = tpSl == null ? null : _market.Positions(tpSl.Symbol).FirstOrDefault();
            if (tpSl == null || position == null)
                return MexcMap.Dataless(MexcMap.Fail<long>(_market, path, $"Order {stopPlanOrderId} does not exist", ErrorType.UnknownOrder));
            CancelLegs(tpSl);
            var error = PlaceLegs(tpSl, position, takeProfitPrice, stopLossPrice);
            return MexcMap.Dataless(error != null ? MexcMap.Fail<long>(_market, path, error) : StandInCall.Ok(_market, path, tpSl.Id, HttpMethod.Post));
        }

        public Task<WebCallResult> CancelAllTpSlOrdersAsync(long positionId, CancellationToken ct = default)
        {
            foreach (var tpSl in MexcMap.TpSlsOfPosition(positionId))
                CancelLegs(tpSl);
            return MexcMap.Dataless(StandInCall.Ok(_market, "api/v1/private/stoporder/cancel_all", positionId, HttpMethod.Post));
        }

        /// <summary>Cancels the orders one by one; fails with the first failure after trying all.</summary>
        public Task<WebCallResult<long[]>> CancelOrdersAsync(IEnumerable<long> orderIds, CancellationToken ct = default)
        {
            var results = orderIds.Select(id => _market.OpenOrders().FirstOrDefault(o => o.Id == id) is { } o
                ? _market.CancelOrder(o.Symbol, id)
                : new CallResult<StandInOrder>(new ServerError(2040, new ErrorInfo(ErrorType.UnknownOrder, false, $"Order {id} does not exist")))).ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<long[]>(_market, "api/v1/private/order/cancel", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(_market, "api/v1/private/order/cancel", results.Select(r => r.Data.Id).ToArray(), HttpMethod.Post);
        }

        public Task<WebCallResult> CancelPlanOrdersAsync(IEnumerable<MexcCancelRequest> orders, CancellationToken ct = default)
        {
            var results = orders.Select(r => _market.CancelOrder(r.Symbol, r.OrderId)).ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return MexcMap.Dataless(failed != null
                ? StandInCall.Fail<int>(_market, "api/v1/private/planorder/cancel", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(_market, "api/v1/private/planorder/cancel", results.Count, HttpMethod.Post));
        }

        public Task<WebCallResult> CancelTrailingOrderAsync(string symbol, long orderId, CancellationToken ct = default)
            => MexcMap.Dataless(StandInCall.From(_market, "api/v1/private/trackorder/cancel", _market.CancelOrder(symbol, orderId), o => o.Id, HttpMethod.Post));

        public Task<WebCallResult<MexcFuturesOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/private/order/list/open_orders", _market.OpenOrders(symbol).Where(o => !MexcMap.IsPendingTrigger(o))
                .Select(MexcMap.FuturesOrder).ToArray());

        /// <summary>Plan orders in the given statuses.</summary>
        public Task<WebCallResult<MexcFuturesTriggerOrder[]>> GetTriggerOrdersAsync(string? symbol = null, IEnumerable<TpSlStatus>? status = null,
            CancellationToken ct = default)
        {
            var wanted = status?.ToHashSet();
            return StandInCall.Ok(_market, "api/v1/private/planorder/list/orders", _market.Orders(symbol)
                .Where(o => o.StopPrice != null && StandInOrderTags.Get<MexcMap.OrderTag>(_market, o)?.Kind == "plan")
                .Select(o => new MexcFuturesTriggerOrder
                {
                    Id = o.Id,
                    Symbol = o.Symbol,
                    Side = MexcMap.FuturesSide(o),
                    Quantity = o.Quantity,
                    Price = MexcMap.IsLimit(o) ? o.Price ?? 0 : 0,
                    TriggerPrice = o.StopPrice!.Value,
                    TriggerType = (o.Type is StandInOrderType.StopMarket or StandInOrderType.StopLimit) == (o.Side == StandInSide.Buy)
                        ? TriggerType.GreaterThanOrEqual : TriggerType.LessThanOrEqual,
                    Status = MexcMap.TriggerStatus(o),
                    CreateTime = o.CreateTime
                })
                .Where(o => wanted == null || wanted.Contains(o.Status)).ToArray());
        }

        public Task<WebCallResult<MexcTpSlOrder[]>> GetOpenTpSlOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/private/stoporder/open_orders", MexcMap.AllTpSls
                .Where(t => symbol == null || MexcMap.Same(t.Symbol, symbol))
                .Select(t => MexcMap.TpSlOrder(_market, t))
                .Where(t => !t.IsFinished).ToArray());

        public Task<WebCallResult<MexcPosition[]>> GetPositionsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/private/position/open_positions", _market.Positions(symbol).Select(MexcMap.Position<MexcPosition>).ToArray());

        private string? PlaceLegs(MexcMap.TpSl tpSl, StandInPosition position, decimal? takeProfitPrice, decimal? stopLossPrice)
        {
            var closing = position.Quantity > 0 ? StandInSide.Sell : StandInSide.Buy;
            var side = position.Quantity > 0 ? FuturesOrderSide.CloseLong : FuturesOrderSide.CloseShort;
            tpSl.TakeProfitOrderId = tpSl.StopLossOrderId = null;
            tpSl.TakeProfitPrice = takeProfitPrice;
            tpSl.StopLossPrice = stopLossPrice;
            MexcMap.Keep(tpSl);
            foreach (var (price, takeProfit) in new[] { (takeProfitPrice, true), (stopLossPrice, false) })
            {
                if (price is not > 0)
                    continue;
                var result = StandInOrderTags.Placing(_market, position.Symbol, new MexcMap.OrderTag("tpsl", side, tpSl.Id), () => _market.PlaceOrder(
                    position.Symbol, closing, takeProfit ? StandInOrderType.TakeProfitMarket : StandInOrderType.StopMarket, tpSl.Quantity ?? 0, null, price,
                    reduceOnly: true, closePosition: tpSl.Quantity == null));
                if (!result.Success)
                    return result.Error!.Message;
                if (takeProfit)
                    tpSl.TakeProfitOrderId = result.Data.Id;
                else
                    tpSl.StopLossOrderId = result.Data.Id;
            }
            CancelSiblingOnFill(tpSl);
            return null;
        }

        /// <summary>Once one leg fills, the other is cancelled (the position it guarded is closed).</summary>
        private void CancelSiblingOnFill(MexcMap.TpSl tpSl)
        {
            if (tpSl.TakeProfitOrderId is not { } tp || tpSl.StopLossOrderId is not { } sl)
                return;
            UpdateSubscription? watch = null;
            watch = _market.OnOrder(o =>
            {
                if (o.Id != tp && o.Id != sl || o.IsOpen)
                    return;
                watch?.CloseAsync();
                if (o.Status == StandInOrderStatus.Filled)
                    _market.CancelOrder(tpSl.Symbol, o.Id == tp ? sl : tp);
            });
        }

        private void CancelLegs(MexcMap.TpSl tpSl)
        {
            foreach (var id in new[] { tpSl.TakeProfitOrderId, tpSl.StopLossOrderId }.OfType<long>())
                _market.CancelOrder(tpSl.Symbol, id);
        }
    }

    public class MexcSocketClientFuturesApi
    {
        private readonly StandInMarket _market;

        internal MexcSocketClientFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        /// <summary>The stand-in exchange's mark price is its last price; the funding rate is the one fed for the contract.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTickersUpdatesAsync(Action<DataEvent<MexcFuturesTickerUpdate[]>> onData, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTicker(null, t => onData(new DataEvent<MexcFuturesTickerUpdate[]>([Ticker(t)], t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<MexcFuturesTickerUpdate>> onData, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTicker(symbol, t => onData(new DataEvent<MexcFuturesTickerUpdate>(Ticker(t), t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, FuturesKlineInterval interval, Action<DataEvent<MexcFuturesStreamKline>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => onData(new DataEvent<MexcFuturesStreamKline>(new MexcFuturesStreamKline
            {
                Symbol = symbol,
                Interval = interval,
                OpenTime = k.OpenTime,
                OpenPrice = k.OpenPrice,
                HighPrice = k.HighPrice,
                LowPrice = k.LowPrice,
                ClosePrice = k.ClosePrice,
                Volume = k.Volume,
                QuoteVolume = k.QuoteVolume
            }, symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<MexcFuturesTrade[]>> onData, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onData(new DataEvent<MexcFuturesTrade[]>([new MexcFuturesTrade
            {
                Price = t.Price,
                Quantity = t.Quantity,
                Side = MexcMap.Side(t.TakerSide),
                Timestamp = t.Time
            }], t.Symbol, SocketUpdateType.Update, t.Time))));

        /// <summary>
        /// The account's futures updates: balances, orders, positions, leverage (risk limit), plan and trailing orders (stop orders) and
        /// the take profits / stop losses of positions.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(Action<DataEvent<MexcFuturesBalanceUpdate>>? onBalanceUpdate = null,
            Action<DataEvent<MexcFuturesOrder>>? onOrderUpdate = null, Action<DataEvent<MexcPosition>>? onPositionUpdate = null,
            Action<DataEvent<MexcRiskLimit>>? onRiskLimitUpdate = null, Action<DataEvent<MexcStopOrder>>? onStopOrderUpdate = null,
            Action<DataEvent<MexcTpSlOrder>>? onTpSlUpdate = null, CancellationToken ct = default)
        {
            var balances = _market.OnBalance(b => onBalanceUpdate?.Invoke(new DataEvent<MexcFuturesBalanceUpdate>(new MexcFuturesBalanceUpdate
            {
                Asset = b.Asset,
                AvailableBalance = b.Available,
                FrozenBalance = b.Total - b.Available
            }, null, SocketUpdateType.Update, b.UpdateTime)));
            var orders = _market.OnOrder(o =>
            {
                var tag = StandInOrderTags.Get<MexcMap.OrderTag>(_market, o);
                if (tag?.Kind == "tpsl")
                {
                    if (tag.TpSlId is { } id && MexcMap.FindTpSl(id) is { } tpSl)
                        onTpSlUpdate?.Invoke(new DataEvent<MexcTpSlOrder>(MexcMap.TpSlOrder(_market, tpSl, o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                    // A leg that fires places its market order, which the order stream reports new, then filled (under the leg's id;
                    // the TP/SL order goes by its own).
                    if (o.LastFill != null)
                    {
                        var placed = o.Copy();
                        (placed.Status, placed.QuantityFilled, placed.QuoteQuantityFilled, placed.LastFill) = (StandInOrderStatus.New, 0, 0, null);
                        onOrderUpdate?.Invoke(new DataEvent<MexcFuturesOrder>(MexcMap.FuturesOrder(placed), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                        onOrderUpdate?.Invoke(new DataEvent<MexcFuturesOrder>(MexcMap.FuturesOrder(o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                    }
                    return;
                }
                if (tag != null && (MexcMap.IsPendingTrigger(o) || !o.Triggered && o.Status == StandInOrderStatus.Canceled))
                {
                    onStopOrderUpdate?.Invoke(new DataEvent<MexcStopOrder>(MexcMap.StopOrder(_market, o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                    return;
                }
                if (tag != null && o.StopPrice != null && o.Status != StandInOrderStatus.New)
                {
                    onStopOrderUpdate?.Invoke(new DataEvent<MexcStopOrder>(MexcMap.StopOrder(_market, o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                    // A plan order that fires places an order under an id of its own (here its fill's), reported new, then filled.
                    if (o.LastFill is { } fill)
                    {
                        var placed = o.Copy();
                        (placed.Status, placed.QuantityFilled, placed.QuoteQuantityFilled, placed.LastFill) = (StandInOrderStatus.New, 0, 0, null);
                        foreach (var order in new[] { MexcMap.FuturesOrder(placed), MexcMap.FuturesOrder(o) })
                        {
                            order.OrderId = fill.Id;
                            onOrderUpdate?.Invoke(new DataEvent<MexcFuturesOrder>(order, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                        }
                        return;
                    }
                }
                onOrderUpdate?.Invoke(new DataEvent<MexcFuturesOrder>(MexcMap.FuturesOrder(o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            });
            var positions = _market.OnPosition(p => onPositionUpdate?.Invoke(new DataEvent<MexcPosition>(MexcMap.Position<MexcPosition>(p), p.Symbol,
                SocketUpdateType.Update, p.UpdateTime)));
            void OnLeverage(string symbol, int leverage) => onRiskLimitUpdate?.Invoke(new DataEvent<MexcRiskLimit>(new MexcRiskLimit
            {
                Symbol = symbol,
                Leverage = leverage,
                PositionType = _market.Positions(symbol).FirstOrDefault()?.Quantity < 0 ? PositionSide.Short : PositionSide.Long
            }, symbol, SocketUpdateType.Update, DateTime.UtcNow));
            // Only leverage set through these clients in this process raises this event; MEXC
            // pushes a risk limit update for a change made anywhere.
            MexcMap.LeverageSet += OnLeverage;
            var leverages = new UpdateSubscription(() => MexcMap.LeverageSet -= OnLeverage);
            return StandInCall.Subscribed(MexcMap.All([balances, orders, positions, leverages]));
        }

        private MexcFuturesTickerUpdate Ticker(StandInTicker t) => new()
        {
            Symbol = t.Symbol,
            LastPrice = t.LastPrice,
            MarkPrice = t.LastPrice,
            Volume24h = t.Volume,
            ChangePercentage = t.PriceChangePercent,
            FundingRate = _market.Funding(t.Symbol)?.Rate ?? 0,
            Timestamp = t.Time
        };
    }
}
