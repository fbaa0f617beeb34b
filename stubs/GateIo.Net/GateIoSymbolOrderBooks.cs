// Stand-in for GateIo.Net (not served here): the Gate.io order books of one spot symbol or one perpetual contract, following the book
// of the stand-in exchange market it belongs to ("Spot", or the perpetual market of the settle asset).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using GateIo.Net.Clients;
using GateIo.Net.Interfaces.Clients;
using GateIo.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace GateIo.Net.SymbolOrderBooks
{
    public class GateIoSpotSymbolOrderBook : SymbolOrderBook
    {
        public GateIoSpotSymbolOrderBook(string symbol, Action<GateIoOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IGateIoRestClient? restClient = null, IGateIoSocketClient? socketClient = null)
            : base(loggerFactory, "GateIo", "Spot", symbol, StandInExchange.Get("GateIo").Market("Spot"), GateIoOrderBookOptionsFactory.Create(optionsDelegate))
        {
        }
    }

    public class GateIoPerpetualFuturesSymbolOrderBook : SymbolOrderBook
    {
        public GateIoPerpetualFuturesSymbolOrderBook(string settlementAsset, string contract, Action<GateIoOrderBookOptions>? optionsDelegate = null,
            ILoggerFactory? loggerFactory = null, IGateIoRestClient? restClient = null, IGateIoSocketClient? socketClient = null)
            : base(loggerFactory, "GateIo", "PerpetualFutures", contract, GateMap.Perpetual(StandInExchange.Get("GateIo"), settlementAsset),
                GateIoOrderBookOptionsFactory.Create(optionsDelegate))
        {
        }
    }

    internal static class GateIoOrderBookOptionsFactory
    {
        public static GateIoOrderBookOptions Create(Action<GateIoOrderBookOptions>? optionsDelegate)
        {
            var options = new GateIoOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }
}
