// Stand-in for OKX.Net (not served here): the OKX order book of one symbol, following the book of the stand-in exchange market the
// symbol belongs to (spot, swap or futures).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;
using OKX.Net.Clients.UnifiedApi;
using OKX.Net.Interfaces.Clients;
using OKX.Net.Objects.Options;

namespace OKX.Net.SymbolOrderBooks
{
    public class OKXSymbolOrderBook : SymbolOrderBook
    {
        public OKXSymbolOrderBook(string symbol, Action<OKXOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IOKXSocketClient? socketClient = null)
            : this(symbol, OKXMap.MarketOf(StandInExchange.Get("OKX"), symbol), optionsDelegate, loggerFactory)
        {
        }

        private OKXSymbolOrderBook(string symbol, StandInMarket market, Action<OKXOrderBookOptions>? optionsDelegate, ILoggerFactory? loggerFactory)
            : base(loggerFactory, "OKX", market.Name, symbol, market, Configure(optionsDelegate))
        {
        }

        private static OKXOrderBookOptions Configure(Action<OKXOrderBookOptions>? optionsDelegate)
        {
            var options = new OKXOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }
}
