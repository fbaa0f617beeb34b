// Stand-in for BingX.Net (not served here): the BingX spot and perpetual futures symbol order books; they follow the book of the
// symbol in the stand-in exchange market "BingX"/"Spot" or "BingX"/"PerpetualFutures" (see the core SymbolOrderBook).
using BingX.Net.Interfaces.Clients;
using BingX.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace BingX.Net.SymbolOrderBooks
{
    public class BingXSpotSymbolOrderBook : SymbolOrderBook
    {
        public BingXSpotSymbolOrderBook(string symbol, Action<BingXOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IBingXRestClient? restClient = null, IBingXSocketClient? socketClient = null)
            : base(logger, "BingX", "Spot", symbol, StandInExchange.Get("BingX").Market("Spot"), BingXOrderBookOptions.From(optionsDelegate))
        {
        }
    }

    public class BingXPerpetualFuturesSymbolOrderBook : SymbolOrderBook
    {
        public BingXPerpetualFuturesSymbolOrderBook(string symbol, Action<BingXOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IBingXRestClient? restClient = null, IBingXSocketClient? socketClient = null)
            : base(logger, "BingX", "PerpetualFutures", symbol, StandInExchange.Get("BingX").Market("PerpetualFutures"), BingXOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
