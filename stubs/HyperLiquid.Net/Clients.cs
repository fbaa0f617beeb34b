// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid REST and socket clients and their API groups. Spot calls answer
// from the stand-in exchange market "HyperLiquid"/"Spot", futures calls from "HyperLiquid"/"Futures"; one account covers both (the
// address a call names is not checked: the stand-in exchange keeps one account).
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Clients.FuturesApi;
using HyperLiquid.Net.Clients.SpotApi;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Interfaces.Clients.BaseApi;
using HyperLiquid.Net.Objects;
using HyperLiquid.Net.Objects.Models;
using HyperLiquid.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HyperLiquid.Net.Interfaces.Clients.BaseApi
{
    /// <summary>Order placing and cancelling, the same on spot and futures.</summary>
    public interface IHyperLiquidRestClientTrading
    {
        Task<WebCallResult<HyperLiquidOrderResult>> PlaceOrderAsync(string symbol, OrderSide side, OrderType orderType, decimal quantity, decimal price,
            TimeInForce? timeInForce = null, bool? reduceOnly = null, decimal? triggerPrice = null, TpSlType? tpSlType = null,
            string? clientOrderId = null, CancellationToken ct = default);

        Task<WebCallResult> CancelOrderAsync(string symbol, long orderId, CancellationToken ct = default);

        Task<WebCallResult<CallResult[]>> CancelOrdersAsync(IEnumerable<HyperLiquidCancelRequest> requests, CancellationToken ct = default);
    }
}

namespace HyperLiquid.Net.Interfaces.Clients
{
    public interface IHyperLiquidRestClient : CryptoExchange.Net.Interfaces.Clients.IRestClient
    {
        HyperLiquidRestClientSpotApi SpotApi { get; }
        HyperLiquidRestClientFuturesApi FuturesApi { get; }
    }

    public interface IHyperLiquidSocketClient : CryptoExchange.Net.Interfaces.Clients.ISocketClient
    {
        HyperLiquidSocketClientSpotApi SpotApi { get; }
        HyperLiquidSocketClientFuturesApi FuturesApi { get; }
    }
}

namespace HyperLiquid.Net.Clients
{
    public class HyperLiquidRestClient : ExchangeRestClient, IHyperLiquidRestClient
    {
        public HyperLiquidRestClient() : this(null, null, Options.Create(new HyperLiquidRestOptions()))
        {
        }

        public HyperLiquidRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<HyperLiquidRestOptions> options)
            : base(loggerFactory, "HyperLiquid")
        {
            ClientOptions = options.Value;
            SpotApi = new HyperLiquidRestClientSpotApi(StandIn.Market("Spot"), StandIn.Market("Futures"));
            FuturesApi = new HyperLiquidRestClientFuturesApi(StandIn.Market("Futures"));
        }

        public HyperLiquidRestOptions ClientOptions { get; }
        public HyperLiquidRestClientSpotApi SpotApi { get; }
        public HyperLiquidRestClientFuturesApi FuturesApi { get; }
    }

    public class HyperLiquidSocketClient : ExchangeSocketClient, IHyperLiquidSocketClient
    {
        public HyperLiquidSocketClient() : this(Options.Create(new HyperLiquidSocketOptions()), null)
        {
        }

        public HyperLiquidSocketClient(IOptions<HyperLiquidSocketOptions> options, ILoggerFactory? loggerFactory) : base(loggerFactory, "HyperLiquid")
        {
            ClientOptions = options.Value;
            SpotApi = new HyperLiquidSocketClientSpotApi(StandIn.Market("Spot"), StandIn.Market("Futures"));
            FuturesApi = new HyperLiquidSocketClientFuturesApi(StandIn.Market("Futures"));
        }

        public HyperLiquidSocketOptions ClientOptions { get; }
        public HyperLiquidSocketClientSpotApi SpotApi { get; }
        public HyperLiquidSocketClientFuturesApi FuturesApi { get; }
    }

    /// <summary>Trading on one market (spot or futures) of the stand-in exchange.</summary>
    public abstract class HyperLiquidRestClientTradingBase : IHyperLiquidRestClientTrading
    {
        private protected readonly StandInMarket Market;

        private protected HyperLiquidRestClientTradingBase(StandInMarket market)
        {
            Market = market;
        }

        /// <summary>
        /// tpSlType is dropped here, so a trigger order carries no take-profit or stop-loss kind.
        /// The library sends that kind with the order.
        /// </summary>
        public Task<WebCallResult<HyperLiquidOrderResult>> PlaceOrderAsync(string symbol, OrderSide side, OrderType orderType, decimal quantity, decimal price,
            TimeInForce? timeInForce = null, bool? reduceOnly = null, decimal? triggerPrice = null, TpSlType? tpSlType = null,
            string? clientOrderId = null, CancellationToken ct = default)
            => StandInCall.From(Market, "exchange/order", Market.PlaceOrder(symbol, HyperLiquidMap.Side(side), HyperLiquidMap.Type(orderType), quantity,
                price, triggerPrice, HyperLiquidMap.TimeInForce(timeInForce, orderType), reduceOnly ?? false, clientOrderId: clientOrderId),
                HyperLiquidMap.Result);

        public async Task<WebCallResult> CancelOrderAsync(string symbol, long orderId, CancellationToken ct = default)
            => (await StandInCall.From(Market, "exchange/cancel", Market.CancelOrder(symbol, orderId), o => o.Id)).AsDataless();

        /// <summary>Cancels each order; the call succeeds and carries one result per request.</summary>
        public Task<WebCallResult<CallResult[]>> CancelOrdersAsync(IEnumerable<HyperLiquidCancelRequest> requests, CancellationToken ct = default)
            => StandInCall.Ok(Market, "exchange/cancel", requests.Select(r => Market.CancelOrder(r.Symbol, r.OrderId))
                .Select(r => r.Success ? new CallResult(null) : new CallResult(r.Error)).ToArray(), HttpMethod.Post);
    }
}
