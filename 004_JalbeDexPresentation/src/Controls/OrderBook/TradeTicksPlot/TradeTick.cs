/*
 * Represents one trade marker on the trade-ticks plot. It starts from a single trade and then
 * takes more trades through AddValue. When a later trade lands on another row, the marker
 * stretches vertically. With delta enabled, opposite-side trades net against it, and the marker
 * can flip side.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;

namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

public class TradeTick
{
	public bool IsExtended { get; private set; }
	public bool HasValue { get; private set; }
	public OrderType Type { get; private set; }
	public string Text { get; set; } = string.Empty;
	public double YCoordinate { get; private set; }
	public double FirstYCoordinate { get; private set; }
	public double LastYCoordinate { get; private set; }
	public decimal Quantity;
	public bool IsMarketMaker { get; private set; }
	public decimal Price { get; }

	public TradeTick(double yCoordinate, decimal price, decimal quantity, decimal minQuantity, bool isMarketMaker)
	{
		Price = price;

		Quantity = quantity;
		IsMarketMaker = isMarketMaker;
		HasValue = quantity >= minQuantity;
		Type = isMarketMaker ? OrderType.Bid : OrderType.Ask;
		YCoordinate = yCoordinate;
	}

	/// <summary>
	/// The first differing row saves the original Y as the span start. Y then becomes the midpoint
	/// of the span, for example 10 then 14 gives 12, and a later 16 gives 13.
	/// </summary>
	public void AddValue(double yCoordinate, decimal quantity, decimal minVolume, bool isMarketMaker, bool useDelta)
	{
		if (yCoordinate != YCoordinate)
		{
			if (!IsExtended) FirstYCoordinate = YCoordinate;

			LastYCoordinate = yCoordinate;
			YCoordinate = (FirstYCoordinate + LastYCoordinate) / 2;
			IsExtended = true;
		}

		if (useDelta)
		{
			// This nets opposite sides against each other. For example, 5 as maker plus 8 as taker
			// gives -3, which flips the side and stores 3.
			Quantity += isMarketMaker == IsMarketMaker ? quantity : quantity * -1;

			if (Quantity < 0)
			{
				IsMarketMaker = !IsMarketMaker;
				Type = IsMarketMaker ? OrderType.Bid : OrderType.Ask;
				Quantity = Math.Abs(Quantity);
			}
		}
		else
		{
			Quantity += quantity;
		}

		// Visibility is recomputed against the threshold after every merge.
		HasValue = Quantity >= minVolume;
	}
}
