// Stand-in for CryptoCom.Net (not served here): the Crypto.com market data models the project reads, filled by the clients from the
// stand-in exchange.
using CryptoCom.Net.Enums;

namespace CryptoCom.Net.Objects.Models
{
    public class CryptoComSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public SymbolType SymbolType { get; set; }
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
        public int PriceDecimals { get; set; }
        public int QuantityDecimals { get; set; }
        public decimal PriceTickSize { get; set; }
        public decimal QuantityTickSize { get; set; }
        public bool Tradable { get; set; }
    }

    public class CryptoComKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    public class CryptoComTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public string TradeId { get; set; } = string.Empty;
        public OrderSide Side { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
