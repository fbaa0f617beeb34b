// Stand-in for CryptoCom.Net (not served here): the Crypto.com symbol order book, one class for spot and perpetual symbols. It follows
// the book of the symbol in the stand-in exchange market "CryptoCom"/"Spot" when that market lists the symbol, else in
// "CryptoCom"/"Perpetual" (see the core SymbolOrderBook).
using CryptoCom.Net.Interfaces.Clients;
using CryptoCom.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace CryptoCom.Net.SymbolOrderBooks
{
    public class CryptoComSymbolOrderBook : SymbolOrderBook
    {
        public CryptoComSymbolOrderBook(string symbol, Action<CryptoComOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            ICryptoComRestClient? restClient = null, ICryptoComSocketClient? socketClient = null)
            : this(symbol, MarketOf(symbol), optionsDelegate, logger)
        {
        }

        private CryptoComSymbolOrderBook(string symbol, StandInMarket market, Action<CryptoComOrderBookOptions>? optionsDelegate, ILoggerFactory? logger)
            : base(logger, "CryptoCom", market.Name, symbol, market, CryptoComOrderBookOptions.From(optionsDelegate))
        {
        }

        private static StandInMarket MarketOf(string symbol)
        {
            var spot = StandInExchange.Get("CryptoCom").Market("Spot");
            return spot.Instrument(symbol) != null ? spot : StandInExchange.Get("CryptoCom").Market("Perpetual");
        }
    }
}
