/*
 * Groups trade ticks into a list that always starts with one tick. AddTick starts a new tick when
 * the market-maker flag changes and delta mode is off. In every other case it merges the trade
 * into the last tick.
 */
namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

public class TradeTicksStack
{
	// General fields.
	private readonly List<TradeTick> _stack = new();
	private TradeTick _lastTick;

	public TradeTicksStack( double yCoordinate, decimal price, decimal quantity, decimal minQuantity,
		bool isMarketMaker )
	{
		LastTick = new TradeTick( yCoordinate, price, quantity, minQuantity, isMarketMaker );
		Stack.Add( LastTick );
	}

	public List<TradeTick> Stack => _stack;

	public TradeTick LastTick
	{
		get => _lastTick;
		private set => _lastTick = value;
	}

	public void AddTick( double yCoordinate, decimal price, decimal quantity, decimal minQuantity, bool isMarketMaker,
		bool useDelta )
	{
		// With delta mode on, trades merge into the last tick whatever their side.
		if( LastTick.IsMarketMaker != isMarketMaker && useDelta == false )
		{
			LastTick = new TradeTick( yCoordinate, price, quantity, minQuantity, isMarketMaker );
			Stack.Add( LastTick );
		}
		else
		{
			LastTick.AddValue( yCoordinate, quantity, minQuantity, isMarketMaker, useDelta );
		}
	}
}
