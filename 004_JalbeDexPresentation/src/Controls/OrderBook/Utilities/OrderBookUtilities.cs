/*
 * Converts between prices and row coordinates, where a coordinate is price divided by precision.
 */
using System.Runtime.CompilerServices;

namespace JalbeDex.Presentation.Controls.OrderBook.Utilities;

public static class OrderBookUtilities
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static decimal CustomFloor(decimal number, decimal precision, int fractionDigits)
	{
		return Math.Round(number / precision) * precision;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double TranslatePriceToCoordinates(decimal number, decimal precision)
	{
		// This floors the quotient where RoundPriceToCoordinate rounds it, so 10.27 at 0.1 gives
		// 102, not 103.
		return (double)Math.Floor(number / precision);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static decimal TranslateCoordinatesToPrice(double position, decimal precision)
	{
		return (decimal)position * precision;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static double RoundPriceToCoordinate(decimal number, decimal precision)
	{
		return (double)Math.Round(number / precision);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void RoundPriceAndCoordinate(decimal number, decimal precision, out decimal roundedPrice, out double yCoordinate)
	{
		// A single rounded quotient supplies both outputs, so the price and its coordinate always
		// match.
		decimal temp = Math.Round(number / precision);
		roundedPrice = temp * precision;
		yCoordinate = (double)temp;
	}
}
