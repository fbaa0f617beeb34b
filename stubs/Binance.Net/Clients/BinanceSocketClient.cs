// Stand-in for Binance.Net (not served here): the Binance socket client. Each subscription registers on the stand-in exchange
// "Binance" (markets "Spot" and "UsdFutures") and is called back when what it follows changes there.
using Binance.Net.Enums;
using Binance.Net.Interfaces;
using Binance.Net.Interfaces.Clients;
using Binance.Net.Interfaces.Clients.SpotApi;
using Binance.Net.Interfaces.Clients.UsdFuturesApi;
using Binance.Net.Objects.Models;
using Binance.Net.Objects.Models.Futures.Socket;
using Binance.Net.Objects.Models.Spot.Socket;
using Binance.Net.Objects.Options;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using static Binance.Net.BinanceMap;

namespace Binance.Net.Clients
{
    /// <summary>
    /// Every subscribe call here ignores its CancellationToken, while Binance.Net uses the token to
    /// cancel the subscription while it is being set up.
    /// </summary>
    public class BinanceSocketClient : ExchangeSocketClient, IBinanceSocketClient
    {
        public BinanceSocketClient() : this(null, null)
        {
        }

        public BinanceSocketClient(IOptions<BinanceSocketOptions>? options, ILoggerFactory? loggerFactory) : base(loggerFactory, BinanceMap.Exchange)
        {
            ClientOptions = options?.Value ?? new BinanceSocketOptions();
            if (ClientOptions.ApiCredentials != null)
                SetApiCredentials(ClientOptions.ApiCredentials);
            SpotApi = new SpotApiClient();
            UsdFuturesApi = new UsdFuturesApiClient();
        }

        public BinanceSocketOptions ClientOptions { get; }
        public IBinanceSocketClientSpotApi SpotApi { get; }
        public IBinanceSocketClientUsdFuturesApi UsdFuturesApi { get; }

        private sealed class SpotApiClient : IBinanceSocketClientSpotApi
        {
            public IBinanceSocketClientSpotApiAccount Account { get; } = new SpotAccount();
            public IBinanceSocketClientSpotApiExchangeData ExchangeData { get; } = new SpotExchangeData();
        }

        private sealed class SpotAccount : IBinanceSocketClientSpotApiAccount
        {
            public Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(Action<DataEvent<BinanceStreamOrderUpdate>>? onOrderUpdate,
                Action<DataEvent<BinanceStreamEvent>>? onOrderListUpdate, Action<DataEvent<BinanceStreamPositionsUpdate>>? onPositionUpdate,
                Action<DataEvent<BinanceStreamBalanceUpdate>>? onBalanceUpdate, Action<DataEvent<BinanceStreamEvent>>? onStreamTerminatedUpdate,
                Action<DataEvent<BinanceStreamEvent>>? onBalanceLockUpdate, CancellationToken ct)
            {
                // onOrderListUpdate, onStreamTerminatedUpdate and onBalanceLockUpdate are never
                // invoked in this stub, unlike Binance.Net, which raises them from the user data
                // stream.
                var orders = Spot.OnOrder(o => onOrderUpdate?.Invoke(Event(o.Symbol, o.UpdateTime, new BinanceStreamOrderUpdate
                {
                    EventTime = o.UpdateTime,
                    Symbol = o.Symbol,
                    ClientOrderId = o.ClientOrderId ?? string.Empty,
                    Id = o.Id,
                    Side = Side(o.Side),
                    Type = SpotType(o),
                    Status = Status(o.Status),
                    ExecutionType = Execution(o),
                    Price = o.Price ?? 0,
                    Quantity = o.Quantity,
                    StopPrice = o.StopPrice ?? 0,
                    QuantityFilled = o.QuantityFilled,
                    QuoteQuantityFilled = o.QuoteQuantityFilled,
                    LastPriceFilled = o.LastFill?.Price ?? 0,
                    LastQuantityFilled = o.LastFill?.Quantity ?? 0,
                    Fee = o.LastFill?.Fee ?? 0,
                    FeeAsset = o.LastFill?.FeeAsset,
                    CreateTime = o.CreateTime,
                    UpdateTime = o.UpdateTime
                })));
                // A fill's balance changes are reported as one account position holding both of its assets (at the first of them); any
                // other balance change as the account position and as a balance update with its delta.
                var known = Spot.Balances.ToDictionary(b => b.Asset, b => b.Total);
                var lastFill = Spot.Fills().LastOrDefault()?.Id;
                var fillAssets = new List<string>();
                var balances = Spot.OnBalance(b =>
                {
                    var now = b.UpdateTime;
                    var changed = new List<StandInBalance> { b };
                    var byTrade = fillAssets.Remove(b.Asset);
                    if (Spot.Fills().LastOrDefault() is { } fill && fill.Id != lastFill && Spot.Instrument(fill.Symbol) is { } instrument)
                    {
                        lastFill = fill.Id;
                        byTrade = true;
                        fillAssets = new[] { instrument.BaseAsset, instrument.QuoteAsset }.Where(a => a != b.Asset).ToList();
                        changed.AddRange(fillAssets.Select(Spot.Balance));
                    }
                    else if (byTrade)
                        return;
                    onPositionUpdate?.Invoke(Event(null, now, new BinanceStreamPositionsUpdate
                    {
                        EventTime = now,
                        LastUpdateTime = now,
                        Balances = changed.Select(c => new BinanceStreamBalance { Asset = c.Asset, Available = c.Available, Locked = c.Total - c.Available }).ToArray()
                    }));
                    var delta = b.Total - known.GetValueOrDefault(b.Asset);
                    foreach (var c in changed)
                        known[c.Asset] = c.Total;
                    if (!byTrade && delta != 0)
                        onBalanceUpdate?.Invoke(Event(null, now, new BinanceStreamBalanceUpdate { EventTime = now, Asset = b.Asset, BalanceDelta = delta, ClearTime = now }));
                });
                return Subscribed(Spot, orders, balances);
            }
        }

        private sealed class SpotExchangeData : IBinanceSocketClientSpotApiExchangeData
        {
            public Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol,
                Action<DataEvent<BinanceStreamAggregatedTrade>> onMessage, CancellationToken ct)
                => StandInCall.Subscribed(Spot.OnTrade(symbol, t => onMessage(Event(t.Symbol, t.Time, StreamTrade(t)))));

            public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval,
                Action<DataEvent<BinanceStreamKlineData>> onMessage, CancellationToken ct)
                => StandInCall.Subscribed(Klines(Spot, symbol, interval, onMessage));

            public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, IEnumerable<KlineInterval> intervals,
                Action<DataEvent<BinanceStreamKlineData>> onMessage, CancellationToken ct)
                => Subscribed(Spot, intervals.Select(i => Klines(Spot, symbol, i, onMessage)).ToArray());

            public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<IBinanceTick>> onMessage, CancellationToken ct)
                => StandInCall.Subscribed(Spot.OnTicker(symbol, t => onMessage(Event<IBinanceTick>(t.Symbol, t.Time, Ticker(t)))));

            public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<IBinanceTick>> onMessage,
                CancellationToken ct)
                => Subscribed(Spot, symbols.Select(s => Spot.OnTicker(s, t => onMessage(Event<IBinanceTick>(t.Symbol, t.Time, Ticker(t))))).ToArray());
        }

        private sealed class UsdFuturesApiClient : IBinanceSocketClientUsdFuturesApi
        {
            public IBinanceSocketClientUsdFuturesApiAccount Account { get; } = new FuturesAccount();
            public IBinanceSocketClientUsdFuturesApiExchangeData ExchangeData { get; } = new FuturesExchangeData();
        }

        private sealed class FuturesAccount : IBinanceSocketClientUsdFuturesApiAccount
        {
            public Task<CallResult<UpdateSubscription>> SubscribeToUserDataUpdatesAsync(string listenKey,
                Action<DataEvent<BinanceFuturesStreamConfigUpdate>>? onLeverageUpdate, Action<DataEvent<BinanceFuturesStreamMarginUpdate>>? onMarginUpdate,
                Action<DataEvent<BinanceFuturesStreamAccountUpdate>>? onAccountUpdate, Action<DataEvent<BinanceFuturesStreamOrderUpdate>>? onOrderUpdate,
                Action<DataEvent<BinanceStreamEvent>>? onTradeUpdate, Action<DataEvent<BinanceStreamEvent>>? onListenKeyExpired,
                Action<DataEvent<BinanceStreamEvent>>? onStrategyUpdate, Action<DataEvent<BinanceStreamEvent>>? onGridUpdate,
                Action<DataEvent<BinanceStreamEvent>>? onConditionalOrderTriggerRejectUpdate, Action<DataEvent<BinanceAlgoOrderUpdate>>? onAlgoUpdate,
                CancellationToken ct)
            {
                // The listen key is only checked for being non-empty and does not pick the stream.
                // Margin, trade, listen key expiry, strategy, grid and trigger-reject callbacks
                // are never invoked here, unlike Binance.Net.
                if (string.IsNullOrEmpty(listenKey))
                    return Task.FromResult(new CallResult<UpdateSubscription>(new ArgumentError("No listen key")));
                var leverage = UsdFutures.OnLeverage(l => onLeverageUpdate?.Invoke(Event(l.Symbol, DateTime.UtcNow, new BinanceFuturesStreamConfigUpdate
                {
                    EventTime = DateTime.UtcNow,
                    LeverageUpdateData = new BinanceFuturesStreamLeverageUpdateData { Symbol = l.Symbol, Leverage = l.Leverage }
                })));
                void Algo(StandInOrder o, AlgoOrderStatus status)
                    => onAlgoUpdate?.Invoke(Event(o.Symbol, o.UpdateTime, new BinanceAlgoOrderUpdate { EventTime = o.UpdateTime, Order = AlgoOrder(o, status) }));
                var orders = UsdFutures.OnOrder(o =>
                {
                    if (o.Algo)
                    {
                        // When a conditional order fires, the exchange reports it Triggered, places a regular order under an id of its own
                        // (here the fill's, drawn from the order ids' counter) that the order stream reports new, then filled, and reports
                        // it Finished.
                        if (o.LastFill is { } fill)
                        {
                            Algo(o, AlgoOrderStatus.Triggered);
                            var placed = o.Copy();
                            (placed.Status, placed.Quantity, placed.QuantityFilled, placed.QuoteQuantityFilled, placed.LastFill) = (StandInOrderStatus.New, fill.Quantity, 0, 0, null);
                            Order(placed, fill.Id);
                            (placed.Status, placed.QuantityFilled, placed.QuoteQuantityFilled, placed.LastFill) = (StandInOrderStatus.Filled, fill.Quantity, fill.Quantity * fill.Price, fill);
                            Order(placed, fill.Id);
                        }
                        Algo(o, AlgoStatus(o.Status));
                        return;
                    }
                    Order(o, o.Id);
                });
                void Order(StandInOrder o, long id) => onOrderUpdate?.Invoke(Event(o.Symbol, o.UpdateTime, new BinanceFuturesStreamOrderUpdate
                    {
                        EventTime = o.UpdateTime,
                        TransactionTime = o.UpdateTime,
                        UpdateData = new BinanceFuturesStreamOrderUpdateData
                        {
                            Symbol = o.Symbol,
                            ClientOrderId = o.ClientOrderId ?? string.Empty,
                            OrderId = id,
                            Side = Side(o.Side),
                            Type = FuturesType(o),
                            TimeInForce = TimeInForce(o.TimeInForce),
                            Quantity = o.Quantity,
                            Price = o.Price ?? 0,
                            AveragePrice = o.AveragePrice,
                            StopPrice = o.StopPrice ?? 0,
                            ExecutionType = Execution(o),
                            Status = Status(o.Status),
                            QuantityOfLastFilledTrade = o.LastFill?.Quantity ?? 0,
                            AccumulatedQuantityOfFilledTrades = o.QuantityFilled,
                            PriceLastFilledTrade = o.LastFill?.Price ?? 0,
                            Fee = o.LastFill?.Fee ?? 0,
                            FeeAsset = o.LastFill?.FeeAsset,
                            UpdateTime = o.UpdateTime,
                            IsReduce = o.ReduceOnly || o.ClosePosition,
                            PositionSide = PositionSide(o.PositionSide),
                            RealizedProfit = o.LastFill?.RealizedPnl ?? 0
                        }
                    }));
                // Balance and position changes are reported as account updates.
                var known = UsdFutures.Balances.ToDictionary(b => b.Asset, b => b.Total);
                var balances = UsdFutures.OnBalance(b =>
                {
                    var change = b.Total - known.GetValueOrDefault(b.Asset);
                    known[b.Asset] = b.Total;
                    // The reason is only ever Order (a fill within one second before the change)
                    // or Deposit, while Binance reports the actual cause of each account update.
                    onAccountUpdate?.Invoke(Event(null, b.UpdateTime, new BinanceFuturesStreamAccountUpdate
                    {
                        EventTime = b.UpdateTime,
                        TransactionTime = b.UpdateTime,
                        UpdateData = new BinanceFuturesStreamAccountUpdateData
                        {
                            Reason = UsdFutures.Fills().LastOrDefault() is { } fill && fill.Time >= b.UpdateTime.AddSeconds(-1) ? AccountUpdateReason.Order : AccountUpdateReason.Deposit,
                            Balances = [new BinanceFuturesStreamBalance { Asset = b.Asset, WalletBalance = b.Total, CrossWalletBalance = b.Total, BalanceChange = change }]
                        }
                    }));
                });
                // This stub always reports cross margin and a break-even price equal to the entry
                // price, where Binance sends the position's own values.
                var positions = UsdFutures.OnPosition(p => onAccountUpdate?.Invoke(Event(p.Symbol, p.UpdateTime, new BinanceFuturesStreamAccountUpdate
                {
                    EventTime = p.UpdateTime,
                    TransactionTime = p.UpdateTime,
                    UpdateData = new BinanceFuturesStreamAccountUpdateData
                    {
                        Reason = AccountUpdateReason.Order,
                        Positions =
                        [
                            new BinanceFuturesStreamPosition
                            {
                                Symbol = p.Symbol,
                                Quantity = p.Quantity,
                                EntryPrice = p.EntryPrice,
                                BreakEvenPrice = p.EntryPrice,
                                RealizedPnl = p.RealizedPnl,
                                UnrealizedPnl = p.UnrealizedPnl,
                                MarginType = FuturesMarginType.Cross,
                                PositionSide = PositionSide(p.PositionSide)
                            }
                        ]
                    }
                })));
                return Subscribed(UsdFutures, leverage, orders, balances, positions);
            }

            private static BinanceAlgoOrderUpdateOrder AlgoOrder(StandInOrder o, AlgoOrderStatus status) => new()
            {
                Id = o.Id,
                Symbol = o.Symbol,
                ClientOrderId = o.ClientOrderId,
                Side = Side(o.Side),
                Type = FuturesType(o),
                Status = status,
                Price = o.Price ?? 0,
                Quantity = o.Quantity,
                TriggerPrice = o.StopPrice,
                ReduceOnly = o.ReduceOnly,
                PositionSide = PositionSide(o.PositionSide)
            };
        }

        private sealed class FuturesExchangeData : IBinanceSocketClientUsdFuturesApiExchangeData
        {
            public Task<CallResult<UpdateSubscription>> SubscribeToAggregatedTradeUpdatesAsync(string symbol,
                Action<DataEvent<BinanceStreamAggregatedTrade>> onMessage, CancellationToken ct)
                => StandInCall.Subscribed(UsdFutures.OnTrade(symbol, t => onMessage(Event(t.Symbol, t.Time, StreamTrade(t)))));

            public Task<CallResult<UpdateSubscription>> SubscribeToKlineUpdatesAsync(string symbol, KlineInterval interval,
                Action<DataEvent<BinanceStreamKlineData>> onMessage, CancellationToken ct)
                => StandInCall.Subscribed(Klines(UsdFutures, symbol, interval, onMessage));

            public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(string symbol, Action<DataEvent<IBinance24HPrice>> onMessage,
                CancellationToken ct)
                => StandInCall.Subscribed(UsdFutures.OnTicker(symbol, t => onMessage(Event<IBinance24HPrice>(t.Symbol, t.Time, Ticker(t)))));

            public Task<CallResult<UpdateSubscription>> SubscribeToTickerUpdatesAsync(IEnumerable<string> symbols, Action<DataEvent<IBinance24HPrice>> onMessage,
                CancellationToken ct)
                => Subscribed(UsdFutures, symbols.Select(s => UsdFutures.OnTicker(s, t => onMessage(Event<IBinance24HPrice>(t.Symbol, t.Time, Ticker(t))))).ToArray());

            /// <summary>Mark prices (the last prices) and funding of every symbol each time a price or a funding rate changes.</summary>
            public Task<CallResult<UpdateSubscription>> SubscribeToAllMarkPriceUpdatesAsync(int? updateInterval,
                Action<DataEvent<BinanceFuturesUsdtStreamMarkPrice[]>> onMessage, CancellationToken ct)
            {
                // updateInterval is ignored, and the mark and index prices are both the last
                // traded price, whereas Binance streams distinct mark and index prices at the
                // chosen interval.
                void Send()
                {
                    var now = DateTime.UtcNow;
                    onMessage(Event(null, now, UsdFutures.Tickers().Select(t => new BinanceFuturesUsdtStreamMarkPrice
                    {
                        EventTime = now,
                        Symbol = t.Symbol,
                        MarkPrice = t.LastPrice,
                        IndexPrice = t.LastPrice,
                        FundingRate = UsdFutures.Funding(t.Symbol)?.Rate,
                        NextFundingTime = UsdFutures.Funding(t.Symbol)?.NextFundingTime ?? default
                    }).ToArray()));
                }
                return Subscribed(UsdFutures, UsdFutures.OnTicker(null, _ => Send()), UsdFutures.OnFunding(null, _ => Send()));
            }

            public Task<CallResult<UpdateSubscription>> SubscribeToSymbolUpdatesAsync(Action<DataEvent<BinanceFuturesStreamSymbolUpdate>> onMessage,
                CancellationToken ct)
                => StandInCall.Subscribed(UsdFutures.OnInstrument(null, i => onMessage(Event(i.Symbol, DateTime.UtcNow,
                    new BinanceFuturesStreamSymbolUpdate { EventTime = DateTime.UtcNow, Symbol = i.Symbol, Status = Status(i) }))));
        }

        private static UpdateSubscription Klines(StandInMarket market, string symbol, KlineInterval interval, Action<DataEvent<BinanceStreamKlineData>> onMessage)
            => market.OnKline(symbol, Interval(interval), k => onMessage(Event(symbol, DateTime.UtcNow, new BinanceStreamKlineData
            {
                EventTime = DateTime.UtcNow,
                Symbol = symbol,
                Data = new BinanceStreamKline
                {
                    Interval = interval,
                    OpenTime = k.OpenTime,
                    CloseTime = k.CloseTime,
                    OpenPrice = k.OpenPrice,
                    HighPrice = k.HighPrice,
                    LowPrice = k.LowPrice,
                    ClosePrice = k.ClosePrice,
                    Volume = k.Volume,
                    QuoteVolume = k.QuoteVolume,
                    TradeCount = k.TradeCount,
                    Final = k.Final
                }
            })));

        private static BinanceStreamAggregatedTrade StreamTrade(StandInTrade t) => new()
        {
            EventTime = t.Time,
            Symbol = t.Symbol,
            Id = t.Id,
            Price = t.Price,
            Quantity = t.Quantity,
            TradeTime = t.Time,
            BuyerIsMaker = t.TakerSide == StandInSide.Sell
        };

        private static DataEvent<T> Event<T>(string? symbol, DateTime time, T data) => new(data, symbol, SocketUpdateType.Update, time);

        /// <summary>One subscription standing for several registrations on the market (one stream, several topics).</summary>
        private static Task<CallResult<UpdateSubscription>> Subscribed(StandInMarket market, params UpdateSubscription[] parts)
            => StandInCall.Subscribed(UpdateSubscription.Combine(parts));
    }
}
