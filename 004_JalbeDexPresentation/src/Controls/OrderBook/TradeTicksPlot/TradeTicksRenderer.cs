/*
 * Draws trade ticks from the plot's right edge leftward as a ScottPlot plottable. Render gets the
 * tick stacks from the processor and walks each stack from its last tick back. Every tick whose
 * quantity passes the volume filter goes through the layout overload. That overload moves a shared
 * x position left and records line points and a (width, centre, tick) entry. Layout stops once x
 * goes negative. The connecting line is drawn next, and then the recorded ticks as ellipses or
 * rounded rows. Each stage logs its exception and then rethrows it.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

public class TradeTicksRenderer( OrderBookAdapter adapter, TradeTicksProcessor tradeTicksProcessor ) : IPlottable
{
	// General fields.
	private readonly OrderBookAdapter _adapter = adapter;
	/// <summary>
	/// The palette is read from the adapter once, at construction, and this field keeps that
	/// reference afterwards.
	/// </summary>
	private readonly OrderBookPalette _palette = adapter.OrderBookPalette;
	private readonly TradeTicksProcessor _tradeTicksProcessor = tradeTicksProcessor;

	private bool _isVisible = true;
	private IAxes _axes = new Axes();

	// Implemented interface fields.
	public bool IsVisible
	{
		get => _isVisible;
		set => _isVisible = value;
	}

	public IAxes Axes
	{
		get => _axes;
		set => _axes = value;
	}

	public IEnumerable<LegendItem> LegendItems => LegendItem.None;

	/// <summary>
	/// Returns a default value rather than limits taken from the tick data.
	/// </summary>
	public AxisLimits GetAxisLimits() => default;

	// Render fields.

	public void Render( RenderPack rp )
	{
		// Guard code.
		if( Axes.YAxis == null || Axes.XAxis == null )
		{
			// Both axes are needed, because every pixel conversion below goes through them.
			return;
		}

		PixelRect rect = rp.DataRect;

		float xPos;
		float defaultYPos;
		List<TradeTicksStack> tradeTicksSort;

		try
		{
			xPos = rp.DataRect.Right;
			tradeTicksSort = _tradeTicksProcessor.GetDisplayedTradeTicksOnUi();
			// Pixel height of one price row. If RowSize maps to 12 pixels, defaultYPos is 12.
			defaultYPos = Axes.GetPixelY( Axes.YAxis.Min )
						  - Axes.GetPixelY( Axes.YAxis.Min + PlotUtilities.RowSize );
		}
		catch( Exception e )
		{
			_adapter.WriteToLog( e, TradeTicksRendererStrings.GetXPosOrYPosOrTradeTickSortLog );
			throw;
		}

		// With no stacks the method returns before anything is drawn, including the line.
		if( tradeTicksSort == null || tradeTicksSort.Count == 0 )
		{
			return;
		}

		List<Pixel> linePixels = new();
		List<(float Width, float LeftStart, TradeTick Tick)> sortedList = new();

		try
		{
			foreach( TradeTicksStack tradeTicksStack in tradeTicksSort )
			{
				if( tradeTicksStack == null )
				{
					_adapter.WriteToLog( TradeTicksRendererStrings.TradeTickStackSortValueIsNull );
					continue;
				}

				// Ticks are appended to the end of a stack, so walking backward places the newest
				// tick closest to the right edge.
				for( int reverseIndex = tradeTicksStack.Stack.Count - 1; reverseIndex >= 0; reverseIndex-- )
				{
					TradeTick tradeTickValue = tradeTicksStack.Stack[reverseIndex];

					if( tradeTickValue == null )
					{
						_adapter.WriteToLog( TradeTicksRendererStrings.TradeTickIsNull );
						continue;
					}

					// Ticks are kept when their quantity is at least the filter volume. Smaller
					// ones take no space and add no line points.
					if( _adapter.FilteredTickVolume <= tradeTickValue.Quantity )
					{
						// At this stage the paint is used only to measure the text width.
						SKPaint paint = tradeTickValue.Type == OrderType.Bid
							? _palette.TickBidTextPaint
							: _palette.TickAskTextPaint;

						this.RenderTradeTick( tradeTickValue, ref xPos,      linePixels, sortedList, paint );
						// The tick that pushed x below zero has already been recorded. This break
						// stops the inner loop, and the check after the loop stops the outer one.
						if( xPos < 0 )
						{
							break;
						}
					}
				}

				if( xPos < 0 )
				{
					break;
				}
			}
		}
		catch( Exception e )
		{
			_adapter.WriteToLog( e, TradeTicksRendererStrings.LoopingThroughTheCollectionLog );
			throw;
		}

		try
		{
			// The line is drawn before the shapes, so the ticks cover it.
			if( _adapter.IsTicksLineVisible )
			{
				RendererUtilities.RenderLine( rp, linePixels, _palette.TickPaintLineStroke );
			}
		}
		catch( Exception e )
		{
			_adapter.WriteToLog( e, TradeTicksRendererStrings.RenderingTheLineLog );
			throw;
		}

		try
		{
			if( _adapter.TradeTickRenderType == TradeTickRenderType.Ellipse )
			{
				// Entries are drawn from the end back, so the first tick laid out (the rightmost)
				// is painted last and sits on top of any overlap.
				for( int reverseIndex = sortedList.Count - 1; reverseIndex >= 0; reverseIndex-- )
				{
					// Blank ticks still took space and added line points during layout. Hiding
					// them here leaves gaps, not a tighter layout.
					if( _adapter.IsBlankTicksVisible || sortedList[reverseIndex].Tick.HasValue )
					{
						SKPaint textPaint = sortedList[reverseIndex].Tick.Type == OrderType.Bid
							? _palette.TickBidTextPaint
							: _palette.TickAskTextPaint;

						this.RenderTradeTick( rp, sortedList[reverseIndex].Tick, sortedList[reverseIndex].Width,
							sortedList[reverseIndex].LeftStart, textPaint );
					}
				}
			}
			else
			{
				// The height of a sample digit string plus one row height is passed as the
				// vertical size for the rounded-row shapes.
				float yPos = RendererUtilities.Measure( _palette.TickBidTextPaint, "1234567890" ).Height
							 + defaultYPos;

				for( int reverseIndex = sortedList.Count - 1; reverseIndex >= 0; reverseIndex-- )
				{
					if( _adapter.IsBlankTicksVisible || sortedList[reverseIndex].Tick.HasValue )
					{
						SKPaint textPaint = sortedList[reverseIndex].Tick.Type == OrderType.Bid
							? _palette.TickBidTextPaint
							: _palette.TickAskTextPaint;

						this.RenderTradeTick( rp, sortedList[reverseIndex].Tick, yPos, sortedList[reverseIndex].Width,
							sortedList[reverseIndex].LeftStart, textPaint );
					}
				}
			}
		}
		catch( Exception e )
		{
			_adapter.WriteToLog( e, TradeTicksRendererStrings.RenderingTheTradeTickLog );
			throw;
		}
	}

	/// <summary>
	/// Layout step. The width is the text width plus 8, or 10 for a blank tick. The gap after the
	/// tick is width times the spacing percent, clamped to 0–200. Example: text width 30 gives
	/// width 38, and a spacing of 50% gives a gap of 19. Starting at x 500, the centre is 481 and
	/// the next start is 462.
	/// </summary>
	private void RenderTradeTick( TradeTick tradeTick, ref float xPos, List<Pixel> linePixels, List<(float, float, TradeTick)> sortedList, SKPaint textPaint )
	{
		float width = tradeTick.HasValue
			? RendererUtilities.Measure( textPaint, tradeTick.Text ).Width + 8
			: 10;

		float multiplier = Math.Clamp( _adapter.TradeTickSpacingPercent, 0, 200 ) / 100f;
		float minimalPadding = width * multiplier;

		xPos -= width / 2;

		if( tradeTick.IsExtended == false )
		{
			// A plain tick adds a short horizontal segment half its width wide at its price. An
			// extended tick adds a vertical segment from its last to its first price.
			linePixels.Add( new Pixel( xPos + ( width / 4 ), Axes.GetPixelY( tradeTick.YCoordinate ) ) );
			linePixels.Add( new Pixel( xPos - ( width / 4 ), Axes.GetPixelY( tradeTick.YCoordinate ) ) );
		}
		else
		{
			linePixels.Add( new Pixel( xPos, Axes.GetPixelY( tradeTick.LastYCoordinate ) ) );
			linePixels.Add( new Pixel( xPos, Axes.GetPixelY( tradeTick.FirstYCoordinate ) ) );
		}

		// The x stored here is the tick's centre, not its left edge.
		sortedList.Add( (width, xPos, tradeTick) );

		xPos -= minimalPadding;
	}

	#region Default And Cluster Render Adapters

	/// <summary>
	/// Ellipse drawing. It is skipped when the tick's price falls outside the data area's vertical
	/// range. Any type other than Bid or Ask falls back to the bid fill.
	/// </summary>
	private void RenderTradeTick( RenderPack renderPack, TradeTick tick, float defaultDiameter, float xPos, SKPaint textPaint )
	{
		PixelRect dataRect = renderPack.DataRect;
		if( dataRect.ContainsY( Axes.GetPixelY( tick.YCoordinate ) ) == false )
		{
			return;
		}

		SKPaint fillPaint = tick.Type == OrderType.Bid
			? _palette.TickPaintBidFill
			: tick.Type == OrderType.Ask
				? _palette.TickPaintAskFill
				: _palette.TickPaintBidFill;

		float diameter = defaultDiameter / 2;
		Pixel yPos = new Pixel( xPos, Axes.GetPixelY( tick.YCoordinate ) );

		if( tick.IsExtended == false )
		{
			// The background-colour circle one pixel larger forms a rim that separates overlapping
			// ticks.
			renderPack.Canvas.DrawCircle( yPos.ToSKPoint(), diameter + 1, _palette.PlotPaintBackgroundFill );
			renderPack.Canvas.DrawCircle( yPos.ToSKPoint(), diameter, fillPaint );
			if( _adapter.IsTickOutlineVisible ) // render an outline
			{
				renderPack.Canvas.DrawCircle( yPos.ToSKPoint(), diameter,
					tick.Type == OrderType.Bid
						? _palette.TickPaintOutlineBidStroke
						: _palette.TickPaintOutlineAskStroke );
			}
		}
		else
		{
			// Extended ticks are drawn as ovals stretched over their price span, using the same
			// rim, fill and outline layers.
			RenderOval( renderPack.Canvas, _palette.PlotPaintBackgroundFill, tick, yPos, diameter + 1 );
			RenderOval( renderPack.Canvas, fillPaint, tick, yPos, diameter );
			if( _adapter.IsTickOutlineVisible ) // render an outline
			{
				RenderOval( renderPack.Canvas, tick.Type == OrderType.Bid
						? _palette.TickPaintOutlineBidStroke
						: _palette.TickPaintOutlineAskStroke,
					tick, yPos, diameter );
			}
		}

		if( tick.HasValue )
		{
			RendererUtilities.RenderTradeTicksBoldText( renderPack.Canvas, textPaint, yPos.X, yPos.Y, tick.Text );
		}
	}

	/// <summary>
	/// Rounded-row drawing, with the same vertical check and fill choice as the ellipse path.
	/// </summary>
	private void RenderTradeTick( RenderPack renderPack, TradeTick tick, float defaultSize, float yPos, float xPos, SKPaint textPaint )
	{
		PixelRect dataRect = renderPack.DataRect;
		if( dataRect.ContainsY( Axes.GetPixelY( tick.YCoordinate ) ) == false )
		{
			return;
		}

		SKPaint fillPaint = tick.Type == OrderType.Bid
			? _palette.TickPaintBidFill
			: tick.Type == OrderType.Ask
				? _palette.TickPaintAskFill
				: _palette.TickPaintBidFill;

		float diameter = defaultSize / 2;
		// A blank tick uses its own width (10) in place of the text-based value.
		yPos = tick.HasValue ? yPos : defaultSize;
		Pixel xyPos = new Pixel( xPos, Axes.GetPixelY( tick.YCoordinate ) );

		if( tick.IsExtended == false )
		{
			RendererUtilities.RenderRoundRow( renderPack.Canvas, _palette.PlotPaintBackgroundFill,
				xyPos.X - diameter - 1,
				xyPos.X + diameter + 1, yPos + 2, xyPos.Y );
			RendererUtilities.RenderRoundRow( renderPack.Canvas, fillPaint, xyPos.X - diameter,
				xyPos.X + diameter,
				yPos, xyPos.Y );
			if( _adapter.IsTickOutlineVisible ) // render an outline
			{
				RendererUtilities.RenderRoundRow( renderPack.Canvas,
					tick.Type == OrderType.Bid
						? _palette.TickPaintOutlineBidStroke
						: _palette.TickPaintOutlineAskStroke,
					xyPos.X - diameter,
					xyPos.X + diameter, yPos, xyPos.Y );
			}
		}
		else
		{
			// An extended tick uses the larger of that value and the pixel distance between its
			// first and last price, so the shape covers the whole span.
			float ovalYPos =
				Math.Max( yPos,
					Math.Abs( Axes.GetPixelY( tick.FirstYCoordinate ) - Axes.GetPixelY( tick.LastYCoordinate ) ) );

			RendererUtilities.RenderRoundRow( renderPack.Canvas, _palette.PlotPaintBackgroundFill,
				xyPos.X - diameter - 1,
				xyPos.X + diameter + 1, ovalYPos + 2, xyPos.Y );
			RendererUtilities.RenderRoundRow( renderPack.Canvas, fillPaint, xyPos.X - diameter,
				xyPos.X + diameter,
				ovalYPos, xyPos.Y );

			if( _adapter.IsTickOutlineVisible ) // render an outline
			{
				RendererUtilities.RenderRoundRow( renderPack.Canvas,
					tick.Type == OrderType.Bid
						? _palette.TickPaintOutlineBidStroke
						: _palette.TickPaintOutlineAskStroke, xyPos.X - diameter,
					xyPos.X + diameter, ovalYPos, xyPos.Y );
			}
		}

		if( tick.HasValue )
		{
			RendererUtilities.RenderTradeTicksBoldText( renderPack.Canvas, textPaint, xyPos.X, xyPos.Y,
				tick.Text );
		}
	}

	/// <summary>
	/// The canvas is moved to the tick centre and then restored, so the translation does not leak
	/// into later drawing. The half-height is the larger of size and half the price span. Example:
	/// size 10 and a span of 40 pixels give a 20 by 40 oval.
	/// </summary>
	private void RenderOval( SKCanvas canvas, SKPaint paint, TradeTick tick, Pixel pos, float size )
	{
		canvas.Save();

		// Postion.
		canvas.Translate( pos.ToSKPoint() );

		// Oval helpfers
		float spaceInPx = Math.Max( size, Math.Abs( ( Axes.GetPixelY( tick.FirstYCoordinate ) -
													  Axes.GetPixelY( tick.LastYCoordinate ) ) / 2 ) );
		PixelRect ovalRect = new PixelRect( -size, size, spaceInPx, -spaceInPx );

		// Draw the oval
		canvas.DrawOval( ovalRect.ToSKRect(), paint );
		canvas.Restore();
	}

	#endregion
}
