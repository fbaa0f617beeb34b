// Stand-in for Aster.Net (not served here): the Aster spot and futures symbol order books; they follow the book of the symbol in the
// stand-in exchange market "Aster"/"Spot" or "Aster"/"Futures" (see the core SymbolOrderBook).
using Aster.Net.Interfaces.Clients;
using Aster.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace Aster.Net.SymbolOrderBooks
{
    public class AsterSpotSymbolOrderBook : SymbolOrderBook
    {
        public AsterSpotSymbolOrderBook(string symbol, Action<AsterOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IAsterRestClient? restClient = null, IAsterSocketClient? socketClient = null)
            : base(logger, "Aster", "Spot", symbol, StandInExchange.Get("Aster").Market("Spot"), AsterOrderBookOptions.From(optionsDelegate))
        {
        }
    }

    public class AsterFuturesSymbolOrderBook : SymbolOrderBook
    {
        public AsterFuturesSymbolOrderBook(string symbol, Action<AsterOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IAsterRestClient? restClient = null, IAsterSocketClient? socketClient = null)
            : base(logger, "Aster", "Futures", symbol, StandInExchange.Get("Aster").Market("Futures"), AsterOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
