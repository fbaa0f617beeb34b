// Stand-in for GateIo.Net (not served here): the unified-account REST API. One account trades spot (its orders are the unified
// account's loan orders) and USDT-settled futures; the spot side answers from the stand-in exchange "GateIo" market "Spot", the
// futures side from market "PerpetualUSDT". Quantities are in base units, as its callers hold them; a futures quantity is sent to the
// stand-in exchange as whole contracts of the instrument's contract size. No price (or 0) is a market order.
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.StandIn;
using GateIo.Net.Clients.PerpetualFuturesApi;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;

namespace GateIo.Net.Objects.Models
{
    /// <summary>The orders a cancel-by-symbol call cancelled.</summary>
    public class GateIoCancelledOrders
    {
        public GateIoOrder[] Cancelled { get; set; } = [];
    }
}

namespace GateIo.Net.Clients.UnifiedApi
{
    public class GateIoRestClientUnifiedApi
    {
        internal GateIoRestClientUnifiedApi(BaseClient client)
        {
            Trading = new GateIoRestClientUnifiedApiTrading(client.StandIn);
        }

        public GateIoRestClientUnifiedApiTrading Trading { get; }
    }

    public class GateIoRestClientUnifiedApiTrading
    {
        private const string FuturesSettlementAsset = "USDT";

        private readonly StandInExchange _exchange;
        private readonly GateIoRestClientPerpetualFuturesApiTrading _futures;

        internal GateIoRestClientUnifiedApiTrading(StandInExchange exchange)
        {
            _exchange = exchange;
            _futures = new GateIoRestClientPerpetualFuturesApiTrading(exchange);
        }

        private StandInMarket Spot => _exchange.Market("Spot");

        private StandInMarket Futures => GateMap.Perpetual(_exchange, FuturesSettlementAsset);

        private StandInMarket Market(ContractType contractType) => contractType == ContractType.Spot ? Spot : Futures;

        /// <summary>A base-unit quantity in the market's own units: whole contracts for futures, as is for spot.</summary>
        private decimal ToMarketQuantity(ContractType contractType, string symbol, decimal quantity)
        {
            quantity = Math.Abs(quantity);
            if (contractType == ContractType.Spot)
                return quantity;
            var contractSize = Futures.Instrument(symbol)?.ContractSize ?? 1m;
            return Math.Floor(contractSize > 0 ? quantity / contractSize : quantity);
        }

        /// <summary>A spot order of the unified account, open or finished.</summary>
        public Task<WebCallResult<GateIoOrder>> GetLoanOrderAsync(string orderId, CancellationToken ct = default)
        {
            var order = long.TryParse(orderId, out var id) ? Spot.Orders().FirstOrDefault(o => o.Id == id) : null;
            return order == null
                ? StandInCall.Fail<GateIoOrder>(Spot, "api/v4/unified/loans/orders", GateMap.OrderNotFound(id))
                : StandInCall.Ok(Spot, "api/v4/unified/loans/orders", GateMap.SpotOrder(order));
        }

        /// <summary>Cancels an open spot order of the unified account.</summary>
        public Task<WebCallResult<GateIoOrder>> CancelLoanOrderAsync(string orderId, CancellationToken ct = default)
            => Cancel(Spot, orderId);

        /// <summary>Cancels an open order, spot or futures, found by its id.</summary>
        public Task<WebCallResult<GateIoOrder>> CancelOrderAsync(string orderId, CancellationToken ct = default)
            => Cancel(long.TryParse(orderId, out var id) && Futures.OpenOrders().Any(o => o.Id == id) ? Futures : Spot, orderId);

        /// <summary>Cancels an open order of the given contract type.</summary>
        public Task<WebCallResult<GateIoOrder>> CancelOrderAsync(ContractType contractType, string orderId, CancellationToken ct = default)
            => Cancel(Market(contractType), orderId);

        /// <summary>Cancels every open order of a symbol, spot and futures.</summary>
        public Task<WebCallResult<GateIoCancelledOrders>> CancelOrdersAsync(string symbol, CancellationToken ct = default)
        {
            var cancelled = Spot.CancelAllOrders(symbol).Concat(Futures.CancelAllOrders(symbol));
            return StandInCall.Ok(Spot, "api/v4/unified/orders", new GateIoCancelledOrders { Cancelled = cancelled.Select(GateMap.SpotOrder).ToArray() },
                HttpMethod.Delete);
        }

        /// <summary>Cancels every open order of the account, spot and futures.</summary>
        public Task<WebCallResult<GateIoOrder[]>> CancelAllOrdersAsync(CancellationToken ct = default)
        {
            var cancelled = Spot.CancelAllOrders(null).Concat(Futures.CancelAllOrders(null));
            return StandInCall.Ok(Spot, "api/v4/unified/orders", cancelled.Select(GateMap.SpotOrder).ToArray(), HttpMethod.Delete);
        }

        /// <summary>
        /// Places an order of <paramref name="quantity"/> (contracts for futures); no price (or 0) is a market order sent
        /// immediate-or-cancel. <paramref name="closePosition"/> closes the futures position whatever the quantity.
        /// </summary>
        public Task<WebCallResult<GateIoOrder>> CreateOrderAsync(ContractType contractType, string symbol, OrderSide side, FuturesOrderType type,
            decimal quantity, decimal? price = null, bool? closePosition = null, bool? reduceOnly = null, TimeInForce? timeInForce = null,
            CancellationToken ct = default)
        {
            var market = Market(contractType);
            var isMarket = type == FuturesOrderType.Market || price is null or 0;
            var result = market.PlaceOrder(symbol, side == OrderSide.Sell ? StandInSide.Sell : StandInSide.Buy,
                isMarket ? StandInOrderType.Market : StandInOrderType.Limit, ToMarketQuantity(contractType, symbol, quantity), isMarket ? null : price, null,
                GateMap.TimeInForce(isMarket ? TimeInForce.ImmediateOrCancel : timeInForce), reduceOnly ?? closePosition ?? false,
                closePosition ?? false);
            return StandInCall.From(market, "api/v4/unified/orders", result, GateMap.SpotOrder);
        }

        /// <summary>Sets the leverage of a futures symbol; the stand-in exchange keeps one leverage for both sides of a position.</summary>
        public Task<WebCallResult<int>> SetLeverageAsync(ContractType contractType, string symbol, PositionMode positionMode, int leverage,
            CancellationToken ct = default)
        {
            var market = Market(contractType);
            return StandInCall.From(market, "api/v4/unified/leverage", market.SetLeverage(symbol, leverage), l => l);
        }

        /// <summary>
        /// Places a trigger order: once the price rises to (GreaterThanOrEqual) or falls to (LessThanOrEqual) the trigger price it
        /// orders <paramref name="quantity"/> at <paramref name="orderPrice"/> (market for a market type or no price).
        /// </summary>
        public Task<WebCallResult<GateIoId>> CreatePriceTriggeredOrderAsync(ContractType contractType, string symbol, OrderSide side, decimal quantity,
            FuturesOrderType type, TriggerType comparison, decimal triggerPrice, decimal? orderPrice = null, CancellationToken ct = default)
        {
            var limitPrice = type == FuturesOrderType.Market ? null : orderPrice;
            if (contractType != ContractType.Spot)
                return _futures.PlaceTriggerOrderAsync(FuturesSettlementAsset, symbol, side, (int)ToMarketQuantity(contractType, symbol, quantity), comparison, triggerPrice,
                    limitPrice, ct: ct);

            // A spot trigger is a stop when it fires against the order's side (a buy on a rise), else a take-profit.
            var buy = side != OrderSide.Sell;
            var stop = comparison == TriggerType.GreaterThanOrEqual == buy;
            var limit = limitPrice is > 0;
            var orderType = (stop, limit) switch
            {
                (true, false) => StandInOrderType.StopMarket,
                (true, true) => StandInOrderType.StopLimit,
                (false, false) => StandInOrderType.TakeProfitMarket,
                _ => StandInOrderType.TakeProfitLimit
            };
            var result = Spot.PlaceOrder(symbol, buy ? StandInSide.Buy : StandInSide.Sell, orderType, Math.Abs(quantity), limit ? limitPrice : null,
                triggerPrice);
            return StandInCall.From(Spot, "api/v4/spot/price_orders", result, o => new GateIoId { Id = o.Id });
        }

        private static Task<WebCallResult<GateIoOrder>> Cancel(StandInMarket market, string orderId)
        {
            var order = long.TryParse(orderId, out var id) ? market.OpenOrders().FirstOrDefault(o => o.Id == id) : null;
            return order == null
                ? StandInCall.Fail<GateIoOrder>(market, "api/v4/unified/orders", GateMap.OrderNotFound(id), HttpMethod.Delete)
                : StandInCall.From(market, "api/v4/unified/orders", market.CancelOrder(order.Symbol, id), GateMap.SpotOrder, HttpMethod.Delete);
        }
    }
}
