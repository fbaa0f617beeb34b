/*
 * Groups a live order book, the user's orders, analytics objects, price levels, a position and a
 * funding level into dictionaries keyed by price coordinate (price divided by the adapter's
 * Precision, rounded to a whole tick), which the plot reads for the visible range. Every change
 * arrives through an Enqueue* method, which queues a closure on a TaskProcessor; each closure does
 * its work under _processingLock, while the *OnUi readers query the concurrent dictionaries
 * without taking that lock. Book entries are grouped into pooled DisplayedOrderBookEntry objects
 * in scratch dictionaries and then merged into _currentGroupedOrderBook. After each book change,
 * ResolveExtremeCoordinates writes the best bid and ask coordinates to the adapter and then
 * refreshes the position PnL, the auto-level checks and the funding level. A precision change
 * rebuilds every dictionary at the new tick size.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CryptoExchange.Net.Interfaces;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

public class OrderBookProcessor : IDisposable
{
	/// <summary>
	/// Static, so every processor instance shares this pool; GetDisplayedOrderBookRows rents one
	/// row from it for each visible coordinate.
	/// </summary>
	private static readonly OrderBookRowPool _orderBookRowPool = new OrderBookRowPool();

	/// <summary>
	/// Each Enqueue* method queues its closure here, either as a normal task or as a priority task,
	/// together with an optional afterAction.
	/// </summary>
	private readonly TaskProcessor _requestsProcessor = new TaskProcessor();
	/// <summary>
	/// Held by every queued closure while it reads or changes the fields below, so no two closures
	/// change these fields at the same time; the UI-side getters do not take it.
	/// </summary>
	private readonly object _processingLock = new object();
	private ISymbolOrderBook _symbolOrderBook;
	/// <summary>
	/// Order buckets per price coordinate, each holding one DisplayedOrder per (state, side, type,
	/// market) combination; the order handlers and ApplyPrecision replace this with a newly built
	/// dictionary.
	/// </summary>
	private ConcurrentDictionary<double, List<DisplayedOrder>> _mergedOrders = new ConcurrentDictionary<double, List<DisplayedOrder>>();
	private ConcurrentDictionary<double, List<DisplayedAnalyticsObject>> _analytics = new ConcurrentDictionary<double, List<DisplayedAnalyticsObject>>();
	/// <summary>
	/// Holds the untriggered levels together with the triggered ones merged in, one level per
	/// coordinate; _autoDisplayedLevels holds only the auto zero-PnL levels.
	/// </summary>
	private ConcurrentDictionary<double, DisplayedLevel> _displayedLevels = new ConcurrentDictionary<double, DisplayedLevel>();
	private ConcurrentDictionary<double, DisplayedLevel> _autoDisplayedLevels = new ConcurrentDictionary<double, DisplayedLevel>();

	private readonly OrderBookAdapter _orderBookAdapter;
	/// <summary>
	/// These two objects are reused on every GetDisplayedOrdersOnUi call and are rebuilt only when
	/// the set of orders outside the visible range changes.
	/// </summary>
	private readonly DisplayedCombinedOrders _displayedLimitlessBuyCombinedOrders = new DisplayedCombinedOrders();
	private readonly DisplayedCombinedOrders _displayedLimitlessSellCombinedOrders = new DisplayedCombinedOrders();
	/// <summary>
	/// Always ends with the contents of _padruniOrders appended, so both order handlers must keep
	/// the two lists in step.
	/// </summary>
	private List<Order> _orders = new List<Order>();
	private List<Order> _padruniOrders = new List<Order>();
	/// <summary>
	/// A position is displayed only when this list holds exactly one element.
	/// </summary>
	private List<Position> _positions = new List<Position>();
	private DisplayedPosition _displayedPosition;
	private List<GenericLevel> _levels = new List<GenericLevel>();
	private List<GenericLevel> _autoBuySellLevels = new List<GenericLevel>();
	private List<GenericLevel> _autoZeroPnlLevels = new List<GenericLevel>();
	private List<OrderBookMonitoredObject> _analyticsObjects = new List<OrderBookMonitoredObject>();
	private DisplayedFundingLevel _displayedFundingLevel;
	/// <summary>
	/// The live grouped book read by the UI; every value comes from the entry pool and goes back to
	/// it when its tick is removed.
	/// </summary>
	private (ConcurrentDictionary<double, DisplayedOrderBookEntry> bids, ConcurrentDictionary<double, DisplayedOrderBookEntry> asks) _currentGroupedOrderBook = (new ConcurrentDictionary<double, DisplayedOrderBookEntry>(), new ConcurrentDictionary<double, DisplayedOrderBookEntry>());
	/// <summary>
	/// ApplyPrecision takes a SimpleCancel from here and checks its IsCanceled between stages.
	/// </summary>
	private readonly SimpleCancellation _taskCounter = new SimpleCancellation();

	/// <summary>
	/// Sets only how many entries the constructor creates in advance; ReturnDisplayedOrderBookEntry
	/// pushes without checking this count.
	/// </summary>
	private const int DisplayedOrderBookEntryPoolMaxSize = 1024;
	/// <summary>
	/// A plain Stack; it is touched only from code that runs under _processingLock.
	/// </summary>
	private readonly Stack<DisplayedOrderBookEntry> _displayedOrderBookEntryPool = new Stack<DisplayedOrderBookEntry>();
	/// <summary>
	/// Scratch targets for grouping, reused from one pass to the next; after a merge some of their
	/// entries belong to the live book, so ReleaseUnusedEntries frees only the entries the book
	/// does not hold.
	/// </summary>
	private readonly Dictionary<double, DisplayedOrderBookEntry> _workingBidsDict = new Dictionary<double, DisplayedOrderBookEntry>();
	private readonly Dictionary<double, DisplayedOrderBookEntry> _workingAsksDict = new Dictionary<double, DisplayedOrderBookEntry>();

	public OrderBookProcessor(OrderBookAdapter adapter)
	{
		_orderBookAdapter = adapter;
		// Fills the pool up front; each entry gets a VolumeList with room for 8 entries, which
		// matches the fallback allocation in RentDisplayedOrderBookEntry.
		for (int i = 0; i < DisplayedOrderBookEntryPoolMaxSize; i++)
		{
			_displayedOrderBookEntryPool.Push(new DisplayedOrderBookEntry { VolumeList = new List<ISymbolOrderBookEntry>(8) });
		}
	}

	/// <summary>
	/// Resets only SumOfQuantity and IsInPool; the caller must set Price, and GetGroupedData's
	/// second loop always sets QuantityText. VolumeList is already empty because the return path
	/// clears it.
	/// </summary>
	private DisplayedOrderBookEntry RentDisplayedOrderBookEntry()
	{
		if (_displayedOrderBookEntryPool.TryPop(out var entry))
		{
			entry.SumOfQuantity = 0;
			entry.IsInPool = false;
			return entry;
		}

		return new DisplayedOrderBookEntry { VolumeList = new List<ISymbolOrderBookEntry>(8) };
	}

	private void ReturnDisplayedOrderBookEntry(DisplayedOrderBookEntry entry)
	{
		// Makes a second return of the same entry a no-op, so an entry reached through two cleanup
		// paths (the scratch dictionary and the live book, as in Reset) is pushed only once.
		if (entry.IsInPool) return;
		entry.IsInPool = true;
		entry.VolumeList.Clear();
		_displayedOrderBookEntryPool.Push(entry);
	}

	/// <summary>
	/// Returns every scratch entry except one that the live book holds as the very same object
	/// under the same key, then empties the scratch dictionary. Example: scratch {100: A, 101: B}
	/// with book {100: A, 101: C} pools B and keeps A; a null book pools everything.
	/// </summary>
	private void ReleaseUnusedEntries(Dictionary<double, DisplayedOrderBookEntry> workingDict, ConcurrentDictionary<double, DisplayedOrderBookEntry> orderBook)
	{
		foreach (var kvp in workingDict)
		{
			if (orderBook == null || !orderBook.TryGetValue(kvp.Key, out DisplayedOrderBookEntry existed) || !ReferenceEquals(existed, kvp.Value))
			{
				ReturnDisplayedOrderBookEntry(kvp.Value);
			}
		}

		workingDict.Clear();
	}

	/// <summary>
	/// Makes the live dictionary match the scratch one. Ticks missing from scratch are removed and
	/// pooled. For existing ticks the fields are copied into the object already there, so that
	/// object stays in the dictionary. New ticks take the scratch entry itself, which from then on
	/// belongs to the book.
	/// </summary>
	private void MergeDictionaries(ConcurrentDictionary<double, DisplayedOrderBookEntry> concurrentDict, Dictionary<double, DisplayedOrderBookEntry> workingDict)
	{
		// ConcurrentDictionary.Keys returns a snapshot, so removing keys inside this loop is
		// allowed.
		foreach (double key in concurrentDict.Keys)
		{
			if (!workingDict.ContainsKey(key) && concurrentDict.TryRemove(key, out DisplayedOrderBookEntry removedValue))
			{
				ReturnDisplayedOrderBookEntry(removedValue);
			}
		}

		// Copied scratch entries are not placed in the book, so the next ReleaseUnusedEntries call
		// on this scratch dictionary returns them to the pool.
		foreach (var kvp in workingDict)
		{
			if (concurrentDict.TryGetValue(kvp.Key, out DisplayedOrderBookEntry existingValue))
			{
				existingValue.SumOfQuantity = kvp.Value.SumOfQuantity;
				existingValue.Price = kvp.Value.Price;
				existingValue.QuantityText = kvp.Value.QuantityText;
				existingValue.VolumeList.Clear();
				existingValue.VolumeList.AddRange(kvp.Value.VolumeList);
			}
			else
			{
				concurrentDict.TryAdd(kvp.Key, kvp.Value);
			}
		}
	}

	/// <summary>
	/// Queued as a priority task; afterAction goes to the processor with Reset.
	/// </summary>
	public void EnqueuePriorityReset(Action afterAction = null)
	{
		_requestsProcessor.EnqueuePriorityTask(Reset, afterAction);
	}

	public void EnqueueGetMaxStringValues(Action<(string maxQuantityText, string maxPriceText)> action)
	{
		// No afterAction is queued because the local function hands its result to the caller's
		// action itself.
		_requestsProcessor.EnqueueTask(GetMaxStringValues, null);

		void GetMaxStringValues()
		{
			string maxQuantityText;
			string maxPriceText;

			lock (_processingLock)
			{
				// 1. Determine maximum bid quantity text
				DisplayedOrderBookEntry maxQuantityOrder = null;
				// Starts at the most negative decimal, so the first bid always becomes the
				// candidate, even one with zero quantity; on equal quantities the first one found
				// is kept.
				decimal maxQuantity = new decimal(-1, -1, -1, true, 0);
				foreach (KeyValuePair<double, DisplayedOrderBookEntry> pair in _currentGroupedOrderBook.bids)
				{
					DisplayedOrderBookEntry bodyEntry = pair.Value;
					if (bodyEntry.SumOfQuantity > maxQuantity)
					{
						maxQuantity = bodyEntry.SumOfQuantity;
						maxQuantityOrder = bodyEntry;
					}
				}

				// With no bids the placeholder text is used instead of a quantity.
				maxQuantityText = maxQuantityOrder?.QuantityText ?? LocalizationStrings.NRMP_TableEntry;

				// 2. Get the best bid price text
				maxPriceText = PlotUtilities.GetPriceText(OrderBookUtilities.TranslateCoordinatesToPrice(_orderBookAdapter.BestBidCoordinate, _orderBookAdapter.Precision), _orderBookAdapter.ZerosReductionEnabled, _orderBookAdapter.ZerosReductionFrom);
			}

			// Called outside the lock, so the caller's callback never runs while _processingLock
			// is held.
			action((maxQuantityText, maxPriceText));
		}
	}

	public void EnqueuePriorityApplyPrecision(Action afterAction, bool bypassQuantityTextCache = false)
	{
		// The token is taken when the call is made, not when the task runs, so its IsCanceled
		// state is available to the queued pass.
		SimpleCancel taskCancel = _taskCounter.Next();
		_requestsProcessor.EnqueuePriorityTask(ApplyPrecision, null);

		void ApplyPrecision()
		{
			lock (_processingLock)
			{
				// The token is checked again between stages; once it is canceled, the remaining
				// stages and afterAction are skipped.
				if (taskCancel.IsCanceled) return;

				// 1. Re-aggregate order buckets at the new precision
				if (_orders.Count != 0)
				{
					// Order, analytics, level and position coordinates all come from Precision, so
					// each is rebuilt from its source list.
					_mergedOrders = GetDisplayedOrders(
						_orders,
						_orderBookAdapter.Precision,
						_orderBookAdapter.Fraction,
						_orderBookAdapter.UseDollarMode);
				}

				if (_analyticsObjects.Count != 0)
				{
					_analytics = GetDisplayedAnalyticsObjects(_analyticsObjects, _orderBookAdapter.Precision, _orderBookAdapter.Fraction);
				}

				if (taskCancel.IsCanceled) return;

				// 3. Re-bucket levels and re-derive auto-level extremes
				if (_levels.Count != 0 || _autoBuySellLevels.Count != 0)
				{
					// _displayedLevels is rebuilt from the untriggered levels first.
					// FilterAndDisplayAutoBuySellLevels then recomputes the threshold coordinates
					// at the new precision, and the triggered levels are merged into the same
					// dictionary, where TimeStump settles collisions.
					_displayedLevels = GetDisplayedLevels(_levels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, null);
					FilterAndDisplayAutoBuySellLevels();
					if (_autoBuySellLevels.Count != 0)
					{
						GetDisplayedLevels(_autoBuySellLevels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _displayedLevels);
					}
				}

				if (_autoZeroPnlLevels.Count != 0)
				{
					_autoDisplayedLevels = GetDisplayedLevels(_autoZeroPnlLevels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, null);
				}

				if (taskCancel.IsCanceled) return;

				// 4. Recalculate Position line coordinates & PnL wick prices
				if (_positions.Count == 1)
				{
					// Passing the current display keeps its Max/Min wick prices, while their
					// coordinates are recalculated at the new precision.
					_displayedPosition = GetDisplayedPositions(_positions[0], _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _orderBookAdapter.UseDollarMode, _displayedPosition);
				}

				if (taskCancel.IsCanceled) return;

				// 5. Repaint the order book using the new precision
				if (_symbolOrderBook != null)
				{
					// Each side follows the same order: free what the last pass left in scratch,
					// group the full SDK snapshot, then merge it into the live dictionary. When
					// bypassQuantityTextCache is true no previous book is passed, so every
					// QuantityText is rebuilt.
					ReleaseUnusedEntries(_workingBidsDict, _currentGroupedOrderBook.bids);
					GetGroupedData(
						_symbolOrderBook.Bids,
						_workingBidsDict,
						_orderBookAdapter.Precision,
						_orderBookAdapter.Fraction,
						_orderBookAdapter.IsThousandsReductionEnabled,
						_orderBookAdapter.UseDollarMode,
						_orderBookAdapter.ContractValue,
						bypassQuantityTextCache ? null : _currentGroupedOrderBook.bids);
					MergeDictionaries(_currentGroupedOrderBook.bids, _workingBidsDict);

					ReleaseUnusedEntries(_workingAsksDict, _currentGroupedOrderBook.asks);
					GetGroupedData(
						_symbolOrderBook.Asks,
						_workingAsksDict,
						_orderBookAdapter.Precision,
						_orderBookAdapter.Fraction,
						_orderBookAdapter.IsThousandsReductionEnabled,
						_orderBookAdapter.UseDollarMode,
						_orderBookAdapter.ContractValue,
						bypassQuantityTextCache ? null : _currentGroupedOrderBook.asks);
					MergeDictionaries(_currentGroupedOrderBook.asks, _workingAsksDict);

					// Runs once both sides are merged, because the fallback path reads both
					// dictionaries.
					ResolveExtremeCoordinates();
				}

				if (taskCancel.IsCanceled) return;
				// Runs inside the lock, only when the pass finished without being canceled, and is
				// not passed to the processor.
				afterAction();
			}
		}
	}

	/// <summary>
	/// Reads the live book and the adapter's best coordinates without locking.
	/// </summary>
	public List<DisplayedOrderBookRow> GetDisplayedOrderBookRowsOnUi((double, double) yLimits)
	{
		return GetDisplayedOrderBookRows(
			yLimits,
			_orderBookAdapter.BestBidCoordinate,
			_orderBookAdapter.BestAskCoordinate,
			_orderBookAdapter.Precision,
			_orderBookAdapter.ZerosReductionEnabled,
			_orderBookAdapter.ZerosReductionFrom,
			_currentGroupedOrderBook);
	}

	public string GetDisplayedRulerOnUi(double target)
	{
		// A coordinate of 0 means that side's best price has not been set yet.
		if (_orderBookAdapter.BestBidCoordinate == 0 || _orderBookAdapter.BestAskCoordinate == 0)
		{
			return LocalizationStrings.CommonWpfPlot_TextPoorness;
		}

		// Targets at or above the best bid are measured against the best bid; targets below it are
		// measured against the best ask.
		double extreme = target >= _orderBookAdapter.BestBidCoordinate ? _orderBookAdapter.BestBidCoordinate : _orderBookAdapter.BestAskCoordinate;
		// Coordinates are prices divided by the same precision, so their ratio gives the same
		// percentage as the prices. Example: bid 1000, ask 1001, target 950 uses the ask:
		// (950-1001)/1001*100 = -5.0949…, rounded to -5.09, shown as "5.09".
		double moveRatio = Math.Abs(Math.Round((target - extreme) / extreme * 100.0, 2));
		return moveRatio.ToString(System.Globalization.CultureInfo.InvariantCulture) + LocalizationStrings.CommonWpfPlot_TextPercent;
	}

	// Absolute percentage between an arbitrary target and an extreme.
	public string GetDisplayedRulerOnUi(double target, double extreme)
	{
		// Same calculation with the extreme passed in. Example: target 990 and extreme 1000 give
		// -1, shown as "1".
		double moveRatio = Math.Abs(Math.Round((target - extreme) / extreme * 100.0, 2));
		return moveRatio.ToString(System.Globalization.CultureInfo.InvariantCulture) + LocalizationStrings.CommonWpfPlot_TextPercent;
	}

	// Sums visible order-book liquidity between the ruler entry point and its target.
	// In dollar mode the quantity is summed as is, otherwise it is divided by price.
	public string GetDisplayedRulerQuantityOnUi(double target, double extreme)
	{
		double rangeStart = Math.Min(target, extreme);
		double rangeEnd = Math.Max(target, extreme);
		decimal totalQuantity = 0;

		// Walks the range one tick at a time with both ends included.
		for (double coord = rangeStart; coord <= rangeEnd; coord++)
		{
			// Bids are counted only at or below the best bid and asks only at or above the best
			// ask, so nothing inside the spread is counted.
			bool addBid = coord <= _orderBookAdapter.BestBidCoordinate;
			bool addAsk = coord >= _orderBookAdapter.BestAskCoordinate;
			// The Price > 0 check keeps the division by price from dividing by zero.
			if (addBid && _currentGroupedOrderBook.bids.TryGetValue(coord, out DisplayedOrderBookEntry bidEntry) && bidEntry.Price > 0)
			{
				// SumOfQuantity already holds quantity times price times contract value. Example:
				// 5000 at Price 100 adds 5000 in dollar mode and 50 otherwise.
				totalQuantity += _orderBookAdapter.UseDollarMode
					? bidEntry.SumOfQuantity
					: bidEntry.SumOfQuantity / bidEntry.Price;
			}

			if (addAsk && _currentGroupedOrderBook.asks.TryGetValue(coord, out DisplayedOrderBookEntry askEntry) && askEntry.Price > 0)
			{
				totalQuantity += _orderBookAdapter.UseDollarMode
					? askEntry.SumOfQuantity
					: askEntry.SumOfQuantity / askEntry.Price;
			}
		}

		return PlotUtilities.GetQuantityText(totalQuantity, true);
	}

	// Quantity between the current best bid/ask and a target. Rows inside the spread contain no quantity.
	public string GetDisplayedRulerQuantityFromBestOnUi(double target)
	{
		// Before both best coordinates are set, the result is a zero quantity.
		if (_orderBookAdapter.BestBidCoordinate == 0 || _orderBookAdapter.BestAskCoordinate == 0)
		{
			return PlotUtilities.GetQuantityText(0m, true);
		}

		double extreme;
		// The check against the ask comes first, so when the bid and ask share a tick, a target on
		// that tick is measured from the ask.
		if (target >= _orderBookAdapter.BestAskCoordinate)
		{
			extreme = _orderBookAdapter.BestAskCoordinate;
		}
		else if (target <= _orderBookAdapter.BestBidCoordinate)
		{
			extreme = _orderBookAdapter.BestBidCoordinate;
		}
		else
		{
			return PlotUtilities.GetQuantityText(0m, true);
		}

		return GetDisplayedRulerQuantityOnUi(target, extreme);
	}

	public void EnqueueOrderBookSynchronization(ISymbolOrderBook book, Action afterAction)
	{
		// No afterAction goes to the processor; the local function calls it itself, after
		// releasing the lock.
		_requestsProcessor.EnqueueTask(InteractWithBook, null);

		void InteractWithBook()
		{
			lock (_processingLock)
			{
				// Only binds the book and resolves the extremes; the grouped dictionaries fill
				// later through a resynchronization or feed updates.
				_symbolOrderBook = book;
				ResolveExtremeCoordinates();
			}

			afterAction();
		}
	}

	public void EnqueueOrderBookResynchronization(Action afterAction)
	{
		_requestsProcessor.EnqueueTask(Resynchronize, afterAction);
	}

	/// <summary>
	/// Applies incremental bid/ask deltas to the live book; afterAction is queued with the task.
	/// </summary>
	public void EnqueueApplyOrderBookUpdate((IEnumerable<ISymbolOrderBookEntry> bids, IEnumerable<ISymbolOrderBookEntry> asks) update, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(ApplyFeed, afterAction);

		void ApplyFeed()
		{
			lock (_processingLock)
			{
				GetGroupedData(
					update.bids,
					_currentGroupedOrderBook.bids,
					_workingBidsDict,
					_orderBookAdapter.Precision,
					_orderBookAdapter.Fraction,
					_orderBookAdapter.IsThousandsReductionEnabled,
					_orderBookAdapter.UseDollarMode,
					_orderBookAdapter.ContractValue);

				GetGroupedData(
					update.asks,
					_currentGroupedOrderBook.asks,
					_workingAsksDict,
					_orderBookAdapter.Precision,
					_orderBookAdapter.Fraction,
					_orderBookAdapter.IsThousandsReductionEnabled,
					_orderBookAdapter.UseDollarMode,
					_orderBookAdapter.ContractValue);

				ResolveExtremeCoordinates();
			}
		}
	}

	/// <summary>
	/// Must run under _processingLock. Passes the SDK best prices to the resolver and uses its
	/// coordinates when the resolution reports ResolvedFromSdk. Otherwise it takes the highest bid
	/// key and the lowest ask key from the grouped dictionaries.
	/// </summary>
	private void ResolveExtremeCoordinates()
	{
		// An unbound book gives 0 for both prices, and the resolver receives those zeros.
		decimal bestBid = _symbolOrderBook?.BestBid.Price ?? 0m;
		decimal bestAsk = _symbolOrderBook?.BestAsk.Price ?? 0m;
		OrderBookExtremesResolver.Resolution resolution = OrderBookExtremesResolver.Resolve(bestBid, bestAsk, _orderBookAdapter.Precision);
		if (resolution.ResolvedFromSdk)
		{
			_orderBookAdapter.BestBidCoordinate = resolution.BestBidCoord;
			_orderBookAdapter.BestAskCoordinate = resolution.BestAskCoord;
			// Removes ticks that the new extremes mark as crossed, so stale levels from the old
			// spread are not drawn.
			PurgeCrossedLevels(resolution.BestBidCoord, resolution.BestAskCoord);
		}
		else
		{
			// Fallback: derive extremes from current dictionary state if the SDK-provided extreme is absent.
			double bidDerived = double.NegativeInfinity;
			// Only a side with at least one key writes a coordinate, so an empty side keeps the
			// adapter's previous value instead of an infinity.
			bool anyBid = false;

			foreach (KeyValuePair<double, DisplayedOrderBookEntry> pair in _currentGroupedOrderBook.bids)
			{
				if (pair.Key > bidDerived)
				{
					bidDerived = pair.Key;
				}

				anyBid = true;
			}

			if (anyBid)
			{
				_orderBookAdapter.BestBidCoordinate = bidDerived;
			}

			double askDerived = double.PositiveInfinity;
			bool anyAsk = false;

			foreach (KeyValuePair<double, DisplayedOrderBookEntry> pair in _currentGroupedOrderBook.asks)
			{
				if (pair.Key < askDerived)
				{
					askDerived = pair.Key;
				}

				anyAsk = true;
			}

			if (anyAsk)
			{
				_orderBookAdapter.BestAskCoordinate = askDerived;
			}
		}

		// These steps run on both the SDK path and the fallback path, so PnL, auto levels and
		// funding follow every change to the extremes.
		UpdatePositionPnlWickPrices();
		ValidateAutoBuySellLevels();
		GetFundingLevel(false);
	}

	private void PurgeCrossedLevels(double bestBidCoordinate, double bestAskCoordinate)
	{
		// ToList takes a copy of the keys before entries are removed; each removed entry goes back
		// to the pool.
		foreach (double bidKey in _currentGroupedOrderBook.bids.Keys.ToList())
		{
			if (!OrderBookExtremesResolver.IsCrossedBid(bidKey, bestBidCoordinate))
			{
				continue;
			}

			if (_currentGroupedOrderBook.bids.TryRemove(bidKey, out DisplayedOrderBookEntry removed))
			{
				ReturnDisplayedOrderBookEntry(removed);
			}
		}

		foreach (double askKey in _currentGroupedOrderBook.asks.Keys.ToList())
		{
			if (!OrderBookExtremesResolver.IsCrossedAsk(askKey, bestAskCoordinate))
			{
				continue;
			}

			if (_currentGroupedOrderBook.asks.TryRemove(askKey, out DisplayedOrderBookEntry removed))
			{
				ReturnDisplayedOrderBookEntry(removed);
			}
		}
	}

	private void GetGroupedData(
		IEnumerable<ISymbolOrderBookEntry> updateEntries,
		ConcurrentDictionary<double, DisplayedOrderBookEntry> orderBook,
		Dictionary<double, DisplayedOrderBookEntry> workingDict,
		decimal precision,
		int fraction,
		bool isThousandsReductionEnabled,
		bool useDollarMode,
		decimal contractValue)
	{
		// Frees the previous pass's scratch entries first, because the grouping below adds into
		// whatever the scratch dictionary still holds and would scale old sums by contract value a
		// second time.
		ReleaseUnusedEntries(workingDict, orderBook);
		// The live book is passed as the previous state, so a tick whose sum and price did not
		// change keeps its cached QuantityText.
		GetGroupedData(updateEntries, workingDict, precision, fraction, isThousandsReductionEnabled, useDollarMode, contractValue, orderBook);

		// For each updated tick, an existing entry merges the per-price volumes; it is removed and
		// pooled when its sum drops to zero. A new tick is added only when its sum is positive.
		foreach (KeyValuePair<double, DisplayedOrderBookEntry> kvp in workingDict)
		{
			if (orderBook.TryGetValue(kvp.Key, out DisplayedOrderBookEntry existingEntry))
			{
				// Saved so QuantityText is rebuilt only when the merged sum actually changed.
				decimal previousQuantity = existingEntry.SumOfQuantity;
				MergeEntryUpdate(existingEntry, kvp.Value, contractValue);
				if (existingEntry.SumOfQuantity > 0)
				{
					if (existingEntry.SumOfQuantity != previousQuantity)
					{
						existingEntry.QuantityText = PlotUtilities.GetQuantityText(existingEntry.SumOfQuantity, isThousandsReductionEnabled, existingEntry.Price, useDollarMode);
					}
				}
				else if (orderBook.TryRemove(kvp.Key, out DisplayedOrderBookEntry removedEntry))
				{
					ReturnDisplayedOrderBookEntry(removedEntry);
				}
			}
			else if (kvp.Value.SumOfQuantity > 0)
			{
				// After TryAdd the scratch entry belongs to the book; non-positive new entries
				// stay in scratch until the next release.
				orderBook.TryAdd(kvp.Key, kvp.Value);
			}
		}
	}

	private void GetGroupedData(
		IEnumerable<ISymbolOrderBookEntry> entries,
		Dictionary<double, DisplayedOrderBookEntry> groupedData,
		decimal precision,
		int fraction,
		bool isThousandsReductionEnabled,
		bool useDollarMode,
		decimal contractValue,
		ConcurrentDictionary<double, DisplayedOrderBookEntry> previous = null)
	{
		foreach (ISymbolOrderBookEntry entry in entries)
		{
			// decimal Math.Round rounds halves to even. Example with precision 0.5: price 100.3
			// gives 200.6, so coordinate 201 and Price 100.5; price 100.25 gives 200.5, which
			// rounds to 200.
			decimal roundedPrice = Math.Round(entry.Price / precision);
			double coordinate = (double)roundedPrice;
			// A single hash lookup returns a reference to the slot, adding a null slot when the
			// key is new; the dictionary must not change while this reference is in use.
			ref DisplayedOrderBookEntry groupedEntry = ref CollectionsMarshal.GetValueRefOrAddDefault(groupedData, coordinate, out bool exists);
			if (!exists)
			{
				groupedEntry = RentDisplayedOrderBookEntry();
				groupedEntry.Price = roundedPrice * precision;
			}

			groupedEntry.VolumeList.Add(entry);
			// Sums price times quantity. Example: (100.3, 2) and (100.6, 1) both fall on tick 201
			// at precision 0.5, giving 200.6 + 100.6 = 301.2.
			groupedEntry.SumOfQuantity += entry.Quantity * entry.Price;
		}

		foreach (KeyValuePair<double, DisplayedOrderBookEntry> kvp in groupedData)
		{
			DisplayedOrderBookEntry groupedEntry = kvp.Value;
			// The contract value is applied once per tick after summing, then rounded to 4 places;
			// this is why the scratch dictionary must start empty.
			groupedEntry.SumOfQuantity = Math.Round(groupedEntry.SumOfQuantity * contractValue, 4);
			// Cached text is reused only when both the sum and the price match the previous entry
			// for the same tick.
			if (previous != null
				&& previous.TryGetValue(kvp.Key, out DisplayedOrderBookEntry previousEntry)
				&& previousEntry.SumOfQuantity == groupedEntry.SumOfQuantity
				&& previousEntry.Price == groupedEntry.Price)
			{
				groupedEntry.QuantityText = previousEntry.QuantityText;
			}
			else
			{
				groupedEntry.QuantityText = PlotUtilities.GetQuantityText(groupedEntry.SumOfQuantity, isThousandsReductionEnabled, groupedEntry.Price, useDollarMode);
			}
		}
	}

	private static void MergeEntryUpdate(DisplayedOrderBookEntry existingEntry, DisplayedOrderBookEntry updateEntry, decimal contractValue)
	{
		// Within one tick, an update replaces quantities per exact price; ToDictionary throws if
		// one update lists the same price twice.
		Dictionary<decimal, decimal> updatedQuantities = updateEntry.VolumeList.ToDictionary(_ => _.Price, _ => _.Quantity);
		foreach (ISymbolOrderBookEntry volume in existingEntry.VolumeList)
		{
			if (updatedQuantities.ContainsKey(volume.Price))
			{
				// Sets Quantity on the stored entry object in place instead of replacing it.
				volume.Quantity = updatedQuantities[volume.Price];
			}
		}

		// Adds prices the tick did not have yet. Example: existing {100.1: 2, 100.2: 1} with
		// update {100.2: 0, 100.3: 4} becomes {100.1: 2, 100.3: 4} after zero quantities are
		// dropped.
		foreach (ISymbolOrderBookEntry updatedVolume in updateEntry.VolumeList)
		{
			if (existingEntry.VolumeList.All(_ => _.Price != updatedVolume.Price))
			{
				existingEntry.VolumeList.Add(updatedVolume);
			}
		}

		existingEntry.VolumeList.RemoveAll(_ => _.Quantity == 0);
		// Recomputed from every remaining volume and scaled by the contract value, the same way as
		// in GetGroupedData.
		existingEntry.SumOfQuantity = Math.Round(existingEntry.VolumeList.Sum(_ => _.Quantity * _.Price) * contractValue, 4);
	}

	private void Reset()
	{
		lock (_processingLock)
		{
			_symbolOrderBook = null;

			// Entries go back to the pool before the dictionaries are cleared, so no pooled object
			// is lost.
			foreach (DisplayedOrderBookEntry entry in _currentGroupedOrderBook.bids.Values)
			{
				ReturnDisplayedOrderBookEntry(entry);
			}

			_currentGroupedOrderBook.bids.Clear();

			foreach (DisplayedOrderBookEntry entry in _currentGroupedOrderBook.asks.Values)
			{
				ReturnDisplayedOrderBookEntry(entry);
			}

			_currentGroupedOrderBook.asks.Clear();

			// A null book frees every scratch entry; entries already returned above are skipped
			// thanks to the IsInPool guard.
			ReleaseUnusedEntries(_workingBidsDict, null);
			ReleaseUnusedEntries(_workingAsksDict, null);

			_orders.Clear();
			_padruniOrders.Clear();
			_positions.Clear();
			_mergedOrders.Clear();
			_analytics.Clear();
			_displayedPosition = null;
			_levels.Clear();
			_autoBuySellLevels.Clear();
			_displayedLevels.Clear();
			_autoDisplayedLevels.Clear();
			_displayedFundingLevel = null;
			_displayedAutoSellLevelPrice = 0;
			_displayedAutoBuyLevelPrice = 0;
		}
	}

	private void Resynchronize()
	{
		lock (_processingLock)
		{
			// With no book bound, the grouped book and the extremes stay as they are.
			if (_symbolOrderBook == null)
			{
				return;
			}

			ReleaseUnusedEntries(_workingBidsDict, _currentGroupedOrderBook.bids);
			GetGroupedData(
				_symbolOrderBook.Bids,
				_workingBidsDict,
				_orderBookAdapter.Precision,
				_orderBookAdapter.Fraction,
				_orderBookAdapter.IsThousandsReductionEnabled,
				_orderBookAdapter.UseDollarMode,
				_orderBookAdapter.ContractValue,
				_currentGroupedOrderBook.bids);
			MergeDictionaries(_currentGroupedOrderBook.bids, _workingBidsDict);

			ReleaseUnusedEntries(_workingAsksDict, _currentGroupedOrderBook.asks);
			GetGroupedData(
				_symbolOrderBook.Asks,
				_workingAsksDict,
				_orderBookAdapter.Precision,
				_orderBookAdapter.Fraction,
				_orderBookAdapter.IsThousandsReductionEnabled,
				_orderBookAdapter.UseDollarMode,
				_orderBookAdapter.ContractValue,
				_currentGroupedOrderBook.asks);
			MergeDictionaries(_currentGroupedOrderBook.asks, _workingAsksDict);

			ResolveExtremeCoordinates();
		}
	}

	private static List<DisplayedOrderBookRow> GetDisplayedOrderBookRows(
		(double upper, double lower) yLimits,
		double bestBidCoord,
		double bestAskCoord,
		decimal precision,
		bool zerosReductionEnabled,
		int zerosReductionFrom,
		(ConcurrentDictionary<double, DisplayedOrderBookEntry> bids, ConcurrentDictionary<double, DisplayedOrderBookEntry> asks) groupedOrderBook)
	{
		List<DisplayedOrderBookRow> rows = new List<DisplayedOrderBookRow>();
		// The first bound is the smaller coordinate. Example: (99.6, 102.3) yields rows 99, 100,
		// 101 and 102; if the first bound is larger, the list is empty.
		double yMinSnap = Math.Floor(yLimits.upper);
		double yMaxSnap = Math.Floor(yLimits.lower);
		for (double coordinate = yMinSnap; coordinate <= yMaxSnap; coordinate++)
		{
			decimal price = OrderBookUtilities.TranslateCoordinatesToPrice(coordinate, precision);
			DisplayedOrderBookRow row = _orderBookRowPool.Rent(coordinate, price, zerosReductionEnabled, zerosReductionFrom);
			FillRow(row, bestBidCoord, bestAskCoord, groupedOrderBook);
			rows.Add(row);
		}

		return rows;
	}

	private static void FillRow(DisplayedOrderBookRow row, double bestBidCoord, double bestAskCoord, (ConcurrentDictionary<double, DisplayedOrderBookEntry> bids, ConcurrentDictionary<double, DisplayedOrderBookEntry> asks) groupedOrderBook)
	{
		// A row at or below the best bid looks up the bids and a row at or above the best ask
		// looks up the asks; when both apply, the bid lookup runs first.
		bool isBid = row.YCoordinate <= bestBidCoord;
		bool isAsk = row.YCoordinate >= bestAskCoord;

		if (isBid && groupedOrderBook.bids.TryGetValue(row.YCoordinate, out DisplayedOrderBookEntry bidEntry))
		{
			row.HasValue = true;
			row.Quantity = bidEntry.SumOfQuantity;
			row.QuantityText = bidEntry.QuantityText;
			row.Type = OrderType.Bid;

			if (row.YCoordinate == bestBidCoord)
			{
				row.Type = OrderType.ExtremeBid;

				// Both sides on the same tick: a larger ask quantity turns the row into an overlap.
				if (bestBidCoord == bestAskCoord && groupedOrderBook.asks.TryGetValue(row.YCoordinate, out bidEntry) && row.Quantity < bidEntry.SumOfQuantity)
				{
					row.Type = OrderType.ExtremeAsk;
					row.QuantityText = bidEntry.QuantityText;
					row.Quantity = bidEntry.SumOfQuantity;
				}
			}
		}
		else if (isAsk && groupedOrderBook.asks.TryGetValue(row.YCoordinate, out DisplayedOrderBookEntry askEntry))
		{
			row.HasValue = true;
			row.Quantity = askEntry.SumOfQuantity;
			row.QuantityText = askEntry.QuantityText;
			row.Type = OrderType.Ask;

			// The equal-coordinate case is resolved in the bid branch; if the bid lookup found
			// nothing there, the row stays a plain Ask.
			if (row.YCoordinate == bestAskCoord && bestBidCoord != bestAskCoord)
			{
				row.Type = OrderType.ExtremeAsk;
			}
		}
		else
		{
			// Empty rows still get a Type because a rented row may carry values from its last use.
			row.Type = OrderType.Bid;
			row.HasValue = false;
		}
	}

	public (List<DisplayedOrder> orders, DisplayedCombinedOrders limitlessBuyOrders, DisplayedCombinedOrders limitlessSellOrders) GetDisplayedOrdersOnUi((double, double) yLimits, bool isLimitless = false)
	{
		// Buckets below the first bound go to the buy list and buckets above the second bound go
		// to the sell list; the second bound itself counts as visible here.
		List<DisplayedOrder> plotedLimitOrdersList = GetDisplayedOrders(yLimits, _mergedOrders, out List<DisplayedOrder> plotedBuyLimitlessOrdersList, out List<DisplayedOrder> plotedSellLimitlessOrdersList);

		List<DisplayedOrder> combinedViewBuyOrders = _displayedLimitlessBuyCombinedOrders.ContainedOrders;
		List<DisplayedOrder> combinedViewSellOrders = _displayedLimitlessSellCombinedOrders.ContainedOrders;
		int newBuyCount = plotedBuyLimitlessOrdersList.Count;
		int newSellCount = plotedSellLimitlessOrdersList.Count;

		// The shared combined object is rebuilt only when its contents differ from the new list,
		// compared element by element with SequenceEqual.
		if (combinedViewBuyOrders.Count != newBuyCount || !combinedViewBuyOrders.SequenceEqual(plotedBuyLimitlessOrdersList))
		{
			_displayedLimitlessBuyCombinedOrders.ContainedOrders = plotedBuyLimitlessOrdersList;
			if (newBuyCount != 0)
			{
				_displayedLimitlessBuyCombinedOrders.HasValue = true;
				_displayedLimitlessBuyCombinedOrders.Quantity = Math.Round(plotedBuyLimitlessOrdersList.Sum(_ => _.Quantity), 4);
				int realBuyOrderCount = 0;
				foreach (DisplayedOrder combinedOrder in plotedBuyLimitlessOrdersList)
				{
					// The count shown is the number of underlying orders, so one bucket of three
					// orders adds 3.
					realBuyOrderCount += combinedOrder.RealOrders?.Count ?? 0;
				}

				_displayedLimitlessBuyCombinedOrders.CountText = PlotUtilities.GetCombinedOrdersText(realBuyOrderCount);
				_displayedLimitlessBuyCombinedOrders.QuantityText = PlotUtilities.GetQuantityText(_displayedLimitlessBuyCombinedOrders.Quantity, true);
			}
			else
			{
				_displayedLimitlessBuyCombinedOrders.HasValue = false;
			}
		}

		if (combinedViewSellOrders.Count != newSellCount || !combinedViewSellOrders.SequenceEqual(plotedSellLimitlessOrdersList))
		{
			_displayedLimitlessSellCombinedOrders.ContainedOrders = plotedSellLimitlessOrdersList;
			if (newSellCount != 0)
			{
				_displayedLimitlessSellCombinedOrders.HasValue = true;
				_displayedLimitlessSellCombinedOrders.Quantity = Math.Round(plotedSellLimitlessOrdersList.Sum(_ => _.Quantity), 4);
				int realSellOrderCount = 0;
				foreach (DisplayedOrder combinedOrder in plotedSellLimitlessOrdersList)
				{
					realSellOrderCount += combinedOrder.RealOrders?.Count ?? 0;
				}

				_displayedLimitlessSellCombinedOrders.CountText = PlotUtilities.GetCombinedOrdersText(realSellOrderCount);
				_displayedLimitlessSellCombinedOrders.QuantityText = PlotUtilities.GetQuantityText(_displayedLimitlessSellCombinedOrders.Quantity, true);
			}
			else
			{
				_displayedLimitlessSellCombinedOrders.HasValue = false;
			}
		}

		// In limitless mode the off-screen orders are also drawn in the main list as well as in
		// the combined objects.
		if (isLimitless)
		{
			plotedLimitOrdersList.AddRange(plotedBuyLimitlessOrdersList);
			plotedLimitOrdersList.AddRange(plotedSellLimitlessOrdersList);
		}

		return (plotedLimitOrdersList, _displayedLimitlessBuyCombinedOrders, _displayedLimitlessSellCombinedOrders);
	}

	public List<DisplayedAnalyticsObject> GetDisplayedAnalyticsObjectsOnUi((double, double) yLimits)
	{
		return GetDisplayedOrders<DisplayedAnalyticsObject>(yLimits, _analytics);
	}

	public Dictionary<double, List<DisplayedOrder>> GetMergedDisplayedOrdersOnUi()
	{
		// Copies the outer dictionary so the caller can enumerate it while queued tasks swap
		// _mergedOrders; the lists inside are still the same objects.
		return new Dictionary<double, List<DisplayedOrder>>(_mergedOrders);
	}

	public List<DisplayedLevel> GetDisplayedLevelsOnUi((double, double) yLimits)
	{
		return GetDisplayedOrders(yLimits, _displayedLevels, _autoDisplayedLevels);
	}

	public DisplayedPosition GetDisplayedPositionsOnUi((double, double) yLimits)
	{
		// The position is returned regardless of the visible range.
		return _displayedPosition;
	}

	public DisplayedFundingLevel GetDisplayedFundingLevelOnUi((double, double) yLimits)
	{
		if (_displayedFundingLevel == null)
		{
			return null;
		}

		// Half-open range: the first bound is included and the second is not.
		if (_displayedFundingLevel.PriceCoordinate >= yLimits.Item1 && _displayedFundingLevel.PriceCoordinate < yLimits.Item2)
		{
			return _displayedFundingLevel;
		}

		return null;
	}

	public void EnqueueHandleFundingLevel(bool writeTime, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleFundingLevel, afterAction);

		void HandleFundingLevel()
		{
			lock (_processingLock)
			{
				GetFundingLevel(writeTime);
			}
		}
	}

	private void GetFundingLevel(bool writeTime)
	{
		// writeTime is passed to the adapter as is; the extremes refresh always passes false.
		_displayedFundingLevel = _orderBookAdapter.TryGetDisplayedFundingLevel(writeTime);
	}

	public void EnqueueHandleOrders(List<Order> orders, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleOrders, afterAction);

		void HandleOrders()
		{
			lock (_processingLock)
			{
				_orders.Clear();
				// An empty input leaves _orders cleared; the not-executed orders are appended
				// afterwards in both cases.
				if (orders.Any())
				{
					_orders = orders.ToList();
				}

				_orders.AddRange(_padruniOrders);

				_mergedOrders = GetDisplayedOrders(_orders, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _orderBookAdapter.UseDollarMode);
			}
		}
	}

	public void EnqueueHandleNotExecutedOrders(List<Order> orders, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleOrders, afterAction);

		void HandleOrders()
		{
			lock (_processingLock)
			{
				// Removes the previous not-executed orders from _orders before appending the new
				// ones, so each appears only once.
				foreach (Order notExecutedOrder in _padruniOrders)
				{
					_orders.Remove(notExecutedOrder);
				}

				_padruniOrders.Clear();
				if (orders.Any())
				{
					_padruniOrders = orders.ToList();
					_orders.AddRange(_padruniOrders);
				}

				_mergedOrders = GetDisplayedOrders(_orders, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _orderBookAdapter.UseDollarMode);
			}
		}
	}

	public void EnqueueHandleAnalytics(List<OrderBookMonitoredObject> analyticsObjects, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleAnalytics, afterAction);

		void HandleAnalytics()
		{
			lock (_processingLock)
			{
				_analyticsObjects.Clear();
				if (analyticsObjects.Any())
				{
					_analyticsObjects = analyticsObjects.ToList();
				}

				_analytics = GetDisplayedAnalyticsObjects(_analyticsObjects, _orderBookAdapter.Precision, _orderBookAdapter.Fraction);
			}
		}
	}

	public void EnqueueHandlePositions(List<Position> positions, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandlePositions, afterAction);

		void HandlePositions()
		{
			lock (_processingLock)
			{
				// Only a single position with a nonzero EntryPrice is displayed; any other input
				// clears the position and HasPosition.
				if (positions.Count == 1 && positions[0].EntryPrice != 0)
				{
					// When the same Position object comes back, its wick extremes are kept; a
					// different object starts its wicks at the entry price.
					bool isFirstPosition = ReferenceEquals(_positions.FirstOrDefault(), positions[0]);
					_positions.Clear();
					_positions = positions.ToList();
					_displayedPosition = isFirstPosition
						? GetDisplayedPositions(_positions[0], _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _orderBookAdapter.UseDollarMode, _displayedPosition)
						: GetDisplayedPositions(_positions[0], _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _orderBookAdapter.UseDollarMode, null);

					Position position = positions[0];
					_orderBookAdapter.PositionSide = position.RealPositionSide.ToString();
					_orderBookAdapter.PositionQuantity = PlotUtilities.CalculatePositionFiat(position);
					_orderBookAdapter.HasPosition = true;
					// Runs last so profit and wick values use the position list that was just set.
					UpdatePositionPnlWickPrices();
				}
				else
				{
					_positions.Clear();
					_orderBookAdapter.HasPosition = false;
					_displayedPosition = null;
				}
			}
		}
	}

	public void EnqueueHandleLevels(List<GenericLevel> levels, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleLevels, afterAction);

		void HandleLevels()
		{
			lock (_processingLock)
			{
				_levels.Clear();
				_autoBuySellLevels.Clear();
				_displayedLevels.Clear();

				if (levels.Count != 0)
				{
					// Untriggered levels become the manual set; triggered ones are merged into the
					// same displayed dictionary, where the newer TimeStump wins on a shared tick.
					_levels = levels.Where(_ => !_.IsTriggered).ToList();
					_autoBuySellLevels = levels.Where(_ => _.IsTriggered).ToList();
					_displayedLevels = GetDisplayedLevels(_levels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, null);
					GetDisplayedLevels(_autoBuySellLevels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, _displayedLevels);
					FilterAndDisplayAutoBuySellLevels();
				}
			}
		}
	}

	public void EnqueueHandleAutoLevels(List<GenericLevel> levels, Action afterAction)
	{
		_requestsProcessor.EnqueueTask(HandleLevels, afterAction);

		void HandleLevels()
		{
			lock (_processingLock)
			{
				_autoZeroPnlLevels.Clear();
				_autoDisplayedLevels.Clear();

				if (levels.Count != 0)
				{
					// Replaces the auto zero-PnL set entirely; an empty input leaves both
					// collections cleared.
					_autoZeroPnlLevels = levels.ToList();

					_autoDisplayedLevels = GetDisplayedLevels(_autoZeroPnlLevels, _orderBookAdapter.Precision, _orderBookAdapter.Fraction, null);
				}
			}
		}
	}

	private void UpdatePositionPnlWickPrices()
	{
		// Needs exactly one position and a bound book, because it reads the SDK's best prices.
		if (_positions.Count != 1 || _symbolOrderBook == null)
		{
			return;
		}

		(decimal bidPrice, decimal askPrice) = (_symbolOrderBook.BestBid.Price, _symbolOrderBook.BestAsk.Price);

		// Profit/PnL texts must always follow live order-book prices.
		_orderBookAdapter.PositionProfit = PlotUtilities.CalculatePositionProfit(_positions[0], (bidPrice, askPrice));
		// The wick update below additionally needs both best coordinates to be positive.
		_orderBookAdapter.PositionChange = PlotUtilities.CalculatePositionChange(_positions[0], (bidPrice, askPrice));
		if (_displayedPosition != null)
		{
			(double bidCoord, double askCoord) = (_orderBookAdapter.BestBidCoordinate, _orderBookAdapter.BestAskCoordinate);
			if (_orderBookAdapter != null && _orderBookAdapter.BestBidCoordinate > 0.0 && _orderBookAdapter.BestAskCoordinate > 0.0)
			{
				GetDisplayedPositions(
					_displayedPosition,
					_orderBookAdapter.Precision,
					(bidCoord, askCoord),
					(bidPrice, askPrice));
			}
		}
	}

	private void FilterAndDisplayAutoBuySellLevels()
	{
		if (_levels.Count == 0)
		{
			return;
		}

		// The highest Buy-side level is stored as the sell threshold and the lowest Sell-side
		// level as the buy threshold; a missing side stores 0, which ValidateAutoBuySellLevels
		// treats as absent.
		decimal? sellPrice = _levels.Where(_ => _.Side == TradingOperationType.Buy).MaxBy(_ => _.Price)?.Price;
		decimal? buyPrice = _levels.Where(_ => _.Side == TradingOperationType.Sell).MinBy(_ => _.Price)?.Price;

		_displayedAutoSellLevelPrice = sellPrice.HasValue ? OrderBookUtilities.TranslatePriceToCoordinates(sellPrice.Value, _orderBookAdapter.Precision) : 0;
		_displayedAutoBuyLevelPrice = buyPrice.HasValue ? OrderBookUtilities.TranslatePriceToCoordinates(buyPrice.Value, _orderBookAdapter.Precision) : 0;
	}

	private double _displayedAutoSellLevelPrice;
	private double _displayedAutoBuyLevelPrice;

	private void ValidateAutoBuySellLevels()
	{
		if (_levels.Count == 0 || _symbolOrderBook == null)
		{
			return;
		}

		// When the best bid reaches the sell threshold from above, the adapter is asked to check
		// its levels against the best bid price.
		if (_displayedAutoSellLevelPrice != 0 && _orderBookAdapter.BestBidCoordinate != 0 && _orderBookAdapter.BestBidCoordinate <= _displayedAutoSellLevelPrice)
		{
			_orderBookAdapter.ValidateExistingLevels(_symbolOrderBook.BestBid.Price);
		}

		// In the same way, a best ask at or above the buy threshold triggers the check with the
		// best ask price.
		if (_displayedAutoBuyLevelPrice != 0 && _orderBookAdapter.BestAskCoordinate >= _displayedAutoBuyLevelPrice)
		{
			_orderBookAdapter.ValidateExistingLevels(_symbolOrderBook.BestAsk.Price);
		}
	}

	private static void GetDisplayedPositions(
		DisplayedPosition position,
		decimal precision,
		(double bidCoord, double askCoord) extremeCoordinates,
		(decimal bidPrice, decimal askPrice) extremePrices)
	{
		// Profit is measured at the closing side: the ask for Short positions, the bid otherwise.
		position.ProfitCoordinate = position.Side == RealPositionSide.Short
			? extremeCoordinates.askCoord
			: extremeCoordinates.bidCoord;
		position.IsProfitable = position.Side == RealPositionSide.Short
			? position.ProfitCoordinate <= position.PriceCoordinate
			: position.ProfitCoordinate >= position.PriceCoordinate;

		decimal wickPrice = position.Side == RealPositionSide.Short
			? extremePrices.askPrice
			: extremePrices.bidPrice;
		// The wick range only widens. Example: a long position entered at 100 that sees bids of
		// 105 and then 98 keeps Max 105 and Min 98.
		position.MaxPnlWickPrice = Math.Max(wickPrice, position.MaxPnlWickPrice);
		position.MinPnlWickPrice = Math.Min(wickPrice, position.MinPnlWickPrice);
		position.MaxPnlWickCoordinate = OrderBookUtilities.TranslatePriceToCoordinates(
			position.MaxPnlWickPrice,
			precision);
		position.MinPnlWickCoordinate = OrderBookUtilities.TranslatePriceToCoordinates(
			position.MinPnlWickPrice,
			precision);
	}

	private static ConcurrentDictionary<double, List<DisplayedOrder>> GetDisplayedOrders(
		IEnumerable<Order> orders,
		decimal precision,
		int fraction,
		bool useDollarMode)
	{
		// Orders with Price 0 are skipped. Grouping by the full key and then by coordinate gives
		// each tick one DisplayedOrder per combination; for example, two default-state limit buys
		// on the same tick become one entry whose RealOrders holds both.
		return new ConcurrentDictionary<double, List<DisplayedOrder>>(orders
			.Where(_ => _.Price != 0)
			.GroupBy(_ => (
				Coordinate: OrderBookUtilities.RoundPriceToCoordinate(_.Price, precision),
				_.State,
				_.Side,
				_.Type,
				_.CurrencyPair.MarketType))
			.GroupBy(grouping => grouping.Key.Coordinate)
			.ToDictionary(
				grouping => grouping.Key,
				grouping => grouping.Select(subGrouping =>
					{
						// A group counts as reduce-only when any of its orders is reduce-only.
						bool reduceOnly = subGrouping.Any(subSubGrouping => subSubGrouping.ReduceOnly);
						List<Order> realOrders = subGrouping.ToList();
						decimal remainingQuantity = realOrders.Sum(subSubGrouping => subSubGrouping.RemainingQuantity);
						Order firstOrder = realOrders.FirstOrDefault();
						// Price and ExchangeType come from the first order in the group; in dollar
						// mode Quantity is the sum of remaining quantity times price, rounded to 2
						// places, otherwise remaining quantity rounded to 4.
						return new DisplayedOrder
						{
							ExchangeType = firstOrder != null ? firstOrder.CurrencyPair.ExchangeType : default,
							MarketType = subGrouping.Key.MarketType,
							PriceCoordinate = subGrouping.Key.Coordinate,
							Side = subGrouping.Key.Side,
							Type = subGrouping.Key.Type,
							State = subGrouping.Key.State,
							IsNotExecuted = subGrouping.Key.State != LocalOrderState.Default,
							ReduceOnly = reduceOnly,
							Price = firstOrder?.Price ?? 0,
							AbsoluteQuantity = Math.Abs(remainingQuantity),
							Quantity = useDollarMode
								? Math.Round(subGrouping.Sum(subSubGrouping => subSubGrouping.RemainingQuantity * subSubGrouping.Price), 2)
								: Math.Round(remainingQuantity, 4),
							RealOrders = realOrders
						};
					})
					.ToList()));
	}

	private static ConcurrentDictionary<double, List<DisplayedAnalyticsObject>> GetDisplayedAnalyticsObjects(
		IEnumerable<OrderBookMonitoredObject> analyticsObjects,
		decimal precision,
		int fraction)
	{
		// Objects are grouped per tick by type, triggered state and operation type, which is null
		// when the object has no params; their OrderQuantity values are summed, with 0 used when
		// params are missing.
		return new ConcurrentDictionary<double, List<DisplayedAnalyticsObject>>(analyticsObjects
			.GroupBy(_ => (
				Coordinate: OrderBookUtilities.RoundPriceToCoordinate(_.TargetPrice, precision),
				_.Type,
				_.IsTriggered,
				OperationType: _.MonitoredObjectParams?.OperationType))
			.GroupBy(grouping => grouping.Key.Coordinate)
			.ToDictionary(
				grouping => grouping.Key,
				grouping => grouping.Select(subGrouping =>
						new DisplayedAnalyticsObject
						{
							PriceCoordinate = subGrouping.Key.Coordinate,
							Type = subGrouping.Key.Type,
							Side = subGrouping.Key.OperationType,
							IsTriggered = subGrouping.Key.IsTriggered,
							Quantity = Math.Round(subGrouping.Sum(_ => _.MonitoredObjectParams?.OrderQuantity ?? 0), 4)
						})
					.ToList()));
	}

	private static ConcurrentDictionary<double, DisplayedLevel> GetDisplayedLevels(
		IEnumerable<GenericLevel> levels,
		decimal precision,
		int fraction,
		ConcurrentDictionary<double, DisplayedLevel> resultDictionary = null)
	{
		// With a caller-supplied dictionary, the levels are added into it and the same object is
		// returned, so callers may ignore the return value.
		if (resultDictionary == null)
		{
			resultDictionary = new ConcurrentDictionary<double, DisplayedLevel>();
		}

		foreach (GenericLevel displayedLevel in levels)
		{
			double coordinate = OrderBookUtilities.RoundPriceToCoordinate(displayedLevel.Price, precision);
			DisplayedLevel levelForComparison = new DisplayedLevel
			{
				PriceCoordinate = coordinate,
				TimeStump = displayedLevel.TimeStamp,
				DateText = displayedLevel.Type.ToString(),
				Type = displayedLevel.Type,
				IsTriggered = displayedLevel.IsTriggered
			};
			// AddOrUpdate sends any second level on the same coordinate through the collision
			// rule.
			resultDictionary.AddOrUpdate(coordinate, levelForComparison, (c, oldValue)
				=> ResolveDisplayedLevelCollision(c, oldValue, levelForComparison));
		}

		return resultDictionary;
	}

	// Resolves levels that land on the same price tick: the most recent TimeStump wins.
	private static DisplayedLevel ResolveDisplayedLevelCollision(double c, DisplayedLevel oldValue, DisplayedLevel levelForComparison)
	{
		// On equal TimeStump values the level already stored stays.
		return levelForComparison.TimeStump > oldValue.TimeStump ? levelForComparison : oldValue;
	}

	private DisplayedPosition GetDisplayedPositions(
		Position position,
		decimal precision,
		int fraction,
		bool isUsdMode,
		DisplayedPosition existedPosition = null)
	{
		// Optional break-even entry line for the trader’s own entry price.
		decimal entryPriceForLine = _orderBookAdapter.GenericConfiguration.BreakevenPositionEntryPrice
			? position.BreakEvenPrice ?? position.EntryPrice
			: position.EntryPrice;
		// The line uses the break-even price only when the configuration enables it and the
		// position has one; otherwise it uses the entry price.
		double priceCoordinate = OrderBookUtilities.RoundPriceToCoordinate(entryPriceForLine, precision);

		// In USD mode Quantity is quantity times line price rounded to 2 places, otherwise it is
		// rounded to the pair's lot precision; both are absolute values. Existing wick prices are
		// carried over and their coordinates recalculated at the current precision.
		var newPosition = new DisplayedPosition
		{
			PriceCoordinate = priceCoordinate,
			Side = position.RealPositionSide,
			Quantity = Math.Abs(isUsdMode
				? Math.Round(position.Quantity * entryPriceForLine, 2)
				: Math.Round(position.Quantity, position.CurrencyPair.LotQuantityPrecision)),
			EntryPrice = entryPriceForLine,
			AbsoluteQuantity = Math.Abs(position.Quantity),
			MaxPnlWickPrice = existedPosition?.MaxPnlWickPrice ?? entryPriceForLine,
			MinPnlWickPrice = existedPosition?.MinPnlWickPrice ?? entryPriceForLine,
			MaxPnlWickCoordinate = existedPosition != null
				? OrderBookUtilities.TranslatePriceToCoordinates(
					existedPosition.MaxPnlWickPrice,
					precision)
				: priceCoordinate,
			MinPnlWickCoordinate = existedPosition != null
				? OrderBookUtilities.TranslatePriceToCoordinates(
					existedPosition.MinPnlWickPrice,
					precision)
				: priceCoordinate
		};

		return newPosition;
	}

	private static List<TValue> GetDisplayedOrders<TValue>(
		(double upper, double lower) yLimits,
		ConcurrentDictionary<double, TValue> orders)
	{
		List<TValue> plotedOrdersList = new List<TValue>();

		foreach (KeyValuePair<double, TValue> orderPair in orders)
		{
			// Half-open range: the first bound is included, the second is not.
			if (orderPair.Key >= yLimits.upper && orderPair.Key < yLimits.lower)
			{
				plotedOrdersList.Add(orderPair.Value);
			}
		}

		return plotedOrdersList;
	}

	private static List<TValue> GetDisplayedOrders<TValue>(
		(double upper, double lower) yLimits,
		ConcurrentDictionary<double, List<TValue>> orders)
	{
		// Snapshot the zoom bounds once.
		double upper = yLimits.upper;
		double lower = yLimits.lower;
		List<TValue> plotedOrdersList = new List<TValue>();

		foreach (KeyValuePair<double, List<TValue>> orderBucket in orders)
		{
			if (orderBucket.Key >= upper && orderBucket.Key < lower)
			{
				plotedOrdersList.AddRange(orderBucket.Value);
			}
		}

		return plotedOrdersList;
	}

	private static List<TValue> GetDisplayedOrders<TValue>(
		(double upper, double lower) yLimits,
		ConcurrentDictionary<double, List<TValue>> orders,
		out List<TValue> buyLimitlessOrders,
		out List<TValue> sellLimitlessOrders)
	{
		// Snapshot zoom bounds once for the combined-order display pass.
		double upper = yLimits.upper;
		double lower = yLimits.lower;
		List<TValue> plotedOrdersList = new List<TValue>();
		buyLimitlessOrders = new List<TValue>();
		sellLimitlessOrders = new List<TValue>();

		foreach (KeyValuePair<double, List<TValue>> pricePair in orders)
		{
			// Keys below the first bound go to the buy list, keys above the second go to the sell
			// list, and everything between, both bounds included, is visible.
			if (pricePair.Key < upper)
			{
				buyLimitlessOrders.AddRange(pricePair.Value);
			}
			else if (pricePair.Key > lower)
			{
				sellLimitlessOrders.AddRange(pricePair.Value);
			}
			else
			{
				plotedOrdersList.AddRange(pricePair.Value);
			}
		}

		return plotedOrdersList;
	}

	private static List<TValue> GetDisplayedOrders<TValue>(
		(double upper, double lower) yLimits,
		ConcurrentDictionary<double, TValue> lowerOrders,
		ConcurrentDictionary<double, TValue> upperOrders)
	{
		// Visible values from the first dictionary come first, then those from the second; a
		// coordinate found in both contributes two entries.
		List<TValue> plotedOrdersList = GetDisplayedOrders(yLimits, lowerOrders);
		plotedOrdersList.AddRange(GetDisplayedOrders(yLimits, upperOrders));

		return plotedOrdersList;
	}

	public void Dispose()
	{
		// Takes a fresh token from _taskCounter and then stops the request processor.
		_taskCounter.Next();
		_requestsProcessor.StopProcessing();
	}
}
