// Stand-in for Binance.Net (not served here): Binance symbol order books. Each follows the book of one symbol in the stand-in
// exchange "Binance" (market "Spot" or "UsdFutures") through the core SymbolOrderBook.
using Binance.Net.Interfaces.Clients;
using Binance.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using Microsoft.Extensions.Logging;

namespace Binance.Net.SymbolOrderBooks
{
    public class BinanceSpotSymbolOrderBook : SymbolOrderBook
    {
        public BinanceSpotSymbolOrderBook(string symbol, Action<BinanceOrderBookOptions>? optionsDelegate, ILoggerFactory? logger,
            IBinanceRestClient? restClient, IBinanceSocketClient? socketClient)
            : base(logger, BinanceMap.Exchange, BinanceMap.SpotMarket, symbol, BinanceMap.Spot, Configure(optionsDelegate))
        {
        }

        internal static BinanceOrderBookOptions Configure(Action<BinanceOrderBookOptions>? optionsDelegate)
        {
            var options = new BinanceOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }

    public class BinanceFuturesUsdtSymbolOrderBook : SymbolOrderBook
    {
        public BinanceFuturesUsdtSymbolOrderBook(string symbol, Action<BinanceOrderBookOptions>? optionsDelegate, ILoggerFactory? logger,
            IBinanceRestClient? restClient, IBinanceSocketClient? socketClient)
            : base(logger, BinanceMap.Exchange, BinanceMap.UsdFuturesMarket, symbol, BinanceMap.UsdFutures, BinanceSpotSymbolOrderBook.Configure(optionsDelegate))
        {
        }
    }
}
