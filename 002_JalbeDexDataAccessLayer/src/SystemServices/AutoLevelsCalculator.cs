/*
 * Finds support and resistance price zones in a candle series and returns them as descriptors,
 * best score first. Compute derives a relative tolerance from typical candle ranges.
 * DetectStructuralClusters then finds swing highs and lows, groups them into price buckets, keeps
 * touches with a large enough ATR-scaled reaction, scores the zones and drops near-duplicates.
 * Compute then removes zones that are weak, broken more than once, short of touches, or reclaimed
 * or rejected by later bars. Series under 50 candles yield no levels, and cancellation yields an
 * empty list.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.SystemServices;

/// <summary>
/// Detects support/resistance zones using a structural swing + volume cluster + ATR significance + persistence model.
/// </summary>
public sealed class AutoLevelsCalculator
{
	private const int StructureLookbackBars = 3;
	private const int StructureLookaheadBars = 3;
	private const int ZoneSpacingBars = 1;
	private const int ZoneMergeBars = 1;
	private const double FreshCreatedReclaimTolerancePct = 0.3;
	private const double FreshVolumeTolerancePct = 0.3;
	private const int MaxZonesPerSide = 20;
	private const int MaxOutputLevels = 468;
	private const int MaxCreatedZonesCount = 1;
	private const double RelativeVolumeSensitivity = 1.6;
	private const double SignificantSweepWickBodyRatio = 0.5;
	private const double StrongSweepWickAtrMultiple = 1.0;
	private const int EvidenceBars = 300;
	private const double MinimumZoneScore = 0.58;

	/// <summary>
	/// Resistance zones map to Sell and support zones to Buy. Touch times are only marked as UTC,
	/// not converted, and minTouches below 1 is raised to 1.
	/// </summary>
	public IReadOnlyList<AutoLevelDescriptor> Compute(IReadOnlyList<VolumedOHLC> candles, int minTouches = 2, CancellationToken cancellationToken = default)
	{
		if (candles == null || candles.Count < 50)
		{
			return Array.Empty<AutoLevelDescriptor>();
		}

		minTouches = Math.Max(1, minTouches);
		var sideTolerance = BuildSideTolerance(candles);
		var structuralZones = DetectStructuralClusters(candles, sideTolerance, minTouches, cancellationToken);
		if (structuralZones.Count == 0)
		{
			return Array.Empty<AutoLevelDescriptor>();
		}

		var reclaimTolerance = BuildReclaimTolerance(candles, sideTolerance);
		var filteredZones = new List<CandidateZone>(structuralZones.Count);
		foreach (var zone in structuralZones)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return Array.Empty<AutoLevelDescriptor>();
			}

			// CreationIndex carries the break count set during clustering, so more than one break
			// rejects the zone here.
			if (zone.Score < MinimumZoneScore ||
								zone.CreationIndex > 1 ||
								zone.TouchCount < minTouches ||
				CreatedInsideRange(zone, candles, reclaimTolerance))
			{
				continue;
			}

			filteredZones.Add(zone);
		}

		return filteredZones
			.OrderByDescending(zone => zone.Score)
			.Select(zone => new AutoLevelDescriptor(
				(decimal)zone.Price,
				zone.Side == CandidateSide.Resistance ? TradingOperationType.Sell : TradingOperationType.Buy,
				zone.TouchCount,
				zone.Score,
				DateTime.SpecifyKind(zone.FirstTouchTime, DateTimeKind.Utc),
				DateTime.SpecifyKind(zone.LastTouchTime, DateTimeKind.Utc),
				zone.CreationIndex,
				zone.Volume))
			.ToList();
	}

	private static List<CandidateZone> DetectStructuralClusters(
		IReadOnlyList<VolumedOHLC> candles,
		double sideTolerance,
		int minTouches,
		CancellationToken cancellationToken)
	{
		var n = candles.Count;
		if (n < 50)
		{
			return new List<CandidateZone>();
		}

		var atr = CalculateAtr(candles, 14);
		var averageClose = candles.Average(candle => candle.Close);
		// Absolute tolerance: with mean close 100 and sideTolerance 0.001 the first term is 0.1,
		// and with ATR 0.5 the second is 0.15, so 0.15 is used. ATR is at least 1e-12 here, so the
		// value is never zero.
		var priceTolerance = Math.Max(averageClose * sideTolerance, atr * 0.3);
		var volumes = new double[n];
		for (var i = 0; i < n; i++)
		{
			volumes[i] = candles[i].Volume;
		}

		var averageVolumes = SimpleMovingAverage(volumes, 20);
		var candidates = DetectSwingCandidates(candles, StructureLookbackBars, StructureLookaheadBars)
			.OrderBy(candidate => candidate.BarIndex)
			.ToList();

		var upperCandidates = candidates.Where(candidate => candidate.IsUpper).OrderBy(candidate => candidate.BarIndex).ToList();
		var lowerCandidates = candidates.Where(candidate => !candidate.IsUpper).OrderBy(candidate => candidate.BarIndex).ToList();

		var upperBuckets = new Dictionary<long, StructureClusterBucket>();
		var lowerBuckets = new Dictionary<long, StructureClusterBucket>();
		foreach (var candidate in candidates)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return new List<CandidateZone>();
			}

			// Prices that round to the same multiple of the tolerance share a bucket. With
			// tolerance 0.15, a price of 100.07 gives 667.13, so key 667.
			var key = (long)Math.Round(candidate.Price / priceTolerance);
			var buckets = candidate.IsUpper ? upperBuckets : lowerBuckets;
			if (!buckets.TryGetValue(key, out var bucket))
			{
				bucket = new StructureClusterBucket
				{
					IsUpper = candidate.IsUpper,
					Price = candidate.Price,
					FirstTouchTime = candles[candidate.BarIndex].DateTime,
					LastTouchTime = candles[candidate.BarIndex].DateTime,
					Touches = new List<int> { candidate.BarIndex },
					Volume = candles[candidate.BarIndex].Volume
				};
			}
			else
			{
				// Upper buckets keep their highest member price and lower buckets their lowest.
				// LastTouchTime follows bar order because candidates were sorted by BarIndex.
				bucket.Price = candidate.IsUpper ? Math.Max(bucket.Price, candidate.Price) : Math.Min(bucket.Price, candidate.Price);
				bucket.LastTouchTime = candles[candidate.BarIndex].DateTime;
				bucket.Touches.Add(candidate.BarIndex);
				bucket.Volume += candles[candidate.BarIndex].Volume;
			}

			// The bucket is a struct, so the modified copy must be stored back or the updates are
			// lost.
			buckets[key] = bucket;
		}

		var results = new List<CandidateZone>();
		AddClusterZones(upperBuckets, true);
		AddClusterZones(lowerBuckets, false);

		if (results.Count == 0)
		{
			return new List<CandidateZone>();
		}

		results = results.OrderByDescending(zone => zone.Score).ToList();

		var selected = new List<CandidateZone>();
		foreach (var zone in results)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return new List<CandidateZone>();
			}

			// Greedy de-duplication in descending score order: a zone is skipped when it lies
			// within the relative tolerance of the larger price, or within 0.6 of the absolute
			// tolerance, of an already kept zone.
			if (selected.Any(existing =>
				Math.Abs(existing.Price - zone.Price) <= Math.Max(existing.Price, zone.Price) * sideTolerance ||
				Math.Abs(existing.Price - zone.Price) <= priceTolerance * 0.6))
			{
				continue;
			}

			selected.Add(zone);
			if (selected.Count >= MaxOutputLevels)
			{
				break;
			}
		}

		return selected;

		// Appends scored zones to the enclosing results list, using the candidate lists and
		// tolerances captured from the outer method.
		void AddClusterZones(Dictionary<long, StructureClusterBucket> buckets, bool isUpper)
		{
			foreach (var pair in buckets)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				var bucket = pair.Value;
				var price = bucket.Price;
				// Latest same-side swing that went beyond the bucket price by more than the
				// tolerance. Touches at or before it are ignored, so only touches after the last
				// break count.
				var lastBreakIndex = -1;
				if (isUpper)
				{
					foreach (var candidate in upperCandidates)
					{
						if (candidate.Price > price + priceTolerance)
						{
							lastBreakIndex = Math.Max(lastBreakIndex, candidate.BarIndex);
						}
					}
				}
				else
				{
					foreach (var candidate in lowerCandidates)
					{
						if (candidate.Price < price - priceTolerance)
						{
							lastBreakIndex = Math.Max(lastBreakIndex, candidate.BarIndex);
						}
					}
				}

				var sideCandidates = isUpper ? upperCandidates : lowerCandidates;
				var touches = new List<int>();
				var maxReaction = 0d;
				var maxRelativeVolume = 0d;
				var lastTouchIndex = -10000;
				foreach (var candidate in sideCandidates)
				{
					if (candidate.BarIndex <= lastBreakIndex ||
						Math.Abs(candidate.Price - price) > priceTolerance ||
						candidate.BarIndex - lastTouchIndex < 1)
					{
						continue;
					}

					var candle = candles[candidate.BarIndex];
					var closeDistance = isUpper ? price - candle.Close : candle.Close - price;
					var wick = isUpper ? candle.High - Math.Max(candle.Open, candle.Close) : Math.Min(candle.Open, candle.Close) - candle.Low;
					var closeReaction = closeDistance / Math.Max(1e-12, atr);
					var wickReaction = wick / Math.Max(1e-12, atr);
					// A touch needs either a close or a wick of at least 0.3 ATR on the reacting
					// side. With resistance 100 and ATR 0.5, a close of 99.8 gives 0.4 and
					// qualifies.
					if (closeReaction < 0.3 && wickReaction < 0.3)
					{
						continue;
					}

					touches.Add(candidate.BarIndex);
					lastTouchIndex = candidate.BarIndex;
					// Relative volume compares the bar against the 20-bar moving average ending at
					// that bar.
					var averageVolume = averageVolumes[Math.Min(candidate.BarIndex, averageVolumes.Length - 1)];
					if (averageVolume > 0)
					{
						maxRelativeVolume = Math.Max(maxRelativeVolume, candle.Volume / averageVolume);
					}

					maxReaction = Math.Max(maxReaction, Math.Max(closeReaction, wickReaction));
				}

				if (touches.Count < minTouches)
				{
					continue;
				}

				touches.Sort();
				var firstBar = touches[0];
				var lastBar = touches[^1];
				var firstTime = candles[firstBar].DateTime;
				var lastTime = candles[lastBar].DateTime;
				// Counts same-side swings past the tolerance after the first touch; zones with
				// more than one such break are dropped.
				var breakCount = 0;
				if (isUpper)
				{
					foreach (var candidate in upperCandidates)
					{
						if (candidate.BarIndex > firstBar && candidate.Price > price + priceTolerance)
						{
							breakCount++;
						}
					}
				}
				else
				{
					foreach (var candidate in lowerCandidates)
					{
						if (candidate.BarIndex > firstBar && candidate.Price < price - priceTolerance)
						{
							breakCount++;
						}
					}
				}

				if (breakCount > 1)
				{
					continue;
				}

				// Weighted score: touches two above minimum give 0.5, a 0.6 ATR reaction gives
				// 0.5, relative volume 1.5 gives 0.5, and a last touch ten days ago gives e^-1 ≈
				// 0.37. The total is 0.2 + 0.15 + 0.1 + 0.037 ≈ 0.49. Recency uses the wall clock,
				// so the same input scores lower over time.
				var touchScore = Math.Clamp((touches.Count - minTouches) / 4d, 0d, 1d);
				var reactionScore = Math.Clamp(maxReaction / 1.2, 0d, 1d);
				var volumeScore = Math.Clamp(maxRelativeVolume / 3d, 0d, 1d);
				var recencyScore = Math.Exp(-(DateTime.UtcNow - lastTime).TotalDays / 10d);
				var score = (0.4 * touchScore) + (0.3 * reactionScore) + (0.2 * volumeScore) + (0.1 * recencyScore);
				// Reported price is the extreme high or low among the touch bars, which may differ
				// from the bucket price.
				var zonePrice = isUpper
					? touches.Max(index => candles[index].High)
					: touches.Min(index => candles[index].Low);

				results.Add(new CandidateZone(
					zonePrice,
					touches.Count,
					bucket.Volume,
					isUpper ? CandidateSide.Resistance : CandidateSide.Support,
					firstTime,
					lastTime,
					breakCount,
					score));
			}
		}
	}

	/// <summary>
	/// Half the median of each bar's high-low range divided by its close, clamped to 0.0001..0.003.
	/// A median of 0.004 gives 0.002. For even counts the upper middle element is used.
	/// </summary>
	private static double BuildSideTolerance(IReadOnlyList<VolumedOHLC> candles)
	{
		if (candles.Count < 20)
		{
			return 0.0005;
		}

		var ratios = new double[candles.Count];
		for (var i = 0; i < candles.Count; i++)
		{
			var candle = candles[i];
			var denom = Math.Max(1e-12, Math.Abs(candle.Close));
			ratios[i] = Math.Max(0, (candle.High - candle.Low) / denom);
		}

		Array.Sort(ratios);
		var median = ratios[ratios.Length / 2];
		return Math.Clamp(median * 0.5, 0.0001, 0.003);
	}

	/// <summary>
	/// Wilder-style ATR: seeded with the mean true range of bars 1..period, then smoothed over the
	/// rest. It returns 0 with fewer than period+2 candles and is otherwise floored at 1e-12.
	/// </summary>
	private static double CalculateAtr(IReadOnlyList<VolumedOHLC> candles, int period)
	{
		if (candles.Count < period + 2)
		{
			return 0;
		}

		double atr = 0;
		for (var i = 1; i <= period; i++)
		{
			var high = candles[i].High;
			var low = candles[i].Low;
			var previousClose = PreviousClose(i, candles);
			atr += Math.Max(high - low, Math.Max(Math.Abs(high - previousClose), Math.Abs(low - previousClose)));
		}

		atr /= period;
		var factor = 1d / period;
		for (var i = period + 1; i < candles.Count; i++)
		{
			var high = candles[i].High;
			var low = candles[i].Low;
			var previousClose = PreviousClose(i, candles);
			var trueRange = Math.Max(high - low, Math.Max(Math.Abs(high - previousClose), Math.Abs(low - previousClose)));
			// Example with period 14: atr 0.5 and true range 1.2 give (0.5·13 + 1.2)/14 = 0.55.
			atr = ((atr * (period - 1)) + trueRange) * factor;
		}

		return Math.Max(1e-12, atr);
	}

	private static double PreviousClose(int index, IReadOnlyList<VolumedOHLC> candles)
	{
		return index <= 0 ? candles[index].Close : candles[index - 1].Close;
	}

	/// <summary>
	/// Running-sum moving average. During warm-up each entry repeats the previous one, so entries
	/// before index period-1 all equal source[0].
	/// </summary>
	private static double[] SimpleMovingAverage(double[] source, int period)
	{
		var n = source.Length;
		var result = new double[n];
		if (period <= 1)
		{
			Array.Copy(source, result, n);
			return result;
		}

		double previous = 0;
		for (var i = 0; i < n; i++)
		{
			previous += source[i];
			if (i >= period)
			{
				previous -= source[i - period];
			}

			result[i] = i >= period - 1
				? previous / period
				: i > 0
					? result[i - 1]
					: source[0];
		}

		return result;
	}

	/// <summary>
	/// A bar is a swing high when no earlier bar in the lookback has a high equal or higher and no
	/// later bar in the lookahead has a strictly higher one. Of equal highs, the earliest one in
	/// the window qualifies. Lows work the same way. One bar can be both, and the final lookahead
	/// bars are never tested.
	/// </summary>
	private static List<StructureCandidate> DetectSwingCandidates(
		IReadOnlyList<VolumedOHLC> source,
		int lookback,
		int lookahead)
	{
		var candidates = new List<StructureCandidate>();
		var count = source.Count;
		var from = Math.Max(lookback, 1);
		var to = count - Math.Max(lookahead, 1);

		for (var i = from; i < to; i++)
		{
			var isUpper = true;
			var isLower = true;
			var hi = source[i].High;
			var lo = source[i].Low;

			for (var k = 1; k <= lookback; k++)
			{
				if (source[i - k].High >= hi)
				{
					isUpper = false;
				}

				if (source[i - k].Low <= lo)
				{
					isLower = false;
				}
			}

			for (var k = 1; k <= lookahead; k++)
			{
				if (source[i + k].High > hi)
				{
					isUpper = false;
				}

				if (source[i + k].Low < lo)
				{
					isLower = false;
				}
			}

			if (isUpper)
			{
				candidates.Add(new StructureCandidate(i, hi, true));
			}

			if (isLower)
			{
				candidates.Add(new StructureCandidate(i, lo, false));
			}
		}

		return candidates;
	}

	private static double BuildReclaimTolerance(IReadOnlyList<VolumedOHLC> candles, double sideTolerance)
	{
		var averageClose = candles.Average(candle => candle.Close);
		var atr = CalculateAtr(candles, 14);
		// Same formula as the clustering tolerance, since the reclaim percentage is also 0.3.
		return Math.Max(1e-12, Math.Max(averageClose * sideTolerance, atr * FreshCreatedReclaimTolerancePct));
	}

	/// <summary>
	/// Scans up to the last 300 bars after the zone's last touch. It returns true for a close
	/// beyond 1.6 tolerances, a wick reaching past the zone by at least the larger of the tolerance
	/// and half the bar range, or any close beyond one tolerance. For resistance 100 and tolerance
	/// 0.15, a close of 100.2 returns true. So does a high of 100.3 on a 0.5 range, since 0.3 ≥
	/// 0.25.
	/// </summary>
	private static bool CreatedInsideRange(
		CandidateZone zone,
		IReadOnlyList<VolumedOHLC> candles,
		double tolerance)
	{
		var confirmed = 0;
		var isUpper = zone.Side == CandidateSide.Resistance;
		var start = Math.Max(0, candles.Count - EvidenceBars);
		for (var i = start; i < candles.Count; i++)
		{
			var c = candles[i];
			if (c.DateTime <= zone.LastTouchTime)
			{
				continue;
			}

			var range = Math.Max(1e-12, c.High - c.Low);
			var reclaimProjection = isUpper ? c.Close > zone.Price + tolerance : c.Close < zone.Price - tolerance;
			var hardReclaimProjection = isUpper ? c.Close > zone.Price + tolerance * 1.6 : c.Close < zone.Price - tolerance * 1.6;
			var hasRejectionWick = (isUpper ? Math.Max(0d, c.High - zone.Price) : Math.Max(0d, zone.Price - c.Low)) >= Math.Max(tolerance * 1d, range * 0.5);
			if (hardReclaimProjection || hasRejectionWick)
			{
				return true;
			}

			if (reclaimProjection)
			{
				confirmed++;
				if (confirmed >= 1)
				{
					return true;
				}
			}
			else
			{
				confirmed = 0;
			}
		}

		return false;
	}

	/// <summary>
	/// One swing point: Price is the bar's high for upper swings and its low for lower swings.
	/// </summary>
	private readonly record struct StructureCandidate(int BarIndex, double Price, bool IsUpper);

	private readonly record struct CandidateZone(
		double Price,
		int TouchCount,
		double Volume,
		CandidateSide Side,
		DateTime FirstTouchTime,
		DateTime LastTouchTime,
		int CreationIndex,
		double Score);

	private enum CandidateSide
	{
		Resistance,
		Support
	}

	/// <summary>
	/// Mutable accumulator stored by value in the bucket dictionaries; Touches is a shared
	/// reference, while the other fields must be written back.
	/// </summary>
	private struct StructureClusterBucket
	{
		public bool IsUpper;
		public double Price;
		public DateTime FirstTouchTime;
		public DateTime LastTouchTime;
		public List<int> Touches;
		public double Volume;
	}
}
