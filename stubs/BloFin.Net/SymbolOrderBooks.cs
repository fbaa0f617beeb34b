// Stand-in for BloFin.Net (not served here): the BloFin futures symbol order book; it follows the book of the symbol in the stand-in
// exchange market "BloFin"/"Futures" (see the core SymbolOrderBook).
using BloFin.Net.Interfaces.Clients;
using BloFin.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace BloFin.Net.SymbolOrderBooks
{
    public class BloFinFuturesSymbolOrderBook : SymbolOrderBook
    {
        public BloFinFuturesSymbolOrderBook(string symbol, Action<BloFinOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IBloFinRestClient? restClient = null, IBloFinSocketClient? socketClient = null)
            : base(logger, "BloFin", "Futures", symbol, StandInExchange.Get("BloFin").Market("Futures"), BloFinOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
