// Stand-in for Mexc.Net (not served here): the MEXC order books of one spot or futures symbol, following the book of the stand-in
// exchange market it belongs to.
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Mexc.Net.Interfaces.Clients;
using Mexc.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace Mexc.Net.SymbolOrderBooks
{
    public class MexcSpotSymbolOrderBook : SymbolOrderBook
    {
        /// <summary>
        /// Ignores both clients, unlike Mexc.Net, whose book comes from their snapshot and updates.
        /// </summary>
        public MexcSpotSymbolOrderBook(string symbol, Action<MexcOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IMexcRestClient? restClient = null, IMexcSocketClient? socketClient = null)
            : base(loggerFactory, "Mexc", "Spot", symbol, StandInExchange.Get("Mexc").Market("Spot"), Options(optionsDelegate))
        {
        }

        internal static MexcOrderBookOptions Options(Action<MexcOrderBookOptions>? optionsDelegate)
        {
            var options = new MexcOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }

    public class MexcFuturesSymbolOrderBook : SymbolOrderBook
    {
        public MexcFuturesSymbolOrderBook(string symbol, Action<MexcOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IMexcRestClient? restClient = null, IMexcSocketClient? socketClient = null)
            : base(loggerFactory, "Mexc", "Futures", symbol, StandInExchange.Get("Mexc").Market("Futures"), MexcSpotSymbolOrderBook.Options(optionsDelegate))
        {
        }
    }
}
