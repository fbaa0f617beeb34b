/*
 * Builds the plot renderers and the drag handler of one order book, each on first access. Each one
 * is wired to the shared adapter and to the processor it draws from, taken from the processors
 * manager.
 */
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookDrawnings;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookServices;
using JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;
using JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers
{
    public class OrderBookRenderersManager
    {
        private readonly Lazy<OrderBookDraggablePlotHandler> _orderBookDraggablePlotHandlerLazy;
        public OrderBookDraggablePlotHandler OrderBookDraggablePlotHandler => _orderBookDraggablePlotHandlerLazy.Value;
        private readonly Lazy<OrderBookRenderer> _orderBookRendererLazy;
        public OrderBookRenderer OrderBookRenderer => _orderBookRendererLazy.Value;
        private readonly Lazy<TradeTicksRenderer> _tradeTicksRendererLazy;
        public TradeTicksRenderer TradeTicksRenderer => _tradeTicksRendererLazy.Value;
        private readonly Lazy<TickClusterRenderer> _tickClusterRendererLazy;
        public TickClusterRenderer TickClusterRenderer => _tickClusterRendererLazy.Value;
        private readonly Lazy<OrderLabelsRenderer> _orderLabelsRendererLazy;
        public OrderLabelsRenderer OrderLabelsRenderer => _orderLabelsRendererLazy.Value;
        private readonly Lazy<LevelsRenderer> _levelsRendererLazy;
        public LevelsRenderer LevelsRenderer => _levelsRendererLazy.Value;

        /// <summary>
        /// The factories read processors through the manager's properties, so a processor is built
        /// only when the first renderer that needs it is built. The drag handler and the order
        /// book, labels and levels renderers all share OrderBookProcessor.
        /// </summary>
        public OrderBookRenderersManager(OrderBookAdapter orderBookAdapter, OrderBookProcessorsManager orderBookProcessorsManager, OrderBookActionNotificationManager orderBookActionNotificationManager)
        {
            _orderBookDraggablePlotHandlerLazy = new Lazy<OrderBookDraggablePlotHandler>(() => new OrderBookDraggablePlotHandler(orderBookAdapter, orderBookProcessorsManager.OrderBookProcessor));
            _orderBookRendererLazy = new Lazy<OrderBookRenderer>(() => new OrderBookRenderer(orderBookAdapter, orderBookProcessorsManager.OrderBookProcessor));
            _tradeTicksRendererLazy = new Lazy<TradeTicksRenderer>(() => new TradeTicksRenderer(orderBookAdapter, orderBookProcessorsManager.TradeTicksProcessor));
            _tickClusterRendererLazy = new Lazy<TickClusterRenderer>(() => new TickClusterRenderer(orderBookAdapter, orderBookProcessorsManager.TickClusterProcessor));
            // Reading the OrderBookDraggablePlotHandler property here builds the handler if
            // needed. The labels renderer therefore works with the same handler instance that
            // ChangeMode inserts into a plot.
            _orderLabelsRendererLazy = new Lazy<OrderLabelsRenderer>(() => new OrderLabelsRenderer(orderBookAdapter, orderBookProcessorsManager.OrderBookProcessor, OrderBookDraggablePlotHandler, orderBookActionNotificationManager));
            _levelsRendererLazy = new Lazy<LevelsRenderer>(() => new LevelsRenderer(orderBookAdapter, orderBookProcessorsManager.OrderBookProcessor));
        }
    }
}
