// Stand-in for Coinbase.Net (not served here): the Coinbase symbol order book; it follows the book of the symbol in the stand-in
// exchange market "Coinbase"/"Spot" (see the core SymbolOrderBook).
using Coinbase.Net.Interfaces.Clients;
using Coinbase.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace Coinbase.Net.SymbolOrderBooks
{
    public class CoinbaseSymbolOrderBook : SymbolOrderBook
    {
        public CoinbaseSymbolOrderBook(string symbol, Action<CoinbaseOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            ICoinbaseSocketClient? socketClient = null)
            : base(logger, "Coinbase", "Spot", symbol, StandInExchange.Get("Coinbase").Market("Spot"), CoinbaseOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
