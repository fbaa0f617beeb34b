// Stand-in exchange (part of the CryptoExchange.Net stand-in; no exchange can be reached from here): one market of a stand-in
// exchange. It holds the instruments, last prices, book levels, trades and funding rates a caller feeds in, and one account (balances,
// positions, orders, fills); the open interest is recorded each time a fill changes a position. Orders are kept until cancelled or filled at the last price; fills move positions and balances. Subscribers are
// called back when what they follow changes. A market nobody fed answers empty lists.
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Sockets;

namespace CryptoExchange.Net.StandIn
{
    public sealed class StandInMarket
    {
        private static readonly string[] DerivativeWords = ["futures", "perpetual", "swap", "linear", "inverse", "contract", "margin", "derivatives"];
        private readonly object _lock = new();
        private readonly StandInExchange _exchange;
        private readonly Dictionary<string, StandInInstrument> _instruments = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, decimal> _lastPrices = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SortedDictionary<decimal, decimal>> _bids = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SortedDictionary<decimal, decimal>> _asks = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, long> _bookSequences = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<StandInTrade>> _trades = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, StandInFunding> _funding = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<StandInOpenInterest>> _openInterest = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, decimal> _balances = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<(string Symbol, string? Side), StandInPosition> _positions = new();
        private readonly Dictionary<string, int> _leverages = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<StandInOrder> _orders = new();
        private readonly List<StandInFill> _fills = new();
        private readonly List<Handler> _handlers = new();

        internal StandInMarket(StandInExchange exchange, string name)
        {
            _exchange = exchange;
            Name = name;
            IsDerivatives = DerivativeWords.Any(w => name.Contains(w, StringComparison.OrdinalIgnoreCase));
        }

        public string Exchange => _exchange.Name;
        public string Name { get; }

        /// <summary>Fills move positions (margin asset: the instrument's quote asset) instead of base/quote balances.</summary>
        public bool IsDerivatives { get; set; }

        /// <summary>Fee rate charged on each fill's quote value (0 unless set).</summary>
        public decimal FeeRate { get; set; }

        // ---------------------------------------------------------------- feeding and reading market data

        public void AddInstrument(StandInInstrument instrument)
        {
            lock (_lock)
                _instruments[instrument.Symbol] = instrument;
            Publish(Topic.Instrument, instrument.Symbol, () => instrument);
        }

        public IReadOnlyList<StandInInstrument> Instruments
        {
            get { lock (_lock) return _instruments.Values.ToList(); }
        }

        public StandInInstrument? Instrument(string symbol)
        {
            lock (_lock) return _instruments.GetValueOrDefault(symbol);
        }

        /// <summary>Sets the last price of a symbol (as a trade would) and lets resting orders fill.</summary>
        public void SetLastPrice(string symbol, decimal price)
        {
            lock (_lock)
                _lastPrices[symbol] = price;
            Publish(Topic.Ticker, symbol, () => Ticker(symbol));
            MatchOrders(symbol);
        }

        public decimal? LastPrice(string symbol)
        {
            lock (_lock) return _lastPrices.TryGetValue(symbol, out var p) ? p : null;
        }

        /// <summary>Replaces the whole book of a symbol.</summary>
        public void SetBook(string symbol, IEnumerable<(decimal Price, decimal Quantity)> bids, IEnumerable<(decimal Price, decimal Quantity)> asks)
        {
            lock (_lock)
            {
                var b = Side(_bids, symbol, true);
                var a = Side(_asks, symbol, false);
                b.Clear();
                a.Clear();
                foreach (var (price, quantity) in bids.Where(l => l.Quantity > 0))
                    b[price] = quantity;
                foreach (var (price, quantity) in asks.Where(l => l.Quantity > 0))
                    a[price] = quantity;
                _bookSequences[symbol] = _bookSequences.GetValueOrDefault(symbol) + 1;
            }
            PublishBook(symbol);
        }

        /// <summary>Sets one level of a book; a quantity of 0 removes the level.</summary>
        public void UpdateBook(string symbol, StandInSide side, decimal price, decimal quantity)
        {
            lock (_lock)
            {
                var levels = side == StandInSide.Buy ? Side(_bids, symbol, true) : Side(_asks, symbol, false);
                if (quantity <= 0)
                    levels.Remove(price);
                else
                    levels[price] = quantity;
                _bookSequences[symbol] = _bookSequences.GetValueOrDefault(symbol) + 1;
            }
            PublishBook(symbol);
        }

        /// <summary>The book of a symbol, at most <paramref name="limit"/> levels a side; empty when none was fed.</summary>
        public StandInBook Book(string symbol, int? limit = null)
        {
            lock (_lock)
            {
                var take = limit is > 0 ? limit.Value : int.MaxValue;
                var bids = _bids.TryGetValue(symbol, out var b) ? b.Take(take).Select(l => new StandInBookLevel(l.Key, l.Value)).ToList() : [];
                var asks = _asks.TryGetValue(symbol, out var a) ? a.Take(take).Select(l => new StandInBookLevel(l.Key, l.Value)).ToList() : [];
                return new StandInBook(symbol, _bookSequences.GetValueOrDefault(symbol), bids, asks, DateTime.UtcNow);
            }
        }

        /// <summary>Adds a trade: it sets the last price, extends the candles and lets resting orders fill.</summary>
        public StandInTrade AddTrade(string symbol, decimal price, decimal quantity, StandInSide takerSide, DateTime? time = null)
        {
            var trade = new StandInTrade(_exchange.NextId(), symbol, price, quantity, takerSide, time ?? DateTime.UtcNow);
            lock (_lock)
            {
                if (!_trades.TryGetValue(symbol, out var list))
                    _trades[symbol] = list = new List<StandInTrade>();
                list.Add(trade);
                _lastPrices[symbol] = price;
            }
            Publish(Topic.Trade, symbol, () => trade);
            Publish(Topic.Kline, symbol, () => trade);
            Publish(Topic.Ticker, symbol, () => Ticker(symbol));
            MatchOrders(symbol);
            return trade;
        }

        /// <summary>The latest trades of a symbol, oldest first.</summary>
        public IReadOnlyList<StandInTrade> Trades(string symbol, int? limit = null, DateTime? startTime = null, DateTime? endTime = null)
        {
            lock (_lock)
            {
                if (!_trades.TryGetValue(symbol, out var list))
                    return [];
                var selected = list.Where(t => (startTime == null || t.Time >= startTime) && (endTime == null || t.Time <= endTime)).ToList();
                return limit is > 0 ? selected.TakeLast(limit.Value).ToList() : selected;
            }
        }

        /// <summary>Candles of a symbol built from its trades, oldest first.</summary>
        public IReadOnlyList<StandInKline> Klines(string symbol, TimeSpan interval, DateTime? startTime = null, DateTime? endTime = null, int? limit = null)
        {
            var klines = Trades(symbol, null, startTime, endTime)
                .GroupBy(t => OpenTimeOf(t.Time, interval))
                .OrderBy(g => g.Key)
                .Select(g => BuildKline(symbol, interval, g.Key, g.ToList()))
                .ToList();
            return limit is > 0 ? klines.TakeLast(limit.Value).ToList() : klines;
        }

        /// <summary>The 24 hour ticker of a symbol; null when it has neither trades nor a last price.</summary>
        public StandInTicker? Ticker(string symbol)
        {
            var last = LastPrice(symbol);
            if (last == null)
                return null;
            var now = DateTime.UtcNow;
            var day = Trades(symbol, null, now.AddDays(-1));
            var book = Book(symbol, 1);
            var open = day.Count > 0 ? day[0].Price : last.Value;
            return new StandInTicker(symbol, last.Value, open,
                day.Count > 0 ? Math.Max(day.Max(t => t.Price), last.Value) : last.Value,
                day.Count > 0 ? Math.Min(day.Min(t => t.Price), last.Value) : last.Value,
                day.Sum(t => t.Quantity), day.Sum(t => t.Quantity * t.Price), day.Count,
                book.Bids.FirstOrDefault(), book.Asks.FirstOrDefault(), now);
        }

        /// <summary>Tickers of every symbol that has a last price.</summary>
        public IReadOnlyList<StandInTicker> Tickers()
        {
            List<string> symbols;
            lock (_lock)
                symbols = _lastPrices.Keys.ToList();
            return symbols.Select(Ticker).OfType<StandInTicker>().ToList();
        }

        /// <summary>Sets the funding rate of a symbol and the time it is next charged.</summary>
        public void SetFunding(string symbol, decimal rate, DateTime nextFundingTime)
        {
            var funding = new StandInFunding(symbol, rate, nextFundingTime);
            lock (_lock)
                _funding[symbol] = funding;
            Publish(Topic.Funding, symbol, () => funding);
        }

        /// <summary>The funding fed for a symbol; null when none was.</summary>
        public StandInFunding? Funding(string symbol)
        {
            lock (_lock) return _funding.GetValueOrDefault(symbol);
        }

        /// <summary>
        /// Open interest of a symbol by period, oldest first: from the period of its first change on, one entry a period (timed at the
        /// period's open) with the open interest as it stood at the period's end, or as it stands now for the current period.
        /// </summary>
        public IReadOnlyList<StandInOpenInterest> OpenInterestHistory(string symbol, TimeSpan period, DateTime? startTime = null, DateTime? endTime = null,
            int? limit = null)
        {
            lock (_lock)
            {
                if (!_openInterest.TryGetValue(symbol, out var changes))
                    return [];
                var history = new List<StandInOpenInterest>();
                for (var open = OpenTimeOf(changes[0].Time, period); open <= (endTime ?? DateTime.UtcNow); open += period)
                {
                    if (startTime == null || open >= startTime)
                        history.Add(changes.Last(c => c.Time < open + period) with { Time = open });
                }
                return limit is > 0 ? history.TakeLast(limit.Value).ToList() : history;
            }
        }

        // ---------------------------------------------------------------- account

        public void SetBalance(string asset, decimal total)
        {
            lock (_lock)
                _balances[asset] = total;
            Publish(Topic.Balance, null, () => Balance(asset));
        }

        public StandInBalance Balance(string asset)
        {
            lock (_lock)
            {
                var total = _balances.GetValueOrDefault(asset);
                return new StandInBalance(asset, total, total - Locked(asset), DateTime.UtcNow);
            }
        }

        public IReadOnlyList<StandInBalance> Balances
        {
            get
            {
                List<string> assets;
                lock (_lock)
                    assets = _balances.Keys.ToList();
                return assets.Select(Balance).ToList();
            }
        }

        /// <summary>Open positions (quantity not zero).</summary>
        public IReadOnlyList<StandInPosition> Positions(string? symbol = null)
        {
            lock (_lock)
                return _positions.Values.Where(p => p.Quantity != 0 && (symbol == null || Same(p.Symbol, symbol))).Select(Refresh).ToList();
        }

        public int Leverage(string symbol)
        {
            lock (_lock) return _leverages.GetValueOrDefault(symbol, 1);
        }

        public CallResult<int> SetLeverage(string symbol, int leverage)
        {
            lock (_lock)
            {
                if (!_instruments.TryGetValue(symbol, out var instrument))
                    return new CallResult<int>(UnknownSymbol(symbol));
                if (leverage < 1 || instrument.MaxLeverage > 0 && leverage > instrument.MaxLeverage)
                    return new CallResult<int>(Fail(ErrorType.InvalidParameter, $"Leverage {leverage} not allowed for {symbol}"));
                _leverages[symbol] = leverage;
                foreach (var position in _positions.Values.Where(p => Same(p.Symbol, symbol)))
                    position.Leverage = leverage;
            }
            Publish(Topic.Leverage, symbol, () => new StandInLeverage(symbol, leverage));
            return new CallResult<int>(leverage);
        }

        // ---------------------------------------------------------------- orders

        public CallResult<StandInOrder> PlaceOrder(string symbol, StandInSide side, StandInOrderType type, decimal? quantity, decimal? price = null,
            decimal? stopPrice = null, StandInTimeInForce timeInForce = StandInTimeInForce.GoodTillCanceled, bool reduceOnly = false,
            bool closePosition = false, string? positionSide = null, string? clientOrderId = null, decimal? activationPrice = null,
            decimal? callbackRate = null, string? kind = null, bool algo = false)
        {
            StandInOrder order;
            lock (_lock)
            {
                if (!_instruments.TryGetValue(symbol, out var instrument))
                    return new CallResult<StandInOrder>(UnknownSymbol(symbol));
                if (!instrument.Trading)
                    return new CallResult<StandInOrder>(Fail(ErrorType.RejectedOrder, $"{symbol} is not trading"));
                if ((quantity ?? 0) <= 0 && !closePosition)
                    return new CallResult<StandInOrder>(Fail(ErrorType.InvalidParameter, "Quantity must be above zero"));
                if (type is StandInOrderType.Limit or StandInOrderType.StopLimit or StandInOrderType.TakeProfitLimit && (price ?? 0) <= 0)
                    return new CallResult<StandInOrder>(Fail(ErrorType.InvalidParameter, "Price must be above zero"));
                if (type is StandInOrderType.StopMarket or StandInOrderType.StopLimit or StandInOrderType.TakeProfitMarket
                    or StandInOrderType.TakeProfitLimit && (stopPrice ?? 0) <= 0)
                    return new CallResult<StandInOrder>(Fail(ErrorType.InvalidParameter, "Stop price must be above zero"));
                if (instrument.MinQuantity > 0 && quantity < instrument.MinQuantity || instrument.MaxQuantity > 0 && quantity > instrument.MaxQuantity)
                    return new CallResult<StandInOrder>(Fail(ErrorType.InvalidParameter, $"Quantity {quantity} outside the limits of {symbol}"));
                if (clientOrderId != null && _orders.Any(o => o.IsOpen && o.ClientOrderId == clientOrderId))
                    return new CallResult<StandInOrder>(Fail(ErrorType.RejectedOrder, $"Duplicate client order id {clientOrderId}"));
                var now = DateTime.UtcNow;
                order = new StandInOrder
                {
                    Id = _exchange.NextId(),
                    ClientOrderId = clientOrderId,
                    Kind = kind,
                    Algo = algo,
                    Symbol = instrument.Symbol,
                    Side = side,
                    Type = type,
                    TimeInForce = timeInForce,
                    Quantity = quantity ?? 0,
                    Price = price,
                    StopPrice = stopPrice,
                    ActivationPrice = activationPrice,
                    CallbackRate = callbackRate,
                    ReduceOnly = reduceOnly,
                    ClosePosition = closePosition,
                    PositionSide = positionSide,
                    Status = StandInOrderStatus.New,
                    CreateTime = now,
                    UpdateTime = now
                };
                _orders.Add(order);
            }
            Publish(Topic.Order, symbol, order.Copy);
            MatchOrders(symbol);
            var placed = Order(symbol, order.Id, null)!;
            if (placed.Status == StandInOrderStatus.Rejected)
                return new CallResult<StandInOrder>(placed, Fail(ErrorType.RejectedOrder, placed.RejectReason ?? "Order rejected"));
            return new CallResult<StandInOrder>(placed);
        }

        public CallResult<StandInOrder> CancelOrder(string symbol, long? orderId, string? clientOrderId = null)
        {
            StandInOrder? order;
            lock (_lock)
            {
                order = Find(symbol, orderId, clientOrderId);
                if (order == null || !order.IsOpen)
                    return new CallResult<StandInOrder>(Fail(ErrorType.UnknownOrder, $"Unknown order {orderId?.ToString() ?? clientOrderId} on {symbol}"));
                order.Status = StandInOrderStatus.Canceled;
                order.UpdateTime = DateTime.UtcNow;
                order.LastFill = null;
                order = order.Copy();
            }
            Publish(Topic.Order, symbol, () => order);
            return new CallResult<StandInOrder>(order);
        }

        /// <summary>Cancels every open order of a symbol (every symbol when null); returns the cancelled orders.</summary>
        public IReadOnlyList<StandInOrder> CancelAllOrders(string? symbol, bool? algo = null)
        {
            List<StandInOrder> open;
            lock (_lock)
                open = _orders.Where(o => o.IsOpen && (symbol == null || Same(o.Symbol, symbol)) && (algo == null || o.Algo == algo)).ToList();
            return open.Select(o => CancelOrder(o.Symbol, o.Id)).Where(r => r.Success).Select(r => r.Data).ToList();
        }

        public StandInOrder? Order(string symbol, long? orderId, string? clientOrderId = null)
        {
            lock (_lock) return Find(symbol, orderId, clientOrderId)?.Copy();
        }

        /// <summary>Open orders of a symbol (every symbol when null); only algo or only plain orders when <paramref name="algo"/> is set.</summary>
        public IReadOnlyList<StandInOrder> OpenOrders(string? symbol = null, bool? algo = null)
        {
            lock (_lock)
                return _orders.Where(o => o.IsOpen && (symbol == null || Same(o.Symbol, symbol)) && (algo == null || o.Algo == algo)).Select(o => o.Copy()).ToList();
        }

        /// <summary>All orders of a symbol (every symbol when null), open and closed, oldest first.</summary>
        public IReadOnlyList<StandInOrder> Orders(string? symbol = null, int? limit = null)
        {
            lock (_lock)
            {
                var orders = _orders.Where(o => symbol == null || Same(o.Symbol, symbol)).Select(o => o.Copy()).ToList();
                return limit is > 0 ? orders.TakeLast(limit.Value).ToList() : orders;
            }
        }

        /// <summary>The account's fills, oldest first.</summary>
        public IReadOnlyList<StandInFill> Fills(string? symbol = null, long? orderId = null, int? limit = null)
        {
            lock (_lock)
            {
                var fills = _fills.Where(f => (symbol == null || Same(f.Symbol, symbol)) && (orderId == null || f.OrderId == orderId)).ToList();
                return limit is > 0 ? fills.TakeLast(limit.Value).ToList() : fills;
            }
        }

        // ---------------------------------------------------------------- subscriptions

        /// <summary>Book of the symbol each time it changes.</summary>
        public UpdateSubscription OnBook(string symbol, Action<StandInBook> onUpdate) => Subscribe(Topic.Book, symbol, onUpdate);

        /// <summary>Each new trade of the symbol (every symbol when null).</summary>
        public UpdateSubscription OnTrade(string? symbol, Action<StandInTrade> onUpdate) => Subscribe(Topic.Trade, symbol, onUpdate);

        /// <summary>The ticker of the symbol (every symbol when null) each time its price changes.</summary>
        public UpdateSubscription OnTicker(string? symbol, Action<StandInTicker> onUpdate) => Subscribe(Topic.Ticker, symbol, onUpdate);

        /// <summary>The current candle of the symbol at the interval each time a trade extends it.</summary>
        public UpdateSubscription OnKline(string symbol, TimeSpan interval, Action<StandInKline> onUpdate)
            => Subscribe<StandInTrade>(Topic.Kline, symbol, trade =>
            {
                var openTime = OpenTimeOf(trade.Time, interval);
                var kline = Klines(symbol, interval, openTime, openTime + interval - TimeSpan.FromTicks(1)).LastOrDefault();
                if (kline != null)
                    onUpdate(kline);
            });

        /// <summary>Each funding rate fed for the symbol (every symbol when null).</summary>
        public UpdateSubscription OnFunding(string? symbol, Action<StandInFunding> onUpdate) => Subscribe(Topic.Funding, symbol, onUpdate);

        /// <summary>Each leverage change of the account.</summary>
        public UpdateSubscription OnLeverage(Action<StandInLeverage> onUpdate) => Subscribe(Topic.Leverage, null, onUpdate);

        /// <summary>Each instrument added or changed (every symbol when null).</summary>
        public UpdateSubscription OnInstrument(string? symbol, Action<StandInInstrument> onUpdate) => Subscribe(Topic.Instrument, symbol, onUpdate);

        /// <summary>Each change of an order of the account (placed, filled, cancelled).</summary>
        public UpdateSubscription OnOrder(Action<StandInOrder> onUpdate) => Subscribe(Topic.Order, null, onUpdate);

        /// <summary>Each change of a position of the account.</summary>
        public UpdateSubscription OnPosition(Action<StandInPosition> onUpdate) => Subscribe(Topic.Position, null, onUpdate);

        /// <summary>Each change of a balance of the account.</summary>
        public UpdateSubscription OnBalance(Action<StandInBalance> onUpdate) => Subscribe(Topic.Balance, null, onUpdate);

        /// <summary>Drops and restores every subscription of this market (ConnectionLost, then the resync request).</summary>
        public async Task ReconnectAllAsync()
        {
            List<Handler> handlers;
            lock (_lock)
                handlers = _handlers.ToList();
            foreach (var subscription in handlers.Select(h => h.Subscription).Distinct())
                await subscription.ReconnectAsync();
        }

        /// <summary>The exchange closes every subscription of this market (each raises ConnectionClosed and gets no more updates).</summary>
        public async Task CloseAllAsync()
        {
            List<Handler> handlers;
            lock (_lock)
                handlers = _handlers.ToList();
            foreach (var subscription in handlers.Select(h => h.Subscription).Distinct())
                await subscription.CloseAsync();
        }

        private UpdateSubscription Subscribe<T>(Topic topic, string? symbol, Action<T> onUpdate)
        {
            Handler? handler = null;
            var subscription = new UpdateSubscription(() =>
            {
                lock (_lock)
                    _handlers.Remove(handler!);
            });
            handler = new Handler(topic, symbol, data => onUpdate((T)data), subscription);
            lock (_lock)
                _handlers.Add(handler);
            return subscription;
        }

        private void Publish(Topic topic, string? symbol, Func<object?> data)
        {
            List<Handler> handlers;
            lock (_lock)
                handlers = _handlers.Where(h => h.Topic == topic && (h.Symbol == null || symbol == null || Same(h.Symbol, symbol))).ToList();
            if (handlers.Count == 0)
                return;
            var value = data();
            if (value == null)
                return;
            foreach (var handler in handlers.Where(h => !h.Subscription.Paused))
                handler.Callback(value);
        }

        private void PublishBook(string symbol) => Publish(Topic.Book, symbol, () => Book(symbol));

        // ---------------------------------------------------------------- matching

        private void MatchOrders(string symbol)
        {
            var changedOrders = new List<StandInOrder>();
            var changedPositions = new List<StandInPosition>();
            var changedAssets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (_lock)
            {
                if (!_lastPrices.TryGetValue(symbol, out var last))
                    last = 0;
                foreach (var order in _orders.Where(o => o.IsOpen && Same(o.Symbol, symbol)).ToList())
                {
                    if (last <= 0)
                    {
                        if (order.Type == StandInOrderType.Market)
                            Close(order, StandInOrderStatus.Rejected, $"No price for {symbol}", changedOrders);
                        continue;
                    }
                    if (!Triggered(order, last))
                    {
                        if (order.TimeInForce is StandInTimeInForce.ImmediateOrCancel or StandInTimeInForce.FillOrKill)
                            Close(order, StandInOrderStatus.Expired, null, changedOrders);
                        continue;
                    }
                    if (order.TimeInForce == StandInTimeInForce.PostOnly && order.CreateTime == order.UpdateTime)
                    {
                        Close(order, StandInOrderStatus.Rejected, "Post-only order would trade at once", changedOrders);
                        continue;
                    }
                    Fill(order, last, changedOrders, changedPositions, changedAssets);
                }
                foreach (var order in _orders.Where(o => o.IsOpen && Same(o.Symbol, symbol) && o.CreateTime == o.UpdateTime))
                    order.UpdateTime = order.CreateTime.AddTicks(1);
            }
            foreach (var order in changedOrders)
                Publish(Topic.Order, symbol, () => order);
            foreach (var position in changedPositions)
                Publish(Topic.Position, symbol, () => position);
            foreach (var asset in changedAssets)
                Publish(Topic.Balance, null, () => Balance(asset));
        }

        private static bool Triggered(StandInOrder order, decimal last)
        {
            var buy = order.Side == StandInSide.Buy;
            switch (order.Type)
            {
                case StandInOrderType.Market:
                    return true;
                case StandInOrderType.Limit:
                    return buy ? last <= order.Price : last >= order.Price;
                case StandInOrderType.StopMarket:
                    return buy ? last >= order.StopPrice : last <= order.StopPrice;
                case StandInOrderType.TakeProfitMarket:
                    return buy ? last <= order.StopPrice : last >= order.StopPrice;
                case StandInOrderType.StopLimit:
                case StandInOrderType.TakeProfitLimit:
                    if (!order.Triggered)
                    {
                        var stopHit = order.Type == StandInOrderType.StopLimit ^ !buy ? last >= order.StopPrice : last <= order.StopPrice;
                        if (!stopHit)
                            return false;
                        order.Triggered = true;
                    }
                    return buy ? last <= order.Price : last >= order.Price;
                case StandInOrderType.TrailingStopMarket:
                    if (!order.Triggered)
                    {
                        if (order.ActivationPrice is { } activation && (buy ? last > activation : last < activation))
                            return false;
                        order.Triggered = true;
                    }
                    order.TrailingBest = order.TrailingBest == null ? last : buy ? Math.Min(order.TrailingBest.Value, last) : Math.Max(order.TrailingBest.Value, last);
                    var rate = (order.CallbackRate ?? 0) / 100m;
                    return buy ? last >= order.TrailingBest * (1 + rate) : last <= order.TrailingBest * (1 - rate);
                default:
                    return false;
            }
        }

        private void Fill(StandInOrder order, decimal price, List<StandInOrder> changedOrders, List<StandInPosition> changedPositions, HashSet<string> changedAssets)
        {
            var instrument = _instruments[order.Symbol];
            var quantity = order.Quantity - order.QuantityFilled;
            StandInPosition? position = null;
            if (IsDerivatives)
            {
                position = PositionOf(order.Symbol, order.PositionSide, instrument);
                var reduces = position.Quantity != 0 && (position.Quantity > 0) == (order.Side == StandInSide.Sell);
                if (order.ClosePosition || order.ReduceOnly)
                {
                    if (!reduces)
                    {
                        Close(order, StandInOrderStatus.Canceled, "Reduce-only order would not reduce the position", changedOrders);
                        return;
                    }
                    quantity = order.ClosePosition ? Math.Abs(position.Quantity) : Math.Min(quantity, Math.Abs(position.Quantity));
                    if (order.ClosePosition)
                        order.Quantity = order.QuantityFilled + quantity;
                }
            }
            var value = quantity * price * instrument.ContractSize;
            var fee = value * FeeRate;
            var realized = 0m;
            if (position != null)
            {
                realized = Move(position, order.Side == StandInSide.Buy ? quantity : -quantity, price, instrument.ContractSize);
                position.MarkPrice = price;
                position.UpdateTime = DateTime.UtcNow;
                AddBalance(instrument.QuoteAsset, realized - fee, changedAssets);
                changedPositions.Add(Refresh(position).Copy());
                var openInterest = _positions.Values.Where(p => Same(p.Symbol, order.Symbol)).Sum(p => Math.Abs(p.Quantity));
                if (!_openInterest.TryGetValue(order.Symbol, out var changes))
                    _openInterest[order.Symbol] = changes = [];
                changes.Add(new StandInOpenInterest(instrument.Symbol, openInterest, openInterest * price * instrument.ContractSize, DateTime.UtcNow));
            }
            else
            {
                var (pay, payAmount, get, getAmount) = order.Side == StandInSide.Buy
                    ? (instrument.QuoteAsset, value + fee, instrument.BaseAsset, quantity)
                    : (instrument.BaseAsset, quantity, instrument.QuoteAsset, value - fee);
                if (_balances.GetValueOrDefault(pay) < payAmount)
                {
                    Close(order, StandInOrderStatus.Rejected, $"Insufficient {pay} balance", changedOrders);
                    return;
                }
                AddBalance(pay, -payAmount, changedAssets);
                AddBalance(get, getAmount, changedAssets);
            }
            var fill = new StandInFill(_exchange.NextId(), order.Id, order.ClientOrderId, order.Symbol, order.Side, price, quantity, fee,
                instrument.QuoteAsset, realized, order.PositionSide, DateTime.UtcNow);
            _fills.Add(fill);
            order.QuantityFilled += quantity;
            order.QuoteQuantityFilled += quantity * price;
            order.Status = order.QuantityFilled >= order.Quantity ? StandInOrderStatus.Filled : StandInOrderStatus.PartiallyFilled;
            order.UpdateTime = fill.Time;
            order.LastFill = fill;
            changedOrders.Add(order.Copy());
        }

        /// <summary>Applies a signed fill to a position; returns the realised profit of the part that closed.</summary>
        private static decimal Move(StandInPosition position, decimal delta, decimal price, decimal contractSize)
        {
            var realized = 0m;
            if (position.Quantity == 0 || Math.Sign(position.Quantity) == Math.Sign(delta))
            {
                // A position opened from flat starts its realised profit from zero; the flat one kept it for its close.
                if (position.Quantity == 0)
                    position.RealizedPnl = 0;
                var total = position.Quantity + delta;
                position.EntryPrice = (position.EntryPrice * Math.Abs(position.Quantity) + price * Math.Abs(delta)) / Math.Abs(total);
                position.Quantity = total;
                return 0;
            }
            var closing = Math.Min(Math.Abs(delta), Math.Abs(position.Quantity));
            realized = (price - position.EntryPrice) * closing * Math.Sign(position.Quantity) * contractSize;
            position.RealizedPnl += realized;
            var remaining = position.Quantity + delta;
            if (remaining != 0 && Math.Sign(remaining) != Math.Sign(position.Quantity))
                position.EntryPrice = price;
            else if (remaining == 0)
                position.EntryPrice = 0;
            position.Quantity = remaining;
            return realized;
        }

        private StandInPosition PositionOf(string symbol, string? side, StandInInstrument instrument)
        {
            if (!_positions.TryGetValue((symbol.ToUpperInvariant(), side), out var position))
            {
                position = new StandInPosition
                {
                    Symbol = instrument.Symbol,
                    PositionSide = side,
                    MarginAsset = instrument.QuoteAsset,
                    Leverage = _leverages.GetValueOrDefault(symbol, 1)
                };
                _positions[(symbol.ToUpperInvariant(), side)] = position;
            }
            return position;
        }

        private StandInPosition Refresh(StandInPosition position)
        {
            if (_lastPrices.TryGetValue(position.Symbol, out var last))
                position.MarkPrice = last;
            return position.Copy();
        }

        private void AddBalance(string asset, decimal amount, HashSet<string> changedAssets)
        {
            if (amount == 0)
                return;
            _balances[asset] = _balances.GetValueOrDefault(asset) + amount;
            changedAssets.Add(asset);
        }

        /// <summary>Quote value of open spot buy orders and base quantity of open spot sell orders held for them.</summary>
        private decimal Locked(string asset)
        {
            if (IsDerivatives)
                return 0;
            var locked = 0m;
            foreach (var order in _orders.Where(o => o.IsOpen && o.Type != StandInOrderType.Market))
            {
                if (!_instruments.TryGetValue(order.Symbol, out var instrument))
                    continue;
                var open = order.Quantity - order.QuantityFilled;
                if (order.Side == StandInSide.Buy && Same(instrument.QuoteAsset, asset))
                    locked += open * (order.Price ?? order.StopPrice ?? 0);
                else if (order.Side == StandInSide.Sell && Same(instrument.BaseAsset, asset))
                    locked += open;
            }
            return locked;
        }

        private static void Close(StandInOrder order, StandInOrderStatus status, string? reason, List<StandInOrder> changedOrders)
        {
            order.Status = status;
            order.RejectReason = reason;
            order.UpdateTime = DateTime.UtcNow;
            order.LastFill = null;
            changedOrders.Add(order.Copy());
        }

        private StandInOrder? Find(string symbol, long? orderId, string? clientOrderId)
            => _orders.LastOrDefault(o => Same(o.Symbol, symbol) && (orderId != null ? o.Id == orderId : clientOrderId != null && o.ClientOrderId == clientOrderId));

        private static SortedDictionary<decimal, decimal> Side(Dictionary<string, SortedDictionary<decimal, decimal>> sides, string symbol, bool descending)
        {
            if (!sides.TryGetValue(symbol, out var levels))
                sides[symbol] = levels = descending ? new SortedDictionary<decimal, decimal>(Comparer<decimal>.Create((x, y) => y.CompareTo(x))) : new SortedDictionary<decimal, decimal>();
            return levels;
        }

        private static DateTime OpenTimeOf(DateTime time, TimeSpan interval)
            => new(time.Ticks - time.Ticks % interval.Ticks, DateTimeKind.Utc);

        private static StandInKline BuildKline(string symbol, TimeSpan interval, DateTime openTime, List<StandInTrade> trades)
            => new(symbol, interval, openTime, trades[0].Price, trades.Max(t => t.Price), trades.Min(t => t.Price), trades[^1].Price,
                trades.Sum(t => t.Quantity), trades.Sum(t => t.Quantity * t.Price), trades.Count);

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private Error UnknownSymbol(string symbol) => Fail(ErrorType.UnknownSymbol, $"Unknown symbol {symbol} on {Exchange} {Name}");

        private static Error Fail(ErrorType type, string message) => new ServerError(-1, new ErrorInfo(type, false, message));

        private enum Topic
        {
            Book,
            Trade,
            Ticker,
            Kline,
            Order,
            Position,
            Balance,
            Instrument,
            Leverage,
            Funding
        }

        private sealed record Handler(Topic Topic, string? Symbol, Action<object> Callback, UpdateSubscription Subscription);
    }
}
