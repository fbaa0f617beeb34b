// Stand-in for Binance.Net (not served here): the Binance REST client. Every call answers from the stand-in exchange "Binance"
// (markets "Spot" and "UsdFutures"): market data as fed into it, orders kept, cancelled and filled there; a ping with a proxy set
// connects to the proxy's address.
using Binance.Net.Enums;
using Binance.Net.Interfaces;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Interfaces.Clients.SpotApi;
using Binance.Net.Interfaces.Clients.UsdFuturesApi;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using Binance.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Sockets;
using static Binance.Net.BinanceMap;

namespace Binance.Net.Clients
{
    public class BinanceRestClient : ExchangeRestClient, IBinanceRestClient
    {
        public BinanceRestClient() : this(null, null, null)
        {
        }

        /// <summary>
        /// The httpClient argument is never stored or used here, unlike Binance.Net, where the
        /// given HttpClient carries the requests. The cancellation tokens of the calls below are
        /// ignored too, so a cancelled token never aborts a call.
        /// </summary>
        public BinanceRestClient(HttpClient? httpClient, ILoggerFactory? loggerFactory, IOptions<BinanceRestOptions>? options) : base(loggerFactory, BinanceMap.Exchange)
        {
            ClientOptions = options?.Value ?? new BinanceRestOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new SpotApiClient(this);
            UsdFuturesApi = new UsdFuturesApiClient(this);
        }

        public BinanceRestOptions ClientOptions { get; }
        public IBinanceRestClientSpotApi SpotApi { get; }
        public IBinanceRestClientUsdFuturesApi UsdFuturesApi { get; }

        private sealed class SpotApiClient(BinanceRestClient client) : IBinanceRestClientSpotApi
        {
            public IBinanceRestClientSpotApiAccount Account { get; } = new SpotAccount();
            public IBinanceRestClientSpotApiExchangeData ExchangeData { get; } = new SpotExchangeData(client);
            public IBinanceRestClientSpotApiTrading Trading { get; } = new SpotTrading();
            public IBinanceRestClientSpotApiCommon CommonSpotClient { get; } = new SpotCommon();
        }

        private sealed class SpotAccount : IBinanceRestClientSpotApiAccount
        {
            public Task<WebCallResult<BinanceAccountInfo>> GetAccountInfoAsync(bool? omitZeroBalances, long? receiveWindow, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/account", new BinanceAccountInfo
                {
                    CanTrade = true,
                    UpdateTime = DateTime.UtcNow,
                    Balances = Spot.Balances.Where(b => omitZeroBalances != true || b.Total != 0)
                        .Select(b => new BinanceBalance { Asset = b.Asset, Available = b.Available, Locked = b.Total - b.Available }).ToArray()
                });

            /// <summary>
            /// The status is always "Normal" in this stub, whereas Binance.Net reports the
            /// account's status as the exchange returns it.
            /// </summary>
            public Task<WebCallResult<BinanceAccountStatus>> GetAccountStatusAsync(long? receiveWindow, CancellationToken ct)
                => StandInCall.Ok(Spot, "sapi/v1/account/status", new BinanceAccountStatus { Data = "Normal" });
        }

        private sealed class SpotCommon : IBinanceRestClientSpotApiCommon
        {
            // The stand-in exchange keeps no deposit/withdraw details: every asset it knows is listed without limits.
            public Task<WebCallResult<Dictionary<string, BinanceAssetDetails>>> GetAssetDetailsAsync(long? receiveWindow, CancellationToken ct)
                => StandInCall.Ok(Spot, "sapi/v1/asset/assetDetail", Spot.Instruments.SelectMany(i => new[] { i.BaseAsset, i.QuoteAsset })
                    .Concat(Spot.Balances.Select(b => b.Asset)).Where(a => a.Length > 0).Distinct()
                    .ToDictionary(a => a, _ => new BinanceAssetDetails { DepositStatus = true }));
        }

        private sealed class SpotExchangeData(BinanceRestClient client) : IBinanceRestClientSpotApiExchangeData
        {
            public Task<WebCallResult<long>> PingAsync(CancellationToken ct) => Ping(Spot, "api/v3/ping", client.Proxy, ct);

            /// <summary>
            /// This gives the local clock in this stub, not the exchange's clock as in Binance.Net,
            /// so measuring a clock offset against it always finds none.
            /// </summary>
            public Task<WebCallResult<DateTime>> GetServerTimeAsync(CancellationToken ct) => StandInCall.Ok(Spot, "api/v3/time", DateTime.UtcNow);

            public Task<WebCallResult<BinanceExchangeInfo>> GetExchangeInfoAsync(bool? returnPermissionSets, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/exchangeInfo", new BinanceExchangeInfo
                {
                    ServerTime = DateTime.UtcNow,
                    Symbols = Spot.Instruments.Select(i => new BinanceSymbol
                    {
                        Name = i.Symbol,
                        Status = Status(i),
                        BaseAsset = i.BaseAsset,
                        BaseAssetPrecision = i.QuantityPrecision,
                        QuoteAsset = i.QuoteAsset,
                        PriceFilter = PriceFilter(i),
                        LotSizeFilter = LotSizeFilter(i),
                        MarketLotSizeFilter = MarketLotSizeFilter(i),
                        MinNotionalFilter = MinNotionalFilter(i)
                    }).ToArray()
                });

            public Task<WebCallResult<BinanceKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime, DateTime? endTime, int? limit,
                CancellationToken ct)
                => Klines(Spot, "api/v3/klines", symbol, interval, startTime, endTime, limit);

            public Task<WebCallResult<BinanceAggregatedTrade[]>> GetAggregatedTradeHistoryAsync(string symbol, long? fromId, DateTime? startTime,
                DateTime? endTime, int? limit, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/aggTrades", Spot.Trades(symbol, null, startTime, endTime).Where(t => fromId == null || t.Id >= fromId)
                    .TakeLast(limit ?? 500).Select(AggregatedTrade).ToArray());

            public Task<WebCallResult<BinancePrice>> GetPriceAsync(string symbol, CancellationToken ct)
                => Spot.LastPrice(symbol) is { } price
                    ? StandInCall.Ok(Spot, "api/v3/ticker/price", new BinancePrice { Symbol = symbol, Price = price, Timestamp = DateTime.UtcNow })
                    : StandInCall.Fail<BinancePrice>(Spot, "api/v3/ticker/price", InvalidSymbol(symbol));

            public Task<WebCallResult<IBinanceTick>> GetTickerAsync(string symbol, CancellationToken ct)
                => Spot.Ticker(symbol) is { } ticker
                    ? StandInCall.Ok<IBinanceTick>(Spot, "api/v3/ticker/24hr", Ticker(ticker))
                    : StandInCall.Fail<IBinanceTick>(Spot, "api/v3/ticker/24hr", InvalidSymbol(symbol));

            public Task<WebCallResult<IBinanceTick[]>> GetTickersAsync(IEnumerable<string> symbols, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/ticker/24hr", symbols.Select(Spot.Ticker).OfType<StandInTicker>().Select(t => (IBinanceTick)Ticker(t)).ToArray());
        }

        private sealed class SpotTrading : IBinanceRestClientSpotApiTrading
        {
            public Task<WebCallResult<BinancePlacedOrder>> PlaceOrderAsync(string symbol, OrderSide side, SpotOrderType type, decimal? quantity,
                decimal? quoteQuantity, string? newClientOrderId, decimal? price, TimeInForce? timeInForce, decimal? stopPrice, CancellationToken ct)
            {
                var (standInType, forcedTimeInForce) = Type(type);
                if (quantity == null && quoteQuantity != null && Spot.LastPrice(symbol) is > 0 and var last)
                    quantity = quoteQuantity / last;
                var result = Spot.PlaceOrder(symbol, Side(side), standInType, quantity, price, stopPrice, forcedTimeInForce ?? TimeInForce(timeInForce),
                    clientOrderId: newClientOrderId, kind: type.ToString());
                return StandInCall.From(Spot, "api/v3/order", result, Placed);
            }

            public Task<WebCallResult<BinanceOrderBase>> CancelOrderAsync(string symbol, long? orderId, string? origClientOrderId, string? newClientOrderId,
                CancellationToken ct)
                => StandInCall.From(Spot, "api/v3/order", Spot.CancelOrder(symbol, orderId, origClientOrderId), SpotOrder<BinanceOrderBase>, HttpMethod.Delete);

            public Task<WebCallResult<BinanceOrderBase[]>> CancelAllOrdersAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/openOrders", Spot.CancelAllOrders(symbol).Select(SpotOrder<BinanceOrderBase>).ToArray(), HttpMethod.Delete);

            public Task<WebCallResult<BinanceOrder>> GetOrderAsync(string symbol, long? orderId, string? origClientOrderId, CancellationToken ct)
                => Spot.Order(symbol, orderId, origClientOrderId) is { } order
                    ? StandInCall.Ok(Spot, "api/v3/order", Order(order))
                    : StandInCall.Fail<BinanceOrder>(Spot, "api/v3/order", UnknownOrder(symbol));

            public Task<WebCallResult<BinanceOrder[]>> GetOpenOrdersAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/openOrders", Spot.OpenOrders(symbol).Select(Order).ToArray());

            public Task<WebCallResult<BinanceTrade[]>> GetUserTradesAsync(string symbol, long? orderId, DateTime? startTime, DateTime? endTime, int? limit,
                CancellationToken ct)
                => StandInCall.Ok(Spot, "api/v3/myTrades", Spot.Fills(symbol, orderId)
                    .Where(f => (startTime == null || f.Time >= startTime) && (endTime == null || f.Time <= endTime)).TakeLast(limit ?? 500)
                    .Select(f => new BinanceTrade
                    {
                        Id = f.Id,
                        OrderId = f.OrderId,
                        Symbol = f.Symbol,
                        Price = f.Price,
                        Quantity = f.Quantity,
                        QuoteQuantity = f.Price * f.Quantity,
                        Fee = f.Fee,
                        FeeAsset = f.FeeAsset,
                        Timestamp = f.Time,
                        IsBuyer = f.Side == StandInSide.Buy
                    }).ToArray());

            private static BinanceOrder Order(StandInOrder o)
            {
                var order = SpotOrder<BinanceOrder>(o);
                order.UpdateTime = o.UpdateTime;
                order.IsWorking = o.IsOpen && (o.Type == StandInOrderType.Limit || o.Triggered);
                return order;
            }

            /// <summary>A stop or take-profit order starts working (enters the book) only once triggered.</summary>
            private static BinancePlacedOrder Placed(StandInOrder o)
            {
                var order = SpotOrder<BinancePlacedOrder>(o);
                order.WorkingTime = o.Type == StandInOrderType.Limit || o.Type == StandInOrderType.Market || o.Triggered ? o.CreateTime : null;
                return order;
            }
        }

        private sealed class UsdFuturesApiClient(BinanceRestClient client) : IBinanceRestClientUsdFuturesApi
        {
            public IBinanceRestClientUsdFuturesApiAccount Account { get; } = new FuturesAccount();
            public IBinanceRestClientUsdFuturesApiExchangeData ExchangeData { get; } = new FuturesExchangeData(client);
            public IBinanceRestClientUsdFuturesApiTrading Trading { get; } = new FuturesTrading();
            public IBinanceRestClientUsdFuturesApiCommon CommonFuturesClient { get; } = new FuturesCommon();
        }

        private sealed class FuturesAccount : IBinanceRestClientUsdFuturesApiAccount
        {
            public Task<WebCallResult<BinanceFuturesAccountInfoV3>> GetAccountInfoV3Async(long? receiveWindow, CancellationToken ct)
            {
                var positions = UsdFutures.Positions();
                var assets = UsdFutures.Balances.Select(b =>
                {
                    var unrealized = positions.Where(p => p.MarginAsset == b.Asset).Sum(p => p.UnrealizedPnl);
                    return new BinanceFuturesAccountAsset
                    {
                        Asset = b.Asset,
                        WalletBalance = b.Total,
                        UnrealizedProfit = unrealized,
                        MarginBalance = b.Total + unrealized,
                        AvailableBalance = b.Available + unrealized
                    };
                }).ToArray();
                return StandInCall.Ok(UsdFutures, "fapi/v3/account", new BinanceFuturesAccountInfoV3
                {
                    Assets = assets,
                    Positions = positions.Select(Position).ToArray(),
                    TotalWalletBalance = assets.Sum(a => a.WalletBalance),
                    TotalUnrealizedProfit = assets.Sum(a => a.UnrealizedProfit),
                    AvailableBalance = assets.Sum(a => a.AvailableBalance)
                });
            }

            public Task<WebCallResult<BinanceFuturesAccountConfiguration>> GetAccountConfigurationAsync(long? receiveWindow, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/accountConfig", new BinanceFuturesAccountConfiguration { CanTrade = true, UpdateTime = DateTime.UtcNow });

            public Task<WebCallResult<BinanceSymbolConfiguration[]>> GetSymbolConfigurationAsync(string? symbol, long? receiveWindow, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/symbolConfig", UsdFutures.Instruments.Where(i => symbol == null || i.Symbol == symbol)
                    .Select(i => new BinanceSymbolConfiguration { Symbol = i.Symbol, Leverage = UsdFutures.Leverage(i.Symbol), MarginType = FuturesMarginType.Cross })
                    .ToArray());

            public Task<WebCallResult<BinancePositionDetailsUsdt[]>> GetPositionInformationAsync(string? symbol, long? receiveWindow, CancellationToken ct)
                => Positions(symbol);

            public Task<WebCallResult<BinanceFuturesSymbolBracket[]>> GetBracketsAsync(string? symbolOrPair, long? receiveWindow, CancellationToken ct)
                => Brackets(symbolOrPair);

            public Task<WebCallResult<BinanceFuturesInitialLeverageChangeResult>> ChangeInitialLeverageAsync(string symbol, int leverage, long? receiveWindow,
                CancellationToken ct)
                => ChangeLeverage(symbol, leverage);

            public Task<WebCallResult<string>> StartUserStreamAsync(CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/listenKey", Guid.NewGuid().ToString("N"), HttpMethod.Post);

            public Task<WebCallResult<object>> KeepAliveUserStreamAsync(string listenKey, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/listenKey", new object(), HttpMethod.Put);
        }

        private sealed class FuturesCommon : IBinanceRestClientUsdFuturesApiCommon
        {
            // The stand-in exchange keeps no deposit/withdraw details: every asset it knows is listed without limits.
            public Task<WebCallResult<BinanceFuturesAsset[]>> GetAssetsAsync(CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/assets", UsdFutures.Instruments.Select(i => i.QuoteAsset).Concat(UsdFutures.Balances.Select(b => b.Asset))
                    .Where(a => a.Length > 0).Distinct().Select(a => new BinanceFuturesAsset { Asset = a }).ToArray());

            public Task<WebCallResult<PositionSide>> GetPositionSideAsync(string? symbol, CancellationToken ct)
                => UsdFutures.Positions(symbol).FirstOrDefault() is { } position
                    ? StandInCall.Ok(UsdFutures, "fapi/v2/positionRisk", position.PositionSide != null ? PositionSide(position.PositionSide)
                        : position.Quantity > 0 ? Enums.PositionSide.Long : Enums.PositionSide.Short)
                    : StandInCall.Fail<PositionSide>(UsdFutures, "fapi/v2/positionRisk", NoPosition(symbol));
        }

        private sealed class FuturesExchangeData(BinanceRestClient client) : IBinanceRestClientUsdFuturesApiExchangeData
        {
            public Task<WebCallResult<long>> PingAsync(CancellationToken ct) => Ping(UsdFutures, "fapi/v1/ping", client.Proxy, ct);

            public Task<WebCallResult<BinanceFuturesUsdtExchangeInfo>> GetExchangeInfoAsync(CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/exchangeInfo", new BinanceFuturesUsdtExchangeInfo
                {
                    ServerTime = DateTime.UtcNow,
                    Symbols = UsdFutures.Instruments.Select(i => new BinanceFuturesUsdtSymbol
                    {
                        Name = i.Symbol,
                        Pair = i.BaseAsset + i.QuoteAsset,
                        ContractType = i.DeliveryTime == null ? ContractType.Perpetual : ContractType.CurrentQuarter,
                        DeliveryDate = i.DeliveryTime,
                        ListingDate = i.ListedTime,
                        Status = Status(i),
                        BaseAsset = i.BaseAsset,
                        QuoteAsset = i.QuoteAsset,
                        MarginAsset = i.QuoteAsset,
                        PricePrecision = i.PricePrecision,
                        QuantityPrecision = i.QuantityPrecision,
                        BaseAssetPrecision = i.QuantityPrecision,
                        PriceFilter = PriceFilter(i),
                        LotSizeFilter = LotSizeFilter(i),
                        MarketLotSizeFilter = MarketLotSizeFilter(i),
                        MinNotionalFilter = MinNotionalFilter(i)
                    }).ToArray()
                });

            public Task<WebCallResult<BinanceKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime, DateTime? endTime, int? limit,
                CancellationToken ct)
                => Klines(UsdFutures, "fapi/v1/klines", symbol, interval, startTime, endTime, limit);

            public Task<WebCallResult<BinanceAggregatedTrade[]>> GetAggregatedTradeHistoryAsync(string symbol, long? fromId, DateTime? startTime,
                DateTime? endTime, int? limit, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/aggTrades", UsdFutures.Trades(symbol, null, startTime, endTime).Where(t => fromId == null || t.Id >= fromId)
                    .TakeLast(limit ?? 500).Select(AggregatedTrade).ToArray());

            /// <summary>
            /// Mark and index price are both the last traded price in this stub. In Binance.Net
            /// they are separate figures worked out by the exchange.
            /// </summary>
            public Task<WebCallResult<BinanceFuturesMarkPrice>> GetMarkPriceAsync(string symbol, CancellationToken ct)
                => UsdFutures.LastPrice(symbol) is { } price
                    ? StandInCall.Ok(UsdFutures, "fapi/v1/premiumIndex", new BinanceFuturesMarkPrice
                    {
                        Symbol = symbol,
                        MarkPrice = price,
                        IndexPrice = price,
                        FundingRate = UsdFutures.Funding(symbol)?.Rate,
                        NextFundingTime = UsdFutures.Funding(symbol)?.NextFundingTime ?? default,
                        Timestamp = DateTime.UtcNow
                    })
                    : StandInCall.Fail<BinanceFuturesMarkPrice>(UsdFutures, "fapi/v1/premiumIndex", InvalidSymbol(symbol));

            public Task<WebCallResult<BinanceFuturesOpenInterest>> GetOpenInterestAsync(string symbol, CancellationToken ct)
                => UsdFutures.Instrument(symbol) == null
                    ? StandInCall.Fail<BinanceFuturesOpenInterest>(UsdFutures, "fapi/v1/openInterest", InvalidSymbol(symbol))
                    : StandInCall.Ok(UsdFutures, "fapi/v1/openInterest", new BinanceFuturesOpenInterest
                    {
                        Symbol = symbol,
                        OpenInterest = UsdFutures.Positions(symbol).Sum(p => Math.Abs(p.Quantity)),
                        Timestamp = DateTime.UtcNow
                    });

            public Task<WebCallResult<BinanceFuturesOpenInterestHistory[]>> GetOpenInterestHistoryAsync(string symbol, PeriodInterval period, int? limit,
                DateTime? startTime, DateTime? endTime, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "futures/data/openInterestHist", UsdFutures.OpenInterestHistory(symbol, TimeSpan.FromSeconds((int)period),
                    startTime, endTime, limit).Select(o => new BinanceFuturesOpenInterestHistory
                    {
                        Symbol = o.Symbol,
                        SumOpenInterest = o.OpenInterest,
                        SumOpenInterestValue = o.Value,
                        Timestamp = o.Time
                    }).ToArray());

            public Task<WebCallResult<IBinance24HPrice>> GetTickerAsync(string symbol, CancellationToken ct)
                => UsdFutures.Ticker(symbol) is { } ticker
                    ? StandInCall.Ok<IBinance24HPrice>(UsdFutures, "fapi/v1/ticker/24hr", Ticker(ticker))
                    : StandInCall.Fail<IBinance24HPrice>(UsdFutures, "fapi/v1/ticker/24hr", InvalidSymbol(symbol));

            public Task<WebCallResult<IBinance24HPrice[]>> GetTickersAsync(CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/ticker/24hr", UsdFutures.Tickers().Select(t => (IBinance24HPrice)Ticker(t)).ToArray());
        }

        private sealed class FuturesTrading : IBinanceRestClientUsdFuturesApiTrading
        {
            public Task<WebCallResult<BinanceUsdFuturesOrder>> PlaceOrderAsync(string symbol, OrderSide side, FuturesOrderType type, decimal? quantity,
                decimal? price, PositionSide? positionSide, TimeInForce? timeInForce, bool? reduceOnly, string? newClientOrderId, decimal? stopPrice,
                decimal? activationPrice, decimal? callbackRate, WorkingType? workingType, bool? closePosition, CancellationToken ct)
                => StandInCall.From(UsdFutures, "fapi/v1/order", UsdFutures.PlaceOrder(symbol, Side(side), Type(type), quantity, price, stopPrice,
                    TimeInForce(timeInForce), reduceOnly == true, closePosition == true, PositionSide(positionSide), newClientOrderId, activationPrice,
                    callbackRate, type.ToString()), FuturesOrder);

            public Task<WebCallResult<BinanceFuturesConditionalOrder>> PlaceConditionalOrderAsync(string symbol, OrderSide side, ConditionalOrderType type,
                decimal? quantity, decimal? price, PositionSide? positionSide, TimeInForce? timeInForce, bool? reduceOnly, string? newClientOrderId,
                decimal? triggerPrice, decimal? activationPrice, decimal? callbackRate, WorkingType? workingType, bool? closePosition, bool? priceProtect,
                string? brokerId, CancellationToken ct)
            {
                var futuresType = Enum.Parse<FuturesOrderType>(type.ToString());
                return StandInCall.From(UsdFutures, "fapi/v1/algoOrder", UsdFutures.PlaceOrder(symbol, Side(side), Type(futuresType), quantity, price,
                    triggerPrice, TimeInForce(timeInForce), reduceOnly == true, closePosition == true, PositionSide(positionSide), newClientOrderId,
                    activationPrice, callbackRate, futuresType.ToString(), algo: true), ConditionalOrder);
            }

            public Task<WebCallResult<BinanceUsdFuturesOrder>> GetOrderAsync(string symbol, long? orderId, string? origClientOrderId, CancellationToken ct)
                => UsdFutures.Order(symbol, orderId, origClientOrderId) is { } order
                    ? StandInCall.Ok(UsdFutures, "fapi/v1/order", FuturesOrder(order))
                    : StandInCall.Fail<BinanceUsdFuturesOrder>(UsdFutures, "fapi/v1/order", UnknownOrder(symbol));

            public Task<WebCallResult<BinanceUsdFuturesOrder[]>> GetOpenOrdersAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/openOrders", UsdFutures.OpenOrders(symbol, algo: false).Select(FuturesOrder).ToArray());

            public Task<WebCallResult<BinanceFuturesConditionalOrder[]>> GetOpenConditionalOrdersAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/openAlgoOrders", UsdFutures.OpenOrders(symbol, algo: true).Select(ConditionalOrder).ToArray());

            public Task<WebCallResult<BinancePositionDetailsUsdt[]>> GetPositionsAsync(string? symbol, CancellationToken ct) => Positions(symbol);

            public Task<WebCallResult<BinanceFuturesSymbolBracket[]>> GetBracketsAsync(string? symbolOrPair, CancellationToken ct) => Brackets(symbolOrPair);

            public Task<WebCallResult<BinanceFuturesInitialLeverageChangeResult>> ChangeInitialLeverageAsync(string symbol, int leverage, CancellationToken ct)
                => ChangeLeverage(symbol, leverage);

            public Task<WebCallResult<BinanceUsdFuturesOrder>> CancelOrderAsync(string symbol, long? orderId, string? origClientOrderId, CancellationToken ct)
                => StandInCall.From(UsdFutures, "fapi/v1/order", UsdFutures.CancelOrder(symbol, orderId, origClientOrderId), FuturesOrder, HttpMethod.Delete);

            public Task<WebCallResult<BinanceUsdFuturesOrder[]>> CancelMultipleOrdersAsync(string symbol, List<long>? orderIdList, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/batchOrders", (orderIdList ?? []).Select(id => UsdFutures.CancelOrder(symbol, id))
                    .Where(r => r.Success).Select(r => FuturesOrder(r.Data)).ToArray(), HttpMethod.Delete);

            public Task<WebCallResult<BinanceUsdFuturesOrder[]>> CancelAllOrdersAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/allOpenOrders", UsdFutures.CancelAllOrders(symbol, algo: false).Select(FuturesOrder).ToArray(), HttpMethod.Delete);

            public Task<WebCallResult<BinanceFuturesConditionalOrder>> CancelConditionalOrderAsync(long orderId, CancellationToken ct)
                => UsdFutures.OpenOrders(null, algo: true).FirstOrDefault(o => o.Id == orderId) is { } order
                    ? StandInCall.From(UsdFutures, "fapi/v1/algoOrder", UsdFutures.CancelOrder(order.Symbol, orderId), ConditionalOrder, HttpMethod.Delete)
                    : StandInCall.Fail<BinanceFuturesConditionalOrder>(UsdFutures, "fapi/v1/algoOrder", UnknownOrder(orderId.ToString()), HttpMethod.Delete);

            public Task<WebCallResult<BinanceFuturesConditionalOrder[]>> CancelAllConditionalOrdersAsync(string symbol, CancellationToken ct)
                => CancelAllAlgoOrderAsync(symbol, ct);

            public Task<WebCallResult<BinanceFuturesConditionalOrder[]>> CancelAllAlgoOrderAsync(string? symbol, CancellationToken ct)
                => StandInCall.Ok(UsdFutures, "fapi/v1/algoOpenOrders", UsdFutures.CancelAllOrders(symbol, algo: true).Select(ConditionalOrder).ToArray(), HttpMethod.Delete);

            /// <summary>Closes the position of the symbol (the given side in hedge mode) with a market order.</summary>
            public Task<WebCallResult<BinanceUsdFuturesOrder>> ClosePositionAsync(string? symbol, PositionSide? positionSide, CancellationToken ct)
            {
                var position = UsdFutures.Positions(symbol).FirstOrDefault(p => positionSide == null || p.PositionSide == BinanceMap.PositionSide(positionSide));
                if (symbol == null || position == null)
                    return StandInCall.Fail<BinanceUsdFuturesOrder>(UsdFutures, "fapi/v1/order", NoPosition(symbol));
                return StandInCall.From(UsdFutures, "fapi/v1/order", UsdFutures.PlaceOrder(symbol, position.Quantity > 0 ? StandInSide.Sell : StandInSide.Buy,
                    StandInOrderType.Market, Math.Abs(position.Quantity), reduceOnly: true, positionSide: position.PositionSide,
                    kind: nameof(FuturesOrderType.Market)), FuturesOrder);
            }
        }

        private static Task<WebCallResult<BinancePositionDetailsUsdt[]>> Positions(string? symbol)
            => StandInCall.Ok(UsdFutures, "fapi/v2/positionRisk", UsdFutures.Positions(symbol).Select(Position).ToArray());

        /// <summary>
        /// The stub lists at most one bracket, at the instrument's maximum leverage, with no
        /// notional range. Binance.Net returns the exchange's full bracket table.
        /// </summary>
        private static Task<WebCallResult<BinanceFuturesSymbolBracket[]>> Brackets(string? symbol)
            => StandInCall.Ok(UsdFutures, "fapi/v1/leverageBracket", UsdFutures.Instruments.Where(i => symbol == null || i.Symbol == symbol)
                .Select(i => new BinanceFuturesSymbolBracket
                {
                    Symbol = i.Symbol,
                    Brackets = i.MaxLeverage > 0 ? [new BinanceFuturesBracket { Bracket = 1, InitialLeverage = i.MaxLeverage }] : []
                }).ToArray());

        private static Task<WebCallResult<BinanceFuturesInitialLeverageChangeResult>> ChangeLeverage(string symbol, int leverage)
            => StandInCall.From(UsdFutures, "fapi/v1/leverage", UsdFutures.SetLeverage(symbol, leverage),
                l => new BinanceFuturesInitialLeverageChangeResult { Symbol = symbol, Leverage = l });

        // A symbol the market doesn't list is refused, as the exchange does.
        private static Task<WebCallResult<BinanceKline[]>> Klines(StandInMarket market, string path, string symbol, KlineInterval interval,
            DateTime? startTime, DateTime? endTime, int? limit)
            => market.Instrument(symbol) == null
                ? StandInCall.Fail<BinanceKline[]>(market, path, InvalidSymbol(symbol))
                : StandInCall.Ok(market, path, market.Klines(symbol, Interval(interval), startTime, endTime, limit ?? 500).Select(Kline).ToArray());

        // With a proxy the ping goes through it: a connection to the proxy's address, and an error when none can be made.
        private static async Task<WebCallResult<long>> Ping(StandInMarket market, string path, ApiProxy? proxy, CancellationToken ct)
        {
            if (proxy != null)
            {
                using var connection = new TcpClient();
                try
                {
                    await connection.ConnectAsync(new Uri(proxy.Host).Host, proxy.Port, ct);
                }
                catch (SocketException e)
                {
                    return await StandInCall.Fail<long>(market, path, new WebError(e.Message, e));
                }
            }
            return await StandInCall.Ok(market, path, 0L);
        }

        private static Error InvalidSymbol(string? symbol)
            => new ServerError(-1121, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.UnknownSymbol, false, $"Invalid symbol {symbol}"));

        private static Error UnknownOrder(string? what)
            => new ServerError(-2013, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.UnknownOrder, false, $"Order does not exist ({what})"));

        private static Error NoPosition(string? symbol)
            => new ServerError(-2022, new CryptoExchange.Net.Objects.Errors.ErrorInfo(CryptoExchange.Net.Objects.Errors.ErrorType.InvalidParameter, false, $"No position on {symbol}"));
    }
}
