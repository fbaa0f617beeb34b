// Stand-in for Upbit.Net (not served here): the Upbit spot symbol order book; it follows the book of the symbol in the stand-in
// exchange market "Upbit"/"Spot" (see the core SymbolOrderBook).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using Upbit.Net.Interfaces.Clients;
using Upbit.Net.Objects.Options;

namespace Upbit.Net.SymbolOrderBooks
{
    public class UpbitSpotSymbolOrderBook : SymbolOrderBook
    {
        public UpbitSpotSymbolOrderBook(string symbol, Action<UpbitOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IUpbitSocketClient? socketClient = null)
            : base(logger, "Upbit", "Spot", symbol, StandInExchange.Get("Upbit").Market("Spot"), UpbitOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
