/*
 * Aggregates incoming trades into tick stacks keyed by time bucket for display. Every change runs
 * on a TaskProcessor queue under _dataLock: updates append raw trades to a bounded history and
 * merge only the new batch into _outputTicks. Precision changes rebuild the stacks from that
 * history, and reset clears everything. The UI reads _outputTicks without the lock, from a key
 * snapshot ordered newest first.
 */
using System.Collections.Concurrent;
using JalbeDex.ApplicationCore.Primitives.Responses;
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;

namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

using ApplicationCore.Primitives.Enums.OrderBook;

public class TradeTicksProcessor : IDisposable
{
	private readonly TaskProcessor _taskProcessor;
	private readonly OrderBookAdapter _config;

	private readonly Lock _dataLock = new();
	/// <summary>
	/// Raw trade history is kept here so that ApplyPrecisionInternal can replay it with new
	/// settings.
	/// </summary>
	private List<GenericTradeResponse> _vendorTrades = new();
	private readonly ConcurrentDictionary<long, TradeTicksStack> _outputTicks = new();

	/// <summary>
	/// This is a per-trade sequence number packed into the low 16 bits of keys when grouping is
	/// off. The mask is 65535.
	/// </summary>
	private long _counter;
	private const int TickSeparatorLowPartShift = 16;
	private const long TickSeparatorLowPartMask = (1 << TickSeparatorLowPartShift) - 1;

	public TradeTicksProcessor(OrderBookAdapter config)
	{
		_config = config;
		_taskProcessor = new TaskProcessor();
	}

	public void EnqueuePriorityReset(Action? refreshAction = null)
	{
		_taskProcessor.EnqueuePriorityTask(ResetInternal, refreshAction);
	}

	public void EnqueuePriorityApplyPrecision(Action refreshAction)
	{
		_taskProcessor.EnqueuePriorityTask(ApplyPrecisionInternal, refreshAction);
	}

	/// <summary>
	/// This list is static, so all instances share it, and each call overwrites the list returned
	/// before.
	/// </summary>
	private static List<TradeTicksStack> _reusableList = new();

	public List<TradeTicksStack> GetDisplayedTradeTicksOnUi()
	{
		return IteratorUiTrades(_outputTicks);
	}

	public void EnqueueApplyUpdate(List<GenericTradeResponse> tradeResponses, Action refreshAction)
	{
		_taskProcessor.EnqueueTask(() =>
		{
			using (_dataLock.EnterScope())
			{
				_vendorTrades.AddRange(tradeResponses);
				// At 500 or more trades, only the newest quarter is kept. For example, 600 trades
				// gives removeCount 450 and leaves 150.
				if (_vendorTrades.Count >= 500)
				{
					int removeCount = _vendorTrades.Count - (_vendorTrades.Count / 4);
					_vendorTrades = _vendorTrades.Skip(removeCount).ToList();
				}
				// Only the new batch is merged, because earlier trades are already in
				// _outputTicks.
				AddTrades(tradeResponses, _config.Precision, _config.Fraction, _config.TickTimeInterval,
					_config.VisibleTickVolume, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
					_config.UseTickSumDelta, _outputTicks, ref _counter);
			}
		}, refreshAction);
	}

	private static void AddTrades(List<GenericTradeResponse> trades, decimal precision, int fraction,
		int interval, decimal limitedVolume, bool useThousandsReduction,
		bool useDollarMode, bool useTickSumDelta, ConcurrentDictionary<long, TradeTicksStack> workingTicks, ref long counter)
	{
		bool isNoGrouping = interval == 0;
		foreach (var trade in trades)
		{
			// The event time is floored to its bucket, so interval 1000 maps 12345 to 12000.
			long processingTicks = interval > 0
				? trade.EventTime / interval * interval
				: trade.EventTime;
			var yCoordinate = OrderBookUtilities.RoundPriceToCoordinate(trade.Price, precision);

			// Volume is measured in quote terms, as quantity times price.
			decimal volumeFormatted = trade.Quantity * trade.Price;

			// With no grouping, each trade gets its own key ordered by time, then by sequence. For
			// example, time 5 with counter 3 gives (5<<16)|3 = 327683.
			long key = isNoGrouping
				? (processingTicks << TickSeparatorLowPartShift) |
				  (Interlocked.Increment(ref counter) & TickSeparatorLowPartMask)
				: processingTicks;

			if (workingTicks.TryGetValue(key, out var processStatus))
			{
				processStatus.AddTick(yCoordinate, trade.Price, volumeFormatted, limitedVolume,
					trade.IsMarketMaker, useTickSumDelta);
			}
			else
			{
				processStatus = new TradeTicksStack(yCoordinate, trade.Price, volumeFormatted, limitedVolume,
					trade.IsMarketMaker);
				workingTicks.TryAdd(key, processStatus);
			}

			// Text is refreshed only while the newest tick meets the visible-volume threshold.
			if (processStatus.LastTick.HasValue)
			{
				processStatus.LastTick.Text = PlotUtilities.GetQuantityText(processStatus.LastTick.Quantity,
					useThousandsReduction, processStatus.LastTick.Price, useDollarMode);
			}
		}

		// From 300 keys upward, the 100 smallest (oldest) keys are dropped and the rest are
		// re-added.
		if (workingTicks.Count < 300) return;

		var keys = workingTicks.Keys.OrderBy(k => k).ToList();
		var newDictionary = new ConcurrentDictionary<long, TradeTicksStack>();
		foreach (long key in keys.Skip(100))
		{
			newDictionary[key] = workingTicks[key];
		}

		workingTicks.Clear();
		foreach (var kvp in newDictionary)
		{
			workingTicks.TryAdd(kvp.Key, kvp.Value);
		}
	}

	private static List<TradeTicksStack> IteratorUiTrades(ConcurrentDictionary<long, TradeTicksStack> outputTicks)
	{
		_reusableList.Clear();

		var keysSnapshot = outputTicks.Keys.ToList();

		// Keys are taken as a snapshot and ordered newest first. TryGetValue skips any key removed
		// after the snapshot.
		foreach (var key in keysSnapshot.OrderByDescending(x => x))
		{
			if (outputTicks.TryGetValue(key, out var tickStack))
			{
				_reusableList.Add(tickStack);
			}
		}

		return _reusableList;
	}

	public void Dispose()
	{
		_taskProcessor.StopProcessing();
	}

	private void ResetInternal()
	{
		using (_dataLock.EnterScope())
		{
			_outputTicks.Clear();
			_vendorTrades.Clear();
			_counter = 0;
		}
	}

	/// <summary>
	/// The counter is reset before replay, so rebuilt keys restart their sequence. Only the trades
	/// still in the trimmed history come back.
	/// </summary>
	private void ApplyPrecisionInternal()
	{
		using (_dataLock.EnterScope())
		{
			_outputTicks.Clear();
			_counter = 0;
			AddTrades(_vendorTrades, _config.Precision, _config.Fraction, _config.TickTimeInterval,
				_config.VisibleTickVolume, _config.IsThousandsReductionEnabled, _config.UseDollarMode,
				_config.UseTickSumDelta, _outputTicks, ref _counter);
		}
	}
}
