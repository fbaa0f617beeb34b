// Stand-in for Kraken.Net (not served here): the Kraken spot and futures symbol order books; they follow the book of the symbol in the
// stand-in exchange market "Kraken"/"Spot" or "Kraken"/"Futures" (see the core SymbolOrderBook).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Kraken.Net.Interfaces.Clients;
using Kraken.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace Kraken.Net.SymbolOrderBooks
{
    public class KrakenSpotSymbolOrderBook : SymbolOrderBook
    {
        public KrakenSpotSymbolOrderBook(string symbol, Action<KrakenOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IKrakenSocketClient? socketClient = null)
            : base(logger, "Kraken", "Spot", symbol, StandInExchange.Get("Kraken").Market("Spot"), KrakenOrderBookOptions.From(optionsDelegate))
        {
        }
    }

    public class KrakenFuturesSymbolOrderBook : SymbolOrderBook
    {
        public KrakenFuturesSymbolOrderBook(string symbol, Action<KrakenOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IKrakenSocketClient? socketClient = null)
            : base(logger, "Kraken", "Futures", symbol, StandInExchange.Get("Kraken").Market("Futures"), KrakenOrderBookOptions.From(optionsDelegate))
        {
        }
    }
}
