// Stand-in for OKX.Net (not served here): the OKX REST and socket clients. The unified API answers from the stand-in exchange
// "OKX" (markets "Spot", "Swap", "Futures", "Margin" by instrument type; a symbol ending in -SWAP is a swap, one ending in a date a
// future, any other spot) and maps its records onto the OKX models; socket subscriptions are called back by the stand-in exchange.
// Derivative quantities are contracts (as in the stand-in exchange). Conditional (algo) orders are stand-in trigger orders.
using OKX.Net.Clients.UnifiedApi;
using OKX.Net.Enums;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Account;
using OKX.Net.Objects.Market;
using OKX.Net.Objects.Options;
using OKX.Net.Objects.Public;
using OKX.Net.Objects.Trade;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace OKX.Net.Interfaces.Clients
{
    public interface IOKXRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        OKXRestClientUnifiedApi UnifiedApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IOKXSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        OKXSocketClientUnifiedApi UnifiedApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace OKX.Net.Clients
{
    public class OKXRestClient : ExchangeRestClient, IOKXRestClient
    {
        public OKXRestClient() : this(null, null, null)
        {
        }

        public OKXRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<OKXRestOptions>? options) : base(loggerFactory, "OKX")
        {
            ClientOptions = options?.Value ?? new OKXRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            UnifiedApi = new OKXRestClientUnifiedApi(this);
        }

        public OKXRestOptions ClientOptions { get; }
        public OKXRestClientUnifiedApi UnifiedApi { get; }
    }

    public class OKXSocketClient : ExchangeSocketClient, IOKXSocketClient
    {
        public OKXSocketClient() : this(null, null)
        {
        }

        public OKXSocketClient(IOptions<OKXSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, "OKX")
        {
            ClientOptions = options?.Value ?? new OKXSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            UnifiedApi = new OKXSocketClientUnifiedApi(StandIn);
        }

        public OKXSocketOptions ClientOptions { get; }
        public OKXSocketClientUnifiedApi UnifiedApi { get; }
    }
}

namespace OKX.Net.Clients.UnifiedApi
{
    public class OKXRestClientUnifiedApi
    {
        internal OKXRestClientUnifiedApi(BaseClient client)
        {
            ExchangeData = new OKXRestClientUnifiedApiExchangeData(client.StandIn);
            Account = new OKXRestClientUnifiedApiAccount(client);
            Trading = new OKXRestClientUnifiedApiTrading(client.StandIn);
        }

        public OKXRestClientUnifiedApiExchangeData ExchangeData { get; }
        public OKXRestClientUnifiedApiAccount Account { get; }
        public OKXRestClientUnifiedApiTrading Trading { get; }
    }

    public class OKXRestClientUnifiedApiExchangeData
    {
        private readonly StandInExchange _exchange;

        internal OKXRestClientUnifiedApiExchangeData(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default)
            => StandInCall.Ok(_exchange.Market("Spot"), "api/v5/public/time", DateTime.UtcNow);

        public Task<WebCallResult<OKXInstrument[]>> GetSymbolsAsync(InstrumentType instrumentType, string? underlying = null, string? symbol = null,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            var list = market.Instruments
                .Select(i => OKXMap.Instrument(instrumentType, i))
                .Where(i => underlying == null || OKXMap.Same(i.Underlying, underlying))
                .Where(i => symbol == null || OKXMap.Same(i.Symbol, symbol))
                .ToArray();
            return StandInCall.Ok(market, "api/v5/public/instruments", list);
        }

        public Task<WebCallResult<OKXTicker>> GetTickerAsync(string symbol, CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            var ticker = market.Ticker(symbol);
            return ticker == null
                ? StandInCall.Fail<OKXTicker>(market, "api/v5/market/ticker", OKXMap.UnknownSymbol(symbol))
                : StandInCall.Ok(market, "api/v5/market/ticker", OKXMap.Ticker(market, ticker));
        }

        public Task<WebCallResult<OKXTicker[]>> GetTickersAsync(InstrumentType instrumentType, string? underlying = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            var list = market.Tickers()
                .Where(t => underlying == null || OKXMap.Same(OKXMap.Underlying(market.Instrument(t.Symbol)), underlying))
                .Select(t => OKXMap.Ticker(market, t))
                .ToArray();
            return StandInCall.Ok(market, "api/v5/market/tickers", list);
        }

        public Task<WebCallResult<OKXKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            var list = market.Klines(symbol, TimeSpan.FromSeconds((int)interval), startTime, endTime, limit)
                .Select(k => OKXMap.Kline(k))
                .ToArray();
            return StandInCall.Ok(market, "api/v5/market/candles", list);
        }

        /// <summary>The latest trades (at most <paramref name="limit"/>) from the given trade id or time on, per the pagination type.</summary>
        public Task<WebCallResult<OKXTrade[]>> GetTradeHistoryAsync(string symbol, TradeHistoryPaginationType? paginationType = null, long? fromTradeId = null,
            DateTime? fromTime = null, int? limit = null, CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            var trades = market.Trades(symbol, null, paginationType == TradeHistoryPaginationType.Timestamp ? fromTime : null)
                .Where(t => paginationType != TradeHistoryPaginationType.TradeId || fromTradeId == null || t.Id >= fromTradeId)
                .ToList();
            if (limit is > 0)
                trades = trades.TakeLast(limit.Value).ToList();
            return StandInCall.Ok(market, "api/v5/market/history-trades", trades.Select(t => OKXMap.Trade(t)).ToArray());
        }

        /// <summary>The funding fed for the swap (every swap with funding when null; an unknown symbol fails).</summary>
        public Task<WebCallResult<OKXFundingRate[]>> GetFundingRatesAsync(string? symbol, CancellationToken ct = default)
        {
            var market = _exchange.Market("Swap");
            return symbol != null && market.Instrument(symbol) == null
                ? StandInCall.Fail<OKXFundingRate[]>(market, "api/v5/public/funding-rate", OKXMap.UnknownSymbol(symbol))
                : StandInCall.Ok(market, "api/v5/public/funding-rate", market.Instruments.Where(i => symbol == null || OKXMap.Same(i.Symbol, symbol))
                    .Select(i => market.Funding(i.Symbol)).OfType<StandInFunding>()
                    .Select(f => new OKXFundingRate { Symbol = f.Symbol, FundingRate = f.Rate, NextFundingTime = f.NextFundingTime }).ToArray());
        }

        /// <summary>Open interest per instrument: the contracts the stand-in account holds in it.</summary>
        public Task<WebCallResult<OKXOpenInterest[]>> GetOpenInterestsAsync(InstrumentType instrumentType, string? instrumentFamily = null,
            string? instrument = null, CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            var now = DateTime.UtcNow;
            var list = market.Instruments
                .Where(i => instrument == null || OKXMap.Same(i.Symbol, instrument))
                .Where(i => instrumentFamily == null || OKXMap.Same(OKXMap.Underlying(i), instrumentFamily))
                .Select(i => new OKXOpenInterest
                {
                    InstrumentType = instrumentType,
                    Symbol = i.Symbol,
                    OpenInterest = market.Positions(i.Symbol).Sum(p => Math.Abs(p.Quantity)),
                    Time = now
                })
                .ToArray();
            return StandInCall.Ok(market, "api/v5/public/open-interest", list);
        }
    }

    public class OKXRestClientUnifiedApiAccount
    {
        private readonly BaseClient _client;

        internal OKXRestClientUnifiedApiAccount(BaseClient client)
        {
            _client = client;
        }

        /// <summary>The trading account: the spot, swap and futures balances together.</summary>
        public Task<WebCallResult<OKXAccountBalance>> GetAccountBalanceAsync(string? asset = null, CancellationToken ct = default)
        {
            var markets = OKXMap.AccountMarkets(_client.StandIn);
            var details = markets.SelectMany(m => m.Balances.Select(b => b.Asset))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(a => asset == null || OKXMap.Same(a, asset))
                .Select(a => OKXMap.Balance(markets, a))
                .ToArray();
            return StandInCall.Ok(markets[0], "api/v5/account/balance", new OKXAccountBalance { Details = details, UpdateTime = DateTime.UtcNow });
        }

        public Task<WebCallResult<OKXAccountConfiguration>> GetAccountConfigurationAsync(CancellationToken ct = default)
        {
            var market = _client.StandIn.Market("Spot");
            if (string.IsNullOrEmpty(_client.ApiCredentials?.Key))
                return StandInCall.Fail<OKXAccountConfiguration>(market, "api/v5/account/config",
                    new ServerError(50111, new ErrorInfo(ErrorType.Unauthorized, false, "Invalid OK-ACCESS-KEY")));
            return StandInCall.Ok(market, "api/v5/account/config", new OKXAccountConfiguration { ApiKey = _client.ApiCredentials!.Key!, PositionMode = PositionMode.NetMode });
        }

        public Task<WebCallResult<OKXPosition[]>> GetPositionsAsync(InstrumentType? instrumentType = null, string? symbol = null, CancellationToken ct = default)
        {
            var markets = instrumentType == null
                ? new[] { _client.StandIn.Market("Swap"), _client.StandIn.Market("Futures") }
                : new[] { _client.StandIn.Market(OKXMap.MarketName(instrumentType.Value)) };
            var list = markets.SelectMany(m => m.Positions(symbol).Select(p => OKXMap.Position(m, p))).ToArray();
            return StandInCall.Ok(markets[0], "api/v5/account/positions", list);
        }

        public Task<WebCallResult> SetLeverageAsync(int leverage, MarginMode marginMode, string? asset = null, string? symbol = null,
            PositionSide? positionSide = null, CancellationToken ct = default)
        {
            var market = symbol == null ? _client.StandIn.Market("Swap") : OKXMap.MarketOf(_client.StandIn, symbol);
            if (symbol == null)
                return OKXMap.Dataless(StandInCall.Fail<int>(market, "api/v5/account/set-leverage",
                    new ArgumentError("A symbol is needed to set the leverage"), HttpMethod.Post));
            return OKXMap.Dataless(StandInCall.From(market, "api/v5/account/set-leverage", market.SetLeverage(symbol, leverage), l => l));
        }
    }

    public class OKXRestClientUnifiedApiTrading
    {
        private readonly StandInExchange _exchange;

        internal OKXRestClientUnifiedApiTrading(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>Places an order; derivative quantities are contracts, a spot market buy is sized in the quote asset.</summary>
        public Task<WebCallResult<OKXOrderPlaceResponse>> PlaceOrderAsync(string symbol, OrderSide side, OrderType type, decimal quantity,
            decimal? price = null, PositionSide? positionSide = null, TradeMode? tradeMode = null, bool? reduceOnly = null, string? clientOrderId = null,
            CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            if (!market.IsDerivatives && type == OrderType.Market && side == OrderSide.Buy)
            {
                var last = market.LastPrice(symbol);
                if (last is not > 0)
                    return StandInCall.Fail<OKXOrderPlaceResponse>(market, "api/v5/trade/order",
                        new ServerError(51000, new ErrorInfo(ErrorType.RejectedOrder, false, $"No last price for {symbol} to size the order")), HttpMethod.Post);
                quantity /= last.Value;
            }

            var standInType = type == OrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit;
            var timeInForce = type switch
            {
                OrderType.PostOnly or OrderType.MarketMakerProtectionAndPostOnly => StandInTimeInForce.PostOnly,
                OrderType.FillOrKill => StandInTimeInForce.FillOrKill,
                OrderType.ImmediateOrCancel or OrderType.OptimalLimitOrder => StandInTimeInForce.ImmediateOrCancel,
                _ => StandInTimeInForce.GoodTillCanceled
            };
            var result = StandInOrderTags.Placing(market, symbol, new OKXMap.OrderTag(type, null), () => market.PlaceOrder(symbol, OKXMap.Side(side),
                standInType, quantity, price, null, timeInForce, reduceOnly ?? false,
                positionSide: positionSide is PositionSide.Long or PositionSide.Short ? positionSide.ToString() : null, clientOrderId: clientOrderId));
            return StandInCall.From(market, "api/v5/trade/order", result, o => new OKXOrderPlaceResponse { OrderId = o.Id, ClientOrderId = o.ClientOrderId });
        }

        /// <summary>
        /// Places a conditional order: it triggers when the last price reaches its take-profit trigger (else its stop-loss trigger)
        /// from where the price stands now, then orders at the matching order price (at market when none is given or it is -1).
        /// Trigger orders (<paramref name="triggerPrice"/>, <paramref name="triggerPriceType"/>) are not kept by the stand-in exchange.
        /// </summary>
        public Task<WebCallResult<OKXAlgoOrderResponse>> PlaceAlgoOrderAsync(string symbol, TradeMode tradeMode, OrderSide side, AlgoOrderType algoOrderType,
            decimal? quantity = null, string? quantityAsset = null, bool? reduceOnly = null, PositionSide? positionSide = null, string? clientOrderId = null,
            AlgoPriceType? takeProfitTriggerPriceType = null, decimal? takeProfitTriggerPrice = null, decimal? takeProfitOrderPrice = null,
            AlgoPriceType? stopLossTriggerPriceType = null, decimal? stopLossTriggerPrice = null, decimal? stopLossOrderPrice = null,
            AlgoPriceType? triggerPriceType = null, decimal? triggerPrice = null, CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            var takeProfit = takeProfitTriggerPrice != null;
            var trigger = takeProfitTriggerPrice ?? stopLossTriggerPrice;
            if (trigger is not > 0)
                return StandInCall.Fail<OKXAlgoOrderResponse>(market, "api/v5/trade/order-algo",
                    new ArgumentError("A take-profit or stop-loss trigger price is needed"), HttpMethod.Post);
            var orderPrice = takeProfit ? takeProfitOrderPrice : stopLossOrderPrice;
            var limit = orderPrice is > 0;
            var last = market.LastPrice(symbol);
            var rises = last == null || trigger >= last;
            // A buy triggered on the way up and a sell on the way down are stops; the other way round they take profit.
            var stop = rises == (side == OrderSide.Buy);
            var standInType = (stop, limit) switch
            {
                (true, false) => StandInOrderType.StopMarket,
                (true, true) => StandInOrderType.StopLimit,
                (false, false) => StandInOrderType.TakeProfitMarket,
                _ => StandInOrderType.TakeProfitLimit
            };
            var tag = new OKXMap.OrderTag(limit ? OrderType.Limit : OrderType.Market,
                new OKXMap.AlgoTag(takeProfit, trigger.Value, limit ? orderPrice : -1, positionSide));
            var result = StandInOrderTags.Placing(market, symbol, tag, () => market.PlaceOrder(symbol, OKXMap.Side(side), standInType,
                (quantity ?? 0), limit ? orderPrice : null, trigger, reduceOnly: reduceOnly ?? false,
                closePosition: quantity == null, clientOrderId: clientOrderId));
            return StandInCall.From(market, "api/v5/trade/order-algo", result, o => new OKXAlgoOrderResponse { AlgoId = o.Id.ToString(), ClientAlgoId = o.ClientOrderId });
        }

        public Task<WebCallResult<OKXOrderCancelResponse>> CancelOrderAsync(string symbol, long? orderId = null, string? clientOrderId = null,
            CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            return StandInCall.From(market, "api/v5/trade/cancel-order", market.CancelOrder(symbol, orderId, clientOrderId),
                o => new OKXOrderCancelResponse { OrderId = o.Id, ClientOrderId = o.ClientOrderId });
        }

        /// <summary>Cancels the orders one by one; fails with the first failure after trying all.</summary>
        public Task<WebCallResult<OKXOrderCancelResponse[]>> CancelMultipleOrdersAsync(IEnumerable<OKXOrderCancelRequest> orders, CancellationToken ct = default)
        {
            var results = orders.Select(r => OKXMap.MarketOf(_exchange, r.Symbol)
                .CancelOrder(r.Symbol, long.TryParse(r.OrderId, out var id) ? id : null, r.ClientOrderId)).ToList();
            var market = _exchange.Market("Spot");
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<OKXOrderCancelResponse[]>(market, "api/v5/trade/cancel-batch-orders", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(market, "api/v5/trade/cancel-batch-orders",
                    results.Select(r => new OKXOrderCancelResponse { OrderId = r.Data.Id, ClientOrderId = r.Data.ClientOrderId }).ToArray(), HttpMethod.Post);
        }

        /// <summary>Cancels the conditional orders one by one; fails with the first failure after trying all.</summary>
        public Task<WebCallResult<OKXAlgoOrderResponse[]>> CancelAlgoOrderAsync(IEnumerable<OKXAlgoOrderRequest> orders, CancellationToken ct = default)
        {
            var results = orders.Select(r => OKXMap.MarketOf(_exchange, r.Symbol)
                .CancelOrder(r.Symbol, long.TryParse(r.AlgoOrderId, out var id) ? id : -1)).ToList();
            var market = _exchange.Market("Spot");
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<OKXAlgoOrderResponse[]>(market, "api/v5/trade/cancel-algos", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(market, "api/v5/trade/cancel-algos",
                    results.Select(r => new OKXAlgoOrderResponse { AlgoId = r.Data.Id.ToString(), ClientAlgoId = r.Data.ClientOrderId }).ToArray(), HttpMethod.Post);
        }

        /// <summary>Open orders (conditional orders once triggered included).</summary>
        public Task<WebCallResult<OKXOrder[]>> GetOrdersAsync(InstrumentType? instrumentType = null, string? symbol = null, CancellationToken ct = default)
        {
            var markets = OKXMap.Markets(_exchange, instrumentType, symbol);
            var list = markets.SelectMany(m => m.OpenOrders(symbol).Where(o => !OKXMap.IsPendingAlgo(o)).Select(o => OKXMap.Order<OKXOrder>(m, o))).ToArray();
            return StandInCall.Ok(markets[0], "api/v5/trade/orders-pending", list);
        }

        /// <summary>Conditional orders waiting for their trigger.</summary>
        public Task<WebCallResult<OKXAlgoOrder[]>> GetAlgoOrderListAsync(AlgoOrderType algoOrderType, string? algoId = null, InstrumentType? instrumentType = null,
            string? symbol = null, CancellationToken ct = default)
        {
            var markets = OKXMap.Markets(_exchange, instrumentType, symbol);
            var list = markets.SelectMany(m => m.OpenOrders(symbol).Where(OKXMap.IsPendingAlgo).Select(o => OKXMap.Algo<OKXAlgoOrder>(m, o)))
                .Where(a => algoId == null || a.AlgoId == algoId)
                .ToArray();
            return StandInCall.Ok(markets[0], "api/v5/trade/orders-algo-pending", list);
        }

        public Task<WebCallResult<OKXUserTrade[]>> GetUserTradesAsync(InstrumentType? instrumentType = null, string? symbol = null, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default)
        {
            var markets = OKXMap.Markets(_exchange, instrumentType, symbol);
            var fills = markets.SelectMany(m => m.Fills(symbol).Select(f => (Market: m, Fill: f)))
                .Where(x => (startTime == null || x.Fill.Time >= startTime) && (endTime == null || x.Fill.Time <= endTime))
                .OrderBy(x => x.Fill.Time)
                .ToList();
            if (limit is > 0)
                fills = fills.TakeLast(limit.Value).ToList();
            var list = fills.Select(x => new OKXUserTrade
            {
                InstrumentType = OKXMap.InstrumentTypeOf(x.Market),
                Symbol = x.Fill.Symbol,
                TradeId = x.Fill.Id,
                OrderId = x.Fill.OrderId,
                OrderSide = x.Fill.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                FillPrice = x.Fill.Price,
                QuantityFilled = x.Fill.Quantity,
                Fee = -x.Fill.Fee,
                FeeAsset = x.Fill.FeeAsset,
                FillTime = x.Fill.Time
            }).ToArray();
            return StandInCall.Ok(markets[0], "api/v5/trade/fills", list);
        }
    }

    public class OKXSocketClientUnifiedApi
    {
        internal OKXSocketClientUnifiedApi(StandInExchange exchange)
        {
            ExchangeData = new OKXSocketClientUnifiedApiExchangeData(exchange);
            Trading = new OKXSocketClientUnifiedApiTrading(exchange);
            Account = new OKXSocketClientUnifiedApiAccount(exchange);
        }

        public OKXSocketClientUnifiedApiExchangeData ExchangeData { get; }
        public OKXSocketClientUnifiedApiTrading Trading { get; }
        public OKXSocketClientUnifiedApiAccount Account { get; }
    }

    public class OKXSocketClientUnifiedApiExchangeData
    {
        private readonly StandInExchange _exchange;

        internal OKXSocketClientUnifiedApiExchangeData(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<OKXTicker>> onData, CancellationToken ct = default)
            => SubscribeToTickerUpdatesAsync([symbol], onData, ct);

        public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<OKXTicker>> onData,
            CancellationToken ct = default)
        {
            var subscriptions = symbols.Distinct(StringComparer.OrdinalIgnoreCase).Select(s =>
            {
                var market = OKXMap.MarketOf(_exchange, s);
                return market.OnTicker(s, t => onData(new DataEvent<OKXTicker>(OKXMap.Ticker(market, t), t.Symbol, SocketUpdateType.Update, t.Time)));
            }).ToList();
            return StandInCall.Subscribed(OKXMap.All(subscriptions));
        }

        /// <summary>The mark price of the stand-in exchange is its last price.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToMarkPriceUpdatesAsync(string symbol, Action<DataEvent<OKXMarkPrice>> onData,
            CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            return StandInCall.Subscribed(market.OnTicker(symbol, t => onData(new DataEvent<OKXMarkPrice>(new OKXMarkPrice
            {
                InstrumentType = OKXMap.InstrumentTypeOf(market),
                Symbol = t.Symbol,
                MarkPrice = t.LastPrice,
                Time = t.Time
            }, t.Symbol, SocketUpdateType.Update, t.Time))));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<OKXTrade>> onData, CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            return StandInCall.Subscribed(market.OnTrade(symbol, t => onData(new DataEvent<OKXTrade>(OKXMap.Trade(t), t.Symbol, SocketUpdateType.Update, t.Time))));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<OKXKline>> onMessage,
            CancellationToken ct = default)
        {
            var market = OKXMap.MarketOf(_exchange, symbol);
            return StandInCall.Subscribed(market.OnKline(symbol, TimeSpan.FromSeconds((int)interval),
                k => onMessage(new DataEvent<OKXKline>(OKXMap.Kline(k), symbol, SocketUpdateType.Update, DateTime.UtcNow))));
        }

        /// <summary>Instrument changes: the stand-in exchange has no such stream, so the subscription stands but is never called.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToSymbolUpdatesAsync(InstrumentType instrumentType, Action<DataEvent<OKXInstrument[]>> onData,
            CancellationToken ct = default)
            => StandInCall.Subscribed(new UpdateSubscription(() => { }));
    }

    public class OKXSocketClientUnifiedApiTrading
    {
        private readonly StandInExchange _exchange;

        internal OKXSocketClientUnifiedApiTrading(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>Updates of the orders of an instrument type (conditional orders once triggered).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(InstrumentType instrumentType, Action<DataEvent<OKXOrderUpdate>> onUpdate,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            return StandInCall.Subscribed(market.OnOrder(o =>
            {
                if (OKXMap.IsPendingAlgo(o) || o.Status == StandInOrderStatus.Canceled && o.StopPrice != null && !o.Triggered)
                    return;
                var update = OKXMap.Order<OKXOrderUpdate>(market, o);
                update.AccumulatedFillQuantity = update.QuantityFilled;
                update.Fee = o.LastFill == null ? null : -o.LastFill.Fee;
                update.FeeAsset = o.LastFill?.FeeAsset;
                onUpdate(new DataEvent<OKXOrderUpdate>(update, o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        /// <summary>Updates of the conditional orders of an instrument type, until they trigger.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToAlgoOrderUpdatesAsync(InstrumentType instrumentType, Action<DataEvent<OKXAlgoOrderUpdate>> onUpdate,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            var announced = new HashSet<long>();
            return StandInCall.Subscribed(market.OnOrder(o =>
            {
                if (o.StopPrice == null || o.Triggered && !announced.Add(o.Id))
                    return;
                onUpdate(new DataEvent<OKXAlgoOrderUpdate>(OKXMap.Algo<OKXAlgoOrderUpdate>(market, o), o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(InstrumentType instrumentType, Action<DataEvent<OKXPosition[]>> onUpdate,
            CancellationToken ct = default)
        {
            var market = _exchange.Market(OKXMap.MarketName(instrumentType));
            return StandInCall.Subscribed(market.OnPosition(p =>
                onUpdate(new DataEvent<OKXPosition[]>([OKXMap.Position(market, p)], p.Symbol, SocketUpdateType.Update, p.UpdateTime))));
        }
    }

    public class OKXSocketClientUnifiedApiAccount
    {
        private readonly StandInExchange _exchange;

        internal OKXSocketClientUnifiedApiAccount(StandInExchange exchange)
        {
            _exchange = exchange;
        }

        /// <summary>Balance changes of the trading account (the changed asset each time).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToAccountUpdatesAsync(string? asset, bool regularUpdates,
            Action<DataEvent<OKXAccountBalance>> onAccountUpdate, CancellationToken ct = default)
        {
            var markets = OKXMap.AccountMarkets(_exchange);
            void OnBalance(StandInBalance b)
            {
                if (asset == null || OKXMap.Same(asset, b.Asset))
                    onAccountUpdate(new DataEvent<OKXAccountBalance>(new OKXAccountBalance { Details = [OKXMap.Balance(markets, b.Asset)], UpdateTime = b.UpdateTime },
                        null, SocketUpdateType.Update, b.UpdateTime));
            }
            return StandInCall.Subscribed(OKXMap.All(markets.Select(m => m.OnBalance(OnBalance)).ToList()));
        }
    }

    /// <summary>Maps stand-in exchange records onto the OKX models.</summary>
    internal static class OKXMap
    {
        /// <summary>The order type an order was placed with and, for a conditional order, its take-profit or stop-loss side.</summary>
        public sealed record OrderTag(OrderType Type, AlgoTag? Algo);

        public sealed record AlgoTag(bool TakeProfit, decimal TriggerPrice, decimal? OrderPrice, PositionSide? PositionSide);

        public static string MarketName(InstrumentType type) => type switch
        {
            InstrumentType.Spot => "Spot",
            _ => type.ToString()
        };

        public static InstrumentType InstrumentTypeOf(StandInMarket market)
            => Enum.TryParse<InstrumentType>(market.Name, out var type) ? type : InstrumentType.Spot;

        /// <summary>The market of a symbol: BTC-USDT-SWAP is a swap, BTC-USD-250328 a future, BTC-USDT spot.</summary>
        public static StandInMarket MarketOf(StandInExchange exchange, string symbol)
        {
            var last = symbol[(symbol.LastIndexOf('-') + 1)..];
            if (symbol.EndsWith("-SWAP", StringComparison.OrdinalIgnoreCase))
                return exchange.Market("Swap");
            return exchange.Market(symbol.Count(c => c == '-') >= 2 && last.All(char.IsDigit) ? "Futures" : "Spot");
        }

        public static StandInMarket[] Markets(StandInExchange exchange, InstrumentType? type, string? symbol)
            => type != null ? [exchange.Market(MarketName(type.Value))]
                : symbol != null ? [MarketOf(exchange, symbol)]
                : [exchange.Market("Spot"), exchange.Market("Swap"), exchange.Market("Futures")];

        public static StandInMarket[] AccountMarkets(StandInExchange exchange)
            => [exchange.Market("Spot"), exchange.Market("Swap"), exchange.Market("Futures")];


        public static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static bool IsPendingAlgo(StandInOrder order) => order.StopPrice != null && !order.Triggered && order.IsOpen;

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static ServerError UnknownSymbol(string symbol) => new(51001, new ErrorInfo(ErrorType.UnknownSymbol, false, $"Instrument ID {symbol} doesn't exist"));

        public static string Underlying(StandInInstrument? instrument)
            => instrument == null || instrument.BaseAsset.Length == 0 ? string.Empty : $"{instrument.BaseAsset}-{instrument.QuoteAsset}";

        public static OKXInstrument Instrument(InstrumentType type, StandInInstrument i) => new()
        {
            InstrumentType = type,
            Symbol = i.Symbol,
            Underlying = Underlying(i),
            BaseAsset = i.BaseAsset,
            QuoteAsset = i.QuoteAsset,
            ContractValue = type is InstrumentType.Swap or InstrumentType.Futures ? i.ContractSize : null,
            TickSize = i.TickSize,
            LotSize = i.StepSize,
            MinimumOrderSize = i.MinQuantity,
            MaxLeverage = i.MaxLeverage,
            State = !i.Trading ? InstrumentState.Suspend
                : i.ListedTime > DateTime.UtcNow ? InstrumentState.PreOpen
                : i.DeliveryTime <= DateTime.UtcNow ? InstrumentState.Settlement
                : InstrumentState.Live
        };

        public static OKXTicker Ticker(StandInMarket market, StandInTicker t)
        {
            return new OKXTicker
            {
                InstrumentType = InstrumentTypeOf(market),
                Symbol = t.Symbol,
                LastPrice = t.LastPrice,
                OpenPrice = t.OpenPrice,
                HighPrice = t.HighPrice,
                LowPrice = t.LowPrice,
                BestBidPrice = t.BestBid?.Price,
                BestAskPrice = t.BestAsk?.Price,
                Volume = t.Volume,
                QuoteVolume = t.QuoteVolume,
                Time = t.Time
            };
        }

        public static OKXKline Kline(StandInKline k) => new()
        {
            Time = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            VolumeCurrencyQuote = k.QuoteVolume,
            Confirm = k.Final
        };

        public static OKXTrade Trade(StandInTrade t) => new()
        {
            Symbol = t.Symbol,
            TradeId = t.Id,
            Price = t.Price,
            Quantity = t.Quantity,
            Side = t.TakerSide == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
            Time = t.Time
        };

        public static T Order<T>(StandInMarket market, StandInOrder o) where T : OKXOrder, new()
        {
            var tag = StandInOrderTags.Get<OrderTag>(market, o);
            return new T
            {
                InstrumentType = InstrumentTypeOf(market),
                Symbol = o.Symbol,
                OrderId = o.Id,
                ClientOrderId = o.ClientOrderId,
                OrderSide = o.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                OrderType = tag?.Type ?? (o.Type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit
                    ? OrderType.Limit : OrderType.Market),
                OrderState = o.Status switch
                {
                    StandInOrderStatus.New => OrderStatus.Live,
                    StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
                    StandInOrderStatus.Filled => OrderStatus.Filled,
                    _ => OrderStatus.Canceled
                },
                Price = o.Price,
                Quantity = o.Quantity,
                QuantityFilled = o.QuantityFilled,
                AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
                ReduceOnly = o.ReduceOnly,
                CreateTime = o.CreateTime,
                UpdateTime = o.UpdateTime
            };
        }

        public static T Algo<T>(StandInMarket market, StandInOrder o) where T : OKXAlgoOrder, new()
        {
            var algo = StandInOrderTags.Get<OrderTag>(market, o)?.Algo;
            var takeProfit = algo?.TakeProfit ?? o.Type is StandInOrderType.TakeProfitMarket or StandInOrderType.TakeProfitLimit;
            return new T
            {
                InstrumentType = InstrumentTypeOf(market),
                Symbol = o.Symbol,
                AlgoId = o.Id.ToString(),
                OrderId = o.Triggered ? o.Id : null,
                OrderType = AlgoOrderType.Conditional,
                State = o.Status switch
                {
                    _ when o.Triggered => AlgoOrderState.Effective,
                    StandInOrderStatus.New or StandInOrderStatus.PartiallyFilled => AlgoOrderState.Live,
                    StandInOrderStatus.Rejected => AlgoOrderState.OrderFailed,
                    StandInOrderStatus.Filled => AlgoOrderState.Effective,
                    _ => AlgoOrderState.Canceled
                },
                OrderSide = o.Side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell,
                PositionSide = algo?.PositionSide,
                Quantity = o.Quantity,
                ReduceOnly = o.ReduceOnly,
                TakeProfitTriggerPrice = takeProfit ? o.StopPrice : null,
                TakeProfitOrderPrice = takeProfit ? algo?.OrderPrice ?? o.Price : null,
                StopLossTriggerPrice = takeProfit ? null : o.StopPrice,
                StopLossOrderPrice = takeProfit ? null : algo?.OrderPrice ?? o.Price,
                CreateTime = o.CreateTime
            };
        }

        public static OKXPosition Position(StandInMarket market, StandInPosition p) => new()
        {
            InstrumentType = InstrumentTypeOf(market),
            Symbol = p.Symbol,
            PositionSide = p.PositionSide switch
            {
                "Long" => PositionSide.Long,
                "Short" => PositionSide.Short,
                _ => PositionSide.Net
            },
            MarginMode = MarginMode.Cross,
            PositionsQuantity = p.Quantity,
            AveragePrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealizedPnl = p.UnrealizedPnl,
            RealizedPnl = p.RealizedPnl,
            Leverage = p.Leverage,
            MarginAsset = p.MarginAsset,
            UpdateTime = p.UpdateTime
        };

        /// <summary>One asset of the trading account over its markets.</summary>
        public static OKXAccountBalanceDetail Balance(IReadOnlyList<StandInMarket> markets, string asset)
        {
            var balances = markets.Select(m => m.Balance(asset)).ToList();
            var unrealized = markets.SelectMany(m => m.Positions()).Where(p => Same(p.MarginAsset, asset)).Sum(p => p.UnrealizedPnl);
            var cash = balances.Sum(b => b.Total);
            var available = balances.Sum(b => b.Available);
            return new OKXAccountBalanceDetail
            {
                Asset = asset,
                CashBalance = cash,
                AvailableBalance = available,
                FrozenBalance = cash - available,
                UnrealizedProfitAndLoss = unrealized,
                Equity = cash + unrealized
            };
        }

        /// <summary>One subscription over several: closing it closes them all, and their connection events are its own.</summary>
        public static UpdateSubscription All(IReadOnlyList<UpdateSubscription> subscriptions)
            => subscriptions.Count == 1 ? subscriptions[0] : UpdateSubscription.Combine([.. subscriptions]);

        public static async Task<WebCallResult> Dataless<T>(Task<WebCallResult<T>> call) => (await call).AsDataless();
    }
}
