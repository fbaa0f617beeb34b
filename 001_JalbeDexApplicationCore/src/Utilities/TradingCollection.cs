namespace JalbeDex.ApplicationCore.Utilities
{
	using JalbeDex.ApplicationCore.Helpers;
	using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
	using JalbeDex.ApplicationCore.Primitives.Interfaces.Trade;
	using JalbeDex.ApplicationCore.Primitives.Models.Chart;
	using System.Collections.Concurrent;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	
	/// <summary>
	/// Items are held twice, once per currency pair and once in a flat list. Every add or remove
	/// updates both on the main thread, so bound views see matching contents.
	/// </summary>
	public class TradingCollection<TValue>
		where TValue : class, ICurrencyPairDependable
	{
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
		
		private readonly ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<TValue>> _items = new();
		private readonly EnhancedObservableCollection<TValue> _itemsNoCP = new EnhancedObservableCollection<TValue>();
		
		public HashSet<TProperty> SelectDistinct<TProperty>(Func<TValue, TProperty> selector)
		{
			rwLock.EnterReadLock();
			try
			{
				// The HashSet uses default equality for TProperty, so duplicate projections
				// collapse.
				return _itemsNoCP.Select(selector).ToHashSet()!;
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		public ReadOnlyObservableCollection<TValue> SubscribeAndGetObservableCollection(
			NotifyCollectionChangedEventHandler handler = null
		)
		{
			// Does not prevent changing the referenced array contents, so can give false promise of read-only access
			rwLock.EnterWriteLock();
			try
			{
				if (handler != null)
				{
					// Removing before adding keeps a handler from being attached twice when the
					// same caller subscribes again.
					_itemsNoCP.CollectionChanged -= handler;
					_itemsNoCP.CollectionChanged += handler;
				}
				
				return new ReadOnlyObservableCollection<TValue>(_itemsNoCP);
			}
			finally { rwLock.ExitWriteLock(); }
		}
		
		public void UnsubscribeObservableCollection(NotifyCollectionChangedEventHandler handler)
		{
			if (handler is null)
				return;
			
			rwLock.EnterReadLock();
			try
			{
				// The read lock is enough here because only the event's invocation list changes,
				// not the dictionary or the items.
				_itemsNoCP.CollectionChanged -= handler;
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		public ReadOnlyObservableCollection<TValue> SubscribeAndGetObservableCollectionForKey(
			CurrencyPair cp,
			NotifyCollectionChangedEventHandler handler = null
		)
		{
			// Does not prevent changing the referenced array contents, so can give false promise of read-only access
			rwLock.EnterWriteLock();
			try
			{
				// Subscribing to a pair with no items creates an empty list for it, so later adds
				// for that pair reach this handler.
				var internalCP = _items.GetOrAdd(cp, _ => new EnhancedObservableCollection<TValue>());
				if (handler != null)
				{
					internalCP.CollectionChanged -= handler;
					internalCP.CollectionChanged += handler;
				}
				
				return new ReadOnlyObservableCollection<TValue>(internalCP);
			}
			finally { rwLock.ExitWriteLock(); }
		}
		
		public void UnsubscribeObservableCollectionForKey(CurrencyPair cp, NotifyCollectionChangedEventHandler handler)
		{
			if (handler is null)
				return;
			
			rwLock.EnterReadLock();
			try
			{
				if (_items.TryGetValue(cp, out var itemsForSymbol))
				{
					itemsForSymbol.CollectionChanged -= handler;
				}
			}
			finally { rwLock.ExitReadLock(); }
		}

		public void RefreshCollection(CurrencyPair cp)
		{
			rwLock.EnterReadLock();
			try
			{
				if (_items.TryGetValue(cp, out var itemsForSymbol))
				{
					// Refresh runs on the main thread because the collection raises change events
					// to bound views.
					Executor.UseMainThread(() => itemsForSymbol.Refresh());
				}
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Gets count of all items.
		/// </summary>
		/// <returns> The count</returns>
		public int Count()
		{
			rwLock.EnterReadLock();
			try
			{
				return _itemsNoCP.Count;
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Gets the key enumeration of the collection, thread-safe.
		/// </summary>
		/// <param name="predicate"> A function to test keys for a condition.</param>
		/// <returns> <see cref="List{T}"/> of keys</returns>
		public List<CurrencyPair> GetCurrencyPairs(Func<KeyValuePair<CurrencyPair, EnhancedObservableCollection<TValue>>, bool> predicate)
		{
			rwLock.EnterReadLock();
			try
			{
				return _items.Where(predicate).Select(x => x.Key).ToList();
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		public List<TValue> GetItems(Func<TValue, bool> predicate)
		{
			rwLock.EnterReadLock();
			try
			{
				return _itemsNoCP.Where(predicate).ToList();
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Query items for currency pair with a predicate
		/// </summary>
		/// <param name="cp"></param>
		/// <param name="predicate">A function to test each element for a condition.</param>
		/// <returns></returns>
		public List<TValue> GetItems(CurrencyPair cp, Func<TValue, bool> predicate)
		{
			rwLock.EnterReadLock();
			try
			{
				// A pair not yet known gets an empty list inserted while only the read lock is
				// held. The dictionary's own concurrency keeps that insert consistent.
				return _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>()).Where(predicate).ToList();
			}
			finally { rwLock.ExitReadLock(); }
		}

		public bool Contains(TValue item)
		{
			rwLock.EnterReadLock();
			try
			{
				return _items.GetOrAdd(item.CurrencyPair, new EnhancedObservableCollection<TValue>()).Contains(item);
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Gets ALL items for currency pair, returns copy of <see cref="List{T}"/>
		/// </summary>
		/// <param name="cp"></param>
		/// <returns></returns>
		public List<TValue> GetItems(CurrencyPair cp)
		{
			rwLock.EnterReadLock();
			try
			{
				return _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>()).ToList();
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Provide full linq access to <typeparamref name="TValue"/> for queries, use at own risk as its in a read lock
		/// </summary>
		/// <returns></returns>
		public TResult LinqWithReadLock<TResult>(CurrencyPair cp, Func<IEnumerable<TValue>, TResult> func)
		{
			rwLock.EnterReadLock();
			try
			{
				var itemsInternal = _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>());
				// func runs while the read lock is held, so any writer waits until it returns. It
				// must not call a method that takes the write lock.
				return func(itemsInternal);
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Return first element for a specific currency pair that matches the predicate
		/// </summary>
		/// <param name="cp"></param>
		/// <param name="predicate"></param>
		/// <returns></returns>
		public TValue GetFirst(CurrencyPair cp, Func<TValue, bool> predicate)
		{
			rwLock.EnterReadLock();
			try
			{
				// An unknown pair returns default without adding an entry, unlike GetItems.
				return _items.TryGetValue(cp, out var itemsForSymbol) ? itemsForSymbol.FirstOrDefault(predicate) : default;
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Return first element for a specific currency pair
		/// </summary>
		public TValue GetFirst(CurrencyPair cp)
		{
			rwLock.EnterReadLock();
			try
			{
				return _items.TryGetValue(cp, out var itemsForSymbol) ? itemsForSymbol.FirstOrDefault() : default;
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		/// <summary>
		/// Adds value
		/// </summary>
		/// <param name="value"></param>
		public void AddItem(TValue value)
		{
			rwLock.EnterWriteLock();
			try
			{
				var itemsForSymbol = _items.GetOrAdd(value.CurrencyPair, new EnhancedObservableCollection<TValue>());
				// The lock covers only scheduling. If UseMainThread queues rather than runs the
				// action, the add can land after the lock is released.
				Executor.UseMainThread(() =>
				{
					itemsForSymbol.Add(value);
					_itemsNoCP.Add(value);
				});
			}
			finally { rwLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Removes value
		/// </summary>
		/// <param name="value"></param>
		public void RemoveItem(TValue value)
		{
			rwLock.EnterWriteLock();
			try
			{
				var itemsForSymbol = _items.GetOrAdd(value.CurrencyPair, new EnhancedObservableCollection<TValue>());
				
				Executor.UseMainThread(() =>
				{
					itemsForSymbol.Remove(value);
					_itemsNoCP.Remove(value);
				});
			}
			finally { rwLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Removes first element for a specific currency pair that matches the predicate
		/// </summary>
		/// <param name="cp"> The symbol</param>
		/// <param name="predicate"> The predicate</param>
		public void RemoveFirst(CurrencyPair cp, Func<TValue, bool> predicate)
		{
			rwLock.EnterWriteLock();
			try
			{
				var itemsForSymbol = _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>());
				
				var item = itemsForSymbol.FirstOrDefault(predicate);
				if (item is null)
					return;
				
				Executor.UseMainThread(() =>
				{
					itemsForSymbol.Remove(item);
					_itemsNoCP.Remove(item);
				});
			}
			finally { rwLock.ExitWriteLock(); }
		}
		
		/// <summary>
		/// Adds range of values
		/// </summary>
		/// <param name="values"></param>
		public void AddRange(IList<TValue> values)
		{
			// All values are filed under the pair of the first value, so a mixed-pair batch must
			// be split by the caller.
			if (values.Count == 0) return;
			
			CurrencyPair cp = values[0].CurrencyPair;
			
			rwLock.EnterWriteLock();
			try
			{
				var itemsForSymbol = _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>());
				
				Executor.UseMainThread(() =>
				{
					// A Reset notification is raised, so listeners must reload the whole view
					// instead of applying a delta.
					itemsForSymbol.AddRange(values, NotifyCollectionChangedAction.Reset);
					_itemsNoCP.AddRange(values, NotifyCollectionChangedAction.Reset);
				});
			}
			finally { rwLock.ExitWriteLock(); }
		}

		/// <summary>
		/// Removes range of values
		/// </summary>
		/// <param name="values"></param>
		public void RemoveRange(IList<TValue> values)
		{
			if (values.Count == 0) return;

			CurrencyPair cp = values[0].CurrencyPair;
			
			rwLock.EnterWriteLock();
			try
			{
				var itemsForSymbol = _items.GetOrAdd(cp, new EnhancedObservableCollection<TValue>());

				Executor.UseMainThread(() =>
				{
					itemsForSymbol.RemoveRange(values);
					_itemsNoCP.RemoveRange(values);
				});
			}
			finally { rwLock.ExitWriteLock(); }
		}
		
		public void UpdateItem(TValue value)
		{
			rwLock.EnterReadLock();
			try
			{
				// UpdateItem runs under a read lock because it changes an existing item, not
				// membership.
				var itemsForSymbol = _items.GetOrAdd(value.CurrencyPair, new EnhancedObservableCollection<TValue>());
				Executor.UseMainThread(() =>
				{
					itemsForSymbol.UpdateItem(value);
					_itemsNoCP.UpdateItem(value);
				});
			}
			finally { rwLock.ExitReadLock(); }
		}
		
		public void Clear(CommonExchangeType exchangeType)
		{
			rwLock.EnterWriteLock();
			try
			{
				// Lists for the exchange are emptied but their keys stay, so existing
				// subscriptions keep working.
				foreach (var key in _items.Keys.Where(x => x.ExchangeType == exchangeType))
				{
					if (_items.TryGetValue(key, out var items))
					{
						Executor.UseMainThread(() => items.Clear());
					}
				}
				
				// The flat-list items are collected into a list before scheduling, so removal does
				// not enumerate the collection it is changing.
				var feedItemsToRemove = _itemsNoCP
					.Where(x => x.CurrencyPair.ExchangeType == exchangeType)
					.ToList();
				Executor.UseMainThread(() => _itemsNoCP.RemoveRange(feedItemsToRemove));
			}
			finally { rwLock.ExitWriteLock(); }
		}
	}
}
