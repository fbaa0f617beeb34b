/*
 * Static trading helpers: a trailing-stop activation price taken from the order book, signed PnL,
 * the decimal scale of prices, and the index of the nearest value in a list such as the interval
 * and step tables. Each method uses only its arguments, so calls need no particular order.
 */
namespace JalbeDex.ApplicationCore.Utilities
{
	using System.Numerics;
	using JalbeDex.ApplicationCore.Primitives.Models.Trading;
	
	public static class TradeUtilities
	{
		public static readonly List<int> ClusterTimeIntervals = new List<int> {
			1, 5, 10, 15, 30, 45, 60, 90, 120, 240, 480
		};
		
		public static decimal GetTrailingStopActivatePrice(
			bool isLong,
			decimal bestBidPrice,
			decimal bestAskPrice,
			decimal tickSize,
			decimal? activationPrice
		)
		{
			// A tick size of zero or less falls back to 0.01.
			decimal d = tickSize > 0M ? tickSize : new decimal(1, 0, 0, false, 2);
			decimal num2 = bestAskPrice + d;
			decimal num3 = bestBidPrice - d;
			if (activationPrice == null)
			{
				if (!isLong)
				{
					return num3;
				}
				return num2;
			}
			// An activation price the market has already reached is replaced by one tick past the
			// book. For a long that means at or below the ask; for a short, at or above the bid.
			// Example: long, ask 100, tick 0.5, activation 99.5 gives 100.5.
			if (isLong ? (activationPrice.GetValueOrDefault() <= bestAskPrice && activationPrice != null) : (activationPrice.GetValueOrDefault() >= bestBidPrice && activationPrice != null))
			{
				if (!isLong)
				{
					return num3;
				}
				return num2;
			}
			return activationPrice.GetValueOrDefault();
		}
		
		/// <summary>
		/// The sign flips for shorts: mark 110, entry 100, quantity 2 gives 20 for a long and -20
		/// for a short.
		/// </summary>
		public static decimal CalculatePnL(RealPositionSide positionSide, decimal markPrice, decimal entryPrice, decimal quantity)
			=> (markPrice - entryPrice) * quantity * (positionSide == RealPositionSide.Long ? 1 : -1);

		/// <summary>
		/// Ignores trailing zeros: 1.2500 has coefficient 12500 and scale 4, which strips to 125
		/// and scale 2, so it returns 2.
		/// </summary>
		public static int GetEffectiveDecimalPlaces(decimal value)
		{
			// Get the decimal bits: [lo, mid, hi, flags]
			Span<int> bits = stackalloc int[4];
			decimal.GetBits(value, bits);
			
			// Scale is bits 16-23 of bits[3]
			int scale = (bits[3] >> 16) & 0xFF;
			
			// Combine all 96 bits into BigInteger (lo + mid<<32 + hi<<64)
			BigInteger coefficient = (uint)bits[0] 
			                       + ((BigInteger)(uint)bits[1] << 32)
			                       + ((BigInteger)(uint)bits[2] << 64);
			
			// Strip trailing zeros from coefficient until scale reaches 0
			while (scale > 0 && coefficient % 10 == 0)
			{
				coefficient /= 10;
				scale--;
			}
			
			return scale;
		}

		/// <summary>
		/// Returns the raw scale, trailing zeros included, so 1.2500 gives 4.
		/// </summary>
		public static int GetDecimalPlaces(decimal dec) =>
			(decimal.GetBits(dec)[3] >> 16) & 0xFF;
		
		public static int GetPrecisionFraction(decimal value)
		{
			int num = 0;
			// Counts multiplications by 10 until the value is whole, so 0.125 gives 3. The break
			// caps the result at 16.
			for (decimal value2 = value; value2 != Math.Floor(value2); value2 *= 10m)
			{
				num++;
				if (num > 15)
				{
					break;
				}
			}
			return num;
		}
		
		public static int FindClosestIndex(List<int> list, int currentValue)
		{
			// OrderBy is stable, so a tie returns the lower index. An empty list throws in First.
			int i = list.Select((int value, int i) => new
			{
				Value = value,
				Index = i,
				Difference = Math.Abs(value - currentValue)
			}).OrderBy(x => x.Difference).First().Index;
			
			return i;
		}
		
		public static int FindClosestIndex(List<decimal> list, decimal currentValue)
		{
			// An exact match returns its first index without computing any distances.
			var index = list.IndexOf(currentValue);
			if (index != -1)
				return index;
			
			return list.Select((d, i) => new
			{
				Value = d,
				Index = i,
				Difference = Math.Abs(d - currentValue)
			}).OrderBy(x => x.Difference).First().Index;
		}
		
		public static decimal GetTickSizeByPrecision(int? p)
		{
			if (!p.HasValue || p < 0)
				return decimal.One;

			decimal result = decimal.One;
			// p = 3 builds 1000 and returns 0.001.
			for (int j = 0; j < p; j++)
			{
				result *= 10m;
			}
			
			return decimal.One / result;
		}
		
		public static readonly List<int> PrecisionSteps = new List<int> {
			1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 15, 20, 25, 30, 35, 40, 50, 75, 100, 125, 150, 175, 200, 250, 300, 350, 400, 500, 750, 1000, 2000, 3000, 5000, 10000, 20000, 50000
		};
		
		public static readonly decimal MinPrecision = new decimal(1, 0, 0, false, 8);
		
		public static decimal ValidatePrecision(decimal minPrice)
		{
			minPrice /= new decimal(-402653184, -1613725636, 54210108, false, 27);
			// Byte 2 of the flags word is the scale, so the result is 10 to the minus scale.
			byte b = BitConverter.GetBytes(decimal.GetBits(minPrice)[3])[2];
			minPrice = (decimal)Math.Pow(10.0, -b);
			return minPrice;
		}
	}
}
