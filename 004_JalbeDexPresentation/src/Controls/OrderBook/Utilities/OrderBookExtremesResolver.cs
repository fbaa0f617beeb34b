/*
 * Converts SDK best bid and ask prices into row coordinates, and tests whether a row lies beyond
 * them.
 */
namespace JalbeDex.Presentation.Controls.OrderBook.Utilities;

public static class OrderBookExtremesResolver
{
	public static Resolution Resolve(decimal sdkBestBidPrice, decimal sdkBestAskPrice, decimal precision)
	{
		// Non-positive inputs or a bid above the ask give an unresolved result with zero
		// coordinates.
		if (precision <= 0 || sdkBestBidPrice <= 0 || sdkBestAskPrice <= 0 || sdkBestBidPrice > sdkBestAskPrice)
		{
			return new Resolution(false, 0, 0);
		}

		// For example, bid 100.2 at precision 0.5 rounds 200.4 to 200.
		double bestBidCoord = (double)Math.Round(sdkBestBidPrice / precision);
		double bestAskCoord = (double)Math.Round(sdkBestAskPrice / precision);
		return new Resolution(true, bestBidCoord, bestAskCoord);
	}

	/// <summary>
	/// A bid row above the best bid, or an ask row below the best ask, counts as crossed.
	/// </summary>
	public static bool IsCrossedBid(double bidCoord, double bestBidCoord) => bidCoord > bestBidCoord;

	public static bool IsCrossedAsk(double askCoord, double bestAskCoord) => askCoord < bestAskCoord;

    public readonly record struct Resolution(bool ResolvedFromSdk, double BestBidCoord, double BestAskCoord);
}
