/*
 * Reuses display rows to avoid allocation. Rent pops and re-initializes a returned row or builds a
 * new one, and Return pushes a row back for reuse.
 */
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.Utilities;

public class OrderBookRowPool
{
	private readonly Stack<DisplayedOrderBookRow> _pool = new();

	public DisplayedOrderBookRow Rent(double yCoordinate, decimal price, bool isZeroReductionEnabled, int zeroReductionFrom)
	{
		if (_pool.TryPop(out var row))
		{
			row.Initialize(yCoordinate, price, isZeroReductionEnabled, zeroReductionFrom);
			return row;
		}

		return new DisplayedOrderBookRow(yCoordinate, price, isZeroReductionEnabled, zeroReductionFrom);
	}
	
	/// <summary>
	/// A returned row may be handed out again by the next Rent, so the caller must stop using it.
	/// </summary>
	public void Return(DisplayedOrderBookRow row)
	{
		_pool.Push(row);
	}
}
