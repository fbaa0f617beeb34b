// Stand-in for Bybit.Net (not served here): the Bybit REST and socket clients. Each V5 API group answers from the stand-in exchange
// "Bybit" (markets "Spot", "Linear", ... by category) and maps its records onto the Bybit models; socket subscriptions are called
// back by the stand-in exchange. The unified account is the spot and linear accounts together.
using Bybit.Net.Clients.V5;
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using Bybit.Net.Objects.Models.V5;
using Bybit.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Bybit.Net.Interfaces.Clients
{
    public interface IBybitRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        BybitRestClientApi V5Api { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IBybitSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        BybitSocketClientSpotApi V5SpotApi { get; }
        BybitSocketClientLinearApi V5LinearApi { get; }
        BybitSocketClientPrivateApi V5PrivateApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace Bybit.Net.Clients
{
    public class BybitRestClient : ExchangeRestClient, IBybitRestClient
    {
        public BybitRestClient() : this(null, null, null)
        {
        }

        /// <summary>
        /// httpClient is ignored here; Bybit.Net sends its requests through it.
        /// </summary>
        public BybitRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BybitRestOptions>? options) : base(loggerFactory, "Bybit")
        {
            ClientOptions = options?.Value ?? new BybitRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            V5Api = new BybitRestClientApi(this);
        }

        public BybitRestOptions ClientOptions { get; }
        public BybitRestClientApi V5Api { get; }
    }

    public class BybitSocketClient : ExchangeSocketClient, IBybitSocketClient
    {
        public BybitSocketClient() : this(null, null)
        {
        }

        public BybitSocketClient(IOptions<BybitSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "Bybit")
        {
            ClientOptions = options?.Value ?? new BybitSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            V5SpotApi = new BybitSocketClientSpotApi(StandIn.Market("Spot"));
            V5LinearApi = new BybitSocketClientLinearApi(StandIn.Market("Linear"));
            V5PrivateApi = new BybitSocketClientPrivateApi(StandIn.Market("Spot"), StandIn.Market("Linear"));
        }

        public BybitSocketOptions ClientOptions { get; }
        public BybitSocketClientSpotApi V5SpotApi { get; }
        public BybitSocketClientLinearApi V5LinearApi { get; }
        public BybitSocketClientPrivateApi V5PrivateApi { get; }
    }
}

namespace Bybit.Net.Clients.V5
{
    /// <summary>
    /// The cancellation tokens of these calls go unused here, unlike in Bybit.Net.
    /// </summary>
    public class BybitRestClientApi
    {
        internal BybitRestClientApi(BaseClient client)
        {
            ExchangeData = new BybitRestClientApiExchangeData(client.StandIn);
            Account = new BybitRestClientApiAccount(client);
            Trading = new BybitRestClientApiTrading(client.StandIn);
        }

        public BybitRestClientApiExchangeData ExchangeData { get; }
        public BybitRestClientApiAccount Account { get; }
        public BybitRestClientApiTrading Trading { get; }
    }

    public class BybitRestClientApiExchangeData
    {
        private readonly StandInExchange _exchange;

        internal BybitRestClientApiExchangeData(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>
        /// Answers with the local clock, not the server time that Bybit.Net fetches.
        /// </summary>
        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_exchange.Market("Spot"), "v5/market/time", DateTime.UtcNow);

        public Task<WebCallResult<BybitResponse<BybitSpotSymbol>>> GetSpotSymbolsAsync(string? symbol = null, string? baseAsset = null,
            SymbolStatus? status = null, CancellationToken ct = default)
        {
            var market = _exchange.Market("Spot");
            var list = market.Instruments
                .Where(i => symbol == null || Same(i.Symbol, symbol))
                .Where(i => baseAsset == null || Same(i.BaseAsset, baseAsset))
                .Select(i => new BybitSpotSymbol
                {
                    Name = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = BybitMap.Status(i),
                    LotSizeFilter = new BybitSpotLotSizeFilter
                    {
                        BasePrecision = i.StepSize,
                        QuotePrecision = i.TickSize,
                        MinOrderQuantity = i.MinQuantity,
                        MaxOrderQuantity = i.MaxQuantity,
                        MinOrderValue = i.MinNotional
                    },
                    PriceFilter = new BybitPriceFilter { TickSize = i.TickSize }
                })
                .Where(s => status == null || s.Status == status)
                .ToArray();
            return StandInCall.Ok(market, "v5/market/instruments-info", new BybitResponse<BybitSpotSymbol> { Category = Category.Spot, List = list });
        }

        public Task<WebCallResult<BybitResponse<BybitLinearInverseSymbol>>> GetLinearInverseSymbolsAsync(Category category, string? symbol = null,
            string? baseAsset = null, SymbolStatus? status = null, int? limit = null, string? cursor = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var all = market.Instruments
                .Where(i => symbol == null || Same(i.Symbol, symbol))
                .Where(i => baseAsset == null || Same(i.BaseAsset, baseAsset))
                .Select(i => new BybitLinearInverseSymbol
                {
                    Name = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    Status = BybitMap.Status(i),
                    ContractType = i.DeliveryTime == null
                        ? category == Category.Inverse ? ContractTypeV5.InversePerpetual : ContractTypeV5.LinearPerpetual
                        : category == Category.Inverse ? ContractTypeV5.InverseFutures : ContractTypeV5.LinearFutures,
                    LotSizeFilter = new BybitLotSizeFilter
                    {
                        QuantityStep = i.StepSize,
                        MinOrderQuantity = i.MinQuantity,
                        MaxOrderQuantity = i.MaxQuantity,
                        MinNotionalValue = i.MinNotional
                    },
                    PriceFilter = new BybitPriceFilter { TickSize = i.TickSize },
                    LeverageFilter = new BybitLeverageFilter { MinLeverage = 1, MaxLeverage = i.MaxLeverage }
                })
                .Where(s => status == null || s.Status == status)
                .ToList();
            return StandInCall.Ok(market, "v5/market/instruments-info", BybitMap.Page(category, all, limit, cursor));
        }

        public Task<WebCallResult<BybitResponse<BybitSpotTicker>>> GetSpotTickersAsync(string? symbol = null, CancellationToken ct = default)
        {
            var market = _exchange.Market("Spot");
            var list = (symbol == null ? market.Tickers() : new[] { market.Ticker(symbol) }.OfType<StandInTicker>().ToList())
                .Select(t => new BybitSpotTicker
                {
                    Symbol = t.Symbol,
                    LastPrice = t.LastPrice,
                    HighPrice24h = t.HighPrice,
                    LowPrice24h = t.LowPrice,
                    Volume24h = t.Volume,
                    Turnover24h = t.QuoteVolume,
                    PriceChangePercentag24h = t.PriceChangePercent / 100m
                })
                .ToArray();
            return StandInCall.Ok(market, "v5/market/tickers", new BybitResponse<BybitSpotTicker> { Category = Category.Spot, List = list });
        }

        public Task<WebCallResult<BybitResponse<BybitLinearInverseTicker>>> GetLinearInverseTickersAsync(Category category, string? symbol = null,
            string? baseAsset = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            // The mark price here is the last price; Bybit reports a separate mark price.
            var list = (symbol == null ? market.Tickers() : new[] { market.Ticker(symbol) }.OfType<StandInTicker>().ToList())
                .Where(t => baseAsset == null || Same(market.Instrument(t.Symbol)?.BaseAsset ?? string.Empty, baseAsset))
                .Select(t => new BybitLinearInverseTicker
                {
                    Symbol = t.Symbol,
                    LastPrice = t.LastPrice,
                    MarkPrice = t.LastPrice,
                    FundingRate = market.Funding(t.Symbol)?.Rate,
                    NextFundingTime = market.Funding(t.Symbol)?.NextFundingTime,
                    Volume24h = t.Volume,
                    Turnover24h = t.QuoteVolume,
                    PriceChangePercentage24h = t.PriceChangePercent / 100m
                })
                .ToArray();
            return StandInCall.Ok(market, "v5/market/tickers", new BybitResponse<BybitLinearInverseTicker> { Category = category, List = list });
        }

        public Task<WebCallResult<BybitResponse<BybitKline>>> GetKlinesAsync(Category category, string symbol, KlineInterval interval,
            DateTime? startTime = null, DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var list = market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Select(k => new BybitKline
                {
                    StartTime = k.OpenTime,
                    OpenPrice = k.OpenPrice,
                    HighPrice = k.HighPrice,
                    LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice,
                    Volume = k.Volume,
                    QuoteVolume = k.QuoteVolume
                })
                .ToArray();
            return StandInCall.Ok(market, "v5/market/kline", new BybitResponse<BybitKline> { Category = category, List = list });
        }

        public Task<WebCallResult<BybitResponse<BybitTrade>>> GetTradeHistoryAsync(Category category, string symbol, string? baseAsset = null,
            int? limit = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var list = market.Trades(symbol, limit).Select(BybitMap.Trade).ToArray();
            return StandInCall.Ok(market, "v5/market/recent-trade", new BybitResponse<BybitTrade> { Category = category, List = list });
        }

        /// <summary>Open interest of the stand-in account's positions in the symbol by interval within the range, newest first.</summary>
        public Task<WebCallResult<BybitResponse<BybitOpenInterest>>> GetOpenInterestAsync(Category category, string symbol, OpenInterestInterval interval,
            DateTime? startTime = null, DateTime? endTime = null, int? limit = null, string? cursor = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            if (market.Instrument(symbol) == null)
                return StandInCall.Fail<BybitResponse<BybitOpenInterest>>(market, "v5/market/open-interest", BybitMap.UnknownSymbol(symbol));
            var list = market.OpenInterestHistory(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Reverse().Select(o => new BybitOpenInterest { OpenInterest = o.OpenInterest, Timestamp = o.Time }).ToArray();
            return StandInCall.Ok(market, "v5/market/open-interest", new BybitResponse<BybitOpenInterest> { Category = category, List = list });
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class BybitRestClientApiAccount
    {
        private readonly BaseClient _client;

        internal BybitRestClientApiAccount(BaseClient client)
        {
            _client = client;
        }

        public Task<WebCallResult<BybitApiKeyInfo>> GetApiKeyInfoAsync(CancellationToken ct = default)
        {
            var market = _client.StandIn.Market("Spot");
            // This only checks that a key is set; Bybit.Net asks the server, which checks both the
            // key and the signature.
            if (string.IsNullOrEmpty(_client.ApiCredentials?.Key))
                return StandInCall.Fail<BybitApiKeyInfo>(market, "v5/user/query-api",
                    new ServerError(10003, new ErrorInfo(ErrorType.Unauthorized, false, "API key is invalid")));
            return StandInCall.Ok(market, "v5/user/query-api", new BybitApiKeyInfo { ApiKey = _client.ApiCredentials!.Key! });
        }

        /// <summary>The balances of an account; the unified account holds the spot and linear balances together.</summary>
        public Task<WebCallResult<BybitResponse<BybitBalance>>> GetBalancesAsync(AccountType accountType, string? asset = null, CancellationToken ct = default)
        {
            var markets = BybitMap.AccountMarkets(_client.StandIn, accountType);
            var assets = markets.SelectMany(m => m.Balances.Select(b => b.Asset))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(a => asset == null || string.Equals(a, asset, StringComparison.OrdinalIgnoreCase))
                .Select(a => BybitMap.Asset(markets, a))
                .ToArray();
            var balance = new BybitBalance { AccountType = accountType, Assets = assets, TotalEquity = assets.Sum(a => a.UsdValue ?? 0) };
            return StandInCall.Ok(markets[0], "v5/account/wallet-balance", new BybitResponse<BybitBalance> { List = [balance] });
        }

        public Task<WebCallResult> SetLeverageAsync(Category category, string symbol, decimal buyLeverage, decimal sellLeverage, CancellationToken ct = default)
        {
            var market = _client.StandIn.Market(BybitMap.MarketName(category));
            // sellLeverage is dropped and buyLeverage is cut to a whole number here; Bybit.Net
            // sends both as given.
            var result = market.SetLeverage(symbol, (int)buyLeverage);
            return BybitMap.Dataless(StandInCall.From(market, "v5/position/set-leverage", result, l => l));
        }
    }

    public class BybitRestClientApiTrading
    {
        private readonly StandInExchange _exchange;

        internal BybitRestClientApiTrading(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>
        /// Places an order. A trigger price makes it a conditional order (rising or falling through the trigger per
        /// <paramref name="triggerDirection"/>, else from where the last price stands); a spot market buy is sized in the quote asset.
        /// </summary>
        public Task<WebCallResult<BybitOrderId>> PlaceOrderAsync(Category category, string symbol, OrderSide side, NewOrderType type, decimal quantity,
            decimal? price = null, bool? isLeverage = null, TriggerDirection? triggerDirection = null, OrderFilter? orderFilter = null,
            decimal? triggerPrice = null, TriggerType? triggerBy = null, decimal? orderIv = null, TimeInForce? timeInForce = null,
            PositionIdx? positionIdx = null, string? clientOrderId = null, bool? reduceOnly = null, bool? closeOnTrigger = null,
            CancellationToken ct = default)
        {
            // isLeverage, triggerBy, orderIv, positionIdx and closeOnTrigger are ignored here;
            // Bybit.Net sends them with the order.
            var market = _exchange.Market(BybitMap.MarketName(category));
            var last = market.LastPrice(symbol);
            if (category == Category.Spot && type == NewOrderType.Market && side == OrderSide.Buy && triggerPrice == null)
            {
                if (last is not > 0)
                    return StandInCall.Fail<BybitOrderId>(market, "v5/order/create",
                        new ServerError(170134, new ErrorInfo(ErrorType.RejectedOrder, false, $"No last price for {symbol} to size the order")), HttpMethod.Post);
                var step = market.Instrument(symbol)?.StepSize ?? 0;
                quantity /= last.Value;
                if (step > 0)
                    quantity = Math.Floor(quantity / step) * step;
            }

            var standInType = type == NewOrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit;
            StopOrderType? stopType = null;
            if (triggerPrice != null)
            {
                var rises = triggerDirection == null ? last == null || triggerPrice >= last : triggerDirection == TriggerDirection.Rise;
                // A buy triggered on the way up and a sell on the way down are stops; the other way round they take profit.
                var stop = rises == (side == OrderSide.Buy);
                standInType = (stop, type) switch
                {
                    (true, NewOrderType.Market) => StandInOrderType.StopMarket,
                    (true, _) => StandInOrderType.StopLimit,
                    (false, NewOrderType.Market) => StandInOrderType.TakeProfitMarket,
                    _ => StandInOrderType.TakeProfitLimit
                };
                stopType = orderFilter == OrderFilter.TpSlOrder ? StopOrderType.TpslOrder : StopOrderType.Stop;
            }

            var result = BybitMap.Placing(market, symbol, stopType, last, () => market.PlaceOrder(symbol, BybitMap.Side(side), standInType, quantity, price,
                triggerPrice, BybitMap.TimeInForce(timeInForce), reduceOnly ?? false, clientOrderId: clientOrderId));
            return StandInCall.From(market, "v5/order/create", result, BybitMap.OrderId);
        }

        public Task<WebCallResult<BybitOrderId>> CancelOrderAsync(Category category, string symbol, string? orderId = null, string? clientOrderId = null,
            OrderFilter? orderFilter = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            // orderFilter is ignored here; Bybit.Net passes it on to the server.
            var result = market.CancelOrder(symbol, long.TryParse(orderId, out var id) ? id : null, clientOrderId);
            return StandInCall.From(market, "v5/order/cancel", result, BybitMap.OrderId);
        }

        /// <summary>Cancels the orders one by one; fails with the first failure after trying all.</summary>
        public Task<WebCallResult<BybitOrderId[]>> CancelMultipleOrdersAsync(Category category, IEnumerable<BybitCancelOrderRequest> orderRequests,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var results = orderRequests
                .Select(r => market.CancelOrder(r.Symbol, long.TryParse(r.OrderId, out var id) ? id : null, r.ClientOrderId))
                .ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<BybitOrderId[]>(market, "v5/order/cancel-batch", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(market, "v5/order/cancel-batch", results.Select(r => BybitMap.OrderId(r.Data)).ToArray(), HttpMethod.Post);
        }

        /// <summary>Open orders, paged by <paramref name="cursor"/>.</summary>
        public Task<WebCallResult<BybitResponse<BybitOrder>>> GetOrdersAsync(Category category, string? symbol = null, string? baseAsset = null,
            string? settleAsset = null, string? orderId = null, string? clientOrderId = null, OrderFilter? orderFilter = null, int? limit = null,
            string? cursor = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            // orderFilter is ignored here; Bybit.Net passes it on as a filter.
            var orders = market.OpenOrders(symbol)
                .Where(o => orderId == null || o.Id.ToString() == orderId)
                .Where(o => clientOrderId == null || o.ClientOrderId == clientOrderId)
                .Where(o => baseAsset == null || Same(market.Instrument(o.Symbol)?.BaseAsset, baseAsset))
                .Where(o => settleAsset == null || Same(market.Instrument(o.Symbol)?.QuoteAsset, settleAsset))
                .Select(o => BybitMap.Order<BybitOrder>(market, o))
                .ToList();
            return StandInCall.Ok(market, "v5/order/realtime", BybitMap.Page(category, orders, limit, cursor));
        }

        /// <summary>Open positions, paged by <paramref name="cursor"/>.</summary>
        public Task<WebCallResult<BybitResponse<BybitPosition>>> GetPositionsAsync(Category category, string? symbol = null, string? baseAsset = null,
            string? settleAsset = null, int? limit = null, string? cursor = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var positions = market.Positions(symbol)
                .Where(p => settleAsset == null || Same(p.MarginAsset, settleAsset))
                .Where(p => baseAsset == null || Same(market.Instrument(p.Symbol)?.BaseAsset, baseAsset))
                .Select(p => BybitMap.Position<BybitPosition>(category, p))
                .ToList();
            return StandInCall.Ok(market, "v5/position/list", BybitMap.Page(category, positions, limit, cursor));
        }

        public Task<WebCallResult<BybitResponse<BybitUserTrade>>> GetUserTradesAsync(Category category, string? symbol = null, string? baseAsset = null,
            string? orderId = null, DateTime? startTime = null, DateTime? endTime = null, int? limit = null, string? cursor = null,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            var fills = market.Fills(symbol, long.TryParse(orderId, out var id) ? id : null)
                .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime))
                .Where(f => baseAsset == null || Same(market.Instrument(f.Symbol)?.BaseAsset, baseAsset))
                .ToList();
            // cursor is ignored and no next-page cursor is set; Bybit.Net pages these by cursor.
            if (limit is > 0)
                fills = fills.TakeLast(limit.Value).ToList();
            var list = fills.Select(f =>
            {
                var order = market.Order(f.Symbol, f.OrderId);
                return new BybitUserTrade
                {
                    Symbol = f.Symbol,
                    TradeId = f.Id.ToString(),
                    OrderId = f.OrderId.ToString(),
                    ClientOrderId = f.ClientOrderId,
                    Side = f.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                    Price = f.Price,
                    Quantity = f.Quantity,
                    QuantityRemaining = order == null ? null : order.Quantity - order.QuantityFilled,
                    Fee = f.Fee,
                    FeeAsset = f.FeeAsset,
                    Timestamp = f.Time
                };
            }).ToArray();
            return StandInCall.Ok(market, "v5/execution/list", new BybitResponse<BybitUserTrade> { Category = category, List = list });
        }

        /// <summary>
        /// Sets the take profit and/or stop loss of the position: each becomes a reduce-only trigger order on the closing side for
        /// the given size (the whole position when no size is given).
        /// </summary>
        public Task<WebCallResult> SetTradingStopAsync(Category category, string symbol, PositionIdx positionIdx, decimal? takeProfit = null,
            decimal? stopLoss = null, decimal? trailingStop = null, TriggerType? tpTriggerBy = null, TriggerType? slTriggerBy = null,
            decimal? activePrice = null, decimal? takeProfitQuantity = null, decimal? stopLossQuantity = null,
            StopLossTakeProfitMode? tpSlMode = null, decimal? takeProfitLimitPrice = null, decimal? stopLossLimitPrice = null,
            OrderType? takeProfitOrderType = null, OrderType? stopLossOrderType = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(BybitMap.MarketName(category));
            // This takes the symbol's first position and ignores positionIdx, trailingStop,
            // activePrice, tpSlMode and the trigger types; Bybit.Net sends all of these.
            var position = market.Positions(symbol).FirstOrDefault();
            if (position == null)
                return BybitMap.Dataless(StandInCall.Fail<object>(market, "v5/position/trading-stop",
                    new ServerError(10001, new ErrorInfo(ErrorType.InvalidParameter, false, $"No position on {symbol}")), HttpMethod.Post));
            var closing = position.Quantity > 0 ? StandInSide.Sell : StandInSide.Buy;
            var size = Math.Abs(position.Quantity);

            CallResult<StandInOrder>? Place(decimal? trigger, decimal? quantity, decimal? limitPrice, OrderType? orderType, bool stop, StopOrderType kind)
            {
                if (trigger is not > 0)
                    return null;
                var limit = orderType == Enums.OrderType.Limit;
                var standInType = stop
                    ? limit ? StandInOrderType.StopLimit : StandInOrderType.StopMarket
                    : limit ? StandInOrderType.TakeProfitLimit : StandInOrderType.TakeProfitMarket;
                return BybitMap.Placing(market, position.Symbol, kind, market.LastPrice(symbol), () => market.PlaceOrder(position.Symbol, closing, standInType,
                    quantity ?? size, limit ? limitPrice : null, trigger, reduceOnly: true, closePosition: quantity == null));
            }

            var results = new[]
            {
                Place(takeProfit, takeProfitQuantity, takeProfitLimitPrice, takeProfitOrderType, false, StopOrderType.TakeProfit),
                Place(stopLoss, stopLossQuantity, stopLossLimitPrice, stopLossOrderType, true, StopOrderType.StopLoss)
            }.OfType<CallResult<StandInOrder>>().ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return BybitMap.Dataless(failed != null
                ? StandInCall.Fail<object>(market, "v5/position/trading-stop", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok<object>(market, "v5/position/trading-stop", results.Count, HttpMethod.Post));
        }

        private static bool Same(string? a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class BybitSocketClientSpotApi
    {
        private readonly StandInMarket _market;

        internal BybitSocketClientSpotApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<BybitSpotTickerUpdate>> handler,
            CancellationToken ct = default)
            => SubscribeToTickerUpdatesAsync([symbol], handler, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<BybitSpotTickerUpdate>> handler,
            CancellationToken ct = default)
            => BybitMap.Tickers(_market, symbols, t => handler(new DataEvent<BybitSpotTickerUpdate>(new BybitSpotTickerUpdate
            {
                Symbol = t.Symbol,
                LastPrice = t.LastPrice,
                Volume24h = t.Volume,
                PricePercentage24h = t.PriceChangePercent / 100m
            }, t.Symbol, SocketUpdateType.Update, t.Time)));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BybitTrade[]>> handler, CancellationToken ct = default)
            => BybitMap.Trades(_market, symbol, handler);

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BybitKlineUpdate[]>> handler,
            CancellationToken ct = default)
            => BybitMap.Klines(_market, symbol, interval, handler);
    }

    public class BybitSocketClientLinearApi
    {
        private readonly StandInMarket _market;

        internal BybitSocketClientLinearApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<BybitLinearTickerUpdate>> handler,
            CancellationToken ct = default)
            => SubscribeToTickerUpdatesAsync([symbol], handler, ct);

        /// <summary>
        /// The mark price is the last price here, not Bybit's own mark price.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<BybitLinearTickerUpdate>> handler,
            CancellationToken ct = default)
            => BybitMap.Tickers(_market, symbols, t => handler(new DataEvent<BybitLinearTickerUpdate>(new BybitLinearTickerUpdate
            {
                Symbol = t.Symbol,
                LastPrice = t.LastPrice,
                MarkPrice = t.LastPrice,
                Volume24h = t.Volume,
                PricePercentage24h = t.PriceChangePercent / 100m
            }, t.Symbol, SocketUpdateType.Update, t.Time)));

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BybitTrade[]>> handler, CancellationToken ct = default)
            => BybitMap.Trades(_market, symbol, handler);

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BybitKlineUpdate[]>> handler,
            CancellationToken ct = default)
            => BybitMap.Klines(_market, symbol, interval, handler);
    }

    /// <summary>Account streams of the unified account (spot and linear markets).</summary>
    public class BybitSocketClientPrivateApi
    {
        private readonly StandInMarket _spot;
        private readonly StandInMarket _linear;

        internal BybitSocketClientPrivateApi(StandInMarket spot, StandInMarket linear)
        {
            _spot = spot;
            _linear = linear;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(Action<DataEvent<BybitOrderUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(BybitMap.Both(
                _spot.OnOrder(o => handler(Event(Update(_spot, Category.Spot, o), o.Symbol, o.UpdateTime))),
                _linear.OnOrder(o => handler(Event(Update(_linear, Category.Linear, o), o.Symbol, o.UpdateTime)))));

        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(Action<DataEvent<BybitPositionUpdate[]>> handler, CancellationToken ct = default)
            => StandInCall.Subscribed(_linear.OnPosition(p => handler(Event(BybitMap.Position<BybitPositionUpdate>(Category.Linear, p), p.Symbol, p.UpdateTime))));

        public Task<CallResult<UpdateSubscription>> SubscribeToWalletUpdatesAsync(Action<DataEvent<BybitBalance[]>> handler, CancellationToken ct = default)
        {
            var markets = new[] { _spot, _linear };
            void OnBalance(StandInBalance b) => handler(Event(new BybitBalance
            {
                AccountType = AccountType.Unified,
                Assets = [BybitMap.Asset(markets, b.Asset)]
            }, null, b.UpdateTime));
            return StandInCall.Subscribed(BybitMap.Both(_spot.OnBalance(OnBalance), _linear.OnBalance(OnBalance)));
        }

        private static BybitOrderUpdate Update(StandInMarket market, Category category, StandInOrder order)
        {
            var update = BybitMap.Order<BybitOrderUpdate>(market, order);
            update.Category = category;
            update.ExecutedFee = order.LastFill?.Fee;
            update.FeeAsset = order.LastFill?.FeeAsset;
            return update;
        }

        private static DataEvent<T[]> Event<T>(T data, string? symbol, DateTime time) => new([data], symbol, SocketUpdateType.Update, time);
    }

    /// <summary>Maps stand-in exchange records onto the Bybit models.</summary>
    internal static class BybitMap
    {
        private sealed record OrderTag(StopOrderType? Kind, decimal? LastPrice);

        public static string MarketName(Category category) => category.ToString();

        /// <summary>The markets an account type spans.</summary>
        public static StandInMarket[] AccountMarkets(StandInExchange exchange, AccountType accountType) => accountType switch
        {
            AccountType.Spot => [exchange.Market("Spot")],
            AccountType.Contract => [exchange.Market("Linear")],
            AccountType.Unified => [exchange.Market("Spot"), exchange.Market("Linear")],
            _ => [exchange.Market(accountType.ToString())]
        };

        public static SymbolStatus Status(StandInInstrument instrument)
            => !instrument.Trading ? SymbolStatus.Closed
                : instrument.ListedTime > DateTime.UtcNow ? SymbolStatus.PreLaunch
                : instrument.DeliveryTime <= DateTime.UtcNow ? SymbolStatus.Delivering
                : SymbolStatus.Trading;

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static StandInTimeInForce TimeInForce(TimeInForce? timeInForce) => timeInForce switch
        {
            Enums.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
            Enums.TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
            Enums.TimeInForce.PostOnly => StandInTimeInForce.PostOnly,
            _ => StandInTimeInForce.GoodTillCanceled
        };

        public static ServerError UnknownSymbol(string symbol) => new(10001, new ErrorInfo(ErrorType.UnknownSymbol, false, $"Unknown symbol {symbol}"));

        /// <summary>One page of <paramref name="items"/>; the cursor is the offset of the next page (empty after the last).</summary>
        public static BybitResponse<T> Page<T>(Category category, IReadOnlyList<T> items, int? limit, string? cursor)
        {
            var offset = int.TryParse(cursor, out var o) ? o : 0;
            var size = limit is > 0 ? limit.Value : items.Count;
            var page = items.Skip(offset).Take(size).ToArray();
            var next = offset + page.Length;
            return new BybitResponse<T> { Category = category, List = page, NextPageCursor = next < items.Count ? next.ToString() : string.Empty };
        }

        /// <summary>Places an order, remembering its stop order type and the last price when it was placed.</summary>
        public static CallResult<StandInOrder> Placing(StandInMarket market, string symbol, StopOrderType? kind, decimal? lastPrice,
            Func<CallResult<StandInOrder>> place)
            => StandInOrderTags.Placing(market, symbol, new OrderTag(kind, lastPrice), place);

        public static BybitOrderId OrderId(StandInOrder order) => new() { OrderId = order.Id.ToString(), ClientOrderId = order.ClientOrderId };

        public static T Order<T>(StandInMarket market, StandInOrder order) where T : BybitOrder, new()
        {
            var placed = StandInOrderTags.Get<OrderTag>(market, order) ?? new OrderTag(null, null);
            var conditional = order.StopPrice != null;
            return new T
            {
                OrderId = order.Id.ToString(),
                ClientOrderId = order.ClientOrderId,
                Symbol = order.Symbol,
                Side = order.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                OrderType = order.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit
                    ? OrderType.Limit
                    : OrderType.Market,
                Status = order.Status switch
                {
                    StandInOrderStatus.New when conditional && !order.Triggered => OrderStatus.Untriggered,
                    StandInOrderStatus.New => OrderStatus.New,
                    StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
                    StandInOrderStatus.Filled => OrderStatus.Filled,
                    StandInOrderStatus.Canceled when conditional && !order.Triggered => OrderStatus.Deactivated,
                    StandInOrderStatus.Canceled or StandInOrderStatus.Expired when order.QuantityFilled > 0 => OrderStatus.PartiallyFilledCanceled,
                    StandInOrderStatus.Rejected => OrderStatus.Rejected,
                    _ => OrderStatus.Cancelled
                },
                StopOrderType = conditional ? placed.Kind ?? StopOrderType.Stop : null,
                Price = order.Price,
                Quantity = order.Quantity,
                QuantityFilled = order.QuantityFilled,
                AveragePrice = order.QuantityFilled > 0 ? order.AveragePrice : null,
                TriggerPrice = order.StopPrice,
                LastPriceOnCreated = placed.LastPrice,
                ReduceOnly = order.ReduceOnly,
                CreateTime = order.CreateTime,
                UpdateTime = order.UpdateTime
            };
        }

        /// <summary>
        /// The one-way index and cross margin are fixed here; Bybit reports each position's own.
        /// </summary>
        public static T Position<T>(Category category, StandInPosition position) where T : BybitPosition, new() => new()
        {
            Category = category,
            Symbol = position.Symbol,
            PositionIdx = PositionIdx.MergedSingle,
            Side = position.Quantity > 0 ? PositionSide.Buy : position.Quantity < 0 ? PositionSide.Sell : PositionSide.None,
            Quantity = Math.Abs(position.Quantity),
            AveragePrice = position.EntryPrice,
            MarkPrice = position.MarkPrice,
            UnrealizedPnl = position.UnrealizedPnl,
            RealizedPnl = position.RealizedPnl,
            Leverage = position.Leverage,
            TradeMode = TradeMode.CrossMargin,
            UpdateTime = position.UpdateTime
        };

        /// <summary>
        /// One asset of an account over its markets: wallet balance, what is free, the open positions' profit in it, and the margin its
        /// open entry orders and positions hold (their value over the leverage; the stand-in exchange keeps no maintenance rate).
        /// </summary>
        public static BybitAssetBalance Asset(IReadOnlyList<StandInMarket> markets, string asset)
        {
            var balances = markets.Select(m => m.Balance(asset)).ToList();
            var positions = markets.SelectMany(m => m.Positions()).Where(p => string.Equals(p.MarginAsset, asset, StringComparison.OrdinalIgnoreCase)).ToList();
            var orderMargin = markets.Where(m => m.IsDerivatives).Sum(m => m.OpenOrders()
                .Where(o => !o.ReduceOnly && o.StopPrice == null && string.Equals(m.Instrument(o.Symbol)?.QuoteAsset, asset, StringComparison.OrdinalIgnoreCase))
                .Sum(o => (o.Quantity - o.QuantityFilled) * (o.Price ?? 0) / m.Leverage(o.Symbol)));
            var wallet = balances.Sum(b => b.Total);
            var unrealized = positions.Sum(p => p.UnrealizedPnl);
            var equity = wallet + unrealized;
            decimal? usdPrice = asset.StartsWith("USD", StringComparison.OrdinalIgnoreCase) ? 1m
                : markets.Select(m => m.LastPrice(asset + "USDT")).FirstOrDefault(p => p != null);
            return new BybitAssetBalance
            {
                Asset = asset,
                WalletBalance = wallet,
                AvailableToWithdraw = balances.Sum(b => b.Available),
                Locked = wallet - balances.Sum(b => b.Available),
                UnrealizedPnl = unrealized,
                RealizedPnl = positions.Sum(p => p.RealizedPnl),
                TotalOrderInitialMargin = orderMargin,
                TotalPositionInitialMargin = positions.Sum(p => Math.Abs(p.Quantity) * p.MarkPrice / p.Leverage),
                TotalPositionMaintenanceMargin = 0m,
                Equity = equity,
                UsdValue = usdPrice * equity
            };
        }

        public static BybitTrade Trade(StandInTrade trade) => new()
        {
            TradeId = trade.Id.ToString(),
            Symbol = trade.Symbol,
            Price = trade.Price,
            Quantity = trade.Quantity,
            Side = trade.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
            Timestamp = trade.Time
        };

        public static Task<CallResult<UpdateSubscription>> Tickers(StandInMarket market, IEnumerable<string> symbols, Action<StandInTicker> handler)
        {
            var wanted = new HashSet<string>(symbols, StringComparer.OrdinalIgnoreCase);
            return StandInCall.Subscribed(market.OnTicker(wanted.Count == 1 ? wanted.First() : null, t =>
            {
                if (wanted.Contains(t.Symbol))
                    handler(t);
            }));
        }

        public static Task<CallResult<UpdateSubscription>> Trades(StandInMarket market, string symbol, Action<DataEvent<BybitTrade[]>> handler)
            => StandInCall.Subscribed(market.OnTrade(symbol, t => handler(new DataEvent<BybitTrade[]>([Trade(t)], t.Symbol, SocketUpdateType.Update, t.Time))));

        public static Task<CallResult<UpdateSubscription>> Klines(StandInMarket market, string symbol, KlineInterval interval,
            Action<DataEvent<BybitKlineUpdate[]>> handler)
            => StandInCall.Subscribed(market.OnKline(symbol, TimeSpan.FromSeconds((int)interval), k => handler(new DataEvent<BybitKlineUpdate[]>(
            [
                new BybitKlineUpdate
                {
                    StartTime = k.OpenTime,
                    EndTime = k.CloseTime,
                    OpenPrice = k.OpenPrice,
                    HighPrice = k.HighPrice,
                    LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice,
                    Volume = k.Volume,
                    QuoteVolume = k.QuoteVolume,
                    Confirm = k.Final
                }
            ], symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        /// <summary>One subscription over two: closing it closes both, and their connection events are its own.</summary>
        public static UpdateSubscription Both(UpdateSubscription first, UpdateSubscription second) => UpdateSubscription.Combine(first, second);

        public static async Task<WebCallResult> Dataless<T>(Task<WebCallResult<T>> call) => (await call).AsDataless();
    }
}
