/*
 * Base WPF plot for order book views that fixes the vertical span to the control height scaled by
 * the adapter's font multiplier. It also keeps the highlighted price in step with the mouse and
 * applies grid ticks and theme colors from the adapter. Keyboard focus is not taken while a
 * quantity is being edited or a splitter is being dragged.
 */
using JalbeDex.Presentation.Controls.CommonWpfPlot;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using ScottPlot.AxisRules;
using ScottPlot.TickGenerators;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookBase
{
	public class BaseOrderBookWpfPlot : BaseCommonWpfPlot
	{
		protected readonly MaximumSpan MaximumSpanRule;
		protected readonly MinimumSpan MinimumSpanRule;
		/// <summary>
		/// The init setter also stores the value in the base class's interaction property, so both
		/// names refer to the same object.
		/// </summary>
		public BaseOrderBookInteraction BaseOrderBookInteraction
		{
			get;
			protected init
			{
				field = value;
				BaseCommonInteraction = value;
			}

		}

		protected readonly OrderBookAdapter OrderBookAdapter;
		protected BaseOrderBookWpfPlot(OrderBookAdapter adapter)
		{
			MaximumSpanRule = new MaximumSpan(Plot.Axes.Bottom, Plot.Axes.Left, PlotUtilities.EdgeValue, 74);
			MinimumSpanRule = new MinimumSpan(Plot.Axes.Bottom, Plot.Axes.Left, PlotUtilities.EdgeValue, 74);

			// All default axis rules are removed, so only the two span rules below limit the axes.
			Plot.Axes.Rules.Clear();
			Plot.Axes.Rules.Add(MaximumSpanRule);
			Plot.Axes.Rules.Add(MinimumSpanRule);
			OrderBookAdapter = adapter;
		}
		protected override void SetYSpanRule(double height)
		{
			// Both rules get the same value, so the visible Y span is fixed to exactly this
			// amount. Doubling the height or the font multiplier doubles the span.
			double span = height / PlotUtilities.SpanMultiplier * OrderBookAdapter.FontSizeMult;
			MaximumSpanRule.YSpan = span;
			MinimumSpanRule.YSpan = span;
		}

		public void ApplyFontChanges()
		{
			// With no saved height yet, the span stays as it is and only a redraw happens.
			if (SavedHeight.HasValue)
			{
				SetYSpanRule(SavedHeight.Value);
			}

			Refresh();
		}

		public void UpdateHighlightedPrice()
		{
			// The highlight is updated only while the cursor is over the control.
			if (IsMouseOver)
			{
				OrderBookAdapter.HighlightedYCoordinate = BaseOrderBookInteraction.GetMouseCoordinates(null, null).Y;
			}
		}
		protected override void CheckKeyboardFocus()
		{
			// The pattern also matches a null adapter, so the method returns early in that case as
			// well.
			if (OrderBookAdapter is not { IsEditingQuantity: false, IsGridSplitterDragging: false })
			{
				return;
			}

			base.CheckKeyboardFocus();
		}

		protected void ApplyGridInterval(int yInterval = 10)
		{
			// With the grid off, both axes use empty tick generators, which hides the ticks.
			if (!OrderBookAdapter.ShowGrid)
			{
				Plot.Axes.Bottom.TickGenerator = new EmptyTickGenerator();
				Plot.Axes.Left.TickGenerator = new EmptyTickGenerator();
			}
			else
			{
				// X ticks are spaced by the cluster time interval, and Y ticks by the given
				// interval, which defaults to 10.
				Plot.Axes.Bottom.TickGenerator = new NumericFixedInterval(OrderBookAdapter.ClusterTimeInterval);
				Plot.Axes.Left.TickGenerator = new NumericFixedInterval(yInterval);

			}
		}
		public override void ApplyThemeColors()
		{
			var theme = OrderBookAdapter.ToolsTheme;
			// The background is converted with alpha 1. Text and grid colors use the converter's
			// default.
			var backColor = PlotUtilities.ConvertToPlotColor(theme.OrderBookBackgroundHex, 1);
			Color textColor = PlotUtilities.ConvertToPlotColor(theme.OrderBookTextHex);
			Color orderBookGridColor = PlotUtilities.ConvertToPlotColor(theme.OrderBookGridHex);

			Plot.FigureBackground.Color = backColor;
			Plot.Axes.Color(textColor);
			Plot.Axes.DefaultGrid.LineColor = orderBookGridColor;
		}
	}

}
