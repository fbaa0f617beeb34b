// Stand-in for CryptoExchange.Net (not served here): the base of every exchange stand-in's symbol order book. It follows the book
// of one symbol in a stand-in exchange market: StartAsync takes the book as it stands and subscribes to its changes; a reconnect of
// the subscription resynchronises it. OrderBookFactory reaches _observeCheck, SubscribeAndSyncAsync and Subscribe by reflection.
using System.Text;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.Objects.Options;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CryptoExchange.Net.OrderBook
{
    public abstract class SymbolOrderBook : ISymbolOrderBook, IDisposable
    {
        private static readonly ISymbolOrderBookEntry Empty = new StandInBookLevel(0, 0);
        private readonly object _lock = new();
        private readonly StandInMarket _market;
        private readonly int? _limit;
        private ISymbolOrderBookEntry[] _bids = [];
        private ISymbolOrderBookEntry[] _asks = [];
        private OrderBookStatus _status = OrderBookStatus.Disconnected;

        /// <summary>The live subscription on the market's book (null when stopped).</summary>
        private UpdateSubscription? _observeCheck;

        protected SymbolOrderBook(ILoggerFactory? loggerFactory, string exchange, string api, string symbol, StandInMarket market, OrderBookOptions options)
        {
            Exchange = exchange;
            Api = api;
            Symbol = symbol;
            _market = market;
            _limit = options.Limit;
            Logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger($"{exchange}.{api}.OrderBook");
        }

        protected ILogger Logger { get; }
        public string Exchange { get; }
        public string Api { get; }
        public string Symbol { get; }
        public long LastSequenceNumber { get; private set; }
        public DateTime UpdateTime { get; private set; }
        public DateTime? UpdateServerTime { get; private set; }
        public DateTime? UpdateLocalTime { get; private set; }
        public TimeSpan? DataAge => UpdateLocalTime == null ? null : DateTime.UtcNow - UpdateLocalTime.Value;
        public int AskCount => Asks.Length;
        public int BidCount => Bids.Length;
        public (ISymbolOrderBookEntry[] bids, ISymbolOrderBookEntry[] asks) Book
        {
            get { lock (_lock) return (_bids, _asks); }
        }
        public ISymbolOrderBookEntry[] Asks
        {
            get { lock (_lock) return _asks; }
        }
        public ISymbolOrderBookEntry[] Bids
        {
            get { lock (_lock) return _bids; }
        }
        public ISymbolOrderBookEntry BestBid => Bids.FirstOrDefault() ?? Empty;
        public ISymbolOrderBookEntry BestAsk => Asks.FirstOrDefault() ?? Empty;
        public (ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk) BestOffers => (BestBid, BestAsk);
        public OrderBookStatus Status => _status;

        public event Action<OrderBookStatus, OrderBookStatus>? OnStatusChange;
        public event Action<(ISymbolOrderBookEntry[] Bids, ISymbolOrderBookEntry[] Asks)>? OnOrderBookUpdate;
        public event Action<(ISymbolOrderBookEntry BestBid, ISymbolOrderBookEntry BestAsk)>? OnBestOffersChanged;

        public async Task<CallResult<bool>> StartAsync(CancellationToken? ct = null)
        {
            if (_status == OrderBookStatus.Disposed)
                return new CallResult<bool>(new ServerError(-1, new ErrorInfo(ErrorType.NotAvailable, false, "Order book was disposed")));
            if (ct?.IsCancellationRequested == true)
                return new CallResult<bool>(new WebError("Start was cancelled"));
            SetStatus(OrderBookStatus.Connecting);
            // In this stub a start always reports success once subscribed, since there is no
            // snapshot request that can fail. The library's StartAsync returns an error result
            // when subscribing or syncing fails.
            await Subscribe();
            return new CallResult<bool>(true);
        }

        public async Task StopAsync()
        {
            var subscription = Interlocked.Exchange(ref _observeCheck, null);
            if (subscription != null)
            {
                subscription.ConnectionLost -= OnConnectionLost;
                await subscription.CloseAsync();
            }
            SetStatus(OrderBookStatus.Disconnected);
        }

        public CallResult<decimal> CalculateAverageFillPrice(decimal quantity, OrderBookEntryType type)
        {
            if (_status != OrderBookStatus.Synced)
                return new CallResult<decimal>(new ServerError(-1, new ErrorInfo(ErrorType.NotAvailable, false, "Order book is not synced")));
            var remaining = quantity;
            var cost = 0m;
            foreach (var level in type == OrderBookEntryType.Ask ? Asks : Bids)
            {
                var take = Math.Min(remaining, level.Quantity);
                cost += take * level.Price;
                remaining -= take;
                if (remaining <= 0)
                    return new CallResult<decimal>(Math.Round(cost / quantity, 8));
            }
            return new CallResult<decimal>(new ServerError(-1, new ErrorInfo(ErrorType.NotAvailable, false, "Not enough quantity in the book")));
        }

        public CallResult<decimal> CalculateTradableAmount(decimal quoteQuantity, OrderBookEntryType type)
        {
            if (_status != OrderBookStatus.Synced)
                return new CallResult<decimal>(new ServerError(-1, new ErrorInfo(ErrorType.NotAvailable, false, "Order book is not synced")));
            var remaining = quoteQuantity;
            var amount = 0m;
            foreach (var level in type == OrderBookEntryType.Ask ? Asks : Bids)
            {
                var take = Math.Min(remaining / level.Price, level.Quantity);
                amount += take;
                remaining -= take * level.Price;
                if (remaining <= 0)
                    break;
            }
            return new CallResult<decimal>(Math.Round(amount, 8));
        }

        public string ToString(int rows)
        {
            var (bids, asks) = Book;
            var text = new StringBuilder($"{Exchange} {Api} {Symbol} {Status} asks {asks.Length} bids {bids.Length}{Environment.NewLine}");
            for (var i = 0; i < Math.Min(rows, Math.Max(bids.Length, asks.Length)); i++)
            {
                var bid = i < bids.Length ? $"{bids[i].Quantity} @ {bids[i].Price}" : string.Empty;
                var ask = i < asks.Length ? $"{asks[i].Price} @ {asks[i].Quantity}" : string.Empty;
                text.AppendLine($"{bid,30} | {ask}");
            }
            return text.ToString();
        }

        public override string ToString() => ToString(3);

        public async Task OutputToConsoleAsync(int numberOfEntries, TimeSpan refreshInterval, CancellationToken token = default)
        {
            while (!token.IsCancellationRequested)
            {
                Console.Clear();
                Console.WriteLine(ToString(numberOfEntries));
                try
                {
                    await Task.Delay(refreshInterval, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        public void Dispose()
        {
            StopAsync().GetAwaiter().GetResult();
            SetStatus(OrderBookStatus.Disposed);
        }

        /// <summary>(Re)subscribes to the market's book and takes the book as it stands.</summary>
        private async Task Subscribe()
        {
            var old = Interlocked.Exchange(ref _observeCheck, null);
            if (old != null)
            {
                old.ConnectionLost -= OnConnectionLost;
                await old.CloseAsync();
            }
            SetStatus(OrderBookStatus.Syncing);
            var subscription = _market.OnBook(Symbol, Apply);
            subscription.ConnectionLost += OnConnectionLost;
            subscription.cancellationRequested += SubscribeAndSyncAsync;
            _observeCheck = subscription;
            Apply(_market.Book(Symbol, _limit));
            SetStatus(OrderBookStatus.Synced);
        }

        /// <summary>Resynchronises after the connection came back.</summary>
        private async void SubscribeAndSyncAsync(TimeSpan downtime)
        {
            try
            {
                Logger.LogDebug("{Exchange} {Symbol} order book resyncing after {Downtime}", Exchange, Symbol, downtime);
                await Subscribe();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "{Exchange} {Symbol} order book resync failed", Exchange, Symbol);
                SetStatus(OrderBookStatus.Disconnected);
            }
        }

        private void OnConnectionLost() => SetStatus(OrderBookStatus.Reconnecting);

        private void Apply(StandInBook book)
        {
            var take = _limit is > 0 ? _limit.Value : int.MaxValue;
            ISymbolOrderBookEntry[] bids = book.Bids.Take(take).ToArray<ISymbolOrderBookEntry>();
            ISymbolOrderBookEntry[] asks = book.Asks.Take(take).ToArray<ISymbolOrderBookEntry>();
            bool bestChanged;
            lock (_lock)
            {
                if (book.Sequence < LastSequenceNumber)
                    return;
                bestChanged = !SameLevel(_bids.FirstOrDefault(), bids.FirstOrDefault()) || !SameLevel(_asks.FirstOrDefault(), asks.FirstOrDefault());
                _bids = bids;
                _asks = asks;
                LastSequenceNumber = book.Sequence;
                UpdateServerTime = book.Time;
                UpdateLocalTime = DateTime.UtcNow;
                UpdateTime = UpdateLocalTime.Value;
            }
            OnOrderBookUpdate?.Invoke((bids, asks));
            if (bestChanged)
                OnBestOffersChanged?.Invoke((bids.FirstOrDefault() ?? Empty, asks.FirstOrDefault() ?? Empty));
        }

        private static bool SameLevel(ISymbolOrderBookEntry? a, ISymbolOrderBookEntry? b)
            => a == null ? b == null : b != null && a.Price == b.Price && a.Quantity == b.Quantity;

        private void SetStatus(OrderBookStatus status)
        {
            var old = _status;
            if (old == status)
                return;
            _status = status;
            OnStatusChange?.Invoke(old, status);
        }
    }
}
