// Stand-in for Bybit.Net (not served here): the Bybit order book of one symbol of a category, following the book of the stand-in
// exchange market of that category.
using Bybit.Net.Enums;
using Bybit.Net.Interfaces.Clients;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.Objects.Options;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace Bybit.Net.Objects.Options
{
    public class BybitOrderBookOptions : OrderBookOptions
    {
    }
}

namespace Bybit.Net.SymbolOrderBooks
{
    public class BybitSymbolOrderBook : SymbolOrderBook
    {
        public BybitSymbolOrderBook(string symbol, Category category, Action<Objects.Options.BybitOrderBookOptions>? optionsDelegate = null,
            ILoggerFactory? loggerFactory = null, IBybitSocketClient? socketClient = null)
            : base(loggerFactory, "Bybit", category.ToString(), symbol, StandInExchange.Get("Bybit").Market(category.ToString()), Configure(optionsDelegate))
        {
        }

        private static Objects.Options.BybitOrderBookOptions Configure(Action<Objects.Options.BybitOrderBookOptions>? optionsDelegate)
        {
            var options = new Objects.Options.BybitOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }
}
