/*
 * Builds time-bucketed trade clusters for the order book plot. Live trades and minute-aggregator
 * rows are grouped into columns keyed by bucket start time, and each column into rows keyed by
 * rounded price coordinate, with bid and ask volume, fill level and text kept per row and per
 * column. All mutation runs in tasks queued on a TaskProcessor and inside _lockObject, while the
 * UI thread reads the concurrent column dictionary through GetDisplayedTickClustersOnUi. Reset,
 * precision and interval changes rebuild columns from the aggregator's current and historical
 * data, while incremental calls add only new trades or a new history range. Each task checks a
 * token captured from one of two SimpleCancellation sources before starting and before publishing
 * the newest bucket start to the shared OrderBookAdapter or calling back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.DataAccessLayer.Services.ClusterServices;

namespace JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;

public class TickClusterProcessor(OrderBookAdapter config) : IDisposable {
	private readonly TaskProcessor _processor = new();
	private const int ShowLastMin = 60000;

	private readonly Lock _lockObject = new();
	/// <summary>
	/// Shared with the rest of the plot: read for interval, precision, limits and modes on every
	/// tick, and written back with LatestTradeTime and IsLatestTimeUpdated after a pass that moved
	/// the newest bucket.
	/// </summary>
	private readonly OrderBookAdapter _config = config;

	// 按列存储堆积
	private readonly ConcurrentDictionary<double, TickClusterColumn> _displayedTickClusterColumns = new();

	/// <summary>
	/// Source for rebuilds; null until the task queued by EnqueueAddMinuteAggregator runs, and null
	/// again after a reset, in which case AddMinuteTicks and AddHistoricalTicks add nothing.
	/// </summary>
	private IMinuteAggregator? _minuteAggregator;
	/// <summary>
	/// Tokens from this source guard incremental appends; rebuild, reset and dispose calls all call
	/// Next on it before queuing.
	/// </summary>
	private readonly SimpleCancellation _appendingCancellation = new();
	private readonly SimpleCancellation _resetCancellation = new();

	/// <summary>
	/// The sentinels MaxValue and MinValue mean no history range has been loaded; once set, the two
	/// fields hold the union of every range passed in, so rebuilds can reload all of it.
	/// </summary>
	private long _historyFirstTime = long.MaxValue;
	private long _historyLastTime = long.MinValue;
	/// <summary>
	/// Newest bucket start seen in the current pass, compared with LatestTradeTime to decide
	/// whether to publish.
	/// </summary>
	private long _tickMaxMs = long.MinValue;

	#region Priority tasks

	/// <summary>
	/// Queued with EnqueuePriorityTask and discards the aggregator as well as all columns, so
	/// rebuilds add nothing until a new EnqueueAddMinuteAggregator task has run; afterAction runs
	/// outside the lock.
	/// </summary>
	public void EnqueuePriorityReset(Action? afterAction = null) {
		_appendingCancellation.Next();
		_resetCancellation.Next();
		_processor.EnqueuePriorityTask(() => {
			lock (_lockObject) {
				_minuteAggregator = null;
				_tickMaxMs = long.MinValue;
				_historyLastTime = long.MinValue;
				_historyFirstTime = long.MaxValue;

				_config.LatestTradeTime = 0;
				_config.IsLatestTimeUpdated = false;

				_displayedTickClusterColumns.Clear();
			}

			afterAction?.Invoke();
		});
	}

	/// <summary>
	/// Rebuilds every column under the current settings: live minute data first, then afterAction
	/// so the newest data can be drawn early, then the whole loaded history range, then afterAction
	/// again. Any exception ends the task without the final callback.
	/// </summary>
	public void EnqueuePriorityApplyPrecision(Action afterAction) {
		var resetCancellation = _resetCancellation.Next();
		_appendingCancellation.Next();
		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				if (resetCancellation.IsCanceled) {
					return;
				}

				try {
					_displayedTickClusterColumns.Clear();
					// Starts from the published time, so only a newer bucket triggers an update.
					_tickMaxMs = _config.LatestTradeTime;
					AddMinuteTicks(resetCancellation);
					if (!resetCancellation.IsCanceled) {
						afterAction?.Invoke();
					}

					// block below won't exist until the work of the block above is completed
					if (_historyLastTime != long.MinValue && _historyFirstTime != long.MaxValue) {
						// Reloads the union of all history ranges received so far.
						AddHistoricalTicks(_historyFirstTime, _historyLastTime, resetCancellation);
					}

					if (!resetCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime) {
						_config.LatestTradeTime = _tickMaxMs;
						_config.IsLatestTimeUpdated = true;
					}
				}
				catch (Exception) {
					return;
				}
			}

			if (!resetCancellation.IsCanceled) {
				afterAction?.Invoke();
			}
		});
	}

	/// <summary>
	/// Same rebuild as the precision change, but _tickMaxMs starts at MinValue because bucket
	/// starts under the previous interval no longer line up. The time is published after live data
	/// and again after history, only if some tick was added, and afterAction runs once, after the
	/// lock is released.
	/// </summary>
	public void ApplyTimeIntervalOnUi(Action afterAction) {
		var resetCancellation = _resetCancellation.Next();
		_appendingCancellation.Next();
		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				if (resetCancellation.IsCanceled) {
					return;
				}

				try {
					_displayedTickClusterColumns.Clear();
					_tickMaxMs = long.MinValue;
					AddMinuteTicks(resetCancellation);
					if (!resetCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime && _tickMaxMs != long.MinValue) {
						_config.LatestTradeTime = _tickMaxMs;
						_config.IsLatestTimeUpdated = true;
					}

					// block below won't exist until the work of the block above is completed
					if (_historyLastTime != long.MinValue && _historyFirstTime != long.MaxValue) {
						AddHistoricalTicks(_historyFirstTime, _historyLastTime, resetCancellation);
					}

					if (!resetCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime && _tickMaxMs != long.MinValue) {
						_config.LatestTradeTime = _tickMaxMs;
						_config.IsLatestTimeUpdated = true;
					}
				}
				catch (Exception) {
					return;
				}
			}

			if (!resetCancellation.IsCanceled) {
				afterAction?.Invoke();
			}
		});
	}

	/// <summary>
	/// Reads the concurrent dictionary without taking _lockObject, so it can run while a task is
	/// adding ticks.
	/// </summary>
	public List<TickClusterColumn> GetDisplayedTickClustersOnUi((double Min, double Max) xLimits) {
		return GetDisplayedTickClustersOnUi(xLimits, _config.ClusterTimeInterval, _config.UtcTimeZoneOffset, _displayedTickClusterColumns);
	}

	#endregion

	#region Backside thread operations

	/// <summary>
	/// Adds only the new range while widening the remembered history window, so later rebuilds
	/// reload both old and new ranges. Captures the current token with Last instead of calling
	/// Next.
	/// </summary>
	public void EnqueueApplyHistoricalUpdate(long firstMinTs, long lastMinTs, Action? afterAction) {
		var appendingCancellation = _appendingCancellation.Last();

		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				if (appendingCancellation.IsCanceled) {
					return;
				}

				_tickMaxMs = _config.LatestTradeTime;
				_historyFirstTime = Math.Min(_historyFirstTime, firstMinTs);
				_historyLastTime = Math.Max(_historyLastTime, lastMinTs);

				AddHistoricalTicks(firstMinTs, lastMinTs, appendingCancellation); // adding new ticks

				if (!appendingCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime) {
					_config.LatestTradeTime = _tickMaxMs;
					_config.IsLatestTimeUpdated = true;
				}
			}

			if (!appendingCancellation.IsCanceled) {
				afterAction?.Invoke();
			}
		});
	}

	/// <summary>
	/// Adds live trades one by one into the existing columns; unlike the rebuild methods, it
	/// neither clears columns nor reads the aggregator.
	/// </summary>
	public void EnqueueApplyUpdate(List<GenericTradeResponse> tradeResponses, Action?
		afterAction) {
		var appendingCancellation = _appendingCancellation.Last();

		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				if (appendingCancellation.IsCanceled) {
					return;
				}

				_tickMaxMs = _config.LatestTradeTime;

				foreach (var tradeResponse in tradeResponses) {
					AddTick(tradeResponse);
				}

				if (!appendingCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime) {
					_config.LatestTradeTime = _tickMaxMs;
					_config.IsLatestTimeUpdated = true;
				}
			}

			if (!appendingCancellation.IsCanceled) {
				afterAction?.Invoke();
			}
		});
	}

	/// <summary>
	/// 同步数据，几乎和ApplyUpdate相同
	/// </summary>
	public void EnqueueSyncTicks(long firstMinTs, long lastMinTs, Action? afterAction) {
		// Only the appending source is advanced here, and there is no canceled check before the
		// clear. The rebuild then reads live and historical data, calling afterAction after the
		// live part and again at the end.
		var appendingCancellation = _appendingCancellation.Next();

		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				try {
					_displayedTickClusterColumns.Clear();
					_tickMaxMs = _config.LatestTradeTime;
					_historyFirstTime = Math.Min(_historyFirstTime, firstMinTs);
					_historyLastTime = Math.Max(_historyLastTime, lastMinTs);

					AddMinuteTicks(appendingCancellation);
					if (!appendingCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime) {
						_config.LatestTradeTime = _tickMaxMs;
						_config.IsLatestTimeUpdated = true;
					}

					if (!appendingCancellation.IsCanceled) {
						afterAction?.Invoke();
					}

					// block below won't exist until the work of the block above is completed
					if (_historyLastTime != long.MinValue && _historyFirstTime != long.MaxValue) {
						AddHistoricalTicks(_historyFirstTime, _historyLastTime, appendingCancellation);
					}

					if (!appendingCancellation.IsCanceled && _tickMaxMs != _config.LatestTradeTime) {
						_config.LatestTradeTime = _tickMaxMs;
						_config.IsLatestTimeUpdated = true;
					}
				}
				catch (Exception) {
					return;
				}
			}

			if (!appendingCancellation.IsCanceled) {
				afterAction?.Invoke();
			}
		});
	}

	/// <summary>
	/// ReadRangeHistoryInversed takes the end first; each returned row has its price restored with
	/// the aggregator's PriceScale in AddTick.
	/// </summary>
	private void AddHistoricalTicks(long startMs, long endMs, SimpleCancel cancellation) {
		if (_minuteAggregator == null) {
			return;
		}

		var ticks = _minuteAggregator.ReadRangeHistoryInversed(endMs, startMs, cancellation);

		foreach (var tick in ticks) {
			AddTick(tick, _minuteAggregator.PriceScale);
		}
	}

	/// <summary>
	/// Rows still being aggregated are added before the completed current rows; both feed the same
	/// columns, so volume at a price seen in both adds up.
	/// </summary>
	private void AddMinuteTicks(SimpleCancel cancellation) {
		if (_minuteAggregator == null) {
			return;
		}

		var ticksInFly = _minuteAggregator.GetCurrentOnFly(cancellation);
		foreach (var tick in ticksInFly) {
			AddTick(tick, _minuteAggregator.PriceScale);
		}

		var ticks = _minuteAggregator.ReadCurrent(cancellation);
		foreach (var tick in ticks) {
			AddTick(tick, _minuteAggregator.PriceScale);
		}
	}

	/// <summary>
	/// Queued rather than set directly, so it takes effect in order with the other tasks.
	/// </summary>
	public void EnqueueAddMinuteAggregator(IMinuteAggregator minuteAggregator) {
		_processor.EnqueueTask(() => {
			lock (_lockObject) {
				_minuteAggregator = minuteAggregator;
			}
		});
	}

	#endregion

	#region adding new ticks

	/// <summary>
	/// Buckets by flooring EventTime to ClusterTimeInterval: with an interval of 60000 and
	/// EventTime 1,234,567, the remainder is 34,567, giving a bucket start of 1,200,000 and an end
	/// of 1,260,000. _tickMaxMs tracks bucket starts, not trade times.
	/// </summary>
	private void AddTick(GenericTradeResponse tradeResponse) {
		long xTimeStart = tradeResponse.EventTime -
		                  tradeResponse.EventTime % _config.ClusterTimeInterval;
		if (xTimeStart > _tickMaxMs) _tickMaxMs = xTimeStart;

		if (!_displayedTickClusterColumns.TryGetValue(xTimeStart, out var column)) {
			// The third argument is the start shifted by UtcTimeZoneOffset.
			column = new TickClusterColumn(xTimeStart, xTimeStart + _config.ClusterTimeInterval,
				xTimeStart + _config.UtcTimeZoneOffset);

			_displayedTickClusterColumns.TryAdd(xTimeStart, column);
		}

		OrderBookUtilities.RoundPriceAndCoordinate(tradeResponse.Price, _config.Precision, out var priceTick, out var y);

		// A maker-side trade is passed as isMarketSeller true and counted on the ask side; every
		// other trade goes to the bid side.
		if (tradeResponse.IsMarketMaker) {
			AddTick(column, y, priceTick, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
				tradeResponse.Quantity, true, _config.ClusterFillLimit, _config.ClusterVisibleLimit);
		}
		else {
			AddTick(column, y, priceTick, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
				tradeResponse.Quantity, false, _config.ClusterFillLimit, _config.ClusterVisibleLimit);
		}

		// The row lookup happens after the volume is added, so the row for y exists when
		// LastTickRow is set.
		if (tradeResponse.EventTime > column.LastTickTime) {
			column.LastTickTime = tradeResponse.EventTime;
			column.YLastTick = y;
			if (column.DisplayedRows.TryGetValue(column.YLastTick, out var lastTickRow)) {
				column.LastTickRow = lastTickRow;
			}
		}

		// A FirstTickTime of 0 is treated as unset.
		if (tradeResponse.EventTime < column.FirstTickTime || column.FirstTickTime == 0) {
			column.FirstTickTime = tradeResponse.EventTime;
			column.YFirstTick = y;
		}
	}

	/// <summary>
	/// Uses the same bucketing as the trade overload, keyed by MinuteTsMs. One minute row can add
	/// to both sides, a zero AskVol or BidVol is skipped, and first and last times come from
	/// FirstTsMs and LastTsMs rather than from the minute stamp.
	/// </summary>
	private void AddTick(MinuteRow minuteRow, int priceScale) {
		long xTimeStart = minuteRow.MinuteTsMs - minuteRow.MinuteTsMs % _config.ClusterTimeInterval;
		if (xTimeStart > _tickMaxMs) _tickMaxMs = xTimeStart;

		if (!_displayedTickClusterColumns.TryGetValue(xTimeStart, out var column)) {
			column = new TickClusterColumn(xTimeStart, xTimeStart + _config.ClusterTimeInterval,
				xTimeStart + _config.UtcTimeZoneOffset);

			_displayedTickClusterColumns.TryAdd(xTimeStart, column);
		}

		OrderBookUtilities.RoundPriceAndCoordinate(
			MinuteAggregatorUtils.RestorePrice(minuteRow.Price, priceScale), 
			_config.Precision, out var priceTick, out var y);

		if (minuteRow.AskVol > 0) {
			AddTick(column, y, priceTick, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
				(decimal)minuteRow.AskVol, true, _config.ClusterFillLimit, _config.ClusterVisibleLimit);
		}

		if (minuteRow.BidVol > 0) {
			AddTick(column, y, priceTick, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
				(decimal)minuteRow.BidVol, false, _config.ClusterFillLimit, _config.ClusterVisibleLimit);
		}

		if (minuteRow.LastTsMs > column.LastTickTime) {
			column.LastTickTime = minuteRow.LastTsMs;
			column.YLastTick = y;
			if (column.DisplayedRows.TryGetValue(column.YLastTick, out var lastTickRow)) {
				column.LastTickRow = lastTickRow;
			}
		}

		if (minuteRow.FirstTsMs < column.FirstTickTime || column.FirstTickTime == 0) {
			column.FirstTickTime = minuteRow.FirstTsMs;
			column.YFirstTick = y;
		}
	}

	/// <summary>
	/// Finds or creates the row for y; if TryAdd fails because the row already exists, the stored
	/// row is used, so volume is never split across two instances.
	/// </summary>
	private static void AddTick(TickClusterColumn parentColumn, double y, decimal price,
		bool isThousandsReductionEnabled, bool isUsdDollarModeEnabled, decimal quantity, bool isMarketSeller,
		decimal fillLimit, decimal visibleLimit) {
		parentColumn.HasValue = true;

		if (!parentColumn.DisplayedRows.TryGetValue(y, out var tickRow)) {
			tickRow = new TickClusterRow(y, price);
			if (!parentColumn.DisplayedRows.TryAdd(y, tickRow)) {
				tickRow = parentColumn.DisplayedRows[y];
			}
		}

		// In dollar mode, quantity is multiplied by price before the column sums, so those sums
		// are in price terms; otherwise the column sums get the raw quantity. The row receives
		// quantity times price in both branches.
		if (isUsdDollarModeEnabled) {
			quantity *= price;
			parentColumn.SumOfAskValues += (isMarketSeller ? quantity : 0);
			parentColumn.SumOfBidValues += (isMarketSeller ? 0 : quantity);

			AdjustTickRowQuantities(tickRow, quantity, isMarketSeller, isThousandsReductionEnabled, isUsdDollarModeEnabled, fillLimit,
				visibleLimit);
		}
		else {
			parentColumn.SumOfAskValues += (isMarketSeller ? quantity : 0);
			parentColumn.SumOfBidValues += (isMarketSeller ? 0 : quantity);

			quantity *= price;
			AdjustTickRowQuantities(tickRow, quantity, isMarketSeller, isThousandsReductionEnabled, isUsdDollarModeEnabled, fillLimit,
				visibleLimit);
		}

		// MaxQuantity only grows, and only when the row just updated exceeds it.
		parentColumn.MaxQuantity = Math.Max(tickRow.Quantity, parentColumn.MaxQuantity);

		// Ties go to Bid.
		parentColumn.Type = parentColumn.SumOfBidValues >= parentColumn.SumOfAskValues
			? OrderType.Bid
			: OrderType.Ask;

		parentColumn.SumOfAllValuesText = PlotUtilities.GetQuantityText(parentColumn.SumOfBidValues + parentColumn.SumOfAskValues, isThousandsReductionEnabled, 4);

		// A negative difference goes through the negative-text helper as its absolute value; both
		// difference texts pass 2 as the last argument, while the total passes 4.
		var diff = parentColumn.SumOfBidValues - parentColumn.SumOfAskValues;
		if (diff < 0) {
			parentColumn.DifferenceOfValuesText = PlotUtilities.GetNegativeQuantityText(Math.Abs(diff), isThousandsReductionEnabled, 2);
		}
		else {
			parentColumn.DifferenceOfValuesText = PlotUtilities.GetQuantityText(diff, isThousandsReductionEnabled, 2);
		}
	}

	/// <summary>
	/// isMarketBuyer true adds to AskQuantity, matching the isMarketSeller argument the caller
	/// passes.
	/// </summary>
	private static void AdjustTickRowQuantities(
		TickClusterRow tickClusterRow,
		decimal quantity,
		bool isMarketBuyer,
		bool isThousandsReductionActive,
		bool isUsdDollarMode,
		decimal fillLimit,
		decimal visibleLimit) {
		tickClusterRow.Quantity += quantity;
		tickClusterRow.AskQuantity += (isMarketBuyer ? quantity : 0);
		tickClusterRow.BidQuantity += (isMarketBuyer ? 0 : quantity);

		tickClusterRow.Type = tickClusterRow.BidQuantity >= tickClusterRow.AskQuantity
			? OrderType.Bid
			: OrderType.Ask;

		// DeltaAbs is |bid - ask| / Quantity, floored at 0.25 and rounded to two places: bid 30
		// and ask 10 give 20/40 = 0.5; bid 11 and ask 9 give 0.1, raised to 0.25; a Quantity of 0
		// gives 0.25.
		tickClusterRow.DeltaAbs = Math.Round(Math.Max((decimal)0.25, Math.Abs(tickClusterRow.Quantity > 0
			? (tickClusterRow.BidQuantity - tickClusterRow.AskQuantity) / tickClusterRow.Quantity
			: 0.0m)), 2);

		SetTickRowValueText(tickClusterRow, isThousandsReductionActive, isUsdDollarMode, visibleLimit);

		// Fill compares the dominant side with fillLimit, rounds up to tenths and caps at 1: bid
		// 37 with limit 100 gives ceil(3.7) = 4, so 0.4; bid 250 gives 2.5, capped to 1. A limit
		// of zero or less gives 0.
		tickClusterRow.FillPercentage = fillLimit > 0
			? Math.Min(1, Math.Ceiling((tickClusterRow.Type == OrderType.Bid
				? tickClusterRow.BidQuantity
				: tickClusterRow.AskQuantity) /
			                           fillLimit * 10m) / 10)
			: 0;
		// нормализованный процент заливки клетки кластера, для АСК и БИД
	}

	private static void SetTickRowValueText(
		TickClusterRow tickClusterBaseRow,
		bool isThousandsReductionActive,
		bool isUsdDollarMode,
		decimal visibleLimit) {
		// Text is refreshed only while the row is visible; a row below visibleLimit keeps whatever
		// Text it had.
		tickClusterBaseRow.HasValue = tickClusterBaseRow.Quantity >= visibleLimit || tickClusterBaseRow.MustHaveValue;
		if (tickClusterBaseRow.HasValue) {
			tickClusterBaseRow.Text =
				PlotUtilities.GetQuantityText(tickClusterBaseRow.Quantity, isThousandsReductionActive, tickClusterBaseRow.Price,
					isUsdDollarMode);
		}
	}

	#endregion

	// Thread: UI
	private static List<TickClusterColumn> GetDisplayedTickClustersOnUi((double Min, double Max) xLimits,
		int clusterTimeInterval,
		long utcTimeZoneOffset,
		ConcurrentDictionary<double, TickClusterColumn> columns) {
		var toDisplay = new List<TickClusterColumn>();

		var yFixedLimits = new List<long>();
		// Steps through bucket starts from one interval before Min up to Max. With interval 60000,
		// Min 125000 and Max 250000, xLimitsMinAlign is 65000, and (60000 - 5000) % 60000 = 55000
		// lifts it to 120000, giving starts 120000, 180000 and 240000. The extra interval keeps
		// the column containing Min; when Min already lies on a boundary, one earlier column is
		// included too.
		var xLimitsMinAlign = (long)xLimits.Min - clusterTimeInterval;
		var xLimitsMaxAlign = (long)xLimits.Max;
		for (long alignedStart = xLimitsMinAlign +
		                         (clusterTimeInterval - xLimitsMinAlign % clusterTimeInterval) %
		                         clusterTimeInterval;
		     alignedStart <=
		     xLimitsMaxAlign; // Ensure we stop after reaching or exceeding the maximum limit
		     alignedStart += clusterTimeInterval) {
			yFixedLimits.Add(alignedStart);
		}

		foreach (var yFixed in yFixedLimits) {
			// The long starts are converted to the double keys; a gap gets a fresh empty column
			// that is returned but not stored.
			if (columns.TryGetValue(yFixed, out var value)) {
				toDisplay.Add(value);
			}
			else {
				toDisplay.Add(new TickClusterColumn(yFixed, yFixed + clusterTimeInterval,
					yFixed + utcTimeZoneOffset));
			}
		}

		return toDisplay;
	}

	/// <summary>
	/// Advances both cancellation sources, as EnqueuePriorityReset does, then stops the
	/// TaskProcessor.
	/// </summary>
	public void Dispose() {
		_appendingCancellation.Next();
		_resetCancellation.Next();
		_processor.StopProcessing();
	}
}
