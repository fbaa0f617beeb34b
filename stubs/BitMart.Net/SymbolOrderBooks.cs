// Stand-in for BitMart.Net (not served here): the BitMart spot and USD futures symbol order books; they follow the book of the symbol
// in the stand-in exchange market "BitMart"/"Spot" or "BitMart"/"UsdFutures" (see the core SymbolOrderBook).
using BitMart.Net.Interfaces.Clients;
using BitMart.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace BitMart.Net.SymbolOrderBooks
{
    public class BitMartSpotSymbolOrderBook : SymbolOrderBook
    {
        public BitMartSpotSymbolOrderBook(string symbol, Action<BitMartOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IBitMartRestClient? restClient = null, IBitMartSocketClient? socketClient = null)
            : base(logger, "BitMart", "Spot", symbol, StandInExchange.Get("BitMart").Market("Spot"), BitMartOrderBookOptions.From(optionsDelegate))
        {
        }
    }

    public class BitMartUsdFuturesSymbolOrderBook : SymbolOrderBook
    {
        public BitMartUsdFuturesSymbolOrderBook(string symbol, Action<BitMartOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IBitMartRestClient? restClient = null, IBitMartSocketClient? socketClient = null)
            : base(logger, "BitMart", "UsdFutures", symbol, StandInExchange.Get("BitMart").Market("UsdFutures"), BitMartOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
