// Stand-in for Bitget.Net (not served here): the Bitget order books of one spot symbol or one futures symbol of a product type,
// following the book of the stand-in exchange market it belongs to.
using Bitget.Net.Clients;
using Bitget.Net.Enums;
using Bitget.Net.Interfaces.Clients;
using Bitget.Net.Objects.Options;
using CryptoExchange.Net.OrderBook;
using CryptoExchange.Net.StandIn;
using Microsoft.Extensions.Logging;

namespace Bitget.Net.SymbolOrderBooks
{
    public class BitgetSpotSymbolOrderBook : SymbolOrderBook
    {
        public BitgetSpotSymbolOrderBook(string symbol, Action<BitgetOrderBookOptions>? optionsDelegate = null, ILoggerFactory? loggerFactory = null,
            IBitgetSocketClient? socketClient = null)
            : base(loggerFactory, "Bitget", "Spot", symbol, StandInExchange.Get("Bitget").Market("Spot"), Options(optionsDelegate))
        {
        }

        internal static BitgetOrderBookOptions Options(Action<BitgetOrderBookOptions>? optionsDelegate)
        {
            var options = new BitgetOrderBookOptions();
            optionsDelegate?.Invoke(options);
            return options;
        }
    }

    public class BitgetFuturesSymbolOrderBook : SymbolOrderBook
    {
        public BitgetFuturesSymbolOrderBook(BitgetProductTypeV2 productType, string symbol, Action<BitgetOrderBookOptions>? optionsDelegate = null,
            ILoggerFactory? loggerFactory = null, IBitgetSocketClient? socketClient = null)
            : base(loggerFactory, "Bitget", productType.ToString(), symbol, BitgetMap.Futures(StandInExchange.Get("Bitget"), productType),
                BitgetSpotSymbolOrderBook.Options(optionsDelegate))
        {
        }
    }
}
