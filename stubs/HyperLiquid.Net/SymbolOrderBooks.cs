// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid symbol order book, one class for spot and futures. It follows the
// book of the symbol in the stand-in exchange market "HyperLiquid"/"Spot" when that market lists the symbol, else in
// "HyperLiquid"/"Futures" (see the core SymbolOrderBook).
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Interfaces.Clients;
using HyperLiquid.Net.Objects.Options;
using Microsoft.Extensions.Logging;

namespace HyperLiquid.Net.SymbolOrderBooks
{
    public class HyperLiquidSymbolOrderBook : SymbolOrderBook
    {
        public HyperLiquidSymbolOrderBook(string symbol, Action<HyperLiquidOrderBookOptions>? optionsDelegate = null, ILoggerFactory? logger = null,
            IHyperLiquidSocketClient? socketClient = null)
            : this(symbol, MarketOf(symbol), optionsDelegate, logger)
        {
        }

        private HyperLiquidSymbolOrderBook(string symbol, StandInMarket market, Action<HyperLiquidOrderBookOptions>? optionsDelegate, ILoggerFactory? logger)
            : base(logger, "HyperLiquid", market.Name, symbol, market, HyperLiquidOrderBookOptions.From(optionsDelegate))
        {
        }

        private static StandInMarket MarketOf(string symbol)
        {
            var spot = StandInExchange.Get("HyperLiquid").Market("Spot");
            return spot.Instrument(symbol) != null ? spot : StandInExchange.Get("HyperLiquid").Market("Futures");
        }
    }
}
