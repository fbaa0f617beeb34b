// Stand-in for Coinbase.Net (not served here): the Coinbase market data models the project reads, filled by the clients from the
// stand-in exchange.
using Coinbase.Net.Enums;

namespace Coinbase.Net.Objects.Models
{
    public class CoinbaseSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string? BaseAsset { get; set; }
        public string? QuoteAsset { get; set; }
        public decimal MinOrderQuantity { get; set; }
        public decimal MaxOrderQuantity { get; set; }
        public decimal QuoteMinQuantity { get; set; }
        public decimal PriceStep { get; set; }
        public decimal QuantityStep { get; set; }
        public SymbolStatus? SymbolStatus { get; set; }
        public bool TradingDisabled { get; set; }
    }

    public class CoinbaseKline
    {
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
    }

    public class CoinbaseTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public string TradeId { get; set; } = string.Empty;
        public OrderSide OrderSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
