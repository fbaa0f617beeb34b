// Stand-in for Binance.Net (not served here): the Binance client contracts and their API groups, with the calls the project makes.
using Binance.Net.Enums;
using Binance.Net.Interfaces.Clients.SpotApi;
using Binance.Net.Interfaces.Clients.UsdFuturesApi;
using Binance.Net.Objects.Models;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Futures.Socket;
using Binance.Net.Objects.Models.Spot;
using Binance.Net.Objects.Models.Spot.Socket;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;

namespace Binance.Net.Interfaces.Clients
{
    public interface IBinanceRestClient : IRestClient
    {
        IBinanceRestClientSpotApi SpotApi { get; }
        IBinanceRestClientUsdFuturesApi UsdFuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }

    public interface IBinanceSocketClient : ISocketClient
    {
        IBinanceSocketClientSpotApi SpotApi { get; }
        IBinanceSocketClientUsdFuturesApi UsdFuturesApi { get; }
        void SetApiCredentials(ApiCredentials credentials);
    }
}

namespace Binance.Net.Interfaces.Clients.SpotApi
{
    public interface IBinanceRestClientSpotApi
    {
        IBinanceRestClientSpotApiAccount Account { get; }
        IBinanceRestClientSpotApiExchangeData ExchangeData { get; }
        IBinanceRestClientSpotApiTrading Trading { get; }
        IBinanceRestClientSpotApiCommon CommonSpotClient { get; }
    }

    public interface IBinanceRestClientSpotApiAccount
    {
        Task<WebCallResult<BinanceAccountInfo>> GetAccountInfoAsync(bool? omitZeroBalances = null, long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceAccountStatus>> GetAccountStatusAsync(long? receiveWindow = null, CancellationToken ct = default);
    }

    public interface IBinanceRestClientSpotApiCommon
    {
        Task<WebCallResult<Dictionary<string, BinanceAssetDetails>>> GetAssetDetailsAsync(long? receiveWindow = null, CancellationToken ct = default);
    }

    public interface IBinanceRestClientSpotApiExchangeData
    {
        Task<WebCallResult<long>> PingAsync(CancellationToken ct = default);
        Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct = default);
        Task<WebCallResult<BinanceExchangeInfo>> GetExchangeInfoAsync(bool? returnPermissionSets = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceAggregatedTrade[]>> GetAggregatedTradeHistoryAsync(string symbol, long? fromId = null, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default);
        Task<WebCallResult<BinancePrice>> GetPriceAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<IBinanceTick>> GetTickerAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<IBinanceTick[]>> GetTickersAsync(IEnumerable<string> symbols, CancellationToken ct = default);
    }

    public interface IBinanceRestClientSpotApiTrading
    {
        Task<WebCallResult<BinancePlacedOrder>> PlaceOrderAsync(string symbol, OrderSide side, SpotOrderType type, decimal? quantity = null,
            decimal? quoteQuantity = null, string? newClientOrderId = null, decimal? price = null, TimeInForce? timeInForce = null,
            decimal? stopPrice = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceOrderBase>> CancelOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null,
            string? newClientOrderId = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceOrderBase[]>> CancelAllOrdersAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceOrder>> GetOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceTrade[]>> GetUserTradesAsync(string symbol, long? orderId = null, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default);
    }

    public interface IBinanceSocketClientSpotApi
    {
        IBinanceSocketClientSpotApiAccount Account { get; }
        IBinanceSocketClientSpotApiExchangeData ExchangeData { get; }
    }

    public interface IBinanceSocketClientSpotApiAccount
    {
        Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(Action<DataEvent<BinanceStreamOrderUpdate>>? onOrderUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onOrderListUpdate = null, Action<DataEvent<BinanceStreamPositionsUpdate>>? onPositionUpdate = null,
            Action<DataEvent<BinanceStreamBalanceUpdate>>? onBalanceUpdate = null, Action<DataEvent<BinanceStreamEvent>>? onStreamTerminatedUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onBalanceLockUpdate = null, CancellationToken ct = default);
    }

    public interface IBinanceSocketClientSpotApiExchangeData
    {
        Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol, Action<DataEvent<BinanceStreamAggregatedTrade>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BinanceStreamKlineData>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, IEnumerable<KlineInterval> intervals,
            Action<DataEvent<BinanceStreamKlineData>> onMessage, CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<IBinanceTick>> onMessage, CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<IBinanceTick>> onMessage,
            CancellationToken ct = default);
    }
}

namespace Binance.Net.Interfaces.Clients.UsdFuturesApi
{
    public interface IBinanceRestClientUsdFuturesApi
    {
        IBinanceRestClientUsdFuturesApiAccount Account { get; }
        IBinanceRestClientUsdFuturesApiExchangeData ExchangeData { get; }
        IBinanceRestClientUsdFuturesApiTrading Trading { get; }
        IBinanceRestClientUsdFuturesApiCommon CommonFuturesClient { get; }
    }

    public interface IBinanceRestClientUsdFuturesApiAccount
    {
        Task<WebCallResult<BinanceFuturesAccountInfoV3>> GetAccountInfoV3Async(long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesAccountConfiguration>> GetAccountConfigurationAsync(long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceSymbolConfiguration[]>> GetSymbolConfigurationAsync(string? symbol = null, long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinancePositionDetailsUsdt[]>> GetPositionInformationAsync(string? symbol = null, long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesSymbolBracket[]>> GetBracketsAsync(string? symbolOrPair = null, long? receiveWindow = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesInitialLeverageChangeResult>> ChangeInitialLeverageAsync(string symbol, int leverage, long? receiveWindow = null,
            CancellationToken ct = default);
        Task<WebCallResult<string>> StartUserStreamAsync(CancellationToken ct = default);
        Task<WebCallResult<object>> KeepAliveUserStreamAsync(string listenKey, CancellationToken ct = default);
    }

    public interface IBinanceRestClientUsdFuturesApiCommon
    {
        Task<WebCallResult<BinanceFuturesAsset[]>> GetAssetsAsync(CancellationToken ct = default);
        Task<WebCallResult<PositionSide>> GetPositionSideAsync(string? symbol, CancellationToken ct = default);
    }

    public interface IBinanceRestClientUsdFuturesApiExchangeData
    {
        Task<WebCallResult<long>> PingAsync(CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesUsdtExchangeInfo>> GetExchangeInfoAsync(CancellationToken ct = default);
        Task<WebCallResult<BinanceKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceAggregatedTrade[]>> GetAggregatedTradeHistoryAsync(string symbol, long? fromId = null, DateTime? startTime = null,
            DateTime? endTime = null, int? limit = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesMarkPrice>> GetMarkPriceAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesOpenInterest>> GetOpenInterestAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesOpenInterestHistory[]>> GetOpenInterestHistoryAsync(string symbol, PeriodInterval period, int? limit = null,
            DateTime? startTime = null, DateTime? endTime = null, CancellationToken ct = default);
        Task<WebCallResult<IBinance24HPrice>> GetTickerAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<IBinance24HPrice[]>> GetTickersAsync(CancellationToken ct = default);
    }

    public interface IBinanceRestClientUsdFuturesApiTrading
    {
        Task<WebCallResult<BinanceUsdFuturesOrder>> PlaceOrderAsync(string symbol, OrderSide side, FuturesOrderType type, decimal? quantity,
            decimal? price = null, PositionSide? positionSide = null, TimeInForce? timeInForce = null, bool? reduceOnly = null,
            string? newClientOrderId = null, decimal? stopPrice = null, decimal? activationPrice = null, decimal? callbackRate = null,
            WorkingType? workingType = null, bool? closePosition = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesConditionalOrder>> PlaceConditionalOrderAsync(string symbol, OrderSide side, ConditionalOrderType type,
            decimal? quantity, decimal? price = null, PositionSide? positionSide = null, TimeInForce? timeInForce = null, bool? reduceOnly = null,
            string? newClientOrderId = null, decimal? triggerPrice = null, decimal? activationPrice = null, decimal? callbackRate = null,
            WorkingType? workingType = null, bool? closePosition = null, bool? priceProtect = null, string? brokerId = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder>> GetOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null,
            CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesConditionalOrder[]>> GetOpenConditionalOrdersAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinancePositionDetailsUsdt[]>> GetPositionsAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesSymbolBracket[]>> GetBracketsAsync(string? symbolOrPair = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesInitialLeverageChangeResult>> ChangeInitialLeverageAsync(string symbol, int leverage, CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder>> CancelOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null,
            CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder[]>> CancelMultipleOrdersAsync(string symbol, List<long>? orderIdList = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder[]>> CancelAllOrdersAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesConditionalOrder>> CancelConditionalOrderAsync(long orderId, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesConditionalOrder[]>> CancelAllConditionalOrdersAsync(string symbol, CancellationToken ct = default);
        Task<WebCallResult<BinanceFuturesConditionalOrder[]>> CancelAllAlgoOrderAsync(string? symbol = null, CancellationToken ct = default);
        Task<WebCallResult<BinanceUsdFuturesOrder>> ClosePositionAsync(string? symbol, PositionSide? positionSide, CancellationToken ct = default);
    }

    public interface IBinanceSocketClientUsdFuturesApi
    {
        IBinanceSocketClientUsdFuturesApiAccount Account { get; }
        IBinanceSocketClientUsdFuturesApiExchangeData ExchangeData { get; }
    }

    public interface IBinanceSocketClientUsdFuturesApiAccount
    {
        Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(string listenKey,
            Action<DataEvent<BinanceFuturesStreamConfigUpdate>>? onLeverageUpdate = null,
            Action<DataEvent<BinanceFuturesStreamMarginUpdate>>? onMarginUpdate = null,
            Action<DataEvent<BinanceFuturesStreamAccountUpdate>>? onAccountUpdate = null,
            Action<DataEvent<BinanceFuturesStreamOrderUpdate>>? onOrderUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onTradeUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onListenKeyExpired = null,
            Action<DataEvent<BinanceStreamEvent>>? onStrategyUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onGridUpdate = null,
            Action<DataEvent<BinanceStreamEvent>>? onConditionalOrderTriggerRejectUpdate = null,
            Action<DataEvent<BinanceAlgoOrderUpdate>>? onAlgoUpdate = null,
            CancellationToken ct = default);
    }

    public interface IBinanceSocketClientUsdFuturesApiExchangeData
    {
        Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol, Action<DataEvent<BinanceStreamAggregatedTrade>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<BinanceStreamKlineData>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<IBinance24HPrice>> onMessage, CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<IBinance24HPrice>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToAllMarkPriceUpdatesAsync(int? updateInterval, Action<DataEvent<BinanceFuturesUsdtStreamMarkPrice[]>> onMessage,
            CancellationToken ct = default);
        Task<CallResult<UpdateSubscription>> SubscribeToSymbolUpdatesAsync(Action<DataEvent<BinanceFuturesStreamSymbolUpdate>> onMessage, CancellationToken ct = default);
    }
}
