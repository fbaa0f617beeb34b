// Stand-in for Kucoin.Net (not served here): the KuCoin order books of one spot or futures symbol, following the book of the
// stand-in exchange market it belongs to.
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Kucoin.Net.Interfaces.Clients;
using Kucoin.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace Kucoin.Net.SymbolOrderBooks
{
    public class KucoinSpotSymbolOrderBook : SymbolOrderBook
    {
        /// <summary>
        /// restClient and socketClient are ignored here; Kucoin.Net builds the book through them
        /// when they are given.
        /// </summary>
        public KucoinSpotSymbolOrderBook(string symbol, Action<KucoinOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IKucoinRestClient? restClient = null, IKucoinSocketClient? socketClient = null)
            : base(loggerFactory, "Kucoin", "Spot", symbol, StandInExchange.Get("Kucoin").Market("Spot"), Options(optionsDelegate))
        {
        }

        internal static KucoinOrderBookOptions Options(Action<KucoinOrderBookOptions>? optionsDelegate)
        {
            var options = new KucoinOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }

    public class KucoinFuturesSymbolOrderBook : SymbolOrderBook
    {
        public KucoinFuturesSymbolOrderBook(string symbol, Action<KucoinOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IKucoinRestClient? restClient = null, IKucoinSocketClient? socketClient = null)
            : base(loggerFactory, "Kucoin", "Futures", symbol, StandInExchange.Get("Kucoin").Market("Futures"), KucoinSpotSymbolOrderBook.Options(optionsDelegate))
        {
        }
    }
}
