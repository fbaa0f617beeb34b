/*
 * Keeps one shared, reference-counted live order book per currency pair across many exchanges,
 * building it from a table of per-exchange-and-market generators on the first request and stopping
 * it when the last requester releases it. Each requester registers actions that run when the book
 * reaches Synced and when the requester releases it or the book is replaced. Status changes from
 * each book feed a per-pair recovery state: drops out of Synced are timestamped in a sliding
 * window, and a background monitor polls an unsynced book and escalates from restarting the same
 * instance to building a new one. After each successful start, reflection swaps the library's
 * resubscribe handler on the book's update subscription for one that calls the book's private
 * Subscribe method. One semaphore guards the book table and subscription counts, and stops of
 * books are awaited after it is released.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Binance.Net.Enums;
using Binance.Net.Objects.Options;
using Binance.Net.SymbolOrderBooks;
using Bitget.Net.Objects.Options;
using Bitget.Net.SymbolOrderBooks;
using Bybit.Net.Enums;
using Bybit.Net.Objects.Options;
using Bybit.Net.SymbolOrderBooks;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.Objects.Sockets;
using CryptoExchange.Net.Objects;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Options;
using GateIo.Net.SymbolOrderBooks;
using HTX.Net.Objects.Options;
using HTX.Net.SymbolOrderBooks;
using HyperLiquid.Net.Objects.Options;
using HyperLiquid.Net.SymbolOrderBooks;
using Kraken.Net.Objects.Options;
using Kraken.Net.SymbolOrderBooks;
using CryptoCom.Net.Objects.Options;
using CryptoCom.Net.SymbolOrderBooks;
using Coinbase.Net.Objects.Options;
using Coinbase.Net.SymbolOrderBooks;
using BingX.Net.Objects.Options;
using Kucoin.Net.Objects.Options;
using Kucoin.Net.SymbolOrderBooks;
using Mexc.Net.Objects.Options;
using Mexc.Net.SymbolOrderBooks;
using Upbit.Net.Objects.Options;
using Upbit.Net.SymbolOrderBooks;
using Aster.Net.Objects.Options;
using Aster.Net.SymbolOrderBooks;
using OKX.Net.SymbolOrderBooks;
using BitMart.Net.SymbolOrderBooks;
using BloFin.Net.SymbolOrderBooks;
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using BingX.Net.SymbolOrderBooks;

using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Params;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;

/// <summary>
/// Holds per-pair state for its lifetime and subscribes to the proxy-change event of the injected
/// ecc object in its constructor.
/// </summary>
public class OrderBookFactory
{
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    /// <summary>
    /// Maps an exchange and market type to a function that builds a new, not yet started order book
    /// for a pair.
    /// </summary>
    private readonly Dictionary<ExchangeMarketKey, Func<CurrencyPair, ISymbolOrderBook>> _order_book_generators;
    /// <summary>
    /// Active books with their subscriber count, requester actions and status handler, one entry
    /// per pair; entries are added, changed and removed only while _order_books_lock is held,
    /// because the count and the actions map change in several steps.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, OrderBookParams> _order_books = new();
    /// <summary>
    /// Initial count 1, so it works as a mutual-exclusion lock; SemaphoreSlim is not reentrant, so
    /// code holding it must not call another method of this class that waits on it.
    /// </summary>
    private readonly SemaphoreSlim _order_books_lock = new(1);
    private readonly ILogger<OrderBookFactory> _logger;
    /// <summary>
    /// Per-pair recovery data, created on the first drop or monitor request and kept, counters
    /// included, until the pair's last subscriber leaves and StopRecoveryMonitor removes it.
    /// </summary>
    private readonly ConcurrentDictionary<CurrencyPair, OrderBookRecoveryState> _recoveryStates = new();

    /// <summary>
    /// Drops out of Synced within FailureWindow needed before the monitor acts; with the 60 s
    /// window, drops at 0 s, 20 s and 50 s reach it, while drops at 0 s, 40 s and 70 s leave only
    /// two once the first ages out.
    /// </summary>
    private const int FailureThreshold = 3;
    /// <summary>
    /// Restarts of the same instance allowed before the monitor builds a new one; the count goes
    /// back to 0 after each recreation, so escalations run restart, restart, recreate, then start
    /// over.
    /// </summary>
    private const int MaxSoftRestarts = 2;

    // Состояние восстановления orderbook по паре: сбои в окне, перезапуски и пересоздания.
    private sealed class OrderBookRecoveryState
    {
        /// <summary>
        /// Public fields so Interlocked.Increment can take them by reference; reset to 0 after a
        /// recreation.
        /// </summary>
        public int SoftRestartCount;
        /// <summary>
        /// Only incremented, for logging; it is not reset while the state exists.
        /// </summary>
        public int RecreateCount;
        /// <summary>
        /// The running monitor task, if any; EnsureRecoveryMonitor reads and sets it under BusyLock
        /// so at most one monitor per pair is running.
        /// </summary>
        public Task? BusyTask;
        /// <summary>
        /// Times of drops out of Synced, oldest first; Queue is not thread-safe, so every access
        /// locks on the queue itself.
        /// </summary>
        public readonly Queue<DateTime> FailureTimestamps = new();
        /// <summary>
        /// Cancels the current monitor; replaced with a fresh source each time a monitor starts,
        /// and canceled when the book reaches Synced or the pair is released.
        /// </summary>
        public CancellationTokenSource CancelRecipe = new();
        /// <summary>
        /// Serializes the check-and-start in EnsureRecoveryMonitor.
        /// </summary>
        public readonly SemaphoreSlim BusyLock = new(1, 1);
    }

    public event Func<CommonExchangeType, Task>? OrderBookShouldReinitialize;

    /// <summary>
    /// Only wires things up: no order book is created or started here, and each generator calls ecc
    /// for the OrderBook client variant when it runs, so clients are looked up per creation rather
    /// than captured once.
    /// </summary>
    public OrderBookFactory(ConnectionsConfigurationService connectionsConfigurationService, ILoggerFactory loggerFactory, ECC ecc,
        LighterMarketDataClient lighterClient, PhemexMarketDataClient phemexClient)
    {
        _connectionsConfigurationService = connectionsConfigurationService;
        _logger = loggerFactory.CreateLogger<OrderBookFactory>();
        // The handler body is empty, so a proxy change does not touch open books.
        ecc.GlobalProxyChanged += OnGlobalProxyChanged;

        // Combinations absent from this table, such as Upbit futures, Coinbase futures or BloFin
        // spot, cannot be opened.
        _order_book_generators = new Dictionary<ExchangeMarketKey, Func<CurrencyPair, ISymbolOrderBook>>
        {
            [new(CommonExchangeType.Binance, MarketType.Spot)] = (p) => new BinanceSpotSymbolOrderBook(p.Symbol,
                options =>
                {
                    // Binance books set the library's update interval option to 100 and wait 1 s
                    // for initial data, shorter than the 2 s used by most other exchanges here.
                    options.UpdateInterval = 100;
                    options.InitialDataTimeout = TimeSpan.FromSeconds(1);
                },
                loggerFactory, ecc.Binance(ExchangeClientVariant.OrderBook).Rest, ecc.Binance(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Binance, MarketType.Futures)] = (p) => new BinanceFuturesUsdtSymbolOrderBook(
                p.Symbol,
                options =>
                {
                    options.UpdateInterval = 100;
                    options.InitialDataTimeout = TimeSpan.FromSeconds(1);
                },
                loggerFactory, ecc.Binance(ExchangeClientVariant.OrderBook).Rest, ecc.Binance(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Bybit, MarketType.Spot)] = (p) => new BybitSymbolOrderBook(p.Symbol,
                Category.Spot,
                options =>
                {
                    // Bybit spot and linear futures share one book class and differ only in
                    // Category; Limit requests 1000 levels of depth.
                    options.Limit = 1000;
                    options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                },
                loggerFactory, ecc.Bybit(ExchangeClientVariant.OrderBook).Socket),
        
            [new(CommonExchangeType.Bybit, MarketType.Futures)] = (p) => new BybitSymbolOrderBook(p.Symbol,
            Category.Linear,
            options =>
            {
                options.Limit = 1000;
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Bybit(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.OKX, MarketType.Spot)] = (p) => new OKXSymbolOrderBook(p.Symbol,
            options =>
            {
                // OKX uses the same class and settings for spot and futures, so the pair's Symbol
                // alone selects the instrument.
                options.Limit = 400;
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.OKX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.OKX, MarketType.Futures)] = (p) => new OKXSymbolOrderBook(p.Symbol,
            options =>
            {
                options.Limit = 400;
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.OKX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Kucoin, MarketType.Spot)] = (p) => new KucoinSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                // Only the Kucoin spot book sets a depth limit; the futures entry below sets just
                // the timeout.
                options.Limit = 50;
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Kucoin(ExchangeClientVariant.OrderBook).Rest, ecc.Kucoin(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Kucoin, MarketType.Futures)] = (p) => new KucoinFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Kucoin(ExchangeClientVariant.OrderBook).Rest, ecc.Kucoin(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Gate, MarketType.Spot)] = (p) => new GateIoSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Gate(ExchangeClientVariant.OrderBook).Rest, ecc.Gate(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Gate, MarketType.Futures)] = (p) => new GateIoPerpetualFuturesSymbolOrderBook(p.QuoteAsset, p.Symbol,
            options =>
            {
                // The Gate perpetual book takes the pair's QuoteAsset as an extra first argument
                // ahead of the symbol.
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 400;
                options.UpdateInterval = 100;
            }, loggerFactory, ecc.Gate(ExchangeClientVariant.OrderBook).Rest, ecc.Gate(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Bitget, MarketType.Spot)] = (p) => new BitgetSpotSymbolOrderBook(p.Symbol,
            options =>
            {

            }, loggerFactory, ecc.Bitget(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Bitget, MarketType.Futures)] = (p) => new BitgetFuturesSymbolOrderBook(
                p.GetBitgetProductType(), p.Symbol,
            options =>
            {

            }, loggerFactory, ecc.Bitget(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Mexc, MarketType.Spot)] = (p) => new MexcSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Mexc(ExchangeClientVariant.OrderBook).Rest, ecc.Mexc(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Mexc, MarketType.Futures)] = (p) => new MexcFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Mexc(ExchangeClientVariant.OrderBook).Rest, ecc.Mexc(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.HTX, MarketType.Spot)] = (p) => new HTXSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                // HTX books set Levels rather than Limit, 150 for both spot and USDT futures.
                options.Levels = 150;
            }, loggerFactory, ecc.HTX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.HTX, MarketType.Futures)] = (p) => new HTXUsdtFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Levels = 150;
            }, loggerFactory, ecc.HTX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.HyperLiquid, MarketType.Spot)] = (p) => new HyperLiquidSymbolOrderBook(p.Symbol,
            options =>
            {
                // HyperLiquid spot and futures use the same class with identical options.
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 100;
            }, loggerFactory, ecc.HyperLiquid(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.HyperLiquid, MarketType.Futures)] = (p) => new HyperLiquidSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 100;
            }, loggerFactory, ecc.HyperLiquid(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.BingX, MarketType.Spot)] = (p) => new BingXSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 100;
            }, loggerFactory, ecc.BingX(ExchangeClientVariant.OrderBook).Rest, ecc.BingX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.BingX, MarketType.Futures)] = (p) => new BingXPerpetualFuturesSymbolOrderBook(
                p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 100;
            }, loggerFactory, ecc.BingX(ExchangeClientVariant.OrderBook).Rest, ecc.BingX(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Upbit, MarketType.Spot)] = (p) => new UpbitSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                // Upbit is registered for spot only.
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
                options.Limit = 100;
            }, loggerFactory, ecc.Upbit(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Aster, MarketType.Spot)] = (p) => new AsterSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Aster(ExchangeClientVariant.OrderBook).Rest, ecc.Aster(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Aster, MarketType.Futures)] = (p) => new AsterFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Aster(ExchangeClientVariant.OrderBook).Rest, ecc.Aster(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Lighter, MarketType.Spot)] = (p) => new LighterSymbolOrderBook(int.TryParse(p.Symbol, out var mid) ? mid : 0, lighterClient),

            [new(CommonExchangeType.Lighter, MarketType.Futures)] = (p) => new LighterSymbolOrderBook(int.TryParse(p.Symbol, out var mid1) ? mid1 : 0, lighterClient),

            [new(CommonExchangeType.Bitmart, MarketType.Spot)] = (p) => new BitMartSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Bitmart(ExchangeClientVariant.OrderBook).Rest, ecc.Bitmart(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Bitmart, MarketType.Futures)] = (p) => new BitMartUsdFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Bitmart(ExchangeClientVariant.OrderBook).Rest, ecc.Bitmart(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Blofin, MarketType.Futures)] = (p) => new BloFinFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Blofin(ExchangeClientVariant.OrderBook).Rest, ecc.Blofin(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Phemex, MarketType.Spot)] = (p) => new PhemexSymbolOrderBook(p, phemexClient),

            [new(CommonExchangeType.Phemex, MarketType.Futures)] = (p) => new PhemexSymbolOrderBook(p, phemexClient),

            [new(CommonExchangeType.CryptoCom, MarketType.Spot)] = (p) => new CryptoComSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.CryptoCom(ExchangeClientVariant.OrderBook).Rest, ecc.CryptoCom(ExchangeClientVariant.OrderBook).Socket),
            [new(CommonExchangeType.CryptoCom, MarketType.Futures)] = (p) => new CryptoComSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.CryptoCom(ExchangeClientVariant.OrderBook).Rest, ecc.CryptoCom(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Coinbase, MarketType.Spot)] = (p) => new CoinbaseSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Coinbase(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Kraken, MarketType.Spot)] = (p) => new KrakenSpotSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Kraken(ExchangeClientVariant.OrderBook).Socket),

            [new(CommonExchangeType.Kraken, MarketType.Futures)] = (p) => new KrakenFuturesSymbolOrderBook(p.Symbol,
            options =>
            {
                options.InitialDataTimeout = TimeSpan.FromSeconds(2);
            }, loggerFactory, ecc.Kraken(ExchangeClientVariant.OrderBook).Socket),
        };
    }

    /// <summary>
    /// Returns the shared book for the pair, creating and starting it on the first request; the
    /// start runs in the background, so the returned book may not be Synced yet and the requester
    /// learns of syncing through AfterOrderBookSyncedAction. Blocks the calling thread on the
    /// semaphore instead of awaiting it.
    /// </summary>
    public ISymbolOrderBook GetAndIncrementOrAdd(CurrencyPair currencyPair, object requestingEntity, OrderBookActions actions)
    {
        try
        {
            // ConcurrentDictionary.AddOrUpdate can run its delegates more than once under
            // contention, which would build extra books or count twice; holding the lock keeps
            // other writers here out while it runs.
            _order_books_lock.Wait();

            var added = _order_books.AddOrUpdate(currencyPair, (p) =>
            {
                // Indexer lookup: a pair whose exchange and market have no generator throws
                // KeyNotFoundException out of this method, after the finally releases the lock.
                var newOrderBook = _order_book_generators[new(p.ExchangeType, p.MarketType)](p);

                // The status handler closes over the pair p, not over this book, so after a
                // recreation the same handler acts on whichever book is then stored for the pair.
                var p2 = new OrderBookParams(newOrderBook, new ConcurrentDictionary<object, OrderBookActions> { [requestingEntity] = actions },
                    (oldStatus, newStatus) =>
                    {
                        _logger.LogDebug(
                            "[{exchange_type}-{market_type}-{symbol}] OnStatusChange: {old_status} -> {new_status}",
                            p.ExchangeType.ToString(), p.MarketType.ToString(), p.Symbol, oldStatus, newStatus);

                        if (newStatus == OrderBookStatus.Synced)
                        {
                            // Книга синхронизирована: мониторинг восстановления больше не нужен.
                            if (_recoveryStates.TryGetValue(p, out var recovery))
                            {
                                // Only cancels the monitor's token; the recovery state and its
                                // restart counters stay in _recoveryStates until the pair is
                                // released.
                                try { recovery.CancelRecipe.Cancel(); } catch { }
                            }

                            // Runs on the thread pool so the thread raising the status event does
                            // not wait on _order_books_lock, which another method of this class
                            // may be holding at that moment.
                            _ = Task.Run(async () =>
                            {
                                await _order_books_lock.WaitAsync();
                                try
                                {
                                    // The pair may have been released between the event and taking
                                    // the lock; then there is no one left to notify.
                                    if (!_order_books.TryGetValue(p, out var current))
                                        return;

                                    // Runs on every transition to Synced, so a book that goes
                                    // Synced, Reconnecting, Synced calls each requester's
                                    // after-synced action twice; one failing action is logged and
                                    // the rest still run.
                                    foreach (var (afterSynced, _) in current.OrderBookActions.Values)
                                    {
                                        try
                                        {
                                            afterSynced.Invoke(current.OrderBook);
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.LogError(ex, "Failed to invoke after sync action [{exchange_type}-{market_type}-{symbol}]",
                                                p.ExchangeType.ToString(), p.MarketType.ToString(), p.Symbol);
                                        }
                                    }
                                }
                                finally
                                {
                                    _order_books_lock.Release();
                                }
                            });
                            return;
                        }

                        // Only a drop that leaves Synced counts as a failure; a change from any
                        // other status to Reconnecting or Disconnected just makes sure a monitor
                        // is running.
                        if (newStatus is OrderBookStatus.Reconnecting or OrderBookStatus.Disconnected)
                        {
                            if (oldStatus == OrderBookStatus.Synced)
                            {
                                TrackFailure(p);
                            }
                            EnsureRecoveryMonitor(p);
                        }
                    });

                // The creating requester is the first subscriber.
                p2.SubscriptionCount = 1;

                var orderBook = p2.OrderBook;
                // Attached before the start below so the status changes produced by the first
                // start are seen.
                orderBook.OnStatusChange += p2.OnOrderBookStatusChange;

                _logger.LogInformation("[{exchange_type}-{market_type}-{symbol}] Starting new order book",
                    p.ExchangeType.ToString(), p.MarketType.ToString(), p.Symbol);

                // Not awaited; ObserveTask logs a thrown or canceled start, and a successful start
                // also swaps the resubscribe handler.
                ObserveTask(StartOrderBookAsync(newOrderBook, p), "Start order book", p);

                return p2;
            }, (p, oldP) =>
            {
                // Counts every call, even from an entity already registered, while its actions
                // entry is just overwritten; an entity that calls twice must release twice before
                // the book stops, and its actions are removed on the first release.
                oldP.SubscriptionCount++;

                oldP.OrderBookActions[requestingEntity] = actions;

                // A requester joining a book that is already Synced gets no status event for it,
                // so its after-synced action runs here, synchronously, while the lock is held.
                if (oldP.OrderBook.Status == OrderBookStatus.Synced)
                {
                    try
                    {
                        actions.AfterOrderBookSyncedAction.Invoke(oldP.OrderBook);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to invoke after sync action [{exchange_type}-{market_type}-{symbol}]", 
                            p.ExchangeType.ToString(), p.MarketType.ToString(), p.Symbol);
                    }
                }

                return oldP;
            });

            return added.OrderBook;
        }
        finally
        {
            _order_books_lock.Release();
        }
    }

    /// <summary>
    /// Releases one subscription and ignores unknown pairs; when the count reaches zero or below,
    /// the entry is removed, its monitor canceled and its status handler detached before StopAsync,
    /// so status changes from the stop feed no failure tracking.
    /// </summary>
    public async Task RemoveOrDecrementAsync(CurrencyPair currencyPair, object requestingEntity)
    {
        Task? stopTask = null;
        CurrencyPair? stoppedPair = null;

        try
        {
            await _order_books_lock.WaitAsync();

            if (!_order_books.TryGetValue(currencyPair, out var orderBookParams))
                return;

            // Decremented whether or not requestingEntity is found in the actions map below.
            orderBookParams.SubscriptionCount--;

            if (orderBookParams.OrderBookActions.Remove(requestingEntity, out var action))
            {
                try
                {
                    // A requester's release action runs once, on the Remove that takes its entry
                    // out, while the lock is held.
                    action.AfterOrderBookReleasedAction.Invoke(orderBookParams.OrderBook);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to invoke after release action [{exchange_type}-{market_type}-{symbol}]",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
                }
            }

            if (orderBookParams.SubscriptionCount <= 0)
            {
                _order_books.Remove(currencyPair, out _);
                StopRecoveryMonitor(currencyPair);
                orderBookParams.OrderBook.OnStatusChange -= orderBookParams.OnOrderBookStatusChange;
                // Only started here; awaited after the lock is released so other callers are not
                // blocked for the length of the stop.
                stopTask = orderBookParams.OrderBook.StopAsync();
                stoppedPair = currencyPair;
            }
        }
        finally
        {
            _order_books_lock.Release();
        }

        if (stopTask != null && stoppedPair != null)
        {
            // Errors from the stop are logged by AwaitLoggedAsync rather than thrown to the
            // caller.
            await AwaitLoggedAsync(stopTask, "Closing order book", stoppedPair);
        }
    }

    /// <summary>
    /// Returns a new set of the exchange's pairs that have subscribers, so it does not change when
    /// books are later opened or closed; blocks synchronously on the semaphore like
    /// GetAndIncrementOrAdd.
    /// </summary>
    public IReadOnlySet<CurrencyPair> GetOpenedCurrencyPairs(CommonExchangeType exchangeType)
    {
        try
        {
            _order_books_lock.Wait();

            return _order_books.Where(p =>
            {
                var v = p.Value;
                return p.Key.ExchangeType == exchangeType && v.SubscriptionCount > 0;
            }).Select(px => px.Key).ToHashSet();
        }
        finally
        {
            _order_books_lock.Release();
        }

    }

    /// <summary>
    /// True only for a pair with a positive subscription count; it creates nothing and does not
    /// check the book's status, so the returned book may be unsynced.
    /// </summary>
    public bool TryGetActiveOrderBook(CurrencyPair currencyPair, [NotNullWhen(true)] out ISymbolOrderBook? orderBook)
    {
        try
        {
            _order_books_lock.Wait();
            if (_order_books.TryGetValue(currencyPair, out var param) && param.SubscriptionCount > 0)
            {
                orderBook = param.OrderBook;
                return true;
            }
        }
        finally
        {
            _order_books_lock.Release();
        }

        orderBook = null;
        return false;
    }

    /// <summary>
    /// Returns at once if the book is already Synced; otherwise completes when it reports Synced,
    /// throwing TimeoutException after timeout or an OperationCanceledException when
    /// cancellationToken fires.
    /// </summary>
    private static async Task WaitForSyncedAsync(ISymbolOrderBook orderBook, TimeSpan timeout, CancellationToken cancellationToken)
    {
        if (orderBook.Status == OrderBookStatus.Synced)
            return;

        // RunContinuationsAsynchronously keeps the awaiting code from running inline inside the
        // book's status event when TrySetResult is called.
        var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        void OnStatusChange(OrderBookStatus oldStatus, OrderBookStatus newStatus)
        {
            if (newStatus == OrderBookStatus.Synced)
                tcs.TrySetResult();
        }

        orderBook.OnStatusChange += OnStatusChange;
        try
        {
            // Checked again after subscribing: a change to Synced between the first check and the
            // subscription raises no event this handler sees, and the wait would run to its
            // timeout.
            if (orderBook.Status == OrderBookStatus.Synced)
                return;

            try
            {
                await tcs.Task.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // Reports whole seconds and the current status; a 2.5 s timeout reads as 2
                // seconds.
                throw new TimeoutException($"Order book was not synced within {(int)timeout.TotalSeconds} seconds, current status: {orderBook.Status}.");
            }
        }
        finally
        {
            // Detached on every path so the local handler does not stay attached to a long-lived
            // book.
            orderBook.OnStatusChange -= OnStatusChange;
        }

        // The book can leave Synced again between the signal and this line; that case throws
        // instead of returning.
        if (orderBook.Status != OrderBookStatus.Synced)
            throw new InvalidOperationException($"Order book is not synced, current status: {orderBook.Status}.");
    }

    /// <summary>
    /// Removes the pair's recovery state, counters included, and cancels its monitor, so a later
    /// drop for the same pair starts from a fresh state.
    /// </summary>
    private void StopRecoveryMonitor(CurrencyPair currencyPair)
    {
        if (_recoveryStates.TryRemove(currencyPair, out var recovery))
        {
            // Exceptions from Cancel, such as those thrown by registered cancellation callbacks,
            // are ignored.
            try { recovery.CancelRecipe.Cancel(); } catch { }
        }
    }

    /// <summary>
    /// Records one drop out of Synced at the current UTC time and prunes entries older than
    /// FailureWindow; with entries at 0 s and 30 s and a new drop at 65 s, the 0 s entry is removed
    /// and two remain.
    /// </summary>
    private void TrackFailure(CurrencyPair currencyPair)
    {
        var recovery = _recoveryStates.GetOrAdd(currencyPair, _ => new OrderBookRecoveryState());
        var now = DateTime.UtcNow;
        lock (recovery.FailureTimestamps)
        {
            recovery.FailureTimestamps.Enqueue(now);
            // Strictly greater, so an entry exactly 60 s old still counts.
            while (recovery.FailureTimestamps.TryPeek(out var oldest) && now - oldest > FailureWindow)
            {
                recovery.FailureTimestamps.Dequeue();
            }
        }
    }

    /// <summary>
    /// Prunes with the current time before counting, so drops that aged out since the last
    /// TrackFailure are not counted even if no new drop arrived.
    /// </summary>
    private static int WindowedFailures(OrderBookRecoveryState state)
    {
        lock (state.FailureTimestamps)
        {
            var now = DateTime.UtcNow;
            while (state.FailureTimestamps.TryPeek(out var oldest) && now - oldest > FailureWindow)
            {
                state.FailureTimestamps.Dequeue();
            }
            return state.FailureTimestamps.Count;
        }
    }

    /// <summary>
    /// Called after a restart or recreation so the next escalation needs FailureThreshold fresh
    /// drops.
    /// </summary>
    private static void ClearFailures(OrderBookRecoveryState state)
    {
        lock (state.FailureTimestamps)
        {
            state.FailureTimestamps.Clear();
        }
    }

    /// <summary>
    /// Starts a monitor for the pair unless one is still running; called on every drop to
    /// Reconnecting or Disconnected, so repeated drops reuse the running monitor, and the check
    /// runs off the thread raising the status event.
    /// </summary>
    private void EnsureRecoveryMonitor(CurrencyPair currencyPair)
    {
        var recovery = _recoveryStates.GetOrAdd(currencyPair, _ => new OrderBookRecoveryState());

        _ = Task.Run(async () =>
        {
            // A disposed BusyLock ends the attempt without starting a monitor.
            try { await recovery.BusyLock.WaitAsync(); }
            catch (ObjectDisposedException) { return; }

            try
            {
                var busy = recovery.BusyTask;
                // A monitor still running keeps its token; a completed one, including one that
                // ended because the book synced, is replaced.
                if (busy != null && !busy.IsCompleted)
                    return;

                // The previous source is canceled before being replaced, so no older monitor keeps
                // running on a token no longer tracked here.
                try { recovery.CancelRecipe.Cancel(); } catch { }
                recovery.CancelRecipe = new CancellationTokenSource();
                var ct = recovery.CancelRecipe.Token;
                // MonitorRecoveryAsync runs synchronously up to its first await, so BusyTask is
                // set before BusyLock is released and the next caller sees it as running.
                recovery.BusyTask = MonitorRecoveryAsync(currencyPair, recovery, ct);
            }
            finally
            {
                try { recovery.BusyLock.Release(); } catch { }
            }
        });
    }

    /// <summary>
    /// Every CheckInterval checks the book and ends once the pair is released or the book is
    /// Synced; otherwise it logs and, when FailureThreshold drops fall within the window, restarts
    /// the same book up to MaxSoftRestarts times and then recreates it. Cancellation ends it
    /// quietly; any other error is logged and also ends it.
    /// </summary>
    private async Task MonitorRecoveryAsync(CurrencyPair currencyPair, OrderBookRecoveryState recovery, CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The delay comes first, so a new monitor gives the book 5 s before its first
                // check.
                await Task.Delay(CheckInterval, cancellationToken);

                // Waits with the token, so a cancel during the wait leaves without taking the
                // lock.
                await _order_books_lock.WaitAsync(cancellationToken);
                OrderBookParams? param;
                try
                {
                    if (!_order_books.TryGetValue(currencyPair, out param) || param.SubscriptionCount <= 0)
                        return;

                    if (param.OrderBook.Status == OrderBookStatus.Synced)
                        return;
                }
                finally
                {
                    _order_books_lock.Release();
                }

                // Failures come only from drops out of Synced, so a book that has not reached
                // Synced since the last clear keeps this at zero and is only logged on each pass.
                var failures = WindowedFailures(recovery);
                _logger.LogWarning("[{exchange_type}-{market_type}-{symbol}] Order book is not synced: status={status}, failures={failures}, restarts={restarts}, recreations={recreations}",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol,
                    param.OrderBook.Status, failures, recovery.SoftRestartCount, recovery.RecreateCount);

                if (failures < FailureThreshold)
                    continue;

                // SoftRestartCount is not reset when the book syncs, only after a recreation or
                // when the pair is released, so restarts add up across separate outages.
                if (recovery.SoftRestartCount < MaxSoftRestarts)
                {
                    Interlocked.Increment(ref recovery.SoftRestartCount);
                    _logger.LogWarning("[{exchange_type}-{market_type}-{symbol}] Restarting order book ({restart}/{max_restarts}) after {failures} failures within {window_seconds} s",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol,
                        recovery.SoftRestartCount, MaxSoftRestarts, failures, (int)FailureWindow.TotalSeconds);

                    // Cancellation during the restart's delay propagates and ends the monitor
                    // through the outer catch.
                    await RestartOrderBookAsync(currencyPair, param.OrderBook, cancellationToken);
                    ClearFailures(recovery);
                    // 15 s for the restarted book to sync; if it does, the Synced handler cancels
                    // this token and the delay ends the loop.
                    await Task.Delay(RestartCooldown, cancellationToken);
                    continue;
                }

                Interlocked.Increment(ref recovery.RecreateCount);
                _logger.LogWarning("[{exchange_type}-{market_type}-{symbol}] Recreating order book (recreation #{recreations})",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, recovery.RecreateCount);

                try
                {
                    // RecreateOrderBookAsync takes no token, so canceling the monitor does not
                    // interrupt a recreation already under way.
                    await RecreateOrderBookAsync(currencyPair);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to recreate order book",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
                }

                // Reached after a successful or failed recreation, so the next escalation after
                // the 30 s cooldown starts again with restarts.
                ClearFailures(recovery);
                recovery.SoftRestartCount = 0;
                await Task.Delay(EscalationCooldown, cancellationToken);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[{exchange_type}-{market_type}-{symbol}] Order book recovery monitor failed",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
        }
    }

    /// <summary>
    /// Stops and restarts the same book instance with a 3 s pause between; a failed stop is logged
    /// and the start still happens.
    /// </summary>
    private async Task RestartOrderBookAsync(CurrencyPair currencyPair, ISymbolOrderBook orderBook, CancellationToken cancellationToken)
    {
        try
        {
            await orderBook.StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to stop order book before restart",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
        }

        // The only step that observes cancellationToken; a cancel here skips the start and
        // propagates to the monitor.
        await Task.Delay(RestartDelay, cancellationToken);

        try
        {
            // A start that returns an unsuccessful CallResult is logged below, not thrown.
            var result = await orderBook.StartAsync();
            if (result.Success)
            {
                // Applies the handler swap to whatever subscription the restarted book now holds
                // in the reflected field.
                ReplaceSubscriptionHandler(orderBook, currencyPair);
            }

            _logger.LogInformation("[{exchange_type}-{market_type}-{symbol}] Order book restarted: success={success}, error={error}",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol,
                result.Success, result.Error?.ToString());
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to start order book on restart",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
        }
    }

    /// <summary>
    /// Swaps the pair's book for a new instance from the same generator, keeping the count,
    /// requester actions and status handler; requesters get their release action for the old book
    /// now and their after-synced action for the new one when it syncs, through the shared handler.
    /// Returns without change if the pair is gone, has no subscribers or has no generator.
    /// </summary>
    private async Task RecreateOrderBookAsync(CurrencyPair currencyPair)
    {
        OrderBookParams? oldParams = null;
        ISymbolOrderBook? newOrderBook = null;

        await _order_books_lock.WaitAsync();
        try
        {
            if (!_order_books.TryGetValue(currencyPair, out oldParams) || oldParams.SubscriptionCount <= 0)
                return;

            if (!_order_book_generators.TryGetValue(new(currencyPair.ExchangeType, currencyPair.MarketType), out var generator))
            {
                _logger.LogError("[{exchange_type}-{market_type}-{symbol}] No order book generator is registered",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
                return;
            }

            newOrderBook = generator(currencyPair);
            // Detached before the old book is stopped below so its shutdown status changes do not
            // reach the recovery logic.
            oldParams.OrderBook.OnStatusChange -= oldParams.OnOrderBookStatusChange;

            foreach (var action in oldParams.OrderBookActions.Values)
            {
                try
                {
                    action.AfterOrderBookReleasedAction.Invoke(oldParams.OrderBook);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to invoke after release action while recreating order book",
                        currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
                }
            }

            // Shares the same actions dictionary and handler delegate; the handler looks the pair
            // up in _order_books, so from here on it notifies with the new book.
            var newParams = new OrderBookParams(newOrderBook, oldParams.OrderBookActions, oldParams.OnOrderBookStatusChange)
            {
                SubscriptionCount = oldParams.SubscriptionCount
            };
            // Replaced under the lock, so readers holding the lock see either the old entry or the
            // new one.
            _order_books[currencyPair] = newParams;
            newOrderBook.OnStatusChange += newParams.OnOrderBookStatusChange;
        }
        finally
        {
            _order_books_lock.Release();
        }

        if (oldParams != null)
        {
            try
            {
                // Stopped after the lock is released so other callers are not held up; its status
                // handler is already detached.
                await oldParams.OrderBook.StopAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to stop replaced order book",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
            }
        }

        if (newOrderBook != null)
        {
            _logger.LogInformation("[{exchange_type}-{market_type}-{symbol}] Order book recreated, starting",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
            // Started in the background like a first start, so this method returns before the new
            // book is synced.
            ObserveTask(StartOrderBookAsync(newOrderBook, currencyPair), "Start recreated order book", currencyPair);
        }
    }

    /// <summary>
    /// Attaches a logging continuation so a fire-and-forget task's fault or cancellation is logged
    /// rather than left unobserved; a start that finishes with an unsuccessful CallResult is
    /// neither faulted nor canceled, so nothing is logged here for it. TaskScheduler.Default runs
    /// the continuation on the thread pool.
    /// </summary>
    private void ObserveTask(Task task, string operation, CurrencyPair currencyPair)
    {
        task.ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                // GetBaseException unwraps the AggregateException to the innermost cause, such as
                // the exception thrown inside StartAsync.
                var ex = t.Exception?.GetBaseException() ?? t.Exception;
                _logger.LogError(ex, "[{exchange_type}-{market_type}-{symbol}] {operation} failed",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, operation);
                return;
            }

            if (t.IsCanceled)
            {
                _logger.LogWarning("[{exchange_type}-{market_type}-{symbol}] {operation} was canceled",
                    currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, operation);
            }
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Awaits the task and logs instead of rethrowing, cancellation as a warning and anything else
    /// as an error, so callers finish normally.
    /// </summary>
    private async Task AwaitLoggedAsync(Task task, string operation, CurrencyPair currencyPair)
    {
        try
        {
            await task;
        }
        catch (OperationCanceledException)
        {
            _logger.LogWarning("[{exchange_type}-{market_type}-{symbol}] {operation} was canceled",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, operation);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[{exchange_type}-{market_type}-{symbol}] {operation} failed",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol, operation);
        }
    }

    /// <summary>
    /// Starts the book and, on success, swaps its resubscribe handler; the CallResult is returned
    /// unchanged, and exceptions propagate to whatever awaits or observes this task.
    /// </summary>
    private async Task<CallResult<bool>> StartOrderBookAsync(ISymbolOrderBook orderBook, CurrencyPair currencyPair)
    {
        var result = await orderBook.StartAsync().ConfigureAwait(false);
        if (result.Success)
        {
            ReplaceSubscriptionHandler(orderBook, currencyPair);
        }
        return result;
    }

    // Подменяет внутренний обработчик события подписки orderbook на собственную пересинхронизацию.
    private void ReplaceSubscriptionHandler(ISymbolOrderBook orderBook, CurrencyPair currencyPair)
    {
        try
        {
            // If any reflected member was not found when the class was loaded, the book keeps the
            // library's own handler.
            if (ObserveCheckField == null || SubscribeAndSyncMethod == null || SubscribeMethod == null || CancellationEvent?.EventHandlerType == null)
                return;

            // A field that is null or holds another type leaves the book unchanged.
            if (ObserveCheckField.GetValue(orderBook) is not UpdateSubscription subscription)
                return;

            // Delegate equality compares target and method, so this delegate bound to the same
            // book and method lets RemoveEventHandler find and remove the one the book registered.
            var originalHandler = Delegate.CreateDelegate(CancellationEvent.EventHandlerType, orderBook, SubscribeAndSyncMethod);
            CancellationEvent.RemoveEventHandler(subscription, originalHandler);

            // The downtime argument is ignored; the returned task can be discarded because
            // ResyncOrderBookAsync catches and logs its own exceptions.
            Action<TimeSpan> handler = downtime => _ = ResyncOrderBookAsync(orderBook, currencyPair);
            // AddEventHandler needs the event's delegate type to accept this Action<TimeSpan>; an
            // exception from either step lands in the catch below.
            CancellationEvent.AddEventHandler(subscription, handler);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to replace order book subscription handler",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
        }
    }

    /// <summary>
    /// Calls the book's private Subscribe method by reflection with no arguments and awaits it when
    /// it returns a Task, ignoring any other return value; cancellation is swallowed and other
    /// errors logged, so the event callback that starts it does not fault.
    /// </summary>
    private async Task ResyncOrderBookAsync(ISymbolOrderBook orderBook, CurrencyPair currencyPair)
    {
        try
        {
            if (SubscribeMethod?.Invoke(orderBook, null) is Task task)
            {
                await task.ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[{exchange_type}-{market_type}-{symbol}] Failed to resync order book",
                currencyPair.ExchangeType.ToString(), currencyPair.MarketType.ToString(), currencyPair.Symbol);
        }
    }

    /// <summary>
    /// Drops older than this no longer count toward FailureThreshold.
    /// </summary>
    private static readonly TimeSpan FailureWindow = TimeSpan.FromSeconds(60);
    /// <summary>
    /// How often a monitor checks an unsynced book.
    /// </summary>
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Pause between stopping and starting the same book in a restart.
    /// </summary>
    private static readonly TimeSpan RestartDelay = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Wait after a restart before the monitor checks again.
    /// </summary>
    private static readonly TimeSpan RestartCooldown = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Wait after a recreation before the monitor checks again.
    /// </summary>
    private static readonly TimeSpan EscalationCooldown = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Looked up once when the class is first used, and null when no member of that name exists;
    /// the lookup is on SymbolOrderBook itself, so its private members are found and GetValue and
    /// CreateDelegate work on instances of derived book classes.
    /// </summary>
    private static readonly FieldInfo? ObserveCheckField = typeof(SymbolOrderBook).GetField("_observeCheck", BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly MethodInfo? SubscribeAndSyncMethod = typeof(SymbolOrderBook).GetMethod("SubscribeAndSyncAsync", BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly MethodInfo? SubscribeMethod = typeof(SymbolOrderBook).GetMethod("Subscribe", BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly EventInfo? CancellationEvent = typeof(UpdateSubscription).GetEvent("cancellationRequested");

    /// <summary>
    /// Subscribed in the constructor; the body takes no action.
    /// </summary>
    private void OnGlobalProxyChanged(GlobalProxyChangedParams _) { }
}
