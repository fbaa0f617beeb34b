// Stand-in for HTX.Net (not served here): the HTX spot and USDT-margined futures symbol order books; they follow the book of the
// symbol in the stand-in exchange market "HTX"/"Spot" or "HTX"/"UsdtFutures" (see the core SymbolOrderBook).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using HTX.Net.Interfaces.Clients;
using HTX.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace HTX.Net.SymbolOrderBooks
{
    public class HTXSpotSymbolOrderBook : SymbolOrderBook
    {
        public HTXSpotSymbolOrderBook(string symbol, Action<HTXOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IHTXSocketClient? socketClient = null)
            : base(logger, "HTX", "Spot", symbol, StandInExchange.Get("HTX").Market("Spot"), HTXOrderBookOptions.From(optionsDelegate))
        {
        }
    }

    public class HTXUsdtFuturesSymbolOrderBook : SymbolOrderBook
    {
        public HTXUsdtFuturesSymbolOrderBook(string symbol, Action<HTXOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IHTXSocketClient? socketClient = null)
            : base(logger, "HTX", "UsdtFutures", symbol, StandInExchange.Get("HTX").Market("UsdtFutures"), HTXOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
