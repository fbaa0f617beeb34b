/*
 * Keeps a shared list of automatically detected price levels for each currency pair and notifies
 * subscribed listeners when it changes. Named sources feed candidate levels through
 * SyncAutoLevels. Candidates are grouped by side and price bucket, and candidates from any source
 * that fall in the same bucket share one level, tracked by a set of (source, key) references. A
 * level leaves the pair's list only when its last reference is dropped. All reads and changes to
 * the inner lists happen under one lock, and subscribers always receive copies of the lists rather
 * than the live registry.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;

namespace JalbeDex.DataAccessLayer.SystemServices;

public class AutoLevelsService
{
	/// <summary>
	/// Guards the lists, dictionaries and sets stored inside the concurrent maps, which the
	/// ConcurrentDictionary instances do not protect themselves.
	/// </summary>
	private readonly Lock _mutex = new();
	/// <summary>
	/// Per pair, the published level list and the subscribers notified of changes to it; both inner
	/// lists are mutated only while holding _mutex.
	/// </summary>
	private readonly ConcurrentDictionary<CurrencyPair, (List<GenericLevel> Levels, List<IAutoLevelsSubscriber> Subscribers)> _levelsCoinsRegistry = new();
	/// <summary>
	/// Reverse map from each subscriber to the one pair it is currently attached to, so
	/// UnsubscribeFromUpdates needs no pair argument.
	/// </summary>
	private readonly ConcurrentDictionary<IAutoLevelsSubscriber, CurrencyPair> _subscribersRegistry = new();
	/// <summary>
	/// Per pair, one aggregated level per (side, bucket index); Refs holds every (source, candidate
	/// key) currently mapped to that bucket and works as a reference count.
	/// </summary>
	private readonly ConcurrentDictionary<CurrencyPair, Dictionary<(TradingOperationType Side, long BucketIndex), (GenericLevel Level, HashSet<(string Source, string Key)> Refs)>> _aggregatedLevelsByBucket = new();
	/// <summary>
	/// Per (pair, source), the throttle timestamp and the mapping from that source's candidate keys
	/// to their bucket and level.
	/// </summary>
	private readonly ConcurrentDictionary<(CurrencyPair Pair, string Source), AutoSourceState> _stateByPairAndSource = new();

	/// <summary>
	/// Key identifies a candidate within its source across calls; SyncAutoLevels compares keys
	/// between calls to detect additions, removals and moves.
	/// </summary>
	public readonly record struct AutoSyncCandidate(
		string Key,
		decimal Price,
		TradingOperationType Side,
		GenericLevelType Type,
		double Strength,
		DateTime TimeStamp);

	/// <summary>
	/// Copies the list under the lock so callers can enumerate it while syncs modify the registry;
	/// an unknown pair yields an empty array.
	/// </summary>
	public IReadOnlyList<GenericLevel> GetSnapshot(CurrencyPair currencyPair)
	{
		if (!_levelsCoinsRegistry.TryGetValue(currencyPair, out var registry))
			return Array.Empty<GenericLevel>();

		lock (_mutex)
			return registry.Levels.ToArray();
	}

	public async Task SubscribeToUpdates(CurrencyPair currencyPair, IAutoLevelsSubscriber subscriber)
	{
		await Executor.AvoidMainThread(() =>
		{
			lock (_mutex)
			{
				// Creates the pair entry on first use, so subscribing before any sync works and
				// sends an empty snapshot; a repeated subscription to the same pair returns
				// without resending anything.
				var (levels, subscribers) = _levelsCoinsRegistry.GetOrAdd(currencyPair, _ => (new List<GenericLevel>(), new List<IAutoLevelsSubscriber>()));
				if (subscribers.Contains(subscriber))
					return Task.CompletedTask;

				subscribers.Add(subscriber);
				// A subscriber is tracked under one pair only; subscribing to another pair points
				// it at that pair and takes it out of the old pair's subscriber list.
				if (_subscribersRegistry.TryGetValue(subscriber, out var oldPair) && !oldPair.Equals(currencyPair) && _levelsCoinsRegistry.TryGetValue(oldPair, out var oldRegistry))
					oldRegistry.Subscribers.Remove(subscriber);
				_subscribersRegistry.AddOrUpdate(subscriber, currencyPair, (_, _) => currencyPair);
				// The new subscriber receives the whole current list twice, once as the full set
				// and once as new levels, both as copies.
				RefreshAutoLevelsSnapshot(subscriber, levels, levels);
				return Task.CompletedTask;
			}
		}).ConfigureAwait(false);
	}

	public async Task UnsubscribeFromUpdates(IAutoLevelsSubscriber subscriber)
	{
		if (subscriber is null)
			return;

		await Executor.AvoidMainThread(() =>
		{
			lock (_mutex)
			{
				// A subscriber that was never registered, or was already removed, is a no-op.
				if (!_subscribersRegistry.TryGetValue(subscriber, out var pair))
					return Task.CompletedTask;

				if (_levelsCoinsRegistry.TryGetValue(pair, out var levelTuple) && levelTuple.Subscribers.Contains(subscriber))
					levelTuple.Subscribers.Remove(subscriber);

				_subscribersRegistry.TryRemove(subscriber, out _);
				return Task.CompletedTask;
			}
		}).ConfigureAwait(false);
	}

	private static void RefreshAutoLevels(IAutoLevelsSubscriber subscriber, List<GenericLevel> levels, List<GenericLevel>? newLevels = null, List<GenericLevel>? removedLevels = null, List<GenericLevel>? movedLevels = null)
	{
		subscriber.RefreshAutoLevels(levels, newLevels, removedLevels, movedLevels);
	}

	private static void RefreshAutoLevelsSnapshot(IAutoLevelsSubscriber subscriber, List<GenericLevel> levels, List<GenericLevel>? newLevels = null, List<GenericLevel>? removedLevels = null, List<GenericLevel>? movedLevels = null)
	{
		// Each list is copied so the subscriber gets a stable view that later registry mutations
		// cannot change.
		var snapshotLevels = levels.ToList();
		var snapshotNewLevels = newLevels?.ToList();
		var snapshotRemovedLevels = removedLevels?.ToList();
		var snapshotMovedLevels = movedLevels?.ToList();
		RefreshAutoLevels(subscriber, snapshotLevels, snapshotNewLevels, snapshotRemovedLevels, snapshotMovedLevels);
	}

	private static void RefreshAutoLevels(List<IAutoLevelsSubscriber> subscribers, List<GenericLevel> levels, List<GenericLevel>? newLevels = null, List<GenericLevel>? removedLevels = null, List<GenericLevel>? movedLevels = null)
	{
		// One set of copies is made per call and shared by every subscriber in the list.
		var snapshotLevels = levels.ToList();
		var snapshotNewLevels = newLevels?.ToList();
		var snapshotRemovedLevels = removedLevels?.ToList();
		var snapshotMovedLevels = movedLevels?.ToList();
		foreach (var subscriber in subscribers)
			RefreshAutoLevels(subscriber, snapshotLevels, snapshotNewLevels, snapshotRemovedLevels, snapshotMovedLevels);
	}

	public async Task ClearAutoLevels(CurrencyPair currencyPair)
	{
		await Executor.AvoidMainThread(() =>
		{
			lock (_mutex)
			{
				// An unknown pair does nothing; for a known pair, subscribers stay registered
				// after the clear.
				if (_levelsCoinsRegistry.TryGetValue(currencyPair, out var registry))
				{
					var levels = registry.Levels;
					var subscribers = registry.Subscribers;

					// Remove aggregated state for this pair entirely
					if (_aggregatedLevelsByBucket.TryGetValue(currencyPair, out var aggregated))
					{
						// erase reference counts from all levels for this pair
						aggregated.Clear();
					}

					// clear auto levels state for (pair, source)
					// We can iterate over captured keys index by filtering those that match pair
					var keys = _stateByPairAndSource.Keys.ToList();
					// Every source of this pair loses its state, including LastApplied, so the
					// next sync from any source is never throttled and re-adds all of its
					// candidates as new levels.
					foreach (var key in keys)
						if (key.Pair.Equals(currencyPair))
							_stateByPairAndSource.TryRemove(key, out _);

					// The old contents are copied before clearing so subscribers get them as
					// removed levels alongside an empty full list; nothing is sent if the pair had
					// no levels.
					var list = levels.ToList();
					levels.Clear();
					if (list.Count > 0)
						RefreshAutoLevels(subscribers, levels, removedLevels: list);
				}
				return Task.CompletedTask;
			}
		}).ConfigureAwait(false);
	}

	/// <summary>
	/// Bucket example: with bucketWidth 0.5, price 101.25 gives 202.5, which rounds away from zero
	/// to 203, while 101.2 gives 202.4, which rounds to 202.
	/// </summary>
	public async Task SyncAutoLevels(CurrencyPair currencyPair, string source, IEnumerable<AutoSyncCandidate> now, decimal bucketWidth, TimeSpan? minInterval = null, decimal moveThreshold = 0.25m)
	{
		// local function to compute a stable bucket index based on the provided bucket width
		long ComputeBucketIndex(decimal price) => (long)Math.Round(price / bucketWidth, MidpointRounding.AwayFromZero);

		await Executor.AvoidMainThread(() =>
		{
			// A null candidate set is treated as empty, which removes all of this source's levels.
			// A non-positive bucket width returns before taking the lock and changes nothing.
			var candidates = now?.ToList() ?? new List<AutoSyncCandidate>();
			if (bucketWidth <= 0)
				return Task.CompletedTask;

			lock (_mutex)
			{
				var state = GetOrCreateState(currencyPair, source);
				// Throttling is per (pair, source) and uses the local clock; a throttled call is
				// dropped, not queued, and its candidates are lost.
				if (minInterval.HasValue && DateTime.Now - state.LastApplied < minInterval.Value)
					return Task.CompletedTask;

				state.LastApplied = DateTime.Now;

				// Pair-wide aggregated registry
				var pairAggregated = _aggregatedLevelsByBucket.GetOrAdd(currencyPair, _ => new Dictionary<(TradingOperationType, long), (GenericLevel, HashSet<(string, string)>)>());
				var (levelsRegistry, subscribers) = _levelsCoinsRegistry.GetOrAdd(currencyPair, _ => (new List<GenericLevel>(), new List<IAutoLevelsSubscriber>()));

				var incoming = new Dictionary<string, (TradingOperationType Side, long BucketIndex, AutoSyncCandidate Candidate)>();
				foreach (var c in candidates)
				{
					var bucketIndex = ComputeBucketIndex(c.Price);
					// If a key repeats within one call, the last candidate wins.
					incoming[c.Key] = (c.Side, bucketIndex, c);
				}

				var toRemoveKeys = new List<string>();
				var toUpdateKeys = new List<(string Key, (TradingOperationType Side, long BucketIndex) Old, (TradingOperationType Side, long BucketIndex) New, AutoSyncCandidate Candidate)>();
				var toAdd = new List<AutoSyncCandidate>();
				var affectedLevels = new List<GenericLevel>();
				var toUpdate = new List<(GenericLevel Level, decimal NewPrice, DateTime NewTimestamp)>();
				var toMove = new List<GenericLevel>();

				// Classifies each key this source held before: if it is absent now, it is removed;
				// if its side or bucket changed, it is re-bucketed; if it is in the same bucket
				// but its price moved far enough, it is updated in place.
				foreach (var kvp in state.KeyToBucket)
				{
					var key = kvp.Key;
					var (bk, lvl) = kvp.Value;
					var oldBucketKey = (lvl.Side, bk);
					if (!incoming.TryGetValue(key, out var now2))
					{
						toRemoveKeys.Add(key);
						continue;
					}

					var newBucketKey = (now2.Side, now2.BucketIndex);
					if (now2.Side != lvl.Side || bk != now2.BucketIndex)
					{
						toUpdateKeys.Add((key, oldBucketKey, newBucketKey, now2.Candidate));
						continue;
					}

					// Example: width 0.5 and threshold 0.25 give 0.125. A level at 101.00 with a
					// candidate at 101.10 differs by 0.10 and is left alone; a candidate at 101.15
					// (still bucket 202) differs by 0.15 and is updated.
					if (Math.Abs(lvl.Price - now2.Candidate.Price) >= bucketWidth * moveThreshold)
						toUpdate.Add((lvl, now2.Candidate.Price, now2.Candidate.TimeStamp));
				}

				foreach (var inc in incoming)
				{
					if (!state.KeyToBucket.ContainsKey(inc.Key))
						toAdd.Add(inc.Value.Candidate);
				}

				// Process removals and moves: decrement references from aggregated entries and update state
				// Levels that are removed from aggregated (ref count 0) go to removedLevels
				var removedAggregatedLevels = new List<GenericLevel>();
				// Dropping a key removes only its reference; the level is taken out of the
				// registry and reported as removed once no (source, key) references its bucket.
				foreach (var key in toRemoveKeys)
				{
					var (oldBucket, lvl) = state.KeyToBucket[key];
					var lookupKey = lvl.Side; // TradingOperationType
					var bucket = (lookupKey, oldBucket);
					if (pairAggregated.TryGetValue(bucket, out var agg))
					{
						agg.Refs.Remove((source, key));
						if (agg.Refs.Count == 0)
						{
							pairAggregated.Remove(bucket);
							if (levelsRegistry.Remove(lvl))
								removedAggregatedLevels.Add(lvl);
						}
					}
					state.KeyToBucket.Remove(key);
				}

				// Re-bucketed keys release their old bucket the same way as removals, then go
				// through the addition path with their new candidate.
				foreach (var up in toUpdateKeys)
				{
					if (state.KeyToBucket.ContainsKey(up.Key))
					{
						// decrement from old bucket refs and possibly remove aggregated level
						var oldBucket = (up.Old.Side, up.Old.BucketIndex);
						if (pairAggregated.TryGetValue(oldBucket, out var agg))
						{
							agg.Refs.Remove((source, up.Key));
							if (agg.Refs.Count == 0)
							{
								pairAggregated.Remove(oldBucket);
								if (levelsRegistry.Remove(agg.Level))
									removedAggregatedLevels.Add(agg.Level);
							}
						}
						state.KeyToBucket.Remove(up.Key);
					}

					// re-add in the new bucket together with the new candidates
					toAdd.Add(up.Candidate);
				}

				// If a candidate's bucket has no level, one is created from that candidate's
				// values and reported as new. Otherwise the candidate joins the existing level,
				// keeping that level's price, type and strength, and is not reported.
				foreach (var c in toAdd)
				{
					var b = ComputeBucketIndex(c.Price);
					var newKey = (c.Side, b);
					if (!pairAggregated.TryGetValue(newKey, out var entry))
					{
						var newLevel = new GenericLevel
						{
							TimeStamp = c.TimeStamp,
							Price = c.Price,
							Side = c.Side,
							Type = c.Type,
							Strength = c.Strength,
							IsTriggered = false,
							FigureId = Guid.NewGuid()
						};

						levelsRegistry.Add(newLevel);
						var refs = new HashSet<(string, string)> { (source, c.Key) };
						pairAggregated[newKey] = (newLevel, refs);
						state.KeyToBucket[c.Key] = (b, newLevel);
						affectedLevels.Add(newLevel);
					}
					else
					{
						entry.Refs.Add((source, c.Key));
						// make sure dictionary contains updated refs
						pairAggregated[newKey] = entry;
						state.KeyToBucket[c.Key] = (b, entry.Level);
					}
				}

				if (toUpdate.Count > 0)
				{
					// The level object is shared across sources in its bucket, so an in-place
					// price change is seen by every key that references it; such levels are
					// reported as moved.
					foreach (var (level, newPrice, newTimestamp) in toUpdate)
					{
						level.Price = newPrice;
						level.TimeStamp = newTimestamp;
						level.IsTriggered = false;
						toMove.Add(level);
					}
				}

				// Publish updates/removals only when aggregated level count changes or a visible update occurs.
				if (affectedLevels.Count > 0 || removedAggregatedLevels.Count > 0 || toMove.Count > 0)
				{
					// Subscribers receive the full list plus the new, removed and moved lists; a
					// sync that only changes references sends nothing.
					RefreshAutoLevels(subscribers, levelsRegistry, affectedLevels, removedAggregatedLevels, toMove);
				}

				return Task.CompletedTask;
			}
		}).ConfigureAwait(false);
	}

	/// <summary>
	/// State for a (pair, source) is kept until ClearAutoLevels runs for that pair.
	/// </summary>
	private AutoSourceState GetOrCreateState(CurrencyPair currencyPair, string source)
		=> _stateByPairAndSource.GetOrAdd((currencyPair, source), _ => new AutoSourceState());

	private sealed class AutoSourceState
	{
		/// <summary>
		/// MinValue ensures the first sync from a source is never throttled.
		/// </summary>
		public DateTime LastApplied { get; set; } = DateTime.MinValue;
		/// <summary>
		/// Several keys can map to the same level object when they fall in the same bucket.
		/// </summary>
		public Dictionary<string, (long BucketIndex, GenericLevel Level)> KeyToBucket { get; } = new();
	}
}
