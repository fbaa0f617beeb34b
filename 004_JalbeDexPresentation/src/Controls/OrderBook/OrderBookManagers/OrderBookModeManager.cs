/*
 * Lays out the order book control for one of three modes. It moves the quantity picker and the
 * position and profit controls into header or underlay stacks, or into a border, according to the
 * configured positions and profit style. It then assigns the three plots to hosting containers,
 * along with their renderers and the drag handler. ChangeMode runs SetupSubControls first, then
 * re-hosts the plots, then converts column widths between the three-column Default layout and the
 * two-column layout of the other modes. Save and Load keep those widths in the save model, reading
 * them by mode.
 */
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using OrderBookMode = JalbeDex.ApplicationCore.Primitives.Enums.OrderBook.OrderBookMode;
using OrderBookPnlStyle = JalbeDex.ApplicationCore.Primitives.Enums.OrderBook.OrderBookPnlStyle;
using OrderBookTradePanelPosition = JalbeDex.ApplicationCore.Primitives.Enums.OrderBook.OrderBookTradePanelPosition;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers
{
    /// <summary>
    /// Keeps no mode of its own: ChangeMode and SetupSubControls take the mode as an argument, and
    /// Save reads it from the adapter.
    /// </summary>
    public class OrderBookModeManager
    {
        private readonly WpfOrderBookControl _parent;
        private readonly OrderBookAdapter _adapter;
        private readonly OrderBookRenderersManager _orderBookRenderersManager;
        /// <summary>
        /// One spacer reused on every call. A WPF element can have only one parent, so it must be
        /// detached before it is added again. SetupSubControls clears every stack that can hold it
        /// first, and each branch adds it at most once, since its Top and Bottom conditions exclude
        /// each other.
        /// </summary>
        private Separator? _separator = null;

        public OrderBookModeManager(WpfOrderBookControl parent, OrderBookAdapter adapter, OrderBookRenderersManager orderBookRenderersManager)
        {
            _parent = parent;
            _adapter = adapter;
            _orderBookRenderersManager = orderBookRenderersManager;
        }

        /// <summary>
        /// Returns the side containers to an empty state, then fills them for the given mode. The
        /// quantity picker and profit controls can have only one parent, so they must leave their
        /// old containers before being placed again.
        /// </summary>
        public void SetupSubControls(OrderBookMode mode)
        {
            _parent.PositionPanelBorderLeft.Child = null;
            _parent.PositionPanelHeaderLeft.Children.Clear();
            _parent.PositionPanelHeaderRight.Children.Clear();
            _parent.GreatPositionPanelsUnderlayPanel.Children.Clear();
            _parent.RowUnderlayPanel.Children.Clear();
            _parent.PositionPanelBorderRight.Child = null;

            // These three settings, together with the mode, decide every placement below. The
            // switch handles Default and the two hidden modes; any other mode value leaves all
            // containers empty.
            OrderBookPnlStyle pnlstyle = _adapter.GenericConfiguration.OrderBookPnlStyle;
            OrderBookTradePanelPosition tqp = _adapter.GenericConfiguration.OrderBookTradeQuantitiesPosition;
            OrderBookTradePanelPosition pnlp = _adapter.GenericConfiguration.OrderBookPnlPosition;

            // Pairs are collected first and added afterwards in list order, so the order of the if
            // blocks sets the stacking order. For example, Default with Line style, profit at Top
            // and quantities at Top puts the spacer above the quantity picker in the right header.
            Border? positionPanelBorder = null;
            var items = new List<(StackPanel panel, FrameworkElement element)>();
            switch (mode)
            {
                // Default puts everything on the right side. Line style hosts the profit line in
                // the right border instead of a stack.
                case OrderBookMode.Default:
                    if (pnlstyle == OrderBookPnlStyle.Line)
                    {
                        positionPanelBorder = _parent.PositionPanelBorderRight;
                    }

                    // In Line style, a transparent spacer goes into the stack on the same side as
                    // the border. Its height follows that border, so the other items there are
                    // pushed clear of the line panel.
                    if (pnlp == OrderBookTradePanelPosition.Top && pnlstyle == OrderBookPnlStyle.Line)
                    {
                        items.Add((_parent.PositionPanelHeaderRight, GetSeparator(_parent.PositionPanelBorderRight)));
                    }

                    if (tqp == OrderBookTradePanelPosition.Top)
                    {
                        items.Add((_parent.PositionPanelHeaderRight, _parent.WpfQuantityPickerControl));
                    }

                    if (pnlp == OrderBookTradePanelPosition.Top && pnlstyle == OrderBookPnlStyle.Panel)
                    {
                        items.Add((_parent.PositionPanelHeaderRight, _parent.WpfPositionProfitTableControl));
                    }

                    // At the bottom the order is reversed from the top: table, then picker, then
                    // spacer, so the spacer sits next to the bottom-aligned border.
                    if (pnlp == OrderBookTradePanelPosition.Bottom && pnlstyle == OrderBookPnlStyle.Panel)
                    {
                        items.Add((_parent.GreatPositionPanelsUnderlayPanel, _parent.WpfPositionProfitTableControl));
                    }

                    if (tqp == OrderBookTradePanelPosition.Bottom)
                    {
                        items.Add((_parent.GreatPositionPanelsUnderlayPanel, _parent.WpfQuantityPickerControl));
                    }

                    if (pnlp == OrderBookTradePanelPosition.Bottom && pnlstyle == OrderBookPnlStyle.Line)
                    {
                        items.Add((_parent.GreatPositionPanelsUnderlayPanel, GetSeparator(_parent.PositionPanelBorderRight)));
                    }

                    break;
                // Both hidden modes use the same placements as Default, moved to the left header,
                // the left border and the row underlay panel.
                case OrderBookMode.TicksHidden:
                case OrderBookMode.ClustersHidden:
                    if (pnlstyle == OrderBookPnlStyle.Line)
                    {
                        positionPanelBorder = _parent.PositionPanelBorderLeft;
                    }

                    if (pnlp == OrderBookTradePanelPosition.Top && pnlstyle == OrderBookPnlStyle.Line)
                    {
                        items.Add((_parent.PositionPanelHeaderLeft, GetSeparator(_parent.PositionPanelBorderLeft)));
                    }

                    if (tqp == OrderBookTradePanelPosition.Top)
                    {
                        items.Add((_parent.PositionPanelHeaderLeft, _parent.WpfQuantityPickerControl));
                    }

                    if (pnlp == OrderBookTradePanelPosition.Top && pnlstyle == OrderBookPnlStyle.Panel)
                    {
                        items.Add((_parent.PositionPanelHeaderLeft, _parent.WpfPositionProfitTableControl));
                    }

                    if (pnlp == OrderBookTradePanelPosition.Bottom && pnlstyle == OrderBookPnlStyle.Panel)
                    {
                        items.Add((_parent.RowUnderlayPanel, _parent.WpfPositionProfitTableControl));
                    }

                    if (tqp == OrderBookTradePanelPosition.Bottom)
                    {
                        items.Add((_parent.RowUnderlayPanel, _parent.WpfQuantityPickerControl));
                    }

                    if (pnlp == OrderBookTradePanelPosition.Bottom && pnlstyle == OrderBookPnlStyle.Line)
                    {
                        items.Add((_parent.RowUnderlayPanel, GetSeparator(_parent.PositionPanelBorderLeft))); 
                    }

                    break;
            }

            foreach (var tuple in items)
            {
                tuple.panel.Children.Add(tuple.element);
            }

            // Set only in Line style. Any profit position other than Top aligns the border to the
            // bottom.
            if (positionPanelBorder is not null)
            {
                positionPanelBorder.VerticalAlignment = pnlp == OrderBookTradePanelPosition.Top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                positionPanelBorder.Child = _parent.WpfPositionProfitPanelControl;
            }

            // Asks the parent to redo its surrounding layout now that the children have changed.
            _parent.ScheduleOrderBookChromeLayoutUpdate();
        }

        /// <summary>
        /// Returns the shared spacer, made invisible through zero opacity while still taking up
        /// room. Its Height is bound one way to the given element's ActualHeight, so it keeps
        /// matching the border's height as that changes.
        /// </summary>
        private Separator GetSeparator(FrameworkElement elementToCopyHeightFrom)
        {
            if (_separator is null)
            {
                _separator = new Separator();
            }

            _separator.Opacity = 0;
            _separator.Margin = new Thickness(0d);

            // Drops the binding from any earlier call, which may point at the other side's border.
            BindingOperations.ClearBinding(_separator, FrameworkElement.HeightProperty);
            var binding = new Binding(nameof(FrameworkElement.ActualHeight)) { Source = elementToCopyHeightFrom, Mode = BindingMode.OneWay };
            _separator.SetBinding(FrameworkElement.HeightProperty, binding);

            return _separator;
        }

        /// <summary>
        /// Hides both plot grids and detaches all five hosts first. Each plot can have only one
        /// parent, and the target host for a plot changes between modes.
        /// </summary>
        public void ChangeMode(OrderBookMode mode, bool isInitially = false)
        {
            _parent.SibarPlotsGridWithScale.Visibility = Visibility.Collapsed;
            _parent.NoSideBarPlotGridWithScale.Visibility = Visibility.Collapsed;

            _parent.TopPlotHostingControl.Child = null;
            _parent.BottomPlotHostingControl.Child = null;
            _parent.SecondPlotHostingControl.Child = null;
            _parent.HostingControl.Child = null;
            _parent.SingleHostingControl.Child = null;

            // Side controls are placed before the plots are hosted, and both happen before any
            // widths are converted.
            SetupSubControls(mode);

            switch (mode)
            {
                // Default shows all three plots. The trade ticks plot draws levels, ticks and
                // order labels and takes the drag handler; the cluster plot loses its handler.
                case OrderBookMode.Default:
                    _parent.SibarPlotsGridWithScale.Visibility = Visibility.Visible;
                    _parent.TopPlotHostingControl.Child = _parent.TicksClusterWpfPlot;
                    _parent.BottomPlotHostingControl.Child = _parent.TradeTicksWpfPlot;
                    _parent.SecondPlotHostingControl.Child = _parent.OrderBookWpfPlot;

                    _parent.OrderBookWpfPlot.UpdatePlottables(_orderBookRenderersManager.OrderBookRenderer);
                    _parent.TradeTicksWpfPlot.UpdatePlottables(_orderBookRenderersManager.LevelsRenderer, _orderBookRenderersManager.TradeTicksRenderer, _orderBookRenderersManager.OrderLabelsRenderer);
                    _parent.TicksClusterWpfPlot.UpdatePlottables(_orderBookRenderersManager.TickClusterRenderer);

                    _parent.TradeTicksWpfPlot.BaseOrderBookInteraction.InsertPlotHandler(_orderBookRenderersManager.OrderBookDraggablePlotHandler);
                    _parent.TicksClusterWpfPlot.BaseOrderBookInteraction.RemovePlotHandler();
                    break;
                // The trade ticks plot is not hosted: it gets no plottables and loses the handler.
                // The order labels and the drag handler move to the cluster plot.
                case OrderBookMode.TicksHidden:
                    _parent.NoSideBarPlotGridWithScale.Visibility = Visibility.Visible;
                    _parent.HostingControl.Child = _parent.TicksClusterWpfPlot;
                    _parent.SingleHostingControl.Child = _parent.OrderBookWpfPlot;

                    _parent.OrderBookWpfPlot.UpdatePlottables(_orderBookRenderersManager.OrderBookRenderer);
                    _parent.TradeTicksWpfPlot.UpdatePlottables();
                    _parent.TicksClusterWpfPlot.UpdatePlottables(_orderBookRenderersManager.TickClusterRenderer, _orderBookRenderersManager.OrderLabelsRenderer);

                    _parent.TicksClusterWpfPlot.BaseOrderBookInteraction.InsertPlotHandler(_orderBookRenderersManager.OrderBookDraggablePlotHandler);
                    _parent.TradeTicksWpfPlot.BaseOrderBookInteraction.RemovePlotHandler();

                    break;
                // The reverse of TicksHidden: the cluster plot is emptied, and the trade ticks
                // plot keeps the labels, levels and handler.
                case OrderBookMode.ClustersHidden:
                    _parent.NoSideBarPlotGridWithScale.Visibility = Visibility.Visible;
                    _parent.HostingControl.Child = _parent.TradeTicksWpfPlot;
                    _parent.SingleHostingControl.Child = _parent.OrderBookWpfPlot;

                    _parent.OrderBookWpfPlot.UpdatePlottables(_orderBookRenderersManager.OrderBookRenderer);
                    _parent.TradeTicksWpfPlot.UpdatePlottables(_orderBookRenderersManager.TradeTicksRenderer, _orderBookRenderersManager.OrderLabelsRenderer, _orderBookRenderersManager.LevelsRenderer);
                    _parent.TicksClusterWpfPlot.UpdatePlottables();

                    _parent.TradeTicksWpfPlot.BaseOrderBookInteraction.InsertPlotHandler(_orderBookRenderersManager.OrderBookDraggablePlotHandler);
                    _parent.TicksClusterWpfPlot.BaseOrderBookInteraction.RemovePlotHandler();

                    break;
            }

            // On the first setup the widths already restored by Load are kept as they are and not
            // converted.
            if (isInitially)
            {
                return;
            }

            // Splits the two-column plot width across the first two columns while keeping their
            // previous ratio. For example, First 1 and Second 3 give 0.25 and 0.75; with a plot
            // width of 2 they become 0.5 and 1.5. The third column takes the sidebar width.
            if (mode == OrderBookMode.Default)
            {
                double totalWidth = _parent.FirstControlColumn.Width.Value + _parent.SecondControlColumn.Width.Value;
                double firstPlotFraction = _parent.FirstControlColumn.Width.Value / totalWidth;
                double secondPlotFraction = _parent.SecondControlColumn.Width.Value / totalWidth;

                _parent.FirstControlColumn.Width = new GridLength(_parent.PlotLoadingSupportGrid.Width.Value * firstPlotFraction, GridUnitType.Star);
                _parent.SecondControlColumn.Width = new GridLength(_parent.PlotLoadingSupportGrid.Width.Value * secondPlotFraction, GridUnitType.Star);
                _parent.ThirdControlColumn.Width = new GridLength(_parent.SidebarPlotGridColumn.Width.Value, GridUnitType.Star);

                return;
            }

            // Any other mode folds the first two columns into one plot width: 0.5 plus 1.5 gives
            // 2. The sidebar takes the third column's width.
            _parent.PlotLoadingSupportGrid.Width = new GridLength(_parent.FirstControlColumn.Width.Value + _parent.SecondControlColumn.Width.Value, GridUnitType.Star);
            _parent.SidebarPlotGridColumn.Width = new GridLength(_parent.ThirdControlColumn.Width.Value, GridUnitType.Star);
        }

        /// <summary>
        /// Does nothing when no mode was saved. Widths are read in the layout of the saved mode,
        /// matching Save: in the other modes, the first two fields hold the plot and sidebar
        /// widths. Missing widths leave the current ones in place. Load does not switch the mode
        /// itself.
        /// </summary>
        public void Load(OrderBookStateSaveModel saveModel)
        {
            if (!saveModel.OrderBookMode.HasValue)
            {
                return;
            }

            if (saveModel.OrderBookMode.Value == OrderBookMode.Default)
            {
                if (saveModel.FirstControlColumnWidth.HasValue)
                {
                    _parent.FirstControlColumn.Width = new GridLength(saveModel.FirstControlColumnWidth.Value, GridUnitType.Star);
                }

                if (saveModel.SecondControlColumnWidth.HasValue)
                {
                    _parent.SecondControlColumn.Width = new GridLength(saveModel.SecondControlColumnWidth.Value, GridUnitType.Star);
                }

                if (saveModel.ThirdControlColumnWidth.HasValue)
                {
                    _parent.ThirdControlColumn.Width = new GridLength(saveModel.ThirdControlColumnWidth.Value, GridUnitType.Star);
                }
            }
            else
            {
                if (saveModel.FirstControlColumnWidth.HasValue)
                {
                    _parent.PlotLoadingSupportGrid.Width = new GridLength(saveModel.FirstControlColumnWidth.Value, GridUnitType.Star);
                }

                if (saveModel.SecondControlColumnWidth.HasValue)
                {
                    _parent.SidebarPlotGridColumn.Width = new GridLength(saveModel.SecondControlColumnWidth.Value, GridUnitType.Star);
                }
            }

            // Runs whenever a mode was saved, even if no width was present.
            _parent.TicksClusterWpfPlot.ApplyTimeInterval();
        }

        /// <summary>
        /// Stores the widths of the layout that is current for the adapter's mode. In the
        /// two-column modes, ThirdControlColumnWidth is left as it already was in the model.
        /// </summary>
        public void Save(OrderBookStateSaveModel saveModel)
        {
            if (_adapter.OrderBookMode == OrderBookMode.Default)
            {
                saveModel.FirstControlColumnWidth = _parent.FirstControlColumn.Width.Value;
                saveModel.SecondControlColumnWidth = _parent.SecondControlColumn.Width.Value;
                saveModel.ThirdControlColumnWidth = _parent.ThirdControlColumn.Width.Value;
            }
            else
            {
                saveModel.FirstControlColumnWidth = _parent.PlotLoadingSupportGrid.Width.Value;
                saveModel.SecondControlColumnWidth = _parent.SidebarPlotGridColumn.Width.Value;
            }

            saveModel.OrderBookMode = _adapter.OrderBookMode;
        }
    }
}
