/*
 * Holds the three data processors of one order book. Each is built with the shared adapter the
 * first time its property is read.
 */
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.TicksClusterPlot;
using JalbeDex.Presentation.Controls.OrderBook.TradeTicksPlot;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookManagers
{
    public class OrderBookProcessorsManager : IDisposable
    {
        private readonly Lazy<OrderBookProcessor> _orderBookProcessorLazy;
        public OrderBookProcessor OrderBookProcessor => _orderBookProcessorLazy.Value;
        private readonly Lazy<TradeTicksProcessor> _tradeTicksProcessorLazy;
        public TradeTicksProcessor TradeTicksProcessor => _tradeTicksProcessorLazy.Value;
        private readonly Lazy<TickClusterProcessor> _tickClusterProcessorLazy;
        public TickClusterProcessor TickClusterProcessor => _tickClusterProcessorLazy.Value;

        public OrderBookProcessorsManager(OrderBookAdapter orderBookAdapter)
        {
            _orderBookProcessorLazy = new Lazy<OrderBookProcessor>(() => new OrderBookProcessor(orderBookAdapter));
            _tradeTicksProcessorLazy = new Lazy<TradeTicksProcessor>(() => new TradeTicksProcessor(orderBookAdapter));
            _tickClusterProcessorLazy = new Lazy<TickClusterProcessor>(() => new TickClusterProcessor(orderBookAdapter));
        }

        /// <summary>
        /// Disposes only the processors that were actually created. Checking IsValueCreated first
        /// means a processor that was never used is not built just to be disposed.
        /// </summary>
        public void Dispose()
        {
            if (_orderBookProcessorLazy.IsValueCreated)
                _orderBookProcessorLazy.Value.Dispose();
            if (_tradeTicksProcessorLazy.IsValueCreated)
                _tradeTicksProcessorLazy.Value.Dispose();
            if (_tickClusterProcessorLazy.IsValueCreated)
                _tickClusterProcessorLazy.Value.Dispose();
        }
    }
}
