using JalbeDex.ApplicationCore.Extensions.Trade;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace JalbeDex.ApplicationCore.Utilities
{
    /// <summary>
    /// Потокобезопасная и наблюдаемая коллекция активов.<br/>
    /// Для доступа используйте <seealso cref="ReadonlyMainObservableCollection"/>.
    /// </summary>
    /// <remarks>
    /// <para><b>Потокобезопасность:</b></para>
    /// <list type="bullet">
    /// <item><description><see cref="LinqWithReadLock{TResult}"/> — блокирует внутреннюю коллекцию на чтение. Этот метод предназначен для получения данных без предоставления прямого доступа к коллекции.</description></item>
    /// </list>
    /// </remarks>
    public class AssetCollection
    {
        /// <summary>
        /// Bound to the WPF UI; it reflects _mainObservableCollection only after
        /// Executor.UseMainThread runs the change, so it can briefly lag behind _assetsMap.
        /// </summary>
        public ReadOnlyObservableCollection<Asset> ReadonlyMainObservableCollection { get; }

        private readonly ReaderWriterLockSlim _lock = new();
        /// <summary>
        /// Lookup index keyed by AssetKey; every key here should also have its asset in
        /// _mainObservableCollection, and Clear and AddOrUpdate remove from both.
        /// </summary>
        private readonly ConcurrentDictionary<AssetKey, Asset> _assetsMap = new();

        private readonly EnhancedObservableCollection<Asset> _mainObservableCollection = [];

        /// <summary>
        /// Инициализирует коллекцию <see cref="AssetCollection"/>.
        /// </summary>
        public AssetCollection()
        {
            ReadonlyMainObservableCollection = new(_mainObservableCollection);
        }

        /// <summary>
        /// Получает актив по валютной паре.
        /// </summary>
        /// <param name="currencyPair">Валютная пара, по которой нужно получить актив.</param>
        /// <param name="environment">Среда окружения.</param>
        /// <returns>Актив, соответствующий переданной валютной паре.</returns>
        public Asset GetByCurrencyPair(CurrencyPair currencyPair, ExchangeEnvironment? environment = null)
        {
            _lock.EnterReadLock();
            try
            {
                // The key must be built the same way writers build it: market type through
                // TradeMapper.MapCommon and the quote asset upper-cased, or the lookup misses.
                var assetKey = new AssetKey(currencyPair.ExchangeType, TradeMapper.MapCommon(currencyPair.MarketType,
                    currencyPair.ExchangeType, environment), currencyPair.QuoteAsset.ToUpper());

                // The indexer throws KeyNotFoundException when no asset exists for the pair; it
                // never returns null.
                return _assetsMap[assetKey];
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Получает первый актив, соответствующий условию.
        /// </summary>
        /// <param name="predicate">Условие для поиска актива.</param>
        /// <returns>Первый найденный актив, удовлетворяющий условию, или null, если такой актив не найден.</returns>
        public Asset? GetFirst(Func<Asset, bool> predicate)
        {
            _lock.EnterReadLock();
            try
            {
                return _assetsMap.Values.FirstOrDefault(predicate);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Выполняет LINQ-запрос под блокировкой на чтение.
        /// </summary>
        /// <typeparam name="TResult">Тип результата запроса.</typeparam>
        /// <param name="func">Функция, которая принимает <see cref="IEnumerable{T}"/> активов и возвращает результат запроса.</param>
        /// <returns>Результат выполнения запроса.</returns>
        public TResult LinqWithReadLock<TResult>(Func<IEnumerable<Asset>, TResult> func)
        {
            _lock.EnterReadLock();
            try
            {
                // The query must finish inside func; a deferred IEnumerable returned as the result
                // would be enumerated after the lock is released.
                return func(_assetsMap.Values);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Добавляет или обновляет элемент в коллекции с блокировкой на чтение.
        /// </summary>
        /// <param name="key">Ключ актива.</param>
        /// <param name="addValueFactory">Функция, создающая новый актив.</param>
        /// <param name="updateValueFactory">Функция, обновляющая существующий актив.</param>
        /// <returns>Обновлённый или созданный актив.</returns>
        public Asset AddOrUpdate(AssetKey key, 
            Func<AssetKey, Asset> addValueFactory,
            Func<AssetKey, Asset, Asset> updateValueFactory)
        {
            // Only a read lock: ConcurrentDictionary handles concurrent AddOrUpdate calls, while
            // Add and Clear take the write lock to exclude these calls.
            _lock.EnterReadLock();
            try
            {
                Asset? newlyAdded = default;

                // The add factory can run and then lose a race to another thread, so newlyAdded is
                // captured to check that this call's asset is the one stored.
                var value = _assetsMap.AddOrUpdate(key, (AssetKey key) =>
                {
                    newlyAdded = addValueFactory(key);
                    return newlyAdded;
                },
                updateValueFactory);

                // Only when our freshly created instance was stored is it added to the UI list;
                // updates keep the existing instance already shown there.
                if (newlyAdded != default && ReferenceEquals(newlyAdded, value))
                {
                    Executor.UseMainThread(() =>
                    {
                        _mainObservableCollection.Add(value);
                    });
                }

                // The All and Pnl aggregate rows stay even with zero balances.
                if (value.AssetName != AssetNameConst.All && value.AssetName != AssetNameConst.Pnl)
                {
                    // An asset is dropped when both balances are exactly zero, so a new asset with
                    // zero balances is added and then removed in the same call.
                    if (value.WalletBalance == 0 && value.AvailableBalance == 0)
                    {
                        // TryRemove ensures only one thread schedules the UI removal for a given
                        // asset.
                        if (_assetsMap.TryRemove(key, out var removedAsset))
                        {
                            Executor.UseMainThread(() =>
                            {
                                _mainObservableCollection.Remove(removedAsset);
                            });
                        }
                    }
                }
                // The returned asset may already have been removed from the collection by the
                // zero-balance rule.
                return value;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Добавляет элемент в коллекцию с блокировкой на запись.
        /// </summary>
        /// <param name="key">Ключ актива.</param>
        /// <param name="value">Актив.</param>
        public void Add(AssetKey key, Asset value)
        {
            _lock.EnterWriteLock();
            try
            {
                // Overwrites an existing key, but the old instance is not removed from the UI
                // list, so a duplicate key can leave two entries there.
                _assetsMap[key] = value;
                Executor.UseMainThread(() =>
                {
                    _mainObservableCollection.Add(value);
                });
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Обновляет актив, если он есть в коллекции, без блокировки.
        /// </summary>
        /// <param name="assetKey">Ключ актива.</param>
        /// <param name="updateValueFactory">Функция, обновляющая существующий актив.</param>
        public void TryUpdate(AssetKey assetKey,
            Action<Asset> updateValueFactory)
        {
            // Runs without the lock, so the update can overlap Clear or a removal; the action
            // mutates the asset in place.
            if (!_assetsMap.TryGetValue(assetKey, out var asset))
            {
                return;
            }

            updateValueFactory(asset!);
        }

        /// <summary>
        /// Удаляет из коллекции все активы указанной биржи.
        /// </summary>
        public void Clear(CommonExchangeType exchangeType)
        {
            _lock.EnterWriteLock();
            try
            {
                // Enumerating ConcurrentDictionary keys while removing is allowed; it iterates a
                // snapshot-like view without throwing.
                var keysToRemove = _assetsMap.Keys
                                             .Where(a => a.ExchangeType == exchangeType);

                foreach (var key in keysToRemove)
                {
                    _assetsMap.Remove(key, out _);
                }

                Executor.UseMainThread(() =>
                {
                    // ToList materialises the matches before RemoveRange mutates the collection it
                    // is filtering.
                    _mainObservableCollection.RemoveRange(_mainObservableCollection.Where(a => a.ExchangeType == exchangeType).ToList());
                });

            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
