// Stand-in for BloFin.Net (not served here): the BloFin futures API groups (REST account, exchange data and trading with regular,
// trigger and TP/SL orders; socket streams), answering from the stand-in exchange market "BloFin"/"Futures".
using BloFin.Net.Enums;
using BloFin.Net.Objects;
using BloFin.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;

namespace BloFin.Net.Clients.FuturesApi
{
    public class BloFinRestClientFuturesApi
    {
        internal BloFinRestClientFuturesApi(StandInMarket market, Func<string?> brokerId)
        {
            Account = new BloFinRestClientFuturesApiAccount(market);
            ExchangeData = new BloFinRestClientFuturesApiExchangeData(market);
            Trading = new BloFinRestClientFuturesApiTrading(market, brokerId);
        }

        public BloFinRestClientFuturesApiAccount Account { get; }
        public BloFinRestClientFuturesApiExchangeData ExchangeData { get; }
        public BloFinRestClientFuturesApiTrading Trading { get; }
    }

    public class BloFinRestClientFuturesApiAccount
    {
        private readonly StandInMarket _market;

        internal BloFinRestClientFuturesApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<BloFinFuturesBalances>> GetBalancesAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/account/balance", BloFinMap.Balances(_market));

        /// <summary>
        /// The position side and cancellation token are ignored in this stub; the library sends the
        /// position side with the request and cancels it on the token.
        /// </summary>
        public Task<WebCallResult<BloFinLeverage>> SetLeverageAsync(string symbol, int leverage, MarginMode marginMode, PositionSide? positionSide = null,
            CancellationToken ct = default)
            => StandInCall.From(_market, "api/v1/account/set-leverage", _market.SetLeverage(symbol, leverage),
                l => new BloFinLeverage { Symbol = symbol, Leverage = l, MarginMode = marginMode });
    }

    public class BloFinRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal BloFinRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<BloFinSymbol[]>> GetSymbolsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/market/instruments", _market.Instruments
                .Where(i => symbol == null || string.Equals(i.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                .Select(i => new BloFinSymbol
                {
                    Symbol = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    ContractType = ContractType.Linear,
                    ContractSize = i.ContractSize,
                    LotSize = i.StepSize,
                    MinQuantity = i.MinQuantity,
                    MaxLimitQuantity = i.MaxQuantity,
                    TickSize = i.TickSize,
                    MaxLeverage = i.MaxLeverage,
                    Status = i.Trading ? SymbolStatus.Live : SymbolStatus.Suspend
                }).ToArray());

        public Task<WebCallResult<BloFinKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/market/candles", _market.Klines(symbol, BloFinMap.Interval(interval), startTime, endTime, limit)
                .Select(BloFinMap.Kline).ToArray());

        public Task<WebCallResult<BloFinTrade[]>> GetRecentTradesAsync(string symbol, int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/market/trades", _market.Trades(symbol, limit).Select(BloFinMap.Trade).ToArray());
    }

    public class BloFinRestClientFuturesApiTrading
    {
        private readonly StandInMarket _market;
        private readonly Func<string?> _brokerId;

        internal BloFinRestClientFuturesApiTrading(StandInMarket market, Func<string?> brokerId)
        {
            _market = market;
            _brokerId = brokerId;
        }

        /// <summary>The broker id the client was given (sent with each order).</summary>
        public string? BrokerId => _brokerId();

        /// <summary>
        /// The margin mode and cancellation token are ignored in this stub; the library sends the
        /// margin mode with the order and cancels the request on the token.
        /// </summary>
        public Task<WebCallResult<BloFinOrderId>> PlaceOrderAsync(string symbol, OrderSide side, OrderType type, decimal quantity, MarginMode marginMode,
            decimal? price = null, PositionSide? positionSide = null, bool? reduceOnly = null, string? clientOrderId = null, CancellationToken ct = default)
        {
            var timeInForce = type switch
            {
                OrderType.PostOnly => StandInTimeInForce.PostOnly,
                OrderType.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
                OrderType.FillOrKill => StandInTimeInForce.FillOrKill,
                _ => StandInTimeInForce.GoodTillCanceled
            };
            return StandInCall.From(_market, "api/v1/trade/order", _market.PlaceOrder(symbol, BloFinMap.Side(side),
                type == OrderType.Market ? StandInOrderType.Market : StandInOrderType.Limit, quantity, price, null, timeInForce, reduceOnly ?? false,
                positionSide: BloFinMap.PositionSide(positionSide), clientOrderId: clientOrderId),
                o => new BloFinOrderId { OrderId = o.Id.ToString(), ClientOrderId = o.ClientOrderId });
        }

        /// <summary>
        /// A trigger order: once the last price reaches the trigger price (from either side, as the price stands when placed) it trades
        /// at the order price, or at market without one.
        /// </summary>
        public Task<WebCallResult<BloFinAlgoOrderId>> PlaceTriggerOrderAsync(string symbol, OrderSide side, MarginMode marginMode, decimal triggerPrice,
            TriggerPriceType? triggerPriceType = null, decimal? quantity = null, decimal? orderPrice = null, PositionSide? positionSide = null,
            bool? reduceOnly = null, CancellationToken ct = default)
        {
            // The trigger price type and margin mode are ignored in this stub, which always
            // triggers on the last price; the library sends both to the exchange.
            var last = _market.LastPrice(symbol);
            var stop = last == null || (side == OrderSide.Buy ? triggerPrice >= last : triggerPrice <= last);
            var limit = orderPrice is > 0;
            var type = stop
                ? limit ? StandInOrderType.StopLimit : StandInOrderType.StopMarket
                : limit ? StandInOrderType.TakeProfitLimit : StandInOrderType.TakeProfitMarket;
            var clientOrderId = BloFinAlgoOrders.Add(_market, new BloFinAlgoLeg(BloFinOrderKind.Trigger, null, false, positionSide ?? PositionSide.Net));
            var result = _market.PlaceOrder(symbol, BloFinMap.Side(side), type, quantity, limit ? orderPrice : null, triggerPrice,
                reduceOnly: reduceOnly ?? false, positionSide: PositionOf(symbol, positionSide), clientOrderId: clientOrderId, algo: true);
            return StandInCall.From(_market, "api/v1/trade/order-algo", result, o => new BloFinAlgoOrderId { AlgoId = o.Id.ToString() });
        }

        /// <summary>
        /// A TP/SL order closing (part of) a position: a take-profit leg, a stop-loss leg or both (when one fills the other is cancelled).
        /// An order price of -1 or none trades at market.
        /// </summary>
        public Task<WebCallResult<BloFinTpSlOrderId>> PlaceTpSlOrderAsync(string symbol, OrderSide side, MarginMode marginMode, decimal? size = null,
            PositionSide? positionSide = null, decimal? tpTriggerPrice = null, decimal? tpOrderPrice = null, decimal? slTriggerPrice = null,
            decimal? slOrderPrice = null, bool? reduceOnly = null, CancellationToken ct = default)
        {
            if (tpTriggerPrice == null && slTriggerPrice == null)
                return StandInCall.Fail<BloFinTpSlOrderId>(_market, "api/v1/trade/order-tpsl",
                    new ArgumentError("A take-profit or stop-loss trigger price is needed"), HttpMethod.Post);
            var legs = new List<(bool TakeProfit, decimal Trigger, decimal? Price)>();
            if (tpTriggerPrice != null)
                legs.Add((true, tpTriggerPrice.Value, tpOrderPrice is > 0 ? tpOrderPrice : null));
            if (slTriggerPrice != null)
                legs.Add((false, slTriggerPrice.Value, slOrderPrice is > 0 ? slOrderPrice : null));
            long? group = null;
            CallResult<StandInOrder>? first = null;
            foreach (var (takeProfit, trigger, price) in legs)
            {
                var type = takeProfit
                    ? price == null ? StandInOrderType.TakeProfitMarket : StandInOrderType.TakeProfitLimit
                    : price == null ? StandInOrderType.StopMarket : StandInOrderType.StopLimit;
                var clientOrderId = BloFinAlgoOrders.Add(_market, new BloFinAlgoLeg(BloFinOrderKind.TpSl, group, takeProfit, positionSide ?? PositionSide.Net));
                // Every leg is placed reduce-only here whatever reduceOnly says, and the margin
                // mode is ignored; the library sends both as given.
                var result = _market.PlaceOrder(symbol, BloFinMap.Side(side), type, size, price, trigger, reduceOnly: true,
                    closePosition: size == null, positionSide: PositionOf(symbol, positionSide), clientOrderId: clientOrderId, algo: true);
                first ??= result;
                if (!result.Success)
                    break;
                group ??= result.Data.Id;
            }
            return StandInCall.From(_market, "api/v1/trade/order-tpsl", first!, o => new BloFinTpSlOrderId { TpSlId = group!.Value.ToString() });
        }

        /// <summary>Cancels a regular or trigger order.</summary>
        public Task<WebCallResult<BloFinOrderId>> CancelOrderAsync(string orderId, string? symbol = null, CancellationToken ct = default)
        {
            var order = long.TryParse(orderId, out var id) ? _market.Orders(symbol).FirstOrDefault(o => o.Id == id) : null;
            return order == null
                ? StandInCall.Fail<BloFinOrderId>(_market, "api/v1/trade/cancel-order", BloFinMap.UnknownOrder(orderId), HttpMethod.Post)
                : StandInCall.From(_market, "api/v1/trade/cancel-order", _market.CancelOrder(order.Symbol, order.Id),
                    o => new BloFinOrderId { OrderId = o.Id.ToString(), ClientOrderId = o.ClientOrderId });
        }

        /// <summary>Cancels a trigger (algo) order.</summary>
        public Task<WebCallResult<BloFinOrderId>> CancelTriggerOrderAsync(string orderId, string? symbol = null, CancellationToken ct = default)
        {
            var order = long.TryParse(orderId, out var id) ? _market.Orders(symbol).FirstOrDefault(o => o.Id == id && o.Algo) : null;
            return order == null
                ? StandInCall.Fail<BloFinOrderId>(_market, "api/v1/trade/cancel-algo", BloFinMap.UnknownOrder(orderId), HttpMethod.Post)
                : StandInCall.From(_market, "api/v1/trade/cancel-algo", _market.CancelOrder(order.Symbol, order.Id),
                    o => new BloFinOrderId { OrderId = o.Id.ToString(), ClientOrderId = o.ClientOrderId });
        }

        /// <summary>Cancels regular orders; fails when any of them could not be cancelled (the others are).</summary>
        public Task<WebCallResult<BloFinOrderId[]>> CancelOrdersAsync(IEnumerable<BloFinCancelRequest> requests, CancellationToken ct = default)
        {
            var results = requests.Select(r => long.TryParse(r.OrderId, out var id)
                ? _market.CancelOrder(r.Symbol, id)
                : new CallResult<StandInOrder>(BloFinMap.UnknownOrder(r.OrderId))).ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<BloFinOrderId[]>(_market, "api/v1/trade/cancel-batch-orders", failed.Error!, HttpMethod.Post)
                : StandInCall.Ok(_market, "api/v1/trade/cancel-batch-orders", results.Select(r => new BloFinOrderId { OrderId = r.Data.Id.ToString() }).ToArray(),
                    HttpMethod.Post);
        }

        /// <summary>Cancels TP/SL orders (every open leg of each); fails when one of them has no open leg.</summary>
        public Task<WebCallResult<BloFinTpSlOrderId[]>> CancelTpSlOrdersAsync(IEnumerable<BloFinCancelTpSlRequest> requests, CancellationToken ct = default)
        {
            var cancelled = new List<BloFinTpSlOrderId>();
            foreach (var request in requests)
            {
                var legs = long.TryParse(request.OrderId, out var group)
                    ? BloFinAlgoOrders.TpSlGroup(_market, group).Where(o => o.IsOpen).ToList()
                    : [];
                if (legs.Count == 0)
                    return StandInCall.Fail<BloFinTpSlOrderId[]>(_market, "api/v1/trade/cancel-tpsl", BloFinMap.UnknownOrder(request.OrderId), HttpMethod.Post);
                foreach (var leg in legs)
                    _market.CancelOrder(leg.Symbol, leg.Id);
                cancelled.Add(new BloFinTpSlOrderId { TpSlId = request.OrderId });
            }
            return StandInCall.Ok(_market, "api/v1/trade/cancel-tpsl", cancelled.ToArray(), HttpMethod.Post);
        }

        /// <summary>Closes the position of a symbol (of the given side in hedge mode) at market.</summary>
        public Task<WebCallResult<BloFinOrderId>> ClosePositionAsync(string symbol, MarginMode marginMode, PositionSide? positionSide = null,
            string? clientOrderId = null, CancellationToken ct = default)
        {
            // The margin mode is ignored in this stub, unlike the library, which sends it with the
            // close request.
            var side = PositionOf(symbol, positionSide);
            var position = _market.Positions(symbol).FirstOrDefault(p => p.PositionSide == side);
            if (position == null)
                return StandInCall.Fail<BloFinOrderId>(_market, "api/v1/trade/close-position",
                    new ServerError(-1, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.InvalidParameter, false,
                        $"No position on {symbol}")), HttpMethod.Post);
            return StandInCall.From(_market, "api/v1/trade/close-position", _market.PlaceOrder(symbol, position.Quantity > 0 ? StandInSide.Sell : StandInSide.Buy,
                StandInOrderType.Market, null, closePosition: true, positionSide: position.PositionSide, clientOrderId: clientOrderId),
                o => new BloFinOrderId { OrderId = o.Id.ToString(), ClientOrderId = o.ClientOrderId });
        }

        /// <summary>
        /// The stand-in position side an order of the given side acts on: that side's position in hedge mode, or the net position when the
        /// symbol has no position on that side but a net one.
        /// </summary>
        private string? PositionOf(string symbol, PositionSide? positionSide)
        {
            var side = BloFinMap.PositionSide(positionSide);
            var positions = _market.Positions(symbol);
            return side != null && positions.All(p => p.PositionSide != side) && positions.Any(p => p.PositionSide == null) ? null : side;
        }

        public Task<WebCallResult<BloFinOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/trade/orders-pending", _market.OpenOrders(symbol, algo: false).Select(BloFinMap.Order).ToArray());

        public Task<WebCallResult<BloFinAlgoOrder[]>> GetOpenTriggerOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/trade/orders-algo-pending", _market.OpenOrders(symbol, algo: true)
                .Where(o => BloFinAlgoOrders.Leg(o)?.Kind == BloFinOrderKind.Trigger).Select(BloFinMap.AlgoOrder).ToArray());

        public Task<WebCallResult<BloFinTpSlOrder[]>> GetOpenTpSlOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/trade/orders-tpsl-pending", _market.OpenOrders(symbol, algo: true)
                .Where(o => BloFinAlgoOrders.Leg(o)?.Kind == BloFinOrderKind.TpSl)
                .GroupBy(BloFinAlgoOrders.Group)
                .Select(g => BloFinMap.TpSlOrder(g.Key, g.ToList())).ToArray());

        public Task<WebCallResult<BloFinPosition[]>> GetPositionsAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "api/v1/account/positions", _market.Positions(symbol).Select(BloFinMap.Position).ToArray());
    }

    public class BloFinSocketClientFuturesApi
    {
        private readonly StandInMarket _market;

        internal BloFinSocketClientFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToTradeUpdatesAsync(string symbol, Action<DataEvent<BloFinTrade[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<BloFinTrade[]>([BloFinMap.Trade(t)], t.Symbol,
                SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BloFinKline>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, BloFinMap.Interval(interval), k => onMessage(new DataEvent<BloFinKline>(BloFinMap.Kline(k),
                k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        /// <summary>The account's balances as they stand, each time one changes.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToBalanceUpdatesAsync(Action<DataEvent<BloFinFuturesBalances>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(UpdateSubscription.Combine(
                _market.OnBalance(b => onMessage(new DataEvent<BloFinFuturesBalances>(BloFinMap.Balances(_market), null, SocketUpdateType.Update, b.UpdateTime))),
                _market.OnPosition(p => onMessage(new DataEvent<BloFinFuturesBalances>(BloFinMap.Balances(_market), null, SocketUpdateType.Update, p.UpdateTime)))));

        /// <summary>Changes of regular orders, and of the regular order a trigger or TP/SL order places when it triggers (new, then filled).</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderUpdatesAsync(Action<DataEvent<BloFinOrder[]>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (!o.Algo)
                    onMessage(new DataEvent<BloFinOrder[]>([BloFinMap.Order(o)], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                else if (o.QuantityFilled > 0 && _market.Fills(o.Symbol, o.Id)[0] is var first)
                {
                    if (first.Id == o.LastFill?.Id)
                        onMessage(new DataEvent<BloFinOrder[]>([BloFinMap.Placed(o, first, live: true)], o.Symbol, SocketUpdateType.Update, first.Time));
                    onMessage(new DataEvent<BloFinOrder[]>([BloFinMap.Placed(o, first)], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
                }
            }));

        /// <summary>Changes of trigger and TP/SL orders.</summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToTriggerOrderUpdatesAsync(Action<DataEvent<BloFinAlgoOrderUpdate[]>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnOrder(o =>
            {
                if (BloFinAlgoOrders.Leg(o) is { } leg)
                    onMessage(new DataEvent<BloFinAlgoOrderUpdate[]>([BloFinMap.AlgoUpdate(o, leg)], o.Symbol, SocketUpdateType.Update, o.UpdateTime));
            }));

        public Task<CallResult<UpdateSubscription>> SubscribeToPositionUpdatesAsync(Action<DataEvent<BloFinPosition[]>> onMessage, CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnPosition(p => onMessage(new DataEvent<BloFinPosition[]>([BloFinMap.Position(p)], p.Symbol,
                SocketUpdateType.Update, p.UpdateTime))));
    }
}
