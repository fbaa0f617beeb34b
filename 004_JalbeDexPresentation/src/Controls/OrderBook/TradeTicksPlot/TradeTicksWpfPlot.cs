/*
 * Hosts the trade ticks plot as a WPF control on the shared order book base. The constructor wires
 * a trade-ticks interaction, then applies theme colours and the grid interval. On resize, the Y
 * span rule follows the height, and the X span is pinned to a fraction of the width.
 */
using System.Windows;
using OrderBookBase = JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using OrderBookManagers = JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers;

namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

// Represents a custom implementation of the trade ticks plot
public sealed class TradeTicksWpfPlot : OrderBookBase.BaseOrderBookWpfPlot
{
	// Class related fields.
	private readonly OrderBookBase.OrderBookAdapter _orderBookAdapter;

	// Span rule fields.
	private double _xMinGapAxis = 40;

	// Constructor.
	public TradeTicksWpfPlot( ApplicationCore.Primitives.Models.Configuration.Hotkeys.HotkeysGroup hotkeysGroup,
		OrderBookBase.OrderBookAdapter orderBookAdapter,
		OrderBookManagers.OrderBookActionNotificationManager orderBookActionNotificationManager ) : base(
		orderBookAdapter )
	{
		// Wire the new type interaction.
		BaseOrderBookInteraction = new TradeTicksInteraction( this, orderBookAdapter, hotkeysGroup,
			orderBookActionNotificationManager );

		// Adapter.
		_orderBookAdapter = orderBookAdapter;

		// Plot colors.
		ApplyThemeColors();

		// Default grid interval.
		this.ApplyGridInterval();
	}

	/// <summary>
	/// A refresh after the base theme change redraws the plot with the new colours.
	/// </summary>
	public override void ApplyThemeColors()
	{
		base.ApplyThemeColors();
		Refresh();
	}

	public void Reset()
	{
	}

	public void ApplyPrecision()
	{
		// SavedHeight is set only after the first height change. Before that, only the grid
		// interval is applied again.
		if( SavedHeight is not null )
		{
			SetYSpanRule( SavedHeight.Value );
		}

		this.ApplyGridInterval();
	}

	protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
	{
		if( sizeInfo.HeightChanged )
		{
			// Save the new height for later usage.
			SavedHeight = sizeInfo.NewSize.Height;

			SetYSpanRule( sizeInfo.NewSize.Height );
		}

		if( sizeInfo.WidthChanged )
		{
			// Minimum and maximum X span are both set to width / 15, which fixes the span. A
			// 600-pixel width gives 40.
			_xMinGapAxis = sizeInfo.NewSize.Width / 15;

			MaximumSpanRule.XSpan = _xMinGapAxis;
			MinimumSpanRule.XSpan = _xMinGapAxis;
		}

		base.OnRenderSizeChanged( sizeInfo );
	}
}
