// Stand-in for Upbit.Net (not served here): the Upbit market data models the project reads, filled by the clients from the stand-in
// exchange.
using Upbit.Net.Enums;

namespace Upbit.Net.Objects.Models
{
    public class UpbitSymbol
    {
        public string Symbol { get; set; } = string.Empty;
        public string BaseAsset { get; set; } = string.Empty;
        public string QuoteAsset { get; set; } = string.Empty;
    }

    public class UpbitSymbolConfig
    {
        public string Symbol { get; set; } = string.Empty;
        public decimal TickQuantity { get; set; }
    }

    public class UpbitKline
    {
        public string Symbol { get; set; } = string.Empty;
        public DateTime OpenTime { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal ClosePrice { get; set; }
        public decimal Volume { get; set; }
        public decimal QuoteVolume { get; set; }
    }

    public class UpbitTrade
    {
        public string Symbol { get; set; } = string.Empty;
        public long SequentialId { get; set; }
        public OrderSide OrderSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class UpbitTradeUpdate
    {
        public string Symbol { get; set; } = string.Empty;
        public long SequentialId { get; set; }
        public OrderSide OrderSide { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
