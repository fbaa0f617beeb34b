// Stand-in for Aster.Net (not served here): the Aster futures API groups (REST: account, exchange data, trading; socket: trades,
// klines, user data), answering from the stand-in exchange market "Aster"/"Futures".
using Aster.Net.Enums;
using Aster.Net.Objects;
using Aster.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;

namespace Aster.Net.Clients.FuturesApi
{
    public class AsterRestClientFuturesApi
    {
        internal AsterRestClientFuturesApi(StandInMarket market)
        {
            Account = new AsterRestClientFuturesApiAccount(market);
            ExchangeData = new AsterRestClientFuturesApiExchangeData(market);
            Trading = new AsterRestClientFuturesApiTrading(market);
        }

        public AsterRestClientFuturesApiAccount Account { get; }
        public AsterRestClientFuturesApiExchangeData ExchangeData { get; }
        public AsterRestClientFuturesApiTrading Trading { get; }
    }

    public class AsterRestClientFuturesApiAccount
    {
        private readonly StandInMarket _market;

        internal AsterRestClientFuturesApiAccount(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterAccountInfo>> GetAccountInfoAsync(CancellationToken ct = default)
        {
            var positions = _market.Positions();
            return StandInCall.Ok(_market, "fapi/v4/account", new AsterAccountInfo
            {
                Assets = _market.Balances.Select(b => new AsterAccountAsset
                {
                    Asset = b.Asset,
                    WalletBalance = b.Total,
                    AvailableBalance = b.Available,
                    UnrealizedProfit = positions.Where(p => string.Equals(p.MarginAsset, b.Asset, StringComparison.OrdinalIgnoreCase)).Sum(p => p.UnrealizedPnl)
                }).ToArray(),
                Positions = positions.Select(p => new AsterPosition
                {
                    Symbol = p.Symbol,
                    PositionAmount = p.Quantity,
                    AverageEntryPrice = p.EntryPrice,
                    MarkPrice = p.MarkPrice,
                    UnrealizedProfit = p.UnrealizedPnl,
                    MarginType = MarginType.Cross,
                    Leverage = p.Leverage,
                    PositionSide = AsterMap.PositionSide(p.PositionSide)
                }).ToArray()
            });
        }

        public Task<WebCallResult<AsterLeverage>> SetLeverageAsync(string symbol, int leverage, CancellationToken ct = default)
            => StandInCall.From(_market, "fapi/v1/leverage", _market.SetLeverage(symbol, leverage), l => new AsterLeverage { Symbol = symbol, Leverage = l });

        public Task<WebCallResult<string>> StartUserStreamAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "fapi/v1/listenKey", AsterListenKeys.Start(_market), HttpMethod.Post);

        public Task<WebCallResult<object>> KeepAliveUserStreamAsync(string listenKey, CancellationToken ct = default)
            => AsterListenKeys.IsValid(_market, listenKey)
                ? StandInCall.Ok(_market, "fapi/v1/listenKey", new object(), HttpMethod.Put)
                : StandInCall.Fail<object>(_market, "fapi/v1/listenKey", new ServerError(-1125, new ErrorInfo(ErrorType.Unauthorized, false, "This listenKey does not exist.")), HttpMethod.Put);
    }

    public class AsterRestClientFuturesApiExchangeData
    {
        private readonly StandInMarket _market;

        internal AsterRestClientFuturesApiExchangeData(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterExchangeInfo>> GetExchangeInfoAsync(CancellationToken ct = default)
            => StandInCall.Ok(_market, "fapi/v1/exchangeInfo", new AsterExchangeInfo
            {
                Symbols = _market.Instruments.Select(i => new AsterSymbol
                {
                    Name = i.Symbol,
                    BaseAsset = i.BaseAsset,
                    QuoteAsset = i.QuoteAsset,
                    ContractType = ContractType.Perpetual,
                    Status = i.Trading ? SymbolStatus.Trading : SymbolStatus.Break,
                    QuantityPrecision = i.QuantityPrecision,
                    QuoteAssetPrecision = i.PricePrecision,
                    LotSizeFilter = new AsterSymbolLotSizeFilter { MinQuantity = i.MinQuantity, MaxQuantity = i.MaxQuantity, StepSize = i.StepSize },
                    MinNotionalFilter = new AsterSymbolMinNotionalFilter { MinNotional = i.MinNotional },
                    PriceFilter = new AsterSymbolPriceFilter { TickSize = i.TickSize }
                }).ToArray()
            });

        public Task<WebCallResult<AsterKline[]>> GetKlinesAsync(string symbol, KlineInterval interval, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "fapi/v1/klines", _market.Klines(symbol, AsterMap.Interval(interval), startTime, endTime, limit)
                .Select(k => new AsterKline
                {
                    OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
                    Volume = k.Volume, QuoteVolume = k.QuoteVolume
                }).ToArray());
    }

    public class AsterRestClientFuturesApiTrading
    {
        private readonly StandInMarket _market;

        internal AsterRestClientFuturesApiTrading(StandInMarket market)
        {
            _market = market;
        }

        public Task<WebCallResult<AsterOrder>> PlaceOrderAsync(string symbol, OrderSide side, OrderType type, decimal? quantity = null, decimal? price = null,
            PositionSide? positionSide = null, TimeInForce? timeInForce = null, bool? reduceOnly = null, string? newClientOrderId = null,
            decimal? stopPrice = null, decimal? activationPrice = null, decimal? callbackRate = null, WorkingType? workingType = null,
            bool? closePosition = null, bool? priceProtect = null, CancellationToken ct = default)
            => StandInCall.From(_market, "fapi/v1/order", _market.PlaceOrder(symbol, AsterMap.Side(side), AsterMap.Type(type), quantity, price, stopPrice,
                AsterMap.TimeInForce(timeInForce), reduceOnly ?? false, closePosition ?? false, AsterMap.PositionSide(positionSide), newClientOrderId,
                activationPrice, callbackRate), Map);

        public Task<WebCallResult<AsterOrder>> CancelOrderAsync(string symbol, long? orderId = null, string? origClientOrderId = null, CancellationToken ct = default)
            => StandInCall.From(_market, "fapi/v1/order", _market.CancelOrder(symbol, orderId, origClientOrderId), Map, HttpMethod.Delete);

        /// <summary>Cancels the given orders; fails when any of them is unknown (the others are cancelled).</summary>
        public Task<WebCallResult<AsterOrder[]>> CancelMultipleOrdersAsync(string symbol, List<long>? orderIdList = null, List<string>? origClientOrderIdList = null,
            CancellationToken ct = default)
        {
            var results = (orderIdList ?? []).Select(id => _market.CancelOrder(symbol, id))
                .Concat((origClientOrderIdList ?? []).Select(id => _market.CancelOrder(symbol, null, id))).ToList();
            var failed = results.FirstOrDefault(r => !r.Success);
            return failed != null
                ? StandInCall.Fail<AsterOrder[]>(_market, "fapi/v1/batchOrders", failed.Error!, HttpMethod.Delete)
                : StandInCall.Ok(_market, "fapi/v1/batchOrders", results.Select(r => Map(r.Data)).ToArray(), HttpMethod.Delete);
        }

        public Task<WebCallResult<AsterOrder[]>> CancelAllOrdersAsync(string symbol, CancellationToken ct = default)
            => StandInCall.Ok(_market, "fapi/v1/allOpenOrders", _market.CancelAllOrders(symbol).Select(Map).ToArray(), HttpMethod.Delete);

        public Task<WebCallResult<AsterOrder[]>> GetOpenOrdersAsync(string? symbol = null, CancellationToken ct = default)
            => StandInCall.Ok(_market, "fapi/v1/openOrders", _market.OpenOrders(symbol).Select(Map).ToArray());

        internal static AsterOrder Map(StandInOrder o) => new()
        {
            Id = o.Id,
            Symbol = o.Symbol,
            ClientOrderId = o.ClientOrderId,
            Side = AsterMap.Side(o.Side),
            Type = AsterMap.Type(o.Type),
            Status = AsterMap.Status(o.Status),
            PositionSide = AsterMap.PositionSide(o.PositionSide),
            Price = o.Price ?? 0,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            StopPrice = o.StopPrice,
            ActivatePrice = o.ActivationPrice,
            ReduceOnly = o.ReduceOnly
        };
    }

    public class AsterSocketClientFuturesApi
    {
        private readonly StandInMarket _market;

        internal AsterSocketClientFuturesApi(StandInMarket market)
        {
            _market = market;
        }

        public Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol, Action<DataEvent<AsterAggregatedTradeUpdate>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnTrade(symbol, t => onMessage(new DataEvent<AsterAggregatedTradeUpdate>(new AsterAggregatedTradeUpdate
            {
                Symbol = t.Symbol, Price = t.Price, Quantity = t.Quantity, TradeTime = t.Time, BuyerIsMaker = t.TakerSide == StandInSide.Sell
            }, t.Symbol, SocketUpdateType.Update, t.Time))));

        public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval, Action<DataEvent<AsterStreamKlineData>> onMessage,
            CancellationToken ct = default)
            => StandInCall.Subscribed(_market.OnKline(symbol, AsterMap.Interval(interval), k => onMessage(new DataEvent<AsterStreamKlineData>(new AsterStreamKlineData
            {
                Symbol = k.Symbol,
                Data = new AsterKline
                {
                    OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
                    Volume = k.Volume, QuoteVolume = k.QuoteVolume
                }
            }, k.Symbol, SocketUpdateType.Update, DateTime.UtcNow))));

        /// <summary>
        /// Leverage changes, account (balances and positions moved by orders) and order updates of the market. The stand-in exchange has no
        /// margin-call or listen-key-expiry events, so those callbacks are kept but not called.
        /// </summary>
        public Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(string listenKey, Action<DataEvent<AsterConfigUpdate>>? onLeverageUpdate = null,
            Action<DataEvent<AsterMarginUpdate>>? onMarginUpdate = null, Action<DataEvent<AsterAccountUpdate>>? onAccountUpdate = null,
            Action<DataEvent<AsterOrderUpdate>>? onOrderUpdate = null, Action<DataEvent<AsterSocketEvent>>? onListenKeyExpired = null,
            CancellationToken ct = default)
        {
            if (!AsterListenKeys.IsValid(_market, listenKey))
                return Task.FromResult(new CallResult<UpdateSubscription>(new ServerError(-1125, new ErrorInfo(ErrorType.Unauthorized, false, "This listenKey does not exist."))));
            var subscriptions = new[]
            {
                _market.OnLeverage(l => onLeverageUpdate?.Invoke(new DataEvent<AsterConfigUpdate>(new AsterConfigUpdate
                {
                    EventTime = DateTime.UtcNow,
                    LeverageUpdateData = new AsterLeverageUpdateData { Symbol = l.Symbol, Leverage = l.Leverage }
                }, l.Symbol, SocketUpdateType.Update, DateTime.UtcNow))),
                _market.OnBalance(b => onAccountUpdate?.Invoke(new DataEvent<AsterAccountUpdate>(new AsterAccountUpdate
                {
                    EventTime = b.UpdateTime,
                    UpdateData = new AsterAccountUpdateData
                    {
                        Reason = AccountUpdateReason.Order,
                        Balances = [new AsterBalanceUpdate { Asset = b.Asset, WalletBalance = b.Total, CrossWalletBalance = b.Available }]
                    }
                }, null, SocketUpdateType.Update, b.UpdateTime))),
                _market.OnPosition(p => onAccountUpdate?.Invoke(new DataEvent<AsterAccountUpdate>(new AsterAccountUpdate
                {
                    EventTime = p.UpdateTime,
                    UpdateData = new AsterAccountUpdateData
                    {
                        Reason = AccountUpdateReason.Order,
                        Positions =
                        [
                            new AsterPositionUpdate
                            {
                                Symbol = p.Symbol, Quantity = p.Quantity, EntryPrice = p.EntryPrice, BreakEvenPrice = p.EntryPrice, RealizedPnl = p.RealizedPnl,
                                UnrealizedPnl = p.UnrealizedPnl, MarginType = MarginType.Cross, PositionSide = AsterMap.PositionSide(p.PositionSide)
                            }
                        ]
                    }
                }, p.Symbol, SocketUpdateType.Update, p.UpdateTime))),
                _market.OnOrder(o => onOrderUpdate?.Invoke(new DataEvent<AsterOrderUpdate>(new AsterOrderUpdate
                {
                    EventTime = o.UpdateTime,
                    UpdateData = new AsterOrderUpdateData
                    {
                        Symbol = o.Symbol,
                        OrderId = o.Id,
                        Side = AsterMap.Side(o.Side),
                        Type = AsterMap.Type(o.Type),
                        Status = AsterMap.Status(o.Status),
                        ExecutionType = AsterMap.Execution(o),
                        Price = o.Price ?? 0,
                        Quantity = o.Quantity,
                        StopPrice = o.StopPrice ?? 0,
                        AveragePrice = o.AveragePrice,
                        AccumulatedQuantityOfFilledTrades = o.QuantityFilled,
                        Fee = o.LastFill?.Fee ?? 0,
                        IsReduce = o.ReduceOnly,
                        UpdateTime = o.UpdateTime
                    }
                }, o.Symbol, SocketUpdateType.Update, o.UpdateTime)))
            };
            return StandInCall.Subscribed(UpdateSubscription.Combine(subscriptions));
        }
    }
}
